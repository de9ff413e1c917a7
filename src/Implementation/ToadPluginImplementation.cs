/*
 * Host-side implementation of PluginInterface that exposes the application's connections,
 * documents, grids, SQL editor, strings, exception reporting and threading helpers to plugins. As
 * an init step with First priority, PerformStep registers this object with PluginInterface. It
 * also points the SmartGrid template directory at Templates/SmartGrid under the application
 * directory. Connections are wrapped as ToadConnection objects built from nodes of the connection
 * hierarchy, and the current connection is matched back to those wrappers by name.
 */
using Quest.Toad.ConnectionManager;
using Quest.Toad.Exceptions;
using Quest.Toad.Grouping;
using Quest.Toad.Implementation.SmartGrid;
using Quest.Toad.Interface;
using Quest.Toad.Loading;
using Quest.Toad.Map;
using Quest.Toad.Notification;
using Quest.Toad.SmartGrid;
using Quest.Toad.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Global = Quest.Toad.Util.Global;


namespace Quest.Toad.Implementation
{
	public class ToadPluginImplementation : PluginInterface, IInitStep
	{
		public override IToadConnection[] AvailableConnections
		{
			get
			{
				List<IToadConnection> list = new List<IToadConnection>();
				this.AddAll(list, ConnectionHierarchy.Instance.Root);
				return list.ToArray();
			}
		}
		/// <summary>
		/// Walks the hierarchy depth-first, descends into groups and collects only leaf nodes that
		/// are visible and whose sub-provider is available. A parent with no children adds nothing.
		/// </summary>
		private void AddAll(List<IToadConnection> connections, Node parent)
		{
			for (int index = 0; index < parent.ChildCount; index++)
			{
				Node node = parent.Child(index);
				if (node.IsGroup)
				{
					this.AddAll(connections, node);
				}
				else if (node.ConnectOptions.Visible && node.ConnectOptions.SubProvider.Available)
				{
					connections.Add(new ToadConnection(node));
				}
			}
		}
		public override IToadConnection CurrentConnection
		{
			get
			{
				if (Global.CurrentConnection == null)
				{
					return null;
				}
				// The full list is rebuilt on every read. The first wrapper whose Identifier
				// equals the global connection's Name is returned, or null when no visible,
				// available node matches.
				IToadConnection[] availableConnections = this.AvailableConnections;
				for (int index = 0; index < availableConnections.Length; index++)
				{
					IToadConnection toadConnection = availableConnections[index];
					if (toadConnection.Identifier == Global.CurrentConnection.Name)
					{
						return toadConnection;
					}
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					Global.CurrentConnection = null;
				}
				else
				{
					// The value is cast to ToadConnection, and the connection it wraps becomes the
					// global current connection.
					Global.CurrentConnection = (Quest.Toad.Db.Connection)((ToadConnection)value).Connection;
				}
			}
		}
		public override string[] GetConnectionTypes()
		{
			List<string> list = new List<string>();
			Facility[] facilities = FacilityFactory.GetFacilities("Database/Security");
			for (int index = 0; index < facilities.Length; index++)
			{
				Facility facility = facilities[index];
				// Collects the parent name of every facility under "Database/Security" except
				// "Any".
				if (facility.Parent.Name != "Any")
				{
					list.Add(facility.Parent.Name);
				}
			}
			list.Sort();
			// "Any" is put first only when more than one name is present: {A} stays as it is,
			// while {B, A} sorts and becomes {Any, A, B}.
			if (list.Count > 1)
			{
				list.Insert(0, "Any");
			}
			return list.ToArray();
		}
		public override IDocumentControl CreateDocumentControl(Type type)
		{
			// Only SmartGridControl maps to a document; every other type yields null.
			if (type == typeof(SmartGridControl))
			{
				return new SmartGridDocument();
			}
			return null;
		}
		public override IGridControl CreateGridViewControl()
		{
			return new PluginGridControl();
		}
		public override IGridControl CreateBandedViewControl()
		{
			return new PluginBandedGridControl();
		}
		public override ISqlEditorControl CreateSqlEditorControl()
		{
			// The editor starts on whatever connection is current when it is created.
			return new ToadSqlEditor
			{
				Connection = Global.CurrentConnection
			};
		}
		public override IBackgroundProcess CreateBackgroundProcess()
		{
			return new ToadBackgroundProcess();
		}
		public override string GetString(Type type, string id, object[] objs)
		{
			return Global.GetString(type, id, objs);
		}
		public override void HandleException(Exception exc, bool showToUser)
		{
			// showToUser chooses between full reporting through NotificationManager.Exception and
			// pre-processing the exception only.
			if (showToUser)
			{
				NotificationManager.Exception(this, exc);
			}
			else
			{
				NotificationManager.PreProcessException(exc);
			}
		}
		public override IAsyncResult BeginInvoke(Delegate handler, params object[] args)
		{
			return Global.BeginInvoke(handler, args);
		}
		public override bool InvokeRequired
		{
			get
			{
				return Global.InvokeRequired;
			}
		}
		public InitPriority Priority
		{
			get
			{
				return InitPriority.First;
			}
		}
		public void PerformStep()
		{
			PluginInterface.RegisterPluginInterface(this);
			string path = Path.Combine(Global.ApplicationDirectory, "Templates");
			string templateDirectory = Path.Combine(path, "SmartGrid");
			Quest.Toad.SmartGrid.Global.TemplateDirectory = templateDirectory;
		}
		public override void PrepareFormatter(IFormatter formatter)
		{
			// Installs SmartGridBinder on the formatter that plugins prepare for serialization.
			formatter.Binder = new SmartGridBinder();
		}
		public string Description
		{
			get
			{
				return Global.GetString(typeof(ToadPluginImplementation), "Plugin implementation");
			}
		}
		public override void ShowHelpTopic(string topic)
		{
			Quest.Toad.Help.HelpSystem.ShowTopic(topic);
		}
		public override string GetApplicationName()
		{
			return MapValidation.GenerateAppTitleFromInstalledPlugins(true);
		}
		public override Exception SmartGridInformationException(string message)
		{
			return new InformationException(message);
		}
	}
}
