/*
 * Sets up and inspects Microsoft SQL Server databases through the master database and its system
 * stored procedures. CreateDatabase runs three stages in a fixed order: it creates the database,
 * then adds the login if it is missing, then, only under integrated security, changes the new
 * database's owner. Each stage wraps its failure in an ApplicationException that names the role to
 * check and keeps the original as the inner exception. Every public method builds its connection
 * string through CreateConnectionString, and the private escape helpers make names and passwords
 * fit for embedding in the SQL text.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace Beldavia.Data
{
    public static class MicrosoftSqlServerUtil
    {
        /// <summary>
        /// Needs a login that may create databases and logins on master; a failure in any stage
        /// stops the later stages from running.
        /// </summary>
        public static void CreateDatabase(string server, string name, string adminUsername, string username, string password, bool useIntegratedSecurity)
        {
            string connectionString = CreateConnectionString(server, "master", adminUsername, password, useIntegratedSecurity);

            try
            {
                string dataPath = null;
                string logPath = null;

                // sp_helpdb on master returns the database summary first and its file list second,
                // so NextResult skips to the files; the new database's files are then placed in
                // the same directories as master's own .mdf and .ldf.
                SqlUtil databaseFiles = SqlUtil.ExecuteQuery("dbo.sp_helpdb master", connectionString);
                databaseFiles.NextResult();
                while (databaseFiles.Read())
                {
                    FileInfo file = new FileInfo(databaseFiles.GetString("filename").Trim());
                    // Compares extensions case-insensitively, so ".MDF" counts as well; if several
                    // files share an extension, the last one read wins.
                    if (string.Compare(file.Extension, ".mdf", true) == 0)
                    {
                        dataPath = file.DirectoryName;
                    }
                    else if (string.Compare(file.Extension, ".ldf", true) == 0)
                    {
                        logPath = file.DirectoryName;
                    }
                }

                // This exception is thrown inside the try, so the catch below rewraps it with the
                // role hint like any other failure in this stage.
                if (dataPath == null || logPath == null)
                {
                    throw new ApplicationException("Couldn't find data and log file path");
                }

                // Brackets the database name as an identifier and quotes the file names as
                // literals; for name "Sales" the logical files become "Sales_dat" and "Sales_log",
                // and the physical files become "<dataPath>\Salesdat.mdf" and
                // "<logPath>\Saleslog.ldf", each starting at 10 MB and growing by 5 MB.
                string commandText = "CREATE DATABASE [" + EscapeIdentifier(name)
                    + "] ON PRIMARY (NAME = '" + EscapeLiteral(name.Trim())
                    + "_dat', FILENAME = '" + EscapeLiteral(dataPath + "\\" + name)
                    + "dat.mdf', SIZE = 10MB, FILEGROWTH = 5MB ) LOG ON ( NAME = '" + EscapeLiteral(name.Trim())
                    + "_log', FILENAME = '" + EscapeLiteral(logPath + "\\" + name)
                    + "log.ldf', SIZE = 10MB, FILEGROWTH = 5MB )";
                SqlUtil.ExecuteQuery(commandText, connectionString);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error creating the database (" + name + ").\nMake sure that the " + adminUsername
                                               + " login is in the Database Creators or Sysadmin role!\n" + ex.Message, ex);
            }

            try
            {
                // Scans every login returned by sp_helplogins and stops at the first name that
                // matches username case-insensitively, so "APP" matches an existing "app".
                SqlUtil logins = SqlUtil.ExecuteQuery("dbo.sp_helplogins", connectionString);
                bool loginExists = false;
                while (logins.Read())
                {
                    string loginName = logins.GetString("LoginName");
                    if (string.Compare(loginName, username, true) == 0)
                    {
                        loginExists = true;
                        break;
                    }
                }

                // A login that already exists is reused as is, and its password is not changed.
                if (!loginExists)
                {
                    SqlUtil.ExecuteQuery("exec dbo.sp_addlogin '" + EscapeLiteral(username) + "', '" + EscapeLiteral(password) + "'", connectionString);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error adding the login (" + username + ") to the database.\nMake sure that the " + adminUsername
                                               + " login is in the Security Admin or Sysadmin role!\n" + ex.Message, ex);
            }

            // The owner change runs only under integrated security; otherwise the method ends
            // after the login stage.
            if (useIntegratedSecurity)
            {
                try
                {
                    // Reconnects to the new database instead of master, because sp_changedbowner
                    // acts on the database of the current connection.
                    connectionString = CreateConnectionString(server, name, adminUsername, password, useIntegratedSecurity);
                    SqlUtil.ExecuteQuery("exec dbo.sp_changedbowner '" + EscapeLiteral(username) + "'", connectionString);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Error changing owner in database (" + name + ") to user (" + username
                                                   + ")\nMake sure that you have sufficient rights to change the owner of the database.", ex);
                }
            }
        }

        /// <summary>
        /// Concatenates the values as given; for server "db1", database "master", user "sa" and
        /// password "p" without integrated security the result is
        /// "Server=db1;Database=master;UID=sa;password=p;".
        /// </summary>
        public static string CreateConnectionString(string server, string name, string username, string password,
                                                    bool useIntegratedSecurity)
        {
            string connectionString;

            connectionString = "Server=" + server + ";Database=" + name + ";UID=" + username;


            // Under integrated security the password is left out but UID is still written.
            if (useIntegratedSecurity)
            {
                connectionString += ";Integrated Security=SSPI;";
            }
            else
            {
                connectionString += ";password=" + password + ";";
            }
            return connectionString;
        }

        /// <summary>
        /// Connects to the target database itself, so a false result may also mean the credentials
        /// were refused rather than that the database is missing.
        /// </summary>
        public static bool DatabaseExists(string server, string name, string adminUsername, string password, bool useIntegratedSecurity)
        {
            string connectionString = CreateConnectionString(server, name, adminUsername, password, useIntegratedSecurity);
            return DatabaseExists(connectionString);
        }

        /// <summary>
        /// Returns true only when Open succeeds; any exception thrown while opening is swallowed
        /// and reported as false, and the finally block closes the connection on every path.
        /// </summary>
        public static bool DatabaseExists(string connectionString)
        {
            SqlConnection connection = new SqlConnection(connectionString);

            try
            {
                connection.Open();
                if (connection.State == System.Data.ConnectionState.Open)
                    return true;
            }
            catch { return false; }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }

            return false;
        }

        /// <summary>
        /// Runs sp_helpdb on master as a stored procedure and collects the "name" column of its
        /// first result set, one entry per database.
        /// </summary>
        public static string[] GetDatabases(string server, string username, string password, bool useIntegratedSecurity)
        {
            string connectionString = CreateConnectionString(server, "master", username, password, useIntegratedSecurity);
            SqlConnection connection = new SqlConnection(connectionString);
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandText = "dbo.sp_helpdb";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Connection = connection;

            try
            {
                connection.Open();
                SqlUtil sql = new SqlUtil(cmd, true);
                while (sql.Read())
                {
                    result.Add(sql.GetString("name"));
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the login name; the finally block below closes the
                // connection whether or not reading succeeded.
                throw new ApplicationException("Error retrieving databases as '" + username + "'", ex);
            }
            finally
            {
                connection.Close();
            }

            // Converts the collected names into a typed string array; when no rows come back the
            // array is empty.
            return (result.ToArray(typeof(string))) as string[];
        }

        public static bool RunDBInstallationScript(string server, string name, string username, string password,
                                                   bool useIntegratedSecurity, DirectoryInfo sqlScriptDirectory)
        {
            string connectionString;

            connectionString = CreateConnectionString(server, name, username, password, useIntegratedSecurity);

            return RunDBInstallationScript(connectionString, sqlScriptDirectory);
        }

        /// <summary>
        /// Passes the connection to SqlUtil.RunInstallationScript, which runs the scripts found in
        /// sqlScriptDirectory, and returns that method's result unchanged.
        /// </summary>
        public static bool RunDBInstallationScript(string connectionString, DirectoryInfo sqlScriptDirectory)
        {
            SqlConnection connection = new SqlConnection(connectionString);

            try
            {
                return SqlUtil.RunInstallationScript(connection, sqlScriptDirectory);
            }
            catch (Exception ex)
            {
                string message;
                message = "Error creating database structure:\n" + ex.Message;
                // Adds one more level of detail to the message, so both the outer failure and its
                // direct inner cause are readable without walking the exception chain.
                if (ex.InnerException != null && ex.InnerException.Message != null)
                {
                    message = message + "\n" + ex.InnerException.Message;
                }
                throw new ApplicationException(message, ex);
            }
        }

        /// <summary>
        /// Lists the logins from sp_helplogins that are mapped to a user, as shown by the AUser
        /// column.
        /// </summary>
        public static string[] GetUsers(string server, string username, string password, bool useIntegratedSecurity)
        {
            string connectionString = CreateConnectionString(server, "master", username, password, useIntegratedSecurity);
            SqlConnection connection = new SqlConnection(connectionString);
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandText = "dbo.sp_helplogins";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Connection = connection;

            try
            {
                connection.Open();
                SqlUtil sql = new SqlUtil(cmd, true);
                while (sql.Read())
                {
                    string isUser = sql.GetString("AUser");
                    // Trims trailing spaces and compares case-insensitively, so "yes " is
                    // accepted; a null AUser value excludes the row.
                    if (isUser != null && string.Compare(isUser.ToUpper().TrimEnd(), "YES", true) == 0)
                    {
                        result.Add(sql.GetString("LoginName"));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error retrieving users as '" + username + "'", ex);
            }
            finally
            {
                connection.Close();
            }

            return (result.ToArray(typeof(string))) as string[];
        }

        /// <summary>
        /// Doubles each "]" so the value can sit inside [ ] delimiters; a null value passes through
        /// as null.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' string literal; a null
        /// value passes through as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
