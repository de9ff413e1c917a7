// Stand-in for the SmartGrid plug-in's wizard and document control, working through Toad's PluginInterface.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Quest.FastData;
using Quest.Toad.Interface;
using Quest.Toad.SmartGrid.Model;
using Quest.Toad.SmartGrid.Wizard;

namespace Quest.Toad.SmartGrid.Wizard
{
	public class SmartGridWizardForm : Form
	{
		private readonly TabControl pages = new TabControl { Dock = DockStyle.Fill };
		private readonly ComboBox connections = new ComboBox { Name = "connections", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
		private readonly TextBox schema = new TextBox { Name = "schema", Dock = DockStyle.Top };
		private readonly TextBox query = new TextBox { Name = "query", Dock = DockStyle.Fill, Multiline = true };

		public SmartGridWizardForm(SmartGridModel model)
		{
			this.Text = "SmartGrid";
			this.connections.Items.AddRange(PluginInterface.Instance.AvailableConnections);
			this.pages.TabPages.Add(new TabPage("Connection") { Controls = { this.schema, this.connections } });
			this.pages.TabPages.Add(new TabPage("Query") { Controls = { this.query } });
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			this.Controls.AddRange(new Control[] { this.pages, ok, cancel });
			this.AcceptButton = ok;
			this.CancelButton = cancel;
			this.ShowModel(model);
		}

		private void ShowModel(SmartGridModel model)
		{
			SmartGridConnection connection = model?.Connections?.FirstOrDefault();
			this.connections.SelectedItem = this.connections.Items.Cast<IToadConnection>().FirstOrDefault(item => connection == null || item.Identifier == connection.ConnectionIdentifier);
			this.schema.Text = connection?.Schemas?.FirstOrDefault();
			this.query.Text = model?.Queries?.FirstOrDefault()?.Versions?.LastOrDefault()?.Query;
		}

		public void SetStartPage(int page) => this.pages.SelectedIndex = page;

		public void OpenTemplate()
		{
			string file = Directory.GetFiles(Global.TemplateDirectory).OrderBy(name => name).First();
			BinaryFormatter formatter = new BinaryFormatter();
			PluginInterface.Instance.PrepareFormatter(formatter);
			using (FileStream stream = File.OpenRead(file))
			{
				this.ShowModel((SmartGridModel)formatter.Deserialize(stream));
			}
		}

		public SmartGridModel GetModel() => new SmartGridModel
		{
			Connections = new[] { new SmartGridConnection { ConnectionIdentifier = ((IToadConnection)this.connections.SelectedItem)?.Identifier, Schemas = new[] { this.schema.Text } } },
			Queries = new[] { new SmartGridQuery { Name = "Query1", Versions = new[] { new SmartGridVersion { Query = this.query.Text } } } },
		};
	}
}

namespace Quest.Toad.SmartGrid
{
	public class SmartGridControl : UserControl
	{
		public bool autoRefreshEnable;
		private readonly Timer timer = new Timer();
		private readonly List<IGridControl> grids = new List<IGridControl>();

		public SmartGridControl()
		{
			this.Dock = DockStyle.Fill;
			this.timer.Tick += (sender, e) => this.RefreshData();
		}

		public SmartGridModel Model { get; set; }

		public static void CreateDocument(SmartGridModel model)
		{
			IDocumentControl document = PluginInterface.Instance.CreateDocumentControl(typeof(SmartGridControl));
			((SmartGridControl)document.ClientControl).Model = model;
			document.ShowDocument();
			((SmartGridControl)document.ClientControl).RefreshData();
		}

		public void InitializeDocument(IDocumentControl document)
		{
			document.Control.Controls.Add(this);
			document.QueryAction += (sender, e) => e.Available |= e.Operation == "Refresh";
			document.InvokeAction += (sender, e) =>
			{
				if (e.Operation == "Refresh")
				{
					this.RefreshData();
				}
			};
		}

		public void EditModel()
		{
			using (SmartGridWizardForm form = new SmartGridWizardForm(this.Model))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					this.Model = form.GetModel();
					this.RefreshData();
				}
			}
		}

		public void RunAutorefresh(int seconds)
		{
			this.autoRefreshEnable = !this.autoRefreshEnable;
			this.timer.Interval = seconds * 1000;
			this.timer.Enabled = this.autoRefreshEnable;
		}

		public void RefreshData()
		{
			SmartGridConnection modelConnection = this.Model.Connections[0];
			IToadConnection connection = PluginInterface.Instance.AvailableConnections.First(item => item.Identifier == modelConnection.ConnectionIdentifier);
			for (int index = 0; index < this.Model.Queries.Length; index++)
			{
				if (index == this.grids.Count)
				{
					this.grids.Add(PluginInterface.Instance.CreateGridViewControl());
					this.grids[index].Control.Dock = DockStyle.Top;
					this.Controls.Add(this.grids[index].Control);
				}
				IDbConnection db = connection.GetConnection();
				try
				{
					string schema = modelConnection.Schemas?.FirstOrDefault();
					if (!string.IsNullOrEmpty(schema))
					{
						connection.ChangeSchema(db, schema);
					}
					FastTable table = new FastTable();
					connection.Adapter(db, this.Model.Queries[index].Versions.Last().Query).Fill(table);
					this.grids[index].DataSource = table;
				}
				finally
				{
					connection.ReleaseConnection(db);
				}
			}
		}
	}
}
