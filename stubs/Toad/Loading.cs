// Stand-in for Toad's plug-in loader: creates a plug-in's init and extension, adds its images and actions, runs its init steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.Utils;
using Quest.Toad.ActionManagement;
using Quest.Toad.Plugin;
using Quest.Toad.Util;

namespace Quest.Toad.Loading
{
	public enum InitPriority { First }

	public interface IInitStep
	{
		InitPriority Priority { get; }
		void PerformStep();
	}

	public class InitSteps : List<IInitStep>
	{
		public InitSteps(IInitStep[] steps) : base(steps)
		{
		}
	}

	public interface IAssemblyInit
	{
		InitSteps GetInitializationSteps { get; }
	}

	public static class PluginLoader
	{
		public static void Load(Assembly assembly)
		{
			Type[] types = assembly.GetTypes();
			object Create<T>() => Activator.CreateInstance(types.First(type => !type.IsAbstract && typeof(T).IsAssignableFrom(type)), true);
			IAssemblyExtensionCore extension = (IAssemblyExtensionCore)Create<IAssemblyExtensionCore>();
			PluginAssembly pluginAssembly = new PluginAssembly(Global.ImageList.Images.Count);
			Global.ImageList.Images.AddRange(extension.GetImageList().Images);
			Global.AssemblyLoader.Register(assembly);
			ActionModule module = new ActionModule(pluginAssembly);
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("Actions.txt")))
			{
				for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
				{
					string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length >= 3)
					{
						ActionManager.Register(new ActionEntry(parts[0], module, new ActionInvoker(assembly.GetType(parts[1], true), parts[2], parts.Length > 3 ? parts[3] : null)));
					}
				}
			}
			foreach (IInitStep step in ((IAssemblyInit)Create<IAssemblyInit>()).GetInitializationSteps.OrderBy(step => step.Priority))
			{
				step.PerformStep();
			}
		}
	}
}

namespace Quest.Toad.Plugin
{
	public interface IAssemblyExtensionCore
	{
		object GetIconsType();
		ImageCollection GetImageList();
	}

	public class PluginAssembly
	{
		private readonly int imageOffset;

		public PluginAssembly(int imageOffset) => this.imageOffset = imageOffset;

		public int GetImageIndex(int index) => this.imageOffset + index;
	}
}
