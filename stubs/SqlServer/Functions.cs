// Stands in for SQL Server in the tests: the T-SQL functions that SQLite lacks, registered on each connection.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class Functions
    {
        static object N(object v) => v is DBNull ? null : v;
        static string S(object v) => v == null ? null : Values.ToText(v);
        static long L(object v) => (long)Values.Convert(v, new TypeSpec("bigint"), null);

        static void F1(SqliteConnection db, string name, Func<object, object> f) => db.CreateFunction<object, object>(name, a => f(N(a)));
        static void F2(SqliteConnection db, string name, Func<object, object, object> f) => db.CreateFunction<object, object, object>(name, (a, b) => f(N(a), N(b)));
        static void F3(SqliteConnection db, string name, Func<object, object, object, object> f) =>
            db.CreateFunction<object, object, object, object>(name, (a, b, c) => f(N(a), N(b), N(c)));

        public static void Register(SqliteConnection db)
        {
            F2(db, "tsql_div", (a, b) => Values.Divide(a, b, false));
            F2(db, "tsql_mod", (a, b) => Values.Divide(a, b, true));
            db.CreateFunction<object, object, object, object, object, object>("tsql_cast", (x, type, p, s, from) =>
            {
                var to = new TypeSpec((string)type, (int)(long)p, (int)(long)s);
                if (to.P == int.MaxValue) { to.P = -1; to.Max = true; }
                return Values.Convert(N(x), to, N(from) is string f ? new TypeSpec(f) : null);
            });
            F1(db, "tsql_todatetime", x => x == null ? null : Values.ToDateText(x));
            // GETDATE gives back text in the Values date format, not a datetime value as in SQL
            // Server, and reads the local clock of the machine running the tests.
            db.CreateFunction("tsql_getdate", () => DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture));
            db.CreateFunction("tsql_getutcdate", () => DateTime.UtcNow.ToString(Values.DateFormat, CultureInfo.InvariantCulture));
            F3(db, "tsql_dateadd", (u, n, d) => Values.DateAdd((string)u, n, d));
            F3(db, "tsql_datediff", (u, a, b) => Values.DateDiff((string)u, a, b));
            F2(db, "tsql_like", Values.Like);
            F3(db, "tsql_replace", Values.Replace);
            // Lowercases by invariant culture rules whatever the collation, whereas SQL Server's
            // LOWER follows the collation of its input.
            F1(db, "tsql_lower", x => S(x)?.ToLowerInvariant());
            F2(db, "tsql_left", (x, n) =>
            {
                if (x == null || n == null) return null;
                string t = S(x);
                long k = L(n);
                if (k < 0) throw new SqlException("Invalid length parameter passed to the left function.");
                return k >= t.Length ? t : t.Substring(0, (int)k);
            });

            // STDEV over the non-null values (Welford's running mean and squares).
            db.CreateAggregate<object, (long n, double mean, double m2), object>("tsql_stdev", (0L, 0.0, 0.0), (acc, v) =>
            {
                if (N(v) == null) return acc;
                double x = Values.ToDouble(v, null);
                long n = acc.n + 1;
                double mean = acc.mean + (x - acc.mean) / n;
                return (n, mean, acc.m2 + (x - acc.mean) * (x - mean));
            }, acc => acc.n < 2 ? null : (object)Math.Sqrt(acc.m2 / (acc.n - 1)));
        }
    }
}
