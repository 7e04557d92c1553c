using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient;

using CyvaVel.WcfClient.ClientCore.Service;
using System.Windows.Markup;
using CyvaVel.WcfClient.ClientCore;
using System.Reflection;
using CyvaVel.WcfClient.ClientCore.Caching;
using System.IO;

using System.CodeDom;
using System.CodeDom.Compiler;
using System.Dynamic;
using Newtonsoft.Json;
using RazorHosting;

using System.Threading;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Reflection.Emit;

using MahApps.Metro.Controls;

using System.Xml.Serialization;
using System.Windows.Interop;



namespace CyvaVel.WcfClient
{
    /// <summary>
    /// SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow : MetroWindow
    {
        private ICooCacheManager idCM;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        private CooFileServiceFactory cfilef;

        private int cateId;
        private int companyId;
        private int pageId;
        private Dictionary<int, AttachmentDTO> listatt;
        private List<AttachmentDTO> multiList;
        private List<CooItemJoinDTO> listJoins;
        private List<CooCategoryDTO> listCooCategories;
        public List<CooItemPatternDTO> subpats;
        private List<CooViewJoinDTO> outViewJoins;
        private List<string> registerNames;
        private List<string> searchRegisterNames;
        private List<SearchCondition> listSearchConditions;
        private List<LogSearchCondition> logSearchConditions;
        private SearchCondition currentOrder;

        private string TemplateBaseFolder = null;




        private string pageName;
        public string selectHtmlcheckBox
        {
            get;
            set;
        }
        private readonly RoutedUICommand changedIndex;
        private readonly RoutedUICommand logChangedIndex;
        private EventHandler<SelectEventArgs> selectEventHandlers;

        public event EventHandler<SelectEventArgs> selectEvent
        {
            add
            {
                // Lock-free subscribe: Delegate.Combine builds a new delegate, and CompareExchange
                // installs it only if the field still holds the value read; otherwise the loop
                // retries with the newer list, so concurrent adds are never lost.
                EventHandler<SelectEventArgs> Handler2;
                EventHandler<SelectEventArgs> Handler = this.selectEventHandlers;
                do
                {
                    Handler2 = Handler;
                    EventHandler<SelectEventArgs> Handler3 = (EventHandler<SelectEventArgs>)Delegate.Combine(Handler2, value);
                    Handler = Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref this.selectEventHandlers, Handler3, Handler2);
                }
                while (!ReferenceEquals(Handler, Handler2));
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged and the loop ends after one pass.
                EventHandler<SelectEventArgs> Handler2;
                EventHandler<SelectEventArgs> Handler = this.selectEventHandlers;
                do
                {
                    Handler2 = Handler;
                    EventHandler<SelectEventArgs> Handler3 = (EventHandler<SelectEventArgs>)Delegate.Remove(Handler2, value);
                    Handler = Interlocked.CompareExchange<EventHandler<SelectEventArgs>>(ref this.selectEventHandlers, Handler3, Handler2);
                }
                while (!ReferenceEquals(Handler, Handler2));
            }
        }
        public void OnSelectEvent(SelectEventArgs e)
        {
            // The field is read twice here; if a concurrent remove empties it between the check
            // and the call, the invocation can hit null.
            if (this.selectEventHandlers != null)
            {
                this.selectEventHandlers(this, e);
            }
        }

        RazorEngine<RazorTemplateBase> _Host;
        private RazorEngine<RazorTemplateBase> Host
        {
            get
            {
                return _Host;
            }
            set
            {
                _Host = value;
            }
        }
        /// <summary>
        /// Returns the cached host when one exists, so the AppDomain is created at most once per
        /// window; a failed creation leaves Host null and a later call tries again.
        /// </summary>
        private RazorEngine<RazorTemplateBase> CreateHost()
        {
            if (this.Host != null)
                return this.Host;

            // Create new AppDomain (so we can unload assemblies)
            // and Create instance of our RazorEngine Host
            this.Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();

            // Couldn't load the Host - fail
            if (this.Host == null)
            {
                MessageBox.Show("Unable to load Razor Template Host");
                return null;
            }

            return this.Host;
        }
        public ListContext Context = new ListContext();
        private string nonBodyPart = string.Empty;

