/*
 * Holds the list window's service factories, cached lookups, paging values and search conditions
 * as fields that its methods share. ItemOrderInit reads the sort page set up under the current
 * page from CacheDataService, joins that page's elements to item patterns of the allowed pattern
 * types, and builds an ascending and a descending sort choice for each matched pattern. It stores
 * the finished list under the "_order" key of Context.source. cateId and pageId must be set before
 * ItemOrderInit runs, because both the cache lookups and the page filter depend on them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using Microsoft.Win32;
using RazorHosting;
using mshtml;
using CyvaVel.WcfCommon.DTO;
using System.Security.Permissions;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    public partial class ListWnd : MahApps.Metro.Controls.MetroWindow, IDisposable
    {
        /// <summary>
        /// 输出列表缓存
        /// </summary>
        ICooCacheManager idCM = new IsolatedCacheManager();
        BusinessServiceFactory bsf = new BusinessServiceFactory();
        CooItemServiceFactory cisf = new CooItemServiceFactory();
        /// <summary>
        /// 附件Service
        /// </summary>
        CooFileServiceFactory cfilef = new CooFileServiceFactory();
        /// <summary>
        /// ItemOrderInit adds its sort-order choices to Context.source under the "_order" key.
        /// </summary>
        public ListContext2 Context = new ListContext2();
        public LogContext logContext = new LogContext();
        /// <summary>
        /// 栏目Id
        /// </summary>
        public int cateId;
        /// <summary>
        /// 子项列表
        /// </summary>
        public List<CooItemPatternDTO> subpats;
        /// <summary>
        /// 父项相关子项列表
        /// </summary>
        public Dictionary<int, List<CooItemPatternDTO>> relatedPatterns;
        /// <summary>
        /// 公司Id
        /// </summary>
        public int companyId;
        /// <summary>
        /// 页面Id
        /// </summary>
        public int pageId;
        /// <summary>
        /// 查询条件
        /// </summary>
        public List<SearchCondition> listSearchConditions = new List<SearchCondition>();
        /// <summary>
        /// 日志查询条件
        /// </summary>
        public List<LogSearchCondition> listLogSearchConditions = new List<LogSearchCondition>();
        private List<CooCategoryDTO> listCooCategories;
        private List<CooViewJoinDTO> outViewJoins = null;
        CooPageDTO cpage = new CooPageDTO();
        private List<CooPageDTO> pages;
        /// <summary>
        /// 文件模板文件夹
        /// </summary>
        private string TemplateBaseFolder = "";
        //运行文件夹
        private string path;
        //页面模版名称
        private string pageName = @"listPage.cshtml";

        private IcustomPage ip;

        List<CooPageElementDTO> elements = new List<CooPageElementDTO>();
        List<CooItemPatternDTO> allPats = new List<CooItemPatternDTO>();
        CooCategoryDTO category = new CooCategoryDTO();
        Dictionary<string, string> actionStr = new Dictionary<string, string>(); 
        
        /// <summary>
        /// 本次搜索栏目视图与从属项中选中的关联单元模式组成的枚举
        /// </summary>
        public CooViewJoinDTO _cj = new CooViewJoinDTO();
        /// <summary>
        /// key：元素toggleId；value：从属项主模式Id
        /// </summary>
        public Dictionary<int, int> patternMapping = new Dictionary<int, int>();
        /// <summary>
        /// 要查询的页码数
        /// </summary>
        public int pageNumber = 0;
        /// <summary>
        /// 总页码数
        /// </summary>
        public int pageT = 0;
        /// <summary>
        /// 页面大小
        /// </summary>
        public int pSize = 0;
        /// <summary>
        /// 页面显示条数Html
        /// </summary>
        public string htmlSelect = "<select id='SPPageSizeSelId'><option value='10'>10</option><option value='50'>50</option><option value='100'>100</option></select>";

        /// <summary>
        /// 复选框默认值
        /// </summary>
        public string selectHtmlcheckBox { get; set; }

        /// <summary>
        /// 给图标提供汇编
        /// </summary>

        private string assemblyId = null;

        //启动插件时设置缓存目录(日志查看用)
        private Assembly asb = null;
        private Assembly logAsb = null;

        public string qstring { get; set; }
        private RazorHosting.RazorEngine<RazorTemplateBase> Host { get; set; }

        private string nonBodyPart = String.Empty;
        private string logNonBodyPart = String.Empty;

        private HTMLDocumentEvents2_Event _docEvent;
        internal System.Windows.Controls.WebBrowser mainBrowser;

        private EventHandler<LWNEventArgs> cgm;

        public void Dispose()
        {
        }

        /// <summary>
        /// 内容部分初始化（此处为项从属视图顺序）-2017-03-28
        /// </summary>
        private void ItemOrderInit()
        {
            // 集合： 16 栏目分类、 3 人员、 4 职务、 6 单位  、 2  时间

            HashSet<Int32> ids = new HashSet<Int32> { 16, 3, 4, 6, 2 };

            // Only cached pages of the ListSort type whose parentId equals the current pageId are
            // kept, and cateId selects which category's cache is read.
            List<CooPageDTO> page = CyvaVel.WcfClient.ClientCore.CacheDataService.listCooPageDTOs(cateId).Where(x =>
                                                       x.parentId == pageId && x.pageType == (Int16)ConstValue.PageType.ListSort).ToList();
            // With no matching sort page the method returns without touching Context, so no order
            // choices are stored; when several pages match, only the first one is used.
            if (page.Count > 0)
            {
                // These locals shadow the fields of the same names, so the fields elements and
                // allPats are left unchanged by this method.
                var elements = CyvaVel.WcfClient.ClientCore.CacheDataService.listCooPageElementDTOs(cateId).
                                      Where(x => x.pageId == page[0].ID).ToList();
                // A pattern with a null pTypeId is dropped before the ids test runs, so Value is
                // never read on a null.
                var allPats = CyvaVel.WcfClient.ClientCore.CacheDataService.listPatternDTOs(cateId).
                                      Where(x => x.pTypeId != null && ids.Contains(x.pTypeId.Value));

                // The inner join on patternId equal to ID keeps the order of the page elements and
                // leaves out elements with no matching pattern; an element listed twice yields its
                // pattern twice.
                var patterns = elements.Join(allPats,
                                             c => c.patternId,
                                             d => d.ID,
                                             (c, d) => d).ToList();

                var pats = new List<ComboBoxPairs>();

                // The placeholder entry with value "0" goes in first, so it heads the list ahead
                // of every sort choice.
                pats.Add(new ComboBoxPairs("请选择", "0"));

                foreach (var v in patterns)
                {
                    // Each pattern gives two entries whose value is its eName followed by a
                    // direction digit. For a pName of "Name" and an eName of "name", the entries
                    // are "Name↑" with "name1" and "Name↓" with "name2", so three matched patterns
                    // plus the placeholder make seven entries.
                    var item1 = new ComboBoxPairs(v.pName + "↑", v.eName + "1");
                    var item2 = new ComboBoxPairs(v.pName + "↓", v.eName + "2");

                    pats.Add(item1);
                    pats.Add(item2);
                }
                // The entries keep their insertion order: the placeholder first, then each
                // pattern's ascending entry before its descending one, in page-element order.
                Context.source.Add("_order", pats);
            }
        }


    }
}
