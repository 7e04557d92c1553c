/*
 * Turns stored item data into typed objects and into HTML for a WPF client. MakeStupid reads a
 * flat JSON-like string of "v0", "v1", … entries with regular expressions and fills one property
 * per pattern on an instance of a runtime-chosen StupidDynamic_N type. GetViewContext,
 * GetViewContext2, GetEditContext and GetContext pair those objects with combo-box option lists
 * built from CacheDataService status and user lists. The Make* methods render the fields of a
 * CooItemPatternDTO as HTML fragments, passing text through HtmlText, Esc or JsText. CooTagRelace
 * expands {Coo:…} markers from .cshtml templates under the application directory. The class has no
 * fields, so its calls share no state inside it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyvaVel.WcfCommon.DTO;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public static class S
    {
        public static  string G(string name)
        {
            try
            {
               // FindResource searches the application's resource dictionaries and throws when the
               // key is missing. The cast throws when the resource is not a string. A null
               // Application.Current also throws here.
               return  (string)Application.Current.FindResource(name);
            }
            catch
            {
                // Every one of those failures is caught and replaced by this fixed text, so
                // callers never see an exception or a null from a failed lookup.
                return "Setting error!";
            }
        }
        /// <summary>
        /// 根据类型查找控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static T GetVisualChild<T>(Visual parent) where T : class
        {
            // Stays null, the default of the class type T, when no descendant matches; the parent
            // itself is never tested.
            var child = default(T);
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                // The search is depth-first in child order. When a child is not a T, its whole
                // subtree is searched before the next sibling, so a deep match under an earlier
                // child wins over a direct T found later.
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    // The first non-null result stops the loop and is returned up through every
                    // level of the recursion.
                    break;
                }
            }

            return child;
        }
        /// <summary>
        /// 获取随机值
        /// </summary>
        /// <returns></returns>
        public static int GetRandomSeed()
        {
            // Four bytes from the cryptographic generator are read as an Int32, so the result can
            // be any int value, negative ones included.
            var bytes = new byte[4];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }
        /// <summary>
        /// List&lt;string&gt; stringList = S.CreateListFromSingle(value); 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<T> CreateListFromSingle<T>(T value)
        {
            return new List<T> { value };
        }
        /// <summary>
        /// 获取 AppDomain.CurrentDomain.BaseDirectory
        /// </summary>
        public static string BaseDirectory()
        {
            // CooTagRelace appends "template/system/" straight onto this value without inserting a
            // separator.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// 取服务器上的附件目录
        /// </summary>
        public static  string GetFileServerPath()
        {
            // Returns null when appSettings has no "fileServer" key. MakeHtmlImg puts this value
            // directly in front of the attachment path, so it must already end where the relative
            // path can follow.
            return System.Configuration.ConfigurationManager.AppSettings["fileServer"];
        }
        /// <summary>
        /// 取服务更新服务器地址
        /// </summary>
        public static string GetAppCast()
        {
            // Returns null when the "appCast" key is absent from appSettings.
            return System.Configuration.ConfigurationManager.AppSettings["appCast"];
        }
        /// <summary>
        /// 把一个附件生成标记为HTML标签（如果不是有效图片，则直接返回文件名）
        /// </summary>
        /// <param name="a">附件对象</param>
        /// <returns></returns>
        public static string MakeHtmlImg(AttachmentDTO a)
        {
            var s = string.Empty;
            // The whole Ext value must be one of five image extensions written without a leading
            // dot, in any case: "PNG" matches, ".png" does not.
            var rg = new Regex(@"^(jpg|jpeg|png|gif|bmp)$", RegexOptions.IgnoreCase);
            if (!string.IsNullOrWhiteSpace(a.Ext) && rg.IsMatch(a.Ext))
            {
                // Backslashes in the stored path become forward slashes, so the result can be used
                // as a URL path after the server prefix.
                var fp = S.GetFileServerPath() + a.FilePath.Replace('\\', '/');
                 // Puts a "100/" folder in front of the last path segment, e.g. "files/2/p.jpg"
                 // becomes "files/2/100/p.jpg". A path that ends in a slash has no last segment
                 // and stays unchanged.
                 fp = Regex.Replace(fp, @"([^\\\/]+$)", "100/${1}");
                // The URL is HTML-encoded before it goes into the src attribute. A line break
                // follows the image.
                s = "<img border=\"0\" src=\"" + HtmlText(fp) + "\" /><br/>";
            }
            else
            {
                // Anything that is not an image becomes its encoded file name only, with no tag.
                s = HtmlText(a.Filename);
            }
            return s;
        }
        /// <summary>
        /// 把一个附件生成标记为HTML标签（如果不是有效图片，则直接返回文件名）
        /// </summary>
        /// <param name="a">附件对象</param>
        ///   <param name="attributes">标记的属性如src="小路径"   bigsrc="大路径"</param>
        /// <returns></returns>
        public static string MakeHtmlImg(AttachmentDTO a, string attributes)
        {
            var s = string.Empty;
            var rg = new Regex(@"^(jpg|jpeg|png|gif|bmp)$", RegexOptions.IgnoreCase);
            if (!string.IsNullOrWhiteSpace(a.Ext) && rg.IsMatch(a.Ext))
            {
                var fp = S.GetFileServerPath() + a.FilePath.Replace('\\', '/');
                // Unlike the one-argument overload, this keeps the full path without the "100/"
                // folder. The attributes text is inserted as given, without encoding, so the
                // caller must pass well-formed attribute markup.
                s = "<img  src=\"" + HtmlText(fp) + "\"  " + attributes + " />";
            }
            else
            {
                s = HtmlText(a.Filename);
            }
            return s;
        }
        /// <summary>
        /// 验证Page有效性
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static bool IsValid(this DependencyObject parent)
        { 
            // 验证所有绑定的元素是否通过验证规则
            if (Validation.GetHasError(parent))
                return false;

            // 验证所有子控件是否通过验证规则
            for (var i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                // The walk covers only elements present in the visual tree. The first child
                // subtree that reports a validation error returns false at once, and a leaf
                // without its own error returns true.
                var child = VisualTreeHelper.GetChild(parent, i);
                if (!IsValid(child)) { return false; }
            }

            return true;
        }
        /// <summary>
        /// 深度克隆
        /// </summary>
        public static T DeepClone<T>(this T obj)
        {
            // Copies the object by serializing it with BinaryFormatter into memory and reading it
            // back. The type of obj and every object it references must be serializable, or
            // Serialize throws.
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                // Rewinds to the start. Without this, Deserialize would begin reading at the end
                // of the data just written.
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
        /// <summary>
        /// List&lt;Student&gt; studentList = new List&lt;Student&gt;();DataTable studentDataTable = studentList.BuildDataTable();>//Building DataTable from List directly.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lst"></param>
        /// <returns></returns>
        public static DataTable BuildDataTable<T>(this IList<T> lst)
        {
            //创建列，无数据  
            DataTable tbl = CreateTable<T>();
            // Columns come from CreateTable, and values come from TypeDescriptor properties. An
            // empty list gives a table that has columns and no rows.
            Type entType = typeof(T);
            //把对象的属性放到集合中  
            System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(entType);

            //把集合中的数据写入到DataTable(表)中  
            foreach (T item in lst)
            {
                DataRow row = tbl.NewRow();
                foreach (System.ComponentModel.PropertyDescriptor prop in properties)
                {
                    // Properties that CreateTable excluded (indexers, read-only or write-only
                    // properties, virtual getters) have no column, so they are skipped here.
                    if (!tbl.Columns.Contains(prop.Name))
                        continue;
                    // A null becomes DBNull.Value, which is how DataTable marks a missing value. A
                    // set int? is stored in the column typed Int32 by CreateTable.
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                }
                tbl.Rows.Add(row);
            }

            return tbl;
        }

        /// <summary>
        /// Builds an empty table named after T's short type name. It has one column per public
        /// instance property that is readable, writable, has no index parameters and has a
        /// non-virtual getter.
        /// </summary>
        private static DataTable CreateTable<T>()
        {
            //T –>ClassName  
            Type entType = typeof(T);
            //set the datatable name as class name  
            DataTable tbl = new DataTable(entType.Name);

            //get the property list  
            var properties = entType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => !p.GetIndexParameters().Any())
                .Where(p => p.CanRead && p.CanWrite)
                .Where(p => !p.GetGetMethod().IsVirtual);
            foreach (var prop in properties)
            {
                var colType = prop.PropertyType;
                if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // A DataColumn cannot have a Nullable type, so Nullable<T> is reduced to T.
                    // For example, int? Age becomes an Int32 column named Age, and missing values
                    // are held as DBNull.
                    colType = colType.GetGenericArguments()[0];
                }
                //add property as column  
                tbl.Columns.Add(prop.Name, colType);
            }
            return tbl;
        }
        /// <summary>
        /// 获取该文件的mimetype类型
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            // Fallback returned when the registry gives no content type for the extension.
            string mimetype = "application/unknown";
            // GetExtension keeps the dot, so "Report.PDF" becomes ".pdf", the form used for subkey
            // names under HKEY_CLASSES_ROOT.
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            // The result depends on the registry of the machine running the client. An extension
            // registered without a "Content Type" value keeps the fallback.
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimetype = regKey.GetValue("Content Type").ToString();
            return mimetype;
        }
        /// <summary>
        /// 从json串中获取属性值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetProperty(string name, string source)
        {
            // A blank name or a blank source yields an empty string, not an exception.
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(source))
                return string.Empty;
            // Finds the first "name" key in any case and captures its string value without parsing
            // the JSON. For example, name "id" in {"Id" : "abc"} gives abc. The name goes into the
            // pattern unescaped, and the capture stops at the next double quote.
            var r = new Regex(@"""" + name + @"""\s*?:\s*?""([^""]+)", RegexOptions.IgnoreCase);
            var m =  r.Match(source);
            // When nothing matches, or the value is not a quoted string, group 1 is empty and so
            // is the result.
            var v = m.Groups[1].Value;
            return v;
        }
        #region 解析值到目标对象
        /// <summary>
        /// 解析值到目标对象
        /// </summary>
        public static dynamic GetPatternObject14( dynamic d, List<CooItemPatternDTO> pats, int ptypeId)
        {
            // Sorts a copy by ID, so position i in the loop lines up with property v{i} only when
            // d was built from the same patterns in ID order. The caller's list is not reordered.
            pats = pats.OrderBy(x => x.ID).ToList();

            var list = new List<CooItemJoinDTO>();
            dynamic obj;//实体


            // MakeStupid sizes its type as pattern count plus three, so this must choose the same
            // StupidDynamic_N that produced d.
            var num = pats.Count + 3;//新类中属性从 v0开始每次+1
            for (var i = 0; i < pats.Count; i++)
            {
                var p = pats[i];
                // Only patterns of the requested type are read. A null pTypeId never equals the
                // int argument.
                if (p.pTypeId == ptypeId && p.pTypeId != null)
                {
                    //创建新类

                    //用一个名字来模拟新类包括微软自己都叫unknown，这里再加到14动态类型
                    var t = Type.GetType("CyvaVel.Core.StupidDynamic_" + num.ToString() + ",CyvaVel.Core", true);
                    // GetType with throwOnError true throws when CyvaVel.Core has no StupidDynamic
                    // type of that size.
                    var dd = Activator.CreateInstance(t);
                    //读值
                    var val = dd.GetType().GetProperty("v" + i.ToString()).GetValue(d, null);

                    // The unboxing cast needs the slot to hold a KeyValuePair<string,
                    // CooItemJoinDTO>, which is what MakeStupid stores for Inherit patterns.
                    var jj = (KeyValuePair<string, CooItemJoinDTO>)val;
                    //把周边过来的所有的值装箱
                    //记下下面几个判断，只读取属于项目自己的值，如果批量那么流里会有别的多余的值
                    if (!string.IsNullOrWhiteSpace(jj.Key))
                    {
                        list.Add(((KeyValuePair<string, CooItemJoinDTO>)val).Value);
                    }
                }
            }
            // The result is a List<CooItemJoinDTO>, typed as dynamic for the caller, holding the
            // join values of the matching patterns in ID order.
            obj = list;
            return obj;

        }

        /// <summary>
        /// Gathers the attachments of every pattern of type ptypeId. Unlike GetPatternObject14, the
        /// property index comes from mapping by pattern ID, not from list position, and pats is not
        /// sorted.
        /// </summary>
        public static dynamic GetPatternObject10( dynamic d, List<CooItemPatternDTO> pats, int ptypeId, Dictionary<int, int> mapping)
        {

            var alist = new List<AttachmentDTO>();

            var num = pats.Count + 3;//新类中属性从 v0开始每次+1
            for (var i = 0; i < pats.Count; i++)
            {
                var p = pats[i];
                if (p.pTypeId == ptypeId && p.pTypeId != null)
                {
                    //创建新类

                    //用一个名字来模拟新类包括微软自己都叫unknown，这里再加到14动态类型
                    var t = Type.GetType("CyvaVel.Core.StupidDynamic_" + num.ToString() + ",CyvaVel.Core", true);
                    var dd = Activator.CreateInstance(t);
                    //读值
                    var val = (List<AttachmentDTO>)dd.GetType().GetProperty("v" + mapping[pats[i].ID]).GetValue(d, null);
                    // Lists are concatenated in the order of pats, so the result may hold
                    // attachments from several fields.
                    alist.AddRange(val);

                }
            }
            return alist;
        }
        #endregion

        #region 获得一个用于View层的对象
        /// <summary>
        /// 获得一个用于View层的对象
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="outlist"></param>
        /// <param name="cateId"></param>
        /// <returns></returns>
        public static ViewContext GetViewContext(DynamicPage dp, Dictionary<string, string> outlist, List<CooViewJoinDTO> outViewLists,
            List<CooItemPatternDTO> subpats,int cateId)
        {
            #region data source
            // Maps each pattern's eName to its combo-box options. Patterns of types not handled in
            // the switch get no entry.
            var source = new Dictionary<string, List<ComboBoxPairs>>();
            //取限制了狀態的ParrentId分類列表
            var statusList = CacheDataService.listStatus(cateId);
            var listcUsr = CacheDataService.listCusers();

            foreach (var s in subpats)
            {
                switch (s.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect:
                    case ConstValue.PatternType.MultiStatus:
                    case ConstValue.PatternType.MultiSelectWord:
                        //取限制了狀態的ParrentId分類列表
                        var status = CacheDataService.listStatus(cateId);

                        // Only top-level statuses of this pattern, those with no parentId, become
                        // options.
                        var statusList_b = status.Where(x => x.patternId == s.ID && x.parentId == null).ToList();
                        var p2 = new List<ComboBoxPairs>();
                        // The placeholder first option has value "0". MakeStupid stores 0 when a
                        // MultiSelect or MultiSelectWord value is not an integer, so an empty
                        // field shows this entry.
                        p2.Add(new ComboBoxPairs("请选择", "0"));
                        foreach (var itemstatu in statusList_b)
                        {
                            p2.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        // Dictionary.Add throws ArgumentException when two patterns share the same
                        // eName.
                        source.Add(s.eName, p2);
                        break;
                    case ConstValue.PatternType.MultiUser:
                    case ConstValue.PatternType.NamePlus:
                        var statusList_a = statusList;
                        var statusList_a2 = statusList_a.Where(x => x.patternId == s.ID).ToList();

                        //查人员
                        //根据cooStatus去查人员

                        var child3_c = statusList_a2;

                        // Pairs every status of the pattern with every cached user and keeps a
                        // user whose lower-cased RoleIds contains the status name as a substring.
                        // For example, status "Editor" also matches RoleIds "chiefeditor". A user
                        // who matches two statuses appears twice.
                        var temp_c = child3_c.SelectMany(c => listcUsr,
                          (c, d) => new { c, d }).Where(cs => cs.d.RoleIds.ToLower().Contains(cs.c.statusName.ToLower())).Select(cw =>
                              new { ID = cw.d.UserId.ToString(), statusName = cw.d.XingMing });

                        var listKvp3_c = new List<ComboBoxPairs>();
                        // This list's placeholder carries the empty GUID text as its value instead
                        // of "0", because the options here hold user IDs.
                        listKvp3_c.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        foreach (var itemstatu in temp_c)
                        {
                            listKvp3_c.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        source.Add(s.eName, listKvp3_c);
                        break;

                }

            }
            #endregion




            var vc = new ViewContext();

            var ra = new Dictionary<string, List<Object>>();//R
            var ca = new List<object>();//C
            foreach (string itemstr in dp.listItems)
            {
                // Every list item string is turned into a typed object with the same pattern list.
                ca.Add(MakeStupid(itemstr, subpats));
            }





            // Only the first converted item is exposed as C, and C is null when dp.listItems is
            // empty.
            vc.C = ca.Count > 0 ? ca[0] : null;
            vc.R = ra;
            vc.source = source;
            return vc;
        }

        /// <summary>
        /// 获得一个用于View层的对象
        /// </summary>
        public static ViewContext GetViewContext2(string ret, List<CooItemPatternDTO> subpats, int cateId)
        {
            #region data source
            // Builds the same option lists as GetViewContext, keyed by eName, for a single item
            // string.
            var source = new Dictionary<string, List<ComboBoxPairs>>();
            //取限制了狀態的ParrentId分類列表
            var statusList = CacheDataService.listStatus(cateId);
            var listcUsr = CacheDataService.listCusers();

            foreach (var s in subpats)
            {
                switch (s.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect:
                    case ConstValue.PatternType.MultiStatus:
                    case ConstValue.PatternType.MultiSelectWord:
                        //取限制了狀態的ParrentId分類列表
                        var status = CacheDataService.listStatus(cateId);

                        var statusList_b = status.Where(x => x.patternId == s.ID && x.parentId == null).ToList();
                        var p2 = new List<ComboBoxPairs>();
                        p2.Add(new ComboBoxPairs("请选择", "0"));
                        foreach (var itemstatu in statusList_b)
                        {
                            p2.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        source.Add(s.eName, p2);
                        break;
                    case ConstValue.PatternType.MultiUser:
                    case ConstValue.PatternType.NamePlus:
                        var statusList_a = statusList;
                        var statusList_a2 = statusList_a.Where(x => x.patternId == s.ID).ToList();

                        //查人员

                        var child3_c = statusList_a2;

                        var temp_c = child3_c.SelectMany(c => listcUsr,
                          (c, d) => new { c, d }).Where(cs => cs.d.RoleIds.ToLower().Contains(cs.c.statusName.ToLower())).Select(cw =>
                              new { ID = cw.d.UserId.ToString(), statusName = cw.d.XingMing });

                        var listKvp3_c = new List<ComboBoxPairs>();
                        listKvp3_c.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        foreach (var itemstatu in temp_c)
                        {
                            listKvp3_c.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        source.Add(s.eName, listKvp3_c);
                        break;

                }

            }
            #endregion

            #region 服装
            var vc = new ViewContext();

            var ra = new Dictionary<string, List<Object>>();

            // The single item string ret is converted directly and becomes C.
            vc.C = MakeStupid(ret, subpats);
            vc.R = ra;
            vc.source = source;
            return vc;
            #endregion
        }
        #endregion

        #region 获取编辑模式下的上下文
        /// <summary>
        /// 获取编辑模式下的上下文
        /// </summary>
        public static EditContext GetEditContext(string itemstr, Dictionary<int, List<string>> outlist, List<CooItemPatternDTO> subpats, int cateId, Dictionary<int, List<CooItemPatternDTO>> relatedPatterns)
        {
            #region data source
            var source = new Dictionary<string, List<ComboBoxPairs>>();

            //取限制了狀態的ParrentId分類列表
            var statusList = CacheDataService.listStatus(cateId);
            var listcUsr = CacheDataService.listCusers();


            // Option lists are built for the item's own patterns and for every related pattern, so
            // related rows rendered in the editor also get their choices.
            var subPats2 = new List<CooItemPatternDTO>();
            subPats2.AddRange(subpats);
            foreach (var obj in relatedPatterns.Keys)
            {
                subPats2.AddRange(relatedPatterns[obj]);
            }
            // Distinct drops repeated entries by the DTO's equality. Two separate objects with the
            // same ID would still both remain and collide in source.Add below.
            subPats2 = subPats2.Distinct().ToList();

            foreach (var s in subPats2)
            {
                switch (s.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect:
                    case ConstValue.PatternType.MultiStatus:
                    case ConstValue.PatternType.MultiSelectWord:
                        //取限制了狀態的ParrentId分類列表
                        var status = CacheDataService.listStatus(cateId);

                        var statusList_b = status.Where(x => x.patternId == s.ID && x.parentId == null).ToList();
                        var p2 = new List<ComboBoxPairs>();
                        p2.Add(new ComboBoxPairs("请选择", "0"));
                        foreach (var itemstatu in statusList_b)
                        {
                            p2.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        // Keys here are "__c" plus the pattern ID, e.g. pattern 42 gives "__c42",
                        // instead of eName as in the view contexts. A repeated ID makes Add throw.
                        source.Add("__c" + s.ID, p2);
                        break;
                    case ConstValue.PatternType.MultiUser:
                    case ConstValue.PatternType.NamePlus:
                        var statusList_a = statusList;
                        var statusList_a2 = statusList_a.Where(x => x.patternId == s.ID).ToList();

                        //查人员

                        var child3_c = statusList_a2;
                        var temp_c = child3_c.SelectMany(c => listcUsr,
                          (c, d) => new { c, d }).Where(cs => cs.d.RoleIds.ToLower().Contains(cs.c.statusName.ToLower())).Select(cw =>
                              new { ID = cw.d.UserId.ToString(), statusName = cw.d.XingMing });

                        var listKvp3_c = new List<ComboBoxPairs>();
                        listKvp3_c.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        foreach (var itemstatu in temp_c)
                        {
                            listKvp3_c.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        source.Add("__c" + s.ID, listKvp3_c);
                        break;

                }

            }
            #endregion
            #region 服装
            var ec = new EditContext();

            var ra = new Dictionary<int, List<Object>>();//C
            foreach (int joinid in outlist.Keys)
            {

                // Only join IDs that have a related pattern list are converted. Other entries of
                // outlist are left out of R.
                if (relatedPatterns.Keys.Contains(joinid))
                {
                    //这一来要处理下顺序，取以前建模的顺序
                    var subpat3 = relatedPatterns[joinid].OrderBy(x => x.ID).ToList();

                    var ca = new List<object>();//装箱
                    foreach (string ss in outlist[joinid])
                    {
                        // Each related row string is read with that relation's patterns sorted by
                        // ID, so its v-indices follow ID order.
                        var o = MakeStupid(ss, subpat3);
                        ca.Add(o);
                    }
                    ra.Add(joinid, ca);
                }

            }

            // The main item uses subpats in the order given by the caller, not re-sorted.
            ec.C = MakeStupid(itemstr, subpats);
            ec.R = ra;
            ec.source = source;
            ec.relatedPatterns = relatedPatterns;
            return ec;
            #endregion
        }

        #endregion
        #region 获取列表模式下的上下文
        /// <summary>
        /// 获取列表模式下的上下文
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="outlist"></param>
        /// <param name="cateId"></param>
        /// <returns></returns>
        public static ListContext GetContext(DynamicPage dp, Dictionary<string, string> outlist, List<CooViewJoinDTO> outViewLists,List<CooItemPatternDTO> subpats, int cateId)
        {
            #region data source
            var source = new Dictionary<string, List<ComboBoxPairs>>();
            foreach (var s in subpats)
            {
                // In list mode, only MultiSelect patterns receive options.
                switch (s.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect:
                        //取限制了狀態的ParrentId分類列表
                        var statusList = CacheDataService.listStatus(cateId);

                        // Unlike the view and edit contexts, statuses are not limited to top-level
                        // ones here, so child statuses also become options.
                        var statusList_b = statusList.Where(x => x.patternId == s.ID && x.patternId != null).ToList();
                        var p2 = new List<ComboBoxPairs>();
                        p2.Add(new ComboBoxPairs("请选择", "0"));
                        foreach (var itemstatu in statusList_b)
                        {
                            p2.Add(new ComboBoxPairs(itemstatu.statusName, itemstatu.ID.ToString()));
                        }
                        // Key combines category and pattern, e.g. cateId 5 and pattern 42 give
                        // "5_42".
                        source.Add(cateId.ToString() + "_" + s.ID, p2);
                        break;
                }

            }
            #endregion

            #region 服装
            var lc = new ListContext();
            var ra = new Dictionary<string, Object>();//C
            foreach (string objstr in outlist.Keys)
            {
                #region temp
                //把头编码取出来
                var o2 = JsonConvert.DeserializeObject<KeyValuePair<string, CooItemJoinDTO>>(objstr);

                //这里取附表pattern要按照每个类别取对应的
                if (o2.Value.joinCategoryId != null)
                {
                    // Rows with no joinCategoryId are skipped. Others are read with the patterns
                    // cached for their own category.
                    var subpat3 = CacheDataService.listPatternDTOs(o2.Value.joinCategoryId.Value);
                    //把子分类取出来
          
                    var templist2 = outViewLists.Where(x => x.joinCategoryId == o2.Value.joinCategoryId).ToList();

                    //先关联起来 有序
                    subpat3 = subpat3.Join(templist2, c => c.ID, d => d.joinPatternId, (c, d) => c).ToList();
                    //处理顺序(本窗口的模型和往常一样)，如果不是本窗口id
                    subpat3 = subpat3.OrderBy(x => x.ID).ToList();

                    //如果是本窗口
                    if (o2.Value.joinCategoryId == cateId)
                    {

                        // A row joined to the current category is read with the caller's subpats
                        // instead, in their given order.
                        subpat3 = subpats;
                    }
                    // R is keyed by the join Key. Two rows with the same Key make Add throw.
                    ra.Add(o2.Key, MakeStupid(outlist[objstr], subpat3));
                }
                #endregion

            }

            var ca = new List<object>();//C
            foreach (string itemstr in dp.listItems)
            {
                ca.Add(MakeStupid(itemstr, subpats));
            }

            // In list mode every item is kept, so C is a list, unlike the single object in the
            // view and edit contexts.
            lc.C = ca;
            lc.R = ra;
            lc.source = source;
            return lc;
            #endregion
        }
        #endregion
        /// <summary>
        /// 清理word
        /// </summary>
        public static string TidyRepair(string s)
        {
            string dst = string.Empty;
            // The text is fed to Tidy as UTF-8 bytes, matching the input encoding set below.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(s));

            using (var doc = TidyManaged.Document.FromStream(stream))
            {
                doc.ShowWarnings = false;
                doc.InputCharacterEncoding = TidyManaged.EncodingType.Utf8;
                doc.OutputCharacterEncoding = TidyManaged.EncodingType.Utf8;
                // Only the body content is written out, so the result can be embedded in a page
                // rather than returned as a full document.
                doc.OutputBodyOnly = TidyManaged.AutoBool.Yes;
                // Tidy cleans and repairs the markup with warnings turned off, and Save returns
                // the repaired text.
                doc.CleanAndRepair();
                dst = doc.Save();
            }
            stream.Close();

            return dst;
        }
        /// <summary>
        /// Reads values out of a serialized item string with regular expressions rather than a JSON
        /// parser. Property v{i} is set for the i-th pattern in the order of pats, converted by the
        /// pattern's type. The three slots after the patterns are then read as an int, a
        /// KeyValuePair and a double. The string's keys must therefore follow the same pattern
        /// order as pats.
        /// </summary>
        public static dynamic MakeStupid(this string a, List<CooItemPatternDTO> pats)
        {
            var i = 0;
            // For 10 patterns, num is 13, so StupidDynamic_13 is used with v0–v9 for the patterns
            // and v10, v11, v12 for the extra slots.
            var num = pats.Count + 3;//10个每个属性+1（0的 1到）2——11  一共12个属性
            var t = Type.GetType("CyvaVel.Core.StupidDynamic_" + num.ToString() + ",CyvaVel.Core", true);
            var dd = Activator.CreateInstance(t);
            var numslist = new List<int>();
            #region 文本类型允许为空
            // Only these text types may stay blank. A blank value of any other type is turned into
            // "null" below.
            numslist.Add(ConstValue.PatternType.SmallText);
            numslist.Add(ConstValue.PatternType.HTML);
            #endregion
            foreach (var p in pats)
            {
                // Captures the value after "v{i}": up to a comma followed by the next "vN" key, or
                // up to a closing brace at the end of the text. The quote after v{i} keeps "v1"
                // from matching "v10". For {"v0":"abc","v1":5}, i=0 captures "abc" with quotes and
                // i=1 captures 5.
                var reg = new Regex("\"v" + i.ToString() + "\":(({|\")?([\\s\\S]*?)(}|\")?)(,\\s*?\"v\\d+\"|}$)", RegexOptions.IgnoreCase);
                var m = reg.Match(a); //第四个括号是 错误的结果标记，匹配了v0匹配完</div>不会接着向下再匹配下一个v1
                // When nothing matches, group 1 is empty, which the next steps treat as a blank
                // value.
                var v = m.Groups[1].Value;
                // Strips surrounding quotes from string values. Braces of object or array values
                // stay, so they can be deserialized.
                v = v.Trim(new char[] { '"' });

                //有些假如不是数字或为null应设为为null
                if (p.pTypeId != null && !numslist.Contains(p.pTypeId.Value) && string.IsNullOrWhiteSpace(v))
                {
                    v = "null";
                }
                switch (p.pTypeId)
                {
                    case ConstValue.PatternType.CheckBox:
                        // Only "true" in any letter case gives true. Anything else, "null"
                        // included, gives false.
                        var Checkv = (v.ToLower() == "true") ? true : false;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Checkv, null);
                        break;
                    case ConstValue.PatternType.MultiSelect:
                        // A value that is not an integer, including "null", becomes 0, the value
                        // of the placeholder option in the combo lists.
                        int Intv = v.IsInt() ? Convert.ToInt32(v) : 0;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Intv, null);
                        break;
                    case ConstValue.PatternType.Date:
                        DateTime? Datev = null;
                        // A value that does not parse as a date leaves null. Conversion uses the
                        // current culture.
                        if (v.IsDateTIme()) Datev = Convert.ToDateTime(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Datev, null);
                        break;
                    case ConstValue.PatternType.Number:

                        int? IntegerN = null;
                        if (v.IsInt()) IntegerN = Convert.ToInt32(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, IntegerN, null);
                        break;
                    case ConstValue.PatternType.Decimal:
                        double? Numericv = null;
                        // Decimal patterns are stored as a nullable double, parsed with the
                        // current culture.
                        if (v.IsDouble()) Numericv = Convert.ToDouble(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Numericv, null);
                        break;
                    case ConstValue.PatternType.SmallText:
                        v = v.JsonQuote();
                        // A literal null in the source becomes an empty string, because blank
                        // SmallText was not changed to "null" above.
                        if (v == "null") v = string.Empty;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, v, null);
                        break;
                    case ConstValue.PatternType.HTML:
                        v = TidyRepair(v.JsonQuote()); //v = v.JsonQuote();   这里不是去讲字符串转义，而是把json串里面的引号转义成\" //感觉向数据库里存储之前应该讲json串转义，不然会影响express工具的解析，所以这里要反转义
                        //去除空格换行,空白内容
                        v = v.Trim();
                        // Results made only of null, escaped \r or \n, newlines or whitespace
                        // become empty. For example, "null\r\n" written with literal backslashes
                        // is cleared.
                        if (v == "null" || v == @"\r" || v == @"\n" || v == @"\n" || System.Text.RegularExpressions.Regex.IsMatch(v, @"^(null|\\r|\\n|\n|\s)+$"))
                            v = string.Empty;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, v, null);
                        break;
                    case ConstValue.PatternType.Attachments:
                        var alist = new List<AttachmentDTO>();
                        // Blank or null values become an empty list, so GetPatternObject10 can
                        // append them without a null check.
                        if (v.ToLower() != "null")
                            alist = JsonConvert.DeserializeObject<List<AttachmentDTO>>(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, alist, null);
                        break;
                    case ConstValue.PatternType.Picture:
                        // A missing picture becomes an empty AttachmentDTO. Its ID is not above
                        // zero, so MakeAttachment shows only the add link.
                        var a2 = new AttachmentDTO();

                        if (v.ToLower() != "null")
                            a2 = JsonConvert.DeserializeObject<AttachmentDTO>(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, a2, null);
                        break;
                    case ConstValue.PatternType.NamePlus://2014-07
                        var u = new cUser();
                        if (v.ToLower() != "null")
                            u = JsonConvert.DeserializeObject<cUser>(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, u, null);
                        break;
                    case ConstValue.PatternType.MultiSelectWord:
                        int Intv2 = v.IsInt() ? Convert.ToInt32(v) : 0;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Intv2, null);
                        break;
                    case ConstValue.PatternType.Inherit:
                        // An empty Inherit value stays a default pair with a null Key, which
                        // GetPatternObject14 skips.
                        var temp = new KeyValuePair<string, CooItemJoinDTO>();
                        if (v.ToLower() != "null")
                        {
                            temp = JsonConvert.DeserializeObject<KeyValuePair<string, CooItemJoinDTO>>(v);
                        }
                        dd.GetType().GetProperty("v" + i).SetValue(dd, temp, null);
                        break;
                    case ConstValue.PatternType.LastModifier:
                        // No null check here: Json.NET turns the text null into a null cUser, so a
                        // blank modifier stores null.
                        var temp2 = JsonConvert.DeserializeObject<cUser>(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, temp2, null);
                        break;
                    case ConstValue.PatternType.JoinMulti:
                        int Intv3 = v.IsInt() ? Convert.ToInt32(v) : 0;
                        dd.GetType().GetProperty("v" + i).SetValue(dd, Intv3, null);
                        break;
                    case ConstValue.PatternType.Tag:
                        var tagList = new List<CooTagNormalDTO>();
                        if (v.ToLower() != "null")
                            tagList = JsonConvert.DeserializeObject<List<CooTagNormalDTO>>(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, tagList, null);
                        break;
                    case ConstValue.PatternType.Index:
                        int? weimaId = null;
                        if (v.ToLower() != "null")
                            weimaId = Convert.ToInt32(v);
                        dd.GetType().GetProperty("v" + i).SetValue(dd, weimaId, null);
                        break;
                    default:
                        dd.GetType().GetProperty("v" + i).SetValue(dd, v, null);
                        break;
                }

                // The index advances for every pattern, whatever its type, so v{i} always matches
                // list position i.
                i++;
            }
            //用最后三个指告诉新类用这三个作为保留附件的id,joinpattern,还有价格
            var num3 = pats.Count + 3 - 3;
            // The first extra slot has index pats.Count. Its pattern ends at any closing brace,
            // not only the last one, and its value is stored as an int that defaults to 0.
            var r = new Regex(@"""v" + num3.ToString() + @""":(({|"")?([\s\S]*?)(}|"")?)(,\s*?""v\d+""|})", RegexOptions.IgnoreCase);
            var m6 = r.Match(a);
            var v3 = m6.Groups[1].Value;
            var Intv4 = v3.IsInt() ? Convert.ToInt32(v3) : 0;
            dd.GetType().GetProperty("v" + (num3).ToString()).SetValue(dd, Intv4, null);

            var num4 = pats.Count + 3 - 2;
            var r2 = new Regex(@"""v" + num4.ToString() + @""":(({|"")?([\s\S]*?)(}|"")?)(,\s*?""v\d+""|})", RegexOptions.IgnoreCase);
            var m7 = r2.Match(a);
            var v4 = m7.Groups[1].Value;
            var temp3 = new KeyValuePair<string, CooItemJoinDTO>();
            // The second extra slot is a join pair. It stays default when the value is blank or
            // null.
            if (!string.IsNullOrWhiteSpace(v4) && v4.ToLower() != "null")
                temp3 = JsonConvert.DeserializeObject<KeyValuePair<string, CooItemJoinDTO>>(v4);
            dd.GetType().GetProperty("v" + (num4).ToString()).SetValue(dd, temp3, null);

            var num5 = pats.Count + 3 - 1;
            var r3 = new Regex(@"""v" + num5.ToString() + @""":(({|"")?([\s\S]*?)(}|"")?)(,\s*?""v\d+""|})", RegexOptions.IgnoreCase);
            var m8 = r3.Match(a);
            var v5 = m8.Groups[1].Value;
            // The last extra slot is a double that defaults to 0 when absent or not numeric.
            var Doublev = v5.IsDouble() ? Convert.ToDouble(v5) : 0d;
            dd.GetType().GetProperty("v" + (num5).ToString()).SetValue(dd, Doublev, null);
            return dd;
        }
        /// <summary>
        ///  替换标记{Coo:doubleins A_prodName /}
        /// </summary>
        /// <param name="content">原内容</param>
        /// <returns></returns>
        public static string CooTagRelace(string content)
        {
            content = Regex.Replace(content, @"{\s*?Coo\s*?:\s*?([\S]+)\s*?([\S]+)\s*?}",
                                    match =>
                                    {
                                        var folder = string.Empty;
                                        // Template names beginning with "udc" are looked up in the
                                        // udc subfolder.
                                        if (match.Groups[1].Value.StartsWith("udc")) folder = "udc/";
                                        var fileName = BaseDirectory() + "template/system/" + folder +
                                                       match.Groups[1].Value +
                                                       ".cshtml";
                                        // A marker whose template file does not exist stays in the
                                        // content unchanged.
                                        if (!File.Exists(fileName))
                                            return match.Value;
                                        string source;
                                        using (var reader = new StreamReader(fileName, Encoding.UTF8))
                                        {
                                            // The file is read again for every marker; nothing is
                                            // cached between matches.
                                            source = reader.ReadToEnd();
                                        }

                                        switch (match.Groups[1].Value)
                                        {
                                            case "etextJoin":
                                            case "etextParent":
                                            case "ctextJoin":
                                            case "ctextParent":
                                            case "ctextMultiJoin":
                                            case "etextMultiJoin":
                                            case "retextJoin":
                                            case "retextParent":
                                            case "rctextJoin":
                                            case "rctextParent":
                                            case "rctextMultiJoin":
                                            case "retextMultiJoin":
                                                // For these join and parent templates, ARG holds two
                                                // names separated by a comma, e.g. "a,b" sets
                                                // {{name}} to a and {{rname}} to b. An ARG without a
                                                // comma has no second part, and indexing it throws
                                                // IndexOutOfRangeException.
                                                source = source.Replace("{{name}}", match.Groups[2].Value.Split(',')[0]);
                                                source = source.Replace("{{rname}}", match.Groups[2].Value.Split(',')[1]);
                                                break;
                                            default:
                                                // All other templates receive the whole ARG as
                                                // {{name}}.
                                                source = source.Replace("{{name}}", match.Groups[2].Value);
                                                break;

                                        }



                                        return source;
                                    }, RegexOptions.IgnoreCase);
            // Where two prefixes end up adjacent, the second is removed, e.g. "__c__cName" becomes
            // "__cName", leaving a single "__c" or "__j" prefix.
            content = Regex.Replace(content, @"(?<=__(c|j))__(c|j)", "", RegexOptions.IgnoreCase);
            return content;
        }
        /// <summary>
        /// 替换标记{Coo:doubleins A_prodName /}
        /// </summary>
        /// <param name="content">原内容</param>
        /// <param name="i">别名问题之模板序号</param>
        /// <returns></returns>
        public static string CooTagRelace(string content, int i)
        {
            // Same expansion as the one-argument overload; the extra step afterwards renames the
            // model reference for template number i.
            content = Regex.Replace(content, @"{\s*?Coo\s*?:\s*?([\S]+)\s*?([\S]+)\s*?}",
                                    match =>
                                    {
                                        var folder = string.Empty;
                                        if (match.Groups[1].Value.StartsWith("udc")) folder = "udc/";
                                        var fileName = BaseDirectory() + "template/system/" + folder +
                                                       match.Groups[1].Value +
                                                       ".cshtml";
                                        if (!File.Exists(fileName))
                                            return match.Value;
                                        string source;
                                        using (var reader = new StreamReader(fileName, Encoding.UTF8))
                                        {
                                            source = reader.ReadToEnd();
                                        }

                                        switch (match.Groups[1].Value)
                                        {
                                            case "etextJoin":
                                            case "etextParent":
                                            case "ctextJoin":
                                            case "ctextParent":
                                            case "ctextMultiJoin":
                                            case "etextMultiJoin":
                                            case "retextJoin":
                                            case "retextParent":
                                            case "rctextJoin":
                                            case "rctextParent":
                                            case "rctextMultiJoin":
                                            case "retextMultiJoin":
                                                source = source.Replace("{{name}}", match.Groups[2].Value.Split(',')[0]);
                                                source = source.Replace("{{rname}}", match.Groups[2].Value.Split(',')[1]);
                                                break;
                                            default:
                                                source = source.Replace("{{name}}", match.Groups[2].Value);
                                                break;

                                        }



                                        return source;
                                    }, RegexOptions.IgnoreCase);
            content = Regex.Replace(content, @"(?<=__(c|j))__(c|j)", "", RegexOptions.IgnoreCase);
            // Each "M." preceded by a character other than a letter or underscore becomes
            // "__M{i}.", e.g. with i=2 "@M.v0" becomes "@__M2.v0". An "M." at the very start of
            // the content has no preceding character and stays.
            content = Regex.Replace(content, @"(?<=[^_a-zA-Z])M\.", "__M" + i.ToString() + ".");
            return content;
        }

        public static string HtmlR(string content, string elementName, string value)
        {
            // Replaces every {Coo:elementName /} marker, spaces allowed, with value. elementName
            // goes into the pattern unescaped, and "$" sequences in value are read as
            // Regex.Replace substitutions.
            return Regex.Replace(content, @"{\s*?Coo\s*?:\s*?" + elementName + @"\s*?\/\s*?}", value, RegexOptions.IgnoreCase);
        }
        #region 标签
        /// <summary>
        /// coo:input
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeInput(CooItemPatternDTO cp, string value)
        {
            var required = string.Empty;
            //验证的一些问题

            if (cp.required != null && cp.required.Value)
            {
                // Custom attributes such as req, uni, cat, tag and vad carry the field's rules
                // into the markup for the page's script.
                required = "req=\"true\"";

            }
            var unique = string.Empty;
            //验证的一些问题
            if (cp.isUnique == true && cp.isUnique != null)
            {
                unique = "uni=\"true\"";
            }

            var s = string.Empty;
            // The label pName and the id and name eName are inserted without encoding. The value
            // is HTML-encoded, and the validator is URI-escaped by Esc so it cannot break out of
            // the quoted attribute.
            s = "<span >" + cp.pName + " : </span>"
             + "<input " + unique + " cat=\"" + cp.categoryId + "\" tag=\"edit\"  " + required
             + " vad=\"" + Esc(cp.validator) + "\" type=\"text\" id=\"" + cp.eName + "\"  name=\"" + cp.eName + "\"  value=\""
             + HtmlText(value) + "\"  />" + (cp.required != null && cp.required.Value ? "*" : "");

            if (cp.isUnique == true && cp.isUnique != null)
            {
                // Unique fields also get this marker text after the input.
                s += "(w1)";
            }
            return s;

        }
        /// <summary>
        ///普通Memo
        /// </summary>
        /// <param name="cp">字段定义</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static string MakeTextArea(CooItemPatternDTO cp, string value)
        {
            //验证的一些问题
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";

            }
            var s = string.Empty;
            // The value is inserted as markup, not encoded, so HTML content such as Tidy-cleaned
            // text from MakeStupid renders. The link passes eName and the pattern ID to
            // openTextarea.
            s = "<span >" + cp.pName + " : </span>"
            + "<div tag=\"edit\" contentEditable=true  class=\"prompt2\"  " + required
            + " vad=\"" + Esc(cp.validator) + "\"  id=\"" + cp.eName + "\"  name=\"" + cp.eName + "\"    >" + value + "</div>" +
            "<a href=\"#\" onclick=\"openTextarea('" + cp.eName + "','" + cp.ID.ToString() + "')\"  >编辑器</a>"
            ;

            return s;
        }

        /// <summary>
        ///普通Memo
        /// </summary>
        /// <param name="cp">字段定义</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static string MakeTextAreaView(CooItemPatternDTO cp, string value)
        {
            var s = string.Empty;
            // Read-only variant with no validation attributes and no editor link; the value is
            // still inserted as raw markup.
            s = "<div contentEditable=true  style=\"padding-left:10px;\" id=\"" + cp.eName + "\"  name=\"" + cp.eName + "\"    >" + value + "</div>";

            return s;
        }
        /// <summary>
        /// 这个关联的顺序不受当前循环顺序控制
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="value"></param>
        /// <param name="joinCateId"></param>
        /// <returns></returns>
        public static string MakeInputJoin(CooItemPatternDTO cp, string value, int joinCateId)
        {

            //验证的一些问题
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";

            }
            var s = string.Empty;
            // jon="true" marks a join field, and cat holds the joined category. The select link
            // passes the pattern ID and joinCateId.
            s = "<span >" + cp.pName + " : </span>"
             + "<input tag=\"edit\" jon=\"true\" cat=\"" + joinCateId + "\"  " + required
             + " vad=\"" + Esc(cp.validator) + "\" type=\"text\" id=\"" + cp.eName + "\"  name=\"" + cp.eName + "\"  value=\"" + HtmlText(value) + "\"  />" +
             "<a href=\"#\" onclick=\"openSelect('" + cp.ID.ToString() + "','" + joinCateId.ToString() + "');\" >选择</a>"
             ;

            return s;
        }
        public static string MakeInputParent(CooItemPatternDTO cp, string value, int joinCateId)
        {

            //验证的一些问题
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";

            }
            var s = string.Empty;

            // pat="true" marks a parent field. cat carries joinCateId, while the select link
            // passes the pattern's own categoryId.
            s = "<span >" + cp.pName + " : </span>" +
            "<input tag=\"edit\" pat=\"true\" cat=\"" + joinCateId + "\"  " + required
            + " vad=\"" + Esc(cp.validator) + "\" type=\"text\" id=\"" + cp.eName + "\"  name=\""
            + cp.eName + "\"  value=\"" + HtmlText(value) + "\"  /> <a href=\"#\" onclick=\"openSelect('" + cp.ID.ToString() + "','" + cp.categoryId.ToString() + "');\" >选择</a>"
            ;

            return s;
        }
        //转义部分unicode为%的字符串
        public static string Esc(string s)
        {
            // Null or blank input is returned unchanged. A null then appears as nothing when
            // concatenated.
            if (string.IsNullOrWhiteSpace(s)) return s;
            // EscapeUriString percent-encodes characters not allowed in a URI, e.g. a space
            // becomes %20 and a double quote becomes %22.
            return System.Uri.EscapeUriString(s);
        }

        private static string HtmlText(string s)
        {
            // WebUtility.HtmlEncode turns <, >, &, " and ' into entities. Null passes through as
            // null.
            return WebUtility.HtmlEncode(s);
        }

        internal static string JsText(string s)
        {
            // Escapes text for a single-quoted JavaScript literal. Backslashes go first so the
            // later escapes are not doubled, e.g. a'b becomes a\'b. "<" becomes \x3c. A null
            // argument throws.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("<", "\\x3c").Replace("\r", "\\r").Replace("\n", "\\n");
        }


        public static string MakeDateInput(CooItemPatternDTO cp, string value)
        {
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";
            }
            var s = string.Empty;
            // The date-pick class marks the input for the page's date picker. There is no
            // uniqueness attribute, unlike MakeInput.
            s = "<span >" + cp.pName + " : </span>"
             + "<input   class=\"date-pick\"  tag=\"edit\"  " + required + " vad=\"" + Esc(cp.validator) + "\" type=\"text\" id=\"" + cp.eName + "\"  name=\"" + cp.eName + "\"  value=\""
             + HtmlText(value) + "\"  />"
             ;

            return s;
        }
        public static string MakeLabel(CooItemPatternDTO cp, string value)
        {

            var s = string.Empty;
            // The value is appended as raw markup after the label.
            s = "<span >" + cp.pName + " : </span>"
             + value;

            return s;
        }
        /// <summary>
        ///生成多选dropdown
        /// </summary>
        /// <param name="list"></param>
        /// <param name="selectedValue"></param>
        /// <param name="cp"></param>
        /// <returns></returns>
        public static string MakeTreeSelect(List<ComboBoxPairs> list, string selectedValue, CooItemPatternDTO cp)
        {
            //验证的一些问题
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";

            }
            var s = string.Empty;
            // Renders a multi-select list with every option unselected; the script that follows
            // applies the selection.
            s = "<span >" + cp.pName + " : </span>" +
                     " <select " + required + " multiple=\"multiple\" id=\"" + cp.eName + "\" name=\"" + cp.eName + "\" size=\"12\" style=\"width:300px;\">";
            foreach (var obj in list)
            {
                s += "<option value=\"" + HtmlText(obj._Value) + "\"  >" + HtmlText(obj._Key) + "</option>";
            }
            s += "</select>";
            //value有多个值，用逗号隔开
            s += " <script>\r\n                                        $(function(){\r\n                                                                            $('#" + cp.eName + "').multipleSelect();";

            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                // A comma-separated value becomes an array of quoted items, e.g. "3,7" becomes
                // '3','7', giving setSelects(['3','7']). JsText first escapes quotes and
                // backslashes inside the values.
                selectedValue = JsText(selectedValue).Replace(",", "','");
                selectedValue = "'" + selectedValue + "'";
                s += "  $('#" + cp.eName + "').multipleSelect(\"setSelects\", [" + selectedValue + "]); ";
            }
            s += "      });\r\n                                </script>";

            return s;
        }
        /// <summary>
        /// 生成单选combobox
        /// </summary>
        /// <param name="list"></param>
        /// <param name="selectedValue"></param>
        /// <param name="cp"></param>
        /// <returns></returns>
        public static string MakeSelect(List<ComboBoxPairs> list, string selectedValue, CooItemPatternDTO cp)
        {
            //验证的一些问题
            var required = string.Empty;

            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";

            }
            var s = string.Empty;
            s = "<span>" + cp.pName + " :</span>" + //pName
            " <select tag=\"edit\" " + required + " name=\"" + cp.eName + "\" id=\"" + cp.eName + "\" >";
            foreach (var o in list)
            {
                // Ordinal string comparison. Every option whose value equals selectedValue is
                // marked selected, so "0" selects the placeholder option.
                if (o._Value == selectedValue)
                {
                    s += "<option value=\"" + HtmlText(o._Value) + "\" selected=\"selected\" >" + HtmlText(o._Key) + "</option>";
                }
                else
                {
                    s += "<option value=\"" + HtmlText(o._Value) + "\" >" + HtmlText(o._Key) + "</option>";
                }
            }
            s += "</select>";



            return s;
        }
        /// <summary>
        /// 生成单选combobox
        /// </summary>
        public static string MakeSelectAuth(List<ComboBoxPairs> list, string selectedValue, CooItemPatternDTO cp)
        {
            //验证的一些问题
            var required = string.Empty;
            if (cp.required != null && cp.required.Value)
            {
                required = "req=\"true\"";
            }
            var s = string.Empty;
            s = "<span>" + cp.pName + " :</span>" + //pName
            " <select auth=\"true\" tag=\"edit\" " + required + " name=\"" + cp.eName + "\" id=\"" + cp.eName + "\" >";
            foreach (var o in list)
            {
                if (o._Value == selectedValue)
                {
                    s += "<option value=\"" + HtmlText(o._Value) + "\" selected=\"selected\" >" + HtmlText(o._Key) + "</option>";
                }
                else
                {
                    s += "<option value=\"" + HtmlText(o._Value) + "\" >" + HtmlText(o._Key) + "</option>";
                }
            }
            s += "</select>";



            return s;
        }
        public static string MakeCheckBox(string Value, CooItemPatternDTO cp )
        {
            var s = string.Empty;
            var z = string.Empty;
            // Checked only for "true" in any letter case. A null Value throws.
            if (Value.ToLower() == "true")
            {
                z = " checked=\"checked\" ";
            }
            s = "<span>" + cp.pName + " :</span> <input type=\"checkbox\" tag=\"edit\"   name=\"" + cp.eName + "\" id=\"" + cp.eName + "\"  " + z + "  /> ";
            return s;
        }

        public static string MakeAttachment(AttachmentDTO a, CooItemPatternDTO cp)
        {
            var t = string.Empty;

            // A missing size counts as 0.
            var size = a.ContentSize != null ? a.ContentSize.Value : 0;
            // With a stored attachment, the item shows the thumbnail or file name from
            // MakeHtmlImg, its size and a delete link that passes both the attachment ID and the
            // pattern ID.
            if (a.ID > 0)
            {
                t = "<span>"+ cp.pName + " :</span>" +
                "<a href=\"#\"   onclick=\"addFilesSingle(" + cp.ID + ")\"   > 添加附件 </a><ul  id=\"" + cp.eName + "\" ><li tag=\"" + a.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + a.ID +
                ")\"  >" + S.MakeHtmlImg(a) + "(" + cs.fileZise(size) + ")</a> <a href=\"#\" onclick=\"delFileSingle('" + a.ID + "','" + cp.ID + "')\"  >删除</a></li></ul>";
            }
            else
            {
                // Without one, only the add link and an empty list with id eName are rendered.
                t = "<span>" + cp.pName + " :</span>" +
                "<a href=\"#\"   onclick=\"addFilesSingle(" + cp.ID + ")\"   > 添加附件 </a><ul  id=\"" + cp.eName + "\" ></ul>";
            }
            return t;
        }

        public static string MakeAttachmentView(AttachmentDTO a, CooItemPatternDTO cp)
        {
            var t = string.Empty;

            var size = a.ContentSize != null ? a.ContentSize.Value : 0;
            if (a.ID > 0)
            {
                // Read-only form: same item without the add and delete links.
                t = "<span>" + cp.pName + " :</span> <ul><li tag=\"" + a.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + a.ID + ")\"  >" + S.MakeHtmlImg(a) + "(" + cs.fileZise(size) +
                    ")</a> </li></ul>";
            }
            else
            {
                t = "<span>" + cp.pName + " :</span> <ul id=\"" + cp.eName + "\"></ul>";
            }
            return t;
        }

        public static string MakeAttachmentList(List<AttachmentDTO> atts, CooItemPatternDTO cp)
        {
            var t = string.Empty;
            // The list id "attlist" is fixed, so every field rendered by this method on one page
            // shares it. addFiles gets no pattern ID.
            t = "<div name=\"" + cp.eName + "\" id=\"" + cp.eName + "\"  ><span>" + cp.pName + " :</span> <a href=\"#\"   onclick=\"addFiles()\"   > 添加附件 </a><ul id=\"attlist\" >";
            foreach (var obj in atts)
            {
                int size;
                // A null size becomes 0 before formatting.
                if (obj.ContentSize == null) size = 0;
                else size = obj.ContentSize.Value;
                t += "<li tag=\"" + obj.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + obj.ID + ")\"  >" + S.MakeHtmlImg(obj) + "(" + cs.fileZise(size) +
                ")</a> <a href=\"#\" onclick=\"delFile(" + obj.ID + ")\"  >删除</a></li>";
            }
            t += "</ul></div>";
            return t;
        }
        public static string MakeAttachmentListView(List<AttachmentDTO> atts, CooItemPatternDTO cp)
        {
            var t = string.Empty;
            t = "<div name=\"" + cp.eName + "\" id=\"" + cp.eName + "\"  ><ul id=\"attlist\" >";
            foreach (var obj in atts)
            {
                // ContentSize is inserted as its raw number here, and a null size gives empty
                // parentheses.
                t += "<li tag=\"" + obj.ID + "\"> <a href=\"#\" onclick=\"showFiles(" + obj.ID + ")\"  >" + S.MakeHtmlImg(obj) + "(" + obj.ContentSize + ")</a></li>";
            }
            t += "</ul></div>";
            return t;
        }
        #endregion
    }

}
