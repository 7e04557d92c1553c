/*
 * Builds an item's edit form as HTML and shows it in a WPF WebBrowser. It loads the row whose
 * Index pattern equals itemId through cisf.Instance.ListCooItem and passes the first row back to
 * the caller through ci. Each pattern's value is then read from that row by reflection, using a
 * property name taken from the pattern's position in ID order. The template HTML is prepared by
 * filling {title}, inlining local script files and rewriting the base tag. Then, for each pattern,
 * markup chosen by pattern type and by the column permission from CacheDataService.checkColumnAuth
 * is merged in through S.HtmlR, keyed by the pattern's eName, and the final string is handed to
 * NavigateToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using CyvaVel.WcfCommon.DTO;
using System.Windows;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public partial class HTMLPageControl
    {
        /// <summary>
        /// 动态加载
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="cateId"></param>
        /// <param name="itemId"></param>
        /// <param name="ci"></param>
        /// <param name="subpats"></param>
        /// <param name="htmlContent"></param>
        public void showEditData(System.Windows.Controls.WebBrowser wb, int cateId, int itemId, ref object ci, List<CooItemPatternDTO> subpats, List<CooViewJoinDTO> outViewJoins, string htmlContent, int pageId)
        {
            // The single search condition selects rows whose Index pattern equals itemId, so the
            // query targets one item; the loaded row is handed back through the ref parameter ci.
            List<SearchCondition> conditions = new List<SearchCondition>();
            conditions.Add(new SearchCondition { val1 = itemId, operation = ConstValue.SearchOperation.Equal, pTypeId = ConstValue.PatternType.Index });
            // Only the page whose ID equals pageId is kept; its UIname fills {title} below, so
            // this list must not be empty or oit[0] throws.
            var oit = CacheDataService.listCooPageDTOs(cateId).Where(x => x.ID == pageId).ToList();
            var idlist = CacheDataService.listCooPageElementDTOs(cateId);
            var patdto = CacheDataService.listPatternDTOs(cateId);
            var listViewJoins = CacheDataService.listViewJoins(cateId);
            // pats keeps the caller's list, while subpats is rebound to a new ID-sorted list; pats
            // is itself sorted by ID further down, so both end up in the same order.
            var pats = subpats;
            subpats = subpats.OrderBy(x => x.ID).ToList();
            Dictionary<string, string> outColumns = new Dictionary<string, string>();
            // The query fills outColumns through its out parameter, and outColumns is then passed
            // on with the result to S.GetContext.
            var pa = cisf.Instance.ListCooItem(conditions, cateId, 0, 10, subpats, outViewJoins, out outColumns, 0, pageId);

            var ctx = S.GetContext(pa, outColumns, outViewJoins, subpats, cateId);
            ci = ctx.C[0];
            // item is dynamic, but its values are read below through PropertyInfo.GetValue, so
            // item must be an instance of the type loaded by arity, or a compatible one; otherwise
            // reflection throws at run time.
            dynamic item = ci;

            {
                var classNamePrefix = "CyvaVel.Core.StupidDynamic_";
                // The dynamic row type is chosen by arity: the pattern count plus 3 extra slots.
                // For example, 5 patterns load "CyvaVel.Core.StupidDynamic_8". Passing true makes
                // Type.GetType throw if no type of that size exists in CyvaVel.Core.
                var size = subpats.Count + 3;
                var label = Type.GetType(classNamePrefix + size + ",CyvaVel.Core", true);
                // ins is never read for values; it only supplies the runtime type whose "v0",
                // "v1", ... properties are looked up for each pattern.
                var ins = Activator.CreateInstance(label);


                // 注入数据
                pats = pats.OrderBy(x => x.ID).ToList();
                // pats2No maps a pattern ID to its position in ID order, and that position names
                // the property holding its value. For example, IDs 12, 5 and 30 sort to 5, 12, 30,
                // giving {5:0, 12:1, 30:2}, so pattern 30 is read from v2. Dictionary.Add throws
                // if two patterns share an ID.
                Dictionary<int, int> pats2No = new Dictionary<int, int>();
                for (int i = 0; i < pats.Count; i++)
                {
                    pats2No.Add(pats[i].ID, i);
                }

                String attr = string.Empty;
                // The page's UI name replaces every {title} in the template, ignoring case; braces
                // that do not form a valid quantifier are matched literally by .NET regex.
                attr = oit[0].UIname;
                htmlContent = Regex.Replace(htmlContent, "{title}", attr, RegexOptions.IgnoreCase);
                // This matches script tags that have a src attribute, with or without further
                // attributes, such as a bare <script src="x.js"></script>.
                Regex reg = new Regex("<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>", RegexOptions.IgnoreCase);
                // The match collection is taken once from the original HTML, so the replacements
                // made inside the loop do not change which tags are visited.
                MatchCollection macthes = reg.Matches(htmlContent);
                for (int i = 0; i < macthes.Count; i++)
                {
                    string c = string.Empty;
                    string tt = string.Empty;
                    // A src value is resolved under template\js in the current working directory,
                    // so src="app.js" is read from <cwd>\template\js\app.js. A missing file throws
                    // and stops the whole page from being built.
                    tt = Directory.GetCurrentDirectory() + "\\template\\js\\" + macthes[i].Groups[1].Value;
                    using (StreamReader sr = new StreamReader(tt, System.Text.Encoding.UTF8))
                    {
                        c = sr.ReadToEnd();
                    }
                    // The tag is replaced by an inline script block holding the file's UTF-8 text.
                    // String.Replace swaps every identical copy of the matched tag, so a repeated
                    // tag is inlined on the first pass and later passes find nothing left to
                    // replace.
                    htmlContent = htmlContent.Replace(macthes[i].Value, "  <script type=\"text/javascript\" >" + c + "</script>");
                }

                // base path
                String basePath = Directory.GetCurrentDirectory();
                basePath = Regex.Replace(basePath, @"\\+", "/");
                basePath = " <base href=\"file:///" + basePath + "/template/\" />";
                // Only an existing base tag is replaced; a template without one gets no base tag
                // added.
                htmlContent = Regex.Replace(htmlContent, @"<\s*?base[^>]+>", basePath, RegexOptions.IgnoreCase);

                // The status list is fetched once and reused by every pattern that builds a
                // drop-down or resolves status names.
                var statusli = CacheDataService.listStatus(cateId);
                foreach (var cp in pats)
                {
                    String info = "";
                    // resV selects between label, editor and empty output in each case below. A
                    // value outside ReadOnly, ReadWrite and Invisible leaves the markup at
                    // string.Empty, so the placeholder still gets an empty replacement.
                    int resV = CacheDataService.checkColumnAuth(cp.ID, item, cateId, subpats);

                    // A pattern type with no case here is skipped, and S.HtmlR is never called for
                    // its eName.
                    switch (cp.pTypeId)
                    {
                        case ConstValue.PatternType.SmallText:
                            // SmallText values are unboxed as bool, so info becomes "True" or
                            // "False"; a null or non-bool value makes the cast throw.
                            var s = (bool)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = s.ToString();
                            var tag1 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    tag1 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    tag1 = S.MakeCheckBox(info, cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    tag1 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, tag1);
                            break;
                        case ConstValue.PatternType.MultiSelect:
                            // MultiSelect holds a single status ID as int. In the ReadOnly branch
                            // the bare status name is used as the markup, with no label wrapper.
                            var v = (int)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = v.ToString();
                            var a = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    a = CacheDataService.StatusName(v, cateId);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    var s3 = statusli;
                                    // Only statuses belonging to this pattern are offered. The
                                    // list opens with a fixed entry whose value is "0", followed
                                    // by one entry per status, keyed by status ID.
                                    var ss1 = s3.Where(x => (int?)x.patternId == cp.ID).ToList();
                                    List<ComboBoxPairs> xx2 = new List<ComboBoxPairs>();
                                    xx2.Add(new ComboBoxPairs("请选择", "0"));
                                    foreach (var ss11 in ss1)
                                    {
                                        xx2.Add(new ComboBoxPairs(ss11.statusName, ss11.ID.ToString()));
                                    }

                                    a = S.MakeSelect(xx2, info, cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    a = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, a);
                            break;
                        case ConstValue.PatternType.HTML:
                            // HTML patterns hold a comma-separated list of status IDs.
                            var s1 = (string)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = s1;
                            var ad = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    String statusNames = string.Empty;
                                    string[] statusSplit = s1.Split(',');
                                    // Split always returns at least one element, so this test is
                                    // always true. An empty string splits to [""], and
                                    // Convert.ToInt32("") throws a FormatException.
                                    if (statusSplit.Length > 0)
                                    {
                                        var statusNameList = statusSplit.Select(c => CacheDataService.StatusName(Convert.ToInt32(c))).ToList();
                                        // The IDs are turned into names and joined back with
                                        // commas, so "3,7" becomes StatusName(3) + "," +
                                        // StatusName(7); the text is used as-is, without a label.
                                        statusNames = statusNameList.Aggregate((i, j) => (i + "," + j));
                                    }
                                    ad = statusNames;
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    // Unlike the single-select cases, this tree select gets no
                                    // leading "0" entry, only this pattern's statuses.
                                    var textStatus = statusli.Where(x => x.patternId == cp.ID).ToList();
                                    List<ComboBoxPairs> textPairs = new List<ComboBoxPairs>();
                                    foreach (var ts in textStatus)
                                    {
                                        textPairs.Add(new ComboBoxPairs(ts.statusName, ts.ID.ToString()));
                                    }
                                    ad = S.MakeTreeSelect(textPairs, info, cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ad = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, ad);
                            break;
                        case ConstValue.PatternType.Number:
                            // Number values are nullable ints; a null value yields an empty info
                            // string, because Nullable.ToString returns "" when it has no value.
                            var s2 = (int?)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = s2.ToString();
                            var ss2 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    ss2 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    ss2 = S.MakeInput(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ss2 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, ss2);
                            break;
                        case ConstValue.PatternType.Decimal:
                            var sdd = (double?)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            // The double is formatted with the current culture, so the decimal
                            // separator shown in the input follows the machine's settings.
                            info = sdd.ToString();
                            var ss3 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    ss3 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    ss3 = S.MakeInput(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ss3 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, ss3);
                            break;
                        case ConstValue.PatternType.Email:
                            var s11 = (string)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = s11;
                            var ss4 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    ss4 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    ss4 = S.MakeInput(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ss4 = "";
                                    break;
                            }

                            htmlContent = S.HtmlR(htmlContent, cp.eName, ss4);
                            break;
                        case ConstValue.PatternType.Date:
                            var dd2 = (DateTime?)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            // A null date gives an empty string; any other date is formatted with
                            // the current culture's date and time pattern.
                            info = dd2.ToString();
                            var ss5 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    ss5 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    ss5 = S.MakeDateInput(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ss5 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, ss5);
                            break;
                        case ConstValue.PatternType.TextArea:
                            var s19 = (string)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = s19;
                            var s10 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    s10 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    s10 = S.MakeTextArea(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    s10 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, s10);
                            break;

                        case ConstValue.PatternType.Attachments:
                            List<AttachmentDTO> listAt1 = new List<AttachmentDTO>();

                            // Attachment lists are passed whole to the view or edit builder,
                            // according to resV.
                            listAt1 = (List<AttachmentDTO>)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);

                            String hhhh = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    hhhh = S.MakeAttachmentListView(listAt1, cp);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    hhhh = S.MakeAttachmentList(listAt1, cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    hhhh = "";
                                    break;
                            }

                            htmlContent = S.HtmlR(htmlContent, cp.eName, hhhh);
                            break;
                        case ConstValue.PatternType.Picture:
                            AttachmentDTO at = new AttachmentDTO();
                            // Picture patterns hold one AttachmentDTO rather than a list.
                            at = (AttachmentDTO)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            var s8 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    s8 = S.MakeAttachmentView(at, cp);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    s8 = S.MakeAttachment(at, cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    s8 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, s8);
                            break;
                        case ConstValue.PatternType.NamePlus:

                            // NamePlus holds one cUser; the ReadOnly label shows its XingMing, and
                            // a null user throws a NullReferenceException.
                            var mm = (cUser)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            var sss = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    sss = S.MakeLabel(cp, mm.XingMing);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:

                                    var s4 = statusli;
                                    var ss = s4.Where(x => x.patternId == cp.ID).ToList();

                                    var listcUsr = CacheDataService.listCusers();
                                    // Users are matched to statuses by a case-insensitive
                                    // substring test, checking whether RoleIds contains the status
                                    // name. A user who matches two statuses appears twice in the
                                    // list.
                                    var sstatus = from c in ss
                                                  from d in listcUsr
                                                  where d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                                  select new { UserId = d.UserId.ToString(), XingMing = d.XingMing };

                                    List<ComboBoxPairs> bbb2 = new List<ComboBoxPairs>();
                                    // The leading entry uses Guid.Empty as its value, and the
                                    // current user's UserId is passed to S.MakeSelect with the
                                    // options.
                                    bbb2.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                                    bbb2.AddRange(sstatus.Select(u => new ComboBoxPairs(u.XingMing, u.UserId)));
                                    sss = S.MakeSelect(bbb2, mm.UserId.ToString(), cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    sss = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, sss);

                            break;
                        case ConstValue.PatternType.MultiUser:
                            // MultiUser holds a comma-separated list of user GUIDs as one string.
                            String ahValue1 = (string)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            var xxxxx = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    String returnValue = string.Empty;

                                    string[] valueSplit = ahValue1.Split(',');
                                    if (valueSplit.Length > 0)
                                    {

                                        // Each part must parse as a Guid; an empty value splits to
                                        // [""], and new Guid("") throws a FormatException. The
                                        // names are joined with commas and then wrapped in a
                                        // label.
                                        var statusIdList = valueSplit.Select(c => CacheDataService.UserName(new Guid(c))).ToList();
                                        returnValue = statusIdList.Aggregate((i, j) => (i + "," + j));
                                    }
                                    xxxxx = S.MakeLabel(cp, returnValue);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    var ss = statusli.Where(x => x.patternId == cp.ID).ToList();

                                    var listcUsr = CacheDataService.listCusers();
                                    var sstatus = from c in ss
                                                  from d in listcUsr
                                                  where d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                                  select new { UserId = d.UserId.ToString(), XingMing = d.XingMing };

                                    List<ComboBoxPairs> bbb2 = new List<ComboBoxPairs>();
                                    // The same role-name matching as NamePlus builds the options,
                                    // but with no Guid.Empty entry, since this is a tree select
                                    // over several users.
                                    bbb2.AddRange(sstatus.Select(u => new ComboBoxPairs(u.XingMing, u.UserId)));

                                    xxxxx = S.MakeTreeSelect(bbb2, ahValue1.ToString(), cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    xxxxx = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, xxxxx);
                            break;
                        case ConstValue.PatternType.MultiStatus:
                            // MultiStatus reads one int status ID, like MultiSelect, but its
                            // read-only name is wrapped in a label and its editor comes from
                            // S.MakeSelectAuth.
                            var ahValue = (int)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            info = ahValue.ToString();
                            var ss6 = string.Empty;
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    ss6 = S.MakeLabel(cp, CacheDataService.StatusName(ahValue, cateId));
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    var s3 = statusli;
                                    var ss1 = s3.Where(x => (int?)x.patternId == cp.ID).ToList();

                                    List<ComboBoxPairs> xx2 = new List<ComboBoxPairs>();
                                    xx2.Add(new ComboBoxPairs("请选择", "0"));
                                    foreach (var ss11 in ss1)
                                    {
                                        xx2.Add(new ComboBoxPairs(ss11.statusName, ss11.ID.ToString()));
                                    }

                                    ss6 = S.MakeSelectAuth(xx2, ahValue.ToString(), cp);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    ss6 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, ss6);
                            break;
                        case ConstValue.PatternType.LastModifier:
                            // LastModifier ignores resV and always renders a label with the user's
                            // XingMing, even when the column would otherwise be Invisible.
                            var ajClass = (cUser)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            var s9 = S.MakeLabel(cp, ajClass.XingMing);
                            htmlContent = S.HtmlR(htmlContent, cp.eName, s9);
                            break;

                        case ConstValue.PatternType.Index:
                            // The Index value is always shown read-only as a label, whatever resV
                            // holds.
                            var s12 = (int)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);
                            htmlContent = S.HtmlR(htmlContent, cp.eName, S.MakeLabel(cp, s12.ToString()));

                            break;


                        case ConstValue.PatternType.Inherit:

                            var tag12 = string.Empty;

                            // The boxed KeyValuePair is unboxed directly. A null Value gives an
                            // empty info string; otherwise the join's joinId is shown.
                            System.Collections.Generic.KeyValuePair<string, CooItemJoinDTO> dd = (KeyValuePair<string, CooItemJoinDTO>)ins.GetType().GetProperty("v" + pats2No[cp.ID].ToString()).GetValue(item, null);

                            info = dd.Value == null ? "" : dd.Value.joinId.ToString();
                            switch (resV)
                            {
                                case ConstValue.ColumnAuth.ReadOnly:
                                    tag12 = S.MakeLabel(cp, info);
                                    break;
                                case ConstValue.ColumnAuth.ReadWrite:
                                    // The editor is built from the pattern's own categoryId, cast
                                    // to int, rather than from the cateId passed in.
                                    tag12 = S.MakeInputParent(cp, info, (int)cp.categoryId);
                                    break;
                                case ConstValue.ColumnAuth.Invisible:
                                    tag12 = "";
                                    break;
                            }
                            htmlContent = S.HtmlR(htmlContent, cp.eName, tag12);

                            break;
                    }
                }

                // The page is rendered from the in-memory string only after every placeholder has
                // been processed; the base tag set above is what lets its relative links resolve.
                wb.NavigateToString(htmlContent);
            }
        }
    }
}
