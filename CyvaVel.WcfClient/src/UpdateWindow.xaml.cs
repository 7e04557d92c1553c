using System.Windows;
using MahApps.Metro.Controls;
using NAppUpdate.Framework;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Shown by MainWindow when the update check found updates. "立即更新" prepares and applies
    /// them now (the program restarts); "稍后" leaves them to MainWindow, which applies them when it
    /// closes.
    /// </summary>
    public partial class UpdateWindow : MetroWindow
    {
        public UpdateWindow()
        {
            InitializeComponent();
            tb_info.Text = "有 " + UpdateManager.Instance.UpdatesAvailable + " 个更新可用。";
        }

        private void update_Click(object sender, RoutedEventArgs e)
        {
            UpdateManager.Instance.PrepareUpdates();
            UpdateManager.Instance.ApplyUpdates(true);
            this.Close();
        }

        private void later_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
