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
        public SqlConnectionStringBuilder() { }
        public SqlConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public int ConnectTimeout
        {
            get => TryGetValue("Connect Timeout", out object v) ? Convert.ToInt32(v) : 15;
            set => this["Connect Timeout"] = value;
        }
    }

    // Derived from the Db* classes as the real ones are: compiled callers reach Open, ExecuteNonQuery and the like through them.
    public sealed class SqlConnection : DbConnection
    {
        string connectionString;
        internal Session Session;

        public SqlConnection(string connectionString) { this.connectionString = connectionString; }

        public override string ConnectionString { get => connectionString; set => connectionString = value; }
        public override string Database => Session?.DbName;
        public override string DataSource => new SqlConnectionStringBuilder(connectionString).TryGetValue("Data Source", out object ds) ? ds.ToString() : "";
        public override string ServerVersion => "15.00.0000";
        public override ConnectionState State => Session != null ? ConnectionState.Open : ConnectionState.Closed;

        public override void Open()
        {
            if (Session != null) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            var b = new SqlConnectionStringBuilder(connectionString);
            string file = DataSource;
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

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new SqlCommand(null, this);
    }

    public sealed class SqlParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class SqlParameterCollection : IEnumerable<SqlParameter>
    {
        readonly List<SqlParameter> list = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqlParameter { ParameterName = parameterName, Value = value };
            list.Add(p);
            return p;
        }

        public IEnumerator<SqlParameter> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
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
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlParameterCollection Parameters { get; } = new SqlParameterCollection();
        protected override DbConnection DbConnection { get => connection; set => connection = (SqlConnection)value; }
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction DbTransaction { get; set; }

        Session Run()
        {
            var session = connection?.Session ?? throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            session.Execute(CommandText ?? "", Parameters.Select(p => new KeyValuePair<string, object>(p.ParameterName, p.Value)));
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

        public override void Cancel() { }
        public override void Prepare() { }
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
        public override bool HasRows => set < sets.Count && sets[set].Rows.Count > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected => -1;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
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
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        public override char GetChar(int ordinal) => Get<char>(ordinal);
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] b = Get<byte[]>(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = Get<string>(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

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
            var parts = Lexer.Tokenize(DestinationTableName ?? "").Where(t => t.Kind == Tok.Ident).Select(t => t.Text).ToList();
            if (parts.Count == 0) throw new InvalidOperationException("The DestinationTableName property must be set before calling this method.");
            session.BulkInsert(Parser.NormalizeName(parts), table);
        }

        public void Dispose() { }
    }
}
