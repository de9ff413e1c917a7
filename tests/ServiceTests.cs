/*
 * Exercises the plugin interface's services on the shared UI thread. Each test builds editor
 * controls, grids or background processes through the singleton instance, drives them by clicking
 * toolbar buttons or answering the next modal dialog, then compares what it can observe, often in
 * one tuple assertion. An answer must be armed before the click that opens its dialog, because the
 * click blocks until the dialog closes. State set on the singleton or in the global settings
 * carries over to later tests unless a test puts it back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.FastData;
using Quest.Toad.Editor;
using Quest.Toad.Exceptions;
using Quest.Toad.Grid;
using Quest.Toad.Interface;
using Quest.Toad.Map;
using Quest.Toad.Notification;
using Quest.Toad.Processing;
using Quest.Toad.SmartGrid.Model;
using Xunit;
using Global = Quest.Toad.Util.Global;

namespace Quest.Toad.Tests
{
	public class ServiceTests
	{
		/// <summary>
		/// Every test reaches services through this one static instance, so a current connection or
		/// setting left here is seen by the next test.
		/// </summary>
		private static PluginInterface Toad => PluginInterface.Instance;

		/// <summary>
		/// The control takes the connection that is current when it is created, and the current
		/// connection is reset to null afterwards. Single() throws unless exactly one connection is
		/// available.
		/// </summary>
		private static ISqlEditorControl Editor(string text)
		{
			Toad.CurrentConnection = Toad.AvailableConnections.Single();
			ISqlEditorControl editor = Toad.CreateSqlEditorControl();
			Toad.CurrentConnection = null;
			editor.Text = text;
			return editor;
		}

		/// <summary>
		/// Buttons are addressed by index on the single toolbar Bar inside the control; in these
		/// tests 0 opens, 1 saves, 2 copies, 3 opens in an editor, 4 appends and 5 formats.
		/// </summary>
		private static void Click(ISqlEditorControl editor, int button) => editor.Control.Controls.OfType<Bar>().Single().Items[button].PerformClick();

		/// <summary>
		/// Types the path into the file dialog's editable combo box and clicks Open or Save; the
		/// armed answer then also sets OK. The returned timer is not disposed, so it waits until
		/// some modal dialog appears.
		/// </summary>
		private static void ChooseFile(string file) => Ui.Answer(DialogResult.OK, dialog =>
		{
			dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
			dialog.Controls.OfType<Button>().First(button => button.Text == "Open" || button.Text == "Save").PerformClick();
		});

		[Fact]
		public void EditorOpensAndSavesTheChosenFile()
		{
			Ui.Run(() =>
			{
				string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
				File.WriteAllText(Path.Combine(folder, "in.sql"), "SELECT 9");
				ISqlEditorControl editor = Editor("");
				// The open directory starts at the temp root so the assertion below can show it
				// moved to the chosen file's folder.
				Global.Settings.FileOpenDirectory = Path.GetTempPath();
				// Armed before the click, since the click shows the open dialog modally and only
				// returns once the timer has answered it.
				ChooseFile(Path.Combine(folder, "in.sql"));
				Click(editor, 0);
				Assert.Equal(("SELECT 9", folder), (editor.Text, Global.Settings.FileOpenDirectory));
				// Opening a file appends its full path as the newest recent-file entry.
				Assert.Equal(Path.Combine(folder, "in.sql"), Global.Settings.RecentFiles.Last());
				editor.Text = "SELECT 10";
				ChooseFile(Path.Combine(folder, "out.sql"));
				Click(editor, 1);
				Assert.Equal("SELECT 10", File.ReadAllText(Path.Combine(folder, "out.sql")));
				Directory.Delete(folder, true);
			});
		}

		/// <summary>
		/// Copying turns the bare \n into \r\n for both the clipboard and the first clipboard-ring
		/// slot, then shows a confirmation dialog whose title the armed answer records.
		/// </summary>
		[Fact]
		public void EditorCopiesWithCrLfToTheClipboardRingAndConfirms()
		{
			Ui.Run(() =>
			{
				string confirmed = null;
				Ui.Answer(DialogResult.OK, dialog => confirmed = dialog.Text);
				Click(Editor("SELECT 1\nFROM dual"), 2);
				Assert.Equal(("SELECT 1\r\nFROM dual", "Toad"), (Clipboard.GetText(), confirmed));
				Assert.Equal("SELECT 1\r\nFROM dual", ClipboardRing.ClipboardRing.Texts[0]);
			});
		}

		[Fact]
		public void EditorOpensItsTextInAnEditorAndAppendsToIt()
		{
			Ui.Run(() =>
			{
				// The editor's connection comes from the single available connection taken in
				// Editor.
				ISqlEditorControl editor = Editor("SELECT 1;");
				Assert.Equal("root@MariaDB", editor.Connection.Identifier);
				// Button 3 opens the text as a new active editor document, caret at 0, sharing the
				// control's own connection object.
				Click(editor, 3);
				EditorForm form = (EditorForm)Global.MainForm.ActiveDocument;
				Assert.Equal(("SELECT 1;", 0), (form.Editor.Text, form.Editor.Caret.Offset));
				Assert.Same(((EditorControl)editor.Control).Connection, form.Connection);
				// Button 4 reuses that active document instead of opening another, so "SELECT 1;"
				// is appended and the text doubles.
				Click(editor, 4);
				Assert.Same(form, Global.MainForm.ActiveDocument);
				Assert.Equal(("SELECT 1;SELECT 1;", 0), (form.Editor.Text, form.Editor.Caret.Offset));
			});
		}

		[Fact]
		public void FormatNeedsAPaidEditionAndUsesTheConnectionParser()
		{
			Ui.Run(() =>
			{
				ISqlEditorControl editor = Editor("select a ,b from t where b=1");
				Click(editor, 5);
				Assert.Equal("select a ,b from t where b=1", editor.Text);
				// The edition is read when the control is created: the first control never
				// formats, while this one formats even after the flag is set back to true.
				MapValidation.Freeware = false;
				editor = Editor("select a ,b from t where b=1");
				MapValidation.Freeware = true;
				Click(editor, 5);
				// The connection's parser uppercases keywords and splits clauses with
				// Environment.NewLine, for example "select a ,b from t where b=1" becomes "SELECT
				// a, b", "FROM t", "WHERE b = 1".
				Assert.Equal(string.Join(Environment.NewLine, "SELECT a, b", "FROM t", "WHERE b = 1"), editor.Text);
				// Without a connection, formatting leaves the text as it is.
				editor.Connection = null;
				editor.Text = "select 1";
				Click(editor, 5);
				Assert.Equal("select 1", editor.Text);
			});
		}

		[Fact]
		public void EmptyEditorButtonsDoNothing()
		{
			Ui.Run(() =>
			{
				ISqlEditorControl editor = Editor("");
				int documents = Global.MainForm.Documents.Count();
				bool opened = false;
				// Buttons 1 to 4 on empty text must open no dialog and no document; disposing the
				// answer at block end stops its timer so it cannot catch a later test's dialog.
				using (Ui.Answer(DialogResult.Cancel, dialog => opened = true))
				{
					Array.ForEach(new[] { 1, 2, 3, 4 }, button => Click(editor, button));
					// Pumps pending messages while the answer is still armed.
					Application.DoEvents();
				}
				Assert.Equal((false, documents), (opened, Global.MainForm.Documents.Count()));
			});
		}

		[Fact]
		public void GridsShowTheirDataAndTrimTheirContextMenu()
		{
			Ui.Run(() =>
			{
				// Both grid kinds go through the same checks.
				foreach (IGridControl grid in new[] { Toad.CreateGridViewControl(), Toad.CreateBandedViewControl() })
				{
					ToadGridControl control = (ToadGridControl)grid.Control;
					FastTable table = new FastTable();
					grid.DataSource = table;
					// Set after the data source, yet the table's "Connection" extended property
					// still ends up holding the control's connection.
					grid.ExportConnection = Toad.AvailableConnections.Single();
					Assert.Same(control.Connection, table.ExtendedProperties["Connection"]);
					Assert.Equal("root@MariaDB", control.Connection.ConnectOptions.Identifier);
					// The grid is hosted in a shown form because a control's Visible reads false
					// while its parent is hidden, which would hide the navigator's state.
					using (Form form = new Form { Controls = { control } })
					{
						form.Show();
						grid.ShowNavigator = false;
						Assert.False(control.Controls.OfType<BindingNavigator>().Single().Visible);
						grid.ShowNavigator = true;
						Assert.True(control.Controls.OfType<BindingNavigator>().Single().Visible);
						grid.CustomPopupMenu.Show(control, Point.Empty);
						grid.CustomPopupMenu.Close();
					}
					// After the custom popup menu has been shown, card view, grid view, print and
					// histogram are turned off and export options hidden.
					Assert.Equal((false, false, false, false, true), (control.AllowCardView, control.AllowGridView, control.AllowPrint, control.AllowDataHistogram, control.ExportOptionsInvisible));
					grid.ShowContextMenu = false;
					Assert.Null(grid.GridView.ContextMenuStrip);
				}
			});
		}

		[Fact]
		public void BackgroundProcessReachesTheTaskToadShows()
		{
			Ui.Run(() =>
			{
				// The new process is backed by the last task in BackgroundProcess.Running, and
				// each property set below writes through to that task.
				IBackgroundProcess process = Toad.CreateBackgroundProcess();
				SimpleBackgroundTask task = BackgroundProcess.Running.Last().Task;
				process.Description = "Loading";
				process.CanCancel = process.Processing = true;
				process.TotalSteps = 10;
				process.FinishedSteps = 3;
				Assert.Equal(("Loading", true, true, 10, 3), (task.Description, task.CanCancel, task.Processing, task.TotalSteps, task.FinishedSteps));
				bool cancelled = false;
				process.Cancelled += (sender, e) => cancelled = true;
				// Cancelling the task raises Cancelled on the process; disposing the process then
				// removes its task from Running.
				task.Cancel();
				((IDisposable)process).Dispose();
				Assert.True(cancelled);
				Assert.DoesNotContain(BackgroundProcess.Running, running => running.Task == task);
			});
		}

		[Fact]
		public void ServicesReachToad()
		{
			Ui.Run(() =>
			{
				// Arguments are formatted into the text, so "{0} rows" with 3 gives "3 rows".
				Assert.Equal("3 rows", Toad.GetString(typeof(ServiceTests), "{0} rows", new object[] { 3 }));
				string shown = null;
				// With false the exception is only recorded and no dialog opens, which is why the
				// answer is armed only after this call.
				Toad.HandleException(new Exception("recorded"), false);
				Ui.Answer(DialogResult.OK, dialog => shown = dialog.Text);
				Toad.HandleException(new Exception("shown"), true);
				// Both exceptions are recorded in order, and only the second showed a dialog,
				// titled "Toad".
				Assert.Equal(("Toad", "recorded", "shown"), (shown, NotificationManager.Exceptions[0].Message, NotificationManager.Exceptions[1].Message));
				Toad.ShowHelpTopic("SmartGrid");
				Assert.Equal("SmartGrid", Help.HelpSystem.Topic);
				Assert.Equal("Toad Freeware", Toad.GetApplicationName());
				Assert.Equal("no rows", Assert.IsType<InformationException>(Toad.SmartGridInformationException("no rows")).Message);
				Assert.False(Toad.InvokeRequired);
			});
			// Outside Ui.Run the test thread is not the UI thread; BeginInvoke runs the delegate
			// on the UI thread and WaitOne blocks until it has finished.
			Assert.True(Toad.InvokeRequired);
			bool onUiThread = false;
			Toad.BeginInvoke((Action)(() => onUiThread = !Toad.InvokeRequired)).AsyncWaitHandle.WaitOne();
			Assert.True(onUiThread);
		}

		/// <summary>
		/// Used only for writing: replaces "Quest" with another prefix in every assembly and type
		/// name, can give the model type a name that no type has (Lost), or write Library as every
		/// assembly name.
		/// </summary>
		private class OldNames : SerializationBinder
		{
			/// <summary>
			/// Returning null leaves reading to the formatter's default type lookup.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) => null;

			public override void BindToName(Type type, out string assemblyName, out string typeName)
			{
				assemblyName = this.Library ?? type.Assembly.FullName.Replace("Quest", "Torritix");
				typeName = (type == typeof(SmartGridModel) && this.Lost) ? "Torritix.Toad.Lost" : type.FullName.Replace("Quest", "Torritix");
			}

			public bool Lost { get; set; }

			public string Library { get; set; }
		}

		/// <summary>
		/// A prepared formatter maps renamed types back to the real model, while an unknown type
		/// name or an assembly given as a file path is read as a DummyObject instead of failing.
		/// </summary>
		[Fact]
		public void PreparedFormatterReadsOldNamesAndUnknownTypes()
		{
			Ui.Run(() =>
			{
				SmartGridModel model = new SmartGridModel { Queries = new[] { new SmartGridQuery { Versions = new[] { new SmartGridVersion { Query = "SELECT 1" } } } } };
				string outside = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, "Saved");
				// A copy of the model's assembly under another name, whose path the third binder
				// writes as the assembly name.
				File.Copy(typeof(SmartGridModel).Assembly.Location, outside + ".dll");
				foreach (OldNames binder in new[] { new OldNames(), new OldNames { Lost = true }, new OldNames { Library = outside } })
				{
					MemoryStream stream = new MemoryStream();
					new BinaryFormatter { Binder = binder }.Serialize(stream, model);
					BinaryFormatter formatter = new BinaryFormatter();
					Toad.PrepareFormatter(formatter);
					stream.Position = 0;
					object read = formatter.Deserialize(stream);
					// Only the plain renaming case is expected to come back as the real model with
					// its query.
					bool dummy = binder.Lost || binder.Library != null;
					Assert.Equal(dummy ? "DummyObject" : "SELECT 1", dummy ? read.GetType().Name : ((SmartGridModel)read).Queries[0].Versions[0].Query);
				}
			});
		}
	}
}
