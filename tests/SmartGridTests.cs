/*
 * Drives the SmartGrid document through the host's registered actions. Document arms an OK answer
 * that types a query into the wizard, clicks CreateDocument and returns the document that became
 * active; Rows reads back the FastTable bound to its grid. Wizard records which page, connection,
 * schema and query the wizard shows when an action opens it. Tests that need data create a
 * throwaway database with table t around Ui.Run, so it is dropped on the test thread after the UI
 * steps finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Quest.FastData;
using Quest.Toad.ActionManagement;
using Quest.Toad.Editor;
using Quest.Toad.Grid;
using Quest.Toad.Gui;
using Quest.Toad.Implementation;
using Quest.Toad.Implementation.SmartGrid;
using Quest.Toad.Interface;
using Quest.Toad.SmartGrid;
using Quest.Toad.SmartGrid.Model;
using Xunit;
using Global = Quest.Toad.Util.Global;

namespace Quest.Toad.Tests
{
	public class SmartGridTests
	{
		/// <summary>
		/// Target of the automation action registered in the last test: ActionInvoker calls
		/// SetupSmartGridScript by name, and File shows whether it was called and with which file.
		/// File is static and never reset.
		/// </summary>
		public static class Automation
		{
			public static string File;

			public static void SetupSmartGridScript(string file) => File = file;
		}

		/// <summary>
		/// Searches the wizard's whole control tree for the name and returns the first match's
		/// text; throws when no control matches.
		/// </summary>
		private static string Field(Form wizard, string name) => wizard.Controls.Find(name, true)[0].Text;

		private static SmartGridDocument Document(string query)
		{
			// Armed before the click because CreateDocument shows the wizard modally.
			Ui.Answer(DialogResult.OK, wizard => wizard.Controls.Find("query", true)[0].Text = query);
			Ui.Click("SmartGrid.CreateDocument");
			return (SmartGridDocument)Global.MainForm.ActiveDocument;
		}

		private static FastTable Rows(SmartGridDocument document) => (FastTable)((ToadGridControl)document.ClientControl.Controls[0]).DataSource;

		// Opens the wizard through an action and answers OK, giving its page, connection, schema and query.
		private static string[] Wizard(string action)
		{
			string[] seen = null;
			// seen stays null when no modal dialog appears, which the blank-editor case relies on;
			// the using stops the timer so an unused answer cannot fire later.
			using (Ui.Answer(DialogResult.OK, wizard => seen = new[] { ((TabControl)wizard.Controls[0]).SelectedIndex.ToString(), Field(wizard, "connections"), Field(wizard, "schema"), Field(wizard, "query") }))
			{
				Ui.Click(action);
			}
			return seen;
		}

		[Fact]
		public void DocumentsAskAndTellTheirHandlers()
		{
			Ui.Run(() =>
			{
				// Only the SmartGrid control type yields a document; other types give null.
				Assert.Null(PluginInterface.Instance.CreateDocumentControl(typeof(Form)));
				IDocumentControl document = PluginInterface.Instance.CreateDocumentControl(typeof(SmartGridControl));
				SmartGridDocument control = (SmartGridDocument)document.Control;
				document.ShowDocument();
				Assert.Same(control, Global.MainForm.ActiveDocument);
				Assert.Equal((true, true, false), (control.CanClose, control.CanRefresh, control.CanCopy));
				List<DocumentActionArgs> asked = new List<DocumentActionArgs>();
				// Handlers take part in the document's decisions: this one makes Close
				// unavailable, and once handlers are attached CanCopy reads true.
				document.QueryAction += (sender, e) => e.Available = e.Operation != "Close";
				document.InvokeAction += (sender, e) => asked.Add(e);
				Assert.Equal((false, true), (control.CanClose, control.CanCopy));
				// Saving is reported through InvokeAction as "SaveAs" with the file name as
				// argument, and the name is kept on the control.
				control.DoFileSaveAs("grid.sg");
				Assert.Equal(("SaveAs", "grid.sg", "grid.sg"), (asked[0].Operation, asked[0].Argument, control.FileName));
				// Recorded second, after SaveAs, so asked[1] is the query raised when a connection
				// is assigned.
				document.QueryAction += (sender, e) => asked.Add(e);
				document.Connection = PluginInterface.Instance.AvailableConnections.Single();
				Assert.True(control.CanHandle(control.Connection));
				Assert.Equal(("HandleConnection", "root@MariaDB"), (asked[1].Operation, ((ToadConnection)asked[1].Argument).Identifier));
				Assert.Equal("root@MariaDB", document.Connection.Identifier);
			});
		}

		[Fact]
		public void CreateDocumentShowsTheQueryRowsOnOkAndNothingOnCancel()
		{
			using (Database database = new Database())
			{
				Ui.Run(() =>
				{
					Database.Scalar("INSERT INTO " + database.Name + ".t VALUES (1, 'one')");
					SmartGridDocument document = Document("SELECT * FROM " + database.Name + ".t");
					Assert.Equal(1, Rows(document).Rows.Count);
					// Cancel with no steps leaves the earlier document active and creates nothing.
					Ui.Answer(DialogResult.Cancel);
					Ui.Click("SmartGrid.CreateDocument");
					Assert.Same(document, Global.MainForm.ActiveDocument);
				});
			}
		}

		[Fact]
		public void SampleWizardOpensOnTheTemplate()
		{
			Ui.Run(() =>
			{
				Directory.CreateDirectory(Quest.Toad.SmartGrid.Global.TemplateDirectory);
				string file = Path.Combine(Quest.Toad.SmartGrid.Global.TemplateDirectory, "sample.sgt");
				using (FileStream stream = File.Create(file))
				{
					// The template is written with a plain BinaryFormatter; the sample wizard
					// opens on it and shows the query of its first version in the query field.
					new BinaryFormatter().Serialize(stream, new SmartGridModel { Queries = new[] { new SmartGridQuery { Versions = new[] { new SmartGridVersion { Query = "SELECT 42" } } } } });
				}
				try
				{
					Assert.Equal("SELECT 42", Wizard("SmartGrid.SampleWizard")[3]);
				}
				finally
				{
					File.Delete(file);
				}
			});
		}

		[Fact]
		public void FromEditorAndFromQueryBuilderOpenTheWizardOnTheirStatement()
		{
			Ui.Run(() =>
			{
				PluginInterface.Instance.CurrentConnection = PluginInterface.Instance.AvailableConnections.Single();
				EditorForm editor = new EditorForm { Connection = Global.CurrentConnection, SelectedDatabase = "mysql" };
				Global.MainForm.AddDocument(editor);
				editor.Editor.Text = "SELECT 1;\nSELECT 2 AS two; SELECT 3";
				// "SELECT 1;\n" is 10 characters, so offset 12 lies inside "SELECT 2 AS two"; the
				// wizard opens on page 1 with that statement and the editor's database.
				editor.Editor.Caret.Offset = 12;
				Assert.Equal(new[] { "1", "MariaDB", "mysql", "SELECT 2 AS two" }, Wizard("SmartGrid.FromEditor"));
				// Confirming the wizard runs the statement, so the first cell holds 2.
				Assert.Equal("2", Rows((SmartGridDocument)Global.MainForm.ActiveDocument).Rows[0][0].ToString());
				Global.MainForm.ActiveDocument = editor;
				editor.Editor.Text = " ";
				// Blank editor text opens no wizard, so nothing is seen.
				Assert.Null(Wizard("SmartGrid.FromEditor"));

				QueryBuilder.QueryBuilder builder = new QueryBuilder.QueryBuilder { Connection = Global.CurrentConnection, SelectedDatabase = "mysql" };
				// With "user" in the tables box the builder's statement is "SELECT * FROM user".
				builder.Tables.Text = "user";
				Global.MainForm.AddDocument(builder);
				Assert.Equal(new[] { "1", "MariaDB", "mysql", "SELECT * FROM user" }, Wizard("SmartGrid.FromQueryBuilder"));
				// Put back so later tests see no current connection.
				PluginInterface.Instance.CurrentConnection = null;
			});
		}

		[Fact]
		public void EditModelReplacesTheModelOnOk()
		{
			Ui.Run(() =>
			{
				SmartGridDocument document = Document("SELECT 1");
				// OK with a new query replaces the model and reruns it, so the grid shows 2.
				Ui.Answer(DialogResult.OK, wizard => wizard.Controls.Find("query", true)[0].Text = "SELECT 2");
				Ui.Click("SmartGrid.EditModel");
				Assert.Equal("2", Rows(document).Rows[0][0].ToString());
			});
		}

		[Fact]
		public void ToggleAutoRefreshRefreshesEveryIntervalAndShowsItsState()
		{
			using (Database database = new Database())
			{
				Ui.Run(() =>
				{
					SmartGridDocument document = Document("SELECT * FROM " + database.Name + ".t");
					// The loop below pumps messages for 1.5 seconds, long enough for one refresh
					// at this interval to pick up the row inserted after the toggle.
					document.AutoRefreshInterval = 1;
					Ui.Click("SmartGrid.ToggleAutoRefresh");
					UIActionEntry toggle = ActionsRenderer.Entries.Last(entry => entry.Action.Name == "SmartGrid.ToggleAutoRefresh");
					// The toggle button shows image 3 while refresh is on and image 2 once it is
					// off again.
					Assert.Equal(3, toggle.Item.ImageIndex);
					Database.Scalar("INSERT INTO " + database.Name + ".t VALUES (1, 'one')");
					for (System.DateTime end = System.DateTime.Now.AddSeconds(1.5); System.DateTime.Now < end;)
					{
						Application.DoEvents();
					}
					Assert.Equal(1, Rows(document).Rows.Count);
					Ui.Click("SmartGrid.ToggleAutoRefresh");
					Assert.Equal(2, toggle.Item.ImageIndex);
				});
			}
		}

		[Fact]
		public void AutoRefreshIntervalBoxFollowsTheActiveDocument()
		{
			Ui.Run(() =>
			{
				SmartGridDocument first = Document("SELECT 1");
				SmartGridDocument second = Document("SELECT 1");
				second.AutoRefreshInterval = 30;
				// One shared bar item serves every document: editing it writes to the active
				// document, and activating another document loads that document's value.
				ActionBarLevel box = (ActionBarLevel)ActionsRenderer.Entries.Last(entry => entry.Action.Name == "SmartGrid.AutoRefreshInterval").Item;
				Global.MainForm.ActiveDocument = first;
				box.EditValue = 25m;
				// The value typed into the box is read back as text through a non-public static
				// property found by reflection.
				Assert.Equal("25", typeof(ActionBarLevel).GetProperty("Text", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
				Global.MainForm.ActiveDocument = second;
				Assert.Equal("30", box.EditValue);
				Assert.Equal(25, first.AutoRefreshInterval);
			});
		}

		[Fact]
		public void SendToAutomationNeedsALicensedAutomationAction()
		{
			Ui.Run(() =>
			{
				SmartGridDocument document = Document("SELECT 1");
				document.FileName = "grid.sg";
				// Registered as not licensed at first, so SendToAutomation must leave File null
				// until NotLicensed is cleared; it then passes the document's FileName.
				ActionEntry automation = new ActionEntry("Automation.ToadAutomation", null, new ActionInvoker(typeof(Automation), "SetupSmartGridScript", null));
				ActionManager.Register(automation);
				Ui.Click("SmartGrid.SendToAutomation");
				Assert.Null(Automation.File);
				automation.NotLicensed = false;
				Ui.Click("SmartGrid.SendToAutomation");
				Assert.Equal("grid.sg", Automation.File);
			});
		}
	}
}
