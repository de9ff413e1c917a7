/*
 * Adapts a banded grid control to the IGridControl interface that plugins use. Each time its
 * context menu is about to open, it switches off card and grid view switching, printing and the
 * data histogram, and hides export options. Its interface members mostly pass through to the base
 * grid. ExportConnection takes a plugin connection, unwraps the database connection inside it, and
 * passes that to the grid and to a FastTable data source.
 */
namespace Quest.Toad.Implementation
{
	using DevExpress.XtraBars;
	using DevExpress.XtraGrid.Views.Grid;
	using Quest.Toad.Grid;
	using Quest.Toad.Interface;

	internal class PluginBandedGridControl : ToadBandedGridControl, IGridControl
	{
		public PluginBandedGridControl()
		{
			this.PopupMenu.BeforePopup += this.PopupMenu_BeforePopup;
		}

		/// <summary>
		/// Runs on every BeforePopup event. Resetting these options each time keeps them off even
		/// if something re-enabled them since the menu last opened.
		/// </summary>
		private void PopupMenu_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.AllowCardView = false;
			this.AllowGridView = false;
			this.AllowPrint = false;
			this.AllowDataHistogram = false;
			this.ExportOptionsInvisible = true;
		}

		#region IGridControl Members

		GridView IGridControl.GridView
		{
			get
			{
				return (GridView)this.GridView;
			}
		}

		public bool ShowNavigator
		{
			get
			{
				// Any setting other than Off counts as visible. Assigning true writes Default
				// rather than a forced-on value, so the panel then follows the default behaviour.
				return this.ShowNavigatorPanel != SettingOverride.Off;
			}
			set
			{
				if (value)
				{
					this.ShowNavigatorPanel = SettingOverride.Default;
				}
				else
				{
					this.ShowNavigatorPanel = SettingOverride.Off;
				}
			}
		}

		System.Windows.Forms.Control IGridControl.Control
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
				return this.PopupMenu;
			}
		}

		public IToadConnection ExportConnection
		{
			set
			{
				Db.IConnection connection = null;
				// A null value, or an IToadConnection that is not a ToadConnection, leaves
				// connection null and clears the grid's Connection.
				if ((value != null) && (value is ToadConnection))
				{
					ToadConnection toadConnection = value as ToadConnection;
					connection = toadConnection.Connection;
				}

				this.Connection = connection;
				// Only a FastTable that is already the DataSource at this moment gets the
				// connection in its ExtendedProperties under "Connection"; any other data source
				// is left unchanged.
				if (this.DataSource != null)
				{
					if (this.DataSource is FastData.FastTable)
					{
						FastData.FastTable table = this.DataSource as FastData.FastTable;
						table.ExtendedProperties["Connection"] = connection;
					}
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
				return this.ShowContextMenu;
			}
			set
			{
				this.ShowContextMenu = value;
			}
		}

		#endregion
	}
}
