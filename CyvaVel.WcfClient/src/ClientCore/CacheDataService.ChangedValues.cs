/*
 * Compares submitted item values against the values currently held on a dynamic item object and
 * returns only the entries that differ. A map from pattern ID to position selects which numbered
 * property to read from the current item. Each pattern type then uses its own comparison rule:
 * boolean, case-insensitive text, user ID, date, integer, double or join ID. Entries whose pattern
 * type has no case are dropped, and the result keeps the input order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyvaVel.WcfCommon;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Data;
using System.Windows.Media.Animation;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyvaVel.WcfClient.ClientCore;
using System.Runtime.CompilerServices;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// 缓存数据服务类
    /// </summary>
    public static partial class CacheDataService
    {

        /// <summary>
        /// 根据过滤条件筛选元素列表
        /// </summary>
        public static List<ItemValuePair> changedValueList(List<ItemValuePair> list, dynamic ci, List<CooItemPatternDTO> subpats)
        {
            // Maps each sub-pattern ID to its index in subpats; a duplicate ID makes Add throw, so
            // subpats must hold distinct IDs.
            Dictionary<int, int> dic = new Dictionary<int, int>();
            for(int i = 0; i < subpats.Count; i ++)
            {
                dic.Add(subpats[i].ID, i);
            }
            // The type name ends with the sub-pattern count plus three, e.g. five sub-patterns
            // give StupidDynamic_8, whose properties v0 to v4 line up with the indexes in dic.
            string ts = "CyvaVel.Core.StupidDynamic_";
            // The true argument makes a missing type throw instead of returning null.
            Type t = Type.GetType(ts + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            // The instance is used only through its type, to look up properties that are then read
            // from ci.
            var dr = Activator.CreateInstance(t);


            var ret = new List<ItemValuePair>();
            foreach (ItemValuePair item in list)
            {
                // A patternId absent from subpats makes the dictionary lookup throw
                // KeyNotFoundException.
                dynamic v = dr.GetType().GetProperty("v" + dic[item.patternId]).GetValue(ci, null);
                switch (item.ptyeId)
                {
                    case ConstValue.PatternType.CheckBox:
                        // A missing current value counts as false, so null current with input
                        // "true" is a change, while null with "false" is not.
                        if ((v != null && Convert.ToBoolean(v) != Convert.ToBoolean(item.value)) || (v == null && Convert.ToBoolean(item.value)))
                        {
                            ret.Add(item);
                        }
                        break;
                    // Text, HTML and Number share a case-insensitive string comparison, so "ABC"
                    // against a current "abc" is not reported.
                    case ConstValue.PatternType.SmallText:
                    case ConstValue.PatternType.HTML:
                    case ConstValue.PatternType.Number:
                        {
                            if ((v != null && !v.ToString().ToLower().Equals(item.value.ToString().ToLower())) || (v == null && !string.IsNullOrWhiteSpace(item.value.ToString())))
                            {
                                ret.Add(item);
                            }
                            break;
                        }
                    case ConstValue.PatternType.NamePlus:
                        {
                            // A blank user value is never reported as a change, even when a user
                            // is currently set.
                            if (!string.IsNullOrWhiteSpace(item.value.ToString()))
                            {
                                // A null current value with a non-blank input counts as a change.
                                if (v == null)
                                {
                                    ret.Add(item);
                                }
                                else if (v.GetType().Equals(typeof(cUser)))
                                {
                                    // For a user object the input is matched against the user's ID
                                    // rather than against the object's string form.
                                    string id = ((cUser)v).UserId.ToString();

                                    if (item.value.ToString().ToLower() != id.ToLower())
                                    {
                                        ret.Add(item);
                                    }
                                }
                                else
                                {
                                    if (item.value.ToString().ToLower() != v.ToString().ToLower())
                                    {
                                        ret.Add(item);
                                    }
                                }
                            }
                            break;
                        }
                    case ConstValue.PatternType.Date:
                        {
                            // Input that does not parse as a date after UnProtectSpecChar is never
                            // reported, even when a current date exists.
                            if (StringExtensions.IsDateTIme(StringExtensions.UnProtectSpecChar(item.value.ToString()))
                                && ((v != null && Convert.ToDateTime(v) != Convert.ToDateTime(StringExtensions.UnProtectSpecChar(item.value.ToString())))
                                    || (v == null && !string.IsNullOrWhiteSpace(item.value.ToString()))))
                            {
                                ret.Add(item);
                            }
                            break;
                        }
                    // Only integer input is considered; a null current value is a change only for
                    // a nonzero input, so "0" against null is skipped while "4" against a current
                    // 3 is added.
                    case ConstValue.PatternType.MultiSelectWord:
                        {
                            if (StringExtensions.IsInt(item.value.ToString())
                                && ((v != null && Convert.ToInt32(v) != Convert.ToInt32(item.value))
                                    || (v == null && Convert.ToInt32(item.value) != 0)))
                            {
                                ret.Add(item);
                            }
                             
                            break;
                        }
                    // Same rule as MultiSelectWord: integer input is required, and a zero input
                    // against a null current value is not a change.
                    case ConstValue.PatternType.MultiSelect:
                        {
                            if (StringExtensions.IsInt(item.value.ToString())
                                && ((v != null && Convert.ToInt32(v) != Convert.ToInt32(item.value))
                                    || (v == null && Convert.ToInt32(item.value) != 0)))
                            {
                                ret.Add(item);
                            }
                            
                            break;
                        }
                    // Values are compared as doubles; with a null current value only a nonzero
                    // input such as "2.5" is reported.
                    case ConstValue.PatternType.Decimal:
                        {
                            if (StringExtensions.IsDouble(item.value.ToString())
                                && ((v != null && Convert.ToDouble(v) != Convert.ToDouble(item.value))
                                    || (v == null && Convert.ToDouble(item.value) != 0d)))
                            {
                                ret.Add(item);
                            }
                            
                            break;
                        }
                    // The current value here is expected to be a key/value pair whose value
                    // carries the join.
                    case ConstValue.PatternType.Inherit:
                        if (StringExtensions.IsInt(item.value.ToString()))
                        {
                            int? id = ((KeyValuePair<string, CooItemJoinDTO>)v).Value.joinId;
                            // Zero or negative input is never reported, so an existing join is not
                            // cleared through this path.
                            if (Convert.ToInt32(item.value) > 0)
                            {
                                var val = Convert.ToInt32(item.value);
                                // Comparing int to int? means a null joinId with a positive input
                                // counts as a change.
                                if (val != id)
                                {
                                    ret.Add(item);
                                }
                            }
                        }
                        break;
                }
            }
            return ret;
        }
    }
}
