// Stands in for SQL Server in the tests: the System.Data.SqlClient classes that the project calls, running
// T-SQL on the SQLite database file that the connection string's Data Source names.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string message) : base(message) { }
    }

    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        /// <summary>
        /// Write-only in this stub, and Open never reads the timeout; the real builder also has a
        /// getter.
        /// </summary>
        public int ConnectTimeout { set => this["Connect Timeout"] = value; }
    }

    // Derived from the Db* classes as the real ones are: compiled callers reach Open, ExecuteNonQuery and the like through them.
    public sealed class SqlConnection : DbConnection
    {
        internal Session Session;

        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get; set; }
        public override string DataSource => new SqlConnectionStringBuilder(ConnectionString).TryGetValue("Data Source", out object ds) ? ds.ToString() : "";

        public override void Open()
        {
            if (Session != null) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            var b = new SqlConnectionStringBuilder(ConnectionString);
            string file = DataSource;
            // The Data Source must be a rooted file path in an existing folder; the real class
            // takes a server name and connects to it over the network.
            if (!Path.IsPathRooted(file) || !Directory.Exists(Path.GetDirectoryName(file)))
                throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible.");
            string name = b.TryGetValue("Initial Catalog", out object ic) ? ic.ToString() : Path.GetFileNameWithoutExtension(file);
            Session = new Session(file, name);
        }

        public override void Close()
        {
            Session?.Dispose();
            Session = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        // DbConnection members the project does not use.
        public override string Database => throw new NotSupportedException();
        public override string ServerVersion => throw new NotSupportedException();
        /// <summary>
        /// State throws here, whereas the real connection reports Open or Closed.
        /// </summary>
        public override ConnectionState State => throw new NotSupportedException();
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => throw new NotSupportedException();
    }

    /// <summary>
    /// This is a plain holder with internal fields, unlike the real SqlParameter, which derives
    /// from DbParameter and exposes ParameterName and Value as public properties.
    /// </summary>
    public sealed class SqlParameter
    {
        internal string ParameterName;
        internal object Value;
    }

    /// <summary>
    /// Only AddWithValue is offered; the real collection derives from DbParameterCollection and
    /// also has Add, indexers and removal.
    /// </summary>
    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> List = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqlParameter { ParameterName = parameterName, Value = value };
            List.Add(p);
            return p;
        }
    }

    public sealed class SqlCommand : DbCommand
    {
        SqlConnection connection;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never read, and 0 by default, whereas the real command defaults to 30 seconds
        /// and times out.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// Never passed to the session, so StoredProcedure does not make the text run as a
        /// procedure, as it does in the real command.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlParameterCollection Parameters { get; } = new SqlParameterCollection();
        protected override DbConnection DbConnection { get => connection; set => connection = (SqlConnection)value; }
        /// <summary>
        /// Reaching the parameters through DbCommand.Parameters throws here, whereas the real
        /// command returns the same collection as Parameters.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction DbTransaction { get; set; }

        Session Run()
        {
            var session = connection?.Session ?? throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            session.Execute(CommandText ?? "", Parameters.List.Select(p => new KeyValuePair<string, object>(p.ParameterName, p.Value)));
            return session;
        }

        public new SqlDataReader ExecuteReader() => new SqlDataReader(Run().Results);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader();

        public override int ExecuteNonQuery()
        {
            var s = Run();
            return s.Counted ? (int)s.RowsAffected : -1;
        }

        public override object ExecuteScalar()
        {
            var results = Run().Results;
            if (results.Count == 0 || results[0].Rows.Count == 0) return null;
            return Values.ToClr(results[0].Rows[0][0], results[0].Cols[0].Type);
        }

        public override void Cancel() => throw new NotSupportedException();
        public override void Prepare() => throw new NotSupportedException();
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();
    }

    public sealed class SqlDataReader : DbDataReader
    {
        sealed class Set { public string[] Names; public Type[] Types; public TypeSpec[] Specs; public List<object[]> Rows; }

        readonly List<Set> sets;
        int set, row = -1;
        bool closed;

        internal SqlDataReader(List<RawResult> results)
        {
            sets = results.Select(r => new Set
            {
                Names = r.Cols.Select(c => c.Name).ToArray(),
                Types = r.Cols.Select(c => Values.ClrType(c.Type)).ToArray(),
                Specs = r.Cols.Select(c => c.Type).ToArray(),
                Rows = r.Rows.Select(v => v.Select((x, i) => Values.ToClr(x, r.Cols[i].Type)).ToArray()).ToList(),
            }).ToList();
        }

        Set Current => set < sets.Count ? sets[set] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");
        object[] CurrentRow => row >= 0 && row < Current.Rows.Count ? Current.Rows[row] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

        public override int FieldCount => set < sets.Count ? sets[set].Names.Length : 0;
        public override bool IsClosed => closed;

        public override bool Read()
        {
            // Read on a closed reader returns false here; the real reader throws
            // InvalidOperationException.
            if (closed || set >= sets.Count) return false;
            if (row < Current.Rows.Count) row++;
            return row < Current.Rows.Count;
        }

        public override bool NextResult()
        {
            if (closed || set >= sets.Count) return false;
            set++;
            row = -1;
            return set < sets.Count;
        }

        public override void Close() => closed = true;

        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.Specs[ordinal]?.Name ?? "nvarchar";

        public override int GetOrdinal(string name)
        {
            int i = Array.FindIndex(Current.Names, n => n == name);
            if (i < 0) i = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException(name);
        }

        public override object GetValue(int ordinal) => CurrentRow[ordinal];
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(CurrentRow, values, n);
            return n;
        }
        public override bool IsDBNull(int ordinal) => CurrentRow[ordinal] is DBNull;

        T Get<T>(int ordinal)
        {
            object v = CurrentRow[ordinal];
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            return (T)v;
        }

        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);

        // The window binds a chart to a reader (DataBindTable), which reads it as records.
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        // DbDataReader members the project does not use.
        public override bool HasRows => throw new NotSupportedException();
        public override int RecordsAffected => throw new NotSupportedException();
        public override int Depth => throw new NotSupportedException();
        public override object this[int ordinal] => throw new NotSupportedException();
        public override object this[string name] => throw new NotSupportedException();
        public override byte GetByte(int ordinal) => throw new NotSupportedException();
        public override char GetChar(int ordinal) => throw new NotSupportedException();
        public override decimal GetDecimal(int ordinal) => throw new NotSupportedException();
        public override double GetDouble(int ordinal) => throw new NotSupportedException();
        public override float GetFloat(int ordinal) => throw new NotSupportedException();
        public override Guid GetGuid(int ordinal) => throw new NotSupportedException();
        public override short GetInt16(int ordinal) => throw new NotSupportedException();
        public override long GetInt64(int ordinal) => throw new NotSupportedException();
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

        public override DataTable GetSchemaTable()
        {
            if (set >= sets.Count) return null;
            var t = new DataTable("SchemaTable");
            t.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            t.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            t.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            t.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            t.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            t.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            foreach (string flag in new[] { SchemaTableColumn.AllowDBNull, SchemaTableColumn.IsKey, SchemaTableColumn.IsUnique, SchemaTableColumn.IsLong,
                SchemaTableColumn.IsAliased, SchemaTableColumn.IsExpression, SchemaTableOptionalColumn.IsReadOnly, SchemaTableOptionalColumn.IsRowVersion,
                SchemaTableOptionalColumn.IsAutoIncrement, SchemaTableOptionalColumn.IsHidden })
                t.Columns.Add(flag, typeof(bool));
            foreach (string name in new[] { SchemaTableColumn.BaseColumnName, SchemaTableColumn.BaseSchemaName, SchemaTableColumn.BaseTableName,
                SchemaTableOptionalColumn.BaseCatalogName, SchemaTableOptionalColumn.BaseServerName })
                t.Columns.Add(name, typeof(string));
            // Every column is reported as nullable with size -1, no precision, scale or base
            // names, and every other flag false; the real reader fills these from server metadata.
            for (int i = 0; i < FieldCount; i++)
                t.Rows.Add(GetName(i), i, -1, DBNull.Value, DBNull.Value, GetFieldType(i), true, false, false, false, false, false, false, false, false, false);
            return t;
        }
    }

    public sealed class SqlBulkCopy : IDisposable
    {
        readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection) { this.connection = connection; }

        public string DestinationTableName { get; set; }

        public void WriteToServer(DataTable table)
        {
            var session = connection.Session ?? throw new InvalidOperationException("WriteToServer requires an open and available Connection.");
            session.BulkInsert(DestinationTableName, table);
        }

        public void Dispose() { }
    }
}
