/*
 * Handles calls from the popup form's page script for field-level work. It marks attachments for
 * deletion, checks ids before saving and decides whether a status change is allowed by workflow
 * roles. It also sends child option lists back to the embedded browser. These methods read and
 * change state held on the class: listAttD, listJoins, subpats, patternMapping, currentItem and
 * cateId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;
using CyvaVel.WcfCommon;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceModel.Dispatcher;
using System.Net.Configuration;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public partial class PopWindowScriptingHelper : BaseScriptingHelper
    {
        public void DelFileSingle(string i, string patternId)
        {
            if (!i.IsInt() || !patternId.IsInt())
            {
                return;
            }
            var iid = Convert.ToInt32(i);
            var subpatId = Convert.ToInt32(patternId);

            if (listAttD.Keys.Contains(subpatId))
            {
                // The entry is kept but re-keyed under its negated id, so pattern 7 moves to -7,
                // and delFile still gets the positive id.
                listAttD.Add(0 - subpatId, listAttD[subpatId]);
                listAttD.Remove(subpatId);
                delFile(i, subpatId);
            }
        }

        public bool checkDataId(string id, string cateId)
        {
            return true;
        }

        public bool checkData(string id, string cateId)
        {
            // Returns false when a non-empty id or the cateId is not an integer, and true
            // otherwise.
            var isBool = true;
            if (!string.IsNullOrWhiteSpace(id) && !id.IsInt())
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(cateId) || !cateId.IsInt())
                return false;

            var icateId = Convert.ToInt32(cateId);
            var patterns = CacheDataService.listPatternDTOs(icateId);
            var tagPatternIds = patterns.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
            if (tagPatternIds.Count > 0)
            {
                // For a blank id on a category with an Index-type pattern, the first join recorded
                // for that category is dropped.
                var joinPatt = listJoins.Where(x => x.joinCategoryId == icateId).ToList();
                if (joinPatt.Count > 0 && string.IsNullOrWhiteSpace(id))
                {
                    listJoins.Remove(joinPatt[0]);
                }
            }

            return isBool;
        }

        public bool checkColumnAuth(string s)
        {

            if (!s.IsInt())
            {
                return false;
            }
            //获取状态--比对 
            var statusNames = subpats.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord).ToList();

            // The dynamic row type is chosen by field count: a category with 5 sub-patterns
            // resolves StupidDynamic_8 in CyvaVel.Core; the true flag throws if no such type
            // exists.
            Type dType = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);

            // The instance is only used to look up the property; the value itself is read from
            // currentItem.
            object dyna = Activator.CreateInstance(dType);
            // The property is "v" plus the mapped slot of the first MultiSelectWord sub-pattern,
            // so at least one such sub-pattern must exist.
            var statusId =
                (int?)
                    dyna.GetType()
                        .GetProperty("v" + patternMapping[statusNames[0].ID])
                        .GetValue(currentItem, null);

            // An item with no status yet can never pass the check.
            if (statusId == null || statusId == 0)
            {
                return false;
            }
            var sid = Convert.ToInt32(s);
            // Keeping the current status is always allowed.
            if (statusId == sid)
            {
                return true;
            }

            var roleIds = CacheDataService.GetCurrentRoles();
            var wkf = CacheDataService.listWorkFlow(cateId);

            var hids = new HashSet<Guid>(roleIds.Select(x => x.RoleId));
            // A move is allowed only by a workflow row from the current status to the target that
            // names a role the user holds. For example, 3 to 5 needs a row with tagId1 3, tagId2 5
            // and one of the user's roles. Rows without a role never grant it.
            if (!wkf.Any(x =>
                x.tagId1 == statusId && x.tagId2 == sid && x.roleId != null &&
                hids.Contains((Guid) x.roleId)))
            {
                return false;
            }

            return true;
        }

        public void subSelectList(string name, string id)
        {
            if (!id.IsInt())
            {
                return;
            }
            // Children are statuses whose parentId equals id. They are sent to the page's
            // selectSource function as JSON name/id pairs.
            var ssubs = CacheDataService.listStatus(cateId).Where(x => x.parentId == Convert.ToInt32(id)).ToList();

            var data = ssubs.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();
            var json = JsonConvert.SerializeObject(data);
            mExternalWPF.mainBrowser.InvokeScript("selectSource", name, json);
        }

        public void subSelectListVal(string name, string id, string val)
        {
            if (!id.IsInt())
            {
                return;
            }
            var ssubs = CacheDataService.listStatus(cateId).Where(x => x.parentId == Convert.ToInt32(id)).ToList();

            var data = ssubs.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();
            var json = JsonConvert.SerializeObject(data);
            // Same list as subSelectList, with val passed through as an extra argument to
            // selectSourceVal.
            mExternalWPF.mainBrowser.InvokeScript("selectSourceVal", name, json, val);
        }
    }
}
