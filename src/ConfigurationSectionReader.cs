/*
 * Reads named settings by layering rows loaded from a SQL Server query over a NameValueCollection
 * given to the constructor, and can write one setting back through a stored procedure.
 * EnableDatabaseSettings stores the connection details and, when both a connection string and a
 * query are given, runs the query. The query fills two tables, one keyed by setting name and one
 * by numeric id, and both hold the same ConfigurationSetting objects. The private indexer checks
 * the name table first, so a database row hides a section entry with the same key, and every typed
 * getter reads through that indexer. UpdateDatabaseSetting finds the setting by id and, once the
 * procedure succeeds, changes the shared object so later reads see the new value.
 */
using System;

using System.Data;

using System.Data.SqlClient;

using Beldavia.Data;

namespace Beldavia
{
    /// <summary>
    /// Used to read settings from a configuration section
    /// </summary>
    public class ConfigurationSectionReader
    {
        /// <summary>
        /// These fields are set only by EnableDatabaseSettings. The update procedure name and both
        /// of its parameter names must be non-null before UpdateDatabaseSetting will run.
        /// </summary>
        private string dbConnectionString;
        private string settingsSelectQuery;
        private string updateProcedure;
        private string updateProcedureIDParameterName;
        private string updateProcedureValueParameterName;


        /// <summary>
        /// Holds the section entries passed to the constructor. They are read only when no database
        /// setting has the key; if this is null, such lookups return null.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection values;

        /// <summary>
        /// Holds the loaded settings keyed by name, while _idHash holds the same objects keyed by
        /// id. Both are created lazily by their properties and are cleared together on each load.
        /// </summary>
        private System.Collections.Hashtable _dbHash;
        private System.Collections.Hashtable _idHash;

        /// <summary>
        /// A name-sorted snapshot built on the first read of DatabaseSettings. Each reload resets
        /// it to null so that it is rebuilt.
        /// </summary>
        private ConfigurationSetting[] _databaseSettings;

        /// <summary>
        /// Returns the database value whenever a setting with this exact name was loaded, even if
        /// that value is null, and otherwise the section entry. For example, with a row Timeout=30
        /// and a section entry Timeout=10, the result is "30".
        /// </summary>
        private string this[string key]
        {
            get
            {
                string result = null;

                // First check the DBsettings
                ConfigurationSetting setting = this.DBHash[key] as ConfigurationSetting;
                if (setting != null)
                {
                    result = setting.Value;
                }
                else if (this.values != null)
                {
                    // Then check the configuration section
                    result = this.values[key];
                }

                return result;
            }
        }

        /// <summary>
        /// Creates the table on first access, so lookups work before EnableDatabaseSettings is
        /// called. An empty table simply passes every key on to the section values.
        /// </summary>
        private System.Collections.Hashtable DBHash
        {
            get
            {
                if (_dbHash == null)
                {
                    _dbHash = new System.Collections.Hashtable();
                }

                return _dbHash;
            }
        }

        /// <summary>
        /// Created lazily in the same way; only UpdateDatabaseSetting reads this id-keyed table.
        /// </summary>
        private System.Collections.Hashtable IDHash
        {
            get
            {
                if (_idHash == null)
                {
                    _idHash = new System.Collections.Hashtable();
                }

                return _idHash;
            }
        }

        /// <summary>
        /// Gets all the database settings read
        /// </summary>
        public ConfigurationSetting[] DatabaseSettings
        {
            get 
            {
                // Built once from the name table and then cached. The SortedList orders entries by
                // Name, so loaded names "b" and "a" give the array [a, b]. Names are already
                // unique as Hashtable keys, so the SortedList.Add calls cannot collide.
                if (_databaseSettings == null)
                {
                    _databaseSettings = new ConfigurationSetting[this.DBHash.Count];
                    System.Collections.SortedList list = new System.Collections.SortedList(this.DBHash.Count);
                    foreach (ConfigurationSetting configSetting in this.DBHash.Values)
                    {
                        list.Add(configSetting.Name, configSetting);
                    }
                    for (int i = 0; i < list.Count; ++i)
                    {
                        this._databaseSettings[i] = (ConfigurationSetting)list.GetByIndex(i);
                    }
                }

                return _databaseSettings;
            }
        }

        /// <summary>
        /// The argument is cast directly to NameValueCollection, so a non-null object of any other
        /// type throws InvalidCastException. A null argument is accepted and leaves only database
        /// settings to read.
        /// </summary>
        public ConfigurationSectionReader(object configuration)
        {
            this.values = (System.Collections.Specialized.NameValueCollection)configuration;
        }

        /// <summary>
        /// Enables reading (and optionally updating) settings stored in the database
        /// </summary>
        public void EnableDatabaseSettings(string connectionString,
                                           string settingsQuery,
                                           string updateProcedure,
                                           string updateProcedureIDParameterName,
                                           string updateProcedureValueParameterName)
        {
            this.dbConnectionString = connectionString;
            this.settingsSelectQuery = settingsQuery;
            this.updateProcedure = updateProcedure;
            this.updateProcedureIDParameterName = updateProcedureIDParameterName;
            this.updateProcedureValueParameterName = updateProcedureValueParameterName;

            // Loading happens only when both the connection string and the query are supplied. The
            // update fields are stored either way; without a load, UpdateDatabaseSetting finds no
            // ids unless an earlier call loaded them.
            if (this.dbConnectionString != null &&
                this.settingsSelectQuery != null)
            {
                this.DBHash.Clear();
                this.InitDBSettings();
            }

        }

