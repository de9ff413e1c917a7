/*
 * Connects the plugin layer to the host's connections and resources. AssemblyExtension provides
 * the plugin's icon set and turns local icon numbers into the host's image indexes. ToadConnection
 * wraps a node from the connection hierarchy. Descriptive properties are read from the node's
 * connect options without connecting. Data members open a database connection on first use: an
 * open host connection with matching options is reused, otherwise a new one is opened. lockObj
 * guards the held connection, and Close shuts only a connection the wrapper opened itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;

namespace Quest.Toad.Implementation
{
	using DevExpress.Utils;
	using Quest.FastData;
	using Quest.Toad.ActionManagement;
	using Quest.Toad.ConnectionManager;
	using Quest.Toad.Db;
	using Quest.Toad.Grouping;
	using Quest.Toad.Interface;
	using Quest.Toad.Plugin;
	using Quest.Toad.Trl;
	using Quest.Toad.Util;

	/// <summary>
	/// The enum values are positions in the collection built by GetImageList, so the order of the
	/// Add calls must match Icons.
	/// </summary>
	internal class AssemblyExtension : IAssemblyExtensionCore
	{
		public enum Icons
		{
			SmartGrid = 0,
			TimerOn = 1,
			TimerOFF = 2,
		}

		public static PluginAssembly pluginAssembly = null;

		public object GetIconsType()
		{
			return typeof(Icons);
		}

		public ImageCollection GetImageList()
		{
			ImageCollection images = new DevExpress.Utils.ImageCollection();
			images.ImageSize = new Size(16, 16);
			images.Images.Add(Quest.Toad.SmartGrid.Properties.Resources.smartgrid16);
			images.Images.Add(Quest.Toad.SmartGrid.Properties.Resources.timeron);
			images.Images.Add(Quest.Toad.SmartGrid.Properties.Resources.timeroff);
			return images;
		}

		/// <summary>
		/// On the first call, pluginAssembly is resolved from the module of the
		/// "SmartGrid.CreateDocument" action, and the last entry in AssemblyPaths is kept. Each
		/// call then maps the local icon number to the host's index through GetImageIndex.
		/// </summary>
		public static int ImageIndex(Icons icon)
		{
			if (pluginAssembly == null)
			{
				ActionEntry action = ActionManager.GetActionByName("SmartGrid.CreateDocument");
				foreach (PluginAssembly assembly in action.Module.AssemblyPaths)
				{
					pluginAssembly = assembly;
				}
			}

			return pluginAssembly.GetImageIndex((int)icon);
		}
	}


	public class ToadConnection : IToadConnection
	{
		private Node mediatorNode;

		public ToadConnection(Node mediatorNode)
		{
			this.mediatorNode = mediatorNode;
		}

		public ToadConnection(Node mediatorNode, Db.Connection connection)
		{
			this.mediatorNode = mediatorNode;
			this.connection = connection;
		}

		#region IToadConnection Members

		public string Description
		{
			get
			{
				return this.mediatorNode.ConnectOptions.DescriptionLong;
			}
		}

		public string Name
		{
			get
			{
				return this.mediatorNode.ConnectOptions.Name;
			}
		}

		public Image Image
		{
			get
			{
				return Global.ImageList.Images[this.mediatorNode.ConnectOptions.SubProvider.ImageIndex];
			}
		}

		public Image CategoryImage
		{
			get
			{
				Image categoryImage = null;
				if ((this.mediatorNode.ConnectOptions != null) && (this.mediatorNode.ConnectOptions.Category != null))
				{
					categoryImage = this.mediatorNode.ConnectOptions.Category.CreateImage();
				}

				return categoryImage;
			}
		}

		public string Identifier
		{
			get
			{
				return this.mediatorNode.ConnectOptions.Identifier;
			}
		}

		public static string ConnectionIdentifier(IConnection connection)
		{
			return ((Connection)connection).ConnectOptions.Identifier;
		}

		public string[] ParentGroups
		{
			get
			{
				List<string> parents = new List<string>();
				// Walks upward from the direct parent and stops at the hierarchy root or null.
				// Each name is inserted at the front, so Root > A > B > node yields ["A", "B"].
				for (Node checkNode = this.mediatorNode.Parent; ((checkNode != null) && (checkNode != ConnectionHierarchy.Instance.Root)); checkNode = checkNode.Parent)
				{
					parents.Insert(0, checkNode.Name);
				}

				return parents.ToArray();
			}
		}

		public string ConnectionType
		{
			get
			{
				this.OpenIfNotOpen();
				return this.connection.Type;
			}
		}

		public Version DatabaseVersion
		{
			get
			{
				this.OpenIfNotOpen();
				DatabaseVersion version = this.connection.Version;
				// System.Version throws on negative components. Clamping keeps every part
				// non-negative and the major part at least 1, so a reported 0.-1.3.0 becomes
				// 1.0.3.0.
				return new Version((version.Major > 0) ? version.Major : 1,
						(version.Minor > 0) ? version.Minor : 0,
						(version.Build > 0) ? version.Build : 0,
						(version.Revision > 0) ? version.Revision : 0);
			}
		}

		private object lockObj = new object();

		public ConnectionState State
		{
			get
			{
				lock (this.lockObj)
				{
					// A held connection that is not open reports Connecting, a held open one
					// reports Open, and no connection reports Closed.
					if ((this.connection != null) && (!this.connection.Open))
					{
						return ConnectionState.Connecting;
					}
					else if (this.connection != null)
					{
						return ConnectionState.Open;
					}
					else
					{
						return ConnectionState.Closed;
					}
				}
			}
		}

		public string DefaultSchema
		{
			get
			{
				this.OpenIfNotOpen();
				return this.Connection.DefaultSchema;
			}
		}

		private bool openedForPlugin = false;

		/// <summary>
		/// First reuses any open connection in Global.Connections whose options match the node's,
		/// leaving openedForPlugin false. Otherwise it opens one through ConnectionFacade with
		/// Notification switched off. The finally block restores Notification even if opening
		/// throws. openedForPlugin is set only on that path, so Close shuts only connections
		/// created here.
		/// </summary>
		private void OpenIfNotOpen()
		{
			lock (this.lockObj)
			{
				if ((this.connection == null) || ((this.connection != null) && (!this.connection.Open)))
				{
					this.openedForPlugin = false;
					// Check if connection is allready open
					foreach (Connection connection in Global.Connections)
					{
						if (connection.ConnectOptions.IsEqual(this.mediatorNode.ConnectOptions, true, false) && connection.Open)
						{
							this.connection = connection;
							return;
						}
					}

					bool notification = this.mediatorNode.ConnectOptions.Notification;
					try
					{
						this.mediatorNode.ConnectOptions.Notification = false;
						this.connection = ConnectionManager.ConnectionFacade.GetConnection(this.mediatorNode.ConnectOptions, true);
					}
					finally
					{
						this.mediatorNode.ConnectOptions.Notification = notification;
					}

					this.openedForPlugin = true;
				}
			}
		}

		public IDbConnection GetTemporaryConnection()
		{
			this.OpenIfNotOpen();
			return this.connection.Db();
		}

		public IDbConnection GetConnection()
		{
			this.OpenIfNotOpen();
			return this.connection.Db(Db.ConnectionType.Regular);
		}

		public IDataParameter CreateParameter(IDbCommand command, string name)
		{
			IDataParameter result = command.CreateParameter();
			result.ParameterName = this.connection.ParameterName(name);
			return result;
		}

		/// <summary>
		/// The rollback runs before release, so uncommitted work on that connection is discarded.
		/// </summary>
		public void ReleaseConnection(IDbConnection connection)
		{
			this.connection.RollbackConnection(connection);
			this.connection.Release(connection);
		}

		public void Close()
		{
			lock (this.lockObj)
			{
				// A reused host connection is only dropped, not closed. The next data access
				// reuses or reopens one.
				if (this.openedForPlugin)
				{
					this.connection.Close();
				}

				this.connection = null;
			}
		}

		public string[] GetSchemaList(bool systemObjects)
		{
			List<string> schemas = new List<string>();
			this.OpenIfNotOpen();
			foreach (ITrl trl in this.connection.SchemaTrl.GetTrls())
			{
				if ((systemObjects) || (!trl.SystemObject()))
				{
					schemas.Add(trl.Name);
				}
			}

			return schemas.ToArray();
		}

		public string SchemaLabel
		{
			get
			{
				// TryEnter avoids blocking while another thread holds the lock, for example during
				// OpenIfNotOpen. If the lock is busy or there is no connection, the label comes
				// from the scheme in the connection string. If that throws ArgumentException, the
				// localized "Database" string is returned.
				if (Monitor.TryEnter(lockObj))
				{
					try
					{
						// Already active
						if (this.connection != null)
						{
							return this.connection.Scheme.SchemaLabel;
						}
					}
					finally
					{
						Monitor.Exit(lockObj);
					}
				}

				// Find in Connection String
				try
				{
					ITrlScheme scheme = TrlScheme.SchemeHandler(TrlParser.GetScheme(Provider.ConnectionTrl(this.mediatorNode.ConnectOptions)));
					return scheme.SchemaLabel;
				}
				catch (ArgumentException)
				{
				}

				// Standard
				return Global.GetString(typeof(ToadConnection), "Database");
			}
		}

		#endregion

		public Db.IConnection Connection
		{
			get
			{
				// Reading this property may open a connection.
				this.OpenIfNotOpen();
				return this.connection;
			}
		}

		/// <summary>
		/// These pass-through members use the held connection without calling OpenIfNotOpen. A
		/// member that opens it, such as GetConnection, has to be called first.
		/// </summary>
		public string CurrrentSchema(IDbConnection connection)
		{
			return this.connection.CurrentSchema(connection);
		}

		public void ChangeSchema(IDbConnection connection, string schema)
		{
			this.connection.ChangeSchema(connection, schema);
		}

		public void SetAutoCommit(IDbConnection connection, bool autoCommit)
		{
			this.connection.SetConnectionAutoCommit(connection, autoCommit);
		}

		public void CommitConnection(IDbConnection connection)
		{
			this.connection.CommitConnection(connection);
		}

		public void RollbackConnection(IDbConnection connection)
		{
			this.connection.RollbackConnection(connection);
		}

		public int Execute(IDbConnection connection, string sql, params IDataParameter[] parameters)
		{
			return this.connection.Execute(connection, sql, parameters);
		}

		public IDataReader Query(IDbConnection connection, string sql, params IDataParameter[] parameters)
		{
			return this.connection.Query(connection, sql, parameters);
		}

		public IFastDataAdapter Adapter(IDbConnection connection, string sql, params IDataParameter[] parameters)
		{
			return this.connection.Adapter(connection, sql, parameters);
		}
		private Connection connection = null;
	}
}
