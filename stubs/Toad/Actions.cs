// Stand-in for Toad's action management: the actions plug-ins declare, how they are invoked and put on bars.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.XtraBars;
using Quest.Toad.Plugin;
using Quest.Toad.Util;

namespace Quest.Toad.ActionManagement
{
	public class ActionModule
	{
		public ActionModule(PluginAssembly assembly) => this.AssemblyPaths = new[] { assembly };

		public PluginAssembly[] AssemblyPaths { get; }
	}

	public class ActionInvoker
	{
		private readonly MethodInfo update;

		public ActionInvoker(Type actionType, string method, string update)
		{
			this.ActionType = actionType;
			this.Method = actionType.GetMethod(method);
			this.update = update == null ? null : actionType.GetMethod(update);
		}

		public Type ActionType { get; }
		public MethodInfo Method { get; }

		private object Target => this.ActionType.IsInstanceOfType(Global.MainForm.ActiveDocument) ? Global.MainForm.ActiveDocument : null;

		public void Invoke()
		{
			if (this.Method.IsStatic || this.Target != null)
			{
				this.Method.Invoke(this.Target, null);
			}
		}

		public void Update(BarItem item)
		{
			if (this.update != null && this.Target != null)
			{
				this.update.Invoke(this.Target, new object[] { item });
			}
		}
	}

	public class ActionEntry
	{
		public ActionEntry(string name, ActionModule module, ActionInvoker invoker)
		{
			this.Name = name;
			this.Module = module;
			this.Invoker = invoker;
		}

		public string Name { get; }
		public ActionModule Module { get; }
		public ActionInvoker Invoker { get; }
		public bool NotLicensed { get; set; } = true;
	}

	public static class ActionManager
	{
		public static List<ActionEntry> Actions { get; } = new List<ActionEntry>();

		public static void Register(ActionEntry action) => Actions.Add(action);

		public static ActionEntry GetActionByName(string name) => Actions.FirstOrDefault(action => action.Name == name);
	}

	public class UIActionEntry
	{
		public UIActionEntry(ActionEntry action, BarManager manager)
		{
			this.Action = action;
			this.Manager = manager;
		}

		public ActionEntry Action { get; }
		public BarManager Manager { get; }
		public BarItem Item { get; set; }
		public bool IsDisposed { get; set; }
	}

	public interface IActionControl
	{
		UIActionEntry GetUIActionEntry();
	}

	public static class ActionsRenderer
	{
		public static List<UIActionEntry> Entries { get; } = new List<UIActionEntry>();

		public static void Render(BarManager manager, Bar bar)
		{
			foreach (ActionEntry action in ActionManager.Actions)
			{
				UIActionEntry entry = new UIActionEntry(action, manager);
				if (action.Invoker.Method.GetParameters().Length == 2)
				{
					entry.Item = (BarItem)action.Invoker.Method.Invoke(null, new object[] { entry, manager });
				}
				else
				{
					entry.Item = new BarButtonItem { Hint = action.Name };
					entry.Item.Item.Text = action.Name;
					entry.Item.ItemClick += (sender, e) =>
					{
						action.Invoker.Invoke();
						UpdateActions();
					};
				}
				Entries.Add(entry);
				bar.AddItem(entry.Item);
			}
		}

		public static void UpdateActions()
		{
			foreach (UIActionEntry entry in Entries.Where(entry => !entry.IsDisposed))
			{
				entry.Action.Invoker.Update(entry.Item);
			}
		}

		public static void DisposeActions(BarManager manager)
		{
			foreach (UIActionEntry entry in Entries.Where(entry => entry.Manager == manager))
			{
				entry.IsDisposed = true;
				entry.Item.Dispose();
			}
		}
	}

	public static class ActionFormatCodeItem
	{
		public static BarItem CreateFormatCodeControl()
		{
			BarButtonItem item = new BarButtonItem { Hint = Global.GetString(typeof(ActionFormatCodeItem), "Format code") };
			item.Item.Text = item.Hint;
			return item;
		}
	}
}
