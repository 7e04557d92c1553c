using System.Resources;
using System.Windows;

namespace HTMLConverter
{
    /// <summary>
    /// Types of HtmlToken
    /// </summary>
    internal enum HtmlTokenType
    {
        /// <summary>
        /// Opening Html tag - i.e. "<tag>"
        /// </summary>
        OpeningTagStart = 0,

        /// <summary>
        /// Closing Html tag - i.e. "</tag>"
        /// </summary>
        ClosingTagStart,

        /// <summary>
        /// End of an Html tag - i.e. ">" or "/>"
        /// </summary>
        TagEnd,

        /// <summary>
        /// End of an Html tag for void elements - i.e. "/>"
        /// </summary>
        EmptyTagEnd,

        /// <summary>
        /// Equal sign inside an Html tag
        /// </summary>
        EqualSign,

        /// <summary>
        /// Name, usually tag name or attribute name
        /// </summary>
        Name,

        /// <summary>
        /// Atom - anything enclosed in quotes, usually attribute value
        /// </summary>
        Atom,

        /// <summary>
        /// Any plain text outside of html tags
        /// </summary>
        Text,

        /// <summary>
        /// An entire comment - "<!-- .... -->"
        /// </summary>
        Comment,

        /// <summary>
        /// End of stream
        /// </summary>
        EOF

    }
}
