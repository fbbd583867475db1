using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.Text;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;




namespace Beldavia.Data
{

	/// <summary>
	/// Gives typed access to the rows of a data reader or of a cached data set.
	/// </summary>
    public class SqlUtil : System.IDisposable
    {
        #region Fields
        private const string SQLSCRIPT_PRE_BEGIN = "--BEGIN PreInstallation";
        private const string SQLSCRIPT_PRE_END = "--END PreInstallation";
        private const string SQLSCRIPT_POST_BEGIN = "--BEGIN PostInstallation";
        private const string SQLSCRIPT_POST_END = "--END PostInstallation";

        private IDataReader _reader;
        private IDbConnection _con;
        private bool _disposed;

        private DataSet _dataSet;
        private DataTable _dataTable;
        private int _position = -1;
        private int _dataTablePosition = 0;
        #endregion

        /// <summary>
        /// The number of rows in the cached datatable, an exception
        /// is thrown if this is not a cached SqlUtil.
        /// </summary>
        public int Count
        {
            get
            {
                if (_dataTable == null)
                {
                    throw new ArgumentException("Can't calculate Count on non cached SqlUtils");
                }

                return _dataTable.Rows.Count;
            }
        }


        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in reader object.
        /// </summary>
        /// <param name="reader">The reader with records</param>
        public SqlUtil(IDataReader reader)
        {
            _reader = reader;
        }
        
        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in SqlCommand object.
        /// </summary>
        /// <param name="cmd">The SQL command who's data will be used to populate the SQL Util.</param>
        public SqlUtil(IDbCommand cmd)
        {
            ConnectReader(cmd);
        }

        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in SqlCommand object.
        /// </summary>
        /// <param name="cmd">The SQL command who's data will be used to populate the SQL Util.</param>
        /// <param name="cached">True if the SqlUtil should cache the query results in a local data table.</param>
        public SqlUtil(SqlCommand cmd, bool cached)
        {
            if (cached)
            {
                FillCachedDataTable(new SqlDataAdapter(cmd));
            }
            else
            {
                ConnectReader(cmd);
            }
        }

        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in OleDbCommand object.
        /// </summary>
        /// <param name="cmd">The SQL command who's data will be used to populate the SQL Util.</param>
        /// <param name="cached">True if the SqlUtil should cache the query results in a local data table.</param>
        public SqlUtil(OleDbCommand cmd, bool cached)
        {
            if (cached)
            {
                FillCachedDataTable(new OleDbDataAdapter(cmd));
            }
            else
            {
                ConnectReader(cmd);
            }
        }

        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in SQL string and SqlConnection object.
        /// </summary>
        /// <param name="query">The SQL query to use to get the result.</param>
        /// <param name="con">The connection to use for the command.</param>
        /// <param name="cached">True if the SqlUtil should cache the query results in a local data table.</param>
        public SqlUtil(string query, SqlConnection con, bool cached) 
            : this(new SqlCommand(query, con), cached)
        {
        }

        /// <summary>
        /// Creates a new SqlUtilities objects based on the passed in SQL string and OleDbConnection object.
        /// </summary>
        /// <param name="query">The SQL query to use to get the result.</param>
        /// <param name="con">The connection to use for the command.</param>
        /// <param name="cached">True if the SqlUtil should cache the query results in a local data table.</param>
        public SqlUtil(string query, OleDbConnection con, bool cached) 
            : this(new OleDbCommand(query, con), cached)
        {
        }

        /// <summary>
        /// Finalizer, runs the cleanup when Dispose was not called.
        /// </summary>
        ~SqlUtil()
        {
            Dispose(false);
        }

