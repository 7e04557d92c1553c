// Stand-in for TidyManaged (a wrapper of the native HTML Tidy library, not served by any package
// registry here): the members S.TidyRepair calls, handed on to HtmlAgilityPack, which parses the
// HTML, closes and re-nests tags, and writes it back.
using System;
using System.IO;
using System.Text;
using HtmlAgilityPack;

namespace TidyManaged
{
    public enum EncodingType
    {
        Utf8 = 1,
    }

    public enum AutoBool
    {
        Yes = 1,
    }

    public class Document : IDisposable
    {
        private readonly Stream source;
        private HtmlDocument html;

        private Document(Stream stream)
        {
            source = stream;
        }

        public static Document FromStream(Stream stream)
        {
            return new Document(stream);
        }

        public bool ShowWarnings { get; set; }

        public EncodingType InputCharacterEncoding { get; set; }

        public EncodingType OutputCharacterEncoding { get; set; }

        /// <summary>With Yes, Save returns the content of body (the whole text when it has no body).</summary>
        public AutoBool OutputBodyOnly { get; set; }

        public void CleanAndRepair()
        {
            html = new HtmlDocument();
            html.OptionFixNestedTags = true;
            html.OptionAutoCloseOnEnd = true;
            html.OptionWriteEmptyNodes = true;
            html.Load(source, Encoding.UTF8);
        }

        public string Save()
        {
            HtmlNode body = html.DocumentNode.SelectSingleNode("//body");
            if (OutputBodyOnly == AutoBool.Yes && body != null)
            {
                return body.InnerHtml;
            }
            return html.DocumentNode.OuterHtml;
        }

        public void Dispose()
        {
        }
    }
}
