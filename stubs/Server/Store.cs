// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

namespace CyvaVel.Server
{
    /// <summary>
    /// The stand-in's whole database: rows kept per table name as the DTOs they arrived in. A row's
    /// key is its "ID" (a fresh number on add) or, for users and roles, its Guid. Rows are read back as
    /// any DTO type by copying the same-named properties, so a *View sent by a Bulk call lists as its *DTO.
    /// The caller is named by the request's "UserName" header ("companyId:userName"); a request
    /// without it is anonymous (company 0). Each Bulk call stamps its table's change time per company.
    /// </summary>
    public static class Store
    {
        public static readonly object Sync = new object();
        private static readonly DateTime started = DateTime.Now;
        private static int lastId;
        private static readonly Dictionary<string, List<object>> tables = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, DateTime> changed = new Dictionary<string, DateTime>();
        private static readonly Dictionary<object, int> owners = new Dictionary<object, int>();

        /// <summary>
        /// The caller's "companyId:userName", or null.
        /// </summary>
        public static string Caller
        {
            get
            {
                OperationContext context = OperationContext.Current;
                int i = context == null ? -1 : context.IncomingMessageHeaders.FindHeader("UserName", "http://CyvaVel.WcfCommon");
                return i < 0 ? null : context.IncomingMessageHeaders.GetHeader<string>(i);
            }
        }

        public static int CompanyId
        {
            get
            {
                int id;
                return Caller != null && int.TryParse(Caller.Split(':')[0], out id) ? id : 0;
            }
        }

        /// <summary>
        /// The caller's user id, or null.
        /// </summary>
        public static Guid? UserId
        {
            get
            {
                string caller = Caller;
                lock (Sync)
                {
                    object user = Table("User").FirstOrDefault(x => (string)Get(x, "UserName") == caller);
                    return user == null ? null : (Guid?)Get(user, "UserId");
                }
            }
        }

        /// <summary>
        /// When the caller's company last changed the table (the server's start if never).
        /// </summary>
        public static DateTime Changed(string table)
        {
            lock (Sync)
            {
                DateTime time;
                return changed.TryGetValue(CompanyId + ":" + table, out time) ? time : started;
            }
        }

        public static void Touch(string table, int? companyId = null)
        {
            lock (Sync)
            {
                changed[(companyId ?? CompanyId) + ":" + table] = DateTime.Now;
            }
        }

        public static List<object> Table(string name)
        {
            lock (Sync)
            {
                List<object> rows;
                if (!tables.TryGetValue(name, out rows))
                {
                    rows = new List<object>();
                    tables.Add(name, rows);
                }
                return rows;
            }
        }

        public static int NewId()
        {
            lock (Sync)
            {
                return ++lastId;
            }
        }

        /// <summary>
        /// Adds the new rows with fresh keys and the caller's company, replaces the updated ones (same key)
        /// and removes the rows the delete test picks.
        /// </summary>
        public static void Bulk<T>(string table, List<T> newList, List<T> updateList, Func<object, bool> deleted)
        {
            lock (Sync)
            {
                Touch(table);
                List<object> rows = Table(table);
                if (deleted != null)
                {
                    rows.RemoveAll(x => Mine(x) && deleted(x));
                }
                foreach (T row in updateList ?? new List<T>())
                {
                    int i = rows.FindIndex(x => Mine(x) && Equals(Key(x), Key(row)));
                    if (i >= 0)
                    {
                        Set(row, "companyId", Get(rows[i], "companyId"));
                        owners[row] = CompanyId;
                        rows[i] = row;
                    }
                }
                foreach (T row in newList ?? new List<T>())
                {
                    PropertyInfo id = row.GetType().GetProperty("ID");
                    if (id != null && id.PropertyType == typeof(int))
                    {
                        id.SetValue(row, NewId(), null);
                    }
                    foreach (string guidKey in new[] { "UserId", "RoleId" })
                    {
                        if (Equals(Get(row, guidKey), Guid.Empty))
                        {
                            Set(row, guidKey, Guid.NewGuid());
                        }
                    }
                    Set(row, "companyId", CompanyId);
                    owners[row] = CompanyId;
                    rows.Add(row);
                }
            }
        }

        public static Func<object, bool> ById(List<int> ids)
        {
            return x => ids != null && ids.Contains(Convert.ToInt32(Get(x, "ID")));
        }

        /// <summary>
        /// The rows of the caller's company (rows without a company are everybody's) as T.
        /// </summary>
        public static List<T> List<T>(string table) where T : new()
        {
            lock (Sync)
            {
                return Table(table).Where(Mine).Select(Copy<T>).ToList();
            }
        }

        /// <summary>
        /// A row stored by a Bulk call is the company's that sent it; another by its companyId.
        /// </summary>
        public static bool Mine(object row)
        {
            int owner;
            lock (Sync)
            {
                if (owners.TryGetValue(row, out owner))
                {
                    return owner == CompanyId;
                }
            }
            object c = Get(row, "companyId");
            return c == null || (int)c == CompanyId;
        }

        public static object Key(object row)
        {
            return Get(row, "ID") ?? Get(row, "UserId") ?? Get(row, "RoleId");
        }

        public static object Get(object row, string name)
        {
            PropertyInfo p = row.GetType().GetProperty(name);
            return p == null ? null : p.GetValue(row, null);
        }

        public static void Set(object row, string name, object value)
        {
            PropertyInfo p = row.GetType().GetProperty(name);
            if (p == null || !p.CanWrite || value == null)
            {
                return;
            }
            Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            if (!t.IsInstanceOfType(value))
            {
                if (t == typeof(Guid))
                {
                    Guid g;
                    if (!Guid.TryParse(value.ToString(), out g)) return;
                    value = g;
                }
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    try { value = Convert.ChangeType(value, t); } catch (Exception) { return; }
                }
                else
                {
                    return;
                }
            }
            p.SetValue(row, value, null);
        }

        /// <summary>
        /// Copies the same-named properties; a permission row's authStr (a role id, a user-field id or a
        /// role name) fills roleId/RoleId, userPatternId or cRole.
        /// </summary>
        public static T Copy<T>(object row) where T : new()
        {
            if (row is T)
            {
                return (T)row;
            }
            var copy = new T();
            foreach (PropertyInfo p in row.GetType().GetProperties())
            {
                Set(copy, p.Name, p.GetValue(row, null));
            }
            string auth = Get(row, "authStr") as string;
            if (!string.IsNullOrEmpty(auth))
            {
                Guid g;
                int n;
                if (Guid.TryParse(auth, out g))
                {
                    Set(copy, "roleId", g);
                    Set(copy, "RoleId", g);
                }
                else if (int.TryParse(auth, out n))
                {
                    Set(copy, "userPatternId", n);
                }
                else
                {
                    Set(copy, "cRole", auth);
                    object role = Table("Role").FirstOrDefault(r => Mine(r) && NoHeader((string)Get(r, "RoleName")) == auth);
                    if (role != null)
                    {
                        Set(copy, "RoleId", Get(role, "RoleId"));
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// "12:name" gives "name", as the client's XHeader does.
        /// </summary>
        public static string NoHeader(string s)
        {
            return s == null ? null : System.Text.RegularExpressions.Regex.Replace(s, @"^\d+:", "");
        }
    }
}
