/*
 * Runs the data helpers against a real SQLite database file. Each test instance gets its own file
 * under the temp folder, and Dispose deletes it afterwards. Connection hands out a new, unopened
 * connection each time, so the script runners can open and close it themselves. Scalar reads one
 * value back on a separate connection. The tests cover typed reads with NULL defaults, SQL
 * literals written the same under any culture, GO-separated batch scripts, and an installation
 * folder whose pieces run in a fixed order.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Threading;
using Beldavia.Data;
using Mono.Data.Sqlite;
using Xunit;

namespace Beldavia.Tests
{
	public class DataTests : IDisposable
	{
		/// <summary>
		/// The random GUID keeps each instance's database apart from every other run.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), "beldavia-" + Guid.NewGuid().ToString("N") + ".db");

		private SqliteConnection Connection()
		{
			return new SqliteConnection("Data Source=" + _file);
		}

		/// <summary>
		/// Opens the connection only for the one query and closes it in finally, so it can also be
		/// given the connections that the script runners have already closed.
		/// </summary>
		private static object Scalar(DbConnection connection, string sql)
		{
			connection.Open();
			try
			{
				DbCommand command = connection.CreateCommand();
				command.CommandText = sql;
				return command.ExecuteScalar();
			}
			finally
			{
				connection.Close();
			}
		}

		public void Dispose()
		{
			File.Delete(_file);
		}

		[Fact]
		public void ReadsTypedValuesFromAReader()
		{
			using (SqliteConnection connection = Connection())
			{
				connection.Open();
				SqliteCommand setup = connection.CreateCommand();
				// The doubled quote in 'a''b' is SQL's escape for a single quote, so the stored
				// name is a'b. The second row is all NULL, which exercises the default-value
				// overloads.
				setup.CommandText = "CREATE TABLE t(id int, name text, d datetime, b bit, x float);" +
					"INSERT INTO t VALUES(1, 'a''b', '2020-01-02 03:04:05.678', 1, 1.5);" +
					"INSERT INTO t VALUES(2, NULL, NULL, NULL, NULL);";
				setup.ExecuteNonQuery();

				SqliteCommand select = connection.CreateCommand();
				select.CommandText = "SELECT id, name, d, b, x FROM t ORDER BY id";
				using (SqlUtil util = new SqlUtil(select))
				{
					// Count is expected to throw an ArgumentException on this reader.
					Assert.Throws<ArgumentException>(() => util.Count);
					Assert.True(util.Read());
					Assert.Equal(1, util.GetInt32("id"));
					Assert.Equal("a'b", util.GetString("name"));
					Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 678), util.GetDateTime("d", DateTime.MinValue));
					Assert.True(util.GetBit("b", false));
					Assert.Equal(1.5, util.GetDouble("x", -1));
					Assert.True(util.Read());
					// On the NULL row, GetString without a default gives null, while the overloads
					// that take a default return it instead: "?", DateTime.MinValue, false and -1.
					Assert.Null(util.GetString("name"));
					Assert.Equal("?", util.GetString(1, "?"));
					Assert.Equal(DateTime.MinValue, util.GetDateTime("d", DateTime.MinValue));
					Assert.True(util.GetNullableDateTime("d").IsNull);
					Assert.False(util.GetBit("b", false));
					Assert.Equal(-1, util.GetDouble("x", -1));
					Assert.True(util.IsDBNull("x"));
				}

				SqliteCommand next = connection.CreateCommand();
				next.CommandText = "DROP TABLE t";
				next.ExecuteNonQuery();
			}
		}

		[Fact]
		public void WritesSqlLiteralsUnderAnyCulture()
		{
			Assert.Equal("O''Brien", SqlUtil.SqlEncode("O'Brien"));
			Assert.Equal("'O''Brien'", SqlUtil.SqlQuote("O'Brien"));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Thai culture uses the Buddhist calendar, so any culture-dependent formatting would
			// print a different year and fail the literal checks below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
			try
			{
				DateTime date = new DateTime(2020, 1, 2, 3, 4, 5, 678);
				// With true, the time is kept down to the milliseconds in style 121; with false,
				// only the date is written, as yyyymmdd in style 112.
				Assert.Equal("CONVERT(datetime,'2020-01-02 03:04:05.678',121)", SqlUtil.SqlEncodeDateTime(date, true));
				Assert.Equal("CONVERT(datetime,'20200102',112)", SqlUtil.SqlEncodeDateTime(date, false));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void RunsBatchScriptsAndRetriesFailedPieces()
		{
			// The leading comment and the empty piece between the two GO lines must be skipped
			// without an error.
			Assert.True(SqlUtil.RunBatchScript(Connection(), "/* c */\nCREATE TABLE a(x int)\nGO\nGO\nINSERT INTO a VALUES(1)\nGO\n", "setup"));
			Assert.Equal(1L, Convert.ToInt64(Scalar(Connection(), "SELECT count(*) FROM a")));

			// The INSERT into b fails at first because b does not exist yet; the runner still
			// returns true, and the row is present afterwards, so the failed piece was run again
			// once CREATE TABLE b had succeeded.
			Assert.True(SqlUtil.RunBatchScript(Connection(), "INSERT INTO b VALUES(2)\nGO\nCREATE TABLE b(x int)\nGO\n", "retry"));
			Assert.Equal(2L, Convert.ToInt64(Scalar(Connection(), "SELECT x FROM b")));

			// A piece that never succeeds ends the run with an ApplicationException whose message
			// begins with the section name passed as the third argument.
			ApplicationException failure = Assert.Throws<ApplicationException>(() => SqlUtil.RunBatchScript(Connection(), "SELECT * FROM nothing\nGO\n", "setup"));
			Assert.StartsWith("Section: setup", failure.Message);
		}

		[Fact]
		public void RunsAnInstallationFolderInOrder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "beldavia-install-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "tables"));
			Directory.CreateDirectory(Path.Combine(folder, "procedures"));
			try
			{
				// main.sql holds marked PreInstallation and PostInstallation blocks around its own
				// statements, and the tables and procedures subfolders each hold one script.
				File.WriteAllText(Path.Combine(folder, "main.sql"),
					"--BEGIN PreInstallation\nCREATE TABLE log(step text)\nGO\nINSERT INTO log VALUES('pre')\n--END PreInstallation\n" +
					"INSERT INTO log VALUES('main')\n" +
					"--BEGIN PostInstallation\nINSERT INTO log VALUES('post')\n--END PostInstallation\n");
				File.WriteAllText(Path.Combine(folder, "tables", "t.sql"), "INSERT INTO log VALUES('tables')\n");
				File.WriteAllText(Path.Combine(folder, "procedures", "p.sql"), "INSERT INTO log VALUES('procedures')\n");

				Assert.True(SqlUtil.RunInstallationScript(Connection(), new DirectoryInfo(folder)));
				// The log rows, read in rowid order, show the order the pieces ran in: pre block,
				// tables folder, main body, procedures folder, post block.
				Assert.Equal("pre,tables,main,procedures,post", Scalar(Connection(), "SELECT group_concat(step) FROM (SELECT step FROM log ORDER BY rowid)"));
				// A folder that does not exist counts as success.
				Assert.True(SqlUtil.RunInstallationScript(Connection(), new DirectoryInfo(Path.Combine(folder, "missing"))));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
