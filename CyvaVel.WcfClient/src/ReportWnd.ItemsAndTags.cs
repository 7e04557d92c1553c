/*
 * Turns grouped report query results into row objects for the report window and decides whether
 * tags may be edited. loadListCooItem fetches one string per group and reads each column's value
 * from it by key v0, v1 and so on. It converts each value by the column's pattern type and sets it
 * on a row object created by reflection. Finished rows go to Context.C, Context.R is reset, and
 * the row count is returned. The method reads the window fields lgc, subpats, cateId and
 * listSearchConditions.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using CyvaVel.WcfClient;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ReportWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWnd : MetroWindow, IDisposable
    {


        /// <summary>
        /// Returns the number of rows built. When lgc is empty it returns 0 before any query,
        /// leaving Context untouched.
        /// </summary>
        protected int loadListCooItem(List<SearchCondition> lsc, int pageIndex, int pageSize)
        {
            ip = new IcustomPage();

#region Fill props
            List<CooPageDTO> l = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportSearch).ToList();
            List<CooPageDTO> l2 = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportGroup).ToList();
#endregion

            if (lgc.Count == 0)
            {
                return 0;
            }

            // Each returned string holds one group's values under keys "v0", "v1" and so on, one
            // key per column in lgc.
            List<string> gal = cisf.Instance.ListCooItemGroup(listSearchConditions, ConstValue.PatternType.Number, new List<CooViewJoinDTO>(), 0, 0, 1000, lgc);

            List<object> realcis = new List<object>();
            // Passing true makes GetType throw if the row type cannot be loaded, rather than
            // return null.
            Type myPoint = Type.GetType("CyvaVel.Core.StupidDynamic_5,CyvaVel.Core", true);
            // Sorting by findex makes the j-th column in the loop line up with key "vj" and row
            // property vj.
            lgc = lgc.OrderBy(x => x.findex).ToList();
            
            //整个datatable表格每一个cell值，循环的次数为  记录条数  * 列数
            //循环从左到右，从上到下，循环的每一个cell里，都要在各个分组内循环
            for (int i = 0; i < gal.Count; i++)   //记录条数
            {
                object tmpdat = Activator.CreateInstance(myPoint);
                int j = 0;

                foreach (var gc in lgc) //列数
                {
                    
                    // Captures the value after "vj": up to the next ,"vN" key or a closing brace
                    // at the end. For {"v0":3,"v1":"abc"} and j = 1, group 1 is "abc" with its
                    // quotes, which the Trim below removes.
                    string tmpPattern = "\"v" + j + "\":((\\{|\\\")?([\\s\\S]*?)(}|\\\")?)(,\\s*?\"v\\d+\"|}$)";

                    // With no match, Groups[1].Value is an empty string, and the numeric
                    // conversions below then throw FormatException.
                    string tmpStr = Regex.Match(gal[i], tmpPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
                    tmpStr = tmpStr.Trim('"');
                    switch (gc.pTypeId)
                    {
                        case ConstValue.PatternType.Number:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToInt32(tmpStr), null);
                            break;
                        case ConstValue.PatternType.MultiSelect:
                        case ConstValue.PatternType.MultiSelectWord:
                            // A select value is a status id, and the row shows that status's name.
                            string sname = CacheDataService.StatusName(Convert.ToInt32(tmpStr));
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, sname, null);
                            break;
                        case ConstValue.PatternType.MultiUser:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToInt32(tmpStr), null);
                            break;
                        case ConstValue.PatternType.SmallText:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, tmpStr, null);
                            break;
                        case ConstValue.PatternType.Decimal:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToDecimal(tmpStr), null);
                            break;
                        case ConstValue.PatternType.Date:
                            DateTime dtdt = new DateTime();
                            // A bare four-digit year gets -01-01 appended so it parses as the
                            // first day of that year.
                            if (Regex.IsMatch(tmpStr, @"^\d{4}$"))
                            {
                                tmpStr += "-" + "01" + "-" + "01";
                            }
                            if (tmpStr.IsDateTIme())
                            {
                                dtdt = Convert.ToDateTime(tmpStr);
                            }
                            else if (DateTime.TryParse(tmpStr, out dtdt)) { }
                            else break;
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, dtdt.ToShortDateString(), null);
                            break;
                        case ConstValue.PatternType.NamePlus:
                            cUser tmpu = new cUser();
                            // The literal text null leaves an empty cUser, so the cell becomes an
                            // empty string.
                            if (tmpStr.ToLower() != "null")
                            {
                                tmpu = Newtonsoft.Json.JsonConvert.DeserializeObject<cUser>(tmpStr);
                            }
                            string s1 = string.IsNullOrWhiteSpace(tmpu.XingMing) ? string.Empty : tmpu.XingMing;
                            if (tmpdat.GetType().GetProperty("v" + j) != null)
                            {
                                tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, s1, null);
                            }
                            break;
                        default:
                            break;
                    }

                    j++;
                }
                // Rows with fewer than five columns get empty strings in the remaining properties
                // up to v4. With five or more columns this loop does not run.
                for (; j < 5; j++)   //不足5列的给它补足
                {
                    tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, "", null);
                }
                realcis.Add(tmpdat);

            }

            Context.C = realcis;
            Context.R = new Dictionary<string, List<object>>();
            // Tags are editable only when the column auth check on the Tag pattern returns 2.
            // Without a Tag pattern, IsTagEditable keeps its earlier value.
            if (subpats.Any(x => x.pTypeId == ConstValue.PatternType.Tag))
            {
                CooItemPatternDTO tagp = subpats.Find(x => x.pTypeId == ConstValue.PatternType.Tag);
                if (CacheDataService.checkColumnAuth(tagp.ID, cateId) == 2)
                {
                    Context.IsTagEditable = true;
                }
                else
                {
                    Context.IsTagEditable = false;
                }
            }
            Context.statisticStr = "";
            return gal.Count;
        }

        public void tagRemoveExternal(string s, string ii)
        {
            int iid;
            int.TryParse(ii, out iid);

        }
        public void tagExternal(string s, string ii)
        {
            int iid;

            int.TryParse(ii, out iid);
        }
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {

        }
    }
}
