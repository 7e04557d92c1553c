/*
 * Shows a message thread as plain text and hosts an HTML reply editor. The constructor loads the
 * messages and keeps the category, item and parent message IDs. Init then loads a local template
 * into the browser control with its CSS links rewritten and its scripts inlined. The reply is sent
 * by SetContent, which needs the fields set by the two-argument constructor.
 */
namespace CyvaVel.WcfClient
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Documents;
    using System.Text;
    using System.IO;
    using MahApps.Metro.Controls;
    using System.Collections.Generic;
    using CyvaVel.WcfCommon.DTO;
    using CyvaVel.WcfClient.ClientCore.Service;
    using CyvaVel.WcfClient.ClientCore;
    using System.Net.NetworkInformation;
	using System.Text.RegularExpressions;
	using System.Windows.Media.Animation;
	using System.Windows.Interop;
	using ClientCore.Caching;
	using System.CodeDom.Compiler;
	using System.Windows.Markup;

    /// <summary>
    /// ReplyWindow.xaml 的互动逻辑
    /// </summary>
    public partial class ReplyWindow : MetroWindow
    {
        /// <summary>
        /// Created only in the two-argument constructor, and SetContent sends the reply through it.
        /// </summary>
        private CooItemServiceFactory cisf;
        private int cateId;
        private int mId;
        private int itemId;

        public ReplyWindow()
        {
            InitializeComponent();
        }

        public ReplyWindow(int messageId, int cid)
        {
            InitializeComponent();
            cateId = cid;
            mId = messageId;
            cisf = new CooItemServiceFactory();
            List<CooMessageRWDTO> messages = cisf.Instance.SingleMessage(messageId, true);
            string text = string.Empty;
            if (messages.Count > 0)
            {
                // The item ID comes from the first message, and a null itemId there makes .Value
                // throw.
                itemId = messages[0].itemId.Value;
                foreach (CooMessageRWDTO msg in messages)
                {
                    // Each entry is "[ID]. " and the content with HTML tags removed. A long run of
                    // spaces then pushes the author name and time to the right on the next line.
                    text += "[" + msg.ID + "]. "
                        + Regex.Replace(msg.mContent, "<[^>]*?>", "", RegexOptions.IgnoreCase)
                        + "\r\n                                                                                                                                                    "
                        + CacheDataService.UserName(msg.creator) + " " + msg.createTime + " \r\n";
                }
                topTitle.Text = "相关分类:" + CacheDataService.CategoryName(messages[0].categoryId) + " 相关编号: " + messages[0].itemId + " \r\n";
            }
            // With no messages the text stays empty and topTitle is left unchanged.
            ctx.Text = text;
            Init();
            ReplyWndScriptingHelper helper = new ReplyWndScriptingHelper(this);
            // WebBrowser exposes this object to page script as window.external.
            mContent.ObjectForScripting = helper;
        }

        protected void Bind()
        {
        }

        protected void Init()
        {
            string html = string.Empty;
            string templatePath = S.BaseDirectory() + "template\\Views\\Shared\\ReplyWindow.cshtml";
            using (StreamReader reader = new StreamReader(templatePath, Encoding.UTF8))
            {
                html = reader.ReadToEnd();
            }
            string baseDir = S.BaseDirectory();
            baseDir = Regex.Replace(baseDir, @"\\+", "/");
            string cssPrefix = "file:///" + baseDir + "template/";
            html = Regex.Replace(html, @"css\/[-_a-z\.0-9\/\\]+\.css", match => cssPrefix + match.Value, RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<\s*?base[^>]+>", string.Empty, RegexOptions.IgnoreCase);
            // Each script tag with a src becomes an inline script block holding that file's text
            // from template\js, and the tag's other attributes are dropped.
            html = Regex.Replace(html, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", match =>
            {
                string script = string.Empty;
                string scriptPath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using (StreamReader reader = new StreamReader(scriptPath, Encoding.UTF8))
                {
                    script = reader.ReadToEnd();
                }
                return "  <script type=\"text/javascript\" >" + script + "</script>";
            });
            mContent.NavigateToString(html);
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void SetContent(string ContentText)
        {
            // The trimmed text must have 3 to 500 characters, so "  ab " trims to 2 and is
            // rejected with a message and nothing is sent.
            if (string.IsNullOrWhiteSpace(ContentText) || ContentText.Trim().Length < 3 || ContentText.Trim().Length > 500)
            {
                MessageBox.Show("限制字符长度（3-500）");
                return;
            }
            CooMessageRWDTO reply = new CooMessageRWDTO();
            reply.categoryId = cateId;
            reply.itemId = itemId;
            reply.mContent = ContentText.Trim();
            reply.parentId = mId;
            // The window closes only when the service returns true, and otherwise it stays open
            // with no notice.
            bool sent = cisf.Instance.ReplyMessage(reply);
            if (sent)
            {
                MessageBox.Show("消息已发送!");
                Close();
            }
        }
    }
}
