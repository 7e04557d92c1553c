using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Reads a settings file such as startup.xml: &lt;settings&gt;&lt;setupUrl&gt;...&lt;/setupUrl&gt;&lt;/settings&gt;.
    /// A missing file or key gives the default.
    /// </summary>
    public class Settings
    {
        private XElement root;

        public Settings(string baseDirectory, string fileName)
        {
            string path = Path.Combine(baseDirectory, fileName);
            if (File.Exists(path))
            {
                root = XDocument.Load(path).Root;
            }
        }

        public string Get(string key, string defaultValue)
        {
            var e = root == null ? null : root.Elements(key).FirstOrDefault();
            return e == null ? defaultValue : e.Value;
        }
    }
}
