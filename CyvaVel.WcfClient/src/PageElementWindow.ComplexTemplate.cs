/*
 * Generates a Razor view (.cshtml) and a companion jQuery script file for a composite page from
 * cached page, element and pattern metadata. makeComplexTemplate reads the Complex_Base.cshtml
 * skeleton and builds two strings, starting with the target page and then adding its child pages
 * in order. Part1D holds C# statements that bind each page's context, and Part2D holds HTML markup
 * with {Coo:...} field placeholders. It splices both strings between paired marker comments in the
 * skeleton. ComplexCreateTemplateSingle renders one create page as a two-column table and returns
 * its select-field script through an out parameter. Before the new view is written, any existing
 * view is renamed with a time stamp, and the content that getUdc extracts from it is passed to
 * replaceUdc.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using CyvaVel.WcfClient.ClientCore;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        #region 生成模板
        /// <summary>
        /// Returns the Razor declaration for the page, e.g. cp.ID 7 gives "CreateContext __M7 =
        /// __M.ctx("__p7") as CreateContext;". The div with id "__p7" is returned through part2STR,
        /// and the script from makeSubSelect and makeSubMultiSelect is returned through jsSelect.
        /// </summary>
        private string ComplexCreateTemplateSingle(CooPageDTO cp, List<CooPageElementDTO> elements, List<CooItemPatternDTO> pats, out string part2STR, out string jsSelect)
        {
            string tempJsSelect = string.Empty;
            part2STR = string.Empty;
            string part1STR = tempJsSelect + " \r\n                                       CreateContext __M" + cp.ID + " = __M.ctx(\"__p" + cp.ID + "\") as CreateContext;";
            // The header cell spans three columns and prints the page name through the page's
            // context variable; the first field row is opened here and closed by the pairing logic
            // below.
            part2STR = part2STR + "<div id=\"__p" + cp.ID + "\" class=\"page\" tag=\"single\"  meta=\"\" > <table width=\"100%\" class=\"createTable\" cellspacing=\"0\" cellpadding=\"3\" border=\"0\"><tbody>\r\n                              <tr><th colspan=3>@__M" + cp.ID + ".pageName</th></tr><tr>\r\n                                  ";
            // Keeps only elements of this page whose patternId matches a pattern, so an element
            // with no matching pattern yields no cell; eorder fixes the left-to-right,
            // top-to-bottom cell order.
            var union = from e in elements
                        from d in pats
                        where e.pageId == cp.ID && e.patternId == d.ID
                        orderby e.eorder
                        select new { ee = e, d = d };

            var nameTask = from t in union
                           select new { ID = t.ee.ID, pp = t.d, pType = t.d.pTypeId };

            jsSelect = string.Empty;
            // The counter advances for every joined item, including types that match no case and
            // emit nothing, so such items still shift where rows break.
            int i = 0;
            foreach (var item in nameTask)
            {
                i++;
                // Each field cell holds a label and a placeholder named "__c" plus the pattern ID
                // (not the element ID), which is the id the onclick handlers and select scripts
                // refer to.
                switch (item.pType)
                {
                    //1表示复选框 21表示多行复选框
                    case 1:
                    case 21:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:ccheckbox __c" + item.pp.ID + "} </td>";
                        break;
                    //2表示下来列表
                    case 2:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cselect __c" + item.pp.ID + "} </td>";
                        // Only types 2 and 20 add script; type 12 instead relies on an inline
                        // selectSingleUser link.
                        jsSelect = jsSelect + makeSubSelect(item.pp);
                        break;
                    //12表示下来列表 和 选人
                    case 12:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cselect __c" + item.pp.ID + "} " + "<a href=\"javascript:void(0);\" onclick=\"selectSingleUser('__c" + item.pp.ID + "')\" >选择</a></td>";
                        break;
                    //3表示单行文本框
                    case 3:
                    case 4:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:ctext __c" + item.pp.ID + "} </td>";
                        break;
                    // A type-5 pattern from another category becomes a join placeholder
                    // "__j{patternID},__cc{page category}"; a pattern from the page's own category
                    // becomes a plain text field with optional markers.
                    case 5:
                        if (item.pp.categoryId != cp.categoryId)
                        {
                            part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:ctextJoin __j" + item.pp.ID + ",__cc" + cp.categoryId + " } </td>";
                        }
                        else
                        {
                            string isUnique = string.Empty;
                            string isRequire = string.Empty;
                            // Both flags are nullable, and null counts as false; when both are
                            // set, the U marker is placed before the R marker.
                            if (item.pp.required != null && item.pp.required.Value)
                            {
                                isRequire = "<i style='color:red'>R</i>";
                            }
                            if (item.pp.isUnique != null)
                            {
                                if (item.pp.isUnique.Value)
                                {
                                    isUnique = "<i style='color:red'>U</i>";
                                }
                            }
                            part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:ctext __c" + item.pp.ID + "} " + isUnique + isRequire + "</td>";
                        }
                        break;
                    case 6:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cdatebox __c" + item.pp.ID + "} </td>";
                        break;
                    case 7:
                        // Types 7 and 10 close the open row, take a full two-column row of their
                        // own and open a new one; i is not reset, so the next pairing break still
                        // follows i's parity.
                        part2STR = part2STR + "</tr><tr><td  colspan=\"2\">" + item.pp.pName + ":<br/>{Coo:ceditor __c" + item.pp.ID + "} </td></tr><tr>";
                        break;
                    case 10:
                        part2STR = part2STR + "</tr><tr><td  colspan=\"2\">" + item.pp.pName + ":<br/>{Coo:cmattachment __c" + item.pp.ID + "} </td></tr><tr>";
                        break;
                    case 11:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cattachment __c" + item.pp.ID + "} </td>";
                        break;
                    case 18:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:ctextParent __j" + item.pp.ID + ",__cc" + cp.categoryId + "} </td>";
                        break;
                    //19:多选;20:多选宽版
                    case 19:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cmultiSelect __c" + item.pp.ID + "}  <a href=\"javascript:void(0);\" onclick=\"selectUsers('__c" + item.pp.ID + "')\" >选择</a></td>";
                        break;
                    case 20:
                        part2STR = part2STR + "<td><span>" + item.pp.pName + ":</span>{Coo:cmultiSelect __c" + item.pp.ID + "} </td>";
                        jsSelect = jsSelect + makeSubMultiSelect(item.pp);
                        break;
                }
                // After every second counted item the row is closed and a new one opened, so items
                // 1–2 share a row, items 3–4 the next, and so on.
                if (i % 2 == 0)
                {
                    part2STR = part2STR + "</tr><tr>";
                }
            }
            // With an even count the final "</tr><tr>" is closed here as an empty row; e.g. two
            // text fields give "<tr>…</tr><tr></tr>".
            part2STR = part2STR + "</tr>";
            part2STR = part2STR + "</tbody></table></div>";
            // Only the declaration is returned; the markup reaches the caller solely through
            // part2STR.
            return part1STR;
        }

        /// <summary>
        /// Uses the window's pageId and cateId. The steps run in this order: read the caches,
        /// ensure the view directory exists, read the skeleton, build the target page's parts and
        /// then the child parts, splice the parts into the skeleton, write the JS file if it is
        /// absent, back up any existing view, and write the new view.
        /// </summary>
        private void makeComplexTemplate()
        {


            //获取子页面
            var childPages = CacheDataService.listCooPageDTOs().Where(x => x.parentId == pageId).OrderBy(y => y.pageOrder).ToList();

            //当前分组
            CooCategoryDTO cateDTO = CacheDataService.listCategory().Find(x => x.ID == cateId);

            //创建目录
            if (!Directory.Exists(S.BaseDirectory()+ "template\\Views\\" + cateDTO.eName + "\\")) { Directory.CreateDirectory(S.BaseDirectory()+ "template\\Views\\" + cateDTO.eName + "\\"); }
            // If pageId matches no cached page, the method returns and writes nothing, though the
            // category's view directory has already been created.
            var targetPage = CacheDataService.listCooPageDTOs().Where(x => x.ID == pageId).ToList();
            if (targetPage.Count() == 0) { return; }
            //读取模板
            string templateHTML = string.Empty;
            //元素实例
            List<CooPageElementDTO> eles = CacheDataService.listCooPageElementDTOs();
            //模式实例
            List<CooItemPatternDTO> pats = CacheDataService.listPatternDTOs();

            Regex R = new Regex(@"{\s*?Coo\s*?:\s*?([\S]+)\s*?\/\s*?", RegexOptions.IgnoreCase);
            // The skeleton is read as UTF-8 from template\Views\CooTemplate; if the file is
            // missing, StreamReader throws and nothing is generated.
            string templateFile = S.BaseDirectory()+ "template\\Views\\" + "CooTemplate\\" + "Complex_Base.cshtml";
            using (StreamReader DataReader = new StreamReader(templateFile, Encoding.UTF8))
            {
                templateHTML = DataReader.ReadToEnd();
            }

            string lastJS = string.Empty;
            string Part1D = string.Empty;
            string Part2D = string.Empty;
            string jsSelect = string.Empty;

            // The target page picks its builder by type: ComboCreate, 100 and ComboView. Any other
            // type leaves Part1D, Part2D and jsSelect empty.
            switch (targetPage[0].pageType)
            {
                case ConstValue.PageType.ComboCreate:
                    Part1D = ComplexCreateTemplateSingle(targetPage[0], eles, pats, out Part2D, out jsSelect);
                    break;
                case 100:
                    Part1D = ComplexEditTemplateSingle(targetPage[0], eles, pats, out Part2D, out jsSelect);
                    break;
                case ConstValue.PageType.ComboView:
                    Part1D = ComplexViewTemplateSingle(targetPage[0], eles, pats, out Part2D);
                    break;
                default:
                    break;
            }

            // The target page's script comes first; child scripts are appended after it in page
            // order.
            lastJS = lastJS + jsSelect;

            List<int> editPageTypes = new List<int>();
            editPageTypes.Add(2);
            editPageTypes.Add(15);
            editPageTypes.Add(19);
            editPageTypes.Add(20);
            // Adds the submit/close button bar when the target page or any child has one of these
            // types; every pageType checked must have a value, since Nullable.Value throws
            // InvalidOperationException on null.
            if (editPageTypes.Contains(targetPage[0].pageType.Value) || childPages.Any(x => editPageTypes.Contains(x.pageType.Value)))
            {
                // The bar is prepended, so it appears before the target page's markup.
                Part2D = @"       
                   <div class=""btn_01"" style=""float:right;padding:20px 20px 20px 20px;"">
                   <a class=""fs14"" href=""#"" id=""submit"" > 提 交 </a>  <a class=""fs14"" href=""#"" id=""close""  > 关 闭 </a>
                  </div>
          
                    " + Part2D;
            }

            // The hidden _sys_rid field carries the record ID for every page type, inside the top
            // page's part (its last </div>), whose fields ComplexUpdate reads it from.
            Part2D = Part2D.Insert(Part2D.LastIndexOf("</div>"), @"                <input type=""hidden""  tag=""edit"" id=""_sys_rid"" value=""@__M.rid"" name=""_sys_rid"" />        ");

            // In the loop below, part1TEMP receives each child's markup and part2TEMP receives its
            // script, which is the reverse of what their names suggest.
            string part1TEMP = string.Empty;
            string part2TEMP = string.Empty;
            // Children are handled in pageOrder, after the _sys_rid insert, so their markup is
            // appended outside the div that holds the hidden field.
            for (int i = 0; i < childPages.Count; i++)
            {
                switch (childPages[i].pageType)
                {
                    // Report-type children add nothing to the view or the script.
                    case ConstValue.PageType.Report:
                    case ConstValue.PageType.ReportSearch:
                    case ConstValue.PageType.ReportGroup:
                        break;
                    case ConstValue.PageType.Display:
                        Part1D = Part1D + ComplexViewTemplateSingle(childPages[i], eles, pats, out part1TEMP);
                        Part2D = Part2D + part1TEMP;
                        break;
                    case ConstValue.PageType.List:
                        Part1D = Part1D + ComplexViewTemplateList(childPages[i], eles, pats, out part1TEMP);
                        Part2D = Part2D + part1TEMP;

                        break;
                    case ConstValue.PageType.Edit:
                        Part1D = Part1D + ComplexEditTemplateSingle(childPages[i], eles, pats, out part1TEMP, out part2TEMP);
                        Part2D = Part2D + part1TEMP;
                        // Among child pages, only types 2 and 15 add script to the page's JS file.
                        lastJS = lastJS + part2TEMP;
                        break;
                    // List-style children of types 19 and 20 add only a declaration and markup,
                    // with no script.
                    case 19:
                        Part1D = Part1D + ComplexCreateTemplateList(childPages[i], eles, pats, out part1TEMP);
                        Part2D = Part2D + part1TEMP;
                        break;
                    case 20:
                        Part1D = Part1D + ComplexEditTemplateList(childPages[i], eles, pats, out part1TEMP);
                        Part2D = Part2D + part1TEMP;
                        break;
                    // Create children use the same single-page builder as the target page, and
                    // their select script joins lastJS.
                    case ConstValue.PageType.Create:
                        Part1D = Part1D + ComplexCreateTemplateSingle(childPages[i], eles, pats, out part1TEMP, out part2TEMP);
                        Part2D = Part2D + part1TEMP;
                        lastJS = lastJS + part2TEMP;
                        break;
                    default:
                        break;
                }

            }

            // The pattern needs "<!--part1-->" followed only by whitespace and then the same
            // marker again (the \1 backreference). The empty pair is replaced by a pair that
            // encloses Part1D; if the markers in the skeleton enclose any other content, nothing
            // is substituted.
            templateHTML = Regex.Replace(templateHTML, @"(<\!--part1-->)[\s\n]*?\1", "<!--part1-->" + Part1D + "<!--part1-->", RegexOptions.IgnoreCase);
            templateHTML = Regex.Replace(templateHTML, @"(<\!--part2-->)[\s\n]*?\1", "<!--part2-->" + Part2D + "<!--part2-->", RegexOptions.IgnoreCase);

            // The view goes to template\Views\{category eName}\Complex_{pageName}.cshtml under
            // S.BaseDirectory().
            string fileName = S.BaseDirectory()+ "template\\Views\\" + cateDTO.eName + "\\" + "Complex_" + targetPage[0].pageName + ".cshtml";

            // Matches a "<!--Window…>" comment, then any content, up to a closing comment with
            // exactly the same suffix; every such block in the skeleton is replaced.
            Regex jsReg = new Regex(@"<\!--Window([^>]*?)>[\s\S]*?<\!--Window\1>", RegexOptions.IgnoreCase);
            
            // The script file is placed under Environment.CurrentDirectory\template\js, not under
            // S.BaseDirectory() like the views.
            string jsPath = cateDTO.eName + "\\Window_" + targetPage[0].pageName + ".js";
            // The script is written only when the file does not exist yet, so an existing script
            // file is kept and this run's lastJS goes unused.
            if (!File.Exists(Environment.CurrentDirectory + "\\template\\js\\" + jsPath))
            {
                if (!Directory.Exists(Environment.CurrentDirectory + "\\template\\js\\" + cateDTO.eName + "\\"))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "\\template\\js\\" + cateDTO.eName + "\\");
                }
                if (string.IsNullOrWhiteSpace(lastJS))
                {
                    // The placeholder keeps the ready() body from being empty when no page
                    // produced script.
                    lastJS = " ; ";
                }
                // FileMode.Create truncates the file, and the doubled braces become literal
                // braces; e.g. lastJS " ; " produces "$(document).ready(function(){ ; });" with
                // surrounding whitespace.
                using (StreamWriter jsWriter = new StreamWriter(new FileStream(Environment.CurrentDirectory + "\\template\\js\\" + jsPath, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                {
                    jsWriter.Write(@"$(document).ready(function(){{
	                                                                           {0}
                                                                                     }});
                                                           ", lastJS);
                }
            }
            // The script tag is wrapped in "<!--Window_{pageName}-->" markers of the form jsReg
            // matches.
            templateHTML = jsReg.Replace(templateHTML, @"<!--Window_" + targetPage[0].pageName + @"-->
                          <script src=""" + cateDTO.eName + "\\Window_" + targetPage[0].pageName + @".js"" type=""text/javascript""></script>       
                         <!--Window_" + targetPage[0].pageName + @"-->
                        ");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            //检测当前页面是否存在，存在则先把其中定制的内容保存下来
            if (File.Exists(fileName))
            {
                using (StreamReader DataReader = new StreamReader(fileName, Encoding.UTF8))
                {
                    string tempText = DataReader.ReadToEnd();
                    dic = getUdc(tempText);
                }
                // The stamp keeps only the digits of the culture-formatted current time; two runs
                // within the same second give the same backup name, and File.Move then throws
                // IOException.
                DateTime now = DateTime.Now;
                string x = Regex.Replace(now.ToString(), @"\D", "");
                // The previous view is kept under the time-stamped name before the new file is
                // created at fileName.
                File.Move(fileName, S.BaseDirectory()+ "template\\Views\\" + cateDTO.eName + "\\" + "Complex_" + targetPage[0].pageName + "_" + x + ".cshtml");
                // The replaceUdc call runs only when getUdc returned at least one entry.
                if (dic.Count > 0)
                {
                    templateHTML = replaceUdc(templateHTML, dic);
                }
            }
            // The final view is written as UTF-8, and FileMode.Create replaces any content at
            // fileName.
            using (StreamWriter DataWriter = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
            {
                DataWriter.Write(templateHTML);
            }
        }
        #endregion
    }
}
