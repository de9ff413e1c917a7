/*
 * Tests the plug-in interface's connection wrapper against a live MariaDB server through
 * MySqlConnector. Each test runs its body through Ui.Run and takes the one available connection
 * from PluginInterface.Instance. Global.Connections and Global.CurrentConnection are static and
 * shared by all tests, so each test that opens or selects a connection closes it or sets the
 * current connection back to null before it ends.
 */
using System;
using System.Data;
using System.Linq;
using MySqlConnector;
using Quest.FastData;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Interface;
using Quest.Toad.Util;
using Xunit;

namespace Quest.Toad.Tests
{
	public class ConnectionTests
	{
		/// <summary>
		/// Single throws unless exactly one connection is available, so every test relies on
		/// exactly one configured connection.
		/// </summary>
		private static IToadConnection Available() => PluginInterface.Instance.AvailableConnections.Single();

		[Fact]
		public void AvailableConnectionsWalkTheGroupsOfTheHierarchy()
		{
			Ui.Run(() =>
			{
				IToadConnection connection = Available();
				Assert.Equal(new[] { "Local" }, connection.ParentGroups);
				Assert.Equal(("MariaDB", "root@MariaDB", "MariaDB server of TOAD_MARIADB"), (connection.Name, connection.Identifier, connection.Description));
				// Assert.Same checks reference identity: the image must be the very object at
				// index 0 of Global.ImageList.
				Assert.Same(Global.ImageList.Images[0], connection.Image);
				Assert.Null(connection.CategoryImage);
			});
		}

		[Fact]
		public void CurrentConnectionOpensAndIsFoundByIdentifier()
		{
			Ui.Run(() =>
			{
				// Relies on earlier tests having reset the current connection to null.
				Assert.Null(PluginInterface.Instance.CurrentConnection);
				PluginInterface.Instance.CurrentConnection = Available();
				try
				{
					Assert.True(Global.CurrentConnection.Open);
					Assert.Equal("root@MariaDB", PluginInterface.Instance.CurrentConnection.Identifier);
				}
				finally
				{
					// Runs even when an assertion fails, so later tests still start with no
					// current connection.
					PluginInterface.Instance.CurrentConnection = null;
				}
			});
		}

		[Fact]
		public void ConnectionTypesAreSortedWithAnyFirst()
		{
			Ui.Run(() =>
			{
				Assert.Equal(new[] { "MySQL" }, PluginInterface.Instance.GetConnectionTypes());
				FacilityFactory.Register(new Facility("Database/Security", new Provider("Any")));
				FacilityFactory.Register(new Facility("Database/Security", new Provider("Access")));
				FacilityFactory.Register(new Facility("Database/Browse", new Provider("Oracle")));
				// "Oracle" is registered under a different path and is not expected in the result.
				// These registrations go into a static list and stay for the rest of the run.
				Assert.Equal(new[] { "Any", "Access", "MySQL" }, PluginInterface.Instance.GetConnectionTypes());
			});
		}

		[Fact]
		public void OpensOnFirstUseAndClosesOnlyWhatItOpened()
		{
			Ui.Run(() =>
			{
				// ToList copies the list first, because Close removes the connection from
				// Global.Connections and changing the list while enumerating it would throw.
				Global.Connections.ToList().ForEach(open => open.Close());
				IToadConnection connection = Available();
				// The tuple is evaluated left to right, so State is read before SchemaLabel. The
				// label is known while the connection is still closed.
				Assert.Equal((ConnectionState.Closed, "Database"), (connection.State, connection.SchemaLabel));
				Assert.Equal("MySQL", connection.ConnectionType);
				// State is Open only after ConnectionType has been read, so the test expects that
				// first read to open the connection. Opening it this way does not make it current.
				Assert.Equal((ConnectionState.Open, "Database"), (connection.State, connection.SchemaLabel));
				Assert.Null(Global.CurrentConnection);
				string version = (string)Database.Scalar("SELECT VERSION()");
				// ToString(3) gives major.minor.build, for example "10.6.12", which must prefix a
				// server string such as "10.6.12-MariaDB".
				Assert.StartsWith(connection.DatabaseVersion.ToString(3), version);
				Assert.Empty(connection.DefaultSchema);
				connection.Close();
				Assert.Empty(Global.Connections);

				PluginInterface.Instance.CurrentConnection = Available();
				connection = Available();
				Assert.Same(Global.CurrentConnection, ((Implementation.ToadConnection)connection).Connection);
				// This wrapper did not open the current connection, so closing the wrapper must
				// leave that connection open and listed.
				connection.Close();
				Assert.True(Global.CurrentConnection.Open);
				Assert.Single(Global.Connections);
				PluginInterface.Instance.CurrentConnection = null;
				Global.Connections.Single().Close();
			});
		}

