/*
 * Lets a user edit which patterns of a category each role may read or edit, shown as rows in a
 * DataGrid. InitCombo fills the category and role combo boxes. Their selection handlers store
 * cateId and userauthStr and reload the grid through bind, which keeps a baseline list beside the
 * observable list the grid edits. Button2_Click and Button_Click add rows for patterns not yet
 * listed, and submit_Click compares the grid with the baseline and sends new, changed and deleted
 * rules in one bulk call. Loading work goes through RunAsync, which shows the loading indicator
 * and runs the action on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using MahApps.Metro.Controls;
using System.Threading;
using CyvaVel.WcfClient.ClientCore.Caching;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ColumnAuth.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnAuth : MetroWindow
    {

        /// <summary>
        /// Selected category ID; 0 means no category is chosen, and InitAddCol, Button2_Click and
        /// Cb_userAuth_SelectionChanged do nothing while it is 0.
        /// </summary>
        private int cateId;
        /// <summary>
        /// Selected role as a string, used both to filter rows in bind and as authStr on new rows;
        /// empty means no role is chosen, so bind shows rows for every role.
        /// </summary>
        private string userauthStr;
        private ICooCacheManager icCm;


        private BusinessServiceFactory bsf;
        /// <summary>
        /// Baseline taken at the end of bind; submit_Click compares the edited grid against it to
        /// find new, modified and deleted rows.
        /// </summary>
        private List<CooItemColumnAuthView> originalList;
        /// <summary>
        /// The list bound to DataGrid_Auth; rows added by Button_Click and edits in the grid land
        /// here.
        /// </summary>
        private ObservableCollection<CooItemColumnAuthView> columnAuthList;
        private CooItemServiceFactory cisf;


        public ColumnAuth()
        {

            bsf = new BusinessServiceFactory();
            cisf = new CooItemServiceFactory();
            icCm = new IsolatedCacheManager();
            z.checkCacheTime(this.cisf.Instance.startCache());
            // Loaded before any combo setup because GetAuthName looks up pattern names in this
            // list while bind builds rows.
            this.listPatterns = CacheDataService.listPatternDTOs();
            userauthStr = string.Empty;
            InitializeComponent();
            // InitCombo and bind are handed to separate background workers; each one ends up
            // running on the UI thread.
            RunAsync(InitCombo);
            RunAsync(bind);

        }




        protected void bind()
        {
            // Fetches all column rules and filters them by category on the client, so a change of
            // cateId only needs another call to bind.
            List<CooItemColumnAuthDTO> list = bsf.Instance.listColumnAuth(String.Empty);
            list = list.Where(x => x.categoryId == cateId).ToList();

            List<CooItemColumnAuthView> cList = list.Select(c => new CooItemColumnAuthView()
            {
                categoryId = c.categoryId,
                companyId = c.companyId,
                ID = c.ID,
                isReadable = c.isReadable,
                isEditable = c.isEditable,
                authStr = c.roleId.HasValue ? c.roleId.Value.ToString() : c.userPatternId.Value.ToString(),
                authName = GetAuthName(c.roleId.HasValue ? c.roleId.Value.ToString() : c.userPatternId.Value.ToString()),
                patternId = c.patternId
            }).ToList();

            // With a role selected, only that role's rows are kept; rows keyed by a pattern ID
            // never equal a role string and drop out.
            if(!string.IsNullOrWhiteSpace(userauthStr))
            {
                cList = cList.Where(x => x.authStr == userauthStr).ToList();
            }
            // The baseline is taken after filtering, so it matches exactly the rows the grid
            // starts with.
            originalList = cList.DeepClone();
            columnAuthList = new ObservableCollection<CooItemColumnAuthView>(cList);

            // Replacing DataContext with the new collection rebinds the grid to it.
            DataGrid_Auth.DataContext = columnAuthList;

        }


        protected string GetAuthName(string authStr)
        {
            string authName = string.Empty;

            // Chooses the lookup by format: an all-digit string such as "12" is a pattern ID and
            // resolves to that pattern's pName; anything else is parsed as a role GUID, and the
            // Guid constructor throws if it is not one.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\d+$");
            if(reg.IsMatch(authStr))
            {
                int patId = Convert.ToInt32(authStr);
                List<CooItemPatternDTO> listPat = listPatterns.Where(x => x.ID == patId).ToList();

                if(listPat.Count > 0)
                {
                    // If no pattern or role matches, the name stays empty rather than failing.
                    authName = listPat[0].pName;
                }

            }
            else
            {
                List<CooItemRoleDTO> listRole = CacheDataService.listRoles();
                Guid gr = new Guid(authStr);
                List<CooItemRoleDTO> listTr = listRole.Where(x => x.RoleId == gr).ToList();
                if (listTr.Count > 0)
                {
                    authName = z.XHeader(listTr[0].RoleName);
                }
            }

            return authName;
        }


        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 of each combo is the placeholder entry, so both a real category and a real
            // role must be chosen.
            if(Cb_category.SelectedIndex<=0 || Cb_userAuth.SelectedIndex<=0)
            {
                MessageBox.Show("请选择角色后设置对应权限!");
                return;
            }

            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // Rows whose ID is not in the baseline are new; only rows with a pattern set are sent,
            // rebuilt with the current category and role.
            List<CooItemColumnAuthView> newList = this.columnAuthList.Where(x => !existIds.Contains(x.ID) && x.patternId.HasValue).ToList();

            newList = newList.Select(a => new CooItemColumnAuthView() { categoryId = cateId, authStr = userauthStr, isReadable = a.isReadable, isEditable = a.isEditable, patternId=a.patternId }).ToList();

            List<CooItemColumnAuthView> lshowList = this.columnAuthList.Where(x => existIds.Contains(x.ID)).ToList();
            // Rejects duplicate patterns: for patternIds {5, 5, 7} the distinct count is 2, less
            // than 3 rows, so nothing is sent.
            if(this.columnAuthList.Select(x=>x.patternId).Distinct().ToList().Count < this.columnAuthList.Count)
            {
                MessageBox.Show("有重复设置的权限列，请检查!");
                return;
            }

            List<CooItemColumnAuthView> modefyList = new List<CooItemColumnAuthView>();  //修改的记录
            foreach(CooItemColumnAuthView  a in lshowList)
            {
                // A baseline row counts as modified when no original row has the same ID with
                // equal isReadable, isEditable and patternId.
                if(!originalList.Exists(x => x.ID == a.ID && x.isReadable == a.isReadable && x.isEditable == a.isEditable && x.patternId == a.patternId))
                {
                    modefyList.Add(a);
                }
            }

            // IDs present in the baseline but no longer in the grid are deletions, e.g. baseline
            // {1, 2, 3} with rows 1 and 3 left gives {2}.
            List<int> deleteIds = existIds.Except(lshowList.Select(x => x.ID)).ToList();

            if (newList.Count + modefyList.Count + deleteIds.Count > 0)
            {
                // New, modified and deleted rows go in one call, and the grid is then reloaded so
                // the baseline picks up the saved state.
                bsf.Instance.BulkAdapterColumnAuths(newList, modefyList, deleteIds);

                RunAsync(bind);
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }

        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 初始化combo
        /// </summary>
        protected void InitCombo()
        {
            // Reset before the category list loads, so cateId stays 0 when there are no
            // categories.
            cateId = 0;

            List<CooCategoryDTO> listCat = CacheDataService.listCategory();
            List<ComboBoxPairs> cbList = new List<ComboBoxPairs>();
            cbList.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (CooCategoryDTO c in listCat)
            {
                ComboBoxPairs cb = new ComboBoxPairs(c.categoryName, c.ID.ToString());
                cbList.Add(cb);
            }

            Cb_category.ItemsSource = cbList;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            if(listCat.Count>0)
            {
                // Preselects the first real category; changing the selection fires
                // Cb_category_SelectionChanged, which also reloads the data.
                Cb_category.SelectedValue = listCat[0].ID.ToString();
                cateId = listCat[0].ID;

                InitAddCol();
            }


            List<CooItemRoleDTO> listRole = CacheDataService.listRoles();
            List<ComboBoxPairs> cbrList = new List<ComboBoxPairs>();

            cbrList.Add(new ComboBoxPairs("请选择角色", "0"));

            foreach (CooItemRoleDTO r in listRole)
            {
                ComboBoxPairs cb = new ComboBoxPairs(z.XHeader(r.RoleName), r.RoleId.ToString());

                cbrList.Add(cb);
            }

            Cb_userAuth.ItemsSource = cbrList;
            Cb_userAuth.DisplayMemberPath = "_Key";
            Cb_userAuth.SelectedValuePath = "_Value";

            // Leaves the role on its placeholder, so Cb_userAuth_SelectionChanged skips the reload
            // and userauthStr stays empty.
            Cb_userAuth.SelectedIndex = 0;
            ChangeStaticSource();
        }

        protected void ChangeStaticSource()
        {
            // change data source of listview with a newer cateid to refresh the auth info
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).MethodParameters.Add(cateId);
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).Refresh();
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The placeholder has value "0", so choosing it leaves cateId and the grid unchanged.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString()!="0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                // change static source on combobox 
                this.ChangeStaticSource();
                RunAsync(bind);

                InitAddCol();
            }
        }

        private void Cb_userAuth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filters by role only once a real role and a category are both selected.
            if(Cb_userAuth.SelectedIndex > 0 && this.cateId>0)
            {
                userauthStr = Cb_userAuth.SelectedValue.ToString();

                RunAsync(bind);
            }

        }



        /// <summary>
        /// 异步运行绑定方法，用以缓解绑定数据时出现加载栏卡顿不平滑问题
        /// </summary>
        /// <param name="function">需要执行的方法</param>
        protected void RunAsync(Action function)
        {
            // initializing the background work
            BackgroundWorker bw = new BackgroundWorker();

            // defining the task upon completion
            // to hide the animation
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // while operation is complete
                // loading gif is hiden
                this.LoadingGif.Visibility = Visibility.Hidden;
            };

            // defining the task to
            // be performed in background
            bw.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // The delay runs on the worker thread, giving the loading indicator time to appear
                // before the work starts.
                Thread.Sleep(300);

                // The action touches WPF controls, so it is queued on the window's Dispatcher
                // rather than run on the worker thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    function();
                }));
            };

            // show the animation
            this.LoadingGif.Visibility = Visibility.Visible;

            // run the task in the background
            bw.RunWorkerAsync();
            
        }

       
        /// <summary>
        /// 初始化添加依据
        /// </summary>
        private void InitAddCol()
        {
            if (cateId > 0)
            {
                List<CooItemPatternDTO> list = CacheDataService.listPatternDTOs(cateId);

                List<string> ls = new List<string>();
                // Rebuilt for each category so Button_Click only resolves names of patterns in the
                // current one; Add throws if two patterns share a pName.
                mapping = new Dictionary<string, int>();

                foreach (CooItemPatternDTO p in list)
                {
                    mapping.Add(p.pName, p.ID);

                    ls.Add(p.pName);
                }

                // The placeholder goes into the list but not into mapping, so Button_Click ignores
                // it if it stays selected.
                ls.Add("请选择");

                ccb_pats.ItemsSource = ls;

                ccb_pats.SelectedValue = "请选择";

            }
        }

        Dictionary<string, int> mapping;
        List<CooItemPatternDTO> listPatterns;

        /// <summary>
        /// 确定是否需要添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            if(cateId > 0)
            {
                List<CooItemPatternDTO> list = CacheDataService.listPatternDTOs(cateId);

                // Pattern IDs already in the grid, so only patterns still missing are preselected.
                HashSet<int> hs = new HashSet<int>(this.columnAuthList.Where(x=>x.patternId.HasValue).Select(x=>x.patternId.Value));

                list = list.Where(x => !hs.Contains(x.ID)).ToList();

                string vals = string.Empty;
                foreach (CooItemPatternDTO p in list)
                {                
                    vals = vals + "," + p.pName;
                }
                // Names are joined with a leading comma, which Trim removes: patterns A, B, C with
                // B already in the grid give ",A,C", then "A,C".
                ccb_pats.SelectedValue = vals.Trim(new char[] { ',' });
            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string vals = ccb_pats.SelectedValue;

            // New rows need a role, because each one takes userauthStr as its authStr.
            if (string.IsNullOrWhiteSpace(vals) || string.IsNullOrWhiteSpace(userauthStr))
            {
                return;
            }
            List<int> patId = new List<int>();
            string[] vs = vals.Split(new char[] { ',' });

            foreach (string v in vs)
            {
                // Names not in mapping, such as the placeholder, are skipped.
                if (mapping.Keys.Contains(v))
                {

                    patId.Add(mapping[v]);
                }
            }

            // Except drops patterns already in the grid and also repeated IDs, so each pattern
            // gets at most one new row.
            IEnumerable<int> sdparAcId = patId.Except(this.columnAuthList.Where(x => x.patternId.HasValue).Select(x => x.patternId.Value));

            foreach (int i in sdparAcId)
            {
                // New rows start readable and editable and have no ID taken from the baseline, so
                // submit_Click sends them as additions.
                columnAuthList.Add(new CooItemColumnAuthView { categoryId = cateId, authStr = userauthStr, isReadable = true, isEditable = true, patternId = i });
            }
        }

    }
}
