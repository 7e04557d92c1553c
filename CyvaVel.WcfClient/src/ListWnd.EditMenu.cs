/*
 * Serves the context-menu actions of a list window for one category, plus its closing and loading.
 * The item, message and subpage windows are opened for the single id that GetCheckbox returns. The
 * status action works on every row ticked in the embedded browser page. For each ticked row it
 * updates a workflow field on the service, then writes the new value into the matching in-memory
 * row in Context.C and re-renders the HTML. Loading2 prepares cache and data off the UI thread,
 * then on the dispatcher sets the title, hooks browser loading, builds the context menu and
 * renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Data;
using System.Runtime.InteropServices;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient
{
  /// <summary>
  /// ListWnd.xaml 的交互逻辑
  /// </summary>
  public partial class ListWnd : MetroWindow,IDisposable
  {
    /// <summary>
    /// Opens a message window for the id from GetCheckbox; unlike the edit handlers, this one does
    /// not check that the id is positive.
    /// </summary>
    protected void itemMsg_Click(object sender, RoutedEventArgs e) {
      int myid = GetCheckbox();
      MessageWindow win = new MessageWindow(0, this.cateId, myid);
      win.Show();
    }
    
    /// <summary>
    /// The menu item's Tag holds the subpage id, and the item is passed as a filter string; for id
    /// 15 the filter is "itemId=15". Nothing opens unless the id is positive.
    /// </summary>
    protected void MenuEdit_Click2(object sender, RoutedEventArgs e) {
      MenuItem combo = (MenuItem)sender;
      Object seltag = combo.Tag;
      int subpageId = Convert.ToInt32( seltag);
      int myid = GetCheckbox();
      if (myid > 0) {
        ComplexWnd win = new ComplexWnd(this.cateId, subpageId, "itemId=" + myid, "");
        win.Show();
      }
    }

    /// <summary>
    /// The Tag value is converted to int and passed as PopWindow's second argument, next to the
    /// ticked item id and this category.
    /// </summary>
    protected void MenuEdit_Click(object sender, RoutedEventArgs e) {
      MenuItem combo = (MenuItem)sender;
      Object seltag = combo.Tag;
      int myid = GetCheckbox();
      if (myid > 0) {
       PopWindow win= new PopWindow(myid, Convert.ToInt32( seltag),this.cateId);
       win.Show();
      }
    }

    /// <summary>
    /// With no rows loaded there is nothing to update, so the handler returns silently.
    /// </summary>
    protected void MenuStatus_Click(object sender, RoutedEventArgs e) {
      if (Context.C.Count == 0) {
        return;
      }
      // After the page's getChecked script runs, selectHtmlcheckBox is read; a blank value means
      // nothing was ticked.
      mainBrowser.InvokeScript("getChecked");
      if (string.IsNullOrWhiteSpace(this.selectHtmlcheckBox)) {
        MessageBox.Show(S.G("NotSelected"));
        return;
      }
      // Pulls the numeric ids out of the checked-box string; for example "checkbox_12,checkbox_40"
      // yields 12 and 40.
      string check = @",?checkbox_(\d+)";
      Regex regCheck = new Regex(check, RegexOptions.IgnoreCase);
      MenuItem combo = (MenuItem)sender;
      // The Tag is dynamic, and its ID, wid and pTypeId members are read below.
      dynamic seltag = combo.Tag;
      MatchCollection checkboxs = regCheck.Matches(this.selectHtmlcheckBox);
      var myids = new List<int>();
      for (int i = 0; i < checkboxs.Count; i++) {
        myids.Add(Convert.ToInt32(checkboxs[i].Groups[1].Value));
      }
      // k becomes the position of the Index pattern, which names the "v"+k property that holds a
      // row's id; if no pattern matches, k ends as subpats.Count.
      int k = 0;
      while (k < subpats.Count) {
        if (subpats[k].pTypeId == ConstValue.PatternType.Index && subpats[k].pTypeId != null) {
          break;
        }
        k++;
      }
      // wk is found the same way for the MultiSelectWord pattern, and it names the property that
      // gets the new value.
      int wk = 0;
      while (wk < subpats.Count) {
        if (subpats[wk].pTypeId == ConstValue.PatternType.MultiSelectWord && subpats[wk].pTypeId != null) {
          break;
        }
        wk++;
      }
      // Only ticked ids present in Context.C are updated; other ticked ids are skipped. A row's id
      // is its "v" + k property (the item-id column).
      var tv = Context.C.Where(x => myids.Contains(Convert.ToInt32(x.GetType().GetProperty("v" + k).GetValue(x, null))))
      .Select(x => new { indexid= Convert.ToInt32(x.GetType().GetProperty("v" + k).GetValue(x, null)), wid = Convert.ToInt32( seltag.ID) }).ToList();
      var aaids = tv.Select(x => x.wid).ToList();
      int t2 = Convert.ToInt32(seltag.ID);
      List<aspnet_UsersInRolesDTO> roles = CacheDataService.GetCurrentRoles();
      List<CyvaVel.WcfCommon.DTO.CyvaVelFlowDTO> workflows = CacheDataService.listWorkFlow(this.cateId);
      // Keeps only the workflows of this category whose role the current user holds.
      var hids = new HashSet<Guid>(roles.Select(x => x.RoleId));
      var rff = workflows.Where(x => hids.Contains(x.roleId.GetValueOrDefault())).ToList();
      // Every wid equals seltag.ID, so the distinct count is 1 when any ticked row matched and 0
      // otherwise. The update is refused when rows matched but the user holds none of the workflow
      // roles.
      if (tv.Select(x => x.wid).Distinct().Count() > rff.Count) {
        MessageBox.Show(S.G("notAllowed"));
        return;
      }
      bool isOk = false;
      // One service call is made per row, and isOk keeps only the result of the last call.
      foreach (var p in tv) {
        ListItemValuePair myvalue = new ListItemValuePair();
        myvalue.itemId = p.indexid;
        myvalue.categoryId = this.cateId;
        ItemValuePair v = new ItemValuePair();
        v.patternId = Convert.ToInt32(seltag.wid);
        v.ptyeId = Convert.ToInt32(seltag.pTypeId);
        v.value = seltag.ID; 
        var vl = new List<ItemValuePair>();
        vl.Add(v);
        myvalue.list = vl;
        List<CooPageEventDTO> cooPageEvents = CacheDataService.listCooPageEvenDTOs();
        List<CooPageDTO>  cooPages = CacheDataService.listCooPageDTOs(this.cateId);
        var page = cooPages.Find(x=>x.pageType ==ConstValue.PageType.Workflow && x.pageType!=null);
        // Pairs each page event with the workflow pages of this category. If any pair exists, the
        // first event's script gets the value as JSON, and its output is read back as the value to
        // send.
        var codUpdates = cooPageEvents.SelectMany(x => cooPages, (c, d) => new { c, d }).Where(a =>a.c.pageId == a.d.ID && a.d.pageType==ConstValue.PageType.Workflow && a.d.pageType!=null).Select(a => a.c).ToList();     
        if (codUpdates.Count>0){
        var myva = Newtonsoft.Json.JsonConvert.SerializeObject(myvalue);
        var ab = JsFile.Instance.InjectMethod(myva,codUpdates[0].eventSource);
         myvalue = Newtonsoft.Json.JsonConvert.DeserializeObject<ListItemValuePair>(ab);
        }
        // page is the first workflow page of the category, and its ID tells the service which page
        // the update belongs to.
        isOk = cisf.Instance.UpdateCooItem(myvalue, page.ID);
        if (isOk) {
          // The local row is matched by comparing its id column as Int64 against the updated id.
          var currents = this.Context.C.Where(x => Convert.ToInt64(x.GetType().GetProperty("v" + k).GetValue(x, null)) == p.indexid).ToList();
          if (currents.Count > 0) {
            currents[0].GetType().GetProperty("v" + wk).SetValue(currents[0], Convert.ToInt32(seltag.ID), null);
          }
        }
      }
      // The re-render and the message depend only on the last row's update.
      if (isOk) {
        RenderHtml();
        MessageBox.Show(S.G("updated"));
      }
    }

    /// <summary>
    /// Walks up the visual parents until it reaches a Window and returns null if there is none.
    /// </summary>
    private static Window GetWindowElement(DependencyObject element) {
      while ((element != null) && !(element is Window)) {
        element = VisualTreeHelper.GetParent(element);
      }
      return element as Window;
    }

    private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      Dispose();
    }

    /// <summary>
    /// DoWork only queues function to the dispatcher, so function itself runs on the UI thread, and
    /// LoadingMainWindow can run before it does.
    /// </summary>
    protected void RunAsync(Action function) {
      var backgroundWorker = new BackgroundWorker();
      backgroundWorker.RunWorkerCompleted += (sender, e) => { LoadingMainWindow();  };
      backgroundWorker.DoWork += delegate(object sender, DoWorkEventArgs e) {
        this.Dispatcher.BeginInvoke((Action)(() => { function(); }));
      };
      backgroundWorker.RunWorkerAsync();
    }

    public void Loading2() {
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((state) =>
   {
     base.Dispatcher.BeginInvoke(new Action(() =>
     {
     }));          
     // SysLog.Run is given the dispatcher along with the cache check and dataPrepare; when it
     // returns false, the UI setup below is skipped.
     if (!SysLog.Run(() =>
     {
       z.checkCacheTime(cisf.Instance.startCache());
       dataPrepare();
     }, base.Dispatcher))
     {
       return;
     }
     // Runs on the UI thread once data is ready. The title is preTitle, the user's name and the
     // admin's cname, joined by the split text.
     base.Dispatcher.BeginInvoke(new Action(() =>
     {                
       companyId = idCM.Get<int>("company");
       var admin= CacheDataService.GetCurrentAdmin();
       string ming= CacheDataService.GetCurrentXingming();        
       this.Title = S.G("preTitle")+S.G("split") + ming  +S.G("split")+  admin.cname;      
       mainBrowser.LoadCompleted += new LoadCompletedEventHandler(mainBrowser_LoadCompleted);
       ContextMenuInit();    
       RenderHtml(true);     
    }));
   }));

    }
  }
}
