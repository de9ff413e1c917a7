// Stand-in for Toad's data grids: a grid view on a binding source, a navigator panel and a context menu.
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using Quest.Toad.Db;

namespace Quest.Toad.Grid
{
	public enum SettingOverride { Default, Show, Hide, Off }

	public class ToadGridControl : UserControl
	{
		private readonly BindingSource source = new BindingSource();
		private readonly BindingNavigator navigator;
		private readonly ToolStripMenuItem cardView = new ToolStripMenuItem("Card view");
		private readonly ToolStripMenuItem gridView = new ToolStripMenuItem("Grid view");
		private readonly ToolStripMenuItem print = new ToolStripMenuItem("Print");
		private readonly ToolStripMenuItem histogram = new ToolStripMenuItem("Data histogram");
		private readonly ToolStripMenuItem export = new ToolStripMenuItem("Export");
		private SettingOverride showNavigatorPanel;

		public ToadGridControl()
		{
			this.GridView = new GridView { Dock = DockStyle.Fill, DataSource = this.source, ContextMenuStrip = this.PopupMenu };
			this.navigator = new BindingNavigator(true) { BindingSource = this.source, Dock = DockStyle.Bottom };
			this.PopupMenu.Items.AddRange(new ToolStripItem[] { this.cardView, this.gridView, this.print, this.histogram, this.export });
			this.Controls.Add(this.GridView);
			this.Controls.Add(this.navigator);
		}

		public GridView GridView { get; }
		public PopupMenu PopupMenu { get; } = new PopupMenu();
		public IConnection Connection { get; set; }

		public SettingOverride ShowNavigatorPanel
		{
			get => this.showNavigatorPanel;
			set
			{
				this.showNavigatorPanel = value;
				this.navigator.Visible = value != SettingOverride.Hide && value != SettingOverride.Off;
			}
		}

		public object DataSource
		{
			get => this.source.DataSource;
			set => this.source.DataSource = value;
		}

		public bool ShowContextMenu
		{
			get => this.GridView.ContextMenuStrip != null;
			set => this.GridView.ContextMenuStrip = value ? this.PopupMenu : null;
		}

		public bool AllowCardView
		{
			get => this.cardView.Available;
			set => this.cardView.Available = value;
		}

		public bool AllowGridView
		{
			get => this.gridView.Available;
			set => this.gridView.Available = value;
		}

		public bool AllowPrint
		{
			get => this.print.Available;
			set => this.print.Available = value;
		}

		public bool AllowDataHistogram
		{
			get => this.histogram.Available;
			set => this.histogram.Available = value;
		}

		public bool ExportOptionsInvisible
		{
			get => !this.export.Available;
			set => this.export.Available = !value;
		}
	}

	public class ToadBandedGridControl : ToadGridControl
	{
	}
}