		[Fact]
		public void SchemaListLeavesOutSystemSchemasUnlessAsked()
		{
			using (Database database = new Database())
			{
				Ui.Run(() =>
				{
					IToadConnection connection = Available();
					string[] schemas = connection.GetSchemaList(false);
					Assert.Contains(database.Name, schemas);
					Assert.Empty(schemas.Intersect(new[] { "information_schema", "mysql", "performance_schema", "sys" }));
					Assert.Contains("mysql", connection.GetSchemaList(true));
					IDbConnection db = connection.GetConnection();
					connection.ChangeSchema(db, database.Name);
					// CurrrentSchema is used with its spelling as declared in the interface.
					Assert.Equal(database.Name, connection.CurrrentSchema(db));
					connection.ReleaseConnection(db);
					connection.Close();
				});
			}
		}

		[Fact]
		public void StatementsRunWithParametersAndTransactions()
		{
			using (Database database = new Database())
			{
				Ui.Run(() =>
				{
					IToadConnection connection = Available();
					IDbConnection db = connection.GetConnection();
					connection.ChangeSchema(db, database.Name);
					IDbCommand command = db.CreateCommand();
					IDataParameter name = connection.CreateParameter(command, "name");
					name.Value = "one";
					// The @name placeholder binds to the parameter created as "name". Execute
					// returns the number of affected rows.
					Assert.Equal(1, connection.Execute(db, "INSERT INTO t VALUES (1, @name)", name));
					connection.SetAutoCommit(db, false);
					// With autocommit off, row 2 is undone by the rollback, row 3 is kept by the
					// commit, and row 4 is never committed before release, so only rows 1 and 3
					// are expected to remain.
					connection.Execute(db, "INSERT INTO t VALUES (2, 'two')");
					connection.RollbackConnection(db);
					connection.Execute(db, "INSERT INTO t VALUES (3, 'three')");
					connection.CommitConnection(db);
					connection.Execute(db, "INSERT INTO t VALUES (4, 'four')");
					connection.ReleaseConnection(db);
					Assert.Equal("1,3", Database.Scalar("SELECT GROUP_CONCAT(id ORDER BY id) FROM " + database.Name + ".t"));

					// No schema is changed on this connection, so the queries below qualify the
					// table with the database name.
					db = connection.GetTemporaryConnection();
					using (IDataReader reader = connection.Query(db, "SELECT name FROM " + database.Name + ".t WHERE id = 3"))
					{
						Assert.True(reader.Read());
						Assert.Equal("three", reader.GetString(0));
					}
					FastTable table = new FastTable();
					connection.Adapter(db, "SELECT * FROM " + database.Name + ".t").Fill(table);
					Assert.Equal(2, table.Rows.Count);
					// "SELEC 1" is a deliberate syntax error, and the server's failure must
					// surface as MySqlException.
					Assert.Throws<MySqlException>(() => connection.Execute(db, "SELEC 1"));
					connection.ReleaseConnection(db);
					connection.Close();
				});
			}
		}
	}
}
