// Stands in for SQL Server in the tests: T-SQL types and conversions over the values SQLite stores
// (long, double, string, byte[] or null). Dates are kept as text 'yyyy-MM-dd HH:mm:ss.fff', so that they
// compare and sort as dates.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly CultureInfo Us = new CultureInfo("en-US");
        /// <summary>
        /// Dates keep every millisecond here, while SQL Server's datetime rounds to increments of
        /// .000, .003 or .007 seconds.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static bool IsInteger(TypeSpec t) => t != null && (t.Name == "int" || t.Name == "bigint" || t.Name == "smallint" || t.Name == "tinyint" || t.Name == "bit");
        public static bool IsExactDecimal(TypeSpec t) => t != null && t.Name == "decimal";
        public static bool IsFloat(TypeSpec t) => t != null && (t.Name == "float" || t.Name == "real");
        public static bool IsNumeric(TypeSpec t) => IsInteger(t) || IsExactDecimal(t) || IsFloat(t);
        public static bool IsChar(TypeSpec t) => t != null && t.Name.EndsWith("char", StringComparison.Ordinal);
        public static bool IsDate(TypeSpec t) => t != null && t.Name == "datetime";
        public static bool IsBinary(TypeSpec t) => t != null && (t.Name == "varbinary" || t.Name == "image");

        static readonly string[] Precedence = { "datetime", "float", "real", "decimal", "bigint", "int", "smallint", "tinyint", "bit" };

        // The type of an expression combining two types, as T-SQL's data type precedence gives it.
        public static TypeSpec Higher(TypeSpec a, TypeSpec b)
        {
            if (a == null) return b;
            if (b == null) return a;
            int ia = Array.IndexOf(Precedence, a.Name), ib = Array.IndexOf(Precedence, b.Name);
            if (ia < 0 && ib < 0) return a.Name.StartsWith("n", StringComparison.Ordinal) || !b.Name.StartsWith("n", StringComparison.Ordinal) ? a : b;
            if (ia < 0) return b;
            if (ib < 0) return a;
            return ia <= ib ? a : b;
        }

        // Parses a SQLite declared column type written by the stand-in, e.g. "nvarchar(255)" or "decimal(15,2)".
        public static TypeSpec ParseDecl(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            decl = decl.Trim().ToLowerInvariant();
            int paren = decl.IndexOf('(');
            var t = new TypeSpec(paren < 0 ? decl : decl.Substring(0, paren));
            if (paren < 0 && (IsChar(t) || IsBinary(t))) t.Max = true;
            if (paren >= 0)
            {
                string[] args = decl.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
                if (args[0].Trim() == "max") t.Max = true;
                else
                {
                    t.P = int.Parse(args[0].Trim(), Inv);
                    if (args.Length > 1) t.S = int.Parse(args[1].Trim(), Inv);
                }
            }
            return t;
        }

        // The SQLite column type for a T-SQL type: strings keep their length.
        public static string SqliteDecl(TypeSpec t) => t.Name + (t.P >= 0 ? "(" + t.P + (t.S >= 0 ? "," + t.S : "") + ")" : "");

        public static Type ClrType(TypeSpec t)
        {
            if (t == null) return typeof(string);
            switch (t.Name)
            {
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "real": return typeof(float);
                case "float": return typeof(double);
                case "decimal": return typeof(decimal);
                case "datetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "varbinary": case "image": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        // A value as the client sees it for its T-SQL type.
        public static object ToClr(object v, TypeSpec t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (ClrType(t) == typeof(decimal))
            {
                decimal d = v is long l ? l : System.Convert.ToDecimal((double)v);
                return t.S >= 0 ? Math.Round(d, t.S, MidpointRounding.AwayFromZero) + new decimal(0, 0, 0, false, (byte)Math.Min(t.S, 28)) : d;
            }
            if (ClrType(t) == typeof(string)) return v as string ?? ToText(v);
            v = Convert(v, t, null);
            switch (ClrType(t).Name)
            {
                case "Int32": return System.Convert.ToInt32(v);
                case "Int64": return System.Convert.ToInt64(v);
                case "Int16": return System.Convert.ToInt16(v);
                case "Byte": return System.Convert.ToByte(v);
                case "Boolean": return System.Convert.ToInt64(v) != 0;
                case "Single": return System.Convert.ToSingle(v);
                case "Double": return System.Convert.ToDouble(v);
                case "DateTime": return DateTime.ParseExact((string)v, DateFormat, Inv);
                default: return v;
            }
        }

        // A client value (parameter or bulk copy) as SQLite stores it.
        public static object FromClr(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case float f: return (double)f;
                case string s: return s;
                case IConvertible ic when ic.GetTypeCode() >= TypeCode.SByte && ic.GetTypeCode() <= TypeCode.UInt64: return System.Convert.ToInt64(v);
                // Only strings, float and the integer types get through; double, decimal, bool,
                // char, DateTime, Guid and byte[] values throw here, though SqlClient sends them
                // as parameters.
                default: throw new NotSupportedException("The SQL Server stand-in takes no values of type " + v.GetType().Name + ".");
            }
        }

        /// <summary>
        /// Every value but an int is typed nvarchar(max) here, while SqlClient infers a parameter's
        /// type from its value, such as bigint for a long or datetime for a DateTime.
        /// </summary>
        public static TypeSpec TypeOfClr(object v) => v is int ? new TypeSpec("int") : new TypeSpec("nvarchar") { Max = true };

        static SqlException ConversionError(object v, TypeSpec to) =>
            v is string s
                ? new SqlException("Conversion failed when converting the varchar value '" + s + "' to data type " + to.Name + ".")
                : new SqlException("Arithmetic overflow error converting expression to data type " + to.Name + ".");

        // CAST / implicit conversion of a stored value to a T-SQL type; from is the source type when known.
        public static object Convert(object v, TypeSpec to, TypeSpec from)
        {
            if (v == null || v is DBNull) return null;
            if (to == null) return v;
            switch (to.Name)
            {
                case "int": return ToInteger(v, to, int.MinValue, int.MaxValue);
                case "bigint": return ToInteger(v, to, long.MinValue, long.MaxValue);
                case "smallint": return ToInteger(v, to, short.MinValue, short.MaxValue);
                case "tinyint": return ToInteger(v, to, 0, 255);
                // The strings 'true' and 'false' fail to parse here and throw, while SQL Server
                // converts them to bit 1 and 0.
                case "bit": return ToDouble(v, to) != 0 ? 1L : 0L;
                case "float": return ToDouble(v, to);
                case "real": return (double)(float)ToDouble(v, to);
                case "decimal":
                    {
                        int s = to.S >= 0 ? to.S : 0;
                        int p = to.P >= 0 ? to.P : 18;
                        if (v is long lv && s == 0) return lv;
                        decimal d;
                        try { d = v is string ds ? decimal.Parse(ds.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDecimal(v is long l2 ? l2 : (double)v); }
                        catch (Exception e) when (e is FormatException || e is OverflowException) { throw ConversionError(v, to); }
                        d = Math.Round(d, s, MidpointRounding.AwayFromZero);
                        if (Math.Abs(d) >= (decimal)Math.Pow(10, p - s)) throw new SqlException("Arithmetic overflow error converting " + (from?.Name ?? "expression") + " to data type numeric.");
                        // The decimal is stored as a double, so digits past about fifteen
                        // significant ones are lost, unlike SQL Server's exact decimal.
                        return (double)d;
                    }
                case "datetime": return ToDateText(v);
                case "varbinary": case "image":
                    // Text becomes UTF-8 bytes here whatever its type, while SQL Server converts
                    // nvarchar text to UTF-16 bytes, two per character.
                    return v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
                default:
                    if (IsChar(to))
                    {
                        string text = ToText(v);
                        // A char type with no length keeps the whole text here, while SQL Server's
                        // CAST to varchar or nvarchar without a length cuts it to 30 characters.
                        return to.Max || to.P < 0 || text.Length <= to.P ? text : text.Substring(0, to.P);
                    }
                    throw new SqlException("Type " + to.Name + " is not a defined system type.");
            }
        }

        static long ToInteger(object v, TypeSpec to, long min, long max)
        {
            long r;
            switch (v)
            {
                case long l: r = l; break;
                case double d:
                    if (double.IsNaN(d) || d >= 9.3e18 || d <= -9.3e18) throw ConversionError(v, to);
                    r = (long)Math.Truncate(d);
                    break;
                case string s:
                    if (!long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out r)) throw ConversionError(v, to);
                    break;
                default: throw new SqlException("Explicit conversion from data type varbinary to " + to.Name + " is not allowed.");
            }
            if (r < min || r > max) throw new SqlException("Arithmetic overflow error converting expression to data type " + to.Name + ".");
            return r;
        }

        public static double ToDouble(object v, TypeSpec to)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case string s:
                    if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double r)) return r;
                    throw ConversionError(v, to ?? new TypeSpec("float"));
                default: throw new SqlException("Operand type clash: varbinary is incompatible with " + (to?.Name ?? "float"));
            }
        }

        public static bool LooksLikeStoredDate(string s) =>
            s.Length == 23 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' && s[16] == ':' && s[19] == '.' && char.IsDigit(s[0]);

        static readonly string[] DateFormats =
        {
            DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFF", "yyyy-MM-ddTHH:mm"
        };

        // A date given as text, read as SQL Server reads it under us_english (month/day/year) and ISO forms.
        public static DateTime ParseDate(string s)
        {
            s = s.Trim();
            // A text in one of these exact forms is taken even before 1753, while SQL Server's
            // datetime refuses years before 1753.
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out DateTime d)) return d;
            if (!s.Contains('T') && DateTime.TryParse(s, Us, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d)
                && d.Year >= 1753)
                return d;
            throw new SqlException("Conversion failed when converting date and/or time from character string.");
        }

        public static string ToDateText(object v)
        {
            if (v is string s) return LooksLikeStoredDate(s) ? s : ParseDate(s).ToString(DateFormat, Inv);
            throw new SqlException("Explicit conversion to datetime is allowed from character strings only.");
        }

        public static DateTime ToDate(object v) => DateTime.ParseExact(ToDateText(v), DateFormat, Inv);

        // Text of a value; binary values are read as Latin-1 characters.
        public static string ToText(object v)
        {
            switch (v)
            {
                case long l: return l.ToString(Inv);
                // Floats become round-trip text here, while SQL Server's default conversion of
                // float to character text keeps at most six digits.
                case double d: return d.ToString("R", Inv);
                case byte[] b: return Encoding.Latin1.GetString(b);
                default: return v.ToString();
            }
        }

        // ------------------------------------------------------------------ date functions

        // The date parts the project's DATEADD and DATEDIFF use, in ticks.
        static long Ticks(string unit)
        {
            // Only day, minute, second and millisecond are known, and only by full name; SQL
            // Server also takes year, month, hour and the other dateparts and short forms such as
            // dd, which throw here.
            switch (unit)
            {
                case "day": return TimeSpan.TicksPerDay;
                case "minute": return TimeSpan.TicksPerMinute;
                case "second": return TimeSpan.TicksPerSecond;
                case "millisecond": return TimeSpan.TicksPerMillisecond;
                default: throw new SqlException("'" + unit + "' is not a recognized datepart option.");
            }
        }

        public static string NormalizeUnit(string unit)
        {
            unit = unit.ToLowerInvariant();
            Ticks(unit);
            return unit;
        }

        public static object DateAdd(string unit, object n, object d)
        {
            if (n == null || d == null) return null;
            long k = (long)Math.Truncate(ToDouble(n, null));
            return ToDate(d).AddTicks(k * Ticks(unit)).ToString(DateFormat, Inv);
        }

        // Counts the unit boundaries crossed between the two dates, as DATEDIFF does.
        public static object DateDiff(string unit, object a, object b)
        {
            if (a == null || b == null) return null;
            long t = Ticks(unit);
            return ToDate(b).Ticks / t - ToDate(a).Ticks / t;
        }

        // ------------------------------------------------------------------ other functions

        // '/' and '%': integers divide as integers, and a zero divisor is an error as in T-SQL.
        public static object Divide(object a, object b, bool modulo)
        {
            if (a == null || b == null) return null;
            if (b is long zl && zl == 0 || b is double zd && zd == 0) throw new SqlException("Divide by zero error encountered.");
            if (a is long x && b is long y) return modulo ? x % y : x / y;
            double dx = ToDouble(a, null), dy = ToDouble(b, null);
            return modulo ? dx % dy : dx / dy;
        }

        static readonly ConcurrentDictionary<string, Regex> LikeCache = new ConcurrentDictionary<string, Regex>();

        // LIKE with T-SQL's wildcards (%, _, [set], [^set]) and a case-insensitive collation.
        public static object Like(object value, object pattern)
        {
            if (value == null || pattern == null) return null;
            string v = ToText(value), p = ToText(pattern);
            var rx = LikeCache.GetOrAdd(p, _ =>
            {
                var sb = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else if (c == '[')
                    {
                        int close = p.IndexOf(']', i + 1);
                        if (close < 0) { sb.Append("\\["); continue; }
                        string set = p.Substring(i + 1, close - i - 1);
                        bool neg = set.StartsWith("^", StringComparison.Ordinal);
                        if (neg) set = set.Substring(1);
                        sb.Append('[').Append(neg ? "^" : "").Append(set.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                        i = close;
                    }
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                sb.Append("$");
                return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            });
            return rx.IsMatch(v) ? 1L : 0L;
        }

        public static object Replace(object s, object find, object with)
        {
            if (s == null || find == null || with == null) return null;
            string f = ToText(find);
            string text = ToText(s);
            return f.Length == 0 ? text : Regex.Replace(text, Regex.Escape(f), ToText(with).Replace("$", "$$"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