        #region Private Methods
        /// <summary>
        /// Will begin to read the result of the command object and populate the member data reader.
        /// The connection will be opened if it is not already open.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        private void ConnectReader(IDbCommand cmd)
        {
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
                _con = cmd.Connection;
            }
            _reader = cmd.ExecuteReader();
        }
        /// <summary>
        /// Will populate the internalize dataset and datatable with the results from the adapter objects.  This will automatically
        /// fill the dataset by using the DataAdapter.Fill() method.
        /// </summary>
        /// <param name="adapter">The adapter to use to fill the dataset.</param>
        private void FillCachedDataTable(IDataAdapter adapter)
        {
            _dataSet = new DataSet();
            adapter.Fill(_dataSet);
            //  Since we have a method "NextResult" that works like the Reader's NextResult,
            //  we support a multi selecting query.  The dataset may also
            //  contain no table at all.

            if (_dataSet.Tables.Count == 0)
            {
                // Create an empty table
                _dataTable = new DataTable();
                _dataSet.Tables.Add(_dataTable);
            }

            _dataTable = _dataSet.Tables[0];
        }

        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Move the underlying reader to the next record.
        /// </summary>
        /// <returns>True if the move was successful.</returns>
        public bool Read()
        {
            if (_reader != null)
            {
                return _reader.Read();
            }
            else if (_dataSet != null)
            {
                _position++;
                return (_position >= 0) && (_position < _dataTable.Rows.Count);
            }
            return false;
        }
        /// <summary>
        /// Closes the SQL utilities object as well as any object that it requires.  This will call
        /// Close on the reader that is used and also closes any connection that was attahed to it.
        /// </summary>
        public void Close()
        {
            if (_reader != null)
            {
                _reader.Close();
            }
            if (_con != null && _con.State == ConnectionState.Open)
            {
                _con.Close();
            }

            _dataTable = null;
            _dataSet = null;
            _position = -1;
        }
        /// <summary>
        /// Will read the next result if there is one, cleaning up any intermediate results found.
        /// </summary>
        /// <returns>True if the read was successful.</returns>
        public bool NextResult()
        {
            if (_reader != null)
            {
                return _reader.NextResult();
            }
            else if (_dataSet != null)
            {
                _dataTablePosition++;
                if (_dataTablePosition < _dataSet.Tables.Count)
                {
                    _dataTable = _dataSet.Tables[_dataTablePosition];
                    _position = -1;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Will move the cursor back to the first record of a cached datatable.
        /// </summary>
        public void Reset()
        {
            if (_dataSet != null)
            {
                _position = -1;
            }
        }
        /// <summary>
        /// Will find the position of the called column name in the underlying reader or cached datatable.
        /// </summary>
        /// <param name="columnName">The column name to look for.</param>
        /// <returns>The position of the column.</returns>
        public int GetOrdinal( string columnName )
        {
            if (_reader != null)
            {
                return _reader.GetOrdinal(columnName);
            }
            if (_dataTable != null)
            {
                return _dataTable.Columns.IndexOf(columnName);
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Will check to see if the underlying reader or cached datatable value is not set.
        /// </summary>
        /// <param name="i">The position of the column in the current row.</param>
        /// <returns>True if the value is null.</returns>
        public bool IsDBNull(int i)
        {
            if (_reader != null)
            {
                return _reader.IsDBNull(i);
            }
            if (_dataTable != null)
            {
                return _dataTable.Rows[_position].IsNull(i);
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Will check to see if the underlying reader or datatable value for the column is not set.
        /// </summary>
        /// <param name="columnName">The name of the column in the current row.</param>
        /// <returns>True if the value is null.</returns>
        public bool IsDBNull(string columnName)
        {
            return IsDBNull(GetOrdinal(columnName));
        }
        /// <summary>
        /// Will ask the underlying reader or cached datatable for the string value of the required column.
        /// </summary>
        /// <param name="i">The index of the column to get the string value of.</param>
        /// <returns>The value of the column Specified.</returns>
        public string GetString(int i)
        {
            if (_reader != null)
            {
                return _reader.GetString(i);
            }
            if (_dataTable != null)
            {
                return _dataTable.Rows[_position][i].ToString();
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performas the same function as the one parameter version of this method, but will
        ///  also check for a null column.  This method will return the valueIfNull string instead
        ///  of the null value from the datatable or reader.
        /// </summary>
        /// <param name="i">The index of the column to get the string value of.</param>
        /// <param name="valueIfNull">The string to use if the column is null.</param>
        /// <returns>The column value or valueIfNull.</returns>
        public string GetString(int i, string valueIfNull)
        {
            if (IsDBNull(i))
            {
                return valueIfNull;
            }
            return GetString(i);
        }
        /// <summary>
        /// Will get the string representation of the column value selected.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The column value.</returns>
        public string GetString(string columnName)
        {
            int i = GetOrdinal(columnName);
            if (IsDBNull(i))
            {
                return null;
            }
            return GetString(i);
        }
        /// <summary>
        /// Will get the byte value of the column in the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to retrieve the value from.</param>
        /// <returns>The value of the column.</returns>
        public byte GetByte(int i)
        {
            if (_reader != null)
            {
                return _reader.GetByte(i);
            }
            if (_dataTable != null)
            {
                return byte.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Will return the passed in value if the column is null.
        /// </summary>
        /// <param name="i">The index of the column to retrieve the byte value from.</param>
        /// <param name="valueIfNull">The byte value to return if the column is null.</param>
        /// <returns>The byte value of the column.</returns>
        public byte GetByte(int i, byte valueIfNull)
        {
            if (IsDBNull(i))
            {
                return valueIfNull;
            }
            return GetByte(i);
        }
        /// <summary>
        /// Retrieves the byte value of the column selected.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve the byte value from.</param>
        /// <returns>The value of the column selected.</returns>
        public byte GetByte(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetByte(i);
        }
        /// <summary>
        /// Retrieves the byte value of the required column.  Also allows for a default value to be
        /// returned if the column is null.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The byte value of the colummn or the default.</returns>
        public byte GetByte(string columnName, byte valueIfNull)
        {
            int i = GetOrdinal(columnName);
            return GetByte(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetByte
        /// </summary>
        /// <param name="i">The index of the column to retrieve the value for.</param>
        /// <returns>The byte value of the column.</returns>
        public byte GetTinyInt(int i)
        {
            return GetByte(i);
        }
        /// <summary>
        /// Performs the same function as GetByte
        /// </summary>
        /// <param name="i">The index of the column to retrieve the value for.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The byte value of the column.</returns>
        public byte GetTinyInt(int i, byte valueIfNull)
        {
            return GetByte(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetByte
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve the byte value from.</param>
        /// <returns>The byte value of the column.</returns>
        public byte GetTinyInt(string columnName)
        {
            return GetByte(columnName);
        }
        /// <summary>
        /// Performs the same function as GetByte
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve the byte value from.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The byte value of the column specified.</returns>
        public byte GetTinyInt(string columnName, byte valueIfNull)
        {
            return GetByte(columnName, valueIfNull);
        }
        /// <summary>
        /// Gets the Int16 value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to retrieve the value from.</param>
        /// <returns>The Int16 value of the Column</returns>
        public short GetInt16(int i)
        {
            if (_reader != null)
            {
                return _reader.GetInt16(i);
            }
            if (_dataTable != null)
            {
                return short.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as GetInt16
        /// </summary>
        /// <param name="i">The index of the column to retrieve the value from.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The Int16 value.</returns>
        public short GetInt16(int i, short valueIfNull)
        {
            if (IsDBNull(i))
            {
                return valueIfNull;
            }
            return GetInt16(i);
        }
        /// <summary>
        /// Performs the same function as GetInt16
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The Int16 value of the column.</returns>
        public short GetInt16(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetInt16(i);
        }
        /// <summary>
        /// Performs the same function as GetInt16
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The Int16 value of the column or the default.</returns>
        public short GetInt16(string columnName, short valueIfNull)
        {
            int i = GetOrdinal(columnName);
            return GetInt16(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetINt32
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <returns>The integer value.</returns>
        public int GetInt(int i)
        {
            return GetInt32(i);
        }
        /// <summary>
        /// Performs the same function as GetInt
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <param name="valueIfNull">The default value to return if the column is null.</param>
        /// <returns>The integer value.</returns>
        public int GetInt(int i, int valueIfNull)
        {
            return GetInt32(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetInt
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve the value from.</param>
        /// <param name="valueIfNull">The value to return if the column is null.</param>
        /// <returns>The integer value of the column.</returns>
        public int GetInt(string columnName, int valueIfNull)
        {
            return GetInt32(columnName, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetInt.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The integer value of the column.</returns>
        public int GetInt(string columnName)
        {
            return GetInt32(columnName);
        }
        /// <summary>
        /// Performs the same function as GetInt16
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <returns>The short value of the column.</returns>
        public short GetShort(int i)
        {
            return GetInt16(i);
        }
        /// <summary>
        /// Performs the same function as GetShort
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the specified column is null.</param>
        /// <returns>The short value of the column or the default.</returns>
        public short GetShort(string columnName, short valueIfNull)
        {
            return GetInt16(columnName, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetShort
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the specified column is null.</param>
        /// <returns>The short value of the column or the default.</returns>
        public short GetShort(int i, short valueIfNull)
        {
            return GetInt16(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetShort
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The short value of the column.</returns>
        public short GetShort(string columnName)
        {
            return GetInt16(columnName);
        }
        /// <summary>
        /// Gets the Int32 value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to get the value for.</param>
        /// <returns>The Int32 value of the currently selected record.</returns>
        public int GetInt32(int i)
        {
            if (_reader != null)
            {
                return _reader.GetInt32(i);
            }
            if (_dataTable != null)
            {
                return int.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as the one parameter version of GetInt32.  This version the
        /// ability to specifiy a default value in the event that the columns value is null.
        /// </summary>
        /// <param name="i">The index of the column to get the value for.</param>
        /// <param name="valueIfNull">The value to return if the record is null.</param>
        /// <returns>The integer value or valueIfNull.</returns>
        public int GetInt32(int i, int valueIfNull)
        {
            if (IsDBNull(i))
            {
                return valueIfNull;
            }
            return GetInt32(i);
        }
        /// <summary>
        /// Performs the same function as the one parameter version of GetInt32.  This version allows
        /// for the column to specified instead of the index.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The integer value of the column.</returns>
        public int GetInt32(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetInt32(i);
        }
        /// <summary>
        /// Performs the same function as the three part version of GetInt is in regards to allowing for a default valeu to specified
        /// to use if the returned value is null.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to use if the columnName values is null.</param>
        /// <returns>The integer value or valueIfNull.</returns>
        public int GetInt32(string columnName, int valueIfNull)
        {
            int i = GetOrdinal(columnName);
            return GetInt32(i, valueIfNull);
        }
        /// <summary>
        /// Gets the Int64 value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to get the value for.</param>
        /// <returns>The Int64 value of the specifed column.</returns>
        public long GetInt64(int i)
        {
            if (_reader != null)
            {
                return _reader.GetInt64(i);
            }
            if (_dataTable != null)
            {
                return long.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as the one parameter version of GetInt64.  This version allows
        /// for the column to specified instead of the index.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The Int64 value of the specified column.</returns>
        public long GetInt64(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetInt64(i);
        }
        /// <summary>
        /// Performs the same function as GetInt64.  This version of the functions allows
        /// for the value to default to the valueIfNull value if the specified column
        /// is null.
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the specifed column is null.</param>
        /// <returns>The long value or valueIfNull.</returns>
        public long GetLong(int i, long valueIfNull)
        {
            if (!IsDBNull(i))
            {
                return GetInt64(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Performs the same function as GetInt64.
        /// </summary>
        /// <param name="i">The index of the column to retrieve</param>
        /// <returns>The long value of the specified column.</returns>
        public long GetLong(int i)
        {
            return GetInt64(i);
        }
        /// <summary>
        /// Performs the same function as GetInt64 except allows for a default
        /// value to be used if the column is null.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the specifed column is null.</param>
        /// <returns>The long value of the specfied column or the default.</returns>
        public long GetLong(string columnName, long valueIfNull)
        {
            int i = GetOrdinal(columnName);
            return GetLong(i, valueIfNull);
        }
        /// <summary>
        /// Performs the same function as GetInt64
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve</param>
        /// <returns>The long value of the specified column</returns>
        public long GetLong(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetLong(i);
        }
        /// <summary>
        /// Will get the binary or boolean value of the column specified.
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <returns>The value of the specifed column.</returns>
        public bool GetBit(int i)
        {
            if (_reader != null)
            {
                return _reader.GetBoolean(i);
            }
            if (_dataTable != null)
            {
                return bool.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as the one parameter version of GetBit.  In this version
        /// if a column is found to be null, the passed in value is returned instead.
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the speciifed column is null.</param>
        /// <returns>The value of the specified column or valueIfNull</returns>
        public bool GetBit(int i, bool valueIfNull)
        {
            if (!IsDBNull(i))
            {
                return GetBit(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Performs the same function as GetBit.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The value of the specifed column.</returns>
        public bool GetBit(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetBit(i);
        }
        /// <summary>
        /// Performs the same function as the one parameter version of GetBit.  In this version
        /// if a column is found to be null, the passed in value is returned instead.
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The value to return if the speciifed column is null.</param>
        /// <returns>The value of the column or valueIfNull</returns>
        public bool GetBit(string columnName, bool valueIfNull)
        {
            int i = GetOrdinal(columnName);
            if (!IsDBNull(i))
            {
                return GetBit(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Gets the DateTime value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <returns>The date value of the column.</returns>
        public DateTime GetDateTime(int i)
        {
            if (_reader != null)
            {
                return _reader.GetDateTime(i);
            }
            if (_dataTable != null)
            {
                return Convert.ToDateTime(_dataTable.Rows[_position][i]);
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        ///<summary>Performs the same operation as the one paramater version of the method.  This version also includes the ability to default the column value if it is null.</summary>
        /// <param name="i">The index of the column to retrieve.</param>
        /// <param name="valueIfNull">The date value type to return if the column is null.</param>
        /// <returns>The date value of the column or the default.</returns>
        public DateTime GetDateTime(int i, DateTime valueIfNull)
        {
            if (!IsDBNull(i))
            {
                return GetDateTime(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Performs the same function as GetDateTime
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <returns>The date value of the column.</returns>
        public DateTime GetDateTime(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetDateTime(i);
        }
        /// <summary>Performs the same operation as the one paramater version of the method.  This version also includes the ability to default the column value if it is null.</summary>
        /// <param name="columnName">The name of the column to retrieve.</param>
        /// <param name="valueIfNull">The date value type to return if the column is null.</param>
        /// <returns>The DateTime of the column.</returns>
        public DateTime GetDateTime(string columnName, DateTime valueIfNull)
        {
            int i = GetOrdinal(columnName);
            if (!IsDBNull(i))
            {
                return GetDateTime(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Gets the decimal value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to retrieve</param>
        /// <returns>The decimal value of the column</returns>
        public decimal GetDecimal(int i)
        {
            if (_reader != null)
            {
                return _reader.GetDecimal(i);
            }
            if (_dataTable != null)
            {
                return decimal.Parse(_dataTable.Rows[_position][i].ToString());
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as GetDecimal
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve</param>
        /// <returns>The decimal value of the column</returns>
        public decimal GetDecimal(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetDecimal(i);
        }
        /// <summary>Returns a NullableDateTime object containing the timestamp of the specified column.</summary>
        /// <param name="i">The result set column index of a Date object.</param>
        /// <returns>A NullablDateTime object representing the specified 
        /// column.<seealso cref="Beldavia.NullableDateTime" /></returns>
        public NullableDateTime GetNullableDateTime(int i)
        {
            if (IsDBNull(i)) { return new NullableDateTime(); }
            return new NullableDateTime(GetDateTime(i));
        }
        /// <summary>Returns a NullableDateTime object containing the timestamp of the specified column.</summary>
        /// <param name="columnName">The result set column name of a Date time object.</param>
        /// <returns>A NullablDateTime object representing the specified 
        /// column.<seealso cref="Beldavia.NullableDateTime" /></returns>
        public NullableDateTime GetNullableDateTime(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetNullableDateTime(i);
        }
        /// <summary>
        /// Performs the same function as GetDouble
        /// </summary>
        /// <param name="i">The index of the column to retrieve</param>
        /// <param name="valueIfNull">The value to return if the column is null</param>
        /// <returns>The double value of the column</returns>
        public double GetDouble(int i, double valueIfNull)
        {
            if (!IsDBNull(i))
            {
                return GetDouble(i);
            }
            return valueIfNull;
        }
        /// <summary>
        /// Gets the double value of the underlying reader or cached datatable.
        /// </summary>
        /// <param name="i">The index of the column to retrieve</param>
        /// <returns>The double value of the column</returns>
        public double GetDouble(int i)
        {
            if (_reader != null)
            {
                return _reader.GetDouble(i);
            }
            if (_dataTable != null)
            {
                return Convert.ToDouble(_dataTable.Rows[_position][i]);
            }
            throw new ArgumentException("Can't perform action on an uninitialized SqlUtil!");
        }
        /// <summary>
        /// Performs the same function as GetDouble
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve</param>
        /// <returns>The double value of the column</returns>
        public double GetDouble(string columnName)
        {
            int i = GetOrdinal(columnName);
            return GetDouble(i);
        }
        /// <summary>
        /// Performs the same function as GetDouble
        /// </summary>
        /// <param name="columnName">The name of the column to retrieve</param>
        /// <param name="valueIfNull">The value to return if the column is null</param>
        /// <returns>The double value of the column</returns>
        public double GetDouble(string columnName, double valueIfNull)
        {
            int i = GetOrdinal(columnName);
            if (!IsDBNull(i))
            {
                return GetDouble(i);
            }
            return valueIfNull;
        }

        /// <summary>
        /// Escapes single quotes in the passed in text so it can be used in a SQL string literal.
        /// </summary>
        /// <param name="text">The text to encode.</param>
        /// <returns>The encoded text, or null if the text is null.</returns>
        public static string SqlEncode(string text)
        {
            if (text == null)
            {
                return null;
            }
            Regex quote = new Regex("'", RegexOptions.IgnoreCase);
            return quote.Replace(text, "''");
        }

        /// <summary>
        /// Encodes the passed in text and surrounds it with single quotes.
        /// </summary>
        /// <param name="text">The text to quote.</param>
        /// <returns>The quoted SQL string literal.</returns>
        public static string SqlQuote(string text)
        {
            return "'" + SqlEncode(text) + "'";
        }

        /// <summary>
        /// Creates a SQL string representation of passed in date.
        /// </summary>
        /// <param name="date">The date to encode.</param>
        /// <param name="includeTime">True if the SQL will include the time as part of the SQL.</param>
        /// <returns>A string converting the passed in date.</returns>
        public static string SqlEncodeDateTime(DateTime date, bool includeTime)
        {
            string sqlDate;
            if (includeTime)
            {
                sqlDate = "CONVERT(datetime,'" + date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "',121)";
            }
            else
            {
                sqlDate = "CONVERT(datetime,'" + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "',112)";
            }
            return sqlDate;
        }

        /// <summary>
        /// Given the text of a SQL-Script this method will run it againt
        /// the passed in connection object.  Failed batches are retried as long
        /// as some batches succeed; if a whole run fails, an ApplicationException
        /// describing the section and the failing query is thrown.
        /// </summary>
        /// <param name="con">The connection object to use.</param>
        /// <param name="batch">The text of the SQL-Script.</param>
        /// <param name="sectionDescription">The Section description.</param>
        /// <returns>True if the script was executed successfully.</returns>
        public static bool RunBatchScript(DbConnection con, string batch, string sectionDescription)
        {
            // Remove comments
            batch = Regex.Replace(batch, @"\/\*.*?\*\/", "", RegexOptions.Singleline);

            // Commands are separated by GO in a single line, with one or more whitespace.
            // This pattern tries to find GO batch separator at the end of line, prevents replacing of
            // "GO" tokens in the middle of query
            batch = Regex.Replace(batch, @"[\012\015\s]+GO[\012\015\s]+(:?GO[\012\015\s]+)+", Environment.NewLine + "GO" + Environment.NewLine, RegexOptions.Singleline);

            bool success = false;

            // "GO" token for batch separator pattern. It is should be in the separate line, with any number of whitespace at the beginning, at the end,
            // and any number of lines before and after 

            //  Split query by tokens
            string[] queryBatch = Regex.Split(batch, @"[\012\015]+\s*GO\s*[\012\015]+");
            bool exitOnException = true;  //  We want to exit if we can batch the script on the first read

            try
            {
                con.Open();

                do
                {
                    ArrayList errorQueries = new ArrayList();

                    for (int i = 0; i < queryBatch.Length; i++)
                    {
                        string sql = queryBatch[i].Trim();

                        if (sql.Length > 0)
                        {
                            try
                            {
                                DbCommand cmd = con.CreateCommand();
                                cmd.CommandText = queryBatch[i];
                                
                                cmd.ExecuteNonQuery();
                            }
                            catch (DbException e)
                            {
                                if (exitOnException)
                                {
                                    errorQueries.Add(queryBatch[i]);
                                }
                                else
                                {
                                    throw new ApplicationException("Section: " + sectionDescription +
                                                                   Environment.NewLine +
                                                                   "Query:" +
                                                                   Environment.NewLine +
                                                                   sql + Environment.NewLine +
                                                                   e.Message, e);
                                }
                            }

                        }
                    }

                    //  Check to see if we have any failed batches
                    if (errorQueries.Count == 0)
                    {
                        break; //  Success!
                    }
                    else
                    {
                        if (errorQueries.Count == queryBatch.Length)
                        {
                            //  We didn't have any success at all, so throw an exception now (do it the next time around)
                            exitOnException = false;
                        }
                        else
                        {
                            queryBatch = (string[])errorQueries.ToArray(typeof(string));   //  Copy the failed queries back in and try one more time
                        }
                    }
                } while (queryBatch.Length > 0);

                success = true;
            }
            finally
            {
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// Will attempt to run the installation script.  The intallation script is a SQL-Script which will create a new
        /// database with needed tables and information.  The passed in connection object will be used during the execution 
	    /// of the script.  The connection object provided is expected to be a "database level" connection.
        /// </summary>
        /// <param name="con">The connection object to use.</param>
        /// <param name="baseFolder">The path to the installation script file.</param>
        /// <returns>True if the script was able to be ran successfully</returns>
        public static bool RunInstallationScript(DbConnection con, DirectoryInfo baseFolder)
        {
            bool result = false;

            if (!baseFolder.Exists)
            {
                return true;
            }

            string preScript = "";
            string mainScript = "";
            string postScript = "";
            string tempPre;
            string tempMain;
            string tempPost;

            foreach (FileInfo file in baseFolder.GetFiles("*.sql"))
            {
                StreamReader reader = file.OpenText();
                string script = reader.ReadToEnd();
                reader.Close();
                SplitSqlScriptIntoParts(script, out tempPre, out tempMain, out tempPost);

                if (tempPre.Length > 0)
                {
                    preScript += tempPre + Environment.NewLine + "GO" + Environment.NewLine;
                }
                if (tempMain.Length > 0)
                {
                    mainScript += tempMain + Environment.NewLine + "GO" + Environment.NewLine;
                }
                if (tempPost.Length > 0)
                {
                    postScript += tempPost + Environment.NewLine + "GO" + Environment.NewLine;
                }
            }
            //**************************************
            //Procedures
            //**************************************
            DirectoryInfo procedures = new DirectoryInfo(baseFolder + "/procedures");
            if (procedures.Exists)
            {
                foreach (FileInfo procedureFile in procedures.GetFiles("*.sql"))
                {
                    StreamReader reader = procedureFile.OpenText();
                    string script = reader.ReadToEnd();
                    reader.Close();
                    SplitSqlScriptIntoParts(script, out tempPre, out tempMain, out tempPost);

                    if (tempPre.Length > 0)
                    {
                        preScript += tempPre + Environment.NewLine + "GO" + Environment.NewLine;
                    }
                    if (tempMain.Length > 0)
                    {
                        mainScript += tempMain + Environment.NewLine + "GO" + Environment.NewLine;
                    }
                    if (tempPost.Length > 0)
                    {
                        postScript += tempPost + Environment.NewLine + "GO" + Environment.NewLine;
                    }
                }
            }
            //**************************************
            //Tables
            //**************************************
            DirectoryInfo tables = new DirectoryInfo(baseFolder + "/tables");
            if (tables.Exists)
            {
                foreach (FileInfo tableFile in tables.GetFiles("*.sql"))
                {
                    StreamReader reader = tableFile.OpenText();
                    string script = reader.ReadToEnd();
                    reader.Close();
                    SplitSqlScriptIntoParts(script, out tempPre, out tempMain, out tempPost);

                    if (tempPre.Length > 0)
                    {
                        preScript += tempPre + Environment.NewLine + "GO" + Environment.NewLine;
                    }
                    if (tempMain.Length > 0)
                    {
                        mainScript = tempMain + Environment.NewLine + "GO" + Environment.NewLine + mainScript;
                    }
                    if (tempPost.Length > 0)
                    {
                        postScript += tempPost + Environment.NewLine + "GO" + Environment.NewLine;
                    }
                }
            }
            if (RunBatchScript(con, preScript, "Pre installation") &&
                RunBatchScript(con, mainScript, "Main installation") &&
                RunBatchScript(con, postScript, "Post installation"))
            {
                result = true;
            }
			return result;
		}

		/// <summary>
		/// Will attempt to split an installation script into parts.  This
		/// script will return the installation script, minus the pre and post installation
		/// sections which will be searched for and removed if found.
		/// </summary>
		/// <param name="script">
		/// The installation script to search.
		/// </param>
		/// <param name="preScript">
		/// The text of the pre installation script.
		/// </param>
		/// <param name="mainScript">
		/// The text of the main installation script.
		/// </param>
		/// <param name="postScript">
		/// The text of the post installation script.
		/// </param>
        private static void SplitSqlScriptIntoParts(string script, out string preScript, out string mainScript, out string postScript)
        {
            script = StringUtil.FindText(script, SQLSCRIPT_PRE_BEGIN, SQLSCRIPT_PRE_END, true, out preScript);
            script = StringUtil.FindText(script, SQLSCRIPT_POST_BEGIN, SQLSCRIPT_POST_END, true, out postScript);
            mainScript = script;
        }

        /// <summary>
        /// Will attempt to execute the passed in SQL against the passed in connection object, this method will 
	    /// then expect an integer value to be returned and will parse the results.  If anything other than a integer
        /// will be retrieved an exception is expected.
        /// </summary>
        /// <param name="sql">The SQL-Statement to execute</param>
        /// <param name="con">The connection object to use during execution</param>
        /// <returns>The result of the a scalar query as an integer</returns>
        public static int GetScalarIntValue(string sql, SqlConnection con)
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            return GetScalarIntValue(cmd);
        }
        /// <summary>
        /// Will attempt to execute the passed in command.  The connection object of the command will be opened
        /// if not already opened and executed.  If anything other than an integer was returned this method will
        /// also throw an exception.
        /// </summary>
        /// <param name="cmd">The command object to use for the query.</param>
        /// <returns>The result of the a scalar query as an integer</returns>
        public static int GetScalarIntValue(SqlCommand cmd)
        {
            bool closeConn = false;
            try
            {
                if (cmd.Connection.State == ConnectionState.Closed)
                {
                    cmd.Connection.Open();
                    closeConn = true;
                }

                object o = cmd.ExecuteScalar();
                return int.Parse(o.ToString());
            }
            finally
            {
                if (closeConn)
                {
                    cmd.Connection.Close();
                }
            }
        }
        /// <summary>
        /// Will execute the specifed SQL Command with the non query method (DELETE / INSERT / UPDATE, etc)
        /// </summary>
        /// <param name="cmd">The command object whos connection should be opened and executed.</param>
        /// <returns>The results of the Execute command.</returns>
        public static int ExecuteNonQuery(SqlCommand cmd)
        {
            bool closeConn = false;
            try
            {
                if (cmd.Connection.State == ConnectionState.Closed)
                {
                    cmd.Connection.Open();
                    closeConn = true;
                }
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                if (closeConn)
                {
                    cmd.Connection.Close();
                }
            }
        }
        /// <summary>
        /// Construct a new SqlUtil object with the specified query.
        /// This method will look at the connection string for the string SQLOLEDB,
        /// if it is not found a SqlClient version will be used.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="connectionString">The connection string to use.</param>
        /// <returns>The cached SqlUtil object.</returns>
        public static SqlUtil ExecuteQuery(string query, string connectionString)
        {
            if (connectionString.ToLower().IndexOf("sqloledb") > -1)
            {
                OleDbConnection ole = new OleDbConnection(connectionString);
                return new SqlUtil(query, ole, true);
            }
            else
            {
                SqlConnection sql = new SqlConnection(connectionString);
                return new SqlUtil(query, sql, true);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Handles internal cleanup through the dispose pattern.
        /// Properly closes the connection and reader objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual cleanup and garbage collection.
        /// </summary>
        /// <param name="disposing">True if the method was called from the Dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_reader != null)
                    {
                        _reader.Close();
                    }
                    if (_con != null)
                    {
                        _con.Dispose();
                    }
                    if (_dataSet != null)
                    {
                        _dataSet.Dispose();
                    }
                    if (_dataTable != null)
                    {
                        _dataTable.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        #endregion
    }
}
