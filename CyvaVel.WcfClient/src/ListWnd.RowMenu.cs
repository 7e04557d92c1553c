/*
 * Context-menu handlers for rows of the list window. Each handler finds the checked rows by
 * calling the browser script "getChecked" and then parsing selectHtmlcheckBox, which it reads
 * right after that call. Single-row actions take the first checked id, and bulk actions take every
 * id. They then call the cisf service or open another window. Handlers that change data finish
 * with pageSearch so the list reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System.IO.Compression;
using MahApps.Metro.Controls;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
	/// <summary>
	/// ListWnd.xaml 的交互逻辑
	/// </summary>
	public partial class ListWnd : MetroWindow
	{
		/// <summary>
		/// Reads the template ID and cateId from the menu item's dynamic Tag rather than the
		/// window's cateId field, and opens CreateWindow only when a row is checked.
		/// </summary>
		private void muSp_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (MenuItem)sender;
			dynamic tag = menuItem.Tag;
			int newId = Convert.ToInt32(tag.ID);
			int cateId = Convert.ToInt32(tag.cateId);
			int selectedItemId = GetCheckbox();
			if (selectedItemId > 0)
			{
				var cc = new CreateWindow(newId, cateId, selectedItemId);
				cc.Show();
			}
		}



		/// <summary>
		/// Returns every checked row id, or an empty list when Context.C is empty or nothing is
		/// checked. For example, "checkbox_3,checkbox_7" gives [3, 7].
		/// </summary>
		private List<int> GetCheckboxList()
		{
			List<int> ids = new List<int>();
			if (Context.C.Count == 0)
			{
				return ids;
			}
			mainBrowser.InvokeScript("getChecked");
			if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
			{
				return ids;
			}
			// Not anchored, so each checkbox_N occurrence in the string is collected.
			Regex reg = new Regex(@",?checkbox_(\d+)", RegexOptions.IgnoreCase);
			MatchCollection m = reg.Matches(selectHtmlcheckBox);
			for (int i = 0; i < m.Count; i++)
			{
				ids.Add(Convert.ToInt32(m[i].Groups[1].Value));

			}
			return ids;
		}

		/// <summary>
		/// Returns the first checked row id, or 0 when Context.C is empty or nothing is checked;
		/// callers treat 0 as no selection.
		/// </summary>
		private int GetCheckbox()
		{
			if (Context.C.Count == 0)
			{
				return 0;
			}
			mainBrowser.InvokeScript("getChecked");
			if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
			{
				return 0;
			}
			// Anchored with ^, so only a checkbox id at the very start of the string is read.
			Regex reg = new Regex(@"^,?checkbox_(\d+)", RegexOptions.IgnoreCase);
			string d = reg.Match(selectHtmlcheckBox).Groups[1].Value;
			return Convert.ToInt32(d);

		}

		/// <summary>
		/// Asks first, with No as the default, then deletes with one service call per id before
		/// showing the message and reloading.
		/// </summary>
		private void del1_Click(object sender, RoutedEventArgs e)
		{
			var msg = MessageBox.Show(S.G("delAlert"), "确定", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (msg == MessageBoxResult.Yes)
			{
				List<int> ids = GetCheckboxList();
				if (ids.Count == 0)
				{
					return;
				}
				foreach (var id in ids)
				{
					cisf.Instance.DeleteItemByID(id, cateId);
				}
				MessageBox.Show(S.G("deleted"));
				pageSearch();
			}
		}

		private void del3_Click(object sender, RoutedEventArgs e)
		{
			List<int> ids = GetCheckboxList();
			if (ids.Count == 0)
			{
				return;
			}
			// Sends all ids in a single call, unlike del1, which loops.
			cisf.Instance.FindBack(ids, cateId);
			MessageBox.Show(S.G("find"));
			pageSearch();
		}

		private void del2_Click(object sender, RoutedEventArgs e)
		{
			List<int> ids = GetCheckboxList();
			if (ids.Count == 0)
			{
				return;
			}
			// Passes the whole id list in one call, then reloads.
			cisf.Instance.FakeDeleteItemByID(ids, cateId);
			MessageBox.Show(S.G("deleted"));
			pageSearch();
		}

		private void qViewItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (MenuItem)sender;
			// The flow id comes from the menu item's Tag.
			int flowId = Convert.ToInt32(menuItem.Tag);
			int selectedItemId = GetCheckbox();
			if (selectedItemId > 0)
			{
				ViewFlow vf = new ViewFlow(flowId, cateId, selectedItemId);
				vf.Show();
			}

		}

		protected void itemLog_Click(object sender, RoutedEventArgs e)
		{

			int selectedItemId = GetCheckbox();
			if (selectedItemId > 0)
			{
				DataLog vf = new DataLog(selectedItemId, cateId);
				vf.Show();
			}
		}

		private void qItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (MenuItem)sender;
			int flowId = Convert.ToInt32(menuItem.Tag);
			// Needs no checked row, only a current category.
			if (cateId > 0)
			{
				QuickIWindow iwin = new QuickIWindow(cateId, flowId);
				iwin.Show();
			}
		}

		private void qEditItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (MenuItem)sender;
			int flowId = Convert.ToInt32(menuItem.Tag);
			if (cateId > 0 && Context.C.Count > 0)
			{
				CooItemPatternDTO itemPat = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList()[0];
				List<int> ids = GetCheckboxList();
				// QuickEditWindow takes the checked ids as strings.
				var idStrs = ids.Select(b=>b.ToString()).ToList();
				QuickEditWindow iwin = new QuickEditWindow(cateId, flowId, idStrs);
				iwin.Show();
			}
		}


		private void qExportItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (MenuItem)sender;
			int flowId = Convert.ToInt32(menuItem.Tag);
			if (cateId > 0)
			{

				ExportData wf = new ExportData(this.listSearchConditions, flowId, cateId, pageId, subpats);
				// Opens modally with the current search conditions and page, so the list stays
				// blocked until the export window closes.
				wf.ShowDialog();
			}
		}

		protected void workFlowLog_Click(object sender, RoutedEventArgs e)
		{
			// Passes the first checked row's id, or 0 when nothing is checked, as the window's
			// first argument.
			var flowId = GetCheckbox();
			WorkFlowLog vf = new WorkFlowLog(flowId, cateId);
			vf.Show();
		}
	}
}
