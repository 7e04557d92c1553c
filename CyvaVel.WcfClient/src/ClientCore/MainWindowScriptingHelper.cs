/*
 * Lets script open a list window: G finds the navigation entry and cached page for a page id, then
 * shows a ListWnd for that page's category.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// ComVisible exposes the public methods to COM, which is how script calls them.
    /// </summary>
    [ComVisible(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class MainWindowScriptingHelper : BaseScriptingHelper
    {
        private MainWindow mExternalWPF;

        public MainWindowScriptingHelper(MainWindow w)
        {
            mExternalWPF = w;
        }

        #region javascritp 可调用的C#方法

        public void G(string pageId,string name)
        {
            // Ids that fail IsInt end the call with no window shown.
            if (!pageId.IsInt())
                return;
            var listNavTag =
                 GlobalNavigate.Instance.navList.Where(x => x.pageId == Convert.ToInt32(pageId) && x.navigateName == name).ToList();

            var cativeList = CacheDataService.listCooPageDTOs();
            var list = cativeList.Where(x => x.ID == Convert.ToInt32(pageId)).ToList();
            if (listNavTag.Count > 0 && list.Count > 0)
            {
                // A null counter stays null; otherwise it grows by one, so 3 becomes 4.
                listNavTag[0].times = (listNavTag[0].times == null) ? null : listNavTag[0].times + 1;

                // Only the first match from each lookup is used.
                var listwnd = new ListWnd(list[0].categoryId.Value, new CooViewJoinDTO(), list[0].ID, listNavTag[0].MetaData, "");
                listwnd.Show();

            }
        }
        #endregion


    }
}
