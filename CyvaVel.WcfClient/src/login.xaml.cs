/*
 * Two WPF windows share an isolated cache store. The login window validates registration input and
 * calls the account service over WCF through a "AccountService" channel factory. It stores the
 * company name, company id, composed user name and password in the cache, sets the client
 * credentials and opens the main window. The export window builds its column list from cached page
 * and pattern data in Bind, which fills mapping and must run before an export. It then runs the
 * search on the item service, copies each row's chosen columns into a generated StupidDynamic type
 * and hands the list to ExcelExport.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVel.WcfClient
{
    public partial class login : Window
    {
        /// <summary>
        /// Cache store read and written under the keys companyName, company, username and password;
        /// created in the constructor and used by both button handlers.
        /// </summary>
        private ICooCacheManager idCM;
        public login()
        {
            this.InitializeComponent();
            idCM = new IsolatedCacheManager();
            this.Title = "注册/登录 - "+S.G("preTitle");

            // The HTML template is optional; without the file the browser is left without content.
            String htmlPath = AppDomain.CurrentDomain.BaseDirectory + "\\template\\login.htm";
            if (File.Exists(htmlPath))
            {
                String htmlContent = String.Empty;
                using (StreamReader rd = new StreamReader(htmlPath, Encoding.UTF8))
                {
                    htmlContent = rd.ReadToEnd();
                }
                // The greedy [\s\S]+ spans from the first to the last <!--li--> marker, so
                // everything between the outermost markers is replaced by one paragraph holding
                // today's short date; with fewer than two markers the text is unchanged.
                htmlContent = Regex.Replace(htmlContent, "<!--li-->[\\s\\S]+<!--li-->", "<p class='rp'>" + DateTime.Now.ToShortDateString() + "</p>", RegexOptions.IgnoreCase);
                // Navigation is queued on the browser's dispatcher, so it runs after the
                // constructor has returned rather than inline.
                this.mainBrowser.Dispatcher.BeginInvoke(new Action(delegate
                {
                    this.mainBrowser.NavigateToString(htmlContent);
                }));
            }

            // Prefills the login company with the name saved by the last successful registration
            // or login.
            if (idCM.IsSet("companyName"))
            {
                String lastCompany = idCM.Get<string>("companyName");
                this.txb_login_company.Text = lastCompany;
            }
            
        }


        private void btn_reg_Click(object sender, RoutedEventArgs e)
        {
            if (!Regex.IsMatch(this.txb_company.Text.Trim(), @"^[_a-z0-9\u4e00-\u9fa5]{2,50}$", RegexOptions.IgnoreCase))
            {
                MessageBox.Show("公司格式不对(3-50 数字英文中文）");
                return;
            }
            if (!Regex.IsMatch(this.txb_email.Text.Trim(), @"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase))
            {
                MessageBox.Show("邮件格式不对");
                return;
            }
            // User name: 2 to 20 underscores, letters or digits after trimming.
            if (!Regex.IsMatch(this.txb_username.Text.Trim(), @"^[_a-z0-9]{2,20}$", RegexOptions.IgnoreCase))
            {
                MessageBox.Show("用户名格式不对.(2-20数字英文下划线)");
                return;
            }
            // The password is checked untrimmed: 6 to 20 non-whitespace characters; IgnoreCase has
            // no effect on this pattern.
            if (!Regex.IsMatch(this.txb_password.Password, @"^[\S]{6,20}$", RegexOptions.IgnoreCase))
            {
                MessageBox.Show("密码格式不对.(6-50非空字符)");
                return;
            }
            // The install.lock file in the base directory blocks any further registration from
            // this folder; it is created below after a successful registration.
            if (File.Exists(S.BaseDirectory()+"install.lock")){
                MessageBox.Show("建议公司\\组织只注册单个账号(删除文件夹下install.lock，可重复注册）");
                return;
            }
            try
            {
                // The endpoint is looked up by the configuration name "AccountService", and the
                // factory is disposed at the end of the using block.
                using (ChannelFactory<IAccountService> myChannelFactory = new ChannelFactory<IAccountService>("AccountService"))
                {
                    IAccountService ware = myChannelFactory.CreateChannel();
                    String ret = string.Empty;
                    // CreateUser returns a success flag and puts the server's message in ret,
                    // which is shown on both success and refusal.
                    bool rsp = ware.CreateUser(this.txb_username.Text,
                        this.txb_password.Password,
                        this.txb_email.Text, out ret, this.txb_company.Text);
                    // A refused registration only shows the server's answer.
                    if (!rsp)
                    {
                        MessageBox.Show(ret);
                        return;
                    }

                    // Each cache key is removed before SetP writes it again; the same pattern is
                    // used for every key in the login handler.
                    if (idCM.IsSet("companyName"))
                    {
                        idCM.Remove("companyName");
                    }
                    idCM.SetP("companyName", this.txb_company.Text.Trim());

                    this.txb_login_company.Text = idCM.Get<string>("companyName");

                    // Expanding exp2 and calling its handler directly collapses exp1 and exp3; the
                    // handler ignores its arguments, so null is passed.
                    exp2.IsExpanded = true;
                    // File.Create returns an open stream; disposing it at once releases the file
                    // handle.
                    System.IO.File.Create(S.BaseDirectory() + "install.lock").Dispose();
                    MessageBox.Show(ret);
                    this.exp2_Expanded(null, null);
                    // Fills the login fields from the registration fields, so only the password is
                    // left to type.
                    this.txb_login_company.Text = this.txb_company.Text.Trim();
                    this.txb_login_username.Text = this.txb_username.Text.Trim();
                }
            }
            catch (System.Exception)
            {
                // Any exception here, including from CreateUser or from creating the lock file,
                // shows the generic service error and clears the session.
                MessageBox.Show(S.G("serviceError")); 
                CacheDataService.clearSession();
            }
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            // cId is filled by Login's out parameter; if the call throws, the method returns
            // before cId is used.
            int cId = 0;
            bool rsp = false;

            try
            {
                using (ChannelFactory<IAccountService> myChannelFactory = new ChannelFactory<IAccountService>("AccountService"))
                {
                    IAccountService ware = myChannelFactory.CreateChannel();
                    // All three inputs are trimmed, including the password.
                    rsp = ware.Login(this.txb_login_username.Text.Trim(),
                        this.txb_login_password.Password.Trim(),
                        this.txb_login_company.Text.Trim(),
                        out cId);
                }
            }
            catch (System.Exception ex)
            {
                // A failed service call shows the full exception text and leaves the cache
                // untouched.
                MessageBox.Show(S.G("serviceError")+"\r\n"+ex.ToString());
                return;
            }

            if (!rsp)
            {
                MessageBox.Show("用户名或密码不正确!");
            }
            else
            {
                // On success four cache entries are rewritten: companyName, company (the numeric
                // id), username and password.
                if (idCM.IsSet("companyName"))
                {
                    idCM.Remove("companyName");
                }
                idCM.SetP("companyName", this.txb_login_company.Text.Trim());

                if (idCM.IsSet("company"))
                {
                    idCM.Remove("company");
                }
                idCM.SetP("company", cId);

                if (idCM.IsSet("username"))
                {
                    idCM.Remove("username");
                }
                // The stored user name joins the id and the name, e.g. cId 7 and "bob" give
                // "7:bob"; the same string becomes the client credential below.
                idCM.SetP("username", cId.ToString()+":"+this.txb_login_username.Text.Trim());

                if (idCM.IsSet("password"))
                {
                    idCM.Remove("password");
                }
                idCM.SetP("password", this.txb_login_password.Password.Trim());

                try
                {
                    // Credentials are set before MainWindow is constructed; if anything here
                    // throws, the error is only logged and the login window stays open.
                    AppClient.Credentials.UserName = cId.ToString() + ":" + this.txb_login_username.Text.Trim();
                    AppClient.Credentials.Password = this.txb_login_password.Password.Trim();
                    MainWindow main = new MainWindow();
                    main.Show();
                    this.Close();
                }
                catch (System.Exception ex)
                {
                    SysLog.LogTxt(
                    ex.InnerException
                    + "\r\n xxxxxxxxxxxxx"
                    + ex.Message
                    + "\r\n yyyyyyyyyyyy"
                    + ex.Source
                    + "\r\n zzzzzzzzzzzzz"
                    + ex.StackTrace
                    );
                }
            }
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The three expander handlers keep at most one expander open; the null checks cover a
        /// handler running before the other expander fields are assigned.
        /// </summary>
        private void exp1_Expanded(object sender, RoutedEventArgs e)
        {
            if (exp2 != null)
            {
                this.exp2.IsExpanded = false;
            }
            if (exp3 != null)
            {
                this.exp3.IsExpanded = false;
            }
        }

        private void exp2_Expanded(object sender, RoutedEventArgs e)
        {
            if (exp1 != null)
            {
                this.exp1.IsExpanded = false;
            }
            if (exp3 != null)
            {
                this.exp3.IsExpanded = false;
            }
        }

        private void exp3_Expanded(object sender, RoutedEventArgs e)
        {
            if (exp2 != null)
            {
                this.exp2.IsExpanded = false;
            }
            if (exp1 != null)
            {
                this.exp1.IsExpanded = false;
            }
        }
    }


    public partial class ExportData : MetroWindow
    {
        /// <summary>
        /// Search conditions passed in by the caller and used unchanged for the export query.
        /// </summary>
        private List<SearchCondition> lsc;
        private int pageId;
        private int cateId;
        private CyvaVel.WcfClient.ClientCore.Service.CooItemServiceFactory cisf;
        private ICooCacheManager idCM;
        private String fname;
        /// <summary>
        /// Maps each column's display name to its pattern ID; filled by Bind, and a repeated name
        /// would make Add throw.
        /// </summary>
        private Dictionary<String, int> mapping;
        private int searchPageId;
        private List<CooItemPatternDTO> searchPats;

        /// <summary>
        /// The parameterless constructor neither creates the services nor runs Bind, so mapping and
        /// the other fields stay null.
        /// </summary>
        public ExportData()
        {
            this.InitializeComponent();
        }

        public ExportData(List<SearchCondition> search, int pId, int cId, int searchPid, List<CooItemPatternDTO> sPats)
        {
            this.InitializeComponent();
            this.cisf = new CyvaVel.WcfClient.ClientCore.Service.CooItemServiceFactory();
            this.idCM = new IsolatedCacheManager();
            this.lsc = search;
            this.pageId = pId;
            this.cateId = cId;
            this.searchPageId = searchPid;
            this.searchPats = sPats;
            this.Bind();
            this.fname = String.Empty;
            this.LoadingGif.Visibility = Visibility.Hidden;
        }

        protected void Bind()
        {
            // If pageId is not among the category's cached pages, Bind returns early, leaving
            // mapping null and cols without items.
            List<CooPageDTO> mylp = CacheDataService.listCooPageDTOs(this.cateId);
            mylp = mylp.Where(x => x.ID == this.pageId).ToList();
            if (mylp.Count == 0)
            {
                return;
            }

            List<CooPageElementDTO> mylpp = CacheDataService.listCooPageElementDTOs(this.cateId);
            mylpp = mylpp.Where(x => x.pageId == this.pageId).ToList();

            List<CooItemPatternDTO> lit = CacheDataService.listPatternDTOs(this.cateId);
            // The join follows element order and yields one pattern per matching element, so two
            // elements with the same patternId give a repeated name.
            List<CooItemPatternDTO> liit = (from c in mylpp
                                            join d in lit on
                                            c.patternId equals d.ID
                                            select d).ToList();

           liit = CacheDataService.allowElements(liit, this.cateId);


           List<String> lists = new List<String>();
           mapping = new Dictionary<String, int>();
            foreach(CooItemPatternDTO x in liit){
                mapping.Add(x.pName, x.ID);
                lists.Add(x.pName);
            }
            // The placeholder "请选择" is added last and selected; it is not in mapping and
            // asynExport skips it.
            lists.Add("请选择");
            cols.ItemsSource = lists;
            cols.SelectedValue = "请选择";
        }

        /// <summary>
        /// The worker only sleeps 300 ms, during which the loading image shown below can render;
        /// the function itself is queued onto the UI thread, so it may read controls such as cols.
        /// </summary>
        protected void RunAsync(Action function)
        {
            BackgroundWorker test = new BackgroundWorker();
            test.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                this.LoadingGif.Visibility = Visibility.Hidden;
            };

            test.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    function.Invoke();
                }));
            };

            this.LoadingGif.Visibility = Visibility.Visible;
            test.RunWorkerAsync();
        }


        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until a column selection exists.
            if (String.IsNullOrWhiteSpace(cols.SelectedValue))
            {
                return;
            }
            var dialog = new Microsoft.Win32.SaveFileDialog();
            // The default file name is the current time formatted by the culture with every
            // non-digit removed.
            dialog.FileName = Regex.Replace(DateTime.Now.ToString(), @"\D", "");
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = "Excel Files|*.xls;*.xlsx;*.xlsm|data documents (.csv)|*.csv";
            var result = dialog.ShowDialog();
            // GetValueOrDefault is true only when the user confirmed the dialog.
            if (result.GetValueOrDefault() && result != null)
            {
                this.fname = dialog.FileName;
                RunAsync(asynExport);
            }
        }

        private void asynExport()
        {
            if (String.IsNullOrWhiteSpace(fname))
            {
                fname = Regex.Replace(DateTime.Now.ToString(), @"\D", "");
            }
            List<CooItemPatternDTO> fpats = CacheDataService.listPatternDTOs(this.cateId);
            List<int> pids = new List<int>();
            // The selection is a comma-separated list of names, as selectAll builds it; any name
            // missing from mapping makes the indexer throw.
            String[] sels = cols.SelectedValue.Split(','); 
            foreach (string x in sels)
            {
                if (x != "请选择")
                {
                    pids.Add(mapping[x]);
                }
                
            }
            // Chosen columns are ordered by pattern ID, not by selection order.
            List<CooItemPatternDTO> lpats = fpats.Where(x => pids.Contains(x.ID)).OrderBy(x => x.ID).ToList();

            Dictionary<String, List<String>> dict = new Dictionary<string, List<string>>();
            // Rows come back as strings in listItems, laid out in the search page's columns.
            DynamicPage mydp = this.cisf.Instance.ListCooItem2(this.lsc, this.cateId, 0, 3000, out dict, this.searchPageId, new Dictionary<int, List<SearchCondition>>());
            List<Object> objLists = new List<Object>();
            // Rows come in the search page's columns (searchPats); each is copied into a row of the
            // chosen columns (lpats) that the search page holds, and lpats is exported.
            lpats = lpats.Where(x => this.searchPats.Any(p => p.ID == x.ID)).ToList();
            // The row type is named after the column count plus three; e.g. two columns load
            // "CyvaVel.Core.StupidDynamic_5" from CyvaVel.Core, and a missing type throws.
            Type lt = Type.GetType("CyvaVel.Core.StupidDynamic_" + (lpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            foreach(String x in mydp.listItems){
                // full exposes properties v0, v1, … in searchPats order.
                object full = S.MakeStupid(x, this.searchPats);
                object line = Activator.CreateInstance(lt);
                for (int j = 0; j < lpats.Count; j++)
                {
                    // Example: searchPats IDs [4, 9, 12] and lpats IDs [9, 12] give k = 1 then 2,
                    // so line.v0 = full.v1 and line.v1 = full.v2.
                    int k = this.searchPats.FindIndex(p => p.ID == lpats[j].ID);
                    lt.GetProperty("v" + j).SetValue(line, full.GetType().GetProperty("v" + k).GetValue(full, null), null);
                }
                objLists.Add(line);
            }
            // With no rows nothing is written, no message is shown and the window stays open.
            if (objLists.Count == 0) return;
            ExcelExport export = new ExcelExport();
            export.ExportDynamicList(objLists, lpats, this.fname);
            MessageBox.Show("已导出!");
            this.Close();

        }

        /// <summary>
        /// Joins every mapped name with commas, e.g. keys A and B give "A,B"; the placeholder is
        /// never included.
        /// </summary>
        private void selectAll_Click(object sender, RoutedEventArgs e)
        {
            String strs = String.Empty;
            foreach (String key in mapping.Keys)
            {
                strs += key + ",";
            }
            strs = strs.Trim(new char[] { ',' });
            cols.SelectedValue = strs;
        }

    }
}
