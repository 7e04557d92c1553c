using CyvaVel.WcfClient.ClientCore;
using Noesis.Javascript;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xaml;

namespace CyvaVel.WcfClient.ClientCore
{
    public sealed class JsFile
    {
        private static JsFile _instance;
        JavascriptContext context;
        List<string> files;
        private static object syncRoot = new object();

        /// <summary>
        /// Double-checked lock, so only one JavaScript context is ever created per process.
        /// </summary>
        public static JsFile Instance{
            get {
                // Implement singleton class in thread-safe mode
                if(_instance == null)
                    lock(syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new JsFile();
                        }

                    }
                    return _instance;
            }
        }

        /// <summary>
        /// Every system script's text is exposed to scripts as _G0, _G1 and so on, in the order
        /// GetFiles returns the files.
        /// </summary>
        private JsFile() {
            context = new JavascriptContext();
            files = new List<string>();
            files = this.GlobalFiles();
            // Building the instance requires a current user, so the first Instance access fails
            // without one.
            context.SetParameter("__user", CacheDataService.GetCurrentUser().ToString());
            
            for (int i = 0; i < files.Count;i++ )
            {
                context.SetParameter("_G" + i.ToString(), files[i]);
            }
        }

        /// <summary>
        /// execute before use system scripts
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void setSystemParameter(string name, string value)
        {
            context.SetParameter(name, value);
        }

        public List<string> GlobalFiles()
        {
            List<string> asmStrs = new List<string>();


            string[] fileEntries = Directory.GetFiles(S.BaseDirectory() + @"template\system\", "*.js");
            foreach (string filename in fileEntries)
            {
                string content = string.Empty;
                using (StreamReader sr = new StreamReader(filename, Encoding.UTF8))
                {
                    content = sr.ReadToEnd();
                }
                asmStrs.Add(content);
            }
            return asmStrs;
        }

        /// <summary>
        /// The object passes to the script as the global "obj", and the script's final value of obj
        /// is returned. On any error it is logged and the input is returned unchanged.
        /// </summary>
        public string InjectMethod(string obj,string asmSTR)
        {
            try
            {
                lock (syncRoot)
                {
                context.SetParameter("obj", obj);
                // Each "__s" followed by digits becomes just the digits, case-insensitively, e.g.
                // "__s12" becomes "12".
                asmSTR = Regex.Replace(asmSTR, @"__s(\d+)", (match) =>
                {
                    return match == null ? "0" : match.Groups[1].Value;
                }, RegexOptions.IgnoreCase);
                context.Run(asmSTR);

                
                obj = context.GetParameter("obj").ToString();
                }
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
                return obj;
            }
            return obj;
        }
    }
}
