/*
 * Builds the text pieces that PageElementWindow puts into a page template: Razor-style markup for
 * a page's fields, and jQuery snippets that link a dependent select field to the field holding its
 * parent status. All field metadata comes from CacheDataService lookups keyed by category id. The
 * two template builders return a context declaration and hand the matching markup back through an
 * out parameter, so a caller must keep both. Fields are addressed as "__c" plus their pattern id,
 * both as model members in the markup and as element ids in the scripts. The scripts call back
 * into the host through window.external.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CyvaVel.WcfCommon;

using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient
{
    public partial class PageElementWindow : MahApps.Metro.Controls.MetroWindow
    {


        #region 子视图

        /// <summary>
        /// Returns the eName of the first Join-type pattern in cp's category, in cache order, or an
        /// empty string when the category has no such pattern.
        /// </summary>
        private string vi(CooItemPatternDTO cp)
        {

            var allpats = CacheDataService.listPatternDTOs((int)cp.categoryId);
            var thispats = allpats.Where(x => x.pTypeId == ConstValue.PatternType.Join).ToList();

            if (thispats.Count > 0)
                return thispats[0].eName;
            else
                return string.Empty;

        }

        //返回正确的子类占位名称
        private string vj(CooItemPatternDTO cp)
        {
            // Only the first view join of the category is followed; its joinCategoryId names the
            // category whose patterns supply the placeholder name.
            var jpattern = CacheDataService.listViewJoins((int)cp.categoryId);
            if (jpattern.Count > 0)
            {

                var allpats = CacheDataService.listPatternDTOs((int)jpattern[0].joinCategoryId);
                // Any pattern with a non-null isUnique value, whatever that value is, wins over
                // the person-name fallback below.
                var thispats = allpats.Where(x => x.isUnique != null).ToList();

                if (thispats.Count > 0)
                    return thispats[0].eName;

                var namepats = CacheDataService.listPatternDTOs((int)jpattern[0].joinCategoryId).Where(x => x.pTypeId == ConstValue.PatternType.PersonName).ToList();
                // Keeps person-name patterns that some join of this category points at through
                // joinPatternId, lowest ID first; only the first one is used.
                var joinpats = (from a in namepats from b in jpattern where a.ID == b.joinPatternId orderby a.ID select a).ToList();

                if (joinpats.Count > 0)
                    return joinpats[0].eName;
            }
            // Empty when the category has no joins or when no pattern in the joined category
            // qualifies.
            return string.Empty;


        }

      
        #endregion

        #region 多选的字段
      
        /// <summary>
        /// Builds a jQuery snippet for a several-status field. When the focus leaves the parent
        /// field, the snippet asks the host for this field's options. At load, if the parent
        /// already holds a value above zero, it also sends the host that value and this field's
        /// "val" attribute.
        /// </summary>
        private string makeSubMultiSelect(CooItemPatternDTO cp)
        {
            string str = string.Empty;
            // Only several-status fields (20) get a script; any other type returns an empty string.
            if (cp.pTypeId != ConstValue.PatternType.MultiStatus) return string.Empty;
            //定义一个状态集 存放所有的该属性对象为多选类型时的状态 
            var _cps = CacheDataService.listStatus((int)cp.categoryId);
            //查询出该属性对象为多选类型时的状态
            var _csRel = _cps.Where(x => x.patternId == cp.ID).ToList();
            var Patterns = CacheDataService.listPatternDTOs((int)cp.categoryId);

            // Only the first status linked to this pattern is examined. A field with no status, or
            // whose first status has no parent, gets an empty string.
            if (_csRel.Count > 0)
            {
                //判断是否存在父级
                if (_csRel[0].parentId != null)
                {
                    // The parent status must be in the same category's status list; otherwise Find
                    // returns null and reading patternId throws.
                    var relstatus = _cps.Find(x => x.ID == _csRel[0].parentId).patternId;
                    //然后根据父级判断
                    str = string.Format(@" $(""#{0}"").blur(function(){{              window.external.subMultiSelectList(""{1}"",$(this).val());        		  }});
                     if ($(""#{0}"").val()>0)
                                          {{  										  
                                              window.external.subMultiSelectListVal(""{1}"",$(""#{0}"").val(),$(""#{1}"").attr(""val"")); 
                                          }}
                   ",
                          "__c" + Patterns.Find(x => x.ID == relstatus).ID,
                          "__c" + cp.ID);

                }

            }
            return str;
        }

        #endregion
        #region 两种状态的 非递归单一字段
       //两种状态的非递归单一字段
        private string makeSubSelect(CooItemPatternDTO cp)
        {
            string str = string.Empty;
            // Only MultiSelect fields get a script. Unlike makeSubSelect2, this variant wires only
            // the blur handler and does not ask the host to fill the field when the page opens.
            if (cp.pTypeId != ConstValue.PatternType.MultiSelect) return string.Empty;

            //cp是当前的这个属性对象
            //定义一个状态集 存放所有的该属性对象为单选类型时的状态
            var _cps = CacheDataService.listStatus((int)cp.categoryId);

            //查询出该属性对象为单选类型时的状态
            var _csRel = _cps.Where(x => x.patternId == cp.ID).ToList();
            var Patterns = CacheDataService.listPatternDTOs((int)cp.categoryId);

            if (_csRel.Count > 0)
            {
                //判断是否存在父级
                if (_csRel[0].parentId != null)
                {
                    // Example: if this field's first status has parentId 7 and status 7 belongs to
                    // pattern 12, the handler is attached to #__c12 and reports to __c plus cp.ID.
                    var relstatus = _cps.Find(x => x.ID == _csRel[0].parentId).patternId;
                    //然后根据父级判断
                    str = string.Format(@" $(""#{0}"").blur(function(){{              window.external.subSelectList(""{1}"",$(this).val());        		  }});",
                                 "__c" + Patterns.Find(x => x.ID == relstatus).ID,
                                  "__c" + cp.ID);
                }

            }
            return str;
        }
        #endregion
        #region 非递归单一字段
        //加载的时候 绑定数据
        private string makeSubSelect2(CooItemPatternDTO cp)
        {
            string str = string.Empty;
            // Uses the same type check and parent lookup as makeSubSelect, but the returned script
            // also runs once at load. It calls subSelectListVal when the parent already holds a
            // value above zero.
            if (cp.pTypeId != ConstValue.PatternType.MultiSelect) return string.Empty;
            var _cps = CacheDataService.listStatus((int)cp.categoryId);

            var _csRel = _cps.Where(x => x.patternId == cp.ID).ToList();
            var Patterns = CacheDataService.listPatternDTOs((int)cp.categoryId);

            if (_csRel.Count > 0)
            {
                if (_csRel[0].parentId != null)
                {
                    var relstatus = _cps.Find(x => x.ID == _csRel[0].parentId).patternId;

                    // The parent element id is built from relstatus directly, without the pattern
                    // lookup makeSubSelect uses. This gives the same id whenever that pattern is
                    // in the category list.
                    str = string.Format(@" $(""#{0}"").blur(function(){{              window.external.subSelectList(""{1}"",$(this).val());        		  }});
                                         if ($(""#{0}"").val()>0)
                                          {{  										  
                                              window.external.subSelectListVal(""{1}"",$(""#{0}"").val(),$(""#{1}"").attr(""val"")); 
                                          }}   
                                       ",
                                          "__c" + relstatus,
                                          "__c" + cp.ID);
                }

            }
            return str;
        }

        #endregion
        #region 两种状态的 递归单选类型的字段
        /// <summary>
        /// Builds a read-only view of one page. The return value declares a ViewContext variable
        /// named __M plus the page id, fetched through __M.ctx. part2STR receives a table headed by
        /// the page name, with one labelled cell per field that reads that variable's C.__c member
        /// for the field.
        /// </summary>
        private string ComplexViewTemplateSingle(CooPageDTO cp, List<CooPageElementDTO> elements, List<CooItemPatternDTO> pats, out string part2STR)
        {
            string part1STR = string.Empty;
            part2STR = string.Empty;

            // cStatus counts the cells placed in the current table row and drives the row breaks
            // below.
            int cStatus = 0;
            part1STR = part1STR + " ViewContext __M" + cp.ID + " = __M.ctx(\"__p" + cp.ID + "\") as ViewContext;";

            part2STR = part2STR + "<div id=\"__p" + cp.ID + "\" class=\"page\" tag=\"single\"  meta=\"\" > <table width=\"100%\" class=\"createTable\" cellspacing=\"0\" cellpadding=\"3\" border=\"0\"><tbody>" +
                              "\r\n                              <tr><th colspan=3>@__M" + cp.ID + ".pageName</th></tr><tr>";

            // Patterns keep the order of pats, not element order. A pattern referenced by several
            // elements of this page is emitted once for each element.
            var pe = (from c in pats from d in elements where c.ID == d.patternId && d.pageId == cp.ID select c).ToList<CooItemPatternDTO>();

            foreach (var c in pe)
            {
                // Trace: the break fires when cStatus is 2, 5, 8 and so on. The first row
                // therefore holds two cells and later rows hold three, matching the colspan of 3
                // used by the heading and the full-width fields.
                if (cStatus % 3 == 2)
                {
                    part2STR = part2STR + "</tr><tr>";
                }
                // Field types that no case lists produce no cell and leave cStatus unchanged.
                switch (c.pTypeId)
                {
                    case ConstValue.PatternType.SmallText:
                    case ConstValue.PatternType.Number:
                    case ConstValue.PatternType.Date:
                    case ConstValue.PatternType.PersonName: //专用字段
                    case ConstValue.PatternType.Decimal:
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@__M" + cp.ID + ".C.__c" + c.ID + "</td>";
                        cStatus++;
                        break;
                    case ConstValue.PatternType.MultiSelect:
                    // Status fields, which hold status ids, are rendered through P.N, while the
                    // several-user and several-status fields below, which hold comma lists, go
                    // through P.LN.
                    case ConstValue.PatternType.MultiSelectWord:
                        // Status fields (status ids) go through P.N, while the several-user and
                        // several-status fields (comma lists) below go through P.LN.
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@(P.N(__M" + cp.ID + ".C.__c" + c.ID + "))</td>";
                        cStatus++;
                        break;
                    // Attachments and HTML take a whole row of their own. Resetting cStatus to 0
                    // restarts the count, so the row after them again gets two cells before the
                    // first break.
                    case ConstValue.PatternType.Attachments: //得到附件列表   
                        // The Razor block casts the model value to List<AttachmentDTO> and renders
                        // each item through P.IMG. The block's local variable is named after the
                        // field's eName.
                        part2STR = part2STR + "</tr><tr><td colspan='3' >" + c.pName + ":<br/>@{  var _" + c.eName + "_att = (List<AttachmentDTO>)(__M" + cp.ID + ".C.__c" + c.ID + @");
                                                            foreach (var b in _" + c.eName + @"_att)
                                                            {                            
                                                                <span class=""attachment"">  @(P.IMG(b))</span>                          
                                                            } }</td></tr><tr>";
                        cStatus = 0;
                        break;
                    case ConstValue.PatternType.HTML: //文章正文得到
                        part2STR = part2STR + "</tr><tr><td colspan='3' >" + c.pName + ":<br/> @__M" + cp.ID + ".C.__c" + c.ID + "</td></tr><tr>";
                        cStatus = 0;
                        break;

                    case ConstValue.PatternType.Picture: //类似相册的图片编辑    
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@(P.IMG(__M" + cp.ID + ".C.__c" + c.ID + "))</td>";
                        cStatus++;
                        break;
                    case ConstValue.PatternType.NamePlus:
                        // NamePlus values are shown through their XingMing member rather than as a
                        // whole object.
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@(__M" + cp.ID + ".C.__c" + c.ID + ".XingMing)</td>";
                        cStatus++;
                        break;
                    case ConstValue.PatternType.Flash:
                    case ConstValue.PatternType.Video:
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@(__M" + cp.ID + ".C.__c" + c.ID + ")</td>";
                        cStatus++;
                        break;

                    case ConstValue.PatternType.Tag:
                        // The model value is cast to List<CooTagNormalDTO>, and each tag's tagName
                        // goes into its own vtag span.
                        part2STR = part2STR + "<td >" + c.pName + ":<br/>@{\r\n                                                            " +
                                                            @"var _" + c.eName + @"_tag = (List<CooTagNormalDTO>)(__M" + cp.ID + ".C.__c" + c.ID + @");
                                                            foreach (var b in _" + c.eName + @"_tag)
                                                            {                            
                                                                <span class=""vtag"">  @b.tagName </span>                          
                                                            }
                                                                 }   </td>";
                        cStatus++;
                        break;
                    case ConstValue.PatternType.MultiUser:
                    case ConstValue.PatternType.MultiStatus:
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@(P.LN(__M" + cp.ID + ".C.__c" + c.ID + "))</td>";
                        cStatus++;
                        break;
                    case ConstValue.PatternType.Join:

                        // Join fields show their value and also emit a hidden input with id and
                        // name __c plus the pattern id. This makes the value addressable by the
                        // same selector form the scripts above use.
                        part2STR = part2STR + "<td ><span>" + c.pName + ":</span>@__M" + cp.ID + ".C.__c" + c.ID + " <input type=\"hidden\" id=\"__c" + c.ID + "\" name=\"__c" + c.ID + "\" tag=\"edit\" v=\"e\" value=\"@__M" + cp.ID + ".C.__c" + c.ID + "\" /></td>";
                        cStatus++;
                        break;



                }
            }
            // Closes whatever row is open, even if it holds no cells.
            part2STR = part2STR + "</tr>  </tbody></table></div>";


            return part1STR;

        }
        #endregion
        #region 递归单选类型的字段
        /// <summary>
        /// Builds an editable list page. The return value declares a CreateContext variable for the
        /// page. part2STR receives a container tagged "list" with an add link calling addChild for
        /// this page, and a table whose heading row and first data row come from MakePart4STR.
        /// </summary>
        private string ComplexCreateTemplateList(CooPageDTO cp, List<CooPageElementDTO> elements, List<CooItemPatternDTO> pats, out string part2STR)
        {
            string part1STR = string.Empty;
            part2STR = string.Empty;
            // Unlike the view builder, fields here follow the page elements' eorder.
            var newPats = (from c in elements from d in pats where c.patternId == d.ID && c.pageId == cp.ID orderby c.eorder select d).ToList<CooItemPatternDTO>();



            //查找子节点    
            var jpattern = CacheDataService.listViewJoins((int)cp.categoryId);
            string part3STR = string.Empty;
            // MakePart4STR returns the row cells and passes the heading cells back through
            // part3STR. cp.categoryId must have a value, since the cast above and the .Value read
            // below require it.
            string part5STR = MakePart4STR(newPats, pats, jpattern, out part3STR);
            var cate = CacheDataService.listCategory().Find(x => (x.ID == cp.categoryId.Value));


            part1STR = part1STR + @" 
                                       CreateContext __M" + cp.ID + " = __M.ctx(\"__p" + cp.ID + "\") as CreateContext;";

            string thisTitles = part3STR;
            // The div id __p plus the page id matches the argument given to addChild. The table is
            // named table_ plus the same page id.
            part2STR = @"<div id=""__p" + cp.ID + @""" class=""page"" meta=""" + "" + @""" tag=""list"" >   
                          <div class=""btn_01"" style=""float:right;padding:3px;"">
                                                                    <a class=""fs14"" href=""#"" onclick=""addChild('__p" + cp.ID + @"')""  > 添加 </a>
                                                            </div>

                                                            <table cellpadding=""3""  id=""table_" + cp.ID + @"""  cellspacing=""3"">
                                                            <tr>" + thisTitles + @"</tr><tr>" + part5STR +
            @"</tr>
                                                        </table></div>";

            return part1STR;
        }
        #endregion

    }
}
