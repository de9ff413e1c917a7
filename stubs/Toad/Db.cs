// Stand-in for Toad's database layer: connections, their options and hierarchy, handed on to MariaDB through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Quest.FastData;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Grouping;
using Quest.Toad.Parsing;
using Quest.Toad.Trl;
using Quest.Toad.Util;

namespace Quest.Toad.Db
{
	public enum ConnectionType { Regular }

	public interface IConnection
	{
		ConnectMediator ConnectOptions { get; }
		string DefaultSchema { get; }
	}

	public class DatabaseVersion
	{
		private readonly Version version;

		public DatabaseVersion(string text) => this.version = new Version(Regex.Match(text, @"^(?:5\.5\.5-)?(\d+(\.\d+){1,3})").Groups[1].Value);

		public int Major => this.version.Major;
		public int Minor => this.version.Minor;
		public int Build => this.version.Build;
		public int Revision => this.version.Revision;
	}

	public class Connection : IConnection
	{
		private MySqlConnection session;

		public Connection(ConnectMediator options)
		{
			this.ConnectOptions = options;
			this.Scheme = TrlScheme.SchemeHandler(TrlParser.GetScheme(Provider.ConnectionTrl(options)));
			this.SchemaTrl = new SchemaTrl(this);
		}

		public ConnectMediator ConnectOptions { get; }
		public string Name => this.ConnectOptions.Identifier;
		public string Type => this.ConnectOptions.SubProvider.Name;
		public DatabaseVersion Version { get; private set; }
		public bool Open => this.session != null;
		public string DefaultSchema => new MySqlConnectionStringBuilder(this.ConnectOptions.ConnectionString).Database;
		public ITrlScheme Scheme { get; }
		public SchemaTrl SchemaTrl { get; }
		public Parser Parser { get; } = new Parser();

		public void Connect()
		{
			this.session = (MySqlConnection)this.Db();
			this.Version = new DatabaseVersion(this.session.ServerVersion);
		}

		public void Close()
		{
			this.session.Dispose();
			this.session = null;
			Global.Connections.Remove(this);
		}

		public IDbConnection Db(ConnectionType type = ConnectionType.Regular)
		{
			MySqlConnection connection = new MySqlConnection(this.ConnectOptions.ConnectionString);
			connection.Open();
			return connection;
		}

		public void Release(IDbConnection connection) => connection.Dispose();

		public string ParameterName(string name) => "@" + name;

		public string CurrentSchema(IDbConnection connection) => Command(connection, "SELECT DATABASE()").ExecuteScalar() as string;

		public void ChangeSchema(IDbConnection connection, string schema) => connection.ChangeDatabase(schema);

		public void SetConnectionAutoCommit(IDbConnection connection, bool autoCommit) => this.Execute(connection, "SET autocommit = " + (autoCommit ? 1 : 0));

		public void CommitConnection(IDbConnection connection) => this.Execute(connection, "COMMIT");

		public void RollbackConnection(IDbConnection connection) => this.Execute(connection, "ROLLBACK");

		public int Execute(IDbConnection connection, string sql, params IDataParameter[] parameters) => Command(connection, sql, parameters).ExecuteNonQuery();

		public IDataReader Query(IDbConnection connection, string sql, params IDataParameter[] parameters) => Command(connection, sql, parameters).ExecuteReader();

		public IFastDataAdapter Adapter(IDbConnection connection, string sql, params IDataParameter[] parameters) => new FastDataAdapter(Command(connection, sql, parameters));

		private static IDbCommand Command(IDbConnection connection, string sql, params IDataParameter[] parameters)
		{
			IDbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			foreach (IDataParameter parameter in parameters)
			{
				command.Parameters.Add(parameter);
			}
			return command;
		}

		private class FastDataAdapter : IFastDataAdapter
		{
			private readonly IDbCommand command;

			public FastDataAdapter(IDbCommand command) => this.command = command;

			public int Fill(FastTable table)
			{
				using (IDataReader reader = this.command.ExecuteReader())
				{
					table.Load(reader);
				}
				return table.Rows.Count;
			}
		}
	}

	public class SchemaTrl
	{
		private readonly Connection connection;

		public SchemaTrl(Connection connection) => this.connection = connection;

		public IEnumerable<ITrl> GetTrls()
		{
			List<ITrl> schemas = new List<ITrl>();
			using (IDbConnection db = this.connection.Db())
			using (IDataReader reader = this.connection.Query(db, "SHOW DATABASES"))
			{
				while (reader.Read())
				{
					schemas.Add(new SchemaName(reader.GetString(0)));
				}
			}
			return schemas;
		}
	}
}

