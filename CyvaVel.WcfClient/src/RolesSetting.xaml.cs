/*
 * Window that loads roles into an editable grid and saves additions, edits and deletions together
 * in one bulk call. On open, the role list is fetched and bound on the UI thread after a short
 * background delay while a loading image is shown. Each role DTO becomes a RoleView row, and a
 * deep copy of the DTOs is kept as the baseline. On submit, the rows are compared with that
 * baseline to sort them into new, changed and removed roles. After a save, the grid is rebound,
 * which also refreshes the baseline.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// RolesSetting.xaml 的交互逻辑
    /// </summary>
    public partial class RolesSetting : MahApps.Metro.Controls.MetroWindow
    {
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Baseline from the last bind; submit diffs the grid against it, so it must be replaced
        /// whenever roles are reloaded.
        /// </summary>
        private List<CooItemRoleDTO> originalList;
        private System.Collections.ObjectModel.ObservableCollection<RoleView> roleList;
        public RolesSetting()
        {
            this.bsf = new BusinessServiceFactory();
            this.icCm = new IsolatedCacheManager();
            this.cisf = new CooItemServiceFactory();
            z.checkCacheTime(this.cisf.Instance.startCache());
            // The cache check runs before the controls exist; RunAsync must follow
            // InitializeComponent because it touches LoadingGif and bind sets the DataGrid_Roles
            // context.
            InitializeComponent();
            this.RunAsync(bind);
        }

        protected void bind()
        {
            var roleDTOList = this.bsf.Instance.listRolesDTO(string.Empty);
            var list = roleDTOList.Select(a =>
             {
                 return new RoleView()
                 {
                     companyId = a.companyId,
                     categoryName = CacheDataService.CategoryName(a.categoryId),
                     Description = a.Description,
                     RoleId = a.RoleId,
                     RoleName = a.RoleName.XHeader()
                 };
             }).ToList();
            this.roleList = new System.Collections.ObjectModel.ObservableCollection<RoleView>(list);
            // The list is cloned so that later edits to role objects cannot alter the comparison
            // baseline.
            this.originalList = roleDTOList.DeepClone();
            this.DataGrid_Roles.DataContext = this.roleList;
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {

            // Nothing is diffed or sent while any grid cell fails validation.
            if (!S.IsValid(this.DataGrid_Roles))
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            var existIds = new HashSet<Guid>(this.originalList.Select(x => x.RoleId));
            // Rows added in the grid still have an empty RoleId, which marks them as new roles.
            var addList = this.roleList.Where(a => a.RoleId.Equals(Guid.Empty)).Select(a => new CooItemRoleDTO()
            {
                Description = a.Description,
                RoleName = a.RoleName
            }).ToList();
            var changeList = this.roleList.Where(x=>existIds.Contains(x.RoleId)).ToList();
            var changeDTOList = new List<CooItemRoleDTO>();
            foreach (var a in changeList)
            {
                var companyId = this.icCm.Get<int>("company");
                var rname = companyId.ToString() + ":" + a.RoleName;
                // A row counts as changed unless a baseline entry with the same id has a name
                // equal, ignoring case, to the company id, a colon and the edited name, and the
                // same description, with null read as empty; e.g. company 5 and name "Admin" match
                // "5:Admin".
                if (!this.originalList.Exists(x => x.RoleId == a.RoleId && x.RoleName.ToLower() == rname.ToLower() && (x.Description ?? string.Empty).ToLower() == (a.Description ?? string.Empty).ToLower()))
                {
                    var h = new CooItemRoleDTO();
                    h.RoleId = a.RoleId;
                    h.Description = a.Description;
                    h.RoleName = a.RoleName;
                    changeDTOList.Add(h);
                }
            }
            // Baseline ids with no remaining row are roles removed from the grid.
            var delIds = existIds.Except(changeList.Select(x => x.RoleId)).ToList();
            var delList = this.originalList.Where(x => delIds.Contains(x.RoleId)).Select(x => x.RoleName.XHeader()).ToList();
            if (addList.Count + changeDTOList.Count + delIds.Count > 0)
            {
                this.bsf.Instance.BulkAdapterRoles(addList, changeDTOList, delList);
                // Rebinding resets originalList, so a second submit compares against the saved
                // state.
                this.bind();
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected void RunAsync(System.Action function)
        {
            System.ComponentModel.BackgroundWorker bc = new System.ComponentModel.BackgroundWorker();
            bc.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                this.LoadingGif.Visibility = System.Windows.Visibility.Hidden;
            };
            // The handler only waits and then queues function on the dispatcher, so the work
            // itself runs on the UI thread, and the completed handler can hide the image before
            // function has finished.
            bc.DoWork += delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            function();
                        }
                    ),

                    new object[0]
                );
            };
            this.LoadingGif.Visibility = System.Windows.Visibility.Visible;
            bc.RunWorkerAsync();
        }
    }
}
