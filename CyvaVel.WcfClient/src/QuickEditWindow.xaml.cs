using CyvaVel.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System.Threading;
using CyvaVel.WcfClient.ClientCore.Service;
using Microsoft.Windows.Controls;
using System.Reflection;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.Entities;
using DataGridCheckBoxColumn = Microsoft.Windows.Controls.DataGridCheckBoxColumn;
using DataGridComboBoxColumn = Microsoft.Windows.Controls.DataGridComboBoxColumn;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// QuickEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuickEditWindow : MetroWindow
    {
        private int cateId;
        private int pageId;
        private List<CooItemPatternDTO> currentPatterns;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Records as loaded. Submit finds each row's original here by ID and compares against it.
        /// </summary>
        private List<object> originalList;
        private string submitScripts;
        private List<CooItemPatternDTO> editPats;
        /// <summary>
        /// Maps a pattern ID to its position in the constructor's pattern list. Position n is the
        /// row property "v" + n, which every column binding and the submit code read.
        /// </summary>
        private Dictionary<int, int> patternMapping;
        private ObservableCollection<CooItemPatternDTO> pats;
        private ObservableCollection<ComboBoxPairs> cps;
        private ObservableCollection<object> cids;

        public QuickEditWindow()
        {
            InitializeComponent();
        }
        public QuickEditWindow(int cid, int pid, List<string> ids)
        {
            cateId = cid;
            pageId = pid;
            cisf = new CooItemServiceFactory();
            var ps = CacheDataService.listPatternDTOs();
            var pds = CacheDataService.listCooPageDTOs(cateId);
            var peles = CacheDataService.listCooPageElementDTOs();
            peles = (from x in peles where x.pageId == pageId select x).ToList();
            // Single throws unless exactly one page of the category has pageId. The same holds for
            // the lookups in the page-size block and in Bind.
            var currentPage = (from x in pds where x.ID == pageId select x).Single();
            // Ordered by pattern ID. The index in this list becomes the row property index.
            var joinPats = (from e in peles
                            join d in ps on e.patternId equals d.ID
                            orderby d.ID
                            select d).ToList();
            List<SearchCondition> conds = new List<SearchCondition>();
            SearchCondition con3 = new SearchCondition();
            // Find returns null when the category has no ID-type pattern, and .ID then throws.
            con3.patternId = ps.Find(x => x.categoryId == cateId && x.pTypeId == ConstValue.PatternType.Index).ID;
            con3.pTypeId = ConstValue.PatternType.Index;
            con3.operation = 5;
            // ids must hold at least one entry, because Aggregate without a seed throws on an
            // empty list. For example, ["12", "15"] becomes "12,15".
            con3.val1 = ids.Aggregate((i, j) => i + "," + j);
            conds.Add(con3);
            var dictOrderBy = new Dictionary<string, List<string>>();

            var ret = cisf.Instance.ListCooItem2(conds, cateId, 0, 100, out dictOrderBy, pageId, new Dictionary<int, List<SearchCondition>>());
            List<object> originalList = new List<object>();
            foreach (var nh in ret.listItems)
            {
                originalList.Add(S.MakeStupid(nh, joinPats));
            }

            InitializeComponent();
            this.DataContext = this;
            StupidV.PageId = pid;
            editPats = joinPats;
            StupidV.aa = editPats;
            patternMapping = new Dictionary<int, int>();
            for (int i = 0; i < joinPats.Count; i++)
            {
                this.patternMapping.Add(joinPats[i].ID, i);
            }
            // The row type is looked up by name with throwOnError true, so a missing
            // StupidDynamic_ type for joinPats.Count + 3 throws here. The instance only serves to
            // reach property metadata by reflection and is never bound.
            var RetType = Type.GetType("CyvaVel.Core.StupidDynamic_" + (joinPats.Count + 3).ToString() + ",CyvaVel.Core", true);
            var instance = Activator.CreateInstance(RetType);
            // User cells arrive as cUser and are replaced by the UserId string, so they
            // match the combo values built in Bind. The cast throws on any other type, and a null
            // cell throws on a.UserId.
            foreach (var h in originalList)
            {
                foreach (var p in joinPats.Where(x => x.pTypeId == ConstValue.PatternType.NamePlus).ToList())
                {
                    cUser a = (cUser)instance.GetType().GetProperty("v" + this.patternMapping[p.ID]).GetValue(h, null);
                    instance.GetType().GetProperty("v" + patternMapping[p.ID]).SetValue(h, a.UserId.ToString(), null);

                }
            }
            var pds2 = CacheDataService.listCooPageDTOs(cateId);
            var currPage = (from x in pds2 where x.ID == pageId select x).Single();
            this.Title = currPage.UIname;
            string width = S.GetProperty("Width", currPage.pageProperty);
            string height = S.GetProperty("Height", currPage.pageProperty);
            // The page size applies only when it parses as a double; otherwise the XAML size
            // stays.
            if (!string.IsNullOrWhiteSpace(width) && width.IsDouble())
            {
                this.Width = Convert.ToDouble(width);
            }
            if (!string.IsNullOrWhiteSpace(height) && height.IsDouble())
            {
                this.Height = Convert.ToDouble(height);
            }
            LoadingGif.Visibility = System.Windows.Visibility.Hidden;

            currentPatterns = new List<CooItemPatternDTO>();
            pats = new ObservableCollection<CooItemPatternDTO>();
            cps = new ObservableCollection<ComboBoxPairs>();
            // The field keeps the result of S.DeepClone for the comparison in submit. The grid is
            // bound to the objects of the local list through cids.
            this.originalList = S.DeepClone(originalList);
            cids = CyvaVel.WcfClient.ClientCore.Extensions.ToObservableCollection(originalList);
            submitScripts = string.Empty;
            var htmlFormEventDtos = CacheDataService.listCooPageEvenDTOs(pageId);
            // Only events of type 2 count as the submit script, and only the first of them is
            // used. An empty string means no script runs.
            htmlFormEventDtos = (from x in htmlFormEventDtos where x.eventType == 2 select x).ToList();
            if (htmlFormEventDtos.Count > 0)
            {
                submitScripts = htmlFormEventDtos[0].eventSource;
            }

            RunAsync(Bind);
        }

        protected void Bind()
        {
            // Bind builds its own pattern list, filtered by allowElements, but takes property
            // indexes from patternMapping. Every pattern left here must also be in the
            // constructor's list, or the indexer throws KeyNotFoundException.
            var ps = CacheDataService.listPatternDTOs(cateId);
            var pds = CacheDataService.listCooPageDTOs(cateId);
            var peles = CacheDataService.listCooPageElementDTOs(cateId);
            peles = (from x in peles where x.pageId == pageId select x).ToList();
            var currentPage = (from x in pds where x.ID == pageId select x).Single();
            var joinPats = (from e in peles
                            join d in ps on e.patternId equals d.ID
                            select d).ToList();
            joinPats = CacheDataService.allowElements(joinPats, cateId);
            // With no allowed patterns, the grid gets neither columns nor ItemsSource.
            if (joinPats.Count == 0)
            {
                return;
            }
            else
            {

                mainDataGrid.CanUserPasteToNewRows = true;
                // Submit only handles rows it can match by ID to a loaded record, so a new row
                // would contribute nothing.
                mainDataGrid.CanUserAddRows = false;

                mainDataGrid.ItemsSource = cids;

                var stauses = CacheDataService.listStatus(cateId);
                for (int i = 0; i < joinPats.Count; i++)
                {
                    switch (joinPats[i].pTypeId)
                    {

                        case ConstValue.PatternType.CheckBox:
                            DataGridCheckBoxColumn dataGridTextCheckBox = new DataGridCheckBoxColumn();
                            Binding bindingCheckBox = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingCheckBox.Converter = new CheckBoxFormatter();
                            bindingCheckBox.Mode = BindingMode.TwoWay;
                            dataGridTextCheckBox.Binding = bindingCheckBox;
                            dataGridTextCheckBox.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextCheckBox);
                            break;

                        case ConstValue.PatternType.MultiSelect:
                        case ConstValue.PatternType.MultiSelectWord:
                            var dataGridCombobox = new DataGridComboBoxColumn();
                            List<ComboBoxPairs> combores = new List<ComboBoxPairs>();
                            // Placeholder with value "0". The other entries carry status IDs as
                            // strings.
                            combores.Add(new ComboBoxPairs("请选择", "0"));
                            foreach (var v in (from x in stauses where x.patternId == joinPats[i].ID select x))
                            {
                                combores.Add(new ComboBoxPairs(v.statusName, v.ID.ToString()));
                            }
                            Binding bindingCombobox = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingCombobox.Converter = new StatusFormatter();
                            bindingCombobox.ConverterParameter = joinPats[i];
                            bindingCombobox.Mode = BindingMode.TwoWay;
                            dataGridCombobox.ItemsSource = combores;
                            dataGridCombobox.SelectedValueBinding = bindingCombobox;
                            dataGridCombobox.SelectedValuePath = "_Value";
                            dataGridCombobox.DisplayMemberPath = "_Key";
                            dataGridCombobox.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridCombobox);
                            break;
                        case ConstValue.PatternType.NamePlus:
                            var dataGridMutiSelect = new DataGridComboBoxColumn();
                            var statuss = (from x in stauses where x.patternId == joinPats[i].ID select x).ToList();
                            var listcUsr = CacheDataService.listCusers();
                            // Cross join: a user is listed once for each status whose name occurs
                            // in the user's RoleIds, case-insensitively and as a substring. So the
                            // same user can appear more than once.
                            var cbs = (from c in statuss
                                       from d in listcUsr
                                       select new { c = c, d = d }).Where(a => a.d.RoleIds.ToLower().Contains(a.c.statusName.ToLower())).Select(a => new { ID = a.d.UserId.ToString(), statusName = a.d.XingMing });
                            var combos = new List<ComboBoxPairs>();
                            // The placeholder uses Guid.Empty in the same string form as the
                            // UserId values set in the constructor.
                            combos.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                            combos.AddRange(from s in cbs select new ComboBoxPairs(s.statusName, s.ID));
                            Binding bindingMultipleCombobox = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingMultipleCombobox.Converter = new StatusFormatter();
                            bindingMultipleCombobox.ConverterParameter = joinPats[i];
                            bindingMultipleCombobox.Mode = BindingMode.TwoWay;
                            dataGridMutiSelect.ItemsSource = combos;
                            dataGridMutiSelect.SelectedValueBinding = bindingMultipleCombobox;
                            dataGridMutiSelect.SelectedValuePath = "_Value";
                            dataGridMutiSelect.DisplayMemberPath = "_Key";
                            dataGridMutiSelect.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridMutiSelect);
                            break;
                        case ConstValue.PatternType.SmallText:
                            DataGridTextColumn dataGridText = new DataGridTextColumn();
                            Binding bindingText = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingText.Converter = new StringFormatter();
                            bindingText.Mode = BindingMode.TwoWay;
                            dataGridText.Binding = bindingText;
                            dataGridText.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridText);
                            break;
                        case ConstValue.PatternType.TextArea:
                            DataGridTextColumn dataGridTextArea = new DataGridTextColumn();
                            var bindingTextArea = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingTextArea.Converter = new StringFormatter();
                            bindingTextArea.Mode = BindingMode.TwoWay;
                            dataGridTextArea.Binding = bindingTextArea;
                            dataGridTextArea.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextArea);
                            break;
                        case ConstValue.PatternType.Number:
                            DataGridTextColumn dataGridTextInt = new DataGridTextColumn();
                            Binding bindingInt = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingInt.Converter = new IntFormatter();
                            bindingInt.Mode = BindingMode.TwoWay;
                            dataGridTextInt.Binding = bindingInt;
                            dataGridTextInt.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextInt);
                            break;
                        case ConstValue.PatternType.Decimal:
                            DataGridTextColumn dataGridTextFloat = new DataGridTextColumn();
                            Binding bindingFloat = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingFloat.Converter = new FloatFormatter();
                            bindingFloat.Mode = BindingMode.TwoWay;
                            dataGridTextFloat.Binding = bindingFloat;
                            dataGridTextFloat.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextFloat);
                            break;
                        // No converter here; the raw property value is bound.
                        case ConstValue.PatternType.Date:
                            DataGridTextColumn dataGridTextDate = new DataGridTextColumn();
                            Binding bindingDate = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            bindingDate.Mode = BindingMode.TwoWay;
                            dataGridTextDate.Binding = bindingDate;
                            dataGridTextDate.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextDate);
                            break;
                        case ConstValue.PatternType.Index:
                            DataGridTextColumn dataGridTextID = new DataGridTextColumn();
                            Binding bindingID = new Binding("v" + this.patternMapping[joinPats[i].ID]);
                            // OneWay keeps the ID read-only, because submit uses it to find the
                            // original record.
                            bindingID.Mode = BindingMode.OneWay;
                            dataGridTextID.Binding = bindingID;
                            dataGridTextID.Header = joinPats[i].pName;
                            mainDataGrid.Columns.Add(dataGridTextID);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The worker only waits 300 ms and then posts the function to the dispatcher, because Bind
        /// creates columns on UI elements. RunWorkerCompleted hides the loading image once posting
        /// is done, which can be before the function has run.
        /// </summary>
        protected void RunAsync(Action function)
        {
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.RunWorkerCompleted += (sender, e) => { LoadingGif.Visibility = System.Windows.Visibility.Hidden; };
            bgWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() => { function(); }));
            };
            LoadingGif.Visibility = System.Windows.Visibility.Visible;
            bgWorker.RunWorkerAsync();
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent when any cell fails validation.
            if (!S.IsValid(mainDataGrid))
            {
                MessageBox.Show("有数据格式不对！");
                return;
            }
            var mtpats = editPats;
            var stauses = CacheDataService.listStatus(cateId);
            Dictionary<int, List<ItemValuePair>> value = new Dictionary<int, List<ItemValuePair>>();
            int currentId = 0;
            foreach (var v in mainDataGrid.Items)
            {
                currentId = 0;
                var list = new List<ItemValuePair>();
                Type nType = v.GetType();
                // Only items whose type name contains "stupid", compared case-insensitively, are
                // read. Any other item in the grid is skipped.
                if (nType.Name.ToLower().Contains("stupid"))
                {
                    for (int i = 0; i < mtpats.Count; i++)
                    {

                        string propName = "v" + patternMapping[mtpats[i].ID].ToString();
                        var item = new ItemValuePair
                        {
                            patternId = mtpats[i].ID,
                            ptyeId = mtpats[i].pTypeId.Value
                        };
                        switch (mtpats[i].pTypeId)
                        {
                            case ConstValue.PatternType.SmallText:
                            case ConstValue.PatternType.TextArea:
                                // Text and TextArea values pass through ProtectSpecChar. All other
                                // types are sent as the plain string from NullToString.
                                item.value = cs.NullToString(cs.GetPropValue(v, propName)).ProtectSpecChar();
                                break;
                            default:
                                item.value = cs.NullToString(cs.GetPropValue(v, propName));
                                break;
                        }
                        list.Add(item);
                    }
                    // editPats is the same for every row, so a missing ID pattern shows on the
                    // first row read. The return then sends nothing.
                    if (list.Any(x=> x.ptyeId==ConstValue.PatternType.Index))
                    {
                        // Convert.ToInt32 throws if the ID cell is not integer text.
                        currentId = Convert.ToInt32(list.Find(x => x.ptyeId == ConstValue.PatternType.Index).value);
                        
                        var editP = (from x in editPats where x.pTypeId == ConstValue.PatternType.Index select x).ToList()[0];
                        // 过滤非法 
                        var RetType = Type.GetType("CyvaVel.Core.StupidDynamic_" + (editPats.Count +3).ToString() + ",CyvaVel.Core", true);
                         var instance = Activator.CreateInstance(RetType);
                         // The (int) unboxing requires the snapshot's ID property to hold an int.
                         var listFilterLevel = (from x in originalList where (int)instance.GetType().GetProperty("v" + this.patternMapping[editP.ID].ToString()).GetValue(x, null) == currentId select x).ToList();
                         if (listFilterLevel.Count > 0)
                         {
                             
                             // changedValueList receives the original record for comparison.
                             list = CacheDataService.changedValueList(list, listFilterLevel[0], editPats);

                         }
                         else
                         {
                             // A row whose ID is not in the snapshot contributes nothing.
                             list = new List<ItemValuePair>();
                         }
                        if (!string.IsNullOrWhiteSpace(submitScripts) && list.Count > 0)
                        {
                            //脚本存在
                            string data = Newtonsoft.Json.JsonConvert.SerializeObject(list);
                            // The script receives the row's changes as a JSON array and may
                            // rewrite them. Its result must deserialize back to
                            // List<ItemValuePair>. It runs once per row and only for rows with
                            // changes.
                            data = JsFile.Instance.InjectMethod(data, submitScripts);
                            list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemValuePair>>(data);
                        }
                        if (list.Count > 0)//有更改的item
                        {
                            // Dictionary.Add throws ArgumentException if two grid rows carry the
                            // same ID.
                            value.Add(currentId, list);
                        }

                    }
                    else
                    {
                        MessageBox.Show("未设定标识列，请联系管理员(ID)!");
                        return;
                    }
                }
            }
            {
                //批量的东东
                var articles = (from r in Enumerable.Empty<Object>()
                                select new Tuple<int, int, int, object>(0, 0, 0, null)).ToList();
                // Flattens the changes into tuples of (itemId, patternId, typeId, value).
                foreach (var v in value)
                {
                    foreach (var x in v.Value)
                    {
                        articles.Add(new Tuple<int, int, int, object>(v.Key, x.patternId, x.ptyeId, x.value));
                    }
                }

                // Patterns that were changed on more than one item.
                var cc = from x in articles
                         group x by x.Item2
                             into group_
                         select new Tuple<int, int>(group_.Key, group_.Count())
                             into z
                             where z.Item2 > 1
                             select z;
                var uplist = (from r in Enumerable.Empty<Object>()
                              select new Tuple<int, object>(0, null)).ToList();
               
                foreach (var c in cc)
                {
                    // Of those patterns, the values written more than once. Grouping uses the
                    // value's Equals, so strings match by content.
                    var x = from z in articles
                            where z.Item2 == c.Item1
                            group z by z.Item4
                                into g
                                select new Tuple<object, int>(g.Key, g.Count())
                                    into z
                                    where z.Item2 > 1
                                    select z;
                    foreach (var x2 in x)
                    {
                         uplist.Add(new Tuple<int, object>(c.Item1, x2.Item1));
                    }
                    
                }
                //所有加过的东东
                var gpBulk = (from a in articles
                            from b in uplist
                            select new { a = a, b = b }).Where(p => p.a.Item2 == p.b.Item1 && p.a.Item4.Equals(p.b.Item2)).Select(p => p.a).ToList();
                // Worked example: item 1 sets pattern 7 to "A", item 2 sets pattern 7 to "A", and
                // item 3 sets pattern 8 to "B". Then uplist is {(7, "A")}, bulkIds is {1, 2}, and
                // listUpdate holds only item 3. An item with even one shared pair is left out of
                // listUpdate entirely, but all its changes still travel in value.
                var bulkIds = new HashSet<int>(gpBulk.Select(x => x.Item1));

                //所有实质含有的东东
                var listUpdate = new List<ListItemValuePair>();
                var realItems = from x in articles
                                where !bulkIds.Contains(x.Item1)
                                select x;
                var countForL = from x in realItems
                                group x by x.Item1
                                    into group_
                                select new Tuple<int, int>(group_.Key, group_.Count());//统计它们

                foreach (var l in countForL)
                {
                    var list = (from c in realItems
                                where c.Item1 == l.Item1
                                select new ItemValuePair() { patternId = c.Item2, ptyeId = c.Item3, value = c.Item4 }).ToList();
                    var dict = new ListItemValuePair();
                    dict.categoryId = cateId;
                    dict.itemId = l.Item1;
                    dict.list = list;
                    listUpdate.Add(dict);
                }

                

                // value carries every changed row, while listUpdate holds only the items outside
                // bulkIds. An empty or whitespace result means success and closes the window.
                // Otherwise the message is shown and the window stays open.
                string result = cisf.Instance.bulkUpdateItem(value, cateId, listUpdate, pageId);
                if (string.IsNullOrWhiteSpace(result))
                {
                    MessageBox.Show("数据已更新!");
                    this.Close();
                }
                else
                {
                    MessageBox.Show(result);
                }
            }
        }
    }
}
