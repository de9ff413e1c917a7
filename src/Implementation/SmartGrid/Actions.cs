/*
 * Opens the SmartGrid wizard from menu actions and creates a SmartGrid document from the model the
 * wizard returns. The wizard can start empty, from a template, or from a model built from SQL.
 * That SQL comes from the active editor's current statement or from the active query builder.
 * Every path ends the same way: the wizard is shown modally over the main form.
 * SmartGridControl.CreateDocument is called only when the dialog returns OK.
 */
using System;

namespace Quest.Toad.Implementation.SmartGrid
{
	using Quest.Toad.Db;
	using Quest.Toad.Editor;
	using Quest.Toad.QueryBuilder;
	using Quest.Toad.SmartGrid;
	using Quest.Toad.SmartGrid.Model;
	using Quest.Toad.SmartGrid.Wizard;
	using Quest.Toad.Util;
	using Global = Quest.Toad.Util.Global;
	public class Actions
	{
		public static void Wizard()
		{
			using (SmartGridWizardForm form = new SmartGridWizardForm(null))
			{
				// If the dialog is cancelled, its model is discarded. The using block disposes the
				// form in both cases.
				if (form.ShowDialog(Global.MainForm) == System.Windows.Forms.DialogResult.OK)
				{
					SmartGridControl.CreateDocument(form.GetModel());
				}
			}
		}

		public static void SampleWizard()
		{
			using (SmartGridWizardForm form = new SmartGridWizardForm(null))
			{
				// The template is loaded before the dialog is shown, so the wizard opens already
				// filled in.
				form.OpenTemplate();
				if (form.ShowDialog(Global.MainForm) == System.Windows.Forms.DialogResult.OK)
				{
					SmartGridControl.CreateDocument(form.GetModel());
				}
			}
		}

		public static void FromEditor()
		{
			EditorForm editor = Global.MainForm.ActiveDocument as EditorForm;
			if (editor != null)
			{
				string sqlStatement = editor.CurrentStatement;
				// Nothing opens when the active document is not an EditorForm or when it has no
				// current statement.
				if (!String.IsNullOrEmpty(sqlStatement))
				{
					IConnection connection = editor.Connection;
					string selectedDatabase = editor.SelectedDatabase;

					OpenWizardFromSqlStatement(sqlStatement, connection, selectedDatabase);
				}
			}
		}

		public static void FromQueryBuilder()
		{
			QueryBuilder editor = Global.MainForm.ActiveDocument as QueryBuilder;
			if (editor != null)
			{
				string sqlStatement = editor.SendSql();
				// As with the editor, an empty result from SendSql, or an active document that is
				// not a QueryBuilder, opens nothing.
				if (!String.IsNullOrEmpty(sqlStatement))
				{
					IConnection connection = editor.Connection;
					string selectedDatabase = editor.SelectedDatabase;

					OpenWizardFromSqlStatement(sqlStatement, connection, selectedDatabase);
				}
			}
		}

		/// <summary>
		/// Builds a prefilled model with one connection and one query. The connection is identified
		/// through ToadConnection.ConnectionIdentifier and lists selectedDatabase as its only
		/// schema. The query is named "NewQuery1", has null Formats, and has a single version
		/// holding the statement.
		/// </summary>
		private static void OpenWizardFromSqlStatement(string statement, IConnection connection, string selectedDatabase)
		{
			SmartGridModel model = new SmartGridModel {
									Connections = new SmartGridConnection[] {new SmartGridConnection{
																					ConnectionIdentifier = ToadConnection.ConnectionIdentifier(connection),
																					Schemas = new string[]{selectedDatabase}}},
									Queries = new SmartGridQuery[] {new SmartGridQuery {
																Formats = null,
																Versions = new SmartGridVersion[] { new SmartGridVersion { Query = statement}},
																Name = "NewQuery1"}}};

			SmartGridWizardForm form = new SmartGridWizardForm(model);
			using (form)
			{
				// The wizard starts at page index 1 instead of page 0 because connection and query
				// are already in the model.
				form.SetStartPage(1);
				if (form.ShowDialog(Global.MainForm) == System.Windows.Forms.DialogResult.OK)
				{
					SmartGridControl.CreateDocument(form.GetModel());
				}
			}
		}
	}
}
