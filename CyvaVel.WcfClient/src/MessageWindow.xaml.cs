/*
 * A WPF window for writing a message about a category, and optionally an item, and tagging it.
 * Tags come from CacheDataService.listTagAuth(cid) and are split by name between two canvases.
 * Names in lnames are the chosen tags, drawn in lcvs; names in rnames are the available ones,
 * drawn in rcvs. Clicking a tag moves its name to the other list and redraws both canvases. Init
 * loads an HTML template into the mContent browser. Val checks the text and sends it through cisf
 * with the chosen tags.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow : MetroWindow
    {
        /// <summary>
        /// Tag names in the right-hand canvas, the tags not chosen.
        /// </summary>
        private List<string> rnames = new List<string>();
        /// <summary>
        /// Tag names in the left-hand canvas; Val sends only these tags.
        /// </summary>
        private List<string> lnames = new List<string>();
        private int mid;
        public int cid;
        public int itemId;
        private CooItemServiceFactory cisf;
        public MessageWindow()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Loads the tags but not the HTML page, and itemId keeps its default of 0.
        /// </summary>
        public MessageWindow(int messageId, int cateId)
        {

            mid = messageId;
            cid = cateId;
            InitializeComponent();
            InitTags();
            cisf = new CooItemServiceFactory();
        }

        public MessageWindow(int messageId, int cateId, int iId)
        {
            mid = messageId;
            cid = cateId;
            itemId = iId;
            InitializeComponent();
            InitTags();
            cisf = new CooItemServiceFactory();
            this.tb_first.Text = "分类:" + CacheDataService.CategoryName(cateId) + " 相关编号:" + itemId.ToString()+" 已用标签：";
            Init();

            // The page's script can reach this helper object through the browser.
            MessageWndScriptinghelper aa = new MessageWndScriptinghelper(this);
            this.mContent.ObjectForScripting = aa;

        }
        protected void Init()
        {
            string content = string.Empty;
            using (StreamReader sr = new StreamReader(S.BaseDirectory() + "template\\" + "Views\\Shared\\MessageWindow.cshtml", System.Text.Encoding.UTF8))
            {
                content = sr.ReadToEnd();
            }
            string htmlFilePath = S.BaseDirectory();
            // Collapses each run of backslashes into one forward slash, e.g. "C:\app\" becomes
            // "C:/app/", so the path fits a file URL.
            htmlFilePath = Regex.Replace(htmlFilePath, @"\\+", "/");

            string cssPrefix = string.Empty;
            cssPrefix = @"file:///" + htmlFilePath + @"template/";
            htmlFilePath = " <base href=\"file:///" + htmlFilePath + @"template/" + "\" />";
            // htmlFilePath ends up empty, so the replacement below deletes every base tag instead
            // of inserting one.
            htmlFilePath = string.Empty;

            content = Regex.Replace(content, @"css\/[-_a-z\.0-9\/\\]+\.css", delegate (Match match)
            {
                return cssPrefix + match.Value;
            }, RegexOptions.IgnoreCase);
            content = Regex.Replace(content, @"<\s*?base[^>]+>", htmlFilePath, RegexOptions.IgnoreCase);
            // Replaces each external script tag with an inline script holding that file's text,
            // read as UTF-8 from the template\js folder plus the src value.
            content = Regex.Replace(content, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", delegate (Match match)
            {
                string content1 = string.Empty;
                string jsfilePath = string.Empty;
                jsfilePath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(jsfilePath, System.Text.Encoding.UTF8))
                {
                    content1 = sr.ReadToEnd();

                }
                return "  <script type=\"text/javascript\" >" + content1 + "</script>";
            }
        );



            this.mContent.NavigateToString(content);
        }



        /// <summary>
        /// On first load lnames is empty, so every tag goes to the right canvas and its name is
        /// recorded in rnames.
        /// </summary>
        protected void InitTags()
        {
            rcvs.Children.Clear();
            lcvs.Children.Clear();
            int key = 0;
            int key3 = 0;
            int key4 = 0;
            var tags = CacheDataService.listTagAuth(cid);
            foreach (var x in tags)
            {
                TextBlock tb = new TextBlock();
                Style styleHover = this.FindResource("HoverUnderlineStyle") as Style;
                tb.PreviewMouseDown += new MouseButtonEventHandler(tb_PreviewMouseDown);
                tb.Width = 80;
                tb.Style = styleHover;
                tb.Text = x.tagName + "(" + x.tagCount + ")";
                tb.Tag = x.tagName;
                if (lnames.Contains(x.tagName))
                {
                    lcvs.Children.Add(tb);
                }
                else
                {
                    rcvs.Children.Add(tb);
                    if (!rnames.Contains(x.tagName))
                    { rnames.Add(x.tagName); }
                }

                // The position counters run over all tags together, 3 per row, 30 px per row and
                // 100 px per column: the fifth tag gets key 1 and key3 1, so it sits at top 30,
                // left 100.
                tb.SetValue(Canvas.TopProperty, Convert.ToDouble(30 * key));
                tb.SetValue(Canvas.LeftProperty, Convert.ToDouble(100 * key3));

                key4 = key4 + 1;
                key3++;
                if (key4 % 3 == 0)
                {
                    key = key + 1;
                    key3 = 0;
                }
            }
            // Both canvases get the same height from the row count, e.g. 7 tags leave key at 2, so
            // the height is 110.
            lcvs.Height = key * 30 + 50;
            rcvs.Height = key * 30 + 50;
        }




        /// <summary>
        /// Rebuilds both canvases after a click, and each canvas lays out its own tags from row 0,
        /// column 0. The canvas heights are not changed here.
        /// </summary>
        protected void ChangeTags()
        {
            rcvs.Children.Clear();
            lcvs.Children.Clear();
            int key = 0;
            int key3 = 0;
            int key4 = 0;
            var tags = CacheDataService.listTagAuth(cid);
            // Both lists keep the order of the cached tags, not the order of clicks. A tag name in
            // neither list is not shown.
            var lTags = tags.Where(x => lnames.Contains(x.tagName)).ToList();
            var rTags = tags.Where(x => rnames.Contains(x.tagName)).ToList();

            foreach (var x in lTags)
            {
                TextBlock tb = new TextBlock();
                Style styleHover = this.FindResource("HoverUnderlineStyle") as Style;
                tb.PreviewMouseDown += new MouseButtonEventHandler(tb_PreviewMouseDown);
                tb.Width = 80;
                tb.Style = styleHover;

                tb.Text = x.tagName + "(" + x.tagCount + ")";
                tb.Tag = x.tagName;
                lcvs.Children.Add(tb);

                tb.SetValue(Canvas.TopProperty, Convert.ToDouble(30 * key));
                tb.SetValue(Canvas.LeftProperty, Convert.ToDouble(100 * key3));

                key4 = key4 + 1;
                key3++;
                if (key4 % 3 == 0)
                {
                    key = key + 1;
                    key3 = 0;
                }
            }

            key = 0;
            key3 = 0;
            key4 = 0;
            foreach (var x in rTags)
            {
                TextBlock tb = new TextBlock();
                Style styleHover = this.FindResource("HoverUnderlineStyle") as Style;
                tb.PreviewMouseDown += new MouseButtonEventHandler(tb_PreviewMouseDown);
                tb.Width = 80;
                tb.Style = styleHover;

                tb.Text = x.tagName + "(" + x.tagCount + ")";
                tb.Tag = x.tagName;
                rcvs.Children.Add(tb);

                tb.SetValue(Canvas.TopProperty, Convert.ToDouble(30 * key));
                tb.SetValue(Canvas.LeftProperty, Convert.ToDouble(100 * key3));

                key4 = key4 + 1;
                key3++;
                if (key4 % 3 == 0)
                {
                    key = key + 1;
                    key3 = 0;
                }
            }

        }

        /// <summary>
        /// Moves the clicked tag's name to the other list, then redraws. Tag holds the bare tag
        /// name, not the displayed text with its count.
        /// </summary>
        protected void tb_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            if (lnames.Contains(tb.Tag.ToString()))
            {
                lnames.Remove(tb.Tag.ToString());
                rnames.Add(tb.Tag.ToString());
            }
            else
            {
                // If the name is not in rnames, Remove does nothing, but the name is still added
                // to lnames.
                rnames.Remove(tb.Tag.ToString());
                lnames.Add(tb.Tag.ToString());
            }
            ChangeTags();
        }


        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Val(string content, string feedback)
        {
            // The length check uses the trimmed text, so "  ab " counts as 2 characters and is
            // rejected.
            content = content.Trim();
            if (String.IsNullOrWhiteSpace(content)||content.Trim().Length<3 || content.Trim().Length > 500)
            {
                MessageBox.Show( "限制字符长度（3-500）");
                return;
            }
            CooMessageRWDTO dto = new CooMessageRWDTO();
            dto.categoryId = cid;
            dto.itemId = itemId;
            dto.mContent = content;
            // The feedback flag is read case-insensitively: "true" or "True" gives 2, any other
            // text gives 0.
            dto.needFeedBack = (short)(feedback.ToLower() == "true" ? 2 : 0);
            var tags = CacheDataService.listTagAuth(cid);
            // Only the tags chosen in the left canvas are sent, each by its authorization ID.
            var lTags = tags.Where(x => lnames.Contains(x.tagName)).ToList();
            List<CooTagAuthListDTO> authTags = new List<CooTagAuthListDTO>();
            foreach (var x in lTags)
            {
                CooTagAuthListDTO authTag = new CooTagAuthListDTO();
                authTag.tagAuthId = x.ID;
                authTags.Add(authTag);
            }
            {

                var result = cisf.Instance.CreateMSG(dto,authTags);
                // When CreateMSG returns false, nothing is shown and the window stays open.
                if (result)
                {
                    MessageBox.Show("发送成功");
                    this.Close();
                }
            }
        }

    }
}
