/*
 * Backs a WPF item-creation window whose embedded browser page calls into it. Its public methods
 * take string arguments from the page and check them as integers or as __c<id> element names. They
 * then open WPF dialogs, call the file and item services, and send results back into the page
 * through InvokeScript calls such as selectSource, setVal, setAttsAppend and setAttsSingle. The
 * constructor copies page, category, browser and pattern state from the owning CreateWindow and
 * starts empty attachment and join collections that later calls fill and read. Uploads are tracked
 * in currentAttList for multi-file fields and in listAttD, keyed by pattern ID, for single-file
 * fields. CreateUpdate gathers the form data, may run a page event script over it, saves it
 * through the item service and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyvaVel.WcfCommon.DTO;

using System.IO;
using Newtonsoft.Json;
using System.Windows;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using mshtml;

using System.Security.Permissions;
using System.Runtime.InteropServices;

using Castle.MicroKernel.Handlers;
using System.ServiceModel;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// Demands full trust and is COM-visible, so COM callers can reach its public methods; each of
    /// those takes only strings and returns either nothing or a bool.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    
    public class CreateWindowScriptingHelper:BaseScriptingHelper
    {

        // WPF 窗体的组件链接
        private CreateWindow mExternalWPF;

        /// <summary>
        /// Needs a CreateWindow whose pageId, cateId, mainBrowser, subpats, outViewJoins and
        /// patternMapping are already set, because they are copied into inherited fields here;
        /// subpats is stored as a new list sorted by ID.
        /// </summary>
        public CreateWindowScriptingHelper(CreateWindow w) {

            mExternalWPF = w;
            pageId = w.pageId;
            cateId = w.cateId;
            wb = w.mainBrowser;

            subpats = w.subpats.OrderBy(x => x.ID).ToList();
            outViewJoins = w.outViewJoins;
            patternMapping = w.patternMapping;
            currentAttList = new List<AttachmentDTO>();

            // Maps a pattern ID to the one attachment currently chosen for that field;
            // OpenDlgSingle adds or replaces entries and DelFileSingle removes them.
            listAttD = new Dictionary<int, AttachmentDTO>();
            listAttDoriginal = new Dictionary<int, AttachmentDTO>();
         

            listJoins = new List<CooItemJoinDTO>();
            listJoinsOriginal = new List<CooItemJoinDTO>();

            // Join records start empty here; checkData may later remove entries from listJoins.
            listJoins= new List<CooItemJoinDTO>();
            listJoinsOriginal = listJoins.DeepClone();

           // companyId is read from the isolated cache under the key "company" as an int.
           ICooCacheManager ca = new IsolatedCacheManager();
            this.companyId = ca.Get<int>("company");

            Dictionary<int,int> clist = new Dictionary<int,int>();
             clist = ca.Get<Dictionary<int,int>>(companyId.ToString()+":"+this.cateId.ToString()+":attachmentSET");
        
          
             updateList = new Dictionary<int, List<ItemValuePair>>();
          

             // Reached through their Instance property: cisf saves items in CreateUpdate, while
             // cfilef uploads, downloads and deletes attachments.
             cisf = new CooItemServiceFactory();
             cfilef = new CooFileServiceFactory();

   
        }

         


              #region 界面控制

          /// <summary>
          /// CreateUpdate closes the same window after a successful save.
          /// </summary>
          public void CloseWindow()
           {
               mExternalWPF.Close();
           }

             #endregion
//======================================================





            #region ArchPad 支持

              public void Html()
              {
                  // Reads the live DOM of the embedded browser, so the markup includes changes
                  // made by page script since loading; it is shown in a non-modal ShowEditor
                  // window.
                  var doc = (HTMLDocument)this.mExternalWPF.mainBrowser.Document;
                  string html = doc.documentElement.outerHTML;


                  ShowEditor se = new ShowEditor(html);
                  se.Show();
              }
             #endregion

            #region 编辑窗口相关

            /// <summary>
            /// Fills a dependent drop-down: with id "3" it takes every cached status of the current
            /// category whose parentId is 3, turns each into a pair of statusName and ID text, and
            /// sends the JSON array with the target name to the page's selectSource. A non-integer
            /// id does nothing.
            /// </summary>
            public void subSelectList(string name, string id)
            {
                if(!id.IsInt())
                {
                    return;
                }
               
              

                var sAffters = CacheDataService.listStatus(cateId).Where(c => c.parentId == Convert.ToInt32(id)).ToList();

                List<ComboBoxPairs> sCombo = sAffters.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();

                string jsonStr = JsonConvert.SerializeObject(sCombo);

                mExternalWPF.mainBrowser.InvokeScript("selectSource",name,jsonStr);
            }

            /// <summary>
            /// Opens a modal CooHtmlEditor for the pattern with this ID in the current category;
            /// nothing happens when the ID is not an integer, when cateId is 0 or when the
            /// category's cached pattern list has no such ID.
            /// </summary>
            public void OpenTextarea(string value, string patternId) {

               if( !patternId.IsInt()||cateId==0)
               {
                   return;
               }
               var ipatternId = Convert.ToInt32(patternId);

                var patList = CacheDataService.listPatternDTOs(cateId);
               patList =  patList.Where(x => x.ID == ipatternId).ToList();
               if(patList.Count>0)
               {
                  CooHtmlEditor che=new CooHtmlEditor(value, patList[0]);
                  // The edited result comes back through contentEvent and is written into the page
                  // by che_contentEvent.
                  che.contentEvent+=new EventHandler<ContentEventArgs>(che_contentEvent);
                   che.ShowDialog();
               }

            }

            /// <summary>
            /// Element names follow the __c&lt;pattern ID&gt; form, so content for pattern 5 goes
            /// to __c5 through the page's setHtmlContent.
            /// </summary>
            void che_contentEvent(object sender, ContentEventArgs e)
            {
                mExternalWPF.mainBrowser.InvokeScript("setHtmlContent", string.Format("__c{0}", e.Cpat.ID), e.Data);

            }


             #endregion

            #region 文件管理


                /// <summary>
                /// Downloads an attachment whose ID is in currentAttList, so only files uploaded
                /// through OpenDlg in this window are served. The save dialog proposes the
                /// attachment's Filename, and the stream for its FilePath is copied into the chosen
                /// file. FileMode.Create overwrites an existing file; cancelling the dialog does
                /// nothing.
                /// </summary>
                public void GetFile(string s)
                {

                    if (!s.IsInt())
                    {
                        return;
                    }
                    var i = Convert.ToInt32(s);

                    if (currentAttList.Any(x => x.ID == i))
                    {
                        var a = currentAttList.Find(x => x.ID == i);
                        SaveFileDialog dialog = new SaveFileDialog();

                        dialog.FileName = a.Filename;

                        bool? r = dialog.ShowDialog();

                        if (r == true)
                        {
                            string fileName = dialog.FileName;

                               Stream fileStream = cfilef.Instance.GetFile(a.FilePath);

                           
                            using (FileStream fs = new FileStream(fileName, FileMode.Create))
                            {

                                fileStream.CopyTo(fs);
                            }
                        }
                    }
                    }
                



                /// <summary>
                /// Deletes a multi-file attachment on the server, then drops it from
                /// currentAttList; IDs not in that list are ignored.
                /// </summary>
                public void delFile(string i) {
                   


                    if(!i.IsInt())
                    {
                        return;
                    }
                  
                    if (currentAttList.Any(x=>x.ID==Convert.ToInt32(i)))
                    {

                        cfilef.Instance.DeleteFileByID(Convert.ToInt32(i),cateId);
                        var a = currentAttList.Find(x => x.ID == Convert.ToInt32(i));
                        currentAttList.Remove(a);
                    }
                        
                
                }
                /// <summary>
                /// The patternId decides whether anything happens: the server delete for attachment
                /// i runs only when listAttD holds an entry for that pattern, and that entry is
                /// removed first. Both arguments must be integer text.
                /// </summary>
                public void DelFileSingle(string i, string patternId) 
                {
                    if(!i.IsInt()||!patternId.IsInt())
                    {
                        return;
                    }
                    var attId = Convert.ToInt32(i);
                    var pId = Convert.ToInt32(patternId);

                    if (listAttD.Keys.Contains(pId))
                    {
                        listAttD.Remove(pId);
                        cfilef.Instance.DeleteFileByID(Convert.ToInt32(i),cateId);
                    } 
                }

     
            #endregion

            #region 用户选择

                /// <summary>
                /// The pattern ID is the first run of digits in ename, so "__c12" gives 12. It is
                /// looked up in the full cached pattern list, not only the current category's. The
                /// match goes to a non-modal UserSelection whose result is handled by
                /// uss_userEvent; names without digits or without a matching pattern are ignored.
                /// </summary>
                public void selectUsers(string ename)
                {
                    if(string.IsNullOrWhiteSpace(ename))
                    {
                        return;
                    }
                    if (!Regex.IsMatch(ename, @"\d+"))
                    {
                        return;
                    }

                  var pats =CacheDataService.listPatternDTOs().Where(x => x.ID == Convert.ToInt32(Regex.Match(ename, @"\d+").Value)).ToList();

                  if (pats.Count == 0)
                   {
                       return;
                   }
                  UserSelection uss = new UserSelection(pats[0]);
                  uss.userEvent += new EventHandler<UserEventArgs>(uss_userEvent);
                       uss.Show();
                }

                /// <summary>
                /// Same lookup as selectUsers, but the result goes to us_userEvent, which keeps
                /// only one user.
                /// </summary>
                public void selectSingleUser(string ename)
                {
                    if (string.IsNullOrWhiteSpace(ename))
                    {
                        return;
                    }
                    if (!Regex.IsMatch(ename, @"\d+"))
                    {
                        return;
                    }

                   var   pats = CacheDataService.listPatternDTOs().Where(x => x.ID == Convert.ToInt32(Regex.Match(ename, @"\d+").Value)).ToList();

                    if (pats.Count == 0)
                    {
                        return;
                    }
                    UserSelection us = new UserSelection(pats[0]);
                 
                    us.userEvent += new EventHandler<UserEventArgs>(us_userEvent);
                    us.Show();
                }



        /// <summary>
        /// Sends one user to the page's setVal: from "a,b" only "a" is kept, and an empty selection
        /// is replaced by the text of Guid.Empty.
        /// </summary>
        void us_userEvent(object sender, UserEventArgs e)
        {
            string s = e.Users;
            if(string.IsNullOrWhiteSpace(s))
            {
                s = Guid.Empty.ToString();
            }
            if(s.Contains(","))
            {
                s = s.Split(',')[0];
            }
        
            mExternalWPF.mainBrowser.InvokeScript("setVal", s,string.Format("__c{0}",e.Pat.ID));
        }

        /// <summary>
        /// Passes the whole user string, commas included, to the page's setUsers; an empty
        /// selection is replaced by Guid.Empty text as in us_userEvent.
        /// </summary>
        void uss_userEvent(object sender, UserEventArgs e)
        {

            string s = e.Users;
            if (string.IsNullOrWhiteSpace(s))
            {
                s = Guid.Empty.ToString();
            }


            mExternalWPF.mainBrowser.InvokeScript("setUsers", s, string.Format("__c{0}", e.Pat.ID));
        }


                public bool checkDataId(string id, string cateId)
                {
                       return true;
                }


              /// <summary>
              /// Returns false when id is neither blank nor integer text, or when cateId is blank
              /// or not integer text, and true otherwise. Here cateId is the parameter, not the
              /// field of the same name. When that category has a Join pattern and id is blank, the
              /// first listJoins entry for that join category is removed.
              /// </summary>
              public bool checkData(string id, string cateId)
                {
                  
                  var r=  true;
                    if(!string.IsNullOrWhiteSpace(id)&&!id.IsInt())
                    {
                        return false;
                    }
                    if(string.IsNullOrWhiteSpace(cateId)||!cateId.IsInt())
                    {
                        return false;
                    }
                    var icateId=Convert.ToInt32(cateId);

                    var patList = CacheDataService.listPatternDTOs(icateId);
              
                    var cps = patList.Where(x => (x.pTypeId == ConstValue.PatternType.Join)).ToList();
                   if(cps.Count>0)
                   {
                       
                       var joinList = listJoins.Where(x => x.joinCategoryId == icateId).ToList();
                       if(joinList.Count>0)
                       {
                            if(string.IsNullOrWhiteSpace(id))
                            {
                                 listJoins.Remove(joinList[0]);
                            }
                       }

                   }
                   return r;
                 

                }


              

          public void OpenDlg(string patternID)
            {
                string originalPattern = string.Empty;

                originalPattern = patternID;

               

                // Only names containing __c followed by digits are accepted. Every non-digit is
                // then stripped, so "__c12" becomes "12", while originalPattern keeps "__c12" for
                // the final setAttsAppend call.
                if (string.IsNullOrWhiteSpace(patternID)||!Regex.IsMatch(patternID,@"__c(\d+)"))
                {
                    return;
                }

              

                patternID = Regex.Replace(patternID, @"\D", "");

                // Several files may be picked; each is uploaded separately and their list items
                // are joined into one HTML fragment.
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Multiselect = true;
                string att = string.Empty;
                string liStr = string.Empty;
                if (ofd.ShowDialog() == true)
                {
                    foreach (var attPath in ofd.FileNames)
                    {
                        if (File.Exists(attPath))
                        {

                              var originalFileName = Regex.Match(attPath, @"[^\/\\]+$", RegexOptions.IgnoreCase).Value;
                            var isImg=cs.CheckImg(attPath);

                            // FileShare.ReadWrite allows reading a file that another program still
                            // has open for writing.
                            using (Stream fileStream = new FileStream(attPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {

                         // Files over 200000000 bytes are reported and skipped, and the remaining
                         // selected files are still processed.
                         if(fileStream.Length>200000000)
                         {
                             System.Windows.MessageBox.Show("文件超出限制");
                         }
                         else
                         {
                             // Uploaded with itemId and cateId 0; the returned attachment goes
                             // into currentAttList, which is what GetFile and delFile check.
                             var r = cfilef.Instance.PutFile(new FileUploadMessage() {
                             
                                   VirtualPath = originalFileName, 
                                   itemId =0,
                                   cateId = 0,
                                   DataStream=fileStream
                           
                           
                           });

                            currentAttList.Add(r.attach);

                            att = att+","+r.attach.ID;

                            var contentSize = r.attach.ContentSize == null ? 0 : r.attach.ContentSize.Value;
                            int globleSize =contentSize;


                            var relativeFile = string.Empty;

                            // For an image, a FilePath of a\b\x.png becomes a/b/x.png after the
                            // file server path, and the regex inserts 100/ before the last
                            // segment, giving .../a/b/100/x.png.
                            if(isImg)
                            {
                                var imgPath = S.GetFileServerPath()+r.attach.FilePath.Replace('\\','/');

                                imgPath = Regex.Replace(imgPath, @"([^\\\/]+$)", "100/${1}");
                                relativeFile = "<img  src=\"" + System.Net.WebUtility.HtmlEncode(imgPath)+ "\" /><br/>";
                            }
                            else
                            {
                                relativeFile = System.Net.WebUtility.HtmlEncode(r.attach.Filename);
                            }

                            // Each item carries the attachment ID in its tag attribute and links
                            // to the page's showFiles and delFile; names and paths are
                            // HTML-encoded, and the size text uses ContentSize, or 0 when it is
                            // missing.
                            liStr = liStr + "<li tag=\"" + r.attach.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + r.attach.ID + ")\"  >" + relativeFile + "(" + cs.fileZise(globleSize) + ")</a> <a href=\"#\" onclick=\"delFile('" + r.attach.ID + "','__"+patternID+"')\"  >删除</a></li>";
                            }
                            }

                        }
                    }
                    // Runs once after the loop, even when every file was skipped, in which case
                    // liStr is empty.
                    mExternalWPF.mainBrowser.InvokeScript("setAttsAppend", liStr, originalPattern);
                }

            }

             /// <summary>
             /// jsonStr is the form as a JSON array of ComboBoxPairs. relatedSTR is a JSON array of
             /// objects, each holding a key, which is a category eName, and a value that is one
             /// related record's list of pairs.
             /// </summary>
             public void CreateUpdate(string jsonStr,string relatedSTR)
             {
               

                        var cList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CyvaVel.WcfCommon.DTO.ComboBoxPairs>>(jsonStr);

                        var relateDefine = new[] { new { key = string.Empty, value = new List<ComboBoxPairs>()} };

                       var relatedList= Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(relatedSTR, relateDefine);

                         var clientItem = makeClientItem(cList, cateId);
                            clientItem.relatedList = new List<ListItemValuePair>();

                            // _sys_rid holds the ID of a linked record; its value is read after
                            // trimming double-quote characters, so 42 wrapped in quotes is read as
                            // 42.
                            var joinIds = cList.Where(x => x._Key == "_sys_rid").ToList();

                        if (joinIds.Count > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(joinIds[0]._Value.Trim('"')))
                            {
                                if(Convert.ToInt32(joinIds[0]._Value.Trim('"'))>0)
                                {
                                    var cateList = CacheDataService.listCategory();
                                    // The join record is added only when the current category has
                                    // a parentId above 0; that parent becomes joinCategoryId and
                                    // the trimmed _sys_rid text becomes joinId.
                                    var jcate= cateList.Where(x => (x.ID == cateId &&( x.parentId.HasValue&&x.parentId>0))).ToList();
                                    if(jcate.Count>0)
                                    {
                                        var joinMulti = new CooItemJoinMultiDTO();
                                        joinMulti.baseCategoryId = cateId;
                                        joinMulti.joinCategoryId = jcate[0].parentId.Value;
                                        joinMulti.joinId = joinIds[0]._Value.Trim('"');

                                        var cJoin = new ItemValuePair();
                                        cJoin.ptyeId = ConstValue.PatternType.Join;
                                        cJoin.value = joinMulti;

                                        clientItem.list.Add(cJoin);
                                    }
                                }
                            }
                        }

                        var cateList2 = CacheDataService.listCategory();
                       if(relatedList.Count()>0)
                       {
                          // Records are grouped by key: for key A with two value lists and key B
                          // with one, three related items are built, each against the category
                          // whose eName equals its key.
                          var keys= relatedList.Select(x=>x.key).Distinct().ToList();

                          foreach (var j in keys)
                          {

                              var rl = relatedList.Where(x => x.key == j).Select(y => y.value).ToList();
                             
                              var iCateId = cateList2.Find(x => x.eName == j).ID;
                              
                              foreach(var k in rl)
                              {
                                  var rClient=makeClientItem(k, iCateId);
                                  clientItem.relatedList.Add(rClient);
                              }




                          }
                       }




                                   // This check runs after the related items are built and looks
                                   // only at the main item's own list.
                                   if (clientItem.list.Count == 0)
                                   {
                                       System.Windows.MessageBox.Show("空数据");
                                       return;
                                   }


                                   List<ListItemValuePair> clientItemList = new List<ListItemValuePair>();
                                   clientItemList.Add(clientItem);


                                   //过程插入

                                   string proset = string.Empty;





                                   var events = CacheDataService.listCooPageEvenDTOs();

                                   var cooPages = CacheDataService.listCooPageDTOs(cateId);

                                   // Pairs each page event with each of this category's pages and
                                   // keeps the events whose pageId is the current pageId, and only
                                   // when that page is in the category's list; only the first
                                   // match's eventSource is run.
                                   var cpe = events.SelectMany(c => cooPages, (c, d) => new { c, d }).Where(a => (a.c.pageId == a.d.ID && a.d.ID == pageId)).Select(a => a.c).ToList();



                                   if (cpe.Count > 0)
                                   {
                                       var prcs = cpe[0].eventSource;
                                       var clientItemListSTR = Newtonsoft.Json.JsonConvert.SerializeObject(clientItemList);
                                       // DateTime.Now.ToString() formats the time in the current
                                       // culture.
                                       JsFile.Instance.setSystemParameter("__currentTime", DateTime.Now.ToString());

                                       // Reuses the same quote-trimmed _sys_rid value that was
                                       // read when building the join record, empty without one.
                                       JsFile.Instance.setSystemParameter("__relatedId",
                                           joinIds.Count > 0 ? joinIds[0]._Value.Trim('"') : string.Empty);

                                       // The script gets the serialized item list and returns JSON
                                       // that replaces clientItemList, so it can change any value
                                       // before the save.
                                       var rclient = JsFile.Instance.InjectMethod(clientItemListSTR,prcs);

                                       clientItemList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ListItemValuePair>>(rclient);


                                       // After the JSON round trip, Join and Tag values come back
                                       // without their DTO type. They are read again as
                                       // CooItemJoinMultiDTO and CooTagNormalDTO, for main and
                                       // related items alike, while other values stay as
                                       // deserialized.
                                       foreach (var li in clientItemList)
                                       {

                                           foreach (var j in li.list)
                                           {
                                               if (j.ptyeId == ConstValue.PatternType.Join)
                                               {
                                                   var cs = j.value.ToString();
                                                   j.value = Newtonsoft.Json.JsonConvert.DeserializeObject<CooItemJoinMultiDTO>(cs);
                                               }

                                               if (j.ptyeId == ConstValue.PatternType.Tag)
                                               {
                                                   var cs = j.value.ToString();
                                                   j.value = Newtonsoft.Json.JsonConvert.DeserializeObject<CooTagNormalDTO>(cs);
                                               }
                                           }
                                           foreach (var k in li.relatedList)
                                           {
                                               foreach (var j in k.list)
                                               {
                                                   if (j.ptyeId == ConstValue.PatternType.Join)
                                                   {
                                                       var cs = j.value.ToString();
                                                       j.value = Newtonsoft.Json.JsonConvert.DeserializeObject<CooItemJoinMultiDTO>(cs);
                                                   }

                                                   if (j.ptyeId == ConstValue.PatternType.Tag)
                                                   {
                                                       var cs = j.value.ToString();
                                                       j.value = Newtonsoft.Json.JsonConvert.DeserializeObject<CooTagNormalDTO>(cs);
                                                   }
                                               }
                                           }
                                       }
                                   }
                                 


                                   // The save runs whether or not an event script ran, and the
                                   // window closes after the confirmation message.
                                   cisf.Instance.updateCreateItem(clientItemList,pageId);
                                   System.Windows.MessageBox.Show("已创建!");
                                   mExternalWPF.Close();
                                   return;
                    
             }





                    /// <summary>
                    /// Single-file form of OpenDlg: the uploaded file is stored in listAttD under
                    /// the pattern ID instead of currentAttList, and the page gets one list item
                    /// through setAttsSingle.
                    /// </summary>
                    public void OpenDlgSingle(string patternID)
                    {
                        var originalPattern = string.Empty;
                        originalPattern = patternID;

                        if (string.IsNullOrWhiteSpace(patternID) || !Regex.IsMatch(patternID, @"__c(\d+)"))
                        {
                            return;
                        }
                         patternID = Regex.Replace(patternID, @"\D", "");

                        OpenFileDialog ofd = new OpenFileDialog();
                        var isImg=false;
                        string liStr = string.Empty;
                        if (ofd.ShowDialog() == true)
                        {
                            if (File.Exists(ofd.FileName))
                            {

                                var originalFileName = Regex.Match(ofd.FileName, @"[^\/\\]+$", RegexOptions.IgnoreCase).Value;
                               isImg = cs.CheckImg(ofd.FileName);
                               using (Stream fileStream = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                               {


                                if (fileStream.Length > 200000000)
                                {
                                    System.Windows.MessageBox.Show("文件超出限制");
                                }
                                else
                                {


                                  var r = cfilef.Instance.PutFile(new FileUploadMessage()
                                    {
                                    
                                        VirtualPath = originalFileName,
                                        itemId = 0,
                                        cateId = 0,
                                        DataStream = fileStream
                                    
                                    
                                   });

                                 


                                // Keyed by pattern ID, so a second upload to the same field
                                // replaces the first entry in listAttD.
                                var pId = Convert.ToInt32(patternID);

                                if (listAttD.Keys.Contains(pId))
                                {
                                    listAttD[pId] = r.attach;
                                }
                                else
                                {
                                    listAttD.Add(pId, r.attach);
                                }


                                var newFileId = r.attach.ID;





                                var contentSize = r.attach.ContentSize == null ? 0 : r.attach.ContentSize.Value;
                                int globleSize = contentSize;


                                  var relativeFile = string.Empty;

                              

                                if (isImg)
                                {
                                    var imgPath = S.GetFileServerPath() + r.attach.FilePath.Replace('\\', '/');

                                    imgPath = Regex.Replace(imgPath, @"([^\\\/]+$)", "100/${1}");
                                    relativeFile = "<img  src=\"" + System.Net.WebUtility.HtmlEncode(imgPath) + "\" /><br/>";
                                }
                                else
                                {
                                    relativeFile = System.Net.WebUtility.HtmlEncode(r.attach.Filename);
                                }


                                // The delete link calls the page's delFileSingle with the
                                // attachment ID and the __c element name of this field.
                                liStr = "<li tag=\"" + r.attach.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + r.attach.ID + ")\"  >" + relativeFile + "(" + cs.fileZise(globleSize) + ")</a> <a href=\"#\" onclick=\"delFileSingle('" + r.attach.ID + "','__c" + patternID.ToString() + "')\"  >删除</a></li>";


                                  }
                               }
                            }


                            // Called whenever a file was chosen, with an empty liStr if the file
                            // was too large or no longer exists.
                            mExternalWPF.mainBrowser.InvokeScript("setAttsSingle", liStr, originalPattern);
                        

                    }
                }

             #endregion
    }
}
