/*
 * Lets a plugin supply a document window whose edit, file, print and connection commands are
 * decided by the plugin. Each Can* property asks QueryAction subscribers whether a named operation
 * is available. Each Do* method raises InvokeAction with the same name and an optional argument,
 * so a plugin must handle both events under matching strings. Connections are passed across as
 * ToadConnection wrappers that pair a database connection with its node in the connection
 * hierarchy.
 */
using System;
using System.Drawing.Printing;

namespace Quest.Toad.Implementation
{
	using System.Windows.Forms;
	using Quest.Toad.ConnectionManager;
	using Quest.Toad.Db;
	using Quest.Toad.Gui;
	using Quest.Toad.Interface;
	using Quest.Toad.Plugin;
	using Quest.Toad.Util;

	public class ToadDocument : ActionDocument, IDocumentControl
	{
		#region IDocumentControl Members

		IToadConnection IDocumentControl.Connection
		{
			get
			{
				// A new ToadConnection is built on every read. It pairs the document's connection
				// with the hierarchy node found for its connect options.
				if (this.Connection == null)
				{
					return null;
				}
				else
				{
					Grouping.Node node = ConnectionHierarchy.Instance.Find((ConnectionManager.ConnectMediator)this.Connection.ConnectOptions);
					return new ToadConnection(node, (Connection)this.Connection);
				}
			}

			set
			{
				if (value != null)
				{
					// Precondition: value must be a ToadConnection, or the cast throws
					// InvalidCastException.
					this.Connection = ((ToadConnection)value).Connection;
				}
				else
				{
					this.Connection = null;
				}
			}
		}

		public void ShowDocument()
		{
			Global.MainForm.AddDocument(this);
		}

		private EventHandler<DocumentActionArgs> actionInvoked;

		public event EventHandler<DocumentActionArgs> InvokeAction
		{
			add
			{
				// The stored delegate is replaced with one that combines the current handlers with
				// value; remove does the reverse. The result is held in actionInvoked, which
				// Invoke raises.
				System.Threading.Interlocked.Exchange<EventHandler<DocumentActionArgs>>(ref this.actionInvoked,
						(EventHandler<DocumentActionArgs>)Delegate.Combine(this.actionInvoked, value));
			}

			remove
			{
				System.Threading.Interlocked.Exchange<EventHandler<DocumentActionArgs>>(ref this.actionInvoked,
						(EventHandler<DocumentActionArgs>)Delegate.Remove(this.actionInvoked, value));
			}
		}

		private EventHandler<DocumentActionQueryArgs> actionQueryInvoked;

		public event EventHandler<DocumentActionQueryArgs> QueryAction
		{
			add
			{
				System.Threading.Interlocked.Exchange<EventHandler<DocumentActionQueryArgs>>(ref this.actionQueryInvoked,
						(EventHandler<DocumentActionQueryArgs>)Delegate.Combine(this.actionQueryInvoked, value));
			}

			remove
			{
				System.Threading.Interlocked.Exchange<EventHandler<DocumentActionQueryArgs>>(ref this.actionQueryInvoked,
						(EventHandler<DocumentActionQueryArgs>)Delegate.Remove(this.actionQueryInvoked, value));
			}
		}

		Control IDocumentControl.Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Gets or sets the client control.
		/// </summary>
		/// <value>The client control.</value>
		public Control ClientControl
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// The default answer is true only for "Close". QueryAction handlers receive that default
		/// in Available and may overwrite it, and the value left after all handlers have run is
		/// returned. For example, with no handlers CanCopy is false and CanClose depends only on
		/// base.CanClose.
		/// </summary>
		private bool CheckAction(string operation, object arg)
		{
			bool result = (operation == "Close");
			if (this.actionQueryInvoked != null)
			{
				DocumentActionQueryArgs args = new DocumentActionQueryArgs(operation, arg);
				args.Available = result;
				this.actionQueryInvoked(this, args);
				return args.Available;
			}

			return result;
		}

		/// <summary>
		/// Returns null, so printing happens only through DoPrint raising "Print" to handlers.
		/// </summary>
		public override System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return null;
		}

		private bool CheckAction(string operation)
		{
			return this.CheckAction(operation, null);
		}

		/// <summary>
		/// When no InvokeAction handler is attached, each Do* method that calls this does nothing.
		/// </summary>
		private void Invoke(string operation)
		{
			if (this.actionInvoked != null)
			{
				this.actionInvoked(this, new DocumentActionArgs(operation));
			}
		}

