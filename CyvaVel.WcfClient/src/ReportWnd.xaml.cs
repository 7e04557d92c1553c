/*
 * Declares the report window's state, which is service factories, a cache manager, page and
 * category identifiers, search and group conditions, paging numbers, plugin assemblies and the
 * current list and log contexts. The constructor and Dispose do nothing. The only logic is
 * ItemOrderInit, which reads cached page, element and pattern lists for the current cateId and
 * pageId and stores the sort-order choices in Context.source under "_order".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using Microsoft.Win32;
using mshtml;
using MahApps.Metro.Controls;
using System.IO.IsolatedStorage;
using System.Reflection;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ReportWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWnd : MetroWindow, IDisposable
    {
        ICooCacheManager idCM = new ClientCore.Caching.IsolatedCacheManager();
        BusinessServiceFactory bsf = new BusinessServiceFactory();
        CooItemServiceFactory cisf = new CooItemServiceFactory();
        CooFileServiceFactory cfilef = new CooFileServiceFactory();
        public string selectHtmlcheckBox { get; set; }
        public string qstring { get; set; }
        public int cateId;//标识符
        public List<CooItemPatternDTO> subpats; //表单样式
        public int companyId;
        public int pageId;
        public List<SearchCondition> listSearchConditions;
        public List<GroupCondition> lgc;
        public List<LogSearchCondition> listLogSearchConditions;
        /// <summary>
        /// 模板宏
        /// </summary>
        private RazorHosting.RazorEngine<RazorHosting.RazorTemplateBase> Host { get; set; }
        /// <summary>
        /// Filled by ItemOrderInit under the "_order" key.
        /// </summary>
        public ListContext2 Context = new ListContext2();//当前页面的context
        public LogContext logContext = new LogContext();
        /// <summary>
        /// 当前页的catogory
        /// </summary>
        List<CooCategoryDTO> listCooCategories;
        /// <summary>
        /// 外部视图的列表连接信息，由此而产生的变量都用out*
        /// </summary>
        List<CooViewJoinDTO> outViewJoins;
        CooPageDTO cpage;
        string TemplateBaseFolder;
        string path;
        string pageName;
        IcustomPage ip;
        public CooViewJoinDTO _cj;
        /// <summary>
        /// 子表单的需求来自msg，保存在这张表里面
        /// </summary>
        public Dictionary<int, int> patternMapping;
        /// <summary>
        /// The page number, total page count and page size are public fields with no bounds checks
        /// in this class.
        /// </summary>
        public int pageNumber;//页码
        public int pageT;//总页数
        public int pSize;//每页大小
        // 插件的标识符
        string assemblyId;
        // 插件定义
        Assembly asb;
        Assembly logAsb;
        //当前类别
        CooCategoryDTO category;
        HTMLDocumentEvents2_Event _docEvent;
        internal System.Windows.Controls.WebBrowser mainBrowser;
        bool _contentLoaded;
        /// <summary>
        /// Starts empty, so anything that reads it before it is assigned gets an empty string
        /// rather than null.
        /// </summary>
        string nonBodyPart = string.Empty;
        string logNonBodyPart = string.Empty;
        public ReportWnd()
        {

        }
        public void Dispose()
        {
        }

        /// <summary>
        ///  加载Order下拉框
        /// </summary>
        private void ItemOrderInit() {
            // Only fields whose pTypeId is in this set become sort options.
            HashSet<int> ids = new HashSet<int>();
            ids.Add(16); //Integer    (0, '整数'),
            ids.Add(3);  //Datetime   (1, '日期'),
            ids.Add(4);  //Decimal    (2, '定点小数'),
            ids.Add(6);  //Char       (3, '单行文本'),
            ids.Add(2);  //Text       (4, '多行文本');
            // Picks the report group pages whose parent is pageId. Only the first match is used,
            // and if there is none, no "_order" entry is added.
            var page = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportGroup).ToList();
            if (page.Count > 0)
            {
                var elements = CacheDataService.listCooPageElementDTOs(cateId).Where(x => x.pageId == page[0].ID).ToList();
                // Patterns with a null pTypeId are skipped before the Contains check.
                var elementPatterns = CacheDataService.listPatternDTOs(cateId).Where(x => x.pTypeId != null && ids.Contains(x.pTypeId.Value)).ToList();
                // The join keeps only patterns placed on that page. A pattern used by several
                // elements appears once for each of those elements.
                var all = (from c in elements
                           join d in elementPatterns on c.patternId equals d.ID
                           select d).ToList();
                List<ComboBoxPairs> orderList = new List<ComboBoxPairs>();
                  // The placeholder entry comes first, with the value "0".
                  orderList.Add(new ComboBoxPairs("请选择", "0"));
                foreach (var item in all) {
                    // Each field gives two entries, the eName with "1" appended and with "2"
                    // appended. For example, a field with eName "price" gives "price1" with the ↑
                    // label and "price2" with the ↓ label.
                    ComboBoxPairs up = new ComboBoxPairs(item.pName + "↑", item.eName + "1");
                    ComboBoxPairs down = new ComboBoxPairs(item.pName + "↓", item.eName + "2");
                    orderList.Add(up);
                    orderList.Add(down);
                }
                Context.source.Add("_order", orderList);
            }
        }
    }
}
