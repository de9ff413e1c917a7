// Stand-in for the SmartGrid plug-in's globals, images and serializable model.
using System;
using System.Drawing;

namespace Quest.Toad.SmartGrid
{
	public static class Global
	{
		public static string TemplateDirectory { get; set; }
	}
}

namespace Quest.Toad.SmartGrid.Properties
{
	public static class Resources
	{
		public static Bitmap smartgrid16 => new Bitmap(16, 16);
		public static Bitmap timeron => new Bitmap(16, 16);
		public static Bitmap timeroff => new Bitmap(16, 16);
	}
}

namespace Quest.Toad.SmartGrid.Model
{
	[Serializable]
	public class SmartGridModel
	{
		public SmartGridConnection[] Connections { get; set; }
		public SmartGridQuery[] Queries { get; set; }
	}

	[Serializable]
	public class SmartGridConnection
	{
		public string ConnectionIdentifier { get; set; }
		public string[] Schemas { get; set; }
	}

	[Serializable]
	public class SmartGridQuery
	{
		public string Name { get; set; }
		public SmartGridVersion[] Versions { get; set; }
		public string[] Formats { get; set; }
	}

	[Serializable]
	public class SmartGridVersion
	{
		public string Query { get; set; }
	}
}
