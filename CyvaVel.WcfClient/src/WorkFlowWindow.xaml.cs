/*
 * Lets a user view and edit, per category and role, a list of workflow rows that each pair two
 * status IDs, then sends the changes to the business service in one bulk call. The constructor and
 * the selection handlers set cateId and currentRole. bind loads the service's flows, filters them
 * by those two fields into workFlowList, and keeps originalList as the baseline. combination_Click
 * appends rows for each chosen tag pair, and submit_Click compares workFlowList with originalList
 * to build add, edit and delete lists. Loading goes through RunAsync, which runs each action on
 * the UI thread after a short delay while a loading image is shown.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.Entities;

#endregion

namespace CyvaVel.WcfClient
{
    public partial class WorkFlowWindow : MetroWindow
    {
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Baseline taken by bind; submit_Click compares the grid rows against it to find edited
        /// and deleted rows, so it must be refreshed after every successful submit.
        /// </summary>
        private List<CyvaVelFlowDTO> originalList;
        /// <summary>
        /// Rows shown in mainDataGrid; combination_Click appends to it and the grid edits it in
        /// place.
        /// </summary>
        private ObservableCollection<CyvaVelFlowDTO> workFlowList;
        private List<CooItemPatternDTO> listPatterns;
        /// <summary>
        /// Selected category ID; 0 means none chosen yet, which the role handler and
        /// combination_Click treat as not ready.
        /// </summary>
        private Int32 cateId;
        /// <summary>
        /// Guid.Empty means no role filter in bind.
        /// </summary>
        private Guid currentRole;

        public WorkFlowWindow()
        {
            this.bsf = new BusinessServiceFactory();
            //设置使用缓存管理器
            this.icCm = new IsolatedCacheManager();
            this.cisf = new CooItemServiceFactory();
            z.checkCacheTime(this.cisf.Instance.startCache());
            this.listPatterns = CacheDataService.listPatternDTOs();
            this.currentRole = Guid.Empty;
            InitializeComponent();
            // Both actions are queued through RunAsync, so they run later on the UI thread, after
            // InitializeComponent has created the controls they touch.
            this.RunAsync(ComboInit);
            this.RunAsync(bind);
        }

        protected void ComboInit()
        {
            z.checkCacheTime(this.cisf.Instance.startCache());
            this.cateId = 0;
            List<CooCategoryDTO> list = CacheDataService.listCategory();
            List<ComboBoxPairs> listCombo = new List<ComboBoxPairs>();
            // Placeholder at index 0 with value "0", which the selection handlers and submit_Click
            // treat as no choice.
            listCombo.Add(new ComboBoxPairs("请选择分类","0"));
            foreach (CooCategoryDTO c in list)
            {
                listCombo.Add(new ComboBoxPairs(c.categoryName,c.ID.ToString()));
            }
            this.Cb_category.ItemsSource = listCombo;
            this.Cb_category.DisplayMemberPath = "_Key";
            this.Cb_category.SelectedValuePath = "_Value";
            // With at least one category, the first real one is preselected and its ID becomes
            // cateId, so the first bind can show data.
            if (list.Count > 0)
            {
                this.Cb_category.SelectedValue = list[0].ID.ToString();
                this.cateId = list[0].ID;
                InitTagCombo(this.cateId);
            }
            // Roles and the data provider's category parameter are only set up here, after cateId
            // has its initial value.
            this.InitAuth();
            this.ChangeStaticSource();
        }

        protected void InitTagCombo(Int32 cateId)
        {
            List<CooStatusDTO> liststa = CacheDataService.listStatus(cateId);
            List<CooItemPatternDTO> listPats = CacheDataService.listPatternDTOs(cateId);
            // Only the first multi-select pattern of the category is used; its statuses feed both
            // tag lists.
            listPats = listPats.Where(x=>x.pTypeId==ConstValue.PatternType.MultiSelectWord).ToList();
            if (listPats.Count > 0)
            {
                liststa = liststa.Where(x => x.patternId==listPats[0].ID).ToList();
                foreach (CooStatusDTO sr in liststa)
                {
                    List<ValuePair<String, Int32>> sta = liststa.Select(s=>new ValuePair<String, Int32>(s.statusName, s.ID)).ToList();
                    // An entry with ID 0 is added as the placeholder; combination_Click drops any
                    // selected 0.
                    sta.Add(new ValuePair<string, int>("请选择", 0));
                    this.taglist1.ItemsSource = sta;
                    this.taglist1.DisplayMemberPath = "statusName"; //显示那个字段
                    this.taglist1.ValueMemberPath = "ID";//对应的值
                    this.taglist1.SelectedValue = "0";
                    this.taglist2.ItemsSource = sta;
                    this.taglist2.DisplayMemberPath = "statusName"; //显示那个字段
                    this.taglist2.ValueMemberPath = "ID";//对应的值
                    this.taglist2.SelectedValue = "0";
                }
            }
        }

        protected void InitAuth()
        {
            // Role names pass through z.XHeader for display, while the value stays the RoleId text
            // that the handlers parse back into a Guid.
            List<CooItemRoleDTO> list = CacheDataService.listRoles();
            List<ComboBoxPairs> listCombo = new List<ComboBoxPairs>();
            listCombo.Add(new ComboBoxPairs("请选择角色", "0"));
            foreach (CooItemRoleDTO c in list)
            {
                ComboBoxPairs p = new ComboBoxPairs(z.XHeader(c.RoleName), c.RoleId.ToString());
                listCombo.Add(p);
            }
            this.Cb_userAuth.ItemsSource = listCombo;
            this.Cb_userAuth.DisplayMemberPath = "_Key";
            this.Cb_userAuth.SelectedValuePath = "_Value";
            this.Cb_userAuth.SelectedIndex = 0;
        }

        protected void bind()
        {
            // The whole flow list is fetched and then filtered on the client. For example, with
            // cateId 2 and no role, every flow of category 2 is shown for all roles.
            List<CyvaVelFlowDTO> list = this.bsf.Instance.listCyvaVelFlows(String.Empty);
            list = list.Where(x => x.categoryId == this.cateId).ToList();
            if (!this.currentRole.Equals(Guid.Empty))
            {
                list = list.Where(x => x.roleId == currentRole).ToList();
            }
            this.workFlowList = new ObservableCollection<CyvaVelFlowDTO>(list);
            this.originalList = list.DeepClone();
            this.mainDataGrid.DataContext = this.workFlowList;
        }

        /// <summary>
        /// Requires a real category and role, because new rows are stamped with the current cateId
        /// and currentRole.
        /// </summary>
        private void submit_Click(Object sender, RoutedEventArgs e)
        {
            if (this.Cb_category.SelectedIndex <= 0 || this.Cb_userAuth.SelectedIndex <= 0)
            {
                MessageBox.Show("请选择角色后设置对应权限!");
                return;
            }

            //array of existed flows
            HashSet<Int32> existIds = new HashSet<Int32>(this.originalList.Select(x => x.ID));
            //To add
            List<CyvaVelFlowDTO> addList = this.workFlowList.Where(x => !existIds.Contains(x.ID) && x.tagId1 != null && x.tagId2 != null).ToList();
            // New rows are rebuilt with only the category, role and two tags, so the server
            // receives no other field set in the grid.
            addList = addList.Select(a => new CyvaVelFlowDTO() { categoryId = cateId, roleId = currentRole, tagId1 = a.tagId1, tagId2 = a.tagId2 }).ToList();
            //To edit
            List<CyvaVelFlowDTO> cachec = this.workFlowList.Where(x => existIds.Contains(x.ID)).ToList();
            //Change：duplicate
            if (this.workFlowList.Select(x => x.tagId1 + ":" + x.tagId2).Distinct().ToList().Count < this.workFlowList.Count)
            {
                MessageBox.Show("有重复设置的权限列，请检查!");
                return;
            }
            List<CyvaVelFlowDTO> editList = new List<CyvaVelFlowDTO>();

            foreach (CyvaVelFlowDTO e1 in cachec)
            {
                // An existing row counts as edited only when its tag pair differs from the
                // baseline row with the same ID.
                if (!this.originalList.Exists(x => x.ID == e1.ID && x.tagId1 == e1.tagId1 && x.tagId2 == e1.tagId2))
                {
                    editList.Add(e1);
                }
            }
            //To delete
            List<Int32> dList = existIds.Except(cachec.Select(x => x.ID)).ToList();

            if (addList.Count + editList.Count + dList.Count > 0)
            {
                this.bsf.Instance.BulkAdapterWorkFlow(addList, editList, dList);
                // Reloading resets originalList so the next submit compares against the saved
                // state.
                this.RunAsync(bind);
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

        protected void ChangeStaticSource()
        {
            ((System.Windows.Data.ObjectDataProvider)(this.mainGrid.FindResource("workFlowDataProvider"))).MethodParameters.Clear();
            ((System.Windows.Data.ObjectDataProvider)(this.mainGrid.FindResource("workFlowDataProvider"))).MethodParameters.Add(this.cateId);
            ((System.Windows.Data.ObjectDataProvider)(this.mainGrid.FindResource("workFlowDataProvider"))).Refresh();
        }

        private void exit_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Cb_category_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Picking the placeholder "0" keeps the previous category. A real category sets
            // currentRole from the role shown in Cb_userAuth, or clears it if none is chosen.
            if (this.Cb_category.SelectedValue!=null&&this.Cb_category.SelectedValue.ToString() != "0")
            {
                this.cateId = Convert.ToInt32(this.Cb_category.SelectedValue);
                this.ChangeStaticSource();
                // Tag lists are rebuilt for the new category before bind, so combination_Click
                // offers only that category's statuses.
                this.InitTagCombo(this.cateId);
                this.currentRole = this.Cb_userAuth.SelectedIndex > 0 ? new Guid(this.Cb_userAuth.SelectedValue.ToString()) : Guid.Empty;
                this.RunAsync(bind);
            }
        }

        private void Cb_userAuth_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Choosing the role placeholder, or choosing a role before any category, leaves
            // currentRole and the grid unchanged.
            if (this.Cb_userAuth.SelectedIndex > 0&&this.cateId>0)
            {
                this.currentRole = new Guid(this.Cb_userAuth.SelectedValue.ToString());
                this.RunAsync(bind);
            }
        }
        protected void RunAsync(Action function)
        {
            BackgroundWorker bw = new BackgroundWorker();
            // The completed event fires once DoWork returns, which happens after the action has
            // been queued on the dispatcher.
            bw.RunWorkerCompleted += delegate(Object sender, RunWorkerCompletedEventArgs e) { LoadingGif.Visibility = Visibility.Hidden; };
            bw.DoWork += delegate(Object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(300);
                // The action runs on the UI thread, because bind and ComboInit set control
                // properties that only that thread may touch.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    function.Invoke();
                }));
            };
            this.LoadingGif.Visibility = Visibility.Visible;
            bw.RunWorkerAsync();
        }

        private void combination_Click(Object sender, RoutedEventArgs e)
        {
            if (this.Cb_userAuth.SelectedIndex > 0 && this.cateId > 0)
            {
                // Multi-select values arrive as comma-separated ID text, for example "3,0,4".
                String tids1 = this.taglist1.SelectedValue;//分类1
                String tids2 = this.taglist2.SelectedValue;//分类2
                List<Int32> intid1 = new List<Int32>();
                List<Int32> intid2 = new List<Int32>();
                if (!String.IsNullOrWhiteSpace(tids1) && !String.IsNullOrWhiteSpace(tids2))
                {
                    String[] sr1 = tids1.Split(',');
                    String[] sr2 = tids2.Split(',');
                    foreach (String s in sr1)
                    {
                        // The placeholder ID 0 is skipped, so "3,0,4" gives intid1 = {3, 4}.
                        Int32 i = Convert.ToInt32(s);
                        if (i != 0)
                        { intid1.Add(i); }
                    }
                    foreach (String s in sr2)
                    {
                        Int32 i = Convert.ToInt32(s);
                        if (i != 0)
                        { intid2.Add(i); }
                    }
                    if (intid1.Count == 0 || intid2.Count == 0)
                    {
                        MessageBox.Show("有一侧为空！");
                        return;
                    }

                    // Adds the cross product of both selections, skipping pairs already in the
                    // grid. For example, {3, 4} × {7} adds (3,7) and (4,7). The new rows have no
                    // loaded ID, so submit_Click treats them as additions.
                    foreach (int c1 in intid1)
                    {
                        foreach (int c2 in intid2)
                        {
                            if (!this.workFlowList.Any(x => x.tagId1 == c1 && x.tagId2 == c2))
                            {
                                CyvaVelFlowDTO dto = new CyvaVelFlowDTO();
                                dto.categoryId = cateId;
                                dto.roleId = currentRole;
                                dto.tagId1 = c1;
                                dto.tagId2 = c2;
                                this.workFlowList.Add(dto);
                            }

                        }
                    }
                }
                else
                {
                    MessageBox.Show("有一侧为空！");
                    return;
                }
            }
            else
            {
                MessageBox.Show("请先选择分类及角色！");
            }
        }
    }
}
