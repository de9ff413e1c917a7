// The host's part of Toad: application directory, main form, one MariaDB connection, the plug-in loaded, the main form run.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Grouping;
using Quest.Toad.Gui;
using Quest.Toad.Loading;
using Quest.Toad.Util;

namespace Quest.Toad.Host
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			// Start fills Global.MainForm, which Run then shows; Run returns only when that form
			// closes.
			Start();
			Application.Run(Global.MainForm);
		}

		public static void Start()
		{
			Global.ApplicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Global.MainForm = new MainForm();
			// This solid 16x16 square is the first image added to the still empty shared list, so
			// it gets index 0, the ImageIndex the MySQL provider uses below.
			Bitmap providerImage = new Bitmap(16, 16);
			Graphics.FromImage(providerImage).Clear(Color.SteelBlue);
			Global.ImageList.Images.Add(providerImage);
			Provider mySql = new Provider("MySQL") { ImageIndex = 0 };
			FacilityFactory.Register(new Facility("Database/Security", mySql));
			// The connection string comes from the TOAD_MARIADB environment variable and falls
			// back to a local root login when that variable is unset.
			ConnectMediator options = new ConnectMediator
			{
				Name = "MariaDB",
				Identifier = "root@MariaDB",
				DescriptionLong = "MariaDB server of TOAD_MARIADB",
				ConnectionString = Environment.GetEnvironmentVariable("TOAD_MARIADB") ?? "Server=localhost;User ID=root",
				SubProvider = mySql,
			};
			ConnectionHierarchy.Instance.Root.Add(new Node("Local")).Add(new Node(options.Name, options));
			// The plug-in DLL is read from the application directory set above, after the main
			// form, provider and connection tree have been set up.
			PluginLoader.Load(Assembly.LoadFrom(Path.Combine(Global.ApplicationDirectory, "ToadImplementation.dll")));
		}
	}
}
