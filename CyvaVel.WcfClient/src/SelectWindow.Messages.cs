/*
 * Shows the full message thread for the row selected in logGrid: it reads the row's ID at runtime,
 * loads the matching messages, builds one text block and puts it in the MessageContent label
 * inside cvs_CooItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;


using CyvaVel.WcfClient.ClientCore;
using MahApps.Metro.Controls;
using System.Windows.Media.Animation;
using CyvaVel.WcfCommon;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow : MetroWindow
    {
        protected void BindMessageDetails()
        {
            // The selected row is dynamic, so a missing ID member fails only at runtime; with no
            // selection the label stays unchanged.
            dynamic messageObj = logGrid.SelectedItem;
            if (messageObj != null)
            {
                var itemId = messageObj.ID;
                var message = cisf.Instance.SingleMessage(Convert.ToInt32(itemId), true);
                string strContent = "";
                // With no messages the label still gets an empty string, clearing earlier details.
                if (message.Count > 0)
                {
                    strContent += "相关分类:" + CacheDataService.CategoryName(cateId) + " 相关编号: " + message[0].itemId + " \r\n";

                    foreach (var log in message)
                    {
                        strContent += "[" + log.ID + "]. " + log.mContent + "\r\n                                                             " + CacheDataService.UserName(log.creator) + " " + log.createTime + "\r\n\r\n";
                    }
                }

                Label itemMessage = (Label)this.cvs_CooItem.FindName("MessageContent");
                if (itemMessage != null)
                {
                    itemMessage.Content = strContent;
                }
            }
        }
    }
}
