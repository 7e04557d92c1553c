/*
 * Shows one item in a window built from page-element and tag-group definitions for page 4, filling
 * its controls from the supplied patterns and row objects. Rows are untyped, so values are found
 * by reflection on their "ID" and "text" properties and matched against a pattern or join id by
 * comparing lowercase strings. A DynamicView built for the join's category supplies the data
 * contexts of the two stack panels. A timer handler mutes playback and shows the announcement
 * overlays once the time since the window was created reaches the media's length, and the query
 * button closes the window with a true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;												
using System.Windows.Interop;
using System.Windows.Media.Imaging; //for SystemIcons
using System.Windows.Controls;
using System.Windows.Media.Animation;//for Storyboard


using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization.Formatters.Binary;


using MahApps.Metro.Controls;

using Microsoft.CSharp.RuntimeBinder;
using binder = Microsoft.CSharp.RuntimeBinder.Binder;

using CyvaVel.Core;

using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

using CyvaVel.WcfClient.ClientCore;

namespace CyvaVel.WcfClient
{
    public partial class ListWnd : MetroWindow, IDisposable
    {


        /// <summary>
        /// Untyped row objects; each must expose public "ID" and, where read as text, "text"
        /// properties, since both are fetched by reflection.
        /// </summary>
        private List<object>
            MyData;

        /// <summary>
        /// Supplies the category for the dynamic view and the item id that must match a row in
        /// MyData.
        /// </summary>
        public  CooViewJoinDTO join;

        private List<CooItemPatternDTO> pats;

        /// <summary>
        /// Only stores the arguments; all lookups wait for MetroWindow_Loaded, when the named
        /// controls exist.
        /// </summary>
        public ListWnd(List<object> _myData, CooViewJoinDTO _j, List<CooItemPatternDTO> argsPats)
        {
            InitializeComponent();

            this.MyData = _myData;

            this.join = _j;

            this.pats = argsPats;
        }

        private void MetroWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting Topmost true then false brings the window to the front once without keeping
            // it above other windows.
            this.Topmost = true;
            this.Topmost = false;

            CooItemService client = new CooItemService();

            List<CooPageElementDTO> c = client.GetPageElementListByPageID(4);// lite show windows
            this.itemsControl3.DataContext = c;

            this.btn_QuerySpec.DataContext = new CooPageElementDTO { content = "查询", someValue="_view", className = "myButton" };

            this.wmp1.DataContext = new CooFileStoreDTO { ID = -1 };
            this.ig1.DataContext = client.GetTagACLGroupByPageID(4);

            // Media starts stopped with the transport and numbered buttons disabled.
            this.wmp1.Stop();
            this.btn_Play.IsEnabled = false;
            this.btn_Stop.IsEnabled = false;
            this.btn_FF.IsEnabled = false;
            this.btn_Next.IsEnabled = false;
            this.btn_0.IsEnabled = false;
            this.btn_1.IsEnabled = false;
            this.btn_2.IsEnabled = false;
            this.btn_3.IsEnabled = false;
            this.btn_4.IsEnabled = false;

            DynamicViewService dvc = new DynamicViewService();


            List<CooItemPatternDTO> subpats = pats;

            var m = (from p1 in subpats
                     select p1);

            #region

            // Only TextBox and CheckBox patterns change controls; the ComboBox and DatePicker
            // cases set nothing.
            foreach (CooItemPatternDTO d in m)
            {
                switch (d.IputType)
                {
                    case "ComboBox":
                        {
                            break;
                        }
                    case "DatePicker":
                        {
                            switch (d.eName)
                            {
                                case "StarTime":
                                    break;
                                case "EndTime":
                                    break;
                            }

                            break;
                        }
                    case "TextBox":
                        {
                            switch (d.eName)
                            {
                                case "Time_sb":
                                    // categoryId picks the target box: 1 goes to tb_Time_sb, 2 to
                                    // tb_Time_sb_ID, 3 to tb_Time_sb_Long; other categories leave
                                    // all three unchanged.
                                    switch (d.categoryId)
                                    {
                                        case 1://lite show windows 
                                            // Finds the row whose ID equals the pattern's ID as
                                            // lowercase strings (an int 7 matches "7") and reads
                                            // its text; First throws if no row matches.
                                            this.tb_Time_sb.Text = this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()).
                                                GetType().GetProperty("text").GetValue(
                                                    this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()), null).ToString();
                                            break;
                                        case 2://Time_sb_ID
                                            this.tb_Time_sb_ID.Text = this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()).
                                                GetType().GetProperty("text").GetValue(
                                                    this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()), null).ToString();
                                            break;
                                        case 3://long version
                                            this.tb_Time_sb_Long.Text = this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()).
                                                GetType().GetProperty("text").GetValue(
                                                    this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == d.ID.ToString().ToLower()), null).ToString();
                                            break;
                                    }
                                    break;
                            }

                            break;
                        }
                    case "CheckBox":
                        {
                            switch (d.eName)
                            {
                                case "EPushAlert":
                                    // A check box is set when a pattern with that name is present;
                                    // nothing here clears it.
                                    this.ckb_EPushAlert.IsChecked = true;
                                    break;
                                case "SPush":
                                    this.ckb_SPushAlert.IsChecked = true;
                                    break;
                                case "Annoucement":
                                    this.ckb_Annoucement.IsChecked = true;
                                    break;
                            }

                            break;
                        }

                }
            }
            #endregion

            DynamicView dv = new DynamicView(dvc.View(this.join.categoryId));

            // Finds the row whose ID equals the join's item id and reads that same ID back, so
            // itemID ends up as the matching row's ID string.
            dv.SetData(new ListItemValuePair { itemID = this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == this.join.id_CooItem.ToString().ToLower()).
                    GetType().GetProperty("ID").GetValue(
                        this.MyData.First(x => x.GetType().GetProperty("ID").GetValue(x, null).ToString().ToLower() == this.join.id_CooItem.ToString().ToLower()), null).ToString() }
            );

            // The dynamic view's grids serve only as a source of data contexts for this window's
            // panels.
            this.stack1.DataContext = dv.gd1.DataContext;
            this.stack2.DataContext = dv.gd2.DataContext;
        }

        private void btn_Next_Click(object sender, RoutedEventArgs e)
        {
            this.IsShow = !this.IsShow;
        }

        private void btn_Play_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_Stop_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_FF_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Set when the window object is created, so the timer measures from construction, not from
        /// the start of playback.
        /// </summary>
        DateTime statr1 = DateTime.Now;
        bool IsShow = false;

        private void timer1_tick(object sender, EventArgs e)
        {
            TimeSpan _timeSpan = DateTime.Now - statr1;

            // Does nothing until the media has a source and a known duration.
            if (this.wmp1.NaturalDuration.HasTimeSpan == false || this.wmp1.Source == null)
            {
                return;
            }
            // With 30-second media, once 30 seconds have passed since statr1 the volume drops to 0
            // and the overlays show, again on every later tick.
            if (_timeSpan >= this.wmp1.NaturalDuration.TimeSpan)
            {
                this.wmp1.Volume = 0;
                this.annouceTrans.Visibility = System.Windows.Visibility.Visible;
                this.annouceMode.Visibility = System.Windows.Visibility.Visible;
            }

        }

        private void btn_QuerySpec_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to its
            // caller.
            this.DialogResult = true;
        }
    }
}
