using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Combined page (page type 99 and the rows' "edit" action): renders
    /// template\Views\{category eName}\Complex_{pageName}.cshtml, written by
    /// PageElementWindow.makeComplexTemplate, with a ComplexContext holding one context per page
    /// under "__p" + page ID (this page and its child pages); ComplexWndScriptingHelper saves it.
    /// </summary>
    public partial class ComplexWnd : MetroWindow
    {
        public int cateId;
        public int pageId;
        /// <summary>Record ID from the query string "itemId=N"; 0 when creating.</summary>
        public int rid;
        private string qstring;
        private string path;
        private string nonBodyPart;
        private Assembly asb;
        private ComplexContext Context;
        private CooItemServiceFactory cisf = new CooItemServiceFactory();

        public ComplexWnd(int cId, int pId, string queryString, string extra)
        {
            cateId = cId;
            pageId = pId;
            qstring = queryString;
            int.TryParse(Regex.Match(queryString ?? string.Empty, @"itemId=(\d+)").Groups[1].Value, out rid);
            InitializeComponent();
            var cate = CacheDataService.listCategory().Find(x => x.ID == cateId);
            var page = CacheDataService.listCooPageDTOs().Single(x => x.ID == pageId);
            this.Title = page.UIname;
            path = S.BaseDirectory() + "template\\Views\\" + cate.eName + "\\Complex_" + page.pageName + ".cshtml";
            if (!File.Exists(path))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            try
            {
                asb = TemplatePage.Compile(path, cateId, pageId, TemplatePage.PagePatterns(pageId), out nonBodyPart);
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
            }
            if (asb == null)
            {
                MessageBox.Show("页面存在错误,请查看错误日志");
                return;
            }
            mainBrowser.ObjectForScripting = new ComplexWndScriptingHelper(this);
            Reflesh();
        }

        /// <summary>
        /// Context of one page by its type: create (99, 15, 19), edit (100, 2), view (101, 8), and
        /// the child list pages (14, 20) with their rows. With no record (rid 0) nothing is fetched:
        /// the edit and view parts read an empty row, the lists have no rows.
        /// </summary>
        private object PageContext(CooPageDTO p)
        {
            int pc = p.categoryId ?? cateId;
            var pats = TemplatePage.PagePatterns(p.ID);
            var mapping = new Dictionary<int, int>();
            for (int i = 0; i < pats.Count; i++)
            {
                mapping.Add(pats[i].ID, i);
            }
            List<CooItemJoinDTO> joins = new List<CooItemJoinDTO>();
            Dictionary<int, List<string>> actions = new Dictionary<int, List<string>>();
            string json = string.Empty;
            switch ((int)p.pageType)
            {
                case ConstValue.PageType.ComboCreate:
                case ConstValue.PageType.Create:
                case 19:
                    return new CreateContext
                    {
                        pats = pats,
                        patternMapping = mapping,
                        // The choices CreateWindow.dataPrepare gives (statuses, users) under "__c" +
                        // field ID, as S.GetEditContext builds them.
                        source = S.GetEditContext(json, actions, pats, pc, new Dictionary<int, List<CooItemPatternDTO>>()).source,
                        listViewJoins = CacheDataService.listViewJoins(pc),
                        pageName = p.UIname,
                        cateId = pc,
                        rid = rid
                    };
                case 100:
                case ConstValue.PageType.Edit:
                    if (rid > 0)
                    {
                        json = cisf.Instance.DetailCooItem(rid, p.ID, out joins, out actions) ?? json;
                    }
                    var ec = S.GetEditContext(json, actions, pats, pc, new Dictionary<int, List<CooItemPatternDTO>>());
                    ec.pats = pats;
                    ec.patternMapping = mapping;
                    ec.pageName = p.UIname;
                    ec.outJoins = joins;
                    ec.cateId = pc;
                    ec.indexId = rid;
                    ec.listViewJoins = CacheDataService.listViewJoins();
                    return ec;
                case ConstValue.PageType.List:
                case 20:
                    // The child page's rows are the record's actions[page ID] from DetailCooItem of
                    // this combined page, each read with the child page's fields, as PopWindow and
                    // S.GetEditContext read child-page rows.
                    if (rid > 0)
                    {
                        cisf.Instance.DetailCooItem(rid, pageId, out joins, out actions);
                    }
                    var rows = S.GetEditContext(json, actions, pats, pc, new Dictionary<int, List<CooItemPatternDTO>> { { p.ID, pats } });
                    return new ListContext2
                    {
                        pats = pats,
                        listViewJoins = CacheDataService.listViewJoins(pc),
                        cateId = pc,
                        pageName = p.UIname,
                        C = rows.R.ContainsKey(p.ID) ? rows.R[p.ID] : new List<object>(),
                        source = rows.source,
                        statisticStr = string.Empty
                    };
                case ConstValue.PageType.ComboView:
                case ConstValue.PageType.Display:
                    if (rid > 0)
                    {
                        json = cisf.Instance.DetailCooItem(rid, p.ID, out joins, out actions) ?? json;
                    }
                    var vc = S.GetViewContext2(json, pats, pc);
                    vc.pageName = p.UIname;
                    return vc;
            }
            return null;
        }

        /// <summary>Rebuilds the contexts and renders the page again.</summary>
        public void Reflesh()
        {
            var pages = CacheDataService.listCooPageDTOs();
            var list = pages.Where(x => x.ID == pageId).Concat(pages.Where(x => x.parentId == pageId).OrderBy(y => y.pageOrder)).ToList();
            Context = new ComplexContext { ctxList = new Dictionary<string, object>(), pageName = list[0].UIname, rid = rid };
            foreach (var p in list)
            {
                Context.ctxList["__p" + p.ID] = PageContext(p);
            }
            string html = TemplatePage.Render(asb, Context, nonBodyPart);
            mainBrowser.Dispatcher.BeginInvoke(new Action(() => mainBrowser.NavigateToString(html)));
        }
    }
}
