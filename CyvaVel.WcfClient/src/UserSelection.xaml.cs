/*
 * Runs a WPF dialog for choosing users. It fills a role filter, a department filter and a left
 * list of cached users, and lets the operator move entries between the left (available) and right
 * (chosen) lists. Both filters rebuild the left list from currentUsers and empty the right list.
 * On confirmation it raises userEvent with the pattern passed to the constructor and a
 * comma-joined string of the chosen user ids, then closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System.Collections.ObjectModel;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// UserSelection.xaml 的交互逻辑
    /// </summary>
    public partial class UserSelection : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Loaded once in Initdata; each filter change derives a new left list from it rather than
        /// from the list currently shown.
        /// </summary>
        private List<cUser> currentUsers;                       //当前用户
        /// <summary>
        /// The filter handlers replace this instance rather than clearing it, so they must rebind
        /// leftList.ItemsSource afterwards.
        /// </summary>
        private ObservableCollection<ComboBoxPairs> leftUsers;
        private ObservableCollection<ComboBoxPairs> rightUsers;
        private void Initdata()
        {
            leftUsers = new ObservableCollection<ComboBoxPairs>();
            rightUsers = new ObservableCollection<ComboBoxPairs>();
            //角色和部门初始化
            List<CooItemRoleDTO> roleItems = CacheDataService.listRoles();
            List<DepartmentDTO> departments = CacheDataService.listDepartment();
            List<ComboBoxPairs> roleList = new List<ComboBoxPairs>();
            // The Guid.Empty value marks "no role filter"; roles_SelectionChanged lists every user
            // when this entry is selected.
            roleList.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
            foreach (CooItemRoleDTO role in roleItems)
            {
                roleList.Add(new ComboBoxPairs(z.XHeader(role.RoleName), role.RoleId.ToString()));
            }
            List<ComboBoxPairsInt> departmentList = new List<ComboBoxPairsInt>();
            // The value 0 marks "no department filter"; department_SelectionChanged only filters
            // for values above 0.
            departmentList.Add(new ComboBoxPairsInt("请选择",0));
            foreach (DepartmentDTO dept in departments)
            {
                departmentList.Add(new ComboBoxPairsInt(dept.departmentName, dept.ID));
            }
            roles.ItemsSource = roleList;
            roles.DisplayMemberPath = "_Key";
            roles.SelectedValuePath = "_Value";
            // currentUsers is still null here, and the selection handlers return early in that
            // case, so changing the default selection cannot filter against a missing list.
            roles.SelectedValue = Guid.Empty.ToString();
            department.ItemsSource = departmentList;
            department.DisplayMemberPath = "_Key";
            department.SelectedValuePath = "_Value";
            department.SelectedValue = 0;
            currentUsers = CacheDataService.listCusers();
            foreach (cUser user in currentUsers)
            {
                // The name is shown in the list, while the UserId string is the value that
                // select_Click later joins.
                leftUsers.Add(new ComboBoxPairs(user.XingMing, user.UserId.ToString()));                
            }
            leftList.ItemsSource = leftUsers;
            leftList.DisplayMemberPath = "_Key";
            leftList.SelectedValuePath = "_Value";

            rightList.ItemsSource = rightUsers;
            rightList.DisplayMemberPath = "_Key";
            rightList.SelectedValuePath = "_Value";
        }
        
        public CooItemPatternDTO _cp;

        public UserSelection(CooItemPatternDTO cp)
        {
            InitializeComponent();
            
            // Initdata runs before _cp is assigned, which works only because Initdata does not
            // read _cp.
            Initdata();           

            _cp = cp;
        }

        //角色下拉菜单的值改变
        private void roles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            leftUsers = new ObservableCollection<ComboBoxPairs>();
            List<cUser> us = currentUsers;            
            //判断角色值
            if (currentUsers == null)
            {
                return;
            }
            if (roles.SelectedValue != null)
            {
                if (roles.SelectedValue.ToString() != Guid.Empty.ToString())
                {
                    // Matches case-insensitively as a substring of the RoleIds text, so RoleIds
                    // "A1,B2" with selected value "b2" keeps that user.
                    us = currentUsers.Where(x => x.RoleIds.ToLower().Contains(roles.SelectedValue.ToString().ToLower())).ToList();
                }
            }                       
            foreach (cUser user in us)
            {
                leftUsers.Add(new ComboBoxPairs(user.XingMing, user.UserId.ToString()));
            }
            // A new role choice discards everything already moved to the right list.
            rightUsers = new ObservableCollection<ComboBoxPairs>();
            leftList.ItemsSource = leftUsers;
            rightList.ItemsSource = rightUsers;
        }

        //右侧添加
        private void add_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items from leftUsers changes
            // leftList.SelectedItems while it would be enumerated.
            List<ComboBoxPairs> pps = leftList.SelectedItems.Cast<ComboBoxPairs>().ToList();
            foreach (ComboBoxPairs pp in pps)
            {
                rightUsers.Add(pp);
            }
            rightList.ItemsSource = rightUsers;
            for (int i = 0; i < pps.Count; i++)
            {
                leftUsers.Remove(pps[i]);
            }


        }

        //右侧删除
        private void del_Click(object sender, RoutedEventArgs e)
        {
            List<ComboBoxPairs> pps = rightList.SelectedItems.Cast<ComboBoxPairs>().ToList();
            foreach (ComboBoxPairs pp in pps)
            {
                // Returned entries go to the end of the left list, not back to their former
                // position.
                leftUsers.Add(pp);
            }
            for (int i = 0; i < pps.Count; i++)
            {
                rightUsers.Remove(pps[i]);
            }
        }

        //右侧全部添加
        private void addall_Click(object sender, RoutedEventArgs e)
        {
            // leftList.Items reflects the current filter, so only the users now shown are moved.
            List<ComboBoxPairs> pps = leftList.Items.Cast<ComboBoxPairs>().ToList();
            foreach (ComboBoxPairs pp in pps)
            {
                rightUsers.Add(pp);
            }
            for (int i = 0; i < pps.Count; i++)
            {
                leftUsers.Remove(pps[i]);
            }
        }

        //右侧全部删除
        private void delall_Click(object sender, RoutedEventArgs e)
        {
            List<ComboBoxPairs> pps = rightList.Items.Cast<ComboBoxPairs>().ToList();
            foreach (ComboBoxPairs pp in pps)
            {
                leftUsers.Add(pp);
            }
            for (int i = 0; i < pps.Count; i++)
            {
                rightUsers.Remove(pps[i]);
            }
        }
        //分类部门转换
        private void department_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            leftUsers = new ObservableCollection<ComboBoxPairs>();
            List<cUser> us = currentUsers;          
            if (currentUsers == null)
            {
                return;
            }
            // A null selection or the 0 placeholder leaves us as the full currentUsers list.
            if (department.SelectedValue != null && Convert.ToInt32(department.SelectedValue) > 0)
            {
                us = currentUsers.Where(x => x.departmentId == Convert.ToInt32(department.SelectedValue)).ToList();
            }
            foreach (cUser user in us)
            {
                leftUsers.Add(new ComboBoxPairs(user.XingMing, user.UserId.ToString()));
            }
            // Like a role change, a department change empties the right list.
            rightUsers = new ObservableCollection<ComboBoxPairs>();
            leftList.ItemsSource = leftUsers;
            rightList.ItemsSource = rightUsers;
        }

        public event EventHandler<UserEventArgs> userEvent;

        /// <summary>
        /// Sends this window as the sender, and does nothing when no handler is attached.
        /// </summary>
        public void OnUserEvent(UserEventArgs e)
        {
            if (this.userEvent != null)
                this.userEvent(this, e);
        }
        //选取反馈
        private void select_Click(object sender, RoutedEventArgs e)
        {
            string reuslt = string.Empty;            
            foreach (ComboBoxPairs pd in rightUsers)
            {                
                // Each id is followed by a comma, so ids "a" and "b" give "a,b," before trimming.
                reuslt += pd._Value.ToString()+",";
            }
            // Removes the trailing comma, giving "a,b"; an empty right list yields an empty
            // string.
            reuslt = reuslt.Trim(',');
            // Handlers run while the window is still open, because Close is called only after the
            // event returns.
            OnUserEvent(new UserEventArgs(_cp, reuslt));
            this.Close();        
        }        

    }

    /// <summary>
    /// Carries the pattern object passed to UserSelection together with the comma-joined user ids
    /// chosen in it.
    /// </summary>
    public class UserEventArgs : EventArgs
    {
        private string m_users;

        private CooItemPatternDTO m_pat;

        public UserEventArgs(CooItemPatternDTO cp,string users)
        {
            m_pat = cp;
            m_users = users;
        }

        public string Users
        {
            get
            {
                return m_users;
            }
        }
        public CooItemPatternDTO Pat
        {
            get
            {
                return m_pat;
            }
        }
    }
}