namespace Quest.FastData
{
	public class FastTable : DataTable
	{
	}

	public interface IFastDataAdapter
	{
		int Fill(FastTable table);
	}
}

namespace Quest.Toad.Trl
{
	public interface ITrl
	{
		string Name { get; }
		bool SystemObject();
	}

	public interface ITrlScheme
	{
		string SchemaLabel { get; }
	}

	public class SchemaName : ITrl
	{
		private static readonly string[] systemSchemas = { "information_schema", "mysql", "performance_schema", "sys" };

		public SchemaName(string name) => this.Name = name;

		public string Name { get; }

		public bool SystemObject() => systemSchemas.Contains(this.Name.ToLowerInvariant());
	}

	public class TrlScheme : ITrlScheme
	{
		private static readonly Dictionary<string, TrlScheme> schemes = new Dictionary<string, TrlScheme> { ["mysql"] = new TrlScheme { SchemaLabel = "Database" } };

		public string SchemaLabel { get; private set; }

		public static ITrlScheme SchemeHandler(string scheme) => schemes.TryGetValue(scheme, out TrlScheme handler) ? handler : throw new ArgumentException("Unknown scheme " + scheme, nameof(scheme));
	}

	public static class TrlParser
	{
		public static string GetScheme(string trl) => trl.Split(':')[0];
	}
}

namespace Quest.Toad.ConnectionManager
{
	public class Provider
	{
		public Provider(string name) => this.Name = name;

		public string Name { get; }
		public int ImageIndex { get; set; }
		public bool Available { get; set; } = true;

		public static string ConnectionTrl(ConnectMediator options) => options.SubProvider.Name.ToLowerInvariant() + "://" + options.Identifier;
	}

	public class Category
	{
		public Color Color { get; set; }

		public Image CreateImage()
		{
			Bitmap image = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(image))
			{
				graphics.Clear(this.Color);
			}
			return image;
		}
	}

	public class ConnectMediator
	{
		public string Name { get; set; }
		public string Identifier { get; set; }
		public string DescriptionLong { get; set; }
		public string ConnectionString { get; set; }
		public bool Visible { get; set; } = true;
		public bool Notification { get; set; } = true;
		public Provider SubProvider { get; set; }
		public Category Category { get; set; }

		public bool IsEqual(ConnectMediator other, bool identifierOnly, bool ignoreCase) => string.Equals(this.Identifier, other?.Identifier, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
	}

	public class ConnectionHierarchy
	{
		public static ConnectionHierarchy Instance { get; } = new ConnectionHierarchy();

		public Node Root { get; } = new Node("Connections");

		public Node Find(ConnectMediator options) => this.Root.Find(options);
	}

	public static class ConnectionFacade
	{
		public static Db.Connection GetConnection(ConnectMediator options, bool open)
		{
			Db.Connection connection = new Db.Connection(options);
			connection.Connect();
			Global.Connections.Add(connection);
			if (options.Notification)
			{
				Global.CurrentConnection = connection;
			}
			return connection;
		}
	}

	public class Facility
	{
		public Facility(string path, Provider parent)
		{
			this.Path = path;
			this.Parent = parent;
		}

		public string Path { get; }
		public Provider Parent { get; }
	}

	public static class FacilityFactory
	{
		private static readonly List<Facility> facilities = new List<Facility>();

		public static void Register(Facility facility) => facilities.Add(facility);

		public static Facility[] GetFacilities(string path) => facilities.Where(facility => facility.Path == path).ToArray();
	}
}

namespace Quest.Toad.Grouping
{
	public class Node
	{
		private readonly List<Node> children = new List<Node>();

		public Node(string name, ConnectMediator connectOptions = null)
		{
			this.Name = name;
			this.ConnectOptions = connectOptions;
		}

		public string Name { get; }
		public Node Parent { get; private set; }
		public ConnectMediator ConnectOptions { get; }
		public bool IsGroup => this.ConnectOptions == null;
		public int ChildCount => this.children.Count;

		public Node Child(int index) => this.children[index];

		public Node Add(Node child)
		{
			child.Parent = this;
			this.children.Add(child);
			return child;
		}

		public Node Find(ConnectMediator options) => this.ConnectOptions == options ? this : this.children.Select(child => child.Find(options)).FirstOrDefault(node => node != null);
	}
}
