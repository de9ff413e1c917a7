/*
 * A document hosts a SmartGridControl and forwards editing and auto-refresh commands to it. The
 * constructor links the control to the document before installing it as the client control. It
 * starts with no connection and an auto-refresh interval of 15, which ActionBarLevel reads and
 * writes. SendToAutomation passes the document's file name to the automation action through
 * reflection.
 */
using Quest.Toad.ActionManagement;
using Quest.Toad.Gui;
using Quest.Toad.SmartGrid;
using System;
using System.Reflection;
using System.Windows.Forms;


namespace Quest.Toad.Implementation.SmartGrid
{
	public class SmartGridDocument : ToadDocument
	{
		public int AutoRefreshInterval
		{
			get ;
			set ;
		}
		public SmartGridDocument()
		{
			base.Guid = new Guid("7F07A36C-5549-470A-84C0-7349775C7810");
			SmartGridControl control = new SmartGridControl();
			control.InitializeDocument(this);
			base.ClientControl = control;
			base.ImageIndex = AssemblyExtension.ImageIndex(AssemblyExtension.Icons.SmartGrid);
			this.Connection = null;
			this.AutoRefreshInterval = 15;
		}
		public void EditModel()
		{
			((SmartGridControl)base.ClientControl).EditModel();
		}
		public void ToggleAutoRefresh()
		{
			((SmartGridControl)base.ClientControl).RunAutorefresh(this.AutoRefreshInterval);
		}
		public void ToggleAutoRefreshUpdate(DevExpress.XtraBars.BarItem item)
		{
			DevExpress.XtraBars.BarButtonItem barItem = item as DevExpress.XtraBars.BarButtonItem;
			if (barItem != null)
			{
				barItem.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
				barItem.Enabled = true;
				// The button image follows the control's autoRefreshEnable flag: TimerOFF while it
				// is set, TimerOn otherwise.
				if (((SmartGridControl)base.ClientControl).autoRefreshEnable)
				{
					barItem.ImageIndex = AssemblyExtension.ImageIndex(AssemblyExtension.Icons.TimerOFF);
					return;
				}
				barItem.ImageIndex = AssemblyExtension.ImageIndex(AssemblyExtension.Icons.TimerOn);
			}
		}
		public void SendToAutomation()
		{
			// Only a document that can close and has a non-empty file name is sent.
			if (base.CanClose && !string.IsNullOrEmpty(this.FileName))
			{
				ActionEntry actionByName = ActionManager.GetActionByName("Automation.ToadAutomation");
				// Skipped when the action is missing or unlicensed. Otherwise SetupSmartGridScript
				// is looked up by name on the action's type and invoked as a static method with
				// the file name.
				if (actionByName != null && !actionByName.NotLicensed)
				{
					Type actionType = actionByName.Invoker.ActionType;
					MethodInfo method = actionType.GetMethod("SetupSmartGridScript");
					method.Invoke(null, new object[] { this.FileName });
				}
			}
		}
	}
}
