// Stands in for SQL Server in the tests: T-SQL types and conversions over the values SQLite stores
// (long, double, string, byte[] or null). Dates are kept as text 'yyyy-MM-dd HH:mm:ss.fff', so that they
// compare and sort as dates.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly CultureInfo Us = new CultureInfo("en-US");
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static bool IsInteger(TypeSpec t) => t != null && (t.Name == "int" || t.Name == "bigint" || t.Name == "smallint" || t.Name == "tinyint" || t.Name == "bit");
        public static bool IsExactDecimal(TypeSpec t) => t != null && (t.Name == "decimal" || t.Name == "numeric" || t.Name == "money" || t.Name == "smallmoney");
        public static bool IsFloat(TypeSpec t) => t != null && (t.Name == "float" || t.Name == "real");
        public static bool IsNumeric(TypeSpec t) => IsInteger(t) || IsExactDecimal(t) || IsFloat(t);
        public static bool IsChar(TypeSpec t) => t != null && (t.Name.EndsWith("char", StringComparison.Ordinal) || t.Name == "text" || t.Name == "ntext" || t.Name == "sysname");
        public static bool IsDate(TypeSpec t) => t != null && (t.Name == "datetime" || t.Name == "date" || t.Name == "smalldatetime" || t.Name == "datetime2");
        public static bool IsBinary(TypeSpec t) => t != null && (t.Name == "varbinary" || t.Name == "binary" || t.Name == "image");

        static readonly string[] Precedence = { "datetime2", "datetime", "smalldatetime", "date", "float", "real", "decimal", "numeric", "money", "smallmoney", "bigint", "int", "smallint", "tinyint", "bit" };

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

        // Parses a SQLite declared column type written by the stand-in, e.g. "nvarchar(255)" or "decimal float(15,2)".
        public static TypeSpec ParseDecl(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            decl = decl.Trim().ToLowerInvariant();
            int paren = decl.IndexOf('(');
            string head = paren < 0 ? decl : decl.Substring(0, paren);
            string name = head.Trim().Split(' ')[0];
            if (name == "integer") name = "int";
            var t = new TypeSpec(name);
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

        // The SQLite column type for a T-SQL type: decimals get REAL affinity, strings keep their length.
        public static string SqliteDecl(TypeSpec t)
        {
            string args = t.P >= 0 ? "(" + t.P + (t.S >= 0 ? "," + t.S : "") + ")" : "";
            if (IsExactDecimal(t)) return t.Name + " float" + args;
            return t.Name + args;
        }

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
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "datetime": case "date": case "smalldatetime": case "datetime2": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "varbinary": case "binary": case "image": case "timestamp": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        // A value as the client sees it for its T-SQL type.
        public static object ToClr(object v, TypeSpec t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (ClrType(t) == typeof(decimal))
            {
                decimal d;
                try { d = v is long l ? l : v is double dv ? System.Convert.ToDecimal(dv) : decimal.Parse(v.ToString().Trim(), NumberStyles.Float, Inv); }
                catch (Exception e) when (e is FormatException || e is OverflowException) { throw ConversionError(v, t); }
                return t.S >= 0 ? Math.Round(d, t.S, MidpointRounding.AwayFromZero) + new decimal(0, 0, 0, false, (byte)Math.Min(t.S, 28)) : d;
            }
            if (ClrType(t) == typeof(string)) return v as string ?? ToText(v, null, -1);
            v = Convert(v, t, null, -1);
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
                case "Guid": return Guid.Parse((string)v);
                case "Byte[]": return v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
                default: return v as string ?? ToText(v, null, -1);
            }
        }

        // A client value (parameter or bulk copy) as SQLite stores it.
        public static object FromClr(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime dt: return dt.ToString(DateFormat, Inv);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case float f: return (double)f;
                case double d: return d;
                case decimal m: return (double)m;
                case string s: return s;
                case byte[] bytes: return bytes;
                case char c: return c.ToString();
                case Enum e: return System.Convert.ToInt64(e);
                case IConvertible ic when ic.GetTypeCode() >= TypeCode.SByte && ic.GetTypeCode() <= TypeCode.UInt64: return System.Convert.ToInt64(v);
                default: return v.ToString();
            }
        }

        public static TypeSpec TypeOfClr(object v)
        {
            switch (v)
            {
                case bool _: return new TypeSpec("bit");
                case DateTime _: return new TypeSpec("datetime");
                case Guid _: return new TypeSpec("uniqueidentifier");
                case float _: return new TypeSpec("real");
                case double _: return new TypeSpec("float");
                case decimal _: return new TypeSpec("decimal", 38, 10);
                case long _: return new TypeSpec("bigint");
                case int _: case short _: case byte _: case Enum _: return new TypeSpec("int");
                case byte[] _: return new TypeSpec("varbinary") { Max = true };
                default: return new TypeSpec("nvarchar") { Max = true };
            }
        }

        static SqlException ConversionError(object v, TypeSpec to) =>
            v is string s
                ? new SqlException(IsDate(to) ? "Conversion failed when converting date and/or time from character string."
                    : "Conversion failed when converting the varchar value '" + s + "' to data type " + to.Name + ".")
                : new SqlException("Arithmetic overflow error converting expression to data type " + to.Name + ".");

        // CAST / CONVERT / implicit conversion of a stored value to a T-SQL type; from is the source type when known.
        public static object Convert(object v, TypeSpec to, TypeSpec from, long style)
        {
            if (v == null || v is DBNull) return null;
            if (to == null) return v;
            if (v is string stored && IsNumeric(to) && (from == null || IsDate(from)) && LooksLikeStoredDate(stored))
            {
                double days = (DateTime.ParseExact(stored, DateFormat, Inv) - new DateTime(1900, 1, 1)).TotalDays;
                v = IsInteger(to) ? Math.Round(days, MidpointRounding.AwayFromZero) : days;
            }
            switch (to.Name)
            {
                case "int": return ToInteger(v, to, int.MinValue, int.MaxValue);
                case "bigint": return ToInteger(v, to, long.MinValue, long.MaxValue);
                case "smallint": return ToInteger(v, to, short.MinValue, short.MaxValue);
                case "tinyint": return ToInteger(v, to, 0, 255);
                case "bit":
                    if (v is string bs)
                    {
                        if (bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (bs.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    }
                    return ToDouble(v, to) != 0 ? 1L : 0L;
                case "float": return ToDouble(v, to);
                case "real": return (double)(float)ToDouble(v, to);
                case "decimal": case "numeric": case "money": case "smallmoney":
                    {
                        int s = to.S >= 0 ? to.S : to.Name.EndsWith("money", StringComparison.Ordinal) ? 4 : 0;
                        int p = to.P >= 0 ? to.P : 18;
                        if (v is long lv && s == 0) return lv;
                        decimal d;
                        try { d = v is string ds ? decimal.Parse(ds.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDecimal(v is long l2 ? l2 : (double)v); }
                        catch (Exception e) when (e is FormatException || e is OverflowException) { throw ConversionError(v, to); }
                        d = Math.Round(d, s, MidpointRounding.AwayFromZero);
                        if (Math.Abs(d) >= (decimal)Math.Pow(10, p - s)) throw new SqlException("Arithmetic overflow error converting " + (from?.Name ?? "expression") + " to data type numeric.");
                        return (double)d;
                    }
                case "datetime": case "smalldatetime": case "datetime2":
                    if (v is string styled && style > 0 && StyleFormats.TryGetValue(style, out string sf)
                        && DateTime.TryParseExact(styled.Trim(), sf, Inv, DateTimeStyles.None, out DateTime parsed))
                        return parsed.ToString(DateFormat, Inv);
                    return ToDateText(v);
                case "date":
                    {
                        string text = ToDateText(v);
                        return text.Substring(0, 10) + " 00:00:00.000";
                    }
                case "uniqueidentifier":
                    if (v is string gs && Guid.TryParse(gs, out Guid g)) return g.ToString("D").ToUpperInvariant();
                    throw new SqlException("Conversion failed when converting from a character string to uniqueidentifier.");
                case "varbinary": case "binary": case "image":
                    return v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v, from, style));
                default:
                    if (IsChar(to) || to.Name == "sql_variant")
                    {
                        string text = ToText(v, from, style);
                        int max = to.Max || to.Name.Contains("text") ? int.MaxValue : to.P >= 0 ? to.P : 30;
                        if (v is long && text.Length > max) return "*";
                        return text.Length > max ? text.Substring(0, max) : text;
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
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out DateTime d)) return d;
            if (!s.Contains('T') && DateTime.TryParse(s, Us, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d)
                && d.Year >= 1753)
                return d;
            throw new SqlException("Conversion failed when converting date and/or time from character string.");
        }

        public static string ToDateText(object v)
        {
            switch (v)
            {
                case string s: return LooksLikeStoredDate(s) ? s : ParseDate(s).ToString(DateFormat, Inv);
                case long l: return new DateTime(1900, 1, 1).AddDays(l).ToString(DateFormat, Inv);
                case double d: return new DateTime(1900, 1, 1).AddDays(d).ToString(DateFormat, Inv);
                default: throw new SqlException("Explicit conversion from data type varbinary to datetime is not allowed.");
            }
        }

        public static DateTime ToDate(object v) => DateTime.ParseExact(ToDateText(v), DateFormat, Inv);

        // Text of a value: dates by CONVERT style (default: 'Dec 14 2026 10:00AM'), floats as SQL Server prints them.
        public static string ToText(object v, TypeSpec from, long style)
        {
            switch (v)
            {
                case string s:
                    if ((IsDate(from) || (style >= 0 && LooksLikeStoredDate(s))) && LooksLikeStoredDate(s))
                        return FormatDate(DateTime.ParseExact(s, DateFormat, Inv), style < 0 ? 0 : style);
                    return s;
                case long l: return IsExactDecimal(from) && from.S > 0 ? l.ToString("F" + from.S, Inv) : l.ToString(Inv);
                case double d:
                    if (IsExactDecimal(from)) return d.ToString("F" + Math.Max(0, from.S), Inv);
                    if (IsFloat(from) && style <= 0)
                    {
                        string g = d.ToString("G6", Inv);
                        int e = g.IndexOf('E');
                        if (e < 0) return g;
                        int exp = int.Parse(g.Substring(e + 1), Inv);
                        return g.Substring(0, e) + "e" + (exp < 0 ? "-" : "+") + Math.Abs(exp).ToString("000", Inv);
                    }
                    return d.ToString("R", Inv);
                case byte[] b: return Encoding.Latin1.GetString(b);
                default: return v.ToString();
            }
        }

        static readonly Dictionary<long, string> StyleFormats = new Dictionary<long, string>
        {
            [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [102] = "yyyy.MM.dd", [103] = "dd/MM/yyyy", [104] = "dd.MM.yyyy", [105] = "dd-MM-yyyy",
            [106] = "dd MMM yyyy", [107] = "MMM dd, yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss", [110] = "MM-dd-yyyy", [111] = "yyyy/MM/dd",
            [112] = "yyyyMMdd", [114] = "HH:mm:ss:fff", [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss", [21] = DateFormat,
            [25] = DateFormat, [121] = DateFormat, [126] = "yyyy-MM-ddTHH:mm:ss.fff",
        };

        static string FormatDate(DateTime d, long style)
        {
            if (style == 0 || style == 100)
                return d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.Year + " " + d.ToString("h:mmtt", Inv).PadLeft(7);
            if (StyleFormats.TryGetValue(style, out string format)) return d.ToString(format, Inv);
            throw new SqlException(style + " is not a valid style number when converting from datetime to a character string.");
        }

        // ------------------------------------------------------------------ date functions

        // The date parts the project's DATEADD and DATEDIFF use, in ticks.
        static long Ticks(string unit)
        {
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
            string v = ToText(value, null, -1), p = ToText(pattern, null, -1);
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
            string f = ToText(find, null, -1);
            string text = ToText(s, null, -1);
            return f.Length == 0 ? text : Regex.Replace(text, Regex.Escape(f), ToText(with, null, -1).Replace("$", "$$"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