        public SelectWindow()
        {
            InitializeComponent();
        }
        public CooItemPatternDTO _cp;
        public SelectWindow(int cId, CooItemPatternDTO cp, int pid, String MetaData)
        {
            currentOrder = new SearchCondition();
            listJoins = new List<CooItemJoinDTO>();
            listSearchConditions = new List<SearchCondition>();
            logSearchConditions = new List<LogSearchCondition>();
            listCooCategories = new List<CooCategoryDTO>();
            registerNames = new List<string>();
            searchRegisterNames = new List<string>();
            listatt = new Dictionary<int, AttachmentDTO>();
            multiList = new List<AttachmentDTO>();
            Context.C = new List<object>();
            Context.R = new Dictionary<string, object>();
            subpats = new List<CooItemPatternDTO>();
            assemblyId = string.Empty;
            outViewJoins = new List<CooViewJoinDTO>();
            pageName = string.Empty;
            cateId = cId;
            pageId = pid;
            _cp = cp;
            // Saved settings override the constructor arguments: cateId and pageId from MetaData
            // replace cId and pid, and saved conditions replace the empty lists created above.
            if (!string.IsNullOrWhiteSpace(MetaData))
            {
                Dictionary<string, string> tempEnt = new Dictionary<string, string>();
                tempEnt = JsonConvert.DeserializeObject<Dictionary<string, string>>(MetaData);
                if (tempEnt.Keys.Contains("cateId"))
                {
                    // Convert.ToInt32 throws on a non-numeric string, so malformed saved metadata
                    // aborts construction.
                    cateId = Convert.ToInt32(tempEnt["cateId"]);
                }
                if (tempEnt.Keys.Contains("pageId"))
                {
                    pageId = Convert.ToInt32(tempEnt["pageId"]);
                }
                if (tempEnt.Keys.Contains("listSearchConditions"))
                {
                    listSearchConditions = JsonConvert.DeserializeObject<List<SearchCondition>>(tempEnt["listSearchConditions"]);
                }
                if (tempEnt.Keys.Contains("currentOrder"))
                {
                    currentOrder = JsonConvert.DeserializeObject<SearchCondition>(tempEnt["currentOrder"]);
                }

            }
            idCM = new IsolatedCacheManager();
            bsf = new BusinessServiceFactory();
            cisf = new CooItemServiceFactory();
            cfilef = new CooFileServiceFactory();

            var listPtns = CacheDataService.listPatternDTOs(cateId);
            var listViewItems = CacheDataService.listViewItems(cateId);
            var listViews = CacheDataService.ListViews(cateId);

            // The permission lookup uses the cateId possibly overridden by MetaData, but filters
            // by the pid argument, not the restored pageId.
            var pPageList = CacheDataService.allowPages(cateId, 1);
            var pPage = pPageList.Where(x => x.ID == pid).ToList();
            // Returning here, before InitializeComponent, leaves the window without its XAML
            // content; callers get an unbuilt window after the message.
            if (pPage == null || pPage.Count == 0)
            {
                MessageBox.Show("无此权限");
                return;
            }
            pageName = pPage[0].pageName;

            var allPageList = CacheDataService.listCooPageDTOs(cateId);
            // The list page is found by name: a page "X_Search" maps to "X_List". With no such
            // page the constructor returns before InitializeComponent as well.
            var ppg = allPageList.Where(x => x.pageName == pageName.Replace("_Search", "_List")).ToList();
            if (ppg.Count == 0) { return; }
            // Keeps the patterns shown in any view of the list page; a pattern in several views
            // is kept once.
            subpats = (from i in listPtns
                       from j in listViewItems
                       from k in listViews
                       where i.ID == j.patternId && j.viewId == k.ID && k.pageId == ppg[0].ID
                       select i).GroupBy(x => x.ID).Select(g => g.First()).ToList();

            // Sorting by ID fixes each pattern's column index, so patternMapping gives a stable
            // ID-to-position lookup, e.g. IDs 7, 3, 9 become 3→0, 7→1, 9→2.
            subpats = subpats.OrderBy(x => x.ID).ToList();

            patternMapping = new Dictionary<int, int>();
            for (int i = 0; i < subpats.Count; i++)
            {
                // Dictionary.Add throws on a repeated key; subpats holds each pattern ID once.
                patternMapping.Add(subpats[i].ID, i);
            }

            // Templates are per category, e.g. cateId 12 gives "<current dir>\template\12\".
            TemplateBaseFolder = Directory.GetCurrentDirectory()
                            + @"\template\" + this.cateId + @"\";

            // InitializeComponent must run before the paging controls and mainBrowser below are
            // touched, since they are created from the XAML.
            InitializeComponent();



            // Each pager raises its own routed command; binding them on the window routes page
            // changes of the main list and the log list to separate handlers.
            changedIndex = new RoutedUICommand("ChangedIndex", "ChangedIndex", typeof(MainWindow));
            gridPaging1.ChangedIndexCommand = changedIndex;
            CommandBinding chi = new CommandBinding();
            chi.Command = changedIndex;
            chi.Executed += new ExecutedRoutedEventHandler(this.OnChangeIndexCommandHandler);
            this.CommandBindings.Add(chi);

            logChangedIndex = new RoutedUICommand("logChangedIndex", "logChangedIndex", typeof(MainWindow));
            logPaging1.ChangedIndexCommand = logChangedIndex;
            CommandBinding logChi = new CommandBinding();
            logChi.Command = logChangedIndex;
            logChi.Executed += new ExecutedRoutedEventHandler(this.OnLogChangeIndexCommandHandler);
            this.CommandBindings.Add(logChi);
            SelectWindowScriptingHelper ssh = new SelectWindowScriptingHelper(this);
            // Exposes the helper to script in the hosted page, so the rendered HTML can call back
            // into this window.
            mainBrowser.ObjectForScripting = ssh;
            

            // Example: page "Order_Search" expects "List_Order_List.cshtml" in the category
            // folder.
            String templateFullPath = TemplateBaseFolder + @"List_"+ pageName.Replace("_Search","_List") + @".cshtml";
            if (!File.Exists(templateFullPath))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            // The template is compiled off the UI thread; the window is already shown-ready when
            // this starts, so nothing here waits for it.
            RunAsync(createAssembly);
        }
        private string assemblyId;
        private Assembly asb = null;
        public Dictionary<int, int> patternMapping;
        private mshtml.HTMLDocumentEvents2_Event _docEvent;
    }
}
