// Stand-in for DevExpress Utils, XtraEditors and XtraGrid: images, the spin box and the grid view.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.Utils
{
	public class ImageCollection
	{
		public Size ImageSize { get; set; }
		public List<Image> Images { get; } = new List<Image>();
	}
}

namespace DevExpress.XtraEditors
{
	public class SpinEdit : NumericUpDown
	{
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum TextEditStyles { Standard }
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItemSpinEdit
	{
		/// <summary>
		/// Only stored here, while in DevExpress it decides whether the editor's text can be typed
		/// or is hidden.
		/// </summary>
		public TextEditStyles TextEditStyle { get; set; }
		public decimal MinValue { get; set; }
		public decimal MaxValue { get; set; }
		public bool IsFloatValue { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class GridView : DataGridView
	{
	}
}
