// Stands in for SQL Server in the tests: one connection's session. It runs T-SQL batches statement by
// statement (variables, control flow, cursors, procedures) and hands each query to SQLite as translated SQL.
// Tables, views and procedures are listed in tsql_objects, which sysobjects and sys.objects show.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class Variable { public TypeSpec Type; public object Value; }

    internal sealed class Frame
    {
        public readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>();
        public readonly List<string> TempTables = new List<string>();
    }

    internal sealed class RawResult { public List<OutCol> Cols; public List<object[]> Rows = new List<object[]>(); }

    internal sealed class Cursor { public Query Q; public List<object[]> Rows; public int Pos; }

    internal sealed class Session : IDisposable
    {
        readonly SqliteConnection db;
        public readonly string DbName;
        public List<RawResult> Results = new List<RawResult>();
        public long RowsAffected;
        public bool Counted;
        bool noCount;
        long fetchStatus = -1;
        readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<OutCol>> columns = new Dictionary<string, List<OutCol>>(StringComparer.OrdinalIgnoreCase);

        public Session(string file, string dbName)
        {
            DbName = dbName;
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            db.Open();
            Functions.Register(db);
            Run(@"PRAGMA foreign_keys = OFF;
CREATE TABLE IF NOT EXISTS tsql_objects (id integer PRIMARY KEY AUTOINCREMENT, name nvarchar(128) COLLATE NOCASE NOT NULL,
  type char(2) COLLATE NOCASE NOT NULL, crdate datetime NOT NULL, definition ntext, columns ntext);
CREATE TEMP TABLE tsql_rowcounts (object_id int, index_id int, rows bigint);", null);
            // These views give only the few columns listed in SystemViews, and sys.databases has
            // one row, for this catalog alone. SQL Server's catalog views carry many more columns,
            // and its sys.databases also lists master, tempdb, model and msdb.
            foreach (var (name, select, _) in SystemViews)
                Run("CREATE TEMP VIEW " + Translator.Q(name) + " AS " + select.Replace("@catalog", Translator.Literal(dbName))
                    .Replace("@cpus", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture))
                    .Replace("@memory", (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024).ToString(CultureInfo.InvariantCulture)), null);
        }

        readonly DateTime started = DateTime.Now;

        // The system views that may be read, computed from tsql_objects, with their T-SQL column types.
        static readonly (string Name, string Select, string Columns)[] SystemViews =
        {
            ("sysobjects", "SELECT name, type FROM main.tsql_objects", "name nvarchar(128), type char(2)"),
            ("sys.objects", "SELECT name, id AS object_id, type FROM main.tsql_objects", ObjectColumns),
            ("sys.tables", "SELECT * FROM `sys.objects` WHERE type = 'U'", ObjectColumns),
            ("sys.databases", "SELECT @catalog AS name, 'SIMPLE' AS recovery_model_desc", "name nvarchar(128), recovery_model_desc nvarchar(60)"),
            ("sys.dm_os_sys_info", "SELECT @cpus AS cpu_count, @memory AS physical_memory_kb", "cpu_count int, physical_memory_kb bigint"),
            ("sys.partitions", "SELECT object_id, index_id, rows FROM temp.tsql_rowcounts", "object_id int, index_id int, rows bigint"),
        };

        // sys.partitions gives each table's row count at the time a statement reads it.
        public void CountRows()
        {
            Run("DELETE FROM temp.tsql_rowcounts", null);
            var tables = new List<(long, string)>();
            using (var cmd = Command("SELECT id, name FROM main.tsql_objects WHERE type = 'U'", null))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) tables.Add((r.GetInt64(0), r.GetString(1)));
            foreach (var (id, name) in tables)
                Run("INSERT INTO temp.tsql_rowcounts SELECT @id, CASE WHEN EXISTS (SELECT * FROM pragma_table_info(@n, 'main') WHERE pk > 0) THEN 1 ELSE 0 END, "
                    + "(SELECT count(*) FROM main." + Translator.Q(name) + ")", new Dictionary<string, object> { ["@id"] = id, ["@n"] = name });
        }

        const string ObjectColumns = "name nvarchar(128), object_id int, type char(2)";

        public void Dispose() => db.Dispose();

        // ---------------------------------------------------------------- running SQLite

        int Run(string sql, Dictionary<string, object> ps)
        {
            using (var cmd = Command(sql, ps)) return cmd.ExecuteNonQuery();
        }

        SqliteCommand Command(string sql, Dictionary<string, object> ps)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            if (ps != null)
                foreach (var p in ps) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        object Scalar(string sql, Dictionary<string, object> ps)
        {
            using (var cmd = Command(sql, ps))
            {
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        RawResult Fetch(string sql, Dictionary<string, object> ps, List<OutCol> cols)
        {
            var r = new RawResult();
            using (var cmd = Command(sql, ps))
            using (var reader = cmd.ExecuteReader())
            {
                int n = reader.FieldCount;
                while (reader.Read())
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++)
                    {
                        object v = reader.GetValue(i);
                        row[i] = v is DBNull ? null : v;
                    }
                    r.Rows.Add(row);
                }
            }
            r.Cols = cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList();
            return r;
        }

        // ---------------------------------------------------------------- batches

        public void Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            Results = new List<RawResult>();
            RowsAffected = 0;
            Counted = false;
            var frame = new Frame();
            foreach (var p in parameters)
                frame.Vars[p.Key.ToLowerInvariant()] = new Variable { Type = Values.TypeOfClr(p.Value), Value = Values.FromClr(p.Value) };
            Run("BEGIN", null);
            try
            {
                ExecList(Parser.ParseBatch(sql), frame);
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message);
            }
            finally
            {
                try { Run("COMMIT", null); } catch (SqliteException) { }
            }
        }

        void ExecList(List<Stmt> list, Frame f)
        {
            foreach (var s in list) Exec(s, f);
        }

        void Count(long n)
        {
            if (!noCount) { RowsAffected += n; Counted = true; }
        }

        public object Global(string name)
        {
            // Only @@fetch_status is known here. Any other global, such as @@ROWCOUNT or
            // @@VERSION, throws "Must declare the scalar variable", whereas SQL Server returns its
            // value.
            if (name == "@@fetch_status") return fetchStatus;
            throw new SqlException("Must declare the scalar variable \"" + name + "\".");
        }

        // The version of SQLite that the stand-in runs on.
        public string SqliteVersion => db.ServerVersion;

        object Eval(Expr e, Frame f, out TypeSpec type)
        {
            if (e is Lit l) { type = l.Type; return l.Value; }
            var tr = new Translator(this, f);
            var scope = new Scope();
            string sql = "SELECT " + tr.Expr(e, scope);
            type = tr.Infer(e, scope);
            return Scalar(sql, tr.Params);
        }

        bool EvalCond(Expr e, Frame f)
        {
            var tr = new Translator(this, f);
            return Scalar("SELECT CASE WHEN " + tr.Expr(e, new Scope()) + " THEN 1 ELSE 0 END", tr.Params) is long v && v == 1;
        }

        static void Assign(Variable v, object value, TypeSpec from) => v.Value = Values.Convert(value, v.Type, from);

        Variable Var(Frame f, string name) =>
            f.Vars.TryGetValue(name, out var v) ? v : throw new SqlException("Must declare the scalar variable \"" + name + "\".");

        void Exec(Stmt s, Frame f)
        {
            switch (s)
            {
                case BlockStmt b: ExecList(b.Body, f); return;
                case IfStmt i:
                    if (EvalCond(i.Cond, f)) Exec(i.Then, f);
                    else if (i.Else != null) Exec(i.Else, f);
                    return;
                case WhileStmt w:
                    while (EvalCond(w.Cond, f)) Exec(w.Body, f);
                    return;
                case DeclareStmt d:
                    // A name already declared in the frame is quietly replaced by a fresh variable
                    // holding null. SQL Server instead rejects the batch because the variable name
                    // has already been declared.
                    foreach (var (name, type) in d.Vars) f.Vars[name] = new Variable { Type = type };
                    return;
                // Declaring a cursor under a name already in use replaces the old cursor here. SQL
                // Server raises an error that a cursor with that name already exists.
                case DeclareCursorStmt dc: cursors[dc.Name] = new Cursor { Q = dc.Q }; return;
                case SetVarStmt sv: Assign(Var(f, sv.Name), Eval(sv.Value, f, out var t), t); return;
                case SetNoCountStmt nc: noCount = nc.On; return;
                case SelectStmt sel: Select(sel.Q, f); return;
                case InsertStmt ins: Insert(ins, f); return;
                case UpdateStmt up: Update(up, f); return;
                case DeleteStmt del: Delete(del, f); return;
                case CreateTableStmt ct: CreateTable(ct, f); return;
                case CreateViewStmt cv: CreateView(cv); return;
                case CreateProcStmt cp: CreateProc(cp); return;
                case DropStmt dr: Drop(dr); return;
                case ExecStmt ex: Exec(ex, f); return;
                case CursorStmt cs: CursorOp(cs, f); return;
            }
            throw new SqlException("The SQL Server stand-in does not run " + s.GetType().Name + ".");
        }

        // ---------------------------------------------------------------- catalog

        public List<OutCol> GetColumns(string name)
        {
            if (columns.TryGetValue(name, out var cached)) return cached;
            List<OutCol> list = null;
            var sys = SystemViews.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (sys.Name != null) list = ParseColumns(sys.Columns);
            else if (!name.StartsWith("#", StringComparison.Ordinal))
            {
                using (var cmd = Command("SELECT columns FROM tsql_objects WHERE name = @n AND type = 'V'", new Dictionary<string, object> { ["@n"] = name }))
                    if (cmd.ExecuteScalar() is string stored)
                        list = stored.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                            .Select(line => line.Split('\t')).Select(p => new OutCol { Name = p[0], Type = Values.ParseDecl(p[1]) }).ToList();
            }
            if (list == null)
            {
                list = new List<OutCol>();
                string sql = name.StartsWith("#", StringComparison.Ordinal) ? "SELECT name, type FROM pragma_table_info(@n, 'temp')" : "SELECT name, type FROM pragma_table_info(@n)";
                using (var cmd = Command(sql, new Dictionary<string, object> { ["@n"] = name }))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        list.Add(new OutCol { Name = r.GetString(0), Type = Values.ParseDecl(r.GetString(1)) });
                    }
                if (list.Count == 0) list = null;
            }
            columns[name] = list;
            return list;
        }

        List<OutCol> RequireTable(string name) => GetColumns(name) ?? throw new SqlException("Invalid object name '" + name + "'.");

        string ObjectType(string name) =>
            Scalar("SELECT type FROM tsql_objects WHERE name = @n", new Dictionary<string, object> { ["@n"] = name }) as string;

        void CheckNew(string name)
        {
            if (ObjectType(name) != null) throw new SqlException("There is already an object named '" + name + "' in the database.");
        }

        void AddObject(string name, string type, string definition, string cols)
        {
            Run("INSERT INTO tsql_objects (name, type, crdate, definition, columns) VALUES (@n, @t, tsql_getdate(), @d, @c)",
                new Dictionary<string, object> { ["@n"] = name, ["@t"] = type, ["@d"] = definition, ["@c"] = cols });
            columns.Clear();
        }

        void CreateTable(CreateTableStmt ct, Frame f)
        {
            bool temp = ct.Name.StartsWith("#", StringComparison.Ordinal);
            if (temp ? GetColumns(ct.Name) != null : ObjectType(ct.Name) != null)
                throw new SqlException("There is already an object named '" + ct.Name + "' in the database.");
            var defs = new List<string>();
            var pk = ct.Pk.Count > 0 ? ct.Pk : ct.Cols.Where(c => c.Pk).Select(c => c.Name).ToList();
            foreach (var c in ct.Cols)
            {
                var sb = new StringBuilder(Translator.Q(c.Name)).Append(' ');
                sb.Append(Values.SqliteDecl(c.Type));
                if (Values.IsChar(c.Type)) sb.Append(" COLLATE NOCASE");
                if (c.NotNull) sb.Append(" NOT NULL");
                defs.Add(sb.ToString());
            }
            if (pk.Count > 0) defs.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(Translator.Q)) + ")");
            Run("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Translator.Q(ct.Name) + " (" + string.Join(", ", defs) + ")", null);
            columns.Clear();
            if (temp) f.TempTables.Add(ct.Name);
            else AddObject(ct.Name, "U", null, null);
        }

        void CreateView(CreateViewStmt cv)
        {
            CheckNew(cv.Name);
            var tr = new Translator(this, null);
            string sql = tr.Query(cv.Q, null, out var cols);
            Run("CREATE VIEW " + Translator.Q(cv.Name) + " AS " + sql, null);
            AddObject(cv.Name, "V", null, string.Concat(cols.Select(c => c.Name + "\t" + c.Type + "\n")));
        }

        void CreateProc(CreateProcStmt cp)
        {
            CheckNew(cp.Name);
            AddObject(cp.Name, "P", cp.Text, null);
        }

        void Drop(DropStmt d)
        {
            string word = d.Kind == "U" ? "table" : d.Kind == "V" ? "view" : "procedure", name = d.Name;
            if (d.Kind == "U" && name.StartsWith("#", StringComparison.Ordinal))
            {
                if (GetColumns(name) == null) throw new SqlException("Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
                Run("DROP TABLE temp." + Translator.Q(name), null);
                columns.Clear();
                return;
            }
            if (!string.Equals(ObjectType(name), d.Kind, StringComparison.OrdinalIgnoreCase))
                throw new SqlException("Cannot drop the " + word + " '" + name + "', because it does not exist or you do not have permission.");
            if (d.Kind != "P") Run("DROP " + word.ToUpperInvariant() + " main." + Translator.Q(name), null);
            Run("DELETE FROM tsql_objects WHERE name = @n", new Dictionary<string, object> { ["@n"] = name });
            columns.Clear();
        }

        // ---------------------------------------------------------------- queries and changes

        void Select(Query q, Frame f)
        {
            var first = q.Cores[0];
            bool assigns = first.Items.Any(i => i.AssignVar != null);
            var tr = new Translator(this, f);
            string sql = tr.Query(q, null, out var cols);
            var raw = Fetch(sql, tr.Params, cols);
            if (assigns)
            {
                if (raw.Rows.Count == 0) return;
                var last = raw.Rows[raw.Rows.Count - 1];
                for (int i = 0; i < first.Items.Count; i++) Assign(Var(f, first.Items[i].AssignVar), last[i], raw.Cols[i].Type);
            }
            else Results.Add(raw);
        }

        // Types that SQLite's column affinity alone does not store as T-SQL would.
        static bool NeedsFix(TypeSpec t) => Values.IsInteger(t) || Values.IsExactDecimal(t) || Values.IsDate(t);

        void InsertRows(string table, List<string> cols, List<object[]> rows)
        {
            var tcols = RequireTable(table);
            string sql = "INSERT INTO " + Translator.Q(table) + " (" + string.Join(", ", cols.Select(Translator.Q)) + ") VALUES ("
                + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")";
            using (var cmd = Command(sql, null))
            {
                var types = cols.Select(c => tcols.First(t => t.Name.Equals(c, StringComparison.OrdinalIgnoreCase)).Type).ToList();
                var ps = cols.Select((c, i) => cmd.Parameters.Add("@p" + i, SqliteType.Text)).ToList();
                foreach (var row in rows)
                {
                    for (int i = 0; i < cols.Count; i++)
                    {
                        object v = Values.Convert(row[i], types[i], null);
                        ps[i].SqliteType = v is long ? SqliteType.Integer : v is double ? SqliteType.Real : v is byte[] ? SqliteType.Blob : SqliteType.Text;
                        ps[i].Value = v ?? DBNull.Value;
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Bulk copy: the table's columns matched by position, as SQL Server does without mappings.
        public void BulkInsert(string table, DataTable data)
        {
            var tcols = GetColumns(table);
            if (tcols == null || table.StartsWith("#", StringComparison.Ordinal)) throw new InvalidOperationException("Cannot access destination table '" + table + "'.");
            if (data.Columns.Count > tcols.Count) throw new InvalidOperationException("The given ColumnMapping does not match up with any column in the source or destination.");
            var targets = tcols.Take(data.Columns.Count).ToList();
            var rows = new List<object[]>();
            foreach (DataRow row in data.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                var values = new object[targets.Count];
                for (int i = 0; i < targets.Count; i++)
                {
                    try { values[i] = Values.Convert(Values.FromClr(row[i]), targets[i].Type, null); }
                    catch (SqlException)
                    {
                        throw new InvalidOperationException("The given value of type " + data.Columns[i].DataType.Name + " from the data source cannot be converted to type "
                            + targets[i].Type.Name + " of the specified target column.");
                    }
                }
                rows.Add(values);
            }
            Run("BEGIN", null);
            try
            {
                InsertRows(table, targets.Select(c => c.Name).ToList(), rows);
                Run("COMMIT", null);
            }
            catch (SqliteException e)
            {
                Run("ROLLBACK", null);
                throw new InvalidOperationException(e.Message);
            }
        }

        void Insert(InsertStmt ins, Frame f)
        {
            var tcols = RequireTable(ins.Table);
            List<string> cols = ins.Cols ?? tcols.Select(c => c.Name).ToList();
            foreach (string c in cols)
                if (!tcols.Any(t => t.Name.Equals(c, StringComparison.OrdinalIgnoreCase))) throw new SqlException("Invalid column name '" + c + "'.");
            string target = "INSERT INTO " + Translator.Q(ins.Table);
            string ColList(IEnumerable<string> names) => " (" + string.Join(", ", names.Select(Translator.Q)) + ")";
            long before = Scalar("SELECT ifnull(max(rowid), 0) FROM " + Translator.Q(ins.Table), null) is long b ? b : 0;
            Run("SAVEPOINT tsql_insert", null);
            try
            {
                long n;
                var tr = new Translator(this, f);
                if (ins.Rows != null)
                {
                    foreach (var row in ins.Rows)
                        if (row.Count != cols.Count)
                            throw new SqlException("There are " + (row.Count < cols.Count ? "fewer" : "more") + " columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    string values = string.Join(", ", ins.Rows.Select(r => "(" + string.Join(", ", r.Select(e => tr.Expr(e, new Scope()))) + ")"));
                    n = Run(target + ColList(cols) + " VALUES " + values, tr.Params);
                }
                else
                {
                    string sql = tr.Query(ins.Q, null, out var qcols);
                    if (qcols.Count != cols.Count)
                        throw new SqlException("The select list for the INSERT statement contains " + (qcols.Count < cols.Count ? "fewer" : "more") + " items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                    n = Run(target + ColList(cols) + " " + sql, tr.Params);
                }
                var fix = cols.Select(c => tcols.First(t => t.Name.Equals(c, StringComparison.OrdinalIgnoreCase))).Where(c => NeedsFix(c.Type)).ToList();
                if (fix.Count > 0 && n > 0)
                    Run("UPDATE " + Translator.Q(ins.Table) + " SET " + string.Join(", ", fix.Select(c => Translator.Q(c.Name) + " = " + Translator.Cast(Translator.Q(c.Name), c.Type, null)))
                        + " WHERE rowid > " + before, null);
                Run("RELEASE tsql_insert", null);
                Count(n);
            }
            catch
            {
                Run("ROLLBACK TO tsql_insert", null);
                Run("RELEASE tsql_insert", null);
                throw;
            }
        }

        void Update(UpdateStmt up, Frame f)
        {
            var tr = new Translator(this, f);
            var scope = new Scope();
            var tcols = RequireTable(up.Target);
            scope.Sources.Add(new Source { Name = up.Target, Cols = tcols });
            var sets = new List<string>();
            foreach (var (col, value) in up.Sets)
            {
                var tc = tcols.FirstOrDefault(t => t.Name.Equals(col, StringComparison.OrdinalIgnoreCase)) ?? throw new SqlException("Invalid column name '" + col + "'.");
                string v = tr.Expr(value, scope);
                if (NeedsFix(tc.Type)) v = Translator.Cast(v, tc.Type, tr.Infer(value, scope));
                sets.Add(Translator.Q(tc.Name) + " = " + v);
            }
            string sql = "UPDATE " + Translator.Q(up.Target) + " SET " + string.Join(", ", sets) + (up.Where != null ? " WHERE " + tr.Expr(up.Where, scope) : "");
            Count(Run(sql, tr.Params));
        }

        void Delete(DeleteStmt del, Frame f)
        {
            var tr = new Translator(this, f);
            var scope = new Scope();
            scope.Sources.Add(new Source { Name = del.Target, Cols = RequireTable(del.Target) });
            string sql = "DELETE FROM " + Translator.Q(del.Target) + (del.Where != null ? " WHERE " + tr.Expr(del.Where, scope) : "");
            Count(Run(sql, tr.Params));
        }

        // ---------------------------------------------------------------- procedures and cursors

        void Exec(ExecStmt ex, Frame f)
        {
            if (ex.Dynamic != null)
            {
                object text = Eval(ex.Dynamic, f, out _);
                var inner = new Frame();
                try
                {
                    ExecList(Parser.ParseBatch(Values.ToText(text ?? "")), inner);
                }
                finally
                {
                    EndScope(inner);
                }
                return;
            }
            if (SystemProcedure(ex, f)) return;
            string definition = Scalar("SELECT definition FROM tsql_objects WHERE name = @n AND type = 'P'", new Dictionary<string, object> { ["@n"] = ex.Proc }) as string;
            if (definition == null) throw new SqlException("Could not find stored procedure '" + ex.Proc + "'.");
            var proc = (CreateProcStmt)Parser.ParseBatch(definition)[0];
            var pf = new Frame();
            var given = new bool[proc.Params.Count];
            for (int i = 0; i < ex.Args.Count; i++)
            {
                var (name, value) = ex.Args[i];
                int k = name == null ? i : proc.Params.FindIndex(p => p.Name == name);
                if (k < 0) throw new SqlException(name + " is not a parameter for procedure " + proc.Name + ".");
                if (k >= proc.Params.Count) throw new SqlException("Procedure or function " + proc.Name + " has too many arguments specified.");
                var p2 = proc.Params[k];
                var v = new Variable { Type = p2.Type };
                Assign(v, Eval(value, f, out var t), t);
                pf.Vars[p2.Name] = v;
                given[k] = true;
            }
            for (int k = 0; k < proc.Params.Count; k++)
            {
                if (given[k]) continue;
                var p = proc.Params[k];
                if (p.Default == null) throw new SqlException("Procedure or function '" + proc.Name + "' expects parameter '" + p.Name + "', which was not supplied.");
                var v = new Variable { Type = p.Type };
                Assign(v, Eval(p.Default, f, out var t), t);
                pf.Vars[p.Name] = v;
            }
            bool savedNoCount = noCount;
            try
            {
                ExecList(proc.Body, pf);
            }
            finally
            {
                noCount = savedNoCount;
                EndScope(pf);
            }
        }

        // Temporary tables of a procedure or of EXEC('...') end with it.
        void EndScope(Frame f)
        {
            foreach (string t in f.TempTables)
                if (GetColumns(t) != null) { Run("DROP TABLE temp." + Translator.Q(t), null); columns.Clear(); }
        }

        static List<OutCol> ParseColumns(string spec) =>
            spec.Split(", ").Select(c => c.Split(' ')).Select(p => new OutCol { Name = p[0], Type = Values.ParseDecl(p[1]) }).ToList();

        // xp_fixeddrives and sp_helpdb, answered from the stand-in's own files.
        bool SystemProcedure(ExecStmt ex, Frame f)
        {
            string proc = ex.Proc.ToLowerInvariant();
            if (proc != "xp_fixeddrives" && proc != "sp_helpdb") return false;
            // sp_helpdb must be given exactly one name in this stub. SQL Server, called without an
            // argument, reports every database on the server.
            if (ex.Args.Count != (proc == "sp_helpdb" ? 1 : 0))
                throw new SqlException("The SQL Server stand-in runs " + ex.Proc + (proc == "sp_helpdb" ? " with one database name." : " without arguments."));
            string file = db.DataSource;
            if (proc == "xp_fixeddrives")
            {
                // Only the drive that holds the database file is reported, as a single row. SQL
                // Server's xp_fixeddrives lists every fixed drive of the server.
                var drive = new DriveInfo(Path.GetPathRoot(file));
                Results.Add(new RawResult
                {
                    Cols = ParseColumns("drive nchar(1), MB_free int"),
                    Rows = { new object[] { drive.Name.Substring(0, 1), drive.AvailableFreeSpace / 1048576 } },
                });
                Results[Results.Count - 1].Cols[1].Name = "MB free";
                return true;
            }
            string wanted = Values.ToText(Eval(ex.Args[0].Value, f, out _) ?? "");
            object created = Scalar("SELECT min(crdate) FROM main.tsql_objects", null) ?? started.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
            long Bytes(string schema) => (long)Scalar("PRAGMA " + schema + ".page_count", null) * (long)Scalar("PRAGMA " + schema + ".page_size", null);
            var d = new[]
            {
                (Name: DbName, Id: 5L, Created: Values.ToDate(created), File: file, Logical: DbName, Bytes: Bytes("main")),
                (Name: "tempdb", Id: 2L, Created: started, File: "", Logical: "tempdev", Bytes: Bytes("temp")),
            }.FirstOrDefault(x => x.Name.Equals(wanted, StringComparison.OrdinalIgnoreCase));
            if (d.Name == null)
                throw new SqlException("The database '" + wanted + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
            var inv = CultureInfo.InvariantCulture;
            // The dbid values 5 and 2, compatibility level 150 and the whole status text are fixed
            // here, and the owner is the local user name. SQL Server reports each database's real
            // owner, id, level and settings.
            Results.Add(new RawResult
            {
                Cols = ParseColumns("name nvarchar(128), db_size nvarchar(13), owner nvarchar(128), dbid smallint, created nvarchar(11), status nvarchar(600), compatibility_level tinyint"),
                Rows =
                {
                    new object[]
                    {
                        d.Name, (d.Bytes / 1048576.0).ToString("F2", inv).PadLeft(10) + " MB", Environment.UserName, d.Id,
                        d.Created.ToString("MMM", inv) + " " + d.Created.Day.ToString(inv).PadLeft(2) + " " + d.Created.Year.ToString(inv),
                        "Status=ONLINE, Updateability=READ_WRITE, UserAccess=MULTI_USER, Recovery=SIMPLE, Collation=SQL_Latin1_General_CP1_CI_AS", 150L,
                    },
                },
            });
            Results.Add(new RawResult
            {
                Cols = ParseColumns("name nvarchar(128), fileid smallint, filename nvarchar(260), filegroup nvarchar(128), size nvarchar(18), maxsize nvarchar(18), growth nvarchar(18), usage varchar(9)"),
                Rows = { new object[] { d.Logical, 1L, d.File, "PRIMARY", d.Bytes / 1024 + " KB", "Unlimited", (long)Scalar("PRAGMA page_size", null) / 1024 + " KB", "data only" } },
            });
            return true;
        }

        void CursorOp(CursorStmt cs, Frame f)
        {
            if (!cursors.TryGetValue(cs.Name, out var c)) throw new SqlException("A cursor with the name '" + cs.Name + "' does not exist.");
            switch (cs.Op)
            {
                case "OPEN":
                    {
                        var tr = new Translator(this, f);
                        string sql = tr.Query(c.Q, null, out var cols);
                        c.Rows = Fetch(sql, tr.Params, cols).Rows;
                        c.Pos = 0;
                        break;
                    }
                case "FETCH":
                    if (c.Pos >= c.Rows.Count) { fetchStatus = -1; break; }
                    var row = c.Rows[c.Pos++];
                    for (int i = 0; i < row.Length; i++) Assign(Var(f, cs.Into[i]), row[i], null);
                    fetchStatus = 0;
                    break;
                case "CLOSE":
                    c.Rows = null;
                    break;
                case "DEALLOCATE":
                    cursors.Remove(cs.Name);
                    break;
            }
        }
    }
}
