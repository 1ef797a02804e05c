// Stands in for SQL Server in the tests: the T-SQL functions that SQLite lacks, registered on each connection.
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class Functions
    {
        static object N(object v) => v is DBNull ? null : v;
        static string S(object v) => v == null ? null : Values.ToText(v, null, -1);
        static long L(object v) => (long)Values.Convert(v, new TypeSpec("bigint"), null, -1);

        static void F1(SqliteConnection db, string name, Func<object, object> f) => db.CreateFunction<object, object>(name, a => f(N(a)));
        static void F2(SqliteConnection db, string name, Func<object, object, object> f) => db.CreateFunction<object, object, object>(name, (a, b) => f(N(a), N(b)));
        static void F3(SqliteConnection db, string name, Func<object, object, object, object> f) =>
            db.CreateFunction<object, object, object, object>(name, (a, b, c) => f(N(a), N(b), N(c)));

        public static void Register(SqliteConnection db)
        {
            F2(db, "tsql_add", Values.Add);
            F2(db, "tsql_div", (a, b) => Values.Divide(a, b, false));
            F2(db, "tsql_mod", (a, b) => Values.Divide(a, b, true));
            db.CreateFunction<object, object, object, object, object, object, object>("tsql_cast", (x, type, p, s, from, style) =>
            {
                var to = new TypeSpec((string)type, (int)(long)p, (int)(long)s);
                if (to.P == int.MaxValue) { to.P = -1; to.Max = true; }
                return Values.Convert(N(x), to, N(from) is string f ? new TypeSpec(f) : null, N(style) == null ? -1 : L(style));
            });
            F1(db, "tsql_todatetime", x => x == null ? null : Values.ToDateText(x));
            db.CreateFunction("tsql_getdate", () => DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture));
            db.CreateFunction("tsql_getutcdate", () => DateTime.UtcNow.ToString(Values.DateFormat, CultureInfo.InvariantCulture));
            F3(db, "tsql_dateadd", (u, n, d) => Values.DateAdd((string)u, n, d));
            F3(db, "tsql_datediff", (u, a, b) => Values.DateDiff((string)u, a, b));
            F2(db, "tsql_datepart", (u, d) => Values.DatePart((string)u, d));
            F2(db, "tsql_datename", (u, d) => Values.DateName((string)u, d));
            F2(db, "tsql_like", Values.Like);
            F3(db, "tsql_round", Values.Round);
            F3(db, "tsql_substring", Values.Substring);
            F3(db, "tsql_charindex", Values.CharIndex);
            F3(db, "tsql_replace", Values.Replace);
            F1(db, "tsql_len", x => x == null ? null : (object)(long)S(x).TrimEnd(' ').Length);
            F1(db, "tsql_datalength", x => x == null ? null : (object)(long)(x is byte[] b ? b.Length : x is string t ? Encoding.Unicode.GetByteCount(t) : 8));
            F1(db, "tsql_upper", x => S(x)?.ToUpperInvariant());
            F1(db, "tsql_lower", x => S(x)?.ToLowerInvariant());
            F1(db, "tsql_ltrim", x => S(x)?.TrimStart(' '));
            F1(db, "tsql_rtrim", x => S(x)?.TrimEnd(' '));
            F1(db, "tsql_trim", x => S(x)?.Trim(' '));
            F1(db, "tsql_reverse", x => x == null ? null : new string(S(x).Reverse().ToArray()));
            F2(db, "tsql_left", (x, n) => x == null || n == null ? null : Values.Substring(x, 1L, n));
            F2(db, "tsql_right", (x, n) =>
            {
                if (x == null || n == null) return null;
                string t = S(x);
                long k = L(n);
                if (k < 0) throw new SqlException("Invalid length parameter passed to the right function.");
                return k >= t.Length ? t : t.Substring(t.Length - (int)k);
            });
            F2(db, "tsql_replicate", (x, n) => x == null || n == null || L(n) < 0 ? null : string.Concat(Enumerable.Repeat(S(x), (int)L(n))));
            db.CreateFunction("tsql_concat", (object[] args) => string.Concat(args.Select(a => N(a) == null ? "" : S(a))));
            F1(db, "tsql_floor", x => x == null ? null : x is long ? x : Math.Floor(Values.ToDouble(x, null)));
            F1(db, "tsql_ceiling", x => x == null ? null : x is long ? x : Math.Ceiling(Values.ToDouble(x, null)));
            F1(db, "tsql_sign", x => x == null ? null : x is long l ? (object)(long)Math.Sign(l) : (double)Math.Sign(Values.ToDouble(x, null)));
            F1(db, "tsql_sqrt", x => x == null ? null : (object)Math.Sqrt(Values.ToDouble(x, null)));
            F1(db, "tsql_square", x => x == null ? null : (object)(Values.ToDouble(x, null) * Values.ToDouble(x, null)));
            F1(db, "tsql_exp", x => x == null ? null : (object)Math.Exp(Values.ToDouble(x, null)));
            F1(db, "tsql_log", x => x == null ? null : (object)Math.Log(Values.ToDouble(x, null)));
            F1(db, "tsql_log10", x => x == null ? null : (object)Math.Log10(Values.ToDouble(x, null)));
            F2(db, "tsql_power", (x, y) =>
            {
                if (x == null || y == null) return null;
                double r = Math.Pow(Values.ToDouble(x, null), Values.ToDouble(y, null));
                return x is long ? (object)(long)Math.Truncate(r) : r;
            });
            F1(db, "tsql_isnumeric", x => x is long || x is double || (x is string t && double.TryParse(t.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _)) ? 1L : 0L);
            db.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
            F1(db, "tsql_objname", x =>
            {
                if (x == null) return null;
                var parts = Lexer.Tokenize(S(x)).Where(t => t.Kind == Tok.Ident).Select(t => t.Text).ToList();
                return parts.Count == 0 ? S(x) : Parser.NormalizeName(parts);
            });
            F1(db, "tsql_typename", x => Values.ParseDecl(S(x))?.Name);

            // STDEV, STDEVP, VAR and VARP over the non-null values (Welford's running mean and squares).
            foreach (var (name, sample, root) in new[] { ("tsql_stdev", true, true), ("tsql_stdevp", false, true), ("tsql_var", true, false), ("tsql_varp", false, false) })
            {
                db.CreateAggregate<object, (long n, double mean, double m2), object>(name, (0L, 0.0, 0.0), (acc, v) =>
                {
                    if (N(v) == null) return acc;
                    double x = Values.ToDouble(v, null);
                    long n = acc.n + 1;
                    double mean = acc.mean + (x - acc.mean) / n;
                    return (n, mean, acc.m2 + (x - acc.mean) * (x - mean));
                }, acc =>
                {
                    long d = sample ? acc.n - 1 : acc.n;
                    if (d <= 0) return acc.n == 1 && !sample ? 0.0 : null;
                    double var = acc.m2 / d;
                    return root ? Math.Sqrt(var) : var;
                });
            }
        }
    }
}
