/*
 * Maps serialized assembly and type names to runtime types during deserialization, and returns an
 * empty placeholder type when every lookup fails. It rewrites a legacy name prefix in both names,
 * then tries a fixed chain: Type.GetType for two core assemblies, the global assembly list,
 * Assembly.Load, a DLL in the application directory, and then a DLL anywhere beneath it. Each
 * later source is tried only while no assembly has been found.
 */
using System;

namespace Quest.Toad.Implementation
{
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization;
	using Quest.Toad.Util;

	internal sealed class SmartGridBinder : SerializationBinder
	{
		public SmartGridBinder()
			: base()
		{
		}

		public override System.Type BindToType(string assemblyName, string typeName)
		{
			// Rename from Torritix to Quest
			if (typeName.StartsWith("Torritix"))
			{
				typeName = typeName.Replace("Torritix", "Quest");
			}

			string shortName = null;
			string[] assemblyParts = assemblyName.Split(',');
			if (assemblyParts.Length > 0)
			{
				shortName = assemblyParts[0];
				if (shortName.StartsWith("Torritix"))
				{
					shortName = shortName.Replace("Torritix", "Quest");
				}
			}
			else
			{
				shortName = null;
			}

			// The true argument makes the comparison case-insensitive.
			if ((String.Compare(shortName, "ToadCoreTools", true) == 0) ||
				 (String.Compare(shortName, "ToadCore", true) == 0))
			{
				Type type = Type.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}

			// Find in Assembly List
			Assembly assembly = Global.AssemblyLoader.GetAssembly(shortName);

			// Try name
			if (assembly == null)
			{
				try
				{
					// The AssemblyName constructor can throw on a malformed display name, so the
					// outer catch handles that and the inner catch handles load failures.
					AssemblyName name = new AssemblyName(assemblyName);
					try
					{
						assembly = Assembly.Load(name);
					}
					catch
					{
						assembly = null;
					}
				}
				catch
				{
					assembly = null;
				}
			}

			// Try loading from toad directory
			if (assembly == null)
			{
				FileInfo fileInfo = new FileInfo(Path.ChangeExtension(Path.Combine(Global.ApplicationDirectory,
							shortName), ".dll"));
				try
				{
					// Assembly.LoadFrom is used only for a file under the application directory;
					// otherwise the full display name goes to Assembly.Load.
					if (fileInfo.Exists && SmartGridBinder.InApplicationDirectory(fileInfo))
					{
						assembly = Assembly.LoadFrom(fileInfo.FullName);
					}
					else
					{
						assembly = Assembly.Load(assemblyName);
					}
				}
				catch
				{
				}
			}

			// try to find dll in subdirectories
			if (assembly == null)
			{
				try
				{
					string fileName = Path.ChangeExtension(shortName, ".dll");
					// Only the first match is loaded, in whatever order Directory.GetFiles
					// returns.
					string[] dlls = Directory.GetFiles(Global.ApplicationDirectory, fileName, SearchOption.AllDirectories);
					if (dlls.Length > 0 && SmartGridBinder.InApplicationDirectory(new FileInfo(dlls[0])))
					{
						FileInfo fileInfo = new FileInfo(dlls[0]);
						assembly = Assembly.LoadFrom(fileInfo.FullName);
					}
				}
				catch
				{
				}
			}

			if (assembly != null)
			{
				Type assemblyType = assembly.GetType(typeName);
				if (assemblyType != null)
				{
					return assemblyType;
				}
			}

			// Find in Loaded Types
			Type defaultType = Type.GetType(typeName);
			if (defaultType != null)
			{
				return defaultType;
			}

			// Rename to old value for SqlServer
			if ((assembly != null) &&
					(String.Compare(shortName, "ToadSqlServer", true) == 0) &&
					(typeName.StartsWith("Quest.Toad.SqlServer.ExDoe.Capacity.")))
			{
				// This maps an old namespace to its new one, only inside the resolved
				// ToadSqlServer assembly.
				typeName = typeName.Replace("Quest.Toad.SqlServer.ExDoe.Capacity.",
											"Quest.Toad.SqlServer.Dov.IndexFragmentation.");

				// Check for new type
				Type newSqlExdoeType = assembly.GetType(typeName);
				if (newSqlExdoeType != null)
				{
					return newSqlExdoeType;
				}
			}

			// Return Dummy
			return typeof(DummyObject);
		}

		private static bool InApplicationDirectory(FileInfo fileInfo)
		{
			// The trailing separator stops "C:\App" from matching "C:\AppOther\x.dll".
			string directory = Path.GetFullPath(Global.ApplicationDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return fileInfo.FullName.StartsWith(directory, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The deserialization constructor ignores the stored values, so data for an unresolved
		/// type becomes an empty object.
		/// </summary>
		[Serializable]
		private sealed class DummyObject : ISerializable
		{
			public DummyObject(
				SerializationInfo info,
				StreamingContext context)
			{
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}
		}
	}
}
