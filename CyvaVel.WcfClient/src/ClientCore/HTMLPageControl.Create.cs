/*
 * Builds the HTML for a new-record form and shows it in a WPF WebBrowser. showCreateData loads a
 * per-category template file, fills in the page title and inlines local script files. It also
 * rewrites the base tag so relative links resolve against the template folder on disk. It then
 * walks each element of the page that has a field pattern, builds empty markup for it by pattern
 * type from cached statuses and users, blanks that markup when the column check returns 0, and
 * passes it with the pattern's eName to S.HtmlR, whose result becomes the new page text. The
 * finished string is handed to the browser in one call.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.ServiceModel;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient.ClientCore
{
    public partial class HTMLPageControl
    {

        /// <summary>
        /// Reads everything from CacheDataService and from a template folder under the current
        /// working directory, so the result depends on the process's working directory rather than
        /// the assembly location; controlName selects both the template file and the page record.
        /// </summary>
        public void showCreateData(WebBrowser wb, int cateId, int? parentId)
        {
            // Example: with cateId 7 and controlName "Task" the path is
            // <cwd>\template\7\CreateWindow_Task.htm, so each category has its own folder of form
            // templates.
            string exampleTemplate = System.IO.Directory.GetCurrentDirectory() + "\\template\\" + cateId + "\\CreateWindow_" + controlName + ".htm";
           
            
            
         
            // A missing template ends the call after the message, and the browser keeps whatever
            // it showed before.
            if (!System.IO.File.Exists(exampleTemplate))
            {
                System.Windows.MessageBox.Show(S.G("No Template"));
                return;
                
            }
            // Patterns are read from a global cache, while pages, elements and statuses are read
            // per cateId.
            List<CooItemPatternDTO> patternDTOs = CacheDataService.listPatternDTOs();
            var page = CacheDataService.listCooPageDTOs(cateId);
            // Only pages whose pageName equals controlName are kept; the first of them supplies
            // both the elements and the title below.
            page = page.Where(x => x.pageName == controlName).ToList();
            List<CooPageElementDTO> ele = CacheDataService.listCooPageElementDTOs(cateId);
            ele = ele.Where(e => e.pageId == page[0].ID).ToList();
            List<CooStatusDTO> listStatus = CacheDataService.listStatus(cateId);
            var temCateAuth = CacheDataService.listColumnAuth(cateId);
            var viewJoins = CacheDataService.listViewJoins(cateId);
            // Left join: every element of the page is kept, and y1 is null when no cached pattern
            // has the element's patternId. The query is lazy and only runs when the loop below
            // enumerates it.
            var JJconents =
                from c in page
                join e in ele on c.ID equals e.pageId
                join d in patternDTOs on e.patternId equals d.ID
                   into gPTs from y1 in gPTs.DefaultIfEmpty()  //patternDTOs
                select new { e.ID, y1 };
            string sContent = string.Empty;
            // The whole template is read as UTF-8 into one string; every later step rewrites this
            // same string.
            using (StreamReader sr = new StreamReader(exampleTemplate, System.Text.Encoding.UTF8))
            {
                sContent = sr.ReadToEnd();

            }
            
            
            String title = string.Empty;
            title = page[0].UIname;
            // Every occurrence of {title}, in any letter case, becomes the page's UIname.
            sContent = Regex.Replace(sContent, "{title}", title, RegexOptions.IgnoreCase);

            // The regex matches only script tags with a src that does not begin with "http",
            // closed by an empty </script>. Other script tags are left as references.
            Regex reg = new Regex("<script[^<>]+src=\"(?!http)([^\"]+)\"[^>]*>\\s*?<\\/script>", RegexOptions.IgnoreCase);
            // Matches are collected before the loop rewrites sContent, so each replacement looks
            // for the exact tag text found in the template as loaded.
            MatchCollection mh = reg.Matches(sContent);
            for (int i = 0; i < mh.Count; i++)
            {
                String jsValue = string.Empty;
                string jsFile = string.Empty;
                // Example: src="app/form.js" is read from <cwd>\template\js\app/form.js, so script
                // paths are relative to the js folder.
                jsFile = System.IO.Directory.GetCurrentDirectory() + "\\template\\js\\" + mh[i].Groups[1].Value;
                using (StreamReader sr = new StreamReader(jsFile, System.Text.Encoding.UTF8))
                {
                    jsValue = sr.ReadToEnd();

                }
                // String.Replace swaps every identical copy of the tag, so a script referenced
                // twice with the same tag text is inlined at each place.
                sContent = sContent.Replace(mh[i].Value, "  <script type=\"text/javascript\" >" + jsValue + "</script>");
            }
            var basePath = System.IO.Directory.GetCurrentDirectory();
            basePath = Regex.Replace(basePath, @"\\+", "/");
            basePath = " <base href=\"file:///" + basePath + "/template/\" />";
                 // Any existing base tag is replaced so relative images and styles load from the
                 // template folder; a template with no base tag gets none added.
                 sContent = Regex.Replace(sContent, "<\\s*?base[^>]+>",basePath, RegexOptions.IgnoreCase);//<\s*?base[^>]+>
            foreach (var cp in JJconents)
            {
                // Elements whose pattern was not found by the join are skipped, and nothing in the
                // page is changed for them.
                if (cp.y1 != null)
                {
                    // A create form starts empty, so every builder below receives an empty default
                    // value.
                    String defaultValue = "";
                    int istemCateAuth = 0;
                    string lHtmlR = string.Empty;
                    // When this returns 0 the field's markup is replaced by an empty string, but
                    // S.HtmlR is still called with it, so the element's eName is always passed on
                    // for these pattern types.
                    istemCateAuth = CacheDataService.checkColumnAuth(cp.y1.ID, cateId);
                  
                        // Pattern types not listed fall to default and leave the page unchanged
                        // for that element.
                        switch (cp.y1.pTypeId)
                        {
                            case ConstValue.PatternType.CheckBox://复选框
                                lHtmlR = S.MakeCheckBox(defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.MultiSelect://单选框
                                // Options are the statuses whose flowControlId equals the
                                // pattern's ID; the first option carries value "0" as the
                                // no-choice entry.
                                List<CooStatusDTO> listStatusIn2 = (from c in listStatus where c.flowControlId == cp.y1.ID select c).ToList();

                                List<ComboBoxPairs> lComboBoxPairs2 = new List<ComboBoxPairs>();
                                lComboBoxPairs2.Add(new ComboBoxPairs("请选择", "0"));
                                foreach (var lItem in listStatusIn2)
                                {
                                    lComboBoxPairs2.Add(new ComboBoxPairs(lItem.statusName, lItem.ID.ToString()));
                                }
                                lHtmlR = S.MakeSelect(lComboBoxPairs2, defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            // Number, Decimal and SmallText all call MakeInput with the same
                            // arguments, so any difference between them comes from the pattern
                            // object itself.
                            case ConstValue.PatternType.Number://文本框
                                lHtmlR = S.MakeInput(cp.y1, defaultValue);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.Decimal://密码
                                lHtmlR = S.MakeInput(cp.y1, defaultValue);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.SmallText://整数
                                lHtmlR = S.MakeInput(cp.y1, defaultValue);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.HTML://文本域
                                lHtmlR = S.MakeTextArea(cp.y1, defaultValue);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.Date://日期
                                lHtmlR = S.MakeDateInput(cp.y1, defaultValue);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
     
                                break;
                    
                            case ConstValue.PatternType.Attachments:
                                List<AttachmentDTO> lAttachmentDTOs = new List<AttachmentDTO>();
                                // A new record has no attachments yet, so the list markup is built
                                // from an empty collection.
                                lHtmlR=S.MakeAttachmentList(lAttachmentDTOs, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;//附件
                            case ConstValue.PatternType.Picture:
                                AttachmentDTO lAttachmentDTO = new AttachmentDTO();
                                // The single-attachment markup is likewise built from a fresh,
                                // empty AttachmentDTO.
                                lHtmlR=S.MakeAttachment(lAttachmentDTO, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;//单个附件
                            case ConstValue.PatternType.MultiStatus://树型下拉
                                //先取状态
                                List<CooStatusDTO> listStatusIn20 = (from c in listStatus where c.flowControlId == cp.y1.ID select c).ToList();
                                // Unlike the plain select cases, no placeholder option is added
                                // before the statuses.
                                List<ComboBoxPairs> lComboBoxPairs20 = new List<ComboBoxPairs>();
                                foreach (var lItem in listStatusIn20)
                                {
                                    lComboBoxPairs20.Add(new ComboBoxPairs(lItem.statusName, lItem.ID.ToString()));
                                }
                                lHtmlR = S.MakeTreeSelect(lComboBoxPairs20, defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.MultiUser://树型下拉2
                                //先取状态
                                List<CooStatusDTO> listStatusIn19 = (from c in listStatus where c.flowControlId == cp.y1.ID select c).ToList();
                                List<cUser> listcUsr19 = CacheDataService.listCusers();
                                // Cross join of statuses and users: a user is kept when its
                                // RoleIds contains the status name as a case-insensitive
                                // substring, so status "Admin" also matches role "SuperAdmin", and
                                // a user matched by two statuses yields two options.
                                var lcp =
                                    from c in listStatusIn19
                                    from d in listcUsr19
                                    where
                                    d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                    select new { c, d };
                                // ToList runs the query once here; each option shows the user's
                                // XingMing and uses UserId as its value.
                                var test1 = lcp.ToList();
                                List<ComboBoxPairs> lComboBoxPairs19 = new List<ComboBoxPairs>();
                                lComboBoxPairs19.AddRange(
                                    from s in test1
                                    select new ComboBoxPairs(s.d.XingMing, s.d.UserId.ToString()));
                                lHtmlR = S.MakeTreeSelect(lComboBoxPairs19, defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.NamePlus://下拉框流转
                                //先取状态
                                List<CooStatusDTO> listStatusIn12 = (from c in listStatus where c.flowControlId == cp.y1.ID select c).ToList();
                                List<cUser> listcUsr = CacheDataService.listCusers();
                                var lcp12 =
                                    from c in listStatusIn12
                                    from d in listcUsr
                                    where
                                    d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                    select new { c, d };
                                var test112 = lcp12.ToList();
                                List<ComboBoxPairs> lComboBoxPairs12 = new List<ComboBoxPairs>();
                                // The no-choice entry uses an empty Guid as its value because the
                                // other values in this list are user ids.
                                lComboBoxPairs12.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                                lComboBoxPairs12.AddRange(
                                    from s in test112
                                    select new ComboBoxPairs(s.d.XingMing, s.d.UserId.ToString()));
                                lHtmlR = S.MakeSelect(lComboBoxPairs12, defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.MultiSelectWord://状态选择
                                List<CooStatusDTO> listStatusIn13 = (from c in listStatus where c.flowControlId == cp.y1.ID select c).ToList();

                                List<ComboBoxPairs> lComboBoxPairs13 = new List<ComboBoxPairs>();
                                lComboBoxPairs13.Add(new ComboBoxPairs("请选择", "0"));
                                foreach (var lItem in listStatusIn13)
                                {
                                    lComboBoxPairs13.Add(new ComboBoxPairs(lItem.statusName, lItem.ID.ToString()));
                                }
                                // Same options as the status select above, including the "0"
                                // entry, but built with MakeSelectAuth.
                                lHtmlR = S.MakeSelectAuth(lComboBoxPairs13, defaultValue, cp.y1);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            case ConstValue.PatternType.Inherit://带搜索父
                                 
                                // categoryId.Value throws InvalidOperationException when the
                                // pattern has no categoryId, which ends the whole page build
                                // before anything is shown.
                                lHtmlR = S.MakeInputParent(cp.y1, defaultValue,cp.y1.categoryId.Value);
                                if (istemCateAuth == 0)
                                {
                                    //没有权限
                                    lHtmlR = "";
                                }
                                sContent = S.HtmlR(sContent, cp.y1.eName, lHtmlR);
                                break;
                            default: break;
                        }
                  
                }
            }

            // The page is loaded from a string and has no file URL of its own; the base tag set
            // above is what lets relative links reach files under the template folder.
            wb.NavigateToString(sContent);
        }
    }

}
