/*
 * Builds a Razor list view for the current page and category from cached page, element and pattern
 * definitions, and writes it to template\Views\<category eName>\List_<pageName>.cshtml.
 * makeListTemplate reads the window's pageId and cateId, finds the page's first child page of each
 * page type, and collects the patterns placed on the List child page, keeping direct patterns
 * apart from related ones grouped by child-page category. It loads List_Base.cshtml as a skeleton
 * and fills three marker regions: a search row built from the CommonRequire page, column headers
 * from the list views, and a per-row body that can hold nested child tables. It then sets the view
 * title and swaps in a script link, creating a stub .js file only when none exists.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web.Razor;
using System.Web.Razor.Generator;
using System.Windows;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.Text;
using System.ServiceModel.Channels;
using System.Windows.Controls;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        /// <summary>
        /// 制作列表模板 elementToelelment
        /// </summary>
        void makeListTemplate()
        {
            /*
            对应到列表显示、查询和页面信息
             * 1. 得到当前页面id、
                2.读取指标信息 根据页面获得指标——》控件-->index,>="<>
                3.输出显示列表中的标题。
                   页面的列表标题：根据页面寻找父lb_　＝1的，显示其名字：outTitle
                4.列表中的内容：根据查询语言的结果集合显示。
                    <td><span>型号:</span> {Coo:text F_id=2&1}</td>
                    <td><span>企业:</span> {Coo:text F_id=3&1}</td>
             */
            //*******1准备基础数据
            List<CooItemPatternDTO> allPats = ClientCore.CacheDataService.listPatternDTOs();
            // Patterns are matched to pages through these element records: an element ties a
            // patternId to a pageId, and isRelated marks patterns that belong to a related child
            // category.
            CooPageElementDTO[] eles = ClientCore.CacheDataService.listCooPageElementDTOs().ToArray();

            var allPagesx = ClientCore.CacheDataService.listCooPageDTOs();

            // Only the first child page of each page type is kept; later pages of the same type
            // are ignored. Without a List child page the window says so and closes.
            var subPagesx = allPagesx.Where(x => x.parentId == pageId).ToList();
            // The current page supplies pageName for the output and script file names and UIname
            // for the view title, so pageId must match a cached page or the later property reads
            // throw.
            CooPageDTO currentPage = allPagesx.Find(x => x.ID == pageId);
            //根据页面分类（summary、list、view）记录页面。
            Dictionary<int, CooPageDTO> typePages = new Dictionary<int, CooPageDTO>();
            // Pages are added in the order listPageDTOs returns them, so "first" means first in
            // that order. The int cast keys the dictionary by the numeric pageType, which the
            // ConstValue.PageType lookups below rely on.
            foreach (var p in subPagesx)
                if (!typePages.Keys.Contains((int)p.pageType))
                    typePages.Add((int)p.pageType, p);
            //1.2 描述 类别下的列表信息 
            //<% #rr("my", "D_No=2") %>首先根据 关联的父元素=1  
            //获取列表相关模式
            if (!typePages.ContainsKey(ConstValue.PageType.List))
            {
                // This check has to come before the queries below, because each of them indexes
                // typePages[List] and would throw KeyNotFoundException if the entry were missing.
                MessageBox.Show("列表页父页面未关联");
                this.Close();
                return;
            }
            // The cross join filtered on c.ID == d.patternId works as an inner join. A pattern
            // placed on the List page by more than one element appears once per element. Because
            // the filter is != true, elements whose isRelated is null count as direct.
            List<CooItemPatternDTO> listPatterns = (
                        from a in
                            from c in allPats
                            from d in eles
                            select new { c, d }
                        where a.c.ID == a.d.patternId && a.d.pageId == typePages[ConstValue.PageType.List].ID && a.d.isRelated != true
                        select a.c
                ).ToList();

            //获得该类别下关联内容
            Dictionary<int, List<CooItemPatternDTO>> dicChildren = new Dictionary<int, List<CooItemPatternDTO>>();
            // Holds the patterns flagged as related on the List page. The nested child tables are
            // built from dicChildren below, not from this list.
            var allRelatePats = (
                   from a in
                       from c in allPats
                       from d in eles
                       select new { c, d }
                   where a.c.ID == a.d.patternId && a.d.pageId == typePages[ConstValue.PageType.List].ID && a.d.isRelated == true
                   select a.c
           ).ToList();
            var cids = allRelatePats.Select(x => x.categoryId.Value).Distinct().ToList();
            // Grandchild pages: the children of the List page. Each one is a nested sub-list shown
            // inside the first column of every row.
            var childPage = allPagesx.Where(x => x.parentId == typePages[ConstValue.PageType.List].ID).ToList();

            // Every child page gives one dicChildren entry keyed by its categoryId. A child page
            // with a null categoryId makes .Value throw, and two child pages with the same
            // category make Add throw ArgumentException.
            foreach (var cp in childPage)
            {
                var prts = (
                         from a in
                             from c in allPats
                             from d in eles
                             select new { c, d }
                         where a.c.ID == a.d.patternId && a.d.pageId == cp.ID
                         select a.c
                 ).ToList();
                // Unlike listPatterns, this query does not filter on isRelated, so every pattern
                // placed on the child page becomes a column of its nested table.
                dicChildren.Add(cp.categoryId.Value, prts);
            }

            //俩种情况区别在于子页面是否被生成
            //若被生成，则按照层级关系 获得数据。 若没有生成则 直接获得；在最下面追加一个空数据定义。

            //1.1 描述 字描述  data object alias
            //获得类别--getCategory 
            var cate = ClientCore.CacheDataService.listCategory().Find(x => x.ID == cateId);
            //将创建文件的文件夹设置好
            //判断该模版所对应的文件夹是否存在，若不存在就创建
            if (!Directory.Exists(Environment.CurrentDirectory + "\\template\\Views\\" + cate.eName + "\\"))
            {
                // cateId must match a cached category, because cate.eName names the output folders
                // for both the view and the script.
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\template\\Views\\" + cate.eName + "\\");
            }
            //将模板写入RAZEL文件
            //将视图模板写入到Razor文件中
            //将视图模版写入到cs文件中
            //cs文件中需要的是key和value键值对。value在程序读取时动态赋值
            string allText = string.Empty;

            //创建后端逻辑control文件
            string outCs = Environment.CurrentDirectory + "\\template\\Views\\" + cate.eName + "\\List_" + currentPage.pageName + ".cshtml";
            //若该控制器文件已存在，则将其删除from indexer
            if (System.IO.File.Exists(outCs))
            {
                // An existing List_<page>.cshtml is kept by renaming it with a timestamp suffix,
                // so regenerating never overwrites a previous view.
                DateTime nowTime = DateTime.Now;
                // The regex drops every non-digit, including separators, spaces and any AM/PM
                // text, so the suffix is just the digits of the culture-formatted current time.
                // Two runs within the same second would produce the same name, and File.Move would
                // then throw.
                String nowTimes = System.Text.RegularExpressions.Regex.Replace(nowTime.ToString(), @"\D", "");
                // The rename happens before the base template is checked, so a missing
                // List_Base.cshtml still leaves the old view moved aside and nothing written in
                // its place.
                System.IO.File.Move(outCs, Environment.CurrentDirectory + "\\template\\Views\\" + cate.eName + "\\List_" + currentPage.pageName + "_" + nowTimes + ".cshtml");
            }
            //创建后端的View视图 ====razor view
            //获得页面文本内容
            string tFilePath = Environment.CurrentDirectory + "\\template\\Views\\CooTemplate\\List_Base.cshtml";
            // List_Base.cshtml is the skeleton for every list view. It must contain the part1,
            // part2 and part3 marker pairs, the ViewBag.Title assignment and a Window comment
            // block for the replacements at the end to apply.
            if (System.IO.File.Exists(tFilePath))
            {
                using (StreamReader sr = new StreamReader(tFilePath, Encoding.UTF8))
                {
                    allText = sr.ReadToEnd();
                    sr.Close();
                }
            }
            else
                return;
            // _addcontent collects the search-row HTML for part1. ac counts the cells placed in
            // the current table row so that a new row starts after every third cell.
            string _addcontent;
            int ac = 0;
            //html页面定义未完成  <1.2>
            //页面中列表影藏的字定义 应该只有一行！
            //列表 标题定义
            //定义显示
            _addcontent = @"<tr>";
            //根据类别 判断数据值
            ac = 0;
            // Search fields come only from the CommonRequire child page. Without that page the
            // search area holds just the sort selector and the buttons.
            if ((typePages.Keys.Contains(ConstValue.PageType.CommonRequire)))
            {
                #region 列表类型模式
                // Each matched pattern becomes a labelled cell holding a {Coo:kind __c<ID>}
                // placeholder. The kind is chosen from the pattern type, and the __c prefix plus
                // pattern ID is the same field name the row body uses.
                var eleOns = (
                        from a in
                            from d in eles
                            from c in allPats
                            select new { c, d }
                        where a.c.ID == a.d.patternId && a.d.pageId == typePages[ConstValue.PageType.CommonRequire].ID
                        select a.c
               ).ToList();
                // ac is incremented before the switch, so a pattern type that emits no cell (the
                // default branch) still counts toward the three-per-row break.
                foreach (var ele in eleOns)
                {
                    ac++;
                    switch (ele.pTypeId)
                    {
                        //文本类
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.CheckBox:
                        // Pattern types that share a branch share a placeholder kind:
                        // PublicPermission renders like CheckBox, and Number renders like
                        // SmallText as stext.
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.PublicPermission:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:checkbox __c" + ele.ID + "}</td>";
                            break;

                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.MultiSelect:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.NamePlus:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.MultiSelectWord:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.MultiUser:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.MultiStatus:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:multiSelect __c" + ele.ID + "}</td>";
                            break;


                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.SmallText:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Number:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:stext __c" + ele.ID + "}</td>";
                            break;
                        //编辑类
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.TextArea:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.HTML:
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Tag:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:text __c" + ele.ID + "}</td>";
                            break;

                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Date:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:sdatebox __c" + ele.ID + "}</td>";
                            break;
                        case ConstValue.PatternType.Index:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:index __c" + ele.ID + "}</td>";
                            break;
                        case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Inherit:
                            _addcontent += "<td><span>" + ele.pName + ":</span>{Coo:inherit __c" + ele.ID + "}</td>";
                            break;
                        default:
                            break;
                    }
                    // Example: with four search patterns, ac reaches 3 on the third and closes the
                    // row. The fourth pattern makes ac 4, and the sort cell below makes it 5, so
                    // both sit in the second row, which the button cell closes.
                    if (ac % 3 == 0) _addcontent += "</tr><tr>";
                }
                #endregion
            }
            #region 排序

            //|select _order={{{1|排序:/}│排序字段/=1|数字升序/=0|数字降序/=2|别名升序/=3|别名降序/}}}
            _addcontent += @"<td>               <span>排序:</span> {Coo:select _order}</td>";
            // The sort selector is counted like any other cell, so it can also trigger a row break
            // when it lands on a multiple of three.
            ac++;
            if (ac % 3 == 0) _addcontent += "</tr><tr>";
            // The button cell always ends with </tr>, closing whichever row is open. If the sort
            // cell has just triggered a break, the buttons sit alone in a fresh row.
            _addcontent += @"<td> <div class=""btn_0"" >
            <a class=""fs14"" href=""#""  id=""submit""> 查 询 </a>  <a class=""fs14"" href=""#"" id=""clear""  > 清 空 </a>  <a class=""fs14"" href=""#"" id=""reflesh""  > 刷 新 </a>  <a class=""fs14"" href=""#"" id=""choice""  > 选 择 </a>
         回收站<input type=""checkbox"" id=""_sys_status"" tag=""edit"" />   </div></td></tr>";
            #endregion

            //获得IndexID的值以便作为关联项
            List<CooItemPatternDTO> relatePats = listPatterns.Where(x => x.pTypeId == ConstValue.PatternType.Index && x.categoryId == cateId).ToList();
            // The first Index pattern of this category among the direct List patterns serves as
            // the row key. It is used for the row checkbox id, the tag ids and the argument that
            // loads nested child rows. Without one, generation stops; unlike the other early
            // exits, the window stays open.
            if (relatePats.Count == 0)
            {
                MessageBox.Show("列表必须包含IndexId项");
                return;
            }
            //***视图列表需要的字段
            string strHead = string.Empty; //显示的列标题。列表@{List}中定义
            //1行为columns——列，2,列顺序。
            var viewPage = subPagesx.Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.List).ToList();
            // subPagesx already holds only children of pageId, so viewPage[0] is the same first
            // List page that typePages selected.
            if (viewPage.Count == 0)
            {
                MessageBox.Show("列表页父页面未关联");
                this.Close();
                return;
            }
            // Each list view defined for that page becomes one column, ordered by vorder. The same
            // ordered list drives both the header cells here and the body cells below, so the two
            // stay aligned.
            var lvs = ClientCore.CacheDataService.ListViews(cateId).Where(x => x.pageId == viewPage[0].ID).OrderBy(y => y.vorder).ToList();
            // Header cells are concatenated with no enclosing <tr>; part2 in the base template
            // supplies the row around them.
            foreach (var v in lvs)
            {
                strHead += "<th>" + v.panelName + "</th>";
            }

            //-----/根据定义得到指标id代码  <1.3>
            var listViewItems = ClientCore.CacheDataService.listViewItems(cateId);
            // Joins each list view to its view items, then to listPatterns, so a view item appears
            // only when its pattern is a direct List pattern. Items whose pattern is related or
            // missing are silently left out of the column.
            var vps = (from x in
                           from a in
                               from c in lvs
                               from l in listViewItems
                               select new { c, l }
                           where a.l.viewId == a.c.ID
                           from pt in listPatterns
                           where a.l.patternId == pt.ID
                           select new { pt.pTypeId, pt.pName, pt.eName, a.l.viewId, a.l.vorder, a.l.patternId }
                       orderby x.viewId
                       select x
         ).ToList();
            //视图显示需要的字段
            string selecediTemCon = string.Empty;
            // Only the first column gets the attSTR wrapper div and the nested child tables.
            // isfirst is cleared after that column is built.
            bool isfirst = true;
            foreach (var v0 in lvs)
            {
                // The number of items in a view picks the layout: one item is written inline
                // without a label, none gives an empty cell, and two or more give an inner table
                // with one row per item.
                var vps0 = vps.Where(x => x.viewId == v0.ID).OrderBy(c => c.vorder).ToList(); //获得此视图面板下的状态
                selecediTemCon += "<td>";
                // attSTR is a Razor variable declared in the per-row code that is prepended below,
                // so this div picks up the same level class and colour as the row.
                if (isfirst) selecediTemCon += "<div  @(attSTR)>";
                //查询模式
                switch (vps0.Count)
                {
                    // The loop runs once here. The generated expressions read the current row
                    // through a, and the helpers P and M, which the part3 region of the base
                    // template has to provide.
                    case 1:
                        for (int i = 0; i < vps0.Count; i++)
                        {
                            switch (vps0[i].pTypeId)
                            {
                                // The branches below emit Razor that formats each field through P
                                // helpers according to its pattern type. Types without a branch,
                                // such as PublicPermission or Inherit, add nothing to the cell.
                                case ConstValue.PatternType.MultiStatus:
                                case ConstValue.PatternType.MultiUser:
                                    selecediTemCon += " @(P.LN(a.__c" + vps0[i].patternId + "))";
                                    break;
                                case ConstValue.PatternType.Date:
                                    selecediTemCon += " @(P.SD(a.__c" + vps0[i].patternId + "))";
                                    break;
                                case ConstValue.PatternType.CheckBox:
                                case ConstValue.PatternType.TextArea:
                                case ConstValue.PatternType.Number:
                                case ConstValue.PatternType.SmallText:
                                case ConstValue.PatternType.Index:
                                    selecediTemCon += " @(a.__c" + vps0[i].patternId + ") ";
                                    break;
                                case ConstValue.PatternType.HTML:
                                    selecediTemCon += " @(P.HTMLSUB(a.__c" + vps0[i].patternId + ",250)) ";
                                    break;
                                case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Picture:
                                    // Picture emits a Razor code block that first stores P.IMG's
                                    // result in a local named a__c<ID> and then outputs it. The
                                    // name is unique per pattern within a row.
                                    selecediTemCon += " @{\r\n" +
                                    @"                                                  var a__c" + vps0[i].patternId + @" = P.IMG(a.__c" + vps0[i].patternId + @");                                          
                                                     @a__c" + vps0[i].patternId + @"
                                                 }";
                                    break;
                                case ConstValue.PatternType.MultiSelect:
                                    selecediTemCon += " @(P.N(a.__c" + vps0[i].patternId + "))<br />";
                                    break;
                                case ConstValue.PatternType.MultiSelectWord:
                                    selecediTemCon += "@(P.N(a.__c" + vps0[i].patternId + "))<br />";
                                    break;
                                case ConstValue.PatternType.NamePlus:
                                    selecediTemCon += "@(a.__c" + vps0[i].patternId + ".XingMing)<br />";
                                    break;
                                case ConstValue.PatternType.Tag:
                                    // Tag emits a loop over the field cast to
                                    // List<CooTagNormalDTO>, giving each tag a span that passes
                                    // its name and the row key to tagRemoveExternal. When
                                    // M.IsTagEditable is true it adds an editable span whose id is
                                    // tag_<row key>.
                                    selecediTemCon += "标签:  @{\r\n" +
                                        @"                                                            var t" + vps0[i].patternId + @" = (List<CooTagNormalDTO>)(a.__c" + vps0[i].patternId + ");\r\n" +
                                        @"                                                            foreach (var b in t" + vps0[i].patternId + @")
                                                            {                            
                                                                <span onclick=""tagRemoveExternal('@b.tagName','@a.__c" + relatePats[0].ID + @"')"" class=""vtag"" >  @b.tagName</span>                          
                                                            }
                                                      }
                                                       <br /><br />
                                                       @{
                                                           if (M.IsTagEditable)
                                                            {
                                                       <div >
                                                         <span contentEditable=true style=""width:60px;background-color:ThreeDShadow;"" val=""@(a.__c" + relatePats[0].ID + @")"" class=""tagClass"" id=""tag_@(a.__c" + relatePats[0].ID + @")"" > </span>
                                                         <div >
                                                    
                                                          </div>
                                                       </div>         }
                                                        }";
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // A view with no matching items still gets its <td>, which keeps the body
                    // columns in line with the headers.
                    case 0:
                        break;
                    default:
                        // In the multi-item layout, most types get a "name: " label, but HTML,
                        // Picture, MultiSelectWord and NamePlus rows are written without one.
                        selecediTemCon += @"<table><tbody>";
                        for (int i = 0; i < vps0.Count; i++)
                        {
                            switch (vps0[i].pTypeId)
                            {
                                case ConstValue.PatternType.MultiStatus:
                                case ConstValue.PatternType.MultiUser:
                                    selecediTemCon += "<tr><td><span>" + vps0[i].pName + ": </span>@(P.LN(a.__c" + vps0[i].patternId + "))</td></tr>";
                                    break;
                                case ConstValue.PatternType.Date:
                                    selecediTemCon += "<tr><td><span>" + vps0[i].pName + ": </span>@(P.SD(a.__c" + vps0[i].patternId + "))</td></tr>";
                                    break;
                                case ConstValue.PatternType.CheckBox:
                                case ConstValue.PatternType.TextArea:
                                case ConstValue.PatternType.Number:
                                case ConstValue.PatternType.SmallText:
                                case ConstValue.PatternType.Index:

                                    selecediTemCon += "<tr><td><span>" + vps0[i].pName + ": </span>@(a.__c" + vps0[i].patternId + ") </td></tr>";
                                    break;
                                case ConstValue.PatternType.HTML:
                                    selecediTemCon += "<tr><td>@(P.HTMLSUB(a.__c" + vps0[i].patternId + ",250)) </td></tr>";
                                    break;
                                case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Picture:
                                    selecediTemCon += " @{\r\n" +
                                    @"                                                  var a__c" + vps0[i].patternId + @" = P.IMG(a.__c" + vps0[i].patternId + @");                                          
                                                     <tr><td>@a__c" + vps0[i].patternId + @"</td></tr>
                                                 }";
                                    break;
                                case ConstValue.PatternType.MultiSelect:
                                    selecediTemCon += "<tr><td><span>" + vps0[i].pName + ": </span>@(P.N(a.__c" + vps0[i].patternId + ")) </td></tr>";
                                    break;
                                case ConstValue.PatternType.MultiSelectWord:
                                    selecediTemCon += "<tr><td>@(P.N(a.__c" + vps0[i].patternId + "))</td></tr>";
                                    break;
                                case ConstValue.PatternType.NamePlus:
                                    selecediTemCon += "<tr><td>@(a.__c" + vps0[i].patternId + ".XingMing)</td></tr>";
                                    break;
                                case ConstValue.PatternType.Tag:
                                    selecediTemCon += "<tr><td>标签:  @{\r\n" +
                                        @"                                                            var t" + vps0[i].patternId + @" = (List<CooTagNormalDTO>)(a.__c" + vps0[i].patternId + ");\r\n" +
                                        @"                                                            foreach (var b in t" + vps0[i].patternId + @")
                                                            {                            
                                                                <span onclick=""tagRemoveExternal('@b.tagName','@a.__c" + relatePats[0].ID + @"')"" class=""vtag"" >  @b.tagName</span>                          
                                                            }
                                                      }
                                                       <br /><br />
                                                       @{
                                                           if (M.IsTagEditable)
                                                            {
                                                       <div >
                                                         <span contentEditable=true style=""width:60px;background-color:ThreeDShadow;"" val=""@(a.__c" + relatePats[0].ID + @")"" class=""tagClass"" id=""tag_@(a.__c" + relatePats[0].ID + @")"" > </span>
                                                         <div >
                                                    
                                                          </div>
                                                       </div>         }
                                                        }  </td></tr>";
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                }


                // Closes the inner table opened in the default branch. It uses the same Count > 1
                // test, so tags stay balanced.
                if (vps0.Count > 1)
                    selecediTemCon += "</tbody></table>";

                // Nested child tables are placed after the wrapper div closes, inside the first
                // column, so they appear under that column's values in every row.
                if (isfirst)
                {
                    selecediTemCon += @"</div>";

                    #region 获得子页面
                    //获取子层
                    foreach (int c in dicChildren.Keys)
                    {
                        // Child columns are ordered by pattern ID, not by any view order, and the
                        // same ordered list drives both the header and the cells.
                        var pats = dicChildren[c].OrderBy(x => x.ID).ToList();
                        string tableHeader = string.Empty;
                        tableHeader += "<tr>";
                        foreach (CooItemPatternDTO pt in pats)
                        {
                            tableHeader += "<th>" + pt.pName + "</th>";
                        }
                        tableHeader += "</tr>";
                        // For child category c and row-key pattern k, the generated code is var
                        // r__cc<c> = M.RR("__cc<c>", a.__c<k>). For example, with c = 7 and k = 12
                        // it loads "__cc7" rows for the value a.__c12. The hr and table are
                        // written only when that call returns rows.
                        selecediTemCon += @"<div name=""__np" + c + @"""  class=""nestedPage"" >
                                             @{               
                                                  var r__cc" + c + @" = M.RR(""__cc" + c + @""", a.__c" + relatePats[0].ID + @");
                                                  if (r__cc" + c + @".Count > 0)
                                                  {
                                                  <hr  style=""border-top: dotted 1px;"" />
                                                  <table >" + tableHeader + @" 
                                                   ";
                        // Each returned child row is bound to h, so the cell expressions below
                        // read h.__c<ID> instead of a.__c<ID>.
                        selecediTemCon += @"   
                                                  @foreach (var h in r__cc" + c + @")
                                                  {";
                        //定义内部value计数器
                        var pcnum = 0;
                        //循环定义每行 每个列值；每个cell值。
                        selecediTemCon += "<tr>";
                        // Every pattern gets a <td>, even when its type emits nothing, so child
                        // cells stay aligned with tableHeader.
                        foreach (CooItemPatternDTO pt in pats)
                        {
                            selecediTemCon += "<td>";
                            //根据不同的数据类型 设定客户端属性 
                            switch (pt.pTypeId)
                            {
                                case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.MultiSelect:
                                    selecediTemCon += " @(P.N(h.__c" + pt.ID + "))";
                                    break;
                                case ConstValue.PatternType.MultiStatus:
                                case ConstValue.PatternType.MultiUser:
                                    selecediTemCon += " @(P.LN(h.__c" + pt.ID + "))";
                                    break;
                                case ConstValue.PatternType.Date:
                                    selecediTemCon += " @(P.SD(h.__c" + pt.ID + "))";
                                    break;
                                case ConstValue.PatternType.CheckBox:
                                case ConstValue.PatternType.TextArea:
                                case ConstValue.PatternType.Number:
                                case ConstValue.PatternType.SmallText:
                                case ConstValue.PatternType.Index:
                                    selecediTemCon += " @(h.__c" + pt.ID + ") ";
                                    break;
                                case ConstValue.PatternType.HTML:
                                    selecediTemCon += " @(P.HTMLSUB(h.__c" + pt.ID + ",250)) ";
                                    break;
                                case CyvaVel.WcfCommon.Entities.ConstValue.PatternType.Picture:
                                    selecediTemCon += " @{\r\n" +
                                    @"                                                  var a__h__c" + pt.ID + @" = P.IMG(h.__c" + pt.ID + @");                                          
                                                     @a__h__c" + pt.ID + @"
                                                 }";
                                    break;
                                case ConstValue.PatternType.MultiSelectWord:
                                    selecediTemCon += "@(P.N(h.__c" + pt.ID + "))";
                                    break;
                                case ConstValue.PatternType.NamePlus:
                                    selecediTemCon += "@(h.__c" + pt.ID + ".XingMing)";
                                    break;
                                case ConstValue.PatternType.Tag:
                                    // Tag columns in nested tables render as empty cells; only the
                                    // main row handles tags.
                                    break;
                                default:
                                    break;
                            }
                            selecediTemCon += "</td>";
                            pcnum++;
                        }
                        selecediTemCon += "</tr>";
                        // Closes the generated foreach over the child rows.
                        selecediTemCon += " } ";
                        selecediTemCon += @"</table>";
                        // The two braces close the if (Count > 0) block and then the @{ block
                        // opened for this child category, before the nestedPage div ends.
                        selecediTemCon += @" } }</div>";
                    }
                    #endregion
                    // Clearing isfirst here stops later columns from repeating the wrapper div and
                    // the nested tables.
                    isfirst = false;
                }
                selecediTemCon += "</td>";
            }

            // Builds the row prefix in front of the columns. A leading Razor statement sets attSTR
            // when a.__c0 is positive; for example, a.__c0 = 2 gives class='level_2' with a green
            // background. Then comes the <tr> and a handle cell whose checkbox id carries the
            // row-key value.
            selecediTemCon = @"  if (a.__c0 > 0) attSTR = ""class='level_"" + a.__c0 + ""' style='background-color:#CCFFCC;' "";
           <tr id=""tr_62"" @(attSTR)  >
                <td class=""handle"" >
                   <input id=""checkbox_@(a.__c" + relatePats[0].ID + @")"" name=""mainCheckBox"" type=""checkbox"" value=""1""  />
                </td>" + selecediTemCon;
            //设置显示的处理中的文本
            selecediTemCon += @"</tr>";
            //创建html视图
            allText = Regex.Replace(allText, @"(<\!--part1-->)[\s\n]*?\1", "<!--part1-->" + _addcontent + "<!--part1-->", RegexOptions.IgnoreCase);
            // Each partN pattern matches only a marker pair with nothing but whitespace between
            // them. It rewrites the pair with the generated content between the markers, so a
            // template whose marker pair already encloses content is left unchanged.
            allText = Regex.Replace(allText, @"(<\!--part2-->)[\s\n]*?\1", "<!--part2-->" + strHead + "<!--part2-->", RegexOptions.IgnoreCase);
            allText = Regex.Replace(allText, @"(<\!--part3-->)[\s\n]*?\1", "<!--part3-->" + selecediTemCon + "<!--part3-->", RegexOptions.IgnoreCase);
            // The title pattern needs whitespace on both sides of = and a non-empty quoted value;
            // a template written as ViewBag.Title="" or without spaces keeps its original title.
            Regex r = new Regex("ViewBag.Title\\s+=\\s+\"[^\"]+\"");
            //html页面定义  <2.3>
            allText = r.Replace(allText, "ViewBag.Title = \"" + currentPage.UIname + "\"");

            #region //创建编辑界面的内嵌JS .js文件

            // Matches a block that starts with <!--Window...> and ends with the same
            // <!--Window...> text. The backreference \1 forces both markers to carry the same
            // suffix.
            Regex r1 = new Regex(@"<\!--Window([^>]*?)>[\s\S]*?<\!--Window\1>", RegexOptions.IgnoreCase);
            // The script path is relative to template\js. The same relative path becomes the src
            // of the script tag inserted into the view.
            string pjs = cate.eName + "\\Window_" + currentPage.pageName + ".js";
            //processjs_realpath
            if (!System.IO.File.Exists(Environment.CurrentDirectory + "\\template\\js\\" + pjs))
            {
                if (!Directory.Exists(Environment.CurrentDirectory + "\\template\\js\\" + cate.eName + "\\"))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "\\template\\js\\" + cate.eName + "\\");
                }
                // The stub is created only when no file exists, so edits made to an existing
                // Window script survive regeneration. The doubled braces in the interpolated
                // string produce literal braces for an empty document-ready handler.
                using (StreamWriter sw1 = new StreamWriter(new FileStream(Environment.CurrentDirectory + "\\template\\js\\" + pjs, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                    sw1.Write($@"$(document).ready(function(){{
	                                                                           {string.Empty}
                                                                                     }});
                                                           ");

            }
            // Replaces every matching Window block with a script tag for this page's file, wrapped
            // in <!--Window_<pageName>--> markers. That wrapping still fits the r1 pattern if the
            // result is ever used as a template again.
            allText = r1.Replace(allText, "<!--Window_" + currentPage.pageName + @"-->
                          <script src=""" + cate.eName + @"\Window_" + currentPage.pageName + @".js"" type=""text/javascript""></script>       
                         <!--Window_" + currentPage.pageName + @"-->
                        ");
            #endregion
            // FileMode.Create writes the finished view to outCs. Any earlier file at that path has
            // already been renamed aside.
            using (StreamWriter sw = new StreamWriter(new FileStream(outCs, System.IO.FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
            {
                sw.Write(allText);
            }
        }
    }
}
