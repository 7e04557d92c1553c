/*
 * Builds an HTML editor page from a template file on disk and shows it in the web browser control
 * with the initial content embedded. Stylesheet paths are rewritten to absolute file URLs, and
 * referenced script files are inlined. A scripting helper is attached so the page's script can
 * call into the window. SetContent raises contentEvent with the text and the pattern DTO given at
 * construction, then closes the window; the two button handlers only close it.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// CooHtmlEditor.xaml 的交互逻辑
    /// </summary>
    public partial class CooHtmlEditor : Window
    {
        public event EventHandler<ContentEventArgs> contentEvent;

        /// <summary>
        /// Text put into the template's placeholder; null or whitespace input becomes an empty
        /// string.
        /// </summary>
        private String content = "";

        private CooItemPatternDTO _cp;

        protected void OnContentEvent(ContentEventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (contentEvent != null)
                this.contentEvent(this, e);
        }
        /// <summary>
        /// 无参构造器
        /// </summary>
        public CooHtmlEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 有参构造器
        /// </summary>
        public CooHtmlEditor(String c, CooItemPatternDTO cp)
        {
            InitializeComponent();
            this.content = String.IsNullOrWhiteSpace(c) ? String.Empty : c;
            this._cp = new CooItemPatternDTO();
            // The caller's pattern object is kept and handed back in ContentEventArgs.
            this._cp = cp;
            // Init uses HtmlEditor, so it must run after InitializeComponent.
            this.Init();

            //webBrowser的CS交互
            CooHtmlEditorScriptingHelper chess = new CooHtmlEditorScriptingHelper(this);
            this.HtmlEditor.ObjectForScripting = chess;


        }

        protected void Init()
        {
            String html = String.Empty;
            // The template is read whole as UTF-8; if the file is missing, the exception leaves
            // the constructor.
            String filepath = S.BaseDirectory() + "template\\Views\\Shared\\CooHtmlEditor.cshtml";
            using (StreamReader sr = new StreamReader(filepath, Encoding.UTF8))
            {
                html = sr.ReadToEnd();
            }

            //设置css文件
            String cssDir = S.BaseDirectory();
            //格式化一下目录格式
            cssDir = Regex.Replace(cssDir, @"\\+", "/");
            String cssPrefix = String.Empty; ;
            cssPrefix = "file:///" + cssDir + "template/";


            //注意：此处不要使用.Replace()函数代替正则替换，
            //原因：Replace()无法拦截//link href="css/BaseEditor.css" type="text/css" rel="stylesheet" >
            String base_href = " <base href=\"file:///" + cssDir + "template/\" />";
            base_href = String.Empty;
            html = Regex.Replace(html, @"css\/[-_a-z\.0-9\/\\]+\.css", delegate(Match match)
            {
                return cssPrefix + match.Value;
            }, RegexOptions.IgnoreCase);
            // Because base_href is empty here, every base tag is removed rather than replaced.
            html = Regex.Replace(html, @"<\s*?base[^>]+>", base_href, RegexOptions.IgnoreCase);

            //脚本文件的解析
            html = Regex.Replace(html, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", delegate(Match match)
            {
                string js = string.Empty;

                String scriptFile = String.Empty;
                scriptFile = S.BaseDirectory() + @"\template\js\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(scriptFile, Encoding.UTF8))
                {
                    js = sr.ReadToEnd();
                }

                return "  <script type=\"text/javascript\" >" + js + "</script>";
            });

            // The content goes into the page's textarea HTML-encoded, so it reads back unchanged.
            html = html.Replace("##content##", System.Net.WebUtility.HtmlEncode(this.content));
            this.HtmlEditor.NavigateToString(html);
        }


        /// <summary>
        /// 将内容返回到客户端呈现
        /// </summary>
        /// <param name="s"></param>
        public void SetContent(String s)
        {
            // The event is raised before Close, so subscribers get the text while the window is
            // still open.
            OnContentEvent(new ContentEventArgs(s, this._cp));
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without raising contentEvent, so no content is returned.
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // Like the other button, it closes without returning content.
            this.Close();
        }
    }
}
