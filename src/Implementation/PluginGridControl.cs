/*
 * Adapts ToadGridControl to the plugin-facing IGridControl interface by mapping its members onto
 * the base grid's settings. ShowNavigator turns a boolean into the grid's Show/Hide override.
 * ExportConnection unwraps a ToadConnection into the underlying database connection, both for the
 * grid and for a FastTable data source. Before the context menu opens, several grid features are
 * switched off.
 */
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using Quest.FastData;
using Quest.Toad.Db;
using Quest.Toad.Grid;
using Quest.Toad.Interface;
using System.ComponentModel;
using System.Windows.Forms;


namespace Quest.Toad.Implementation
{
	internal class PluginGridControl : ToadGridControl, IGridControl
	{
		GridView IGridControl.GridView
		{
			get
			{
				return (GridView)base.GridView;
			}
		}
		public bool ShowNavigator
		{
			get
			{
				// Any override other than Hide counts as shown, so a setting left at its default
				// reads as true.
				return base.ShowNavigatorPanel != Quest.Toad.Grid.SettingOverride.Hide;
			}
			set
			{
				if (value)
				{
					base.ShowNavigatorPanel = Quest.Toad.Grid.SettingOverride.Show;
					return;
				}
				base.ShowNavigatorPanel = Quest.Toad.Grid.SettingOverride.Hide;
			}
		}
		Control IGridControl.Control
		{
			get
			{
				return this;
			}
		}
		public PopupMenu CustomPopupMenu
		{
			get
			{
				return base.PopupMenu;
			}
		}
		public IToadConnection ExportConnection
		{
			set
			{
				Quest.Toad.Db.IConnection connection = null;
				// Null, or any IToadConnection that is not a ToadConnection, clears the grid's
				// connection.
				if (value != null && value is ToadConnection)
				{
					ToadConnection toadConnection = value as ToadConnection;
					connection = toadConnection.Connection;
				}
				base.Connection = connection;
				// When the data source is a FastTable, the same connection is also stored in its
				// extended properties under "Connection".
				if (this.DataSource != null && this.DataSource is FastTable)
				{
					FastTable fastTable = this.DataSource as FastTable;
					fastTable.ExtendedProperties["Connection"] = connection;
				}
			}
		}
		object IGridControl.DataSource
		{
			set
			{
				this.DataSource = value;
			}
		}
		bool IGridControl.ShowContextMenu
		{
			get
			{
				return base.ShowContextMenu;
			}
			set
			{
				base.ShowContextMenu = value;
			}
		}
		public PluginGridControl()
		{
			base.PopupMenu.BeforePopup += new CancelEventHandler(this.PopupMenu_BeforePopup);
		}
		private void PopupMenu_BeforePopup(object sender, CancelEventArgs e)
		{
			// These flags are set again on every popup, just before the menu is shown.
			base.AllowCardView = false;
			base.AllowGridView = false;
			base.AllowPrint = false;
			base.ExportOptionsInvisible = true;
			base.AllowDataHistogram = false;
		}
	}
}
