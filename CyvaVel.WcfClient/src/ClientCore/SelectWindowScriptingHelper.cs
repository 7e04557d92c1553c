/*
 * A COM-visible helper that lets script in the select window's browser call back into the window.
 * The public methods forward tagging calls, filter checkbox ids, and turn a clicked row number
 * into a selection. GetCheckList and selectIndex both read a per-row integer by reflection. The
 * property name is "v" plus the patternMapping value for the first Index-type pattern.
 * GetCheckList writes its result to the window's selectHtmlcheckBox. selectIndex raises
 * OnSelectEvent and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.Reflection;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore {
	/// <summary>
	/// ComVisible exposes the public methods to COM callers, and the Demand requires every caller
	/// on the stack to hold full trust.
	/// </summary>
	[PermissionSet( SecurityAction.Demand, Name = "FullTrust" )]
	[ComVisible( true )]
    public class SelectWindowScriptingHelper : BaseScriptingHelper
    {

        private SelectWindow mExternalWPF;
        public SelectWindowScriptingHelper(SelectWindow w) {
			mExternalWPF = w; 
			// wb is the inherited browser field, bound here to the window's mainBrowser.
			wb = w.mainBrowser;
			subpats = subpats;
        }
        public void GetCheckList(String s)
        {
            
            List<CooItemPatternDTO> clist = mExternalWPF.subpats.Where(x=>x.pTypeId==ConstValue.PatternType.Index).ToList();
            // The type name ends in subpats.Count + 3 and is loaded from CyvaVel.Core;
            // throwOnError true makes a missing type throw instead of returning null.
            Type dynamicClass = Type.GetType("CyvaVel.Core.StupidDynamic_" + (mExternalWPF.subpats.Count+3) +",CyvaVel.Core" ,true);
            object _externalobj = Activator.CreateInstance(dynamicClass);
            List<int> selectIds = new List<int>();
            // For "checkbox_3,checkbox_7" this yields 3 and 7; the leading comma is optional and
            // case is ignored.
            Regex rg = new Regex(@",?checkbox_(\d+)", RegexOptions.IgnoreCase);
            MatchCollection mc = rg.Matches(s);


            for (int i = 0; i < mc.Count; i++)
            {
                selectIds.Add(Convert.ToInt32(mc[i].Groups[1].Value));
            }
            // clist[0] throws if no Index pattern exists, and the cast needs the property to hold
            // an int.
            List<int> realiy = mExternalWPF.Context.C.Select(x=>(int)_externalobj.GetType().GetProperty("v"+ mExternalWPF.patternMapping[clist[0].ID]).GetValue(x,null)).ToList();
            // The inner join keeps only ids found in both lists, in row order: rows [1,3,5] with
            // selected [3,7] give ["3"].
            List<String> cl= realiy.Join(selectIds, c => c, d => d, (c, d) => {return c.ToString(); }).ToList();

            
            string ll = String.Empty;
            foreach (string c in cl)
            {
                // Rebuilds the ",checkbox_N" form the regex accepts; no matches leave an empty
                // string.
                ll += ",checkbox_" + c.ToString();
            }
            mExternalWPF.selectHtmlcheckBox = ll;
         }
        public void tagExternal(string s,string ii)
        {
            mExternalWPF.tagExternal(s, ii);
        }

        public void tagRemoveExternal(string s, string ii)
        {
            mExternalWPF.tagRemoveExternal(s, ii);
        }

        public void selectIndex(string selectRow)
        {
            int itag = Convert.ToInt32(selectRow);
            List<CooItemPatternDTO> clist = mExternalWPF.subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
            Type dynamicClass = Type.GetType("CyvaVel.Core.StupidDynamic_" + (mExternalWPF.subpats.Count+3) +",CyvaVel.Core" ,true);
            object _externalobj = Activator.CreateInstance(dynamicClass);
            // Nothing happens unless a _cp with a positive ID is set.
            if (mExternalWPF._cp != null && mExternalWPF._cp.ID > 0)
            {
                if (mExternalWPF._cp.ID > 0)
                {
                    // Matches rows whose reflected value equals the clicked number.
                    List<dynamic> ss = mExternalWPF.Context.C.Where(x => (int)_externalobj.GetType().GetProperty("v" + mExternalWPF.patternMapping[clist[0].ID]).GetValue(x, null) == itag).ToList();
                    if (ss.Count > 0) { 
                   
                        // Only the first matching row is passed on, and the window closes after
                        // the event is raised.
                        mExternalWPF.OnSelectEvent(new SelectEventArgs(ss[0], mExternalWPF._cp, mExternalWPF.subpats));
                        mExternalWPF.Close();
                    }
                }
            }
        }
    }
}
