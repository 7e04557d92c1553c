/*
 * Serves company-scoped authorization data (tag, role, user-role, view-join, department and user
 * lists) and works out what the current user may do with item columns. Each parameterless list
 * method asks idCM.GetP for a key made of companyId plus a fixed suffix, handing it a lambda that
 * fetches the full list from bsf.Instance. Each overload taking cateId filters that full list by
 * categoryId. The current user is found by matching the "username" value in idCM against
 * listUsers(), and that user's roles drive the column checks at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore.Caching;

namespace CyvaVel.WcfClient.ClientCore
{
    public static partial class CacheDataService
    {
        #region Authorization

        /// <summary>
        /// Filters the full listAuth() result to one category; an unmatched cateId gives an empty
        /// list, not null.
        /// </summary>
        public static List<CooItemAuthDTO> listAuth(int cateId)
        {
            var bb = listAuth();
            return bb.Where(x => x.categoryId == cateId).ToList();
        }
   
        public static List<CooTagAuthDTO> listTagAuth()
        {
            List<CooTagAuthDTO> a = new List<CooTagAuthDTO>();

            // The key starts with companyId, so each company has its own entry; the lambda is only
            // the fetch that GetP may call, and its result or the stored one becomes the return
            // value.
            a = idCM.GetP<List<CooTagAuthDTO>>(companyId.ToString() + ":TagAuth", () =>
              {
                  a = bsf.Instance.listTagAuth(string.Empty);
                  return a;
              });

            return a;
        }

        public static List<CooTagAuthDTO> listTagAuth(int cateId)
        {
            var bb = listTagAuth();
            return bb.Where(x => x.categoryId == cateId).ToList();
        }
 
        public static List<CooTagAuthUserRoleDTO> listTagAuthUserRole()
        {
            List<CooTagAuthUserRoleDTO> a = new List<CooTagAuthUserRoleDTO>();

            a = idCM.GetP<List<CooTagAuthUserRoleDTO>>(companyId.ToString() + ":TagAuthUserRole", () =>
            {
                a = bsf.Instance.listTagAuthUserRole(string.Empty);
                return a;
            });

            return a;
        }

        /// <summary>
        /// Same category filter as listAuth(int), applied to the tag user-role list.
        /// </summary>
        public static List<CooTagAuthUserRoleDTO> listTagAuthUserRole(int cateId)
        {
            var bb = listTagAuthUserRole();
            return bb.Where(x => x.categoryId == cateId).ToList();
        }

        public static List<CooViewJoinDTO> listViewJoins()
        {
            List<CooViewJoinDTO> a = new List<CooViewJoinDTO>();

            a = idCM.GetP<List<CooViewJoinDTO>>(companyId.ToString()+":ViewJoin", () =>
                {
                    a = bsf.Instance.listViewJoins(string.Empty);
                    return a;
                } );

            return a;
        }

        public static List<DepartmentDTO> listDepartment()
        {
            List<DepartmentDTO> a = new List<DepartmentDTO>();

            // The lowercase "department" suffix is part of the key, so it must match wherever that
            // entry is read elsewhere.
            a = idCM.GetP<List<DepartmentDTO>>(companyId.ToString() + ":department", () =>
            {
                a = bsf.Instance.listDepartment(string.Empty);
                return a;
            });

            return a;
        }

        public static List<CooViewJoinDTO> listViewJoins(int cateId)
        {
            var bb = listViewJoins();
            return bb.Where(x => x.categoryId == cateId).ToList();
        }

        public static List<CooItemRoleDTO> listRoles()
        {
            List<CooItemRoleDTO> a = new List<CooItemRoleDTO>();

            a = idCM.GetP<List<CooItemRoleDTO>> (companyId.ToString()+":roles", () =>
                {
                    a = bsf.Instance.listRolesDTO(string.Empty);
                    return a;
                }
                );

            return a;
        }

        public static List<CooItemRoleDTO> listRoles(int cateId)
        {
            var bb = listRoles();
            return bb.Where(x=>x.categoryId==cateId).ToList();
        }

        public static List<aspnet_UsersInRolesDTO> listUserInRole()
        {
            List<aspnet_UsersInRolesDTO> a = new List<aspnet_UsersInRolesDTO>();

            a = idCM.GetP<List<aspnet_UsersInRolesDTO>>(companyId.ToString() + ":aspnet_UsersInRoles", () =>
            {
                a = bsf.Instance.listAspnet_UsersInRoles(string.Empty);
                return a;
            });

            return a;
        }

        /// <summary>
        /// Returns an empty list when no current user can be resolved, so callers that check rights
        /// see no roles rather than null.
        /// </summary>
        public static List<aspnet_UsersInRolesDTO> GetCurrentRoles()
        {
            List<aspnet_UsersInRolesDTO> a = new List<aspnet_UsersInRolesDTO>();
            Guid? uid = GetCurrentUser();
            if (!uid.HasValue)
            {
                return new List<aspnet_UsersInRolesDTO>();
            }
            var bb = listUserInRole();
            // uid is a Guid? but is known to have a value here, so this compares each row's UserId
            // with the resolved user's id.
            a = bb.Where(x => x.UserId == uid).ToList();
            return a;
        }

        /// <summary>
        /// The match is case-insensitive through ToLower on both sides and takes the first user
        /// found; null means either no "username" is set or no user has that name.
        /// </summary>
        public static Guid? GetCurrentUser()
        {
            if (idCM.IsSet("username"))
            {
                string userName = idCM.Get<string>("username");
                var u = listUsers().Find(x => x.UserName.ToLower() == userName.ToLower());
                if (u != null)
                {
                    return u.UserId;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetCurrentUser but returns xingming, falling back to an empty
        /// string instead of null.
        /// </summary>
        public static string GetCurrentXingming()
        {
            if (idCM.IsSet("username"))
            {
                string userName = idCM.Get<string>("username");
                var u = listUsers().Find(x => x.UserName.ToLower() == userName.ToLower());
                if (u != null)
                {
                    return u.xingming;
                }
            }

            return string.Empty;
        }

        public static List<cUser> listCusers()
        {
            List<cUser> a = new List<cUser>();

            a = idCM.GetP<List<cUser>>(companyId.ToString() + ":cUsers", () =>
            {
                a = bsf.Instance.listCusers(string.Empty);
                return a;
            });

            return a;
        }
        #endregion

        /// <summary>
        /// Pairs every column rule with every pattern in list and collects the patterns that have a
        /// rule for their ID, for one of the current user's roles, with isEditable true.
        /// </summary>
        public static List<CooItemPatternDTO> NoneEditableCols(List<CooItemPatternDTO> list)
        {
            List<CooItemPatternDTO> none = new List<CooItemPatternDTO>();
            var colauth = listColumnAuth();

            List<Guid> oAuth = GetCurrentRoles().Select(x=>x.RoleId).ToList();

            none = colauth
                    .SelectMany(c => list, (c, e) => new { c, e })
                    .Where(a => a.c.patternId == a.e.ID
                        && oAuth.Contains(a.c.roleId.Value)
                        && a.c.isEditable == true).Select(a => a.e).ToList();
            // Except removes those editable patterns and also drops repeated entries, so the
            // result is the distinct patterns the user cannot edit.
            return list.Except(none).ToList();
        }

        /// <summary>
        /// Returns 0 for no right, 1 for read-only and 2 for editable, taken from the rules for
        /// this pattern whose role the current user holds.
        /// </summary>
        public static int checkColumnAuth(int patternId, int cateId)
        {
            var colauths = listColumnAuth(cateId);
            var roles = GetCurrentRoles();

            var list = colauths.Where(x => x.patternId == patternId).ToList();
            var list2 = list.Join(roles, c => c.roleId, d => d.RoleId, (c, d) => c).ToList();
            int res = 0;
            if (list2.Count > 0)
            {
                // Editable wins over readable: if the user's roles give R1 readable and R2
                // editable, the loop ends at 2 whichever comes first; with only R1 it stays 1.
                foreach (var i in list2)
                {
                    if (i.isEditable != null && i.isEditable.Value == true)
                    {
                        res = 2; 
                        break;
                    }
                    else if (i.isReadable != null && i.isReadable.Value == true)
                    {
                        res = 1; //1 只读权限
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Keeps only patterns the current user may edit; each element calls checkColumnAuth, which
        /// reloads the column rules and current roles every time.
        /// </summary>
        public static List<CooItemPatternDTO> allowElements(List<CooItemPatternDTO> aa, int cateId)
        {
            HashSet<int> allowIds = new HashSet<int>();

            foreach (var a in aa)
            {
                if (checkColumnAuth(a.ID, cateId) == 2)
                {
                    if (!allowIds.Contains(a.ID))
                    {
                        allowIds.Add(a.ID);
                    }
                }
            }

            // Filtering aa by ID keeps every entry sharing an allowed ID, and the result is sorted
            // by ID rather than kept in input order.
            aa = aa.Where(x => allowIds.Contains(x.ID)).OrderBy(y=>y.ID).ToList();

            return aa;
        }


    }
}
