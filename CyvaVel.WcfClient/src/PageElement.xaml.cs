/*
 * Adds to PageElementWindow a predicate that matches a page DTO whose ID equals the window's
 * pageId field.
 */
using System.Windows;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    public partial class PageElementWindow : MetroWindow
    {
        #region fonctions associatifs

        private bool ExistOrNot(CooPageDTO x)
        {
            return x.ID == pageId;
        }
        #endregion
    }
}
