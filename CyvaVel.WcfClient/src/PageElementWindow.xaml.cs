/*
 * Lets the user pick a category and page, shows that page's elements in a grid, and writes .cshtml
 * template files for it under template\Views\{category eName} in the current directory. The
 * constructor loads the cached page list, starts the item cache, then passes InitCombo and bind to
 * RunAsync; bind loads the elements of pageId into an ObservableCollection that the grid is bound
 * to. The template button needs both pickers set, then makeTemplate picks a generator by the
 * selected page's pageType. Each generator finds its page and category through the pageId and
 * cateId fields, so those must hold the current selection first. getUdc and replaceUdc pair
 * placeholder codes with udc_ names in template text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfCommon.DTO;
using System.Windows.Input;
using System.IO;
using System.Xml.Serialization;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        //记录当前分类 用于生成模板文件
        int cateId;
        //记录当前页 用于生成模板文件
        int pageId;
        ClientCore.Caching.ICooCacheManager icCm = new ClientCore.Caching.IsolatedCacheManager();
        ClientCore.Service.BusinessServiceFactory bsf = new ClientCore.Service.BusinessServiceFactory();

        List<CooPageElementDTO> originalList; //编辑之前的pageElementList  
        ObservableCollection<CooPageElementDTO> pageElementList;

        ClientCore.Service.CooItemServiceFactory cisf;

        private Dictionary<string, int> mapping;
        private Dictionary<string, int> mappingCategories;
        private Dictionary<string, int> mappingNCategories;
        /// <summary>
        /// Loaded once in the constructor; makeTemplate searches it by pageId, while
        /// makeViewTemplate and makeSysTemplate fetch the page list again.
        /// </summary>
        List<CooPageDTO> pageList;

        public PageElementWindow()
        {
            cisf = new ClientCore.Service.CooItemServiceFactory();
            pageList = ClientCore.CacheDataService.listCooPageDTOs();

            //启动普通COOITEM缓存
            z.checkCacheTime(cisf.Instance.startCache());

            // With both ids at zero, the first bind issues no query and binds an empty grid.
            cateId = 0;
            pageId = 0;
            InitializeComponent();

            
            RunAsync(InitCombo);
            RunAsync(bind);

        }

        protected void bind()
        {  
            List<CooPageElementDTO> l = new List<CooPageElementDTO>();
            // Zero means no page is selected, so no query is sent; the filter is built by
            // concatenating the integer id, e.g. "pageId =7".
            if (pageId > 0)
            {
                l = bsf.Instance.listCooPageElements("pageId =" + pageId);               
            }
            originalList = ClientCore.S.DeepClone(l);
            pageElementList = new ObservableCollection<CooPageElementDTO>(l); //排序比较重要
            //绑定数据
            this.DataGrid_PageElement.DataContext = this.pageElementList;
        }

       

        protected void bind2()
        {
        }

        /// <summary>
        /// 从正则匹配一段字符串的构成模式图组
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        private Dictionary<string, string> getUdc(string txt)
        {
            // Group 1 is the udc_ name right after "{Coo:", group 2 the following __c or __j code
            // with digits; case is ignored.
            Regex getRegex = new Regex(@"(?<={Coo:)(udc_\d+_[a-z]+)\s*?(__[cj]\d+)", RegexOptions.IgnoreCase);
            MatchCollection mc = getRegex.Matches(txt);
            Dictionary<string, string> tmpDc = new Dictionary<string, string>();
            for (int i = 0; i < mc.Count; i++)
            {
                // Keyed by the code, so "{Coo:udc_3_name __c12}" gives "__c12" → "udc_3_name"; a
                // second match with the same code makes Add throw.
                tmpDc.Add(mc[i].Groups[2].Value, mc[i].Groups[1].Value);
            }
            return tmpDc;
        }

        /// <summary>
        /// 替换一段字符串，更准确的说是核对
        /// </summary>
        /// <param name="txt">需要被核对的字符串</param>
        /// <param name="dc">提供的核到字符数组</param>
        /// <returns></returns>
        private string replaceUdc(string txt, Dictionary<string,string> dc)
        {
            string tmptxt = txt;
            foreach (KeyValuePair<string,string> pair in dc)
            {
                // The key goes into the pattern unescaped; keys from getUdc hold only letters,
                // digits and underscores. Only a name of lowercase letters directly after "Coo:"
                // matches, so with "__c12" → "udc_3_name", "{Coo:title __c12}" becomes
                // "{Coo:udc_3_name __c12}", while a name already holding underscores or digits is
                // left as is.
                tmptxt = Regex.Replace(tmptxt, @"\{Coo\:[a-z]+\s*?" + pair.Key + @"\}", "{Coo:" + pair.Value + " " + pair.Key + "}");
            }
            return tmptxt;
        }

        private void template_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 counts as not chosen as well as -1, so the first entry of either picker
            // never allows a template.
            if (Cb_category2.SelectedIndex <= 0 || Cb_col2.SelectedIndex <= 0)
            {
                MessageBox.Show("请选择页面后设置!");
                return;
            }
            // A page type with no case in makeTemplate writes nothing, yet the completion message
            // is still shown.
            makeTemplate();
            MessageBox.Show("模板完成");
        }

        /// <summary>
        /// Generates the template of the chosen page by its page type: 10 list, 16 report,
        /// 99/100/101 combined pages, 102 system page; the create page (15), the child create page
        /// (19) and the edit page (2) get a copy of CooTemplate\CreateWindow_Base / PopWindow_Base,
        /// which CreateWindow and PopWindow read as CreateWindow_{pageName} / PopWindow_{pageName};
        /// the display page (8) gets View_{pageName} from CooTemplate\View_Base, which ViewFlow reads.
        /// </summary>
        private void makeTemplate()
        {
            CooPageDTO cp = pageList.Find(x => x.ID == this.pageId);
            switch (cp.pageType)
            {
                case ConstValue.PageType.ListWindow:
                    makeListTemplate();
                    break;
                case ConstValue.PageType.Report:
                    makeReportTemplate();
                    break;
                case ConstValue.PageType.ComboCreate:
                case 100:
                case ConstValue.PageType.ComboView:
                    makeComplexTemplate();
                    break;
                case 102:
                    makeSysTemplate();
                    break;
                case ConstValue.PageType.Create:
                case 19:
                    copyBaseTemplate(cp, "CreateWindow");
                    break;
                case ConstValue.PageType.Edit:
                    copyBaseTemplate(cp, "PopWindow");
                    break;
                case ConstValue.PageType.Display:
                    makeViewTemplate();
                    break;
            }
        }

        /// <summary>
        /// Makes the category folder if needed; CreateDirectory does nothing when it already
        /// exists.
        /// </summary>
        private void copyBaseTemplate(CooPageDTO cp, string prefix)
        {
            CooCategoryDTO cd = ClientCore.CacheDataService.listCategory().Find(x => x.ID == this.cateId);
            string folder = Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\";
            Directory.CreateDirectory(folder);
            string path = folder + prefix + "_" + cp.pageName + ".cshtml";
            // An existing page template is kept; only a missing one is created from the base.
            if (!File.Exists(path))
            {
                File.Copy(Environment.CurrentDirectory + "\\template\\Views\\CooTemplate\\" + prefix + "_Base.cshtml", path);
            }
        }

        private void makeViewTemplate()
        {
            List<CooPageDTO> l = ClientCore.CacheDataService.listCooPageDTOs();
            CooPageDTO cp = l.Find(x => x.ID == this.pageId);
            CooCategoryDTO cd = ClientCore.CacheDataService.listCategory().Find(x => x.ID == this.cateId);
            if (!Directory.Exists(Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\");
            }
            // Read before any renaming, so a missing base file throws before the existing page
            // template is touched.
            string view = File.ReadAllText(Environment.CurrentDirectory + "\\template\\Views\\CooTemplate\\View_Base.cshtml", Encoding.UTF8);
            string path = Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\View_" + cp.pageName + ".cshtml";
            if (File.Exists(path))
            {
                // Keeps only the digits of the current time in the culture's default format,
                // giving a backup suffix that changes every second.
                string nowtime = Regex.Replace(DateTime.Now.ToString(),@"\D","");
                // The previous View_ file is renamed rather than overwritten, so earlier edits
                // survive beside the new copy.
                File.Move(path, Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\View_" + cp.pageName + "_" + nowtime  + ".cshtml");
            }

            // FileMode.Create creates or truncates; Encoding.UTF8 writes a byte-order mark before
            // the base template's text.
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
            {
                sw.Write(view);
            }
        }

        private void makeSysTemplate()
        {
           List<CooPageDTO> l = ClientCore.CacheDataService.listCooPageDTOs();
            CooPageDTO cp = l.Find(x => x.ID == this.pageId);
            CooCategoryDTO cd = ClientCore.CacheDataService.listCategory().Find(x => x.ID == this.cateId);
            if (!Directory.Exists(Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\");
            }
            // No base file is read here; the Sys_ file is written from this empty string, so it
            // holds only the UTF-8 byte-order mark.
            string view = string.Empty;
            string path = Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\Sys_" + cp.pageName + ".cshtml";
            if (File.Exists(path))
            {
                // Same timestamp backup as makeViewTemplate, using the Sys_ prefix.
                string nowtime = Regex.Replace(DateTime.Now.ToString(), @"\D", "");
                File.Move(path, Environment.CurrentDirectory + "\\template\\Views\\" + cd.eName + "\\Sys_" + cp.pageName + "_" + nowtime + ".cshtml");
            }
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
            {
                sw.Write(view);
            }
        }

    }
}
