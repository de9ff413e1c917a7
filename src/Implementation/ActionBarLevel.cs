/*
 * A single shared spin-edit toolbar item shows and sets the auto-refresh interval of the active
 * SmartGridDocument, and accepts whole numbers from 1 to 99. CreateControl builds the instance on
 * first use and builds a new one when the old one's action entry has been disposed. User edits go
 * through Edit_EditValueChanged into the active document. When the notification subscription
 * reports a document switch, that document's interval is pushed back into the editor. Every write
 * made by code unhooks the change handler first, so showing a value never feeds it back into a
 * document.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Quest.Toad.ActionManagement;
using Quest.Toad.Implementation.SmartGrid;
using Quest.Toad.Notification;
using Quest.Toad.Util;
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace Quest.Toad.Implementation
{
	public sealed class ActionBarLevel : BarEditItem, IActionControl, IFocusEventSink
	{
		private IContainer components;
		private UIActionEntry entry;
		private RepositoryItemSpinEdit repositorySpinEdit;
		/// <summary>
		/// Shared by CreateControl, Instance and the static Text property; it is null until the
		/// first CreateControl call.
		/// </summary>
		private static ActionBarLevel instance;
		private void InitializeComponent()
		{
			this.components = new Container();
		}
		private ActionBarLevel(UIActionEntry entry, BarManager manager)
		{
			this.entry = entry;
			base.Manager = manager;
			this.repositorySpinEdit = new RepositoryItemSpinEdit();
			this.repositorySpinEdit.TextEditStyle = TextEditStyles.Standard;
			this.repositorySpinEdit.MinValue = 1m;
			this.repositorySpinEdit.MaxValue = 99m;
			this.repositorySpinEdit.IsFloatValue = false;
			base.Edit = this.repositorySpinEdit;
			this.Width = 60;
			base.EditValueChanged += new EventHandler(this.Edit_EditValueChanged);
			// Registered here and removed in Dispose, so CurrentDocumentChanged calls arrive for
			// as long as the item lives.
			NotificationManager.AddSubscriber(this);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				NotificationManager.RemoveSubscriber(this);
			}
			base.Dispose(disposing);
		}
		internal static ActionBarLevel Instance
		{
			get
			{
				return ActionBarLevel.instance;
			}
		}
		internal static string Text
		{
			get
			{
				if (ActionBarLevel.Instance == null)
				{
					return null;
				}
				return Convert.ToString(ActionBarLevel.Instance.EditValue);
			}
			set
			{
				ActionBarLevel instance = ActionBarLevel.Instance;
				if (instance != null)
				{
					// Detaching the handler around the write stops text supplied from outside from
					// being pushed into the active document's AutoRefreshInterval.
					instance.EditValueChanged -= new EventHandler(instance.Edit_EditValueChanged);
					instance.EditValue = value;
					instance.EditValueChanged += new EventHandler(instance.Edit_EditValueChanged);
				}
			}
		}
		public static BarItem CreateControl(UIActionEntry entry, BarManager manager)
		{
			// A disposed entry means the old item belongs to a torn-down bar, so a fresh item is
			// built with the new entry and manager. Otherwise the existing instance is returned
			// and both arguments are ignored.
			if (ActionBarLevel.instance == null || (ActionBarLevel.instance != null && ActionBarLevel.instance.entry.IsDisposed))
			{
				ActionBarLevel.instance = new ActionBarLevel(entry, manager);
			}
			return ActionBarLevel.instance;
		}
		public UIActionEntry GetUIActionEntry()
		{
			return this.entry;
		}
		private void Edit_EditValueChanged(object sender, EventArgs e)
		{
			SmartGridDocument smartGridDocument = Global.MainForm.ActiveDocument as SmartGridDocument;
			if (smartGridDocument != null)
			{
				// The value is unboxed as a decimal and converted to int, so a spin value of 30m
				// sets the interval to 30. Documents that are not SmartGridDocument are left
				// untouched.
				smartGridDocument.AutoRefreshInterval = Convert.ToInt32((decimal)base.EditValue);
			}
		}
		void IFocusEventSink.CurrentControlChanged(object sender, EditControlEventArgs args)
		{
		}
		void IFocusEventSink.CurrentDocumentChanged(object sender, EditControlEventArgs args)
		{
			SmartGridDocument smartGridDocument = args.Control as SmartGridDocument;
			if (smartGridDocument != null)
			{
				// The handler is detached so that loading the newly active document's interval
				// into the editor does not write it straight back to that document.
				base.EditValueChanged -= new EventHandler(this.Edit_EditValueChanged);
				base.EditValue = string.Format("{0}", smartGridDocument.AutoRefreshInterval);
				base.EditValueChanged += new EventHandler(this.Edit_EditValueChanged);
			}
		}
		void IFocusEventSink.ApplicationActivated(object sender, EventArgs args)
		{
		}
	}
}
