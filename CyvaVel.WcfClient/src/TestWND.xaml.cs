/*
 * Loads categories from the business service when the window is built and binds them to the
 * settings grid, keeping a second list from the fetched data beside the bound one.
 */
using CyvaVel.WcfClient.ClientCore.Service;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyvaVel.WcfCommon.DTO;
using System;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using System.Windows.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// TestWND.xaml 的交互逻辑
    /// </summary>
    public partial class TestWND :Window ,IDisposable
    {

        ICooCacheManager icCm;
        BusinessServiceFactory bsf;
        CooFileServiceFactory cfilef;

        /// <summary>
        /// Filled from the fetched list before any grid edit can touch it.
        /// </summary>
        List<CooCategoryDTO> originalList; 
        ObservableCollection<CooCategoryDTO> categoryList;
        

        public TestWND()
        {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();

            // Must run before DataGrid_BSSetting is used, since the generated control fields are
            // only assigned here.
            InitializeComponent();
            List<CooCategoryDTO> allcategorytList = new List<CooCategoryDTO>();

            allcategorytList = bsf.Instance.listCategory(string.Empty);
            originalList = S.DeepClone(allcategorytList);
            // The grid sees rows added or removed through this collection.
            categoryList = new ObservableCollection<CooCategoryDTO>(allcategorytList);
            DataGrid_BSSetting.DataContext = categoryList;
           
        }
        public void Dispose() { }
    }
    
}
