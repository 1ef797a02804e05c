/*
 * Every public method opens its connection through OpenConnection, which copies the stored
 * connection string and replaces its connect timeout with connTimeout. All but ExecuteSqlBulkCopy
 * also go through Run, which times the call, gives a new command the cmdTimeout, and disposes the
 * command and connection before it returns. Reader methods fill locals inside the lambda and copy
 * them to their out parameters only after Run returns, because a lambda cannot capture an out
 * parameter. The first-column readers share ReadFirstColumn, and the scalar helpers add defaults
 * on top of ExecuteScalarSystemObject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;

namespace NorvoTro.SqlTools
{
    /// <summary>
    /// Runs SQL text against one database. Each call opens its own connection and returns the time
    /// it took (ExecuteReaderStringCollection returns the values instead); a failing command's
    /// SqlException reaches the caller, except in ExecuteSqlBulkCopy, which returns its message.
    /// </summary>
    public class TalkToSql
    {
        public string sqlConn { get; set; }
        public int connTimeout { get; set; }
        public int cmdTimeout { get; set; }

        /// <summary>
        /// Both timeouts are in seconds: 60 to connect and 300 for each command.
        /// </summary>
        public TalkToSql(string sqlConnection) : this(sqlConnection, 60, 300)
        {
        }

        public TalkToSql(string sqlConnection, int connectionTimeout, int commandTimeout)
        {
            sqlConn = sqlConnection;
            connTimeout = connectionTimeout;
            cmdTimeout = commandTimeout;
        }

        private SqlConnection OpenConnection()
        {
            // Any Connect Timeout already in sqlConn is overridden by connTimeout; every other
            // keyword is kept as given.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(sqlConn);
            builder.ConnectTimeout = connTimeout;
            SqlConnection conn = new SqlConnection(builder.ConnectionString);
            conn.Open();
            return conn;
        }

        private TimeSpan Run(string sqlQuery, Action<SqlCommand> action)
        {
            // The elapsed time is wall-clock time and includes opening and disposing the
            // connection, not just running the command.
            DateTime startProcessingTime = DateTime.Now;
            using (SqlConnection conn = OpenConnection())
            using (SqlCommand myCommand = new SqlCommand(sqlQuery, conn))
            {
                myCommand.CommandTimeout = cmdTimeout;
                // If the action throws, the using blocks still dispose the command and connection,
                // and the exception leaves Run without a TimeSpan.
                action(myCommand);
            }
            return (DateTime.Now - startProcessingTime);
        }

        public TimeSpan ExecuteNoReturn(string sqlQuery)
        {
            return Run(sqlQuery, cmd => cmd.ExecuteNonQuery());
        }

        public TimeSpan ExecuteAndReturnRowCount(string sqlQuery, out int rowCount)
        {
            int count = 0;
            // ExecuteNonQuery returns the rows affected by INSERT, UPDATE and DELETE, and -1 for
            // statements such as SELECT.
            TimeSpan elapsed = Run(sqlQuery, cmd => count = cmd.ExecuteNonQuery());
            rowCount = count;
            return elapsed;
        }

        public TimeSpan ExecuteReaderTable(string sqlQuery, out DataTable dataTable)
        {
            DataTable table = new DataTable();
            TimeSpan elapsed = Run(sqlQuery, cmd =>
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
            });
            dataTable = table;
            return elapsed;
        }

        public TimeSpan ExecuteReaderMultiTable(string sqlQuery, out DataSet dataSet)
        {
            DataSet set = new DataSet();
            TimeSpan elapsed = Run(sqlQuery, cmd =>
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // The loop ends only when Load closes the reader after the last result set, so
                    // a batch of two SELECTs yields two tables in order.
                    while (!reader.IsClosed)
                    {
                        DataTable table = new DataTable();
                        // Load moves the reader on to the next result set and closes it after the last.
                        table.Load(reader);
                        set.Tables.Add(table);
                    }
                }
            });
            dataSet = set;
            return elapsed;
        }

        private TimeSpan ReadFirstColumn(string sqlQuery, Action<object> addValue)
        {
            return Run(sqlQuery, cmd =>
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // DBNull becomes null here, so each caller's lambda can tell a NULL apart
                        // and substitute its defaultValue.
                        addValue(reader.IsDBNull(0) ? null : reader.GetValue(0));
                    }
                }
            });
        }

        public Collection<string> ExecuteReaderStringCollection(string sqlQuery, string defaultValue)
        {
            Collection<string> result = new Collection<string>();
            // The TimeSpan from ReadFirstColumn is dropped, so this is the one reader that returns
            // values instead of a time.
            ReadFirstColumn(sqlQuery, value => result.Add(value == null ? defaultValue : value.ToString()));
            return result;
        }

        public TimeSpan ExecuteReaderStringList(string sqlQuery, out List<string> results, string defaultValue)
        {
            List<string> list = new List<string>();
            TimeSpan elapsed = ReadFirstColumn(sqlQuery, value => list.Add(value == null ? defaultValue : value.ToString()));
            results = list;
            return elapsed;
        }

        public TimeSpan ExecuteReaderIntList(string sqlQuery, out List<int> results, int defaultValue)
        {
            List<int> list = new List<int>();
            // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5 gives
            // 2. It throws on a non-numeric string or on a value outside the Int32 range, and that
            // exception reaches the caller.
            TimeSpan elapsed = ReadFirstColumn(sqlQuery, value => list.Add(value == null ? defaultValue : Convert.ToInt32(value)));
            results = list;
            return elapsed;
        }

        public TimeSpan ExecuteScalarSystemObject(string sqlQuery, out object result)
        {
            object value = null;
            // ExecuteScalar reads the first column of the first row. It gives null when there are
            // no rows and DBNull.Value when that value is NULL.
            TimeSpan elapsed = Run(sqlQuery, cmd => value = cmd.ExecuteScalar());
            result = value;
            return elapsed;
        }

        public TimeSpan ExecuteScalarString(string sqlQuery, out string result, string defaultValue)
        {
            object value;
            TimeSpan elapsed = ExecuteScalarSystemObject(sqlQuery, out value);
            // Both the no-row case (null) and a NULL value (DBNull.Value) fall back to
            // defaultValue.
            result = (value == null || value == DBNull.Value) ? defaultValue : value.ToString();
            return elapsed;
        }

        public TimeSpan ExecuteScalarInt32(string sqlQuery, out int result, int defaultValue = 0)
        {
            object value;
            TimeSpan elapsed = ExecuteScalarSystemObject(sqlQuery, out value);
            // With the default argument, both no rows and a NULL value give 0.
            result = (value == null || value == DBNull.Value) ? defaultValue : Convert.ToInt32(value);
            return elapsed;
        }

        public TimeSpan ExecuteSqlBulkCopy(string destinationTable, DataTable dataTable, out string errorMessage)
        {
            // An empty message on return means the copy succeeded.
            errorMessage = "";
            DateTime startProcessingTime = DateTime.Now;
            try
            {
                using (SqlConnection conn = OpenConnection())
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = destinationTable;
                    // With no column mappings added, SqlBulkCopy matches source and destination
                    // columns by ordinal position, not by name.
                    bulkCopy.WriteToServer(dataTable);
                }
            }
            catch (Exception ex)
            {
                // Any exception is caught here, including a failure to open the connection, and
                // the elapsed time is still returned.
                errorMessage = ex.Message;
            }
            return (DateTime.Now - startProcessingTime);
        }
    }
}
