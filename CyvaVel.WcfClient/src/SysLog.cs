using System;
using System.IO;
using System.Text.RegularExpressions;
using CyvaVel.WcfClient.ClientCore;

namespace CyvaVel.WcfClient
{
    public class SysLog
    {
        public SysLog() { }
        public static void LogTxt(string s)
        {
            string today = DateTime.Now.ToShortDateString(); 
            // Keeping only the digits gives one file per day. Their order follows the current
            // culture's short date pattern.
            today = Regex.Replace(today, @"\D", "");

            string basedir = S.BaseDirectory()+"errors\\";

            if (!Directory.Exists(basedir))
                Directory.CreateDirectory(basedir);

            // Opens in append mode, so each call adds a line to the day's file.
            StreamWriter swTest = new StreamWriter(basedir + today +".txt", true);
            using (swTest)
            {
                swTest.WriteLine(s);
            }

        }

        /// <summary>
        /// Runs a window's data loading on the calling pool thread. A failure is logged and the
        /// page-error message is shown through the window's dispatcher; false tells the caller to
        /// stop before rendering.
        /// </summary>
        public static bool Run(Action work, System.Windows.Threading.Dispatcher dispatcher)
        {
            try
            {
                work();
                return true;
            }
            catch (Exception ex)
            {
                LogTxt(ex.ToString());
                dispatcher.BeginInvoke(new Action(() => System.Windows.MessageBox.Show("页面存在错误,请查看错误日志")));
                return false;
            }
        }
    }
}
