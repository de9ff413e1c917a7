// Stand-in for the SmartGrid plug-in API's interfaces of the controls and connections Toad hands to the plug-in.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using Quest.FastData;

namespace Quest.Toad.Interface
{
	public interface IToadConnection
	{
		string Description { get; }
		string Name { get; }
		Image Image { get; }
		Image CategoryImage { get; }
		string Identifier { get; }
		string[] ParentGroups { get; }
		string ConnectionType { get; }
		Version DatabaseVersion { get; }
		ConnectionState State { get; }
		string DefaultSchema { get; }
		string SchemaLabel { get; }
		IDbConnection GetTemporaryConnection();
		IDbConnection GetConnection();
		IDataParameter CreateParameter(IDbCommand command, string name);
		void ReleaseConnection(IDbConnection connection);
		void Close();
		string[] GetSchemaList(bool systemObjects);
		string CurrrentSchema(IDbConnection connection);
		void ChangeSchema(IDbConnection connection, string schema);
		void SetAutoCommit(IDbConnection connection, bool autoCommit);
		void CommitConnection(IDbConnection connection);
		void RollbackConnection(IDbConnection connection);
		int Execute(IDbConnection connection, string sql, params IDataParameter[] parameters);
		IDataReader Query(IDbConnection connection, string sql, params IDataParameter[] parameters);
		IFastDataAdapter Adapter(IDbConnection connection, string sql, params IDataParameter[] parameters);
	}

	public interface IGridControl
	{
		GridView GridView { get; }
		bool ShowNavigator { get; set; }
		Control Control { get; }
		PopupMenu CustomPopupMenu { get; }
		IToadConnection ExportConnection { set; }
		object DataSource { set; }
		bool ShowContextMenu { get; set; }
	}

	public interface IDocumentControl
	{
		IToadConnection Connection { get; set; }
		void ShowDocument();
		event EventHandler<DocumentActionArgs> InvokeAction;
		event EventHandler<DocumentActionQueryArgs> QueryAction;
		Control Control { get; }
		Control ClientControl { get; set; }
		bool SupportsFiles { get; set; }
	}

	public class DocumentActionArgs : EventArgs
	{
		public DocumentActionArgs(string operation, object argument = null)
		{
			this.Operation = operation;
			this.Argument = argument;
		}

		public string Operation { get; }
		public object Argument { get; }
	}

	public class DocumentActionQueryArgs : DocumentActionArgs
	{
		public DocumentActionQueryArgs(string operation, object argument) : base(operation, argument)
		{
		}

		public bool Available { get; set; }
	}

	public interface ISqlEditorControl
	{
		IToadConnection Connection { get; set; }
		string SelectedSchema { get; set; }
		string Text { get; set; }
		Control Control { get; }
		bool VisibleToolbar { get; set; }
		bool IsModified { set; }
	}

	public interface IBackgroundProcess
	{
		string Description { get; set; }
		bool CanCancel { get; set; }
		int TotalSteps { get; set; }
		bool Processing { get; set; }
		int FinishedSteps { get; set; }
		event EventHandler Cancelled;
		object Tag { get; set; }
	}
}
