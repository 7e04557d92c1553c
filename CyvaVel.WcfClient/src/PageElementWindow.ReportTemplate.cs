/*
 * Builds a report view file for the current page from a shared base template, and creates an empty
 * script file for it if none exists. Child pages of the current page are indexed by page type. The
 * search fields of the report-search child are turned into a table of placeholder cells, three to
 * a row, followed by a sort cell and a button cell. That markup, the page title and a script
 * reference are spliced into the base template by regex. The result is written to the category's
 * view folder after any earlier report file is renamed aside.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        /// <summary>
        /// 生成报表模板
        /// </summary>
        private void makeReportTemplate()
        {
            List<CooItemPatternDTO> allPats = CacheDataService.listPatternDTOs();
            List<CooPageElementDTO> allPageDTOs = CacheDataService.listCooPageElementDTOs();
            List<CooPageDTO> pageDtos = CacheDataService.listCooPageDTOs();
            // Child pages are those whose parentId equals this window's pageId; selfPage is the
            // current page itself.
            List<CooPageDTO> childPages = pageDtos.Where(x => x.parentId == this.pageId).ToList();
            CooPageDTO selfPage = pageDtos.Find(x => x.ID == this.pageId);
            // Maps each page type to one child page. A type seen again is skipped, so the first
            // child in cache order wins.
            Dictionary<int, CooPageDTO> typePages = new Dictionary<int, CooPageDTO>();
            foreach (var cp in childPages)
            {
                if (!typePages.Keys.Contains(cp.pageType.Value))
                {
                    typePages.Add(cp.pageType.Value, cp);
                }
            }
            CooCategoryDTO category = CacheDataService.listCategory().Find(x => x.ID == this.cateId);
            //创建物理文件夹
            if (!Directory.Exists(Environment.CurrentDirectory+@"\template\Views\"+category.eName+@"\"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory+@"\template\Views\"+category.eName+@"\");
            }
            string filecontent = string.Empty;
            // The target is template\Views\<category eName>\Report_<pageName>.cshtml under the
            // working directory.
            string ReportFile = Environment.CurrentDirectory + @"\template\Views\" + category.eName + @"\Report_" + selfPage.pageName+ ".cshtml";
            //先将旧的文件按时间重命名备份
            if (File.Exists(ReportFile))
            {
                // Strips every non-digit from the current time's text, giving a digits-only suffix
                // for the backup file name.
                string time = System.Text.RegularExpressions.Regex.Replace(DateTime.Now.ToString(), @"\D", "");
                File.Move(ReportFile, Environment.CurrentDirectory + @"\template\Views\" + category.eName + @"\Report_" + selfPage.pageName + "_" + time+ ".cshtml");
            }
            string foldername = Environment.CurrentDirectory + @"\template\Views\CooTemplate\Report_Base.cshtml";
            // Everything below runs only when the base template exists; otherwise no report or
            // script file is written.
            if (File.Exists(foldername))
            {
                using (StreamReader sr = new StreamReader(foldername, System.Text.Encoding.UTF8))
                {
                    filecontent = sr.ReadToEnd();
                }
                // part1 accumulates the search table's markup and starts with an open row; row
                // counts the positions used so far.
                string part1 = "<tr>";
                int row = 0;
                //看是否存在详情页面
                if (typePages.Keys.Contains(17))
                { 
                  //根据详情页面获取该页面下字段ID  
                  List<CooItemPatternDTO> pats = (from c in allPageDTOs from d in allPats  where c.patternId == d.ID&& c.pageId == typePages[ConstValue.PageType.ReportSearch].ID select d).ToList();
                  // The query joins page elements to patterns by pattern ID. A pattern referenced
                  // by several elements on that page therefore appears once per element.
                  foreach (CooItemPatternDTO i in pats)
                  {
                      // row is incremented for every pattern, including types that reach default
                      // and emit no cell. A row can therefore hold fewer than three cells.
                      row++; 
                      // Each cell is the field label plus a placeholder of the form {Coo:<kind>
                      // __c<pattern ID>}; the control type decides the kind.
                      switch (i.pTypeId)
                      {   
                          case ConstValue.PatternType.CheckBox://复选框
                                part1 = part1 + "<td><span>" + i.pName + ":</span>"+"{Coo:checkbox __c"+ i.ID + "}"+"</td>";
                              break;
                          case ConstValue.PatternType.Join://自动提示控件
                          case ConstValue.PatternType.JoinMulti://自动下拉框
                          case ConstValue.PatternType.NamePlus://pop弹出框
                          case ConstValue.PatternType.RelatedPage://pop带分页弹出框
                          case ConstValue.PatternType.MultiSelectWord://选项带图标下拉
                                part1 = part1 + "<td><span>" + i.pName + ":</span>" + "{Coo:multiSelect __c" + i.ID + "}"+ "</td>";
                              break;
                          case ConstValue.PatternType.MultiSelect://状态选择
                          case ConstValue.PatternType.MultiStatus://普通下拉控件
                                part1 = part1 + "<td><span>" + i.pName + ":</span>" + "{Coo:stext __c" +i.ID + "}"+ "</td>";
                              break;
                          case ConstValue.PatternType.TextArea://模糊查询
                          case ConstValue.PatternType.SmallText://文本输入框
                          case ConstValue.PatternType.Index://层级ID
                                part1 = part1 + "<td><span>" + i.pName + ":</span>"+ "{Coo:text __c" + i.ID + "}"+ "</td>";
                              break;
                          case ConstValue.PatternType.Date://时间控件
                                part1 = part1 + "<td><span>" + i.pName + ":</span>"+ "{Coo:sdatebox __c" + i.ID + "}"+ "</td>";
                              break;
                          case ConstValue.PatternType.Number://排序字段
                                part1 = part1 + "<td><span>" + i.pName + ":</span>"+ "{Coo:index __c" + i.ID + "}"+ "</td>";
                              break;
                          case ConstValue.PatternType.Inherit:////继承字段，如明细表获取单据ID
                              part1 = part1 + "<td><span>" + i.pName + ":</span>"+ "{Coo:inherit __c" + i.ID + "}"+ "</td>";
                              break;
                          default:
                              break;
                      }
                      // After the 3rd, 6th, … counted pattern, the current row is closed and a new
                      // one opened.
                      if (row % 3 == 0)
                      {
                          part1 = part1 + "</tr><tr>";
                      }
                
                  }
                }
                // The sort cell is always added and counts as one position. With two fields, row
                // becomes 3 here, so the buttons start a new row. With no fields, row is 1, and
                // the sort cell and buttons share the first row.
                part1 = part1+ "<td>               <span>排序:</span> "+"{Coo:select _order}"+"</td>";
                row++;
                if (row % 3 == 0)
                {
                    part1 = part1 + "</tr><tr>";
                }
                // The button cell closes the last row; it does not increment row.
                part1 = part1 + "<td> <div class=\"btn_0\" >\r\n            <a class=\"fs14\" href=\"#\"  id=\"submit\"> 查 询 </a>"+
                    "  <a class=\"fs14\" href=\"#\" id=\"clear\"  > 清 空 </a>"+
                    "  <a class=\"fs14\" href=\"#\" id=\"reflesh\"  > 刷 新 </a>"+
                    "  <a class=\"fs14\" href=\"#\" id=\"choice\"  > 选 择 </a>\r\n"+
                    "         回收站<input type=\"checkbox\" id=\"_sys_status\" tag=\"edit\" />   </div></td></tr>";
                // Replaces the text between each pair of <!--part1--> markers, keeping the
                // markers. The lazy match stops at the nearest closing marker. A template without
                // the markers is left unchanged.
                filecontent = System.Text.RegularExpressions.Regex.Replace(filecontent, @"(<\!--part1-->)[\s\S]*?(<\!--part1-->)", "<!--part1-->" + part1 + "<!--part1-->", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Matches only a non-empty quoted title, so an empty ViewBag.Title "" in the
                // template is not replaced.
                Regex r1 = new Regex(@"ViewBag.Title\s+=\s+""[^""]+""");
                filecontent = r1.Replace(filecontent, "ViewBag.Title = \"" + selfPage.UIname + "\"");
                //<!--Window-->
                Regex r2 = new Regex(@"<\!--Window([^>]*?)>[\s\S]*?<\!--Window\1>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Relative script path, category folder plus Window_<pageName>.js, reused both for
                // the file on disk and for the script src.
                string part2 = category.eName + @"\Window_" + selfPage.pageName + ".js";
                //创建js文件夹，并创建js文件
                if (!File.Exists(Environment.CurrentDirectory + @"\template\js\" + part2))
                {
                    if (!Directory.Exists(Environment.CurrentDirectory + @"\template\js\" + category.eName + @"\"))
                    {
                        Directory.CreateDirectory(Environment.CurrentDirectory + @"\template\js\" + category.eName + @"\");
                    }
                    using (StreamWriter sw = new StreamWriter(new FileStream(Environment.CurrentDirectory + @"\template\js\" + part2, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                    {
                        // Doubled braces are string.Format escapes for literal braces; the {0}
                        // slot is filled with an empty string, giving an empty ready handler.
                        sw.Write(string.Format(@"$(document).ready(function(){{
	                                                                           {0}
                                                                                     }});
                                                           ",string.Empty));
                    }                    
 
                }               
                // The whole Window block is replaced by a block named after this page that holds a
                // single script tag pointing at the generated js file.
                filecontent = r2.Replace(filecontent, "<!--Window_" + selfPage.pageName + "-->\r\n                          " +
                    "<script src=\"" + category.eName + @"\Window_" + selfPage.pageName + ".js\" type=\"text/javascript\"></script>       \r\n                         <!--Window_"+ selfPage.pageName + "-->\r\n                        ");

                // FileMode.Create truncates any existing file. Encoding.UTF8 writes a byte order
                // mark before the content.
                using (StreamWriter sw = new StreamWriter(new FileStream(ReportFile, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                {
                    sw.Write(filecontent);
                }
            }
        }
    }
}
