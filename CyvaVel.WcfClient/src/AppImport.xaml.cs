using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Imports an app from what CooApp's export writes: {name}.json and, beside it, the folders
    /// Views, js and system with the app's templates. The folders are copied into template\ and
    /// the json is handed to AsyncWorker.ImportApp.
    /// </summary>
    public partial class AppImport : MetroWindow
    {
        public AppImport()
        {
            InitializeComponent();
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "app|*.json";
            if (dialog.ShowDialog() == true)
            {
                tb_file.Text = dialog.FileName;
            }
        }

        private void import_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(tb_file.Text))
            {
                return;
            }
            string dir = Path.GetDirectoryName(tb_file.Text) + "\\";
            string template = S.BaseDirectory() + "template\\";
            foreach (var sub in new[] { "Views", "js", "system" })
            {
                if (!Directory.Exists(dir + sub))
                {
                    continue;
                }
                foreach (var f in Directory.GetFiles(dir + sub, "*.*", SearchOption.AllDirectories))
                {
                    string target = template + f.Substring(dir.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(f, target, true);
                }
            }
            var appimport = new List<KeyValuePair<string, int>>();
            var listJoins = new List<CooViewJoinStr>();
            var listPageitems = new List<CooPageExportDTO>();
            try
            {
                new AsyncWorker().ImportApp(Path.ChangeExtension(tb_file.Text, null), ref appimport, ref listJoins, ref listPageitems);
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
                MessageBox.Show(S.G("serviceError"));
                return;
            }
            MessageBox.Show("已导入");
            this.Close();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
