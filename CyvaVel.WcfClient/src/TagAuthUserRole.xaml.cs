using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Shows the roles that the tag permissions of a category are given to
    /// (CacheDataService.listTagAuthUserRole). The service has no call to change them, so the
    /// window only shows them.
    /// </summary>
    public partial class TagAuthUserRole : MetroWindow
    {
        public TagAuthUserRole()
        {
            InitializeComponent();
            List<ComboBoxPairs> comboxlist = new List<ComboBoxPairs>();
            comboxlist.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in CacheDataService.listCategory())
            {
                comboxlist.Add(new ComboBoxPairs(item.categoryName, item.ID.ToString()));
            }
            Cb_category.ItemsSource = comboxlist;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Cb_category.SelectedValue == null || Cb_category.SelectedValue.ToString() == "0")
            {
                return;
            }
            var roleIds = CacheDataService.listTagAuthUserRole(Convert.ToInt32(Cb_category.SelectedValue)).Select(x => x.roleId).ToList();
            DataGrid_Role.DataContext = CacheDataService.listRoles().Where(x => roleIds.Contains(x.RoleId)).ToList();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
