// Stand-in for the SmartGrid plug-in API's PluginInterface: what Toad offers to the plug-in.
using System;
using System.Runtime.Serialization;

namespace Quest.Toad.Interface
{
	public abstract class PluginInterface
	{
		public static PluginInterface Instance { get; private set; }

		public static void RegisterPluginInterface(PluginInterface pluginInterface) => Instance = pluginInterface;

		public abstract IToadConnection[] AvailableConnections { get; }
		public abstract IToadConnection CurrentConnection { get; set; }
		public abstract string[] GetConnectionTypes();
		public abstract IDocumentControl CreateDocumentControl(Type type);
		public abstract IGridControl CreateGridViewControl();
		public abstract IGridControl CreateBandedViewControl();
		public abstract ISqlEditorControl CreateSqlEditorControl();
		public abstract IBackgroundProcess CreateBackgroundProcess();
		public abstract string GetString(Type type, string id, object[] objs);
		public abstract void HandleException(Exception exc, bool showToUser);
		public abstract IAsyncResult BeginInvoke(Delegate handler, params object[] args);
		public abstract bool InvokeRequired { get; }
		public abstract void PrepareFormatter(IFormatter formatter);
		public abstract void ShowHelpTopic(string topic);
		public abstract string GetApplicationName();
		public abstract Exception SmartGridInformationException(string message);
	}
}
