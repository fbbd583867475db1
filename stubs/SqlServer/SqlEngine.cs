/*
 * Stand-in for Microsoft SQL Server (which can't be had here): runs the T-SQL that this
 * library's callers send. Each database is a SQLite file under the data folder; the databases,
 * their files, the logins and the stored procedures are kept in SQLite tables too, so every
 * answer is computed from that state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public class SqlEngine
	{
		public enum ColumnType { Int, BigInt, Bit, Float, DateTime, Text }

		/// <summary>One statement's outcome: a result set (Columns set) or a row count.</summary>
		public class Result
		{
			public string[] Columns;
			public ColumnType[] Types;
			public List<object[]> Rows = new List<object[]>();
			public long RowCount;
		}

		/// <summary>A failed statement, sent to the client as a SQL error.</summary>
		public class SqlError : Exception
		{
			public readonly int Number;
			public readonly byte Class;

			public SqlError(int number, byte severity, string message) : base(message)
			{
				Number = number;
				Class = severity;
			}
		}

		private readonly string _dataFolder;
		private readonly string _saPassword;
		private readonly object _lock = new object();

		public SqlEngine(string dataFolder, string saPassword)
		{
			_dataFolder = Path.GetFullPath(dataFolder);
			_saPassword = saPassword;
			Directory.CreateDirectory(_dataFolder);
			using (SqliteConnection master = Open("master"))
			{
				Run(master, "CREATE TABLE IF NOT EXISTS sys_databases(name text PRIMARY KEY COLLATE NOCASE, owner text, created text)");
				Run(master, "CREATE TABLE IF NOT EXISTS sys_files(db text COLLATE NOCASE, fileid int, name text, filename text, usage text)");
				Run(master, "CREATE TABLE IF NOT EXISTS sys_logins(name text PRIMARY KEY COLLATE NOCASE, password text, defdb text)");
				if (Scalar(master, "SELECT count(*) FROM sys_databases WHERE name = 'master'") == 0)
				{
					Run(master, "INSERT INTO sys_databases VALUES('master', 'sa', @created)", "@created", DateTime.Now.ToString("MMM d yyyy", CultureInfo.InvariantCulture));
					Run(master, "INSERT INTO sys_files VALUES('master', 1, 'master', @file, 'data only')", "@file", Path.Combine(_dataFolder, "master.mdf"));
					Run(master, "INSERT INTO sys_files VALUES('master', 2, 'mastlog', @file, 'log only')", "@file", Path.Combine(_dataFolder, "mastlog.ldf"));
				}
			}
		}

		private SqliteConnection Open(string database)
		{
			SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(_dataFolder, database.ToLowerInvariant() + ".sqlite"));
			connection.Open();
			return connection;
		}

		private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] parameters)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i + 1 < parameters.Length; i += 2)
				command.Parameters.Add(new SqliteParameter((string)parameters[i], parameters[i + 1]));
			return command;
		}

		private static int Run(SqliteConnection connection, string sql, params object[] parameters)
		{
			using (SqliteCommand command = Command(connection, sql, parameters))
				return command.ExecuteNonQuery();
		}

		private static long Scalar(SqliteConnection connection, string sql, params object[] parameters)
		{
			using (SqliteCommand command = Command(connection, sql, parameters))
				return Convert.ToInt64(command.ExecuteScalar());
		}

		public bool CheckLogin(string login, string password)
		{
			if (string.Equals(login, "sa", StringComparison.OrdinalIgnoreCase))
				return password == _saPassword;
			lock (_lock)
			using (SqliteConnection master = Open("master"))
				return Scalar(master, "SELECT count(*) FROM sys_logins WHERE name = @n AND password = @p", "@n", login, "@p", password) > 0;
		}

		public bool DatabaseExists(string database)
		{
			lock (_lock)
			using (SqliteConnection master = Open("master"))
				return Scalar(master, "SELECT count(*) FROM sys_databases WHERE name = @n", "@n", database) > 0;
		}

		public List<Result> ExecuteBatch(string login, string database, string batch)
		{
			return ExecuteBatch(login, database, batch, new List<KeyValuePair<string, object>>());
		}

		public List<Result> ExecuteBatch(string login, string database, string batch, List<KeyValuePair<string, object>> parameters)
		{
			List<Result> results = new List<Result>();
			lock (_lock)
			{
				foreach (string statement in SplitStatements(batch))
					results.AddRange(ExecuteStatement(login, database, statement, parameters));
			}
			return results;
		}

		public List<Result> ExecuteProcedure(string login, string database, string procedure, List<KeyValuePair<string, object>> parameters)
		{
			List<object> values = new List<object>();
			foreach (KeyValuePair<string, object> parameter in parameters)
				values.Add(parameter.Value);
			lock (_lock)
				return CallProcedure(login, database, procedure, values, parameters);
		}

		/// <summary>Splits a batch at the semicolons outside strings; a CREATE PROCEDURE stays whole.</summary>
		private static List<string> SplitStatements(string batch)
		{
			List<string> statements = new List<string>();
			if (Regex.IsMatch(batch, @"^\s*create\s+proc", RegexOptions.IgnoreCase))
			{
				statements.Add(batch.Trim());
				return statements;
			}
			StringBuilder current = new StringBuilder();
			bool inString = false;
			foreach (char c in batch)
			{
				if (c == '\'')
					inString = !inString;
				if (c == ';' && !inString)
				{
					statements.Add(current.ToString());
					current.Length = 0;
				}
				else
				{
					current.Append(c);
				}
			}
			statements.Add(current.ToString());
			statements.RemoveAll(delegate(string s) { return s.Trim().Length == 0; });
			for (int i = 0; i < statements.Count; i++)
				statements[i] = statements[i].Trim();
			return statements;
		}

		private List<Result> ExecuteStatement(string login, string database, string statement, List<KeyValuePair<string, object>> parameters)
		{
			Match match;
			if ((match = Regex.Match(statement, @"^(?:exec(?:ute)?\s+)?((?:\[?dbo\]?\.)?\[?sp_\w+\]?)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
				return CallProcedure(login, database, match.Groups[1].Value, ParseArguments(match.Groups[2].Value), parameters);
			if ((match = Regex.Match(statement, @"^create\s+database\s+\[?([^\]\s]+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
				return CreateDatabase(login, match.Groups[1].Value.Replace("]]", "]"), match.Groups[2].Value);
			if ((match = Regex.Match(statement, @"^create\s+proc(?:edure)?\s+((?:\[?dbo\]?\.)?\[?\w+\]?)(.*?)\bas\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
				return CreateProcedure(database, match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value.Trim());

			using (SqliteConnection connection = Open(database))
				return new List<Result> { Query(connection, ToSqlite(statement), parameters) };
		}

		private static string ProcedureName(string name)
		{
			return Regex.Replace(name, @"^\[?dbo\]?\.|[\[\]]", "").ToLowerInvariant();
		}

		/// <summary>Parses the arguments of an EXEC: 'text', N'text', numbers, NULL and bare names.</summary>
		private static List<object> ParseArguments(string text)
		{
			List<object> values = new List<object>();
			foreach (Match match in Regex.Matches(text, @"(?:@\w+\s*=\s*)?(?:N?'((?:[^']|'')*)'|(-?\d+(?:\.\d+)?)|(NULL)\b|([A-Za-z_]\w*))", RegexOptions.IgnoreCase))
			{
				if (match.Groups[1].Success)
					values.Add(match.Groups[1].Value.Replace("''", "'"));
				else if (match.Groups[2].Success)
					values.Add(decimal.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
				else if (match.Groups[3].Success)
					values.Add(DBNull.Value);
				else
					values.Add(match.Groups[4].Value);
			}
			return values;
		}

		private List<Result> CallProcedure(string login, string database, string name, List<object> values, List<KeyValuePair<string, object>> named)
		{
			string procedure = ProcedureName(name);
			using (SqliteConnection master = Open("master"))
			{
				switch (procedure)
				{
					case "sp_helpdb":
						return HelpDb(master, values.Count > 0 ? Convert.ToString(values[0]) : null);
					case "sp_helplogins":
						return HelpLogins(master);
					case "sp_addlogin":
						if (values.Count < 1 || Scalar(master, "SELECT count(*) FROM sys_logins WHERE name = @n", "@n", values[0]) > 0 || string.Equals(Convert.ToString(values[0]), "sa", StringComparison.OrdinalIgnoreCase))
							throw new SqlError(15025, 16, "The server principal '" + (values.Count > 0 ? values[0] : "") + "' already exists.");
						Run(master, "INSERT INTO sys_logins VALUES(@n, @p, @d)", "@n", values[0], "@p", values.Count > 1 ? values[1] : "", "@d", values.Count > 2 ? values[2] : "master");
						return new List<Result>();
					case "sp_changedbowner":
						if (values.Count < 1 || !CheckLoginExists(master, Convert.ToString(values[0])))
							throw new SqlError(15151, 16, "Cannot find the principal '" + (values.Count > 0 ? values[0] : "") + "'.");
						Run(master, "UPDATE sys_databases SET owner = @o WHERE name = @n", "@o", values[0], "@n", database);
						return new List<Result>();
				}
			}

			using (SqliteConnection connection = Open(database))
			{
				EnsureProcedureTable(connection);
				string parameterList = null, body = null;
				using (SqliteCommand command = Command(connection, "SELECT parameters, body FROM sys_procedures WHERE name = @n", "@n", procedure))
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						parameterList = reader.GetString(0);
						body = reader.GetString(1);
					}
				}
				if (body == null)
					throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");

				// Named arguments bind by name, the others by position.
				List<KeyValuePair<string, object>> bound = new List<KeyValuePair<string, object>>();
				MatchCollection declared = Regex.Matches(parameterList, @"@\w+");
				for (int i = 0; i < declared.Count; i++)
				{
					object value = DBNull.Value;
					if (named.Count > 0)
					{
						foreach (KeyValuePair<string, object> argument in named)
							if (string.Equals(argument.Key, declared[i].Value, StringComparison.OrdinalIgnoreCase))
								value = argument.Value;
					}
					else if (i < values.Count)
					{
						value = values[i];
					}
					bound.Add(new KeyValuePair<string, object>(declared[i].Value, value));
				}
				return new List<Result> { Query(connection, ToSqlite(body), bound) };
			}
		}

		private static bool CheckLoginExists(SqliteConnection master, string login)
		{
			return string.Equals(login, "sa", StringComparison.OrdinalIgnoreCase)
				|| Scalar(master, "SELECT count(*) FROM sys_logins WHERE name = @n", "@n", login) > 0;
		}

		private static void EnsureProcedureTable(SqliteConnection connection)
		{
			Run(connection, "CREATE TABLE IF NOT EXISTS sys_procedures(name text PRIMARY KEY, parameters text, body text)");
		}

		private List<Result> CreateProcedure(string database, string name, string parameters, string body)
		{
			using (SqliteConnection connection = Open(database))
			{
				EnsureProcedureTable(connection);
				if (Scalar(connection, "SELECT count(*) FROM sys_procedures WHERE name = @n", "@n", ProcedureName(name)) > 0)
					throw new SqlError(2714, 16, "There is already an object named '" + name + "' in the database.");
				Run(connection, "INSERT INTO sys_procedures VALUES(@n, @p, @b)", "@n", ProcedureName(name), "@p", parameters, "@b", body);
			}
			return new List<Result>();
		}

		private List<Result> CreateDatabase(string login, string name, string files)
		{
			using (SqliteConnection master = Open("master"))
			{
				if (Scalar(master, "SELECT count(*) FROM sys_databases WHERE name = @n", "@n", name) > 0)
					throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
				Run(master, "INSERT INTO sys_databases VALUES(@n, @o, @c)", "@n", name, "@o", login, "@c", DateTime.Now.ToString("MMM d yyyy", CultureInfo.InvariantCulture));

				int fileId = 1;
				foreach (Match file in Regex.Matches(files, @"NAME\s*=\s*'((?:[^']|'')*)'\s*,\s*FILENAME\s*=\s*'((?:[^']|'')*)'", RegexOptions.IgnoreCase))
				{
					Run(master, "INSERT INTO sys_files VALUES(@d, @i, @n, @f, @u)", "@d", name, "@i", fileId,
						"@n", file.Groups[1].Value.Replace("''", "'"), "@f", file.Groups[2].Value.Replace("''", "'"), "@u", fileId == 1 ? "data only" : "log only");
					fileId++;
				}
			}
			// CREATE DATABASE here only records the NAME and FILENAME pairs and creates an empty
			// SQLite file named after the database. Nothing is created at the given paths and
			// other options are ignored, unlike SQL Server, which creates the data and log files
			// there.
			using (Open(name))
			{
			}
			return new List<Result>();
		}

		private List<Result> HelpDb(SqliteConnection master, string name)
		{
			List<Result> results = new List<Result>();
			if (name != null && Scalar(master, "SELECT count(*) FROM sys_databases WHERE name = @n", "@n", name) == 0)
				throw new SqlError(15010, 16, "The database '" + name + "' does not exist. Supply a valid database name.");

			string where = name == null ? "" : " WHERE name = @n";
			// Size, status and compatibility level are fixed values here for every database,
			// unlike SQL Server's sp_helpdb, which reports each database's real values.
			results.Add(Query(master, "SELECT name, '10.00 MB' AS db_size, owner, rowid AS dbid, created, 'ONLINE' AS status, 110 AS compatibility_level FROM sys_databases" + where + " ORDER BY rowid",
				Parameters("@n", name)));
			// File size, maximum size and growth are fixed values as well. The first file listed
			// is always reported as data and every later one as log.
			if (name != null)
				results.Add(Query(master, "SELECT name, fileid, filename, CASE usage WHEN 'data only' THEN 'PRIMARY' ELSE NULL END AS filegroup, '10240 KB' AS size, 'Unlimited' AS maxsize, '5120 KB' AS growth, usage FROM sys_files WHERE db = @n ORDER BY fileid",
					Parameters("@n", name)));
			return results;
		}

		/// <summary>
		/// SQL Server's sp_helplogins returns a second result set of users and roles and reports
		/// each login's SID. This stub returns only the first set, with SID always NULL and the
		/// default language fixed.
		/// </summary>
		private static List<Result> HelpLogins(SqliteConnection master)
		{
			// Every login has a user in its default database.
			return new List<Result> { Query(master,
				"SELECT 'sa' AS LoginName, NULL AS SID, 'master' AS DefDBName, 'us_english' AS DefLangName, 'yes' AS AUser, 'no' AS ARemote " +
				"UNION ALL SELECT name, NULL, defdb, 'us_english', 'yes', 'no' FROM sys_logins", new List<KeyValuePair<string, object>>()) };
		}

		private static List<KeyValuePair<string, object>> Parameters(string name, object value)
		{
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			parameters.Add(new KeyValuePair<string, object>(name, value));
			return parameters;
		}

		/// <summary>T-SQL to SQLite: [names] become "names", dbo. prefixes and N before strings go.</summary>
		private static string ToSqlite(string sql)
		{
			StringBuilder result = new StringBuilder();
			bool inString = false;
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				if (inString)
				{
					result.Append(c);
					if (c == '\'')
						inString = false;
				}
				else if (c == '\'')
				{
					inString = true;
					result.Append(c);
				}
				else if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
				{
				}
				else if (c == '[' || c == ']')
				{
					result.Append('"');
				}
				else
				{
					result.Append(c);
				}
			}
			return Regex.Replace(result.ToString(), @"(?<![\w""])(?:""dbo""|dbo)\.", "", RegexOptions.IgnoreCase);
		}

		private static Result Query(SqliteConnection connection, string sql, List<KeyValuePair<string, object>> parameters)
		{
			Result result = new Result();
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				foreach (KeyValuePair<string, object> parameter in parameters)
					if (sql.IndexOf(parameter.Key, StringComparison.OrdinalIgnoreCase) >= 0)
						command.Parameters.Add(new SqliteParameter(parameter.Key, parameter.Value ?? DBNull.Value));
				try
				{
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						if (reader.FieldCount == 0)
						{
							reader.Close();
							result.RowCount = reader.RecordsAffected;
							return result;
						}
						result.Columns = new string[reader.FieldCount];
						string[] declared = new string[reader.FieldCount];
						for (int i = 0; i < reader.FieldCount; i++)
						{
							result.Columns[i] = reader.GetName(i);
							declared[i] = (reader.GetDataTypeName(i) ?? "").ToLowerInvariant();
						}
						while (reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							reader.GetValues(row);
							result.Rows.Add(row);
						}
						result.RowCount = result.Rows.Count;
						result.Types = new ColumnType[declared.Length];
						for (int i = 0; i < declared.Length; i++)
							result.Types[i] = TypeOf(declared[i], result.Rows, i);
						return result;
					}
				}
				catch (SqliteException e)
				{
					// Every SQLite error becomes error 208 when a table is missing and error 102
					// otherwise, unlike SQL Server, which reports each kind of error under its own
					// number.
					throw new SqlError(e.Message.Contains("no such table") ? 208 : 102, 16, e.Message);
				}
			}
		}

		/// <summary>The column type from the declared type, else from the values.</summary>
		private static ColumnType TypeOf(string declared, List<object[]> rows, int column)
		{
			if (declared.Contains("bigint"))
				return ColumnType.BigInt;
			if (declared.Contains("int"))
				return ColumnType.Int;
			if (declared.Contains("bit") || declared.Contains("bool"))
				return ColumnType.Bit;
			if (declared.Contains("float") || declared.Contains("real") || declared.Contains("double") || declared.Contains("decimal") || declared.Contains("numeric"))
				return ColumnType.Float;
			if (declared.Contains("date") || declared.Contains("time"))
				return ColumnType.DateTime;
			if (declared.Contains("char") || declared.Contains("text"))
				return ColumnType.Text;

			ColumnType type = ColumnType.Text;
			bool seen = false;
			foreach (object[] row in rows)
			{
				object value = row[column];
				if (value == null || value is DBNull)
					continue;
				ColumnType valueType = value is long || value is int
					? (Convert.ToInt64(value) >= int.MinValue && Convert.ToInt64(value) <= int.MaxValue ? ColumnType.Int : ColumnType.BigInt)
					: value is double ? ColumnType.Float : value is DateTime ? ColumnType.DateTime : ColumnType.Text;
				if (!seen)
					type = valueType;
				else if (type != valueType)
					type = type == ColumnType.Int && valueType == ColumnType.BigInt ? ColumnType.BigInt : ColumnType.Text;
				seen = true;
			}
			return type;
		}
	}
}
