using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Reflection;

namespace CyvaVel.WcfClient.ClientCore
{
    public static partial class CacheDataService
    {
        /// <summary>
        /// Row authority check
        /// </summary>
        /// <param name="cid">given item</param>
        /// <param name="cateId">given category</param>
        /// <returns>authority of item: 0 for none, 1 for readable, 2 for editable</returns>
        public static int checkRowAuth(Object cid, int cateId, List<CooItemPatternDTO> subpats)
        {
            int itemAuth = 0;

            List<CooItemAuthDTO> auths = listAuth(cateId); // get item authorities of given category
            Guid? currentUser = CacheDataService.GetCurrentUser(); // get current user
            List<aspnet_UsersInRolesDTO> currentUserRoles = CacheDataService.GetCurrentRoles(); // get current user's roles

            // Grab only user authorities from item authes and put into a list
            List<CooItemAuthDTO> authsWhereUser = auths.Where(x => x.RoleId == null).ToList();
            // Grab only role authorities from item authes and put into a list
            List<CooItemAuthDTO> authsWhereRole = auths.Where(x => x.userPatternId == null).ToList();
            // Join user roles with role authorities, get rows as many as the roles, and corresspondingly role authorities
            List<CooItemAuthDTO> rowAuthsForRole = currentUserRoles.Join(authsWhereRole, c => (Guid?)c.RoleId, d => d.RoleId, (c, d) => d).ToList();

            // Among all matched role rules the highest grant wins: any editable rule returns 2 at
            // once, otherwise any readable one lifts the result to 1.
            if (rowAuthsForRole.Count > 0)//the user has multiple roles, only save the true related authority.
            {
                if (rowAuthsForRole.Any(x => x.isEditable == true))
                {
                    return 2;
                }
                else if (rowAuthsForRole.Any(x => x.isReadable == true))
                {
                    itemAuth = 1;
                }
            }


            Dictionary<int, int> subpatDict = new Dictionary<int, int>();

            // Sorting by ID fixes each sub-pattern's index, so the v-property chosen for a rule
            // does not depend on the order the caller passed them in.
            subpats = subpats.OrderBy(x => x.ID).ToList();

            for (int i = 0; i < subpats.Count; i++)
            {
                // Duplicate IDs in subpats make Add throw ArgumentException.
                subpatDict.Add(subpats[i].ID, i);
            }

            // The type name is built from the sub-pattern count plus three, e.g. 4 sub-patterns
            // load StupidDynamic_7; passing true makes a missing type throw instead of returning
            // null.
            var sd = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            var s = Activator.CreateInstance(sd);
            // User-field rules can still raise a role result of 1 to 2, but never lower it.
            foreach (var item in authsWhereUser)
            {
                // Property "v" plus the sub-pattern's position in ID order, e.g. the rule for the
                // second-lowest ID reads v1 from cid; an userPatternId absent from subpats throws
                // KeyNotFoundException.
                cUser userInPattern = (cUser)sd.GetProperty("v" + subpatDict[(int)item.userPatternId]).GetValue(cid, null);// get pattern of current user authes
                if (userInPattern != null && userInPattern.UserId == currentUser)
                {//如果授权规则里的用户赋予了权限，以用户权限为高。

                    if (item.isEditable != null && item.isEditable == true)
                        return 2;
                    if (item.isReadable != null && item.isReadable == true)
                        itemAuth = 1;
                }
            }
            return itemAuth;
        }

        /// <summary>
        /// Column authority check
        /// </summary>
        /// <param name="patternId">pattern ID of the item</param>
        /// <param name="cid">given item</param>
        /// <param name="cateId">given category</param>
        /// <returns>authority of item: 0 for none, 1 for readable, 2 for editable</returns>
        public static int checkColumnAuth(int patternId, Object cid, int cateId, List<CooItemPatternDTO> subpats)
        {
            List<CooItemColumnAuthDTO> columnAuths = listColumnAuth(cateId);
            Guid? currentUser = CacheDataService.GetCurrentUser();
            List<aspnet_UsersInRolesDTO> currentUserRoles = CacheDataService.GetCurrentRoles();

            List<CooItemColumnAuthDTO> columnAuthsWhereUser = columnAuths.Where(x => x.patternId == patternId && x.roleId == null).ToList();
            List<CooItemColumnAuthDTO> columnAuthsWhereRole = columnAuths.Where(x => x.patternId == patternId && x.userPatternId == null).ToList();
            // The join yields one rule per matching role, so a user with several roles can get
            // several rules.
            List<CooItemColumnAuthDTO> columnAuthsForUsersInRole = currentUserRoles.Join(columnAuthsWhereRole, c => (Guid?)c.RoleId, d => d.roleId, (c, d) => d).ToList();
            if (columnAuthsForUsersInRole.Count > 0)
            {
                // Among all matched role rules the highest grant wins, whatever their join order.
                if (columnAuthsForUsersInRole.Any(x => x.isEditable == true))
                    return 2;
                else if (columnAuthsForUsersInRole.Any(x => x.isReadable == true))
                    return 1;
            }


            Dictionary<int, int> subpatDict = new Dictionary<int, int>();
            subpats = subpats.OrderBy(x => x.ID).ToList();

            for (int i = 0; i < subpats.Count; i++)
            {
                subpatDict.Add(subpats[i].ID, i);
            }

            var sd = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            var s = Activator.CreateInstance(sd);

            foreach (var item in columnAuthsWhereUser)
            {
                // This lookup uses the rule's userPatternId, the user field the rule refers to.
                cUser userInPattern = (cUser)sd.GetProperty("v" + subpatDict[(int)item.userPatternId]).GetValue(cid, null);
                if (userInPattern != null && userInPattern.UserId == currentUser)
                {
                    // A column's first matching user rule decides; a readable-only match returns 1
                    // without checking later rules.
                    if (item.isEditable != null && item.isEditable == true)
                        return 2;
                    if (item.isReadable != null && item.isReadable == true)
                        return 1;
                }
            }
            // No matching rule in either pass means no access to the column.
            return 0;
        }

        /// <summary>
        /// get item type by pattern ID and category
        /// </summary>
        /// <param name="patternId">pattern ID of the item</param>
        /// <param name="cateId">category of the item</param>
        public static int GetItemTypeByPatternId(int patternId, int cateId)
        {
            int type = 0;                                                                   // initialize return value

            List<CooItemPatternDTO> patterns = listPatternDTOs(cateId);                   // get all pattren in the current category
            List<CooItemPatternDTO> pattern = patterns.Where(x => x.ID == patternId).ToList();   // pick only the piece that corresponds to the pattern ID that method takes as input

            if (pattern.Count > 0)
            {
                // Only the first pattern with this ID is used; a missing pattern gives type 0.
                type = (int)pattern[0].pTypeId;                                       // get the type of the item
            }
            return type;
        }
    }
}