        /// <summary>
        /// Each row must supply the columns id, name, value, type and description, which are read
        /// by column name.
        /// </summary>
        private void InitDBSettings()
        {
            // Get the Database Settings
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.dbConnectionString);
            SqlUtil sqlUtil = null;

            // Clearing first stops a reload from mixing old and new rows, and it makes
            // DatabaseSettings rebuild its sorted array.
            this.DBHash.Clear();
            this.IDHash.Clear();
            this._databaseSettings = null;

            try
            {
                SqlCommand cm = conn.CreateCommand();
                cm.CommandText = this.settingsSelectQuery;

                conn.Open();
                sqlUtil = new SqlUtil(cm.ExecuteReader());
                while (sqlUtil.Read())
                {                    
                    ConfigurationSetting configSetting = new ConfigurationSetting(sqlUtil.GetInt32("id"),
                                                                                   sqlUtil.GetString("name"), 
                                                                                   sqlUtil.GetString("value"), 
                                                                                   sqlUtil.GetInt32("type"), 
                                                                                   sqlUtil.GetString("description"));
                    // Both tables receive the same object, so a Value change made through the id
                    // table is also seen by name lookups.
                    this.DBHash.Add(configSetting.Name, configSetting);
                    this.IDHash.Add(configSetting.ID, configSetting);
                }
                cm.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The reader exists only if ExecuteReader returned, and it is closed before the
                // connection.
                if (sqlUtil != null)
                {
                    sqlUtil.Close();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Updates a configuration setting
        /// </summary>
        /// <param name="id">The id of the setting to persist</param>
        /// <param name="val">The new value of the setting</param>
        public bool UpdateDatabaseSetting(int id, string val)
        {
            // All three update settings must be present, otherwise the method throws before doing
            // any database work.
            if (this.updateProcedure == null ||
                this.updateProcedureIDParameterName == null ||
                this.updateProcedureValueParameterName == null)
            {
                throw new ArgumentNullException("Update of database settings are not enabled.\nCall EnableDatabaseSettings with all parameters set to enable update!");
            }

            bool result;

            // Look up the setting in the settings hashtable
            ConfigurationSetting configSetting = (ConfigurationSetting)this.IDHash[id];

            // Only ids loaded by the last query can be updated. An unknown id returns false
            // without contacting the database.
            if (configSetting == null)
            {
                return false;
            }

            // Open the connection
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.dbConnectionString);

            try
            {
                SqlCommand cm = conn.CreateCommand();
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = this.updateProcedure;
                cm.Parameters.AddWithValue(this.updateProcedureIDParameterName, id);
                // A null value is sent as DBNull.Value because SqlClient treats a parameter whose
                // value is null as not supplied.
                if( val == null )
                {
                    cm.Parameters.AddWithValue(this.updateProcedureValueParameterName, System.DBNull.Value);
                }
                else
                {
                    cm.Parameters.AddWithValue(this.updateProcedureValueParameterName, val);
                }

                conn.Open();
                cm.ExecuteNonQuery();
                cm.Dispose();

                // The cached value changes only after ExecuteNonQuery returns, so an exception
                // leaves the value that later reads return unchanged.
                configSetting.Value = val;
                result = true;
            }
            catch (Exception e)
            {
                // Any failure, including one while opening the connection, is wrapped with the
                // original exception kept as InnerException.
                throw new ApplicationException("Exception in ConfigurationSectionReader.UpdateDatabaseSetting: " + e.Message, e);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return result;
        }


        #region Getter methods

        public bool GetBool(string key)
        {
            string value = this[key];

            // The comparison ignores case, so "TRUE" and "True" give true. A missing key (null) or
            // any other text, such as "1" or "yes", gives false.
            return String.Compare(value, "true", /*ignore case*/true) == 0;

        }

        public string GetString(string key)
        {
            return this.GetString(key, null);
        }

        public string GetString(string key, string defaultValue)
        {
            string value = this[key];
            // Only a null lookup result falls back to defaultValue; any non-null value is returned
            // exactly as found.
            if (value != null)
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// The parameterless-default overloads of GetInt and GetInt16 pass 0 as the default, and
        /// StringUtil does the parsing.
        /// </summary>
        public int GetInt(string key)
        {
            return this.GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            return StringUtil.ToInt32(this[key], defaultValue);
        }

        public short GetInt16(string key)
        {
            return this.GetInt16(key, 0);
        }

        public short GetInt16(string key, short defaultValue)
        {
            return StringUtil.ToInt16(this[key], defaultValue);
        }

        #endregion

    }

    /// <summary>
    /// Represents one database setting row. ID, Name, Type and Description are fixed at
    /// construction; only Value can change, which UpdateDatabaseSetting does after a successful
    /// write.
    /// </summary>
    public class ConfigurationSetting
    {
        #region Private fields

        private int _id;

        private string _name;

        private string _value;

        private SystemSettingTypes _type;

        private string _description;

        #endregion

        #region Public methods

        public int ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
            set { this._value = value; }
        }

        public SystemSettingTypes Type
        {
            get { return _type; }
        }

        public string Description
        {
            get { return _description; }
        }

        #endregion

        #region Constructor

        public ConfigurationSetting(int id, string name, string settingValue, int type, string description)
        {
            this._id = id;
            this._name = name;
            this._value = settingValue;
            // The integer from the type column is cast without a range check, so a number that
            // matches no SystemSettingTypes member is still stored.
            this._type = (SystemSettingTypes)type;
            this._description = description;
        }

        #endregion
    }
}