		private void Invoke(string operation, object arg)
		{
			if (this.actionInvoked != null)
			{
				this.actionInvoked(this, new DocumentActionArgs(operation, arg));
			}
		}

		public override bool CanClose
		{
			get
			{
				// Closing needs both the handler's answer and the base class to allow it.
				return this.CheckAction("Close") && base.CanClose;
			}
		}

		public override bool CanCopy
		{
			get
			{
				return this.CheckAction("Copy");
			}
		}

		public override void DoCopy()
		{
			this.Invoke("Copy");
		}

		public override bool CanDelete
		{
			get
			{
				return this.CheckAction("Delete");
			}
		}

		public override void DoDelete()
		{
			this.Invoke("Delete");
		}

		public override bool CanCut
		{
			get
			{
				return this.CheckAction("Cut");
			}
		}

		public override void DoCut()
		{
			this.Invoke("Cut");
		}

		public override bool CanPrint
		{
			get
			{
				return this.CheckAction("Print");
			}
		}

		public override void DoPrint(bool prompt)
		{
			this.Invoke("Print", prompt);
		}

		public override void DoPrintPreview()
		{
			this.Invoke("PrintPreview");
		}

		public override bool CanPaste
		{
			get
			{
				return this.CheckAction("Paste");
			}
		}

		public override void DoPaste()
		{
			this.Invoke("Paste");
		}

		public override bool CanRefresh
		{
			get
			{
				return this.CheckAction("Refresh");
			}
		}

		public override void DoRefresh()
		{
			this.Invoke("Refresh");
		}

		public override bool CanUndo
		{
			get
			{
				// Undo and redo use the operation names "SelectUndo" and "SelectRedo", so handlers
				// must match those strings.
				return this.CheckAction("SelectUndo");
			}
		}

		public override void DoUndo()
		{
			this.Invoke("SelectUndo");
		}

		public override bool CanRedo
		{
			get
			{
				return this.CheckAction("SelectRedo");
			}
		}

		public override void DoRedo()
		{
			this.Invoke("SelectRedo");
		}

		public override bool CanRename
		{
			get
			{
				return this.CheckAction("Rename");
			}
		}

		public override void DoRename()
		{
			this.Invoke("Rename");
		}

		public override bool CanSelectAll
		{
			get
			{
				return this.CheckAction("SelectAll");
			}
		}

		public override void DoSelectAll()
		{
			this.Invoke("SelectAll");
		}

		public override bool CanSaveFile
		{
			get
			{
				return this.CheckAction("Save");
			}
		}

		public override void DoFileSave(string file)
		{
			// Handlers run before FileName changes. During the event FileName still holds the old
			// name, and the new one arrives as the argument. Save As and Open follow the same
			// order.
			this.Invoke("Save", file);
			this.FileName = file;
		}

		public override bool CanSaveFileAs
		{
			get
			{
				return this.CheckAction("SaveAs");
			}
		}

		public override void DoFileSaveAs(string file)
		{
			this.Invoke("SaveAs", file);
			this.FileName = file;
		}

		public override void DoFileOpen(string file)
		{
			this.Invoke("Open", file);
			this.FileName = file;
		}

		public override bool CanHandle(IConnection connection)
		{
			// A null connection is accepted without asking handlers. Otherwise the connection is
			// wrapped with its hierarchy node and checked under "HandleConnection", which gives
			// false when no handler answers.
			if (connection == null)
			{
				return true;
			}
			else
			{
				Grouping.Node node = ConnectionHierarchy.Instance.Find((ConnectionManager.ConnectMediator)connection.ConnectOptions);
				return this.CheckAction("HandleConnection", new ToadConnection(node, connection as Connection));
			}
		}

		public override bool CanHandleUI(IConnection connection)
		{
			if (connection == null)
			{
				return true;
			}
			else
			{
				Grouping.Node node = ConnectionHierarchy.Instance.Find((ConnectionManager.ConnectMediator)connection.ConnectOptions);
				// Same as CanHandle, but queried under "HandleConnectionUI".
				return this.CheckAction("HandleConnectionUI", new ToadConnection(node, connection as Connection));
			}
		}

		bool IDocumentControl.SupportsFiles
		{
			get
			{
				return this.SupportsFiles;
			}
			set
			{
				this.SupportsFiles = value;
			}
		}
	}
}
