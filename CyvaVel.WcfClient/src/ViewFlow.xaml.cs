using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Display page ("展示页") of one record: renders
    /// template\Views\{category eName}\View_{pageName}.cshtml (PageElementWindow.makeViewTemplate)
    /// with the ViewContext of the record's detail; pats and patternMapping let the view read each
    /// field through SR("__c" + ID).
    /// </summary>
    public partial class ViewFlow : MetroWindow
    {
        public ViewFlow(int pageId, int cateId, int itemId)
        {
            InitializeComponent();
            var cate = CacheDataService.listCategory().Find(x => x.ID == cateId);
            var page = CacheDataService.listCooPageDTOs().Single(x => x.ID == pageId);
            this.Title = page.UIname;
            string path = S.BaseDirectory() + "template\\Views\\" + cate.eName + "\\View_" + page.pageName + ".cshtml";
            if (!File.Exists(path))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            var elements = CacheDataService.listCooPageElementDTOs().Where(x => x.pageId == pageId).Select(x => x.patternId).ToList();
            var subpats = CacheDataService.listPatternDTOs().Where(x => elements.Contains(x.ID)).OrderBy(x => x.ID).ToList();
            try
            {
                string nonBodyPart;
                Assembly asb = TemplatePage.Compile(path, cateId, pageId, subpats, out nonBodyPart);
                List<CooItemJoinDTO> joins;
                Dictionary<int, List<string>> actions;
                string json = new CooItemServiceFactory().Instance.DetailCooItem(itemId, pageId, out joins, out actions);
                var context = S.GetViewContext2(json, subpats, cateId);
                context.pageName = page.UIname;
                context.indexId = itemId;
                context.pats = subpats;
                context.patternMapping = subpats.ToDictionary(x => x.ID, x => subpats.IndexOf(x));
                mainBrowser.NavigateToString(TemplatePage.Render(asb, context, nonBodyPart));
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
                MessageBox.Show("页面存在错误,请查看错误日志");
            }
        }
    }
}
