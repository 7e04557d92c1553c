/*
 * Loads every department from the business service into an editable grid and keeps a deep-cloned
 * snapshot of what was loaded. On submit, compares the grid rows with that snapshot to sort them
 * into additions, changes and deletions, and sends all three in one bulk call. It then reloads
 * both the grid and the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// DepartmentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DepartmentWindow {

        private BusinessServiceFactory bsf;
        //记住初始数据，这样update和add才能分开，要不然会重复操作
        private List<DepartmentDTO> originalList;
        private System.Collections.ObjectModel.ObservableCollection<DepartmentDTO> departmentList;
        public DepartmentWindow() {
            InitializeComponent();
            bsf = new BusinessServiceFactory();
            bind();
        }

        protected void bind() {
            var fromService = bsf.Instance.listDepartment(string.Empty);
            // The snapshot must be a deep clone: the grid edits the same DTO objects, so a shallow
            // copy would always equal the grid and no update would ever be found.
            originalList = fromService.DeepClone();
            departmentList = new System.Collections.ObjectModel.ObservableCollection<DepartmentDTO>(fromService);
            DataGrid_department.DataContext = departmentList;
        }

        private void submit_Click(object sender, RoutedEventArgs e) {
            // Rows whose ID is not in the snapshot are new; a new row with a blank name is skipped
            // rather than added.
            var existIds = new HashSet<int>(originalList.Select(x => x.ID));
            //add
            var departToAdd = departmentList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.departmentName)).ToList();
            //update
            var departmentAtLocal = departmentList.Where(x => existIds.Contains(x.ID)).ToList();
            var departmentListToUpdate = new List<DepartmentDTO>();
            foreach (var dept in departmentAtLocal) {
                //没有改变的，不做修改
                if (!originalList.Exists((x) => x.ID == dept.ID && x.departmentDesc == dept.departmentDesc && x.departmentName == dept.departmentName && x.leader == dept.leader && x.parentId == dept.parentId)) {
                    departmentListToUpdate.Add(dept);
                }
            }
            //delete
            var idsToDelete = existIds.Except(departmentAtLocal.Select(x => x.ID)).ToList();

            // Deletions are snapshot IDs that no grid row still has. After saving, bind()
            // refreshes the snapshot so the next submit does not send the same changes again.
            if (departToAdd.Count + departmentListToUpdate.Count + idsToDelete.Count > 0) {
                bsf.Instance.BulkAdapterDepartment(departToAdd, departmentListToUpdate, idsToDelete);
                bind();
                MessageBox.Show("数据已更新");
            } else {
                MessageBox.Show("数据无变化");
            }


        }

        private void exit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

    }
}
