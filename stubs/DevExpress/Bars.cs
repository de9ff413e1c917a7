// Stand-in for DevExpress XtraBars: bars are ToolStrips docked on the manager's form, items their buttons and boxes.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarDockStyle { Top }
	public enum BarCanDockStyle { Top }
	public enum BarItemPaintStyle { Standard }
	public enum BarButtonStyle { Check }

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item) => this.Item = item;
		public BarItem Item { get; }
	}

	public class BarManager : Component
	{
		public BarManager(IContainer container) => container?.Add(this);
		public Control Form { get; set; }
		public ImageCollection Images { get; set; }
	}

	/// <summary>
	/// These flags are only stored and nothing here reads them, unlike DevExpress, where they
	/// govern customization, closing and drag borders.
	/// </summary>
	public class OptionsBar
	{
		public bool AllowQuickCustomization { get; set; }
		public bool DisableClose { get; set; }
		public bool DisableCustomization { get; set; }
		public bool DrawDragBorder { get; set; }
		public bool UseWholeRow { get; set; }
	}

	public class Bar : ToolStrip
	{
		private readonly BarManager manager;
		private bool visible = true;

		public Bar(BarManager manager)
		{
			this.manager = manager;
			manager.Form.Controls.Add(this);
		}

		public BarDockStyle DockStyle { set => this.Dock = System.Windows.Forms.DockStyle.Top; }
		public BarCanDockStyle CanDockStyle { get; set; }
		public OptionsBar OptionsBar { get; } = new OptionsBar();

		public new bool Visible
		{
			get => this.visible;
			set => base.Visible = this.visible = value;
		}

		public void AddItem(BarItem item)
		{
			item.Manager = item.Manager ?? this.manager;
			// Shows the item's image now that it has the manager's images.
			item.ImageIndex = item.ImageIndex;
			this.Items.Add(item.Item);
		}
	}

	public abstract class BarItem : Component
	{
		private int imageIndex = -1;

		public ToolStripItem Item { get; protected set; }
		public BarManager Manager { get; set; }
		public object Tag { get; set; }

		public bool Enabled
		{
			get => this.Item.Enabled;
			set => this.Item.Enabled = value;
		}

		public string Hint
		{
			get => this.Item.ToolTipText;
			set => this.Item.ToolTipText = value;
		}

		public int ImageIndex
		{
			get => this.imageIndex;
			set
			{
				this.imageIndex = value;
				var images = this.Manager?.Images?.Images;
				this.Item.Image = (images != null && value >= 0 && value < images.Count) ? images[value] : null;
			}
		}

		public event ItemClickEventHandler ItemClick;

		public void PerformClick()
		{
			if (this.Enabled)
			{
				this.ItemClick?.Invoke(this, new ItemClickEventArgs(this));
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Item.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public class BarButtonItem : BarItem
	{
		public BarButtonItem()
		{
			this.Item = new ToolStripButton();
			this.Item.Click += (sender, e) => this.PerformClick();
		}

		/// <summary>
		/// PaintStyle is stored but never changes drawing here, unlike DevExpress.
		/// </summary>
		public BarItemPaintStyle PaintStyle { get; set; }

		public BarButtonStyle ButtonStyle
		{
			set => ((ToolStripButton)this.Item).CheckOnClick = value == BarButtonStyle.Check;
		}
	}

	public class BarEditItem : BarItem
	{
		private readonly SpinEdit spinEdit = new SpinEdit();
		private object editValue;
		private bool showing;

		public BarEditItem()
		{
			this.Item = new ToolStripControlHost(this.spinEdit);
			this.spinEdit.ValueChanged += (sender, e) =>
			{
				if (!this.showing)
				{
					this.EditValue = this.spinEdit.Value;
				}
			};
		}

		public RepositoryItemSpinEdit Edit
		{
			// Only MinValue, MaxValue and IsFloatValue are copied, once, at the moment of setting,
			// so later changes to the repository item are not seen and float values get a fixed
			// two decimals, whereas DevExpress keeps using the item's own settings.
			set
			{
				this.spinEdit.Minimum = value.MinValue;
				this.spinEdit.Maximum = value.MaxValue;
				this.spinEdit.DecimalPlaces = value.IsFloatValue ? 2 : 0;
			}
		}

		public int Width
		{
			get => this.Item.Width;
			set => this.Item.Width = value;
		}

		public object EditValue
		{
			get => this.editValue;
			set
			{
				this.editValue = value;
				this.showing = true;
				this.spinEdit.Value = Convert.ToDecimal(value);
				this.showing = false;
				this.EditValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler EditValueChanged;
	}

	public class PopupMenuBase : ContextMenuStrip
	{
		public event CancelEventHandler BeforePopup
		{
			add => this.Opening += value;
			remove => this.Opening -= value;
		}
	}

	public class PopupMenu : PopupMenuBase
	{
	}
}
