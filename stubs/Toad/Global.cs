// Stand-in for Toad's application globals, its main form with the document tabs and toolbar, and its notifications.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using Quest.Toad.ActionManagement;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Gui;
using Quest.Toad.Notification;

namespace Quest.Toad.Util
{
	public class AssemblyLoader
	{
		private readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

		public void Register(Assembly assembly) => this.assemblies[assembly.GetName().Name] = assembly;

		public Assembly GetAssembly(string shortName) => this.assemblies.TryGetValue(shortName, out Assembly assembly) ? assembly : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == shortName);
	}

	public class Settings
	{
		public string FileOpenDirectory { get; set; }
		public List<string> RecentFiles { get; } = new List<string>();
	}

	public static class Global
	{
		public static AssemblyLoader AssemblyLoader { get; } = new AssemblyLoader();
		public static string ApplicationDirectory { get; set; }
		public static string ApplicationTitle { get; set; } = "Toad";
		public static MainForm MainForm { get; set; }
		public static ImageCollection ImageList { get; } = new ImageCollection();
		public static List<Connection> Connections { get; } = new List<Connection>();
		public static Connection CurrentConnection { get; set; }
		public static Settings Settings { get; } = new Settings();

		public static string GetString(Type type, string id, params object[] args) => (args == null || args.Length == 0) ? id : string.Format(id, args);

		public static IAsyncResult BeginInvoke(Delegate handler, params object[] args) => MainForm.BeginInvoke(handler, args);

		public static bool InvokeRequired => MainForm.InvokeRequired;
	}
}

namespace Quest.Toad.Gui
{
	using Quest.Toad.Util;

	public class ActionDocument : UserControl
	{
		public IConnection Connection { get; set; }
		public string FileName { get; set; }
		public bool SupportsFiles { get; set; }
		public Guid Guid { get; set; }
		public int? ImageIndex { get; set; }

		public virtual PrintDocument GetPrintDocument() => null;
		public virtual bool CanClose => true;
		public virtual bool CanCopy => false;
		public virtual void DoCopy() { }
		public virtual bool CanDelete => false;
		public virtual void DoDelete() { }
		public virtual bool CanCut => false;
		public virtual void DoCut() { }
		public virtual bool CanPrint => false;
		public virtual void DoPrint(bool prompt) { }
		public virtual void DoPrintPreview() { }
		public virtual bool CanPaste => false;
		public virtual void DoPaste() { }
		public virtual bool CanRefresh => false;
		public virtual void DoRefresh() { }
		public virtual bool CanUndo => false;
		public virtual void DoUndo() { }
		public virtual bool CanRedo => false;
		public virtual void DoRedo() { }
		public virtual bool CanRename => false;
		public virtual void DoRename() { }
		public virtual bool CanSelectAll => false;
		public virtual void DoSelectAll() { }
		public virtual bool CanSaveFile => false;
		public virtual void DoFileSave(string file) { }
		public virtual bool CanSaveFileAs => false;
		public virtual void DoFileSaveAs(string file) { }
		public virtual void DoFileOpen(string file) { }
		public virtual bool CanHandle(IConnection connection) => false;
		public virtual bool CanHandleUI(IConnection connection) => false;
	}

	public class MainForm : Form
	{
		private readonly TabControl documents = new TabControl { Dock = DockStyle.Fill, ImageList = new ImageList() };
		private readonly BarManager barManager;
		private readonly Bar bar;
		private ActionDocument activeDocument;

		public MainForm()
		{
			this.Text = Global.ApplicationTitle;
			this.Size = new System.Drawing.Size(1000, 700);
			this.Controls.Add(this.documents);
			this.barManager = new BarManager(null) { Form = this, Images = Global.ImageList };
			this.bar = new Bar(this.barManager);
			this.documents.SelectedIndexChanged += (sender, e) => this.ActiveDocument = this.documents.SelectedTab?.Controls[0] as ActionDocument;
		}

		public IEnumerable<ActionDocument> Documents => this.documents.TabPages.Cast<TabPage>().Select(page => (ActionDocument)page.Controls[0]);

		public ActionDocument ActiveDocument
		{
			get => this.activeDocument;
			set
			{
				if (value != this.activeDocument)
				{
					this.activeDocument = value;
					this.documents.SelectedTab = value?.Parent as TabPage;
					NotificationManager.CurrentDocumentChanged(this, value);
					ActionsRenderer.UpdateActions();
				}
			}
		}

		public void AddDocument(ActionDocument document)
		{
			this.documents.ImageList.Images.Clear();
			this.documents.ImageList.Images.AddRange(Global.ImageList.Images.ToArray());
			TabPage page = new TabPage(document.FileName ?? document.GetType().Name) { ImageIndex = document.ImageIndex ?? -1 };
			document.Dock = DockStyle.Fill;
			page.Controls.Add(document);
			this.documents.TabPages.Add(page);
			this.ActiveDocument = document;
		}

		protected override void OnLoad(EventArgs e)
		{
			ActionsRenderer.Render(this.barManager, this.bar);
			this.AddButton("New Editor", () => new EditorForm());
			this.AddButton("New Query Builder", () => new QueryBuilder.QueryBuilder());
			base.OnLoad(e);
		}

		private void AddButton(string text, Func<ActionDocument> create)
		{
			BarButtonItem button = new BarButtonItem();
			button.Item.Text = text;
			button.ItemClick += (sender, e) =>
			{
				ActionDocument document = create();
				document.Connection = Global.CurrentConnection;
				this.AddDocument(document);
			};
			this.bar.AddItem(button);
		}
	}
}

namespace Quest.Toad.Notification
{
	using Quest.Toad.Util;

	public class EditControlEventArgs : EventArgs
	{
		public EditControlEventArgs(Control control) => this.Control = control;

		public Control Control { get; }
	}

	public interface IFocusEventSink
	{
		void CurrentControlChanged(object sender, EditControlEventArgs args);
		void CurrentDocumentChanged(object sender, EditControlEventArgs args);
		void ApplicationActivated(object sender, EventArgs args);
	}

	public static class NotificationManager
	{
		private static readonly List<IFocusEventSink> subscribers = new List<IFocusEventSink>();

		public static List<Exception> Exceptions { get; } = new List<Exception>();

		public static void AddSubscriber(IFocusEventSink sink) => subscribers.Add(sink);

		public static void RemoveSubscriber(IFocusEventSink sink) => subscribers.Remove(sink);

		/// <summary>
		/// Only document changes are forwarded in this stub, and nothing here calls the sinks'
		/// CurrentControlChanged or ApplicationActivated.
		/// </summary>
		public static void CurrentDocumentChanged(object sender, Control document)
		{
			foreach (IFocusEventSink sink in subscribers.ToArray())
			{
				sink.CurrentDocumentChanged(sender, new EditControlEventArgs(document));
			}
		}

		public static void PreProcessException(Exception exc) => Exceptions.Add(exc);

		public static void Exception(object sender, Exception exc)
		{
			PreProcessException(exc);
			MessageBox.Show(Global.MainForm, exc.Message, Global.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
