// Stand-in for RazorHosting (a Razor template host, not served by any package registry here):
// the base class of the compiled page templates. Razor's generated Execute() writes the page
// into Response through Write, WriteLiteral and WriteAttribute; values are written as they are
// (not HTML-encoded), since templates put stored HTML into the page.
using System;
using System.IO;

namespace RazorHosting
{
    public class RazorTemplateBase
    {
        public RazorTemplateBase()
        {
            Response = new StringWriter();
        }

        /// <summary>The page's model, e.g. a ListContext; templates reach its members by name.</summary>
        public dynamic Context { get; set; }

        /// <summary>The rendered page: ToString() returns it, also after Dispose().</summary>
        public TextWriter Response { get; private set; }

        /// <summary>Overridden by the generated template class.</summary>
        public virtual void Execute()
        {
        }

        public virtual void Write(object value)
        {
            if (value != null)
            {
                Response.Write(value);
            }
        }

        public virtual void WriteLiteral(object value)
        {
            Response.Write(value);
        }

        /// <summary>An attribute URL starting with ~/ is written as it stands.</summary>
        public virtual string Href(string path)
        {
            return path;
        }

        /// <summary>
        /// An attribute holding code, e.g. class="a @x". Each value is a
        /// Tuple(Tuple(prefix, position), Tuple(value, position), isLiteral). An attribute whose
        /// only value is null or false is left out; one whose only value is true is written as
        /// name="name".
        /// </summary>
        public virtual void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params object[] values)
        {
            string partPrefix;
            object value;
            bool literal;
            if (values.Length == 1)
            {
                Part(values[0], out partPrefix, out value, out literal);
                if (value == null || false.Equals(value))
                {
                    return;
                }
                if (true.Equals(value))
                {
                    WriteLiteral(prefix.Item1 + name + suffix.Item1);
                    return;
                }
            }
            WriteLiteral(prefix.Item1);
            foreach (object part in values)
            {
                Part(part, out partPrefix, out value, out literal);
                if (value == null)
                {
                    continue;
                }
                WriteLiteral(partPrefix);
                if (literal)
                {
                    WriteLiteral(value);
                }
                else
                {
                    Write(value);
                }
            }
            WriteLiteral(suffix.Item1);
        }

        private static void Part(object part, out string prefix, out object value, out bool literal)
        {
            var code = part as Tuple<Tuple<string, int>, Tuple<object, int>, bool>;
            if (code != null)
            {
                prefix = code.Item1.Item1;
                value = code.Item2.Item1;
                literal = code.Item3;
                return;
            }
            var text = (Tuple<Tuple<string, int>, Tuple<string, int>, bool>)part;
            prefix = text.Item1.Item1;
            value = text.Item2.Item1;
            literal = text.Item3;
        }
    }
}
