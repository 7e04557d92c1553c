/*
 * Window for managing user accounts and their roles in a data grid. The constructor builds the
 * service factories and hands Bind to RunAsync, which shows a loading image and later runs Bind on
 * the UI thread. Bind fills the user and role pickers, loads users with their role names, and
 * keeps a deep copy as a baseline. The two role buttons edit the role names of the picked users in
 * the grid. submit_Click compares the grid with the baseline and sends additions, changes and
 * deletions in one bulk call, then rebinds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Windows.Markup;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    public partial class Users : MetroWindow, IComponentConnector
    {
        private ICooCacheManager idCM;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Deep copy of the rows as loaded; submit_Click compares the grid against it to find what
        /// was added, changed or removed.
        /// </summary>
        private List<UserViewDTO2> originalList;
        /// <summary>
        /// Rows shown in DataGrid_Users; the role buttons change these items in place.
        /// </summary>
        private ObservableCollection<UserViewDTO2> oblist;
        private List<CooItemRoleDTO> listRs;
        private List<aspnet_UsersInRolesDTO> listUserInRoles;
        /// <summary>
        /// Maps each transformed user name shown in ccb_user to its UserId, so comma-separated
        /// picks can be turned back into ids.
        /// </summary>
        private Dictionary<string, Guid> mapping;

        public Users()
        {
            this.InitializeComponent();
            this.idCM = new IsolatedCacheManager();
            this.bsf = new BusinessServiceFactory();
            this.cisf = new CooItemServiceFactory();
            z.checkCacheTime(this.cisf.Instance.startCache());
            // Bind runs later through RunAsync, so the fields it sets (mapping, oblist,
            // originalList) are not ready when the constructor returns.
            this.RunAsync(new Action(this.Bind));
        }

        /// <summary>
        /// Fills the user and role pickers from the service and rebuilds mapping. Each list ends
        /// with the placeholder entry, which is also selected, so both pickers start on "no
        /// choice".
        /// </summary>
        private void InitAddCol()
        {
            var lc = this.bsf.Instance.listCusers(string.Empty);
            List<string> names = new List<string>();
            mapping = new Dictionary<string, Guid>();
            foreach (var item in lc)
            {
                // Dictionary.Add throws if two users give the same transformed name.
                mapping.Add(item.UserName.XHeader(),item.UserId.Value);
                names.Add(item.UserName.XHeader());
            }
            names.Add("请选择");
            ccb_user.ItemsSource = names;
            ccb_user.SelectedValue = "请选择";
            {
            var lc2 = this.bsf.Instance.listRolesDTO(string.Empty);
            {
                List<string> roleNames= new List<string>();
                foreach (var item in lc2)
                {
                    roleNames.Add(item.RoleName.XHeader());
                }
                roleNames.Add("请选择");
                ccb_pats.ItemsSource = roleNames;
                ccb_pats.SelectedValue = "请选择";
            }
            }
        }

        /// <summary>
        /// Adds the picked roles to each picked user without removing roles the user already has.
        /// Names not found in mapping, such as the placeholder, are ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string val = ccb_user.SelectedValue;
            if (string.IsNullOrWhiteSpace(val))
                return;
            List<Guid> userIds = new List<Guid>();
            var uns = val.Split(new char[] { ',' });
            foreach (var username in uns)
            {
                if(mapping.Keys.Contains(username))
                    userIds.Add(mapping[username]);
            }
            foreach (var item in oblist)
            {
                if (userIds.Contains(item.UserId))
                {
                    if (!string.IsNullOrWhiteSpace(item.roleNames))
                    {
                        foreach (var rolename in ccb_pats.SelectedValue.Split(new char[] { ',' }))
                        {
                            // A comma is appended to both sides so only whole names match: with
                            // roleNames "admin" and picked "ad", "admin," does not contain "ad,",
                            // so "ad" is appended, giving "admin,ad".
                            if (!(item.roleNames+",").Contains(rolename+",") && rolename != "请选择")
                            {
                                item.roleNames += "," + rolename;
                            }
                        }
                    }
                    else
                    {
                        // A user with no roles takes the picked text as it is.
                        item.roleNames = ccb_pats.SelectedValue;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the role names of each picked user with the picked roles, instead of merging
        /// them. The placeholder is removed only where it appears as "placeholder,", i.e. with a
        /// comma after it.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            string val = ccb_user.SelectedValue;
            if (string.IsNullOrWhiteSpace(val))
                return;
            List<Guid> userIds = new List<Guid>();
            var uns = val.Split(new char[] { ',' });
            foreach (var username in uns)
            {
                if (mapping.Keys.Contains(username))
                    userIds.Add(mapping[username]);
            }
            for (int i = 0; i < oblist.Count; i++)
			{
                if (userIds.Contains(oblist[i].UserId))
                {
                    oblist[i].roleNames = ccb_pats.SelectedValue.Replace("请选择,","");
                }
			}
        }


        /// <summary>
        /// Rebuilds the pickers, then loads users, user-role links and roles. The two role lists
        /// must be set before the projection, because GetUserRoleNames reads them for each user.
        /// Passwords are masked as "***"; submit_Click treats any other value as a new password.
        /// </summary>
        protected void Bind()
        {
            this.InitAddCol();
            this.listUserInRoles = this.bsf.Instance.listAspnet_UsersInRoles(string.Empty);
            List<UserViewDTO> l = this.bsf.Instance.listUserView(string.Empty);
            this.listRs = this.bsf.Instance.listRolesDTO(string.Empty);
            {
              var l2 = l.Select(c => new UserViewDTO2 { IsApproved = c.IsApproved, UserId = c.UserId, UserName = c.UserName.XHeader(), xingming=c.xingming, Password = "***", roleNames = this.GetUserRoleNames((Guid)c.UserId), departmentId=c.departmentId }).ToList();
              // Taken before the ObservableCollection wraps l2, so later edits in the grid do not
              // change the baseline.
              this.originalList = l2.DeepClone();
              this.oblist = new ObservableCollection<UserViewDTO2>(l2);
              this.DataGrid_Users.DataContext = this.oblist;
            }
        }

        private string GetUserRoles(Guid u)
        {
            var idc = CacheDataService.listUserInRole();
            var l = idc.Where<aspnet_UsersInRolesDTO>(x => x.UserId.Equals(u)).ToList<aspnet_UsersInRolesDTO>();
            string str2 = string.Empty;
            foreach (aspnet_UsersInRolesDTO tdto in l)
            {
                str2 = str2 + "," + tdto.RoleId;
            }
            return str2.Trim(new char[] { ',' });
        }

        /// <summary>
        /// Joins the user-role links to roles on RoleId, keeps the links of user u, and returns the
        /// transformed role names joined by commas. A user with no roles gets an empty string.
        /// </summary>
        private string GetUserRoleNames(Guid u)
        {
                var l = (from c in listUserInRoles
                      join d in listRs on c.RoleId equals d.RoleId
                      select new 
                      {
                         c = c,
                         d = d
                      }).Where(a => a.c.UserId.Equals  (u)).Select(at => new { RoleName = at.d.RoleName.XHeader() }).ToList();
                string ss = string.Empty;
                foreach (var tdto in l)
                {
                    ss += "," +tdto.RoleName;
                }
            // Removes the leading comma left by the loop: ",admin,user" becomes "admin,user".
            return ss.Trim(new char[] { ',' });
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
 
        /// <summary>
        /// Sorts grid rows by UserId against the baseline. Rows with new ids and a non-blank name
        /// are additions, rows with known ids are possible updates, and baseline ids missing from
        /// the grid are deletions, which are sent by user name.
        /// </summary>
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            var existIds = new HashSet<Guid>(originalList.Select(x => x.UserId));

            var localAdds = oblist
                .Where(x => !existIds.Contains(x.UserId) && !string.IsNullOrWhiteSpace(x.UserName))
                .ToList();

            var localUpds = oblist
                .Where(x => existIds.Contains(x.UserId))
                .ToList();

            var delIds = existIds.Except(localUpds.Select(x => x.UserId)).ToList();
            var delNames = originalList
               .Where(x => delIds.Contains(x.UserId))
               .Select(x => x.UserName)
               .ToList();
            List<UserViewDTO> updatedUsers = new List<UserViewDTO>();
            List<UserViewDTO> addUsers = new List<UserViewDTO>();
            foreach (var item in localAdds)
            {
                UserViewDTO u = new UserViewDTO();
                u.departmentId = item.departmentId;
                u.IsApproved = item.IsApproved;
                u.Password = item.Password;
                // New users with no role names get "user".
                u.roleNames = string.IsNullOrEmpty(item.roleNames) ? "user" : item.roleNames;
                u.roles = string.IsNullOrWhiteSpace(item.roles) ? string.Empty : item.roles.Replace("请选择,", "");
                u.UserId = item.UserId;
                u.UserName = item.UserName;
                u.xingming = item.xingming;
                addUsers.Add(u);
            }
            foreach (var item in localUpds)
            {
                // none is true when an identical baseline row exists. A row is sent only if some
                // field changed or its password is no longer the "***" mask.
                var none = originalList.Exists(x => x.UserId == item.UserId 
                && x.roleNames == item.roleNames 
                && x.UserName == item.UserName 
                && x.xingming == item.xingming 
                && x.roles == item.roles 
                && x.departmentId == item.departmentId 
                && x.IsApproved == item.IsApproved);
                if (!none || item.Password != "***")
                {
                    UserViewDTO u = new UserViewDTO();
                    u.departmentId = item.departmentId;
                    u.IsApproved = item.IsApproved;
                    u.Password = item.Password;
                    u.roleNames = item.roleNames;
                    u.roles = string.IsNullOrWhiteSpace(item.roles) ? string.Empty : item.roles.Replace("请选择,","");
                    u.UserId = item.UserId;
                    u.UserName = item.UserName;
                    u.xingming = item.xingming;
                    updatedUsers.Add(u);
                }
            }


            // Duplicate names are checked after the lists are built but before anything is sent,
            // so a duplicate stops the whole submit.
            var dups = oblist.Select(x => x.UserName).Distinct().ToList();
            if (dups.Count < oblist.Count)
            {
                MessageBox.Show("有重复用户名，请先修改！");
                return;
            }


            // Deletions are counted too, so removing rows alone is enough to submit. Bind
            // afterwards reloads the baseline, so the same changes are not sent again.
            if ((addUsers.Count + updatedUsers.Count + delIds.Count) > 0)
            {
                bsf.Instance.BulkAdapterUsers(addUsers, updatedUsers, delNames);
                Bind();
                MessageBox.Show("数据已更新");
                return;
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

     

        /// <summary>
        /// The worker thread only waits 300 ms and then queues function on the window's Dispatcher,
        /// so function runs on the UI thread and may use controls. Completion hides LoadingGif once
        /// the worker ends, which follows the queuing of function.
        /// </summary>
        protected void RunAsync(Action function)
        {
             BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += (sender, e) => {
                this.LoadingGif.Visibility = Visibility.Hidden;
            };
            worker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                Thread.Sleep(300);
    		    Dispatcher.BeginInvoke(new Action(() => function()));
		    };
            this.LoadingGif.Visibility = Visibility.Visible;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Joins every name in mapping with commas and sets it as the user pick, the same format
        /// the role buttons split on.
        /// </summary>
        private void selectAll_Click(object sender, RoutedEventArgs e)
        {
            string val = string.Empty;
            foreach (var item in mapping.Keys)
            {
                val += ","+item;
            }
            val = val.Trim(new char[] { ',' });
            this.ccb_user.SelectedValue = val;
        }
    }
}
