/*
 * Acts as the script-callable bridge between the page in a PopWindow's embedded browser and the
 * desktop client, letting the page open file, user-picker and HTML-editor dialogs and then calling
 * the page's JavaScript functions with the results. The constructor copies the window's page,
 * item, category and pattern state and builds the attachment collections: currentAttList for
 * multi-file fields and listAttD for one attachment per picture pattern, keyed by pattern ID.
 * Upload methods send chosen files through the file service factory, record the returned
 * attachment in one of those collections, and hand HTML list items back to the page. The user and
 * editor dialogs answer through event handlers that push values back into the field named "__c"
 * plus the pattern ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CyvaVel.WcfCommon.DTO;
using System.IO;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    public partial class PopWindowScriptingHelper : BaseScriptingHelper
    {
        /// <summary>
        /// The owning popup window; every callback into the page goes through its mainBrowser, and
        /// the constructor reads its state.
        /// </summary>
        private PopWindow mExternalWPF;
        public PopWindowScriptingHelper(PopWindow w)
        {
            this.mExternalWPF = w;
            this.wb = w.mainBrowser;

            this.pageId = w.pageId;
            this.itemId = w.itemId;
            this.cateId = w.cateId;
            // Sorted by ID, so the picture attachments are read and stored in ascending pattern ID
            // order.
            this.subpats = w.subpats.OrderBy(x => x.ID).ToList();
            this.outViewJoins = w.outViewJoins;
            this.patternMapping = w.patternMapping;
            this.currentItem = w.currentItem;
            this.currentAttList = new List<AttachmentDTO>();
            this.listAttD = new Dictionary<int, AttachmentDTO>();
            this.listAttDoriginal = new Dictionary<int, AttachmentDTO>();
            this.listJoins = new List<CooItemJoinDTO>();
            this.listJoinsOriginal = new List<CooItemJoinDTO>();

            ICooCacheManager cache = new IsolatedCacheManager();
            // The cache key combines company ID and category ID, for example company 3 and
            // category 7 give "3:7:attachmentSET".
            int companyID = cache.Get<int>("company");
            var atttSET = cache.Get<Dictionary<int,int>>(companyID.ToString()+":"+this.cateId.ToString()+":attachmentSET");
            //初始化listAtt，取得一个类似类似currentItem中遗留的附件的数组
            for (int i = 0; i < this.subpats.Count; i++)
            {
                if (this.subpats[i].pTypeId == ConstValue.PatternType.Picture && this.subpats[i].pTypeId != null)
                {
                    // The dynamic type name depends on the pattern count plus three, for example 7
                    // patterns give "CyvaVel.Core.StupidDynamic_10". Passing true makes a missing
                    // type throw instead of returning null.
                    Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3) + ",CyvaVel.Core", true);
                    var dobject = Activator.CreateInstance(type);
                    // Uses the property info of the created type to read property "v" plus the
                    // mapped column of the pattern from currentItem, so currentItem must expose
                    // that property; a mapping of 4 reads "v4".
                    AttachmentDTO tmp = (AttachmentDTO)dobject.GetType().GetProperty("v" + patternMapping[subpats[i].ID]).GetValue(currentItem, null);
                    this.listAttD.Add(this.subpats[i].ID, tmp);
                }
            }
            // Deep copy taken before any upload in this helper, so later replacements in listAttD
            // leave this snapshot unchanged.
            this.listAttDoriginal = S.DeepClone<Dictionary<int, AttachmentDTO>>(this.listAttD);
            // Assigns the context's own list, so changes made through listJoins also show in
            // mExternalWPF.Context.outJoins; the deep clone on the next line is the independent
            // copy.
            this.listJoins = this.mExternalWPF.Context.outJoins;
            this.listJoinsOriginal = S.DeepClone<List<CooItemJoinDTO>>(this.listJoins);

            // Starts from the attachments that GetPatternObject10 reads from the item, then adds
            // the picture attachments so GetFile can find either kind by ID.
            this.currentAttList = S.GetPatternObject10(w.currentItem, this.subpats, 10, patternMapping);
            foreach (var item in this.listAttD)
            {
                currentAttList.Add(item.Value);
            }
            this.cisf = new CooItemServiceFactory();
            this.cfilef = new CooFileServiceFactory();
        }
        
        /// <summary>
        /// Shows the given text in a message box, which lets page script display a value on the
        /// desktop.
        /// </summary>
        public void InvokeMeFromJavascript(string jsscript)
        {
            System.Windows.MessageBox.Show(jsscript);
        }
        /// <summary>
        /// Reads the browser's current DOM through mshtml and opens its full outer HTML in a
        /// ShowEditor window.
        /// </summary>
        public void Html()
        {
            mshtml.HTMLDocument doc = (mshtml.HTMLDocument)mExternalWPF.mainBrowser.Document;
            string html = doc.documentElement.outerHTML;
            ShowEditor se = new ShowEditor(html);
            se.Show();
        }
        public void CloseWindow()
        {
            mExternalWPF.Close();
        }
        /// <summary>
        /// Downloads a known attachment: s must be an integer string matching an ID in
        /// currentAttList, otherwise nothing happens; the save dialog proposes the stored file
        /// name.
        /// </summary>
        public void GetFile(string s)
        {
            if (!s.IsInt())
            {
                return;
            }
            int ID = Convert.ToInt32(s);
            if (this.currentAttList.Any(x => x.ID == ID))
            {
                var dto = this.currentAttList.Find(x => x.ID == ID);
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.FileName = dto.Filename;

                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    string pathSave = saveFileDialog.FileName;
                    // The remote stream comes from the file service by the attachment's server
                    // path and is copied to a file that FileMode.Create creates or overwrites.
                    Stream remoteStream = cfilef.Instance.GetFile(dto.FilePath);
                    using (FileStream fs = new FileStream(pathSave, FileMode.Create))
                    {
                        remoteStream.CopyTo(fs);
                    }
                }
            }
         
        }

        /// <summary>
        /// Uploads one or more files for a multi-attachment field; patternID must contain "__c"
        /// followed by digits, as in "__c12", or the call returns without opening a dialog.
        /// </summary>
        public void OpenDlg(string patternID)
        {
            if (string.IsNullOrWhiteSpace(patternID))
            {
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(patternID, "__c(\\d+)"))
            {
                return;
            }
            var originalPatternID = patternID;
            // Removes every non-digit, so "__c12" becomes "12".
            patternID = System.Text.RegularExpressions.Regex.Replace(patternID, "\\D", "");
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            
            
            bool? result = openFileDialog.ShowDialog();
            string html = string.Empty, str_atts_id = string.Empty;
            if (result == true)
            {

                foreach (string file in openFileDialog.FileNames)
                {
                    if (System.IO.File.Exists(file))
                    {

                        // Keeps the text after the last slash or backslash, so "C:\docs\a.png"
                        // becomes "a.png", which is sent as the virtual path.
                        string path = System.Text.RegularExpressions.Regex.Match(file, @"[^\/\\]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
                        bool img = cs.CheckImg(file);
                        using (Stream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // Files over 200000000 bytes are not uploaded; a message is shown and
                            // the loop goes on with the next file.
                            if (fileStream.Length > 200000000)
                            {
                                System.Windows.MessageBox.Show("文件超出限制");
                            }
                            else
                            {
                                // The upload carries item and category 0 and streams the open
                                // file; the using block keeps the stream open until PutFile
                                // returns.
                                FileUploadMessage fileMSG = new FileUploadMessage
                                {
                                    VirtualPath = path,
                                    itemId = 0,
                                    cateId = 0,
                                    DataStream = fileStream
                                };

                                FileUploadMessageReturn rtFileMSG= cfilef.Instance.PutFile(fileMSG);

                                // Adding the returned attachment here is what lets GetFile
                                // download it later in this session.
                                currentAttList.Add(rtFileMSG.attach);
                                str_atts_id += "," + rtFileMSG.attach.ID;
                                // A null ContentSize is shown as size 0.
                                int fileSize = (rtFileMSG.attach.ContentSize == null) ? 0 : (int)rtFileMSG.attach.ContentSize;

                                string str_window = string.Empty;
                                if (img)
                                {
                                    string str_img = S.GetFileServerPath() + rtFileMSG.attach.FilePath.Replace('\\', '/');
                                    // Inserts "100/" before the last path segment to point at the
                                    // thumbnail, for example "files/ab/a.png" becomes
                                    // "files/ab/100/a.png".
                                    str_img = System.Text.RegularExpressions.Regex.Replace(str_img, "([^\\\\\\/]+$)", "100/${1}");
                                    str_window = "<img  src=\"" + System.Net.WebUtility.HtmlEncode(str_img) + "\" /><br/>";
                                }
                                else
                                {
                                    str_window = System.Net.WebUtility.HtmlEncode(rtFileMSG.attach.Filename);
                                }

                                // Each item carries the attachment ID for the page's showFiles and
                                // delFile handlers; the delete link passes "__" followed by the
                                // digits only, for example "__12".
                                html += "<li tag=\"" + rtFileMSG.attach.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + rtFileMSG.attach.ID + ")\"  >" + str_window + "(" + cs.fileZise(fileSize) + ")</a> <a href=\"#\" onclick=\"delFile('" + rtFileMSG.attach.ID + "','__"+patternID+"')\"  >删除</a></li>";
                            }
                        }
                    }
                    
                }
                
                
                // Called once after the loop with all items joined; if every file was skipped the
                // page still gets an empty string.
                mExternalWPF.mainBrowser.InvokeScript("setAttsAppend", new Object[] { html, originalPatternID });
            }
        }

        /// <summary>
        /// Opens a non-modal user picker for a pattern whose ID is the first digit run in ename,
        /// for example "__c15" gives 15; it returns quietly when there are no digits or the cached
        /// pattern list has no such ID.
        /// </summary>
        public void selectUsers(string ename)
        {
            if (string.IsNullOrWhiteSpace(ename))
            {
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(ename, @"\d+"))
            {
                return;
            }
            var pats = CacheDataService.listPatternDTOs().Where(x => x.ID == Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ename, @"\d+").Value)).ToList();
            if (pats.Count == 0)
            {
                return;
            }
            UserSelection uss = new UserSelection(pats[0]);
            uss.userEvent += new EventHandler<UserEventArgs>(uss_userEvent);
            // Show returns at once, so the chosen users reach the page later through
            // uss_userEvent.
            uss.Show();
        }

        /// <summary>
        /// Same lookup as selectUsers, but the result goes through us_userEvent, which keeps only
        /// one user.
        /// </summary>
        public void selectSingleUser(string ename)
        {
            if (string.IsNullOrWhiteSpace(ename))
            {
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(ename, @"\d+"))
            {
                return;
            }
            var pats = CacheDataService.listPatternDTOs().Where(x => x.ID == Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ename, @"\d+").Value)).ToList();
            if (pats.Count == 0)
            {
                return;
            }
            UserSelection us = new UserSelection(pats[0]);
            us.userEvent += new EventHandler<UserEventArgs>(us_userEvent);
            us.Show();
        }
        /// <summary>
        /// No selection is sent as the empty GUID string, and a comma-separated list is cut to its
        /// first entry, so "a,b,c" sends "a".
        /// </summary>
        void us_userEvent(object sender, UserEventArgs e)
        {
            string str_userIDs=e.Users;
            if (string.IsNullOrWhiteSpace(str_userIDs))
            {
                str_userIDs = (Guid.Empty).ToString();
            }
            if (str_userIDs.Contains(","))
            {
                str_userIDs = str_userIDs.Split(new char[] { ',' })[0];
            }
            mExternalWPF.mainBrowser.InvokeScript("setVal", new Object[] { str_userIDs, "__c" + e.Pat.ID });
        }

        /// <summary>
        /// Sends the whole comma-separated list to the page's setUsers, or the empty GUID string
        /// when nothing was chosen.
        /// </summary>
        void uss_userEvent(object sender, UserEventArgs e)
        {
            string str_userIDs = e.Users;
            if (string.IsNullOrWhiteSpace(str_userIDs))
            {
                str_userIDs = (Guid.Empty).ToString();
            }
            mExternalWPF.mainBrowser.InvokeScript("setUsers", new Object[] { str_userIDs, "__c" + e.Pat.ID });
        }

        /// <summary>
        /// Opens a modal HTML editor for a text field; patternId must be an integer string and
        /// cateId nonzero, and the pattern must be in the category's cached list.
        /// </summary>
        public void OpenTextarea(string value, string patternId)
        {
            if (!patternId.IsInt() || this.cateId == 0)
            {
                return;
            }
            var ipatternId = Convert.ToInt32(patternId);
            var pats = CacheDataService.listPatternDTOs(this.cateId);
            pats = pats.Where(x => x.ID == ipatternId).ToList();
            if (pats.Count > 0)
            {
                CooHtmlEditor che = new CooHtmlEditor(value, pats[0]);
                che.contentEvent += che_contentEvent;
                // ShowDialog blocks until the editor closes; the edited content reaches the page
                // through che_contentEvent.
                che.ShowDialog();

            }


        }

        /// <summary>
        /// Writes the editor's data into the page field "__c" plus the pattern ID via
        /// setHtmlContent.
        /// </summary>
        void che_contentEvent(object sender, ContentEventArgs e)
        {
            mExternalWPF.mainBrowser.InvokeScript("setHtmlContent", new Object[] { "__c" + e.Cpat.ID, e.Data });
        }

        /// <summary>
        /// Uploads a single file for a one-attachment field, using the same "__c" digits check and
        /// digit stripping as OpenDlg.
        /// </summary>
        public void OpenDlgSingle(string patternID)
        {
            string originalPatternId = string.Empty;
            originalPatternId = patternID;
            if (string.IsNullOrWhiteSpace(patternID))
            {
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(patternID, "__c(\\d+)"))
            {
                return;
            }
            patternID= System.Text.RegularExpressions.Regex.Replace(patternID, "\\D", "");
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            bool img = false;
            bool? result = openFileDialog.ShowDialog();
            string html = string.Empty;
            if (result == true)
            {
                
                    if (System.IO.File.Exists(openFileDialog.FileName))
                    {                       
                        string path = System.Text.RegularExpressions.Regex.Match(openFileDialog.FileName, @"[^\/\\]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
                        img = cs.CheckImg(openFileDialog.FileName);
                        using (Stream fileStream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                        
                        // Over the limit, html stays empty, and setAttsSingle is still called with
                        // it.
                        if (fileStream.Length > 200000000)
                        {
                            System.Windows.MessageBox.Show("文件超出限制");
                        }
                        else
                        {
                        FileUploadMessage fileMSG = new FileUploadMessage
                        {
                            VirtualPath = path,
                            itemId = 0,
                            cateId = 0,
                            DataStream = fileStream
                        };

                        FileUploadMessageReturn rtFileMSG = cfilef.Instance.PutFile(fileMSG);
                        var intPatternID = Convert.ToInt32(patternID);
                        // A pattern holds one attachment, so a new upload replaces any existing
                        // entry for that pattern ID instead of adding a second one.
                        if (this.listAttD.Keys.Contains(intPatternID))
                        {
                            this.listAttD[intPatternID] = rtFileMSG.attach;
                        }
                        else
                        {
                            this.listAttD.Add(intPatternID, rtFileMSG.attach);
                        }


                        int fileSize = (rtFileMSG.attach.ContentSize == null) ? 0 : (int)rtFileMSG.attach.ContentSize;

                        string str_window = string.Empty;
                        if (img)
                        {
                            string str_img = S.GetFileServerPath() + rtFileMSG.attach.FilePath.Replace('\\', '/');
                            str_img = System.Text.RegularExpressions.Regex.Replace(str_img, "([^\\\\\\/]+$)", "100/${1}");
                            str_window = "<img  src=\"" + System.Net.WebUtility.HtmlEncode(str_img) + "\" /><br/>";
                        }
                        else
                        {
                            str_window = System.Net.WebUtility.HtmlEncode(rtFileMSG.attach.Filename);
                        }
                        
                        // Unlike OpenDlg, the result replaces rather than appends, and the delete
                        // link calls delFileSingle with the "__c" prefix restored, for example
                        // "__c12".
                        html = "<li tag=\""+ rtFileMSG.attach.ID +"\"> <a href=\"#\" onclick=\"showFiles(" + rtFileMSG.attach.ID + ")\"  >" + str_window + "(" + cs.fileZise(fileSize) + ")</a> <a href=\"#\" onclick=\"delFileSingle('" + rtFileMSG.attach.ID + "','__c" + patternID.ToString()  + "')\"  >删除</a></li>";
                        }
                        }

                    }
                    

                // Runs whenever the dialog was confirmed, with an empty html if the file was
                // missing or too large.
                mExternalWPF.mainBrowser.InvokeScript("setAttsSingle", new  Object[] { html, originalPatternId });
            }
        }

        /// <summary>
        /// Deletes an attachment on the server by ID; i must be an integer string, and the delete
        /// runs only when checkColumnAuth returns 2 for this pattern, item and category.
        /// </summary>
        public void delFile(string i, int patternId)
        {
            if (!i.IsInt())
            {
                return;
            }
            var pattern = CacheDataService.checkColumnAuth(patternId, this.currentItem, this.cateId, this.subpats);
            if (pattern == 2)
            {
                this.cfilef.Instance.DeleteFileByID(Convert.ToInt32(i), this.cateId);
            }
        }

    }
}
