using System;
using MySqlConnector;

namespace Quest.Toad.Tests
{
	// A database a test creates and drops, and the server's own answers, read without the stand-in.
	internal sealed class Database : IDisposable
	{
		public Database()
		{
			this.Name = "toad_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// InnoDB is needed because the transaction test expects ROLLBACK to undo an insert,
			// which a non-transactional engine would keep.
			Scalar("CREATE DATABASE " + this.Name + "; CREATE TABLE " + this.Name + ".t (id INT PRIMARY KEY, name VARCHAR(20)) ENGINE=InnoDB");
		}

		public string Name { get; }

		public static object Scalar(string sql)
		{
			using (MySqlConnection connection = new MySqlConnection(Environment.GetEnvironmentVariable("TOAD_MARIADB")))
			{
				connection.Open();
				return new MySqlCommand(sql, connection).ExecuteScalar();
			}
		}

		public void Dispose() => Scalar("DROP DATABASE " + this.Name);
	}
}
