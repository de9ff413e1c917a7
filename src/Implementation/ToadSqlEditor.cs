/*
 * A SQL editor control is offered to plugins through ISqlEditorControl. It is built on
 * EditorControl and carries a toolbar that stays hidden until VisibleToolbar shows it. The toolbar
 * buttons load a file into the editor, save it, copy it to the clipboard, open it in a new SQL
 * document, append it to an editor window and format it with the connection's parser. Connections
 * cross the interface as ToadConnection wrappers, which are rebuilt on each read from the
 * connection hierarchy.
 */
using DevExpress.XtraBars;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Controls;
using Quest.Toad.Db;
using Quest.Toad.Doe.Base;
using Quest.Toad.Editor;
using Quest.Toad.Formatting;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Interface;
using Quest.Toad.Map;
using Quest.Toad.Parsing;
using Quest.Toad.Plugin;
using Quest.Toad.Util;
using System;
using System.IO;
using System.Windows.Forms;


namespace Quest.Toad.Implementation
{
	public class ToadSqlEditor : EditorControl, ISqlEditorControl
	{
		private System.ComponentModel.IContainer components;
		private BarManager barManager;
		private Bar bar;
		private BarButtonItem scriptOpenButton;
		private BarButtonItem scriptSaveButton;
		private BarButtonItem scriptClipboardButton;
		private BarButtonItem scriptToEditorButton;
		private BarButtonItem scriptAppendEditorButton;
		private BarItem formatterButton;
		IToadConnection ISqlEditorControl.Connection
		{
			get
			{
				if (base.Connection == null)
				{
					return null;
				}
				// Each read builds a new wrapper around the hierarchy node found from the
				// connection's options, so two reads return different objects.
				Quest.Toad.Grouping.Node node = ConnectionHierarchy.Instance.Find((ConnectMediator)base.Connection.ConnectOptions);
				return new ToadConnection(node, (Quest.Toad.Db.Connection)base.Connection);
			}
			set
			{
				if (value != null)
				{
					base.Connection = ((ToadConnection)value).Connection;
				}
				else
				{
					base.Connection = null;
				}
			}
		}
		string ISqlEditorControl.SelectedSchema
		{
			get
			{
				return base.SelectedDatabase;
			}
			set
			{
				base.SelectedDatabase = value;
			}
		}
		string ISqlEditorControl.Text
		{
			get
			{
				return base.Editor.Document.Text;
			}
			set
			{
				base.LoadString(value);
			}
		}
		Control ISqlEditorControl.Control
		{
			get
			{
				return this;
			}
		}
		bool ISqlEditorControl.VisibleToolbar
		{
			get
			{
				return this.bar.Visible;
			}
			set
			{
				this.bar.Visible = value;
			}
		}
		public ToadSqlEditor()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// The formatter button is disabled in freeware mode and its Tag starts as false. The whole
		/// bar is hidden until VisibleToolbar turns it on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.barManager = new BarManager(this.components);
			this.barManager.Form = this;
			this.barManager.Images = Global.ImageList;
			this.bar = new Bar(this.barManager);
			this.bar.CanDockStyle = BarCanDockStyle.Top;
			this.bar.DockStyle = BarDockStyle.Top;
			this.bar.OptionsBar.AllowQuickCustomization = false;
			this.bar.OptionsBar.DisableClose = true;
			this.bar.OptionsBar.DisableCustomization = true;
			this.bar.OptionsBar.DrawDragBorder = false;
			this.bar.OptionsBar.UseWholeRow = true;
			this.scriptOpenButton = new BarButtonItem();
			this.scriptOpenButton.ImageIndex = 5;
			this.scriptOpenButton.PaintStyle = BarItemPaintStyle.Standard;
			this.scriptOpenButton.Hint = Global.GetString(typeof(ToadSqlEditor), "Load SQL file to editor");
			this.scriptOpenButton.ItemClick += new ItemClickEventHandler(this.scriptOpenButton_ItemClick);
			this.scriptSaveButton = new BarButtonItem();
			this.scriptSaveButton.ImageIndex = 6;
			this.scriptSaveButton.PaintStyle = BarItemPaintStyle.Standard;
			this.scriptSaveButton.Hint = Global.GetString(typeof(ToadSqlEditor), "Save script to file");
			this.scriptSaveButton.ItemClick += new ItemClickEventHandler(this.scriptSaveButton_ItemClick);
			this.scriptClipboardButton = new BarButtonItem();
			this.scriptClipboardButton.ImageIndex = 1;
			this.scriptClipboardButton.PaintStyle = BarItemPaintStyle.Standard;
			this.scriptClipboardButton.Hint = Global.GetString(typeof(ToadSqlEditor), "Copy script to clipboard");
			this.scriptClipboardButton.ItemClick += new ItemClickEventHandler(this.scriptClipboardButton_ItemClick);
			this.scriptToEditorButton = new BarButtonItem();
			this.scriptToEditorButton.ImageIndex = 278;
			this.scriptToEditorButton.PaintStyle = BarItemPaintStyle.Standard;
			this.scriptToEditorButton.Hint = Global.GetString(typeof(ToadSqlEditor), "Open script in editor");
			this.scriptToEditorButton.ItemClick += new ItemClickEventHandler(this.scriptToEditorButton_ItemClick);
			this.scriptAppendEditorButton = new BarButtonItem();
			this.scriptAppendEditorButton.ImageIndex = 453;
			this.scriptAppendEditorButton.PaintStyle = BarItemPaintStyle.Standard;
			this.scriptAppendEditorButton.Hint = Global.GetString(typeof(ToadSqlEditor), "Append script to editor");
			this.scriptAppendEditorButton.ItemClick += new ItemClickEventHandler(this.scriptAppendEditorButton_ItemClick);
			this.formatterButton = ActionFormatCodeItem.CreateFormatCodeControl();
			this.formatterButton.Tag = false;
			this.formatterButton.ItemClick += new ItemClickEventHandler(this.formatterButton_ItemClick);
			this.formatterButton.Enabled = !MapValidation.IsAppFreeware();
			this.bar.AddItem(this.scriptOpenButton);
			this.bar.AddItem(this.scriptSaveButton);
			this.bar.AddItem(this.scriptClipboardButton);
			this.bar.AddItem(this.scriptToEditorButton);
			this.bar.AddItem(this.scriptAppendEditorButton);
			this.bar.AddItem(this.formatterButton);
			this.bar.Visible = false;
		}
		private void scriptOpenButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = Global.GetString(typeof(ToadSqlEditor), "Select SQL File");
				openFileDialog.Multiselect = false;
				openFileDialog.DefaultExt = "sql";
				openFileDialog.Filter = "SQL scripts (*.sql)|*.sql|txt files (*.txt)|*.txt|All files (*.*)|*.*";
				openFileDialog.InitialDirectory = Global.Settings.FileOpenDirectory;
				if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					// The chosen folder becomes the next starting directory, and the file joins
					// the recent list before it is loaded.
					Global.Settings.FileOpenDirectory = Path.GetDirectoryName(Path.GetFullPath(openFileDialog.FileName));
					Global.Settings.RecentFiles.Add(openFileDialog.FileName);
					base.DoFileOpen(openFileDialog.FileName);
				}
			}
		}
		private void scriptSaveButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			string text = null;
			// An empty editor skips the dialog. Otherwise the current file name, if there is one,
			// is offered as the default.
			if (base.EditorHasText())
			{
				text = base.Editor.Document.Text;
			}
			if (!string.IsNullOrEmpty(text))
			{
				using (SaveFileDialog saveFileDialog = new SaveFileDialog())
				{
					saveFileDialog.Title = Global.GetString(typeof(ToadSqlEditor), "Select SQL File");
					saveFileDialog.DefaultExt = "sql";
					saveFileDialog.Filter = "SQL scripts (*.sql)|*.sql|txt files (*.txt)|*.txt|All files (*.*)|*.*";
					if (base.FileName != null && base.FileName.Length > 0)
					{
						saveFileDialog.FileName = base.FileName;
					}
					if (saveFileDialog.ShowDialog() == DialogResult.OK)
					{
						base.DoFileSaveAs(saveFileDialog.FileName);
					}
				}
			}
		}
		private void scriptClipboardButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			string text = null;
			if (base.EditorHasText())
			{
				text = base.Editor.Document.Text;
			}
			if (!string.IsNullOrEmpty(text))
			{
				// Newlines become CRLF: "a\r\nb\nc" first loses its CR to give "a\nb\nc", then
				// becomes "a\r\nb\r\nc".
				text = text.Replace("\r", string.Empty).Replace("\n", "\r\n");
				Exception firstException = null;
				// Up to three attempts are made, with messages pumped between failures. The copy,
				// the clipboard ring update and the confirmation count as one attempt, so a
				// failure in any of them retries all three. A success clears the stored error and
				// stops, and three failures rethrow the first exception caught.
				for (int i = 0; i < 3; i++)
				{
					try
					{
						Clipboard.SetDataObject(text, true);
						ClipboardRing.ClipboardRing.AddClipboardText();
						ConfirmationForm.Show(Confirmations.InformationClipboarded, ConfirmationButtons.OK, Global.ApplicationTitle, Global.GetString(typeof(ScriptEditorControl), "Script copied to clipboard"));
						firstException = null;
					}
					catch (Exception exception)
					{
						if (firstException == null)
						{
							firstException = exception;
						}
						Application.DoEvents();
						continue;
					}
					break;
				}
				if (firstException != null)
				{
					throw firstException;
				}
			}
		}
		private void scriptToEditorButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			string text = null;
			if (base.EditorHasText())
			{
				text = base.Editor.Document.Text;
			}
			if (!string.IsNullOrEmpty(text))
			{
				ISqlDocument sqlDocument = SqlDocument.NewSqlDocument();
				// The new document takes this connection only while it is still among the global
				// open connections.
				if (Global.Connections.Contains(base.Connection as Quest.Toad.Db.Connection))
				{
					sqlDocument.SetConnection(base.Connection);
				}
				sqlDocument.ReceiveSqlResetCursor(text);
			}
		}
		private void scriptAppendEditorButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			string text = null;
			if (base.EditorHasText())
			{
				text = base.Editor.Document.Text;
			}
			if (!string.IsNullOrEmpty(text))
			{
				EditorForm editorForm = Global.MainForm.ActiveDocument as EditorForm;
				// The active editor is reused only when it shares this control's connection and is
				// not a database script. Otherwise SelectEditor supplies one, and a null result
				// appends nothing.
				if (editorForm == null || editorForm.Connection != base.Connection || editorForm.DatabaseScript)
				{
					editorForm = SelectEditorForm.SelectEditor(base.Connection, true);
				}
				if (editorForm != null)
				{
					Global.MainForm.ActiveDocument = editorForm;
					editorForm.Editor.SuspendLayout();
					// The caret offset is saved before the append and restored after it, so adding
					// text at the end leaves the cursor where it was.
					int offset = editorForm.Editor.Caret.Offset;
					editorForm.Editor.Document.AppendText(text);
					editorForm.Editor.Caret.Offset = offset;
					editorForm.Editor.ResumeLayout();
				}
			}
		}
		private void formatterButton_ItemClick(object sender, ItemClickEventArgs e)
		{
			Quest.Toad.Db.Connection connection = base.Connection as Quest.Toad.Db.Connection;
			// Formatting needs the connection's parser, so without a Quest.Toad.Db.Connection the
			// click does nothing.
			if (connection == null)
			{
				return;
			}
			base.Editor.SuspendPainting();
			// The whole document is replaced in one FormatDocument modification with the formatted
			// text, trailing whitespace trimmed, and the caret then returns to the start.
			base.Editor.Document.ReplaceText(ActiproSoftware.SyntaxEditor.DocumentModificationType.FormatDocument, 0, base.Editor.Document.Length, SqlFormatter.FormatText(connection.Parser, base.Editor.Document.Text).TrimEnd());
			base.Editor.Caret.Offset = 0;
			base.Editor.ResumePainting();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// Besides the container, the actions registered for this bar manager are released.
				ActionsRenderer.DisposeActions(this.barManager);
			}
			base.Dispose(disposing);
		}
		bool ISqlEditorControl.IsModified
		{
			set
			{
				base.IsModified = value;
			}
		}
	}
}
