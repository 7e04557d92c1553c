/*
 * Gives the client one static entry point for per-company business data and keeps the local
 * template folder in step with the server. Pages, tags, page permissions, users and navigation
 * entries are read through the shared cache manager idCM under keys that start with the current
 * company id, and the business service is asked for a list from inside each cache call. Overloads
 * that take a category id filter those cached lists in memory, and the allowPages overloads join
 * pages with permission rows whose roleId is in z.CurrentRoles(). synFile hashes local template
 * files and uploads those whose name or checksum differs from the server's list.
 */
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.IO;
using System.Security.Cryptography;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// business data cache and all business data service should path by this class
    /// </summary>
    public static partial class CacheDataService
    {

        /// <summary>
        /// Shared cache manager; it holds the "company", "username" and "password" entries and
        /// every cached list, and clearSession replaces it with a new instance.
        /// </summary>
        static ICooCacheManager idCM;
        static BusinessServiceFactory bsf;
        static CooFileServiceFactory cfilef;
        /// <summary>
        /// The company id is read from the isolated cache at each use, so every cache key below uses the
        /// company of the current login.
        /// </summary>
        static int companyId { get { return idCM.Get<int>("company"); } }

        /// <summary>
        /// Runs once, before the first use of any member, so the cache manager and both service
        /// factories exist for every static method.
        /// </summary>
        static CacheDataService()
        {
            idCM = new IsolatedCacheManager();
            bsf = new BusinessServiceFactory();
            cfilef = new CooFileServiceFactory();
        }

        /// <summary>
        /// Returns the application's base directory, which is not always the same as
        /// Environment.CurrentDirectory, the folder synFile reads templates from.
        /// </summary>
        public static string BasePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// Only the "username" and "password" entries are removed, each only if it is set;
        /// "company" and the cached lists are not touched here.
        /// </summary>
        public static void clearSession()
        {
            idCM = new IsolatedCacheManager();
            if (idCM.IsSet("username"))
            {
                idCM.Remove("username");
            }

            if (idCM.IsSet("password"))
            {
                idCM.Remove("password");
            }
        }
        /// <summary>
        /// Uploads every local template whose name is missing on the server or whose MD5 differs,
        /// then tells the server once that its template cache time should change.
        /// </summary>
        public static void synFile()
        {
            List<CooTemplateFileDTO> listTemplateFile = bsf.Instance.listTemplates(string.Empty);           
            // The template folder sits under the process's current directory;
            // Directory.EnumerateFiles throws if it does not exist.
            string templaHome = Environment.CurrentDirectory + "\\template\\";
            IEnumerable<string> allFiles = Directory.EnumerateFiles(templaHome, "*.*", SearchOption.AllDirectories).Where((s) =>
            {
                // Keeps files with one of eight extensions, compared in lower case, so "LOGO.PNG"
                // is included.
                return s.ToLower().EndsWith(".html")||s.ToLower().EndsWith(".htm")||s.ToLower().EndsWith(".jpg")||s.ToLower().EndsWith(".png")||s.ToLower().EndsWith(".css")||s.ToLower().EndsWith(".gif") || s.ToLower().EndsWith(".js") || s.ToLower().EndsWith(".cshtml");
            });
            int size = 0;
            // Matches "_20" followed by at least six digits anywhere in the full path:
            // "page_20123456.html" is skipped, "page_2012.html" is not, and a matching folder name
            // skips every file under it.
            Regex ex=new Regex("_20\\d{6,}");
            foreach (string fileSelected in allFiles)
            {
                if (ex.IsMatch(fileSelected))
                {
                    continue;
                }
                string currentCheckSum = string.Empty;
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fileStream = File.OpenRead(fileSelected))
                    {
                        // Gives a 32-character lower-case hex digest, the format compared with the
                        // server's checkSum.
                        currentCheckSum = BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", "").ToLower();
                    }
                }
                // The virtual path is everything after the last "template\" in the full path, for
                // example "...\template\css\site.css" gives "css\site.css". The match runs to
                // the end of the path, and spaces in the path are kept.
                string tempfile = Regex.Match(fileSelected, "(?<=template\\\\).+$", RegexOptions.IgnoreCase).Value;
                // A file is uploaded when the server list is empty, when no server name equals it
                // ignoring case, or when a name match carries a different checksum; checksums are
                // compared with case.
                if (listTemplateFile.Count == 0||!listTemplateFile.Any((x)=>{ return x.filename.ToLower() == tempfile.ToLower(); }) || listTemplateFile.Any((x) => { return x.filename.ToLower() == tempfile.ToLower() && x.checkSum != currentCheckSum; }))
                {
                    // The ID sent is that of the first server entry whose name matches exactly,
                    // including case; with no such entry ID stays 0.
                    List<CooTemplateFileDTO> fs = listTemplateFile.Where(x => x.filename == tempfile).ToList();
                    int ID = 0;
                    if (fs.Count > 0)
                    {
                        ID = fs[0].ID;
                    }
                    // Counts uploads so the cache time is updated only when at least one file was
                    // sent.
                    size++;
                    // FileShare.ReadWrite lets the file be opened even while another process has
                    // it open for writing.
                    using (Stream stream = new FileStream(fileSelected, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The stream is disposed when this call returns, so the upload must have
                        // read the whole stream by then.
                        cfilef.Instance.PutTemplateFile(new FileUploadTemplateMessage()
                        {
                            ID=ID,
                            DataStream = stream,
                            VirtualPath = tempfile,
                            checkSum=currentCheckSum
                        });
                    }
                }
            }
            if (size > 0)
            {
                cfilef.Instance.updateTemplateCacheTime();
            }
        }

        public static int Idcompany()
        {
            return companyId;
        }


        public static List<int> childCategories(int cateId)
        {
            // Only direct children are returned: categories whose parentId equals cateId, with no
            // recursion into deeper levels.
            List<int> ccs = new List<int>();
            List<CooCategoryDTO> cs = listCategory().Where( x => x.parentId == cateId).ToList();
            ccs = cs.Select(x => x.ID).ToList();
            return ccs;
        }
        /// <summary>
        /// this method is log for user access navigate cache ,you must implement ICooCacheManager interface.
        /// </summary>
        /// <returns></returns>
        public static List<CooNavigateTagDTO> listNavigate(Guid u)
        {
            List<CooNavigateTagDTO> ln = new List<CooNavigateTagDTO>();
            // The key also holds the Guid, for example "3:<guid>:Navigate", so each Guid gets its
            // own list within a company.
            string key = companyId.ToString() + ":" + u+":Navigate";            
            // The factory returns an empty list and calls no service, so these entries exist only
            // in the cache.
            ln = idCM.GetP(key, () =>
            {                              
                ln = new List<CooNavigateTagDTO>();
                return ln;
            });
            return ln;
        }
        public static List<CooPageDTO> listCooPageDTOs()
        {
            List<CooPageDTO> lcp = new List<CooPageDTO>();
            // Pages, tags, page permissions and users are each cached under "<companyId>:<Name>".
            // The service is only asked on a miss; z.checkCacheTime replaces an entry when the
            // server's time for it changes.
            lcp =idCM.GetP( companyId.ToString() + ":Page", () =>
                {
                    // Assigning the captured lcp here changes nothing the caller sees, because lcp
                    // is set again from GetP's return value.
                    lcp= bsf.Instance.listCooPages(string.Empty);
                    return lcp;
                }
                );
            return lcp;

        }
        /// <summary>
        /// Get Page by Category
        /// </summary>
        /// <param name="cateId">category ID</param>
        /// <returns>List of CooPageDTO</returns>
        public static List<CooPageDTO> listCooPageDTOs(int cateId)
        {
            // Filters the cached page list by categoryId; an unknown category gives an empty list,
            // not an error.
            List<CooPageDTO> lcp = listCooPageDTOs();
            return lcp.Where(x => x.categoryId == cateId).ToList();

        }

        /// <summary>
        /// Get all Tags
        /// </summary>
        /// <returns>List of CooTagNormalDTO</returns>
        public static List<CooTagNormalDTO> listTags()
        {
            List<CooTagNormalDTO> list = new List<CooTagNormalDTO>();
            list = idCM.GetP(companyId.ToString() + ":Tag", () =>
            {
                list = bsf.Instance.listTags(string.Empty);
                return list;
            }
                );
            return list;

        }

        public static List<CooTagNormalDTO> listTags(int cateId)
        {
            List<CooTagNormalDTO> lt = listTags();
            return lt.Where(x => x.categoryId == cateId).ToList();

        }

        public static string tagName(int tagId, int cateId)
        {
            // Only tags of the given category are searched, so a tagId that belongs to another
            // category gives "".
            List<CooTagNormalDTO> lt = listTags(cateId);
             List<CooTagNormalDTO> lt1=lt.Where(x => x.ID == tagId).ToList();
             if (lt1.Count > 0)
             {
                 return lt1[0].tagName;
             }
             return "";
        }

        /// <summary>
        /// filter pages for menu
        /// </summary>
        /// <returns>List of CooPageDTO</returns>
        public static List<CooPageDTO> allowPages()
        {
            // Only these five page types can appear in the menu.
            List<int> clist = new List<int>();
            clist.Add(ConstValue.PageType.ListWindow);
            clist.Add(ConstValue.PageType.Report);
            clist.Add(ConstValue.PageType.QuickCreate);
            clist.Add(ConstValue.PageType.Create);
            clist.Add(ConstValue.PageType.ComboCreate);
            // Keeps top-level pages only: parentId null or 0. Pages with a null pageType are
            // dropped.
            List<CooPageDTO> runpage = listCooPageDTOs().Where(x => x.pageType != null && (clist.Contains((int)x.pageType)&& (x.parentId == null || x.parentId.Value == 0))).ToList();
            List<Guid> listRoles = z.CurrentRoles();
            List<CooPageAuthDTO> lpa = new List<CooPageAuthDTO>();
            // Permission rows with a null roleId are dropped; a row is kept when its roleId is in
            // the list from z.CurrentRoles().
            lpa = listCooPageAuthDTOs().Where(x => x.roleId != null && listRoles.Contains(x.roleId.Value)).ToList();
            // The join yields one page per matching permission row, so a page granted to two of
            // the roles appears twice; the result is sorted by pageOrder.
            List<CooPageDTO> allowPages = (from c in runpage
                                           join d in lpa on (int?)c.ID equals d.pageId
                                           orderby c.pageOrder
                                           select c).ToList();
            return allowPages;
        }

        /// <summary>
        /// filter pages by category
        /// </summary>
        /// <param name="cateId">category ID</param>
        /// <returns>List of CooPageDTO</returns>
        public static List<CooPageDTO> allowPages(int cateId)
        {
            List<int> clist = new List<int>();
            clist.Add(ConstValue.PageType.ListWindow);
            clist.Add(ConstValue.PageType.Report);
            clist.Add(ConstValue.PageType.QuickCreate);
            clist.Add(ConstValue.PageType.Create);
            clist.Add(ConstValue.PageType.ComboCreate);
            List<CooPageDTO> runpage = listCooPageDTOs(cateId).Where(x => x.pageType != null && (clist.Contains((int)x.pageType)&&(x.parentId==null||x.parentId.Value==0))).ToList();
            List<Guid> listRoles = z.CurrentRoles();
            // Distinct removes repeated page ids. Every kept row needs a pageId, because .Value on
            // a null one throws.
            List<int> allowPages = listCooPageAuthDTOs(cateId).Where(x=>x.roleId!=null && listRoles.Contains( x.roleId.Value)).Select(y=>y.pageId.Value).Distinct().ToList();           
            // No sort is applied, so pages keep the order of the cached page list.
            List<CooPageDTO> cts = runpage.Where(x => allowPages.Contains(x.ID)).ToList();
            return cts;
        }

        /// <summary>
        ///  filter pages by category and page type
        /// </summary>
        /// <param name="cateId">category ID</param>
        /// <param name="pageType">page type</param>
        /// <returns>List of CooPageDTO</returns>
        public static List<CooPageDTO> allowPages(int cateId,int pageType)
        {
            // Any single page type is accepted, and child pages are not excluded, unlike the other
            // two overloads.
            List<CooPageDTO> runpage = listCooPageDTOs(cateId).Where(x => x.pageType != null && x.pageType == pageType).ToList();
            List<Guid> listRoles = z.CurrentRoles();
            // Duplicates in this id list do no harm, because it is only used with Contains below.
            List<int> allowPages = listCooPageAuthDTOs(cateId).Where(x => x.roleId != null && listRoles.Contains(x.roleId.Value)).Select(y => y.pageId.Value).ToList();
            List<CooPageDTO> cts = runpage.Where(x => allowPages.Contains(x.ID)).ToList();
            return cts;

        }
        public static List<CooPageAuthDTO> listCooPageAuthDTOs()
        {
            List<CooPageAuthDTO> list = new List<CooPageAuthDTO>();
            list = idCM.GetP(companyId.ToString() + ":PageAuth", () =>
            {
                list = bsf.Instance.listPageAuth(string.Empty);
                return list;
            }
                );
            return list;

        }

        public static List<CooPageAuthDTO> listCooPageAuthDTOs(int cateId)
        {
            // Filters on the permission row's own categoryId, not on the category of the page it
            // refers to.
            List<CooPageAuthDTO> lt = listCooPageAuthDTOs();
            return lt.Where(x => x.categoryId == cateId).ToList();

        }

        public static List<aspnet_UsersDTO> listUsers()
        {
            List<aspnet_UsersDTO> lauD = new List<aspnet_UsersDTO>();
            // Users are cached per company like pages and tags, so a user list fetched under one
            // company is never returned for another.
            lauD = idCM.GetP(companyId.ToString() + ":Users", () =>
            {
                lauD = bsf.Instance.listUsers(string.Empty);
                return lauD;
            }
                );
            return lauD;

        }



    }
}
