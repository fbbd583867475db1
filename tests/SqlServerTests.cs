/*
 * Runs MicrosoftSqlServerUtil, SqlUtil and ConfigurationSectionReader against a TDS server. Each
 * test instance starts its own server in a temporary folder and stops it in Dispose. Every test
 * reaches the server through ConnectionString, which logs in as sa with the shared password, so
 * the constructor must set _address before any test runs. Tests create databases, tables and
 * procedures through the helpers or through Execute. They read the results back through the
 * utilities under test and check the ApplicationException messages raised on failure.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Beldavia.Data;
using SqlServerStandIn;
using Xunit;

namespace Beldavia.Tests
{
	/// <summary>The SQL Server jobs, run against the stand-in in stubs/SqlServer.</summary>
	public class SqlServerTests : IDisposable
	{
		private const string Password = "pw";
		/// <summary>
		/// A GUID-named folder keeps each test instance's server files apart, and Dispose deletes
		/// it recursively.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "beldavia-sqlserver-" + Guid.NewGuid().ToString("N"));
		private readonly TdsServer _server;
		private readonly string _address;

		public SqlServerTests()
		{
			// Port 0 is passed and the port in use is read from Port only after Start, so the
			// address is built after starting.
			_server = new TdsServer(0, _folder, Password);
			_server.Start();
			_address = "127.0.0.1," + _server.Port;
		}

		public void Dispose()
		{
			// Clears the client's connection pools before stopping the server, so connections the
			// test opened are released first.
			SqlConnection.ClearAllPools();
			_server.Stop();
			Directory.Delete(_folder, true);
		}

		private string ConnectionString(string database)
		{
			// The final false selects a SQL login with UID and password rather than SSPI, as the
			// first assertion below shows.
			return MicrosoftSqlServerUtil.CreateConnectionString(_address, database, "sa", Password, false);
		}

		[Fact]
		public void BuildsConnectionStringsAndFindsDatabases()
		{
			// With false the string carries UID and password; the next line only checks that true
			// ends with Integrated Security=SSPI.
			Assert.Equal("Server=srv;Database=db;UID=u;password=p;", MicrosoftSqlServerUtil.CreateConnectionString("srv", "db", "u", "p", false));
			Assert.EndsWith(";Integrated Security=SSPI;", MicrosoftSqlServerUtil.CreateConnectionString("srv", "db", "u", "p", true));
			// DatabaseExists answers false rather than throwing, both for an unknown database and
			// for a login with the wrong password.
			Assert.True(MicrosoftSqlServerUtil.DatabaseExists(_address, "master", "sa", Password, false));
			Assert.False(MicrosoftSqlServerUtil.DatabaseExists(_address, "never", "sa", Password, false));
			Assert.False(MicrosoftSqlServerUtil.DatabaseExists(_address, "master", "sa", "wrong", false));
		}
	
		[Fact]
		public void CreatesADatabaseWithItsLogin()
		{
			MicrosoftSqlServerUtil.CreateDatabase(_address, "shop", "sa", "shopuser", Password, false);
			// GetDatabases lists master and then the new database; the login created alongside
			// appears in GetUsers and can connect to shop.
			Assert.Equal(new[] { "master", "shop" }, MicrosoftSqlServerUtil.GetDatabases(_address, "sa", Password, false));
			Assert.Contains("shopuser", MicrosoftSqlServerUtil.GetUsers(_address, "sa", Password, false));
			Assert.True(MicrosoftSqlServerUtil.DatabaseExists(_address, "shop", "shopuser", Password, false));
			// Creating the same database a second time raises ApplicationException whose message
			// starts with the database name in parentheses.
			ApplicationException again = Assert.Throws<ApplicationException>(() => MicrosoftSqlServerUtil.CreateDatabase(_address, "shop", "sa", "shopuser", Password, false));
			Assert.StartsWith("Error creating the database (shop)", again.Message);
		}
	
		private void Execute(string database, string sql)
		{
			// Opens and disposes its own connection on every call, so each setup statement runs on
			// a fresh connection.
			using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
			{
				connection.Open();
				new SqlCommand(sql, connection).ExecuteNonQuery();
			}
		}

		[Fact]
		public void InstallsADatabaseStructureFromScripts()
		{
			MicrosoftSqlServerUtil.CreateDatabase(_address, "shop", "sa", "shopuser", Password, false);
			// Scripts sit in the tables and procedures subfolders plus a loose data.sql, which
			// inserts into items, so the run succeeds only if the table script runs before it.
			string scripts = Path.Combine(_folder, "scripts");
			Directory.CreateDirectory(Path.Combine(scripts, "tables"));
			Directory.CreateDirectory(Path.Combine(scripts, "procedures"));
			File.WriteAllText(Path.Combine(scripts, "tables", "items.sql"), "CREATE TABLE [dbo].[items](id int, name nvarchar(50))\n");
			File.WriteAllText(Path.Combine(scripts, "procedures", "rename.sql"), "CREATE PROCEDURE dbo.RenameItem @id int, @name nvarchar(50) AS UPDATE items SET name = @name WHERE id = @id\n");
			File.WriteAllText(Path.Combine(scripts, "data.sql"), "INSERT INTO dbo.items VALUES(1, N'one')\n");
			Assert.True(MicrosoftSqlServerUtil.RunDBInstallationScript(_address, "shop", "sa", Password, false, new DirectoryInfo(scripts)));

			using (SqlConnection connection = new SqlConnection(ConnectionString("shop")))
			{
				// The procedure installed from procedures/rename.sql is called by name as a stored
				// procedure and affects the one row.
				SqlCommand rename = new SqlCommand("RenameItem", connection);
				rename.CommandType = CommandType.StoredProcedure;
				rename.Parameters.AddWithValue("@id", 1);
				rename.Parameters.AddWithValue("@name", "first");
				Assert.Equal(1, SqlUtil.ExecuteNonQuery(rename));
			}
			SqlUtil items = SqlUtil.ExecuteQuery("select name from items", ConnectionString("shop"));
			Assert.True(items.Read());
			Assert.Equal("first", items.GetString("name"));

			// Adding a script that inserts into a missing table makes the whole installation throw
			// ApplicationException.
			File.WriteAllText(Path.Combine(scripts, "broken.sql"), "INSERT INTO missing VALUES(1)\n");
			ApplicationException failure = Assert.Throws<ApplicationException>(() => MicrosoftSqlServerUtil.RunDBInstallationScript(_address, "shop", "sa", Password, false, new DirectoryInfo(scripts)));
			Assert.StartsWith("Error creating database structure:", failure.Message);
		}

		[Fact]
		public void CachesResultSets()
		{
			// Row 2 has NULL d and x, which the typed getters below replace with the supplied
			// defaults.
			Execute("master", "CREATE TABLE items(id int, name nvarchar(20), d datetime, x float); INSERT INTO items VALUES(1, 'a', '2020-01-02 03:04:05.680', 1.5); INSERT INTO items VALUES(2, 'b', NULL, NULL)");
			using (SqlConnection connection = new SqlConnection(ConnectionString("master")))
			{
				SqlCommand insert = new SqlCommand("INSERT INTO items VALUES(3, 'c', @d, @x)", connection);
				insert.Parameters.AddWithValue("@d", new DateTime(2020, 1, 2, 3, 4, 5, 680));
				// 0.1 + 0.2 gives 0.30000000000000004, so the later equality shows the value
				// survives the float column unrounded.
				insert.Parameters.AddWithValue("@x", 0.1 + 0.2);
				Assert.Equal(1, SqlUtil.ExecuteNonQuery(insert));
				// ExecuteNonQuery is handed a closed connection and leaves it closed afterwards.
				Assert.Equal(ConnectionState.Closed, connection.State);
				Assert.Equal(3, SqlUtil.GetScalarIntValue("select count(*) from items", connection));
			}

			// Two statements give two result sets. Count reports the three rows of the current
			// set, and NextResult moves to the count query, then returns false when no set
			// remains.
			SqlUtil util = SqlUtil.ExecuteQuery("select id, name, d, x from items order by id; select count(*) from items", ConnectionString("master"));
			Assert.Equal(3, util.Count);
			Assert.True(util.Read());
			Assert.Equal(1, util.GetInt32("id"));
			Assert.Equal("a", util.GetString("name"));
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 680), util.GetDateTime("d", DateTime.MinValue));
			Assert.True(util.Read());
			// Row 2's x is NULL, so the default -1 is returned.
			Assert.Equal(-1, util.GetDouble("x", -1));
			Assert.True(util.Read());
			Assert.Equal(0.1 + 0.2, util.GetDouble("x", -1));
			Assert.True(util.NextResult());
			Assert.True(util.Read());
			Assert.Equal(3, util.GetInt32(0));
			Assert.False(util.NextResult());

			using (SqlConnection connection = new SqlConnection(ConnectionString("master")))
			{
				// Built with true, this SqlUtil can be rewound: after two Reads, Reset makes the
				// next Read return id 1 again.
				SqlUtil cached = new SqlUtil("select id, name from items order by id", connection, true);
				Assert.Equal(3, cached.Count);
				Assert.True(cached.Read());
				Assert.True(cached.Read());
				cached.Reset();
				Assert.True(cached.Read());
				Assert.Equal(1, cached.GetInt32("id"));
			}
		}

		[Fact]
		public void ReadsAndUpdatesDatabaseSettings()
		{
			// Setting a exists both here and in the section, c exists only in the table, and b
			// exists only in the section.
			Execute("master", "CREATE TABLE settings(id int, name nvarchar(50), value nvarchar(100), type int, description nvarchar(100));" +
				"INSERT INTO settings VALUES(1, 'a', '10', 3, 'from the database');" +
				"INSERT INTO settings VALUES(2, 'c', 'x', 1, '')");
			Execute("master", "CREATE PROCEDURE UpdateSetting @id int, @value nvarchar(100) AS UPDATE settings SET value = @value WHERE id = @id");

			NameValueCollection section = new NameValueCollection();
			section["a"] = "1";
			section["b"] = "2";
			ConfigurationSectionReader reader = new ConfigurationSectionReader(section);
			// Database values override the section: a reads 10 from the table instead of 1, b
			// falls back to the section, and DatabaseSettings keeps the query's order.
			reader.EnableDatabaseSettings(ConnectionString("master"), "select id, name, value, type, description from settings", "UpdateSetting", "@id", "@value");
			Assert.Equal(10, reader.GetInt("a"));
			Assert.Equal("2", reader.GetString("b"));
			Assert.Equal(new[] { "a", "c" }, Array.ConvertAll(reader.DatabaseSettings, s => s.Name));

			// UpdateDatabaseSetting returns true when the procedure updates a row and false for an
			// id with no row.
			Assert.True(reader.UpdateDatabaseSetting(1, "new"));
			Assert.False(reader.UpdateDatabaseSetting(99, "x"));
			Execute("master", "UPDATE settings SET value = 'changed' WHERE id = 2");
			// Enabling again re-reads the table and picks up both the value changed through the
			// reader and the one changed directly.
			reader.EnableDatabaseSettings(ConnectionString("master"), "select id, name, value, type, description from settings", "UpdateSetting", "@id", "@value");
			Assert.Equal("new", reader.DatabaseSettings[0].Value);
			Assert.Equal("changed", reader.DatabaseSettings[1].Value);

			ConfigurationSectionReader failing = new ConfigurationSectionReader(section);
			// With a failing login, EnableDatabaseSettings does not throw; the reader keeps the
			// section's values and an empty settings list.
			failing.EnableDatabaseSettings(MicrosoftSqlServerUtil.CreateConnectionString(_address, "master", "sa", "wrong", false), "select id from settings", "UpdateSetting", "@id", "@value");
			Assert.Equal(1, failing.GetInt("a"));
			Assert.Empty(failing.DatabaseSettings);
		}
	}
}
