// Stands in for SQL Server in the tests: writes T-SQL queries and expressions as SQLite SQL, with variables
// bound as parameters and T-SQL's functions, conversions and collation kept; also works out result types.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Data.SqlClient
{
    internal sealed class OutCol { public string Name; public TypeSpec Type; }
    internal sealed class Source { public string Alias, Name; public List<OutCol> Cols; }
    internal sealed class Scope { public Scope Parent; public List<Source> Sources = new List<Source>(); }

    internal sealed class Translator
    {
        readonly Session session;
        readonly Frame frame;
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        public Translator(Session s, Frame f) { session = s; frame = f; }

        public static string Q(string name) => "`" + name.Replace("`", "``") + "`";
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static string Literal(object v)
        {
            switch (v)
            {
                case null: return "NULL";
                case long l: return l.ToString(CultureInfo.InvariantCulture);
                case double d:
                    string s = d.ToString("R", CultureInfo.InvariantCulture);
                    return s.Contains('.') || s.Contains('E') ? s : s + ".0";
                default: return "'" + v.ToString().Replace("'", "''") + "'";
            }
        }

        // ---------------------------------------------------------------- queries

        public string Query(Query q, Scope outer, out List<OutCol> cols)
        {
            var sb = new StringBuilder();
            cols = null;
            bool single = q.Cores.Count == 1;
            Scope coreScope = null;
            for (int i = 0; i < q.Cores.Count; i++)
            {
                if (i > 0) sb.Append(' ').Append(q.Ops[i - 1]).Append(' ');
                var core = q.Cores[i];
                if (!single && core.Top != null) throw new SqlException("The SQL Server stand-in runs TOP in a query without UNION only.");
                sb.Append(Core(core, outer, out var c, out coreScope));
                if (cols == null) cols = c;
                else
                {
                    if (c.Count != cols.Count)
                        throw new SqlException("All queries combined using a UNION operator must have an equal number of expressions in their target lists.");
                    for (int k = 0; k < c.Count; k++) cols[k] = new OutCol { Name = cols[k].Name, Type = Values.Higher(cols[k].Type, c[k].Type) };
                }
            }
            if (q.OrderBy.Count > 0)
            {
                var scope = single ? coreScope : new Scope { Parent = outer };
                sb.Append(" ORDER BY ").Append(string.Join(", ", q.OrderBy.Select(o => Expr(o.E, scope) + (o.Desc ? " DESC" : ""))));
            }
            if (single && q.Cores[0].Top != null) sb.Append(" LIMIT ").Append(Top(q.Cores[0].Top, outer));
            return sb.ToString();
        }

        string Top(Expr top, Scope outer) => "tsql_cast(" + Expr(top, outer ?? new Scope()) + ", 'bigint', -1, -1, NULL)";

        public string Core(SelectCore c, Scope outer, out List<OutCol> cols, out Scope scope)
        {
            var sc = scope = new Scope { Parent = outer };
            string from = c.From != null ? " FROM " + Table(c.From, sc, outer) : "";
            cols = new List<OutCol>();
            var items = new List<string>();
            for (int i = 0; i < c.Items.Count; i++)
            {
                var item = c.Items[i];
                if (item.E is ColRef star && star.IsStar)
                {
                    foreach (var src in sc.Sources) cols.AddRange(src.Cols);
                    items.Add("*");
                    continue;
                }
                string name = item.Alias ?? (item.E is ColRef r ? r.Parts[r.Parts.Length - 1] : null);
                items.Add(Expr(item.E, scope) + " AS " + Q(name ?? "__c" + i));
                cols.Add(new OutCol { Name = name ?? "", Type = Infer(item.E, scope) });
            }
            var sb = new StringBuilder("SELECT ");
            if (c.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", items)).Append(from);
            if (c.Where != null) sb.Append(" WHERE ").Append(Expr(c.Where, scope));
            if (c.GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", c.GroupBy.Select(g => Expr(g, sc))));
            return sb.ToString();
        }

        public string Table(TableRef t, Scope scope, Scope outer)
        {
            switch (t)
            {
                case NamedTable n:
                    {
                        var cols = session.GetColumns(n.Name) ?? throw new SqlException("Invalid object name '" + n.Name + "'.");
                        if (n.Name == "sys.partitions") session.CountRows();
                        scope.Sources.Add(new Source { Name = n.Name, Alias = n.Alias, Cols = cols });
                    }
                    return Q(n.Name) + (n.Alias != null ? " AS " + Q(n.Alias) : "");
                case DerivedTable d:
                    {
                        string sql = Query(d.Q, outer, out var cols);
                        scope.Sources.Add(new Source { Alias = d.Alias, Cols = cols });
                        return "(" + sql + ") AS " + Q(d.Alias);
                    }
                case JoinRef j:
                    {
                        string l = Table(j.L, scope, outer);
                        string r = Table(j.R, scope, outer);
                        // Any join kind other than INNER runs as a LEFT JOIN here, RIGHT and FULL
                        // included.
                        return l + " " + (j.Kind == "INNER" ? "JOIN" : "LEFT JOIN") + " " + r + " ON " + Expr(j.On, scope);
                    }
            }
            throw new InvalidOperationException();
        }

        static string Qualifier(ColRef c) => Parser.NormalizeName(c.Parts.Take(c.Parts.Length - 1).ToList());

        public static OutCol Resolve(ColRef c, Scope sc)
        {
            string col = c.Parts[c.Parts.Length - 1];
            string qual = c.Parts.Length > 1 ? Qualifier(c) : null;
            for (var s = sc; s != null; s = s.Parent)
                foreach (var src in s.Sources)
                {
                    if (qual != null && !Eq(src.Alias, qual) && !(src.Alias == null && Eq(src.Name, qual))) continue;
                    var hit = src.Cols?.FirstOrDefault(x => Eq(x.Name, col));
                    if (hit != null) return hit;
                }
            return null;
        }

        // ---------------------------------------------------------------- expressions

        public string Expr(Expr e, Scope sc)
        {
            switch (e)
            {
                case Lit l: return Literal(l.Value);
                case VarRef v: return Param(v.Name);
                case ColRef c:
                    if (c.IsStar) throw new SqlException("Incorrect syntax near '*'.");
                    return c.Parts.Length == 1 ? Q(c.Parts[0]) : Q(Qualifier(c)) + "." + Q(c.Parts[c.Parts.Length - 1]);
                case CastExpr ce:
                    {
                        var from = Infer(ce.Arg, sc);
                        return Cast(Expr(ce.Arg, sc), ce.To, from);
                    }
                case NotExpr n: return "(NOT " + Expr(n.Arg, sc) + ")";
                case Binary b: return Binary(b, sc);
                case InExpr ie:
                    {
                        string x = Expr(ie.E, sc);
                        if (ie.Sub != null) return "(" + x + " COLLATE NOCASE " + (ie.Not ? "NOT " : "") + "IN (" + Query(ie.Sub, sc, out _) + "))";
                        var xt = Infer(ie.E, sc);
                        var items = ie.List.Select(i =>
                        {
                            string xi = x, li = Expr(i, sc);
                            Coerce(ref xi, xt, ref li, Infer(i, sc));
                            return li;
                        });
                        return "(" + x + " COLLATE NOCASE " + (ie.Not ? "NOT " : "") + "IN (" + string.Join(", ", items) + "))";
                    }
                case LikeExpr le:
                    return "(" + (le.Not ? "NOT " : "") + "tsql_like(" + Expr(le.E, sc) + ", " + Expr(le.Pattern, sc) + "))";
                case IsNullExpr isn: return "(" + Expr(isn.E, sc) + (isn.Not ? " IS NOT NULL)" : " IS NULL)");
                case ExistsExpr ex: return "EXISTS (" + Query(ex.Sub, sc, out _) + ")";
                case SubqueryExpr sq: return "(" + Query(sq.Sub, sc, out _) + ")";
                case CaseExpr ce:
                    {
                        var sb = new StringBuilder("CASE");
                        if (ce.Operand != null) sb.Append(' ').Append(Expr(ce.Operand, sc));
                        foreach (var (w, t) in ce.Whens) sb.Append(" WHEN ").Append(Expr(w, sc)).Append(" THEN ").Append(Expr(t, sc));
                        if (ce.Else != null) sb.Append(" ELSE ").Append(Expr(ce.Else, sc));
                        return sb.Append(" END").ToString();
                    }
                case FuncCall f: return Function(f, sc);
            }
            throw new InvalidOperationException(e.GetType().Name);
        }

        public static string Cast(string sql, TypeSpec to, TypeSpec from) =>
            "tsql_cast(" + sql + ", '" + to.Name + "', " + (to.Max ? int.MaxValue : to.P) + ", " + to.S + ", " + Literal(from?.Name) + ")";

        string Param(string name)
        {
            object value;
            if (name.StartsWith("@@", StringComparison.Ordinal)) value = session.Global(name);
            else
            {
                if (frame == null || !frame.Vars.TryGetValue(name, out var v)) throw new SqlException("Must declare the scalar variable \"" + name + "\".");
                value = v.Value;
            }
            var sb = new StringBuilder("@");
            foreach (char ch in name) sb.Append(char.IsLetterOrDigit(ch) ? ch.ToString() : ch == '_' ? "__" : "_" + (int)ch);
            string p = sb.ToString();
            Params[p] = value;
            return p;
        }

        TypeSpec VarType(string name)
        {
            // Every @@ global is typed int here, whereas SQL Server types some others, @@VERSION
            // for one, as nvarchar.
            if (name.StartsWith("@@", StringComparison.Ordinal)) return new TypeSpec("int");
            return frame != null && frame.Vars.TryGetValue(name, out var v) ? v.Type : null;
        }

        // Implicit conversion of comparison operands, by T-SQL's type precedence.
        static void Coerce(ref string l, TypeSpec lt, ref string r, TypeSpec rt)
        {
            if (Values.IsDate(lt) && !Values.IsDate(rt)) r = "tsql_todatetime(" + r + ")";
            else if (Values.IsDate(rt) && !Values.IsDate(lt)) l = "tsql_todatetime(" + l + ")";
            else if (Values.IsNumeric(lt) && Values.IsChar(rt)) r = Cast(r, lt, rt);
            else if (Values.IsChar(lt) && Values.IsNumeric(rt)) l = Cast(l, rt, lt);
        }

        string Binary(Binary b, Scope sc)
        {
            string l = Expr(b.L, sc), r = Expr(b.R, sc);
            switch (b.Op)
            {
                case "AND": case "OR": return "(" + l + " " + b.Op + " " + r + ")";
                case "=": case "<>": case "<": case ">": case "<=": case ">=":
                    Coerce(ref l, Infer(b.L, sc), ref r, Infer(b.R, sc));
                    // SQLite's NOCASE collation folds only ASCII letters and counts trailing
                    // spaces, whereas a case-insensitive SQL Server collation also folds other
                    // letters, and its = ignores trailing spaces.
                    return "(" + l + " " + b.Op + " " + r + " COLLATE NOCASE)";
                case "+":
                    {
                        var lt = Infer(b.L, sc);
                        var rt = Infer(b.R, sc);
                        if (Values.IsChar(lt) && Values.IsChar(rt)) return "(" + l + " || " + r + ")";
                        return "(" + l + " + " + r + ")";
                    }
                case "/": return "tsql_div(" + l + ", " + r + ")";
                case "%": return "tsql_mod(" + l + ", " + r + ")";
                default: return "(" + l + " " + b.Op + " " + r + ")";
            }
        }

        string Function(FuncCall f, Scope sc)
        {
            string A(int i) => i < f.Args.Count ? Expr(f.Args[i], sc) : "NULL";
            void Need(int min, int max)
            {
                if (f.Args.Count < min || f.Args.Count > max || f.StarArg && f.Name != "count" && f.Name != "count_big")
                    throw new SqlException("The " + f.Name + " function requires " + (min == max ? min.ToString() : min + " to " + max) + " argument(s).");
            }
            string Unit() =>
                f.Args.Count > 0 && f.Args[0] is ColRef u && u.Parts.Length == 1 ? "'" + Values.NormalizeUnit(u.Parts[0]) + "'"
                : throw new SqlException("Invalid parameter 1 specified for " + f.Name + ".");
            string Call(string name, int args) => name + "(" + string.Join(", ", Enumerable.Range(0, args).Select(A)) + ")";
            if (f.HasOver && f.Name != "row_number") throw new SqlException("The SQL Server stand-in runs OVER with ROW_NUMBER only.");
            switch (f.Name)
            {
                case "count":
                case "count_big":
                    if (f.StarArg) return "count(*)";
                    Need(1, 1);
                    return "count(" + A(0) + ")";
                case "sum": case "min": case "max":
                    Need(1, 1);
                    return f.Name + "(" + A(0) + ")";
                case "avg":
                    {
                        Need(1, 1);
                        string avg = "avg(" + A(0) + ")";
                        return Values.IsInteger(Infer(f.Args[0], sc)) ? "CAST(" + avg + " AS INTEGER)" : avg;
                    }
                case "stdev":
                    Need(1, 1);
                    return "tsql_stdev(" + A(0) + ")";
                case "row_number":
                    {
                        if (!f.HasOver) throw new SqlException("The function 'row_number' must have an OVER clause.");
                        var parts = new List<string>();
                        if (f.Partition != null) parts.Add("PARTITION BY " + string.Join(", ", f.Partition.Select(p => Expr(p, sc))));
                        if (f.OverOrder != null) parts.Add("ORDER BY " + string.Join(", ", f.OverOrder.Select(o => Expr(o.E, sc) + (o.Desc ? " DESC" : ""))));
                        return "row_number() OVER (" + string.Join(" ", parts) + ")";
                    }
                case "isnull":
                    {
                        Need(2, 2);
                        string a0 = A(0), a1 = A(1);
                        var t0 = Infer(f.Args[0], sc);
                        if (t0 != null && !Values.Higher(t0, Infer(f.Args[1], sc)).Name.Equals(t0.Name)) a1 = Cast(a1, t0, Infer(f.Args[1], sc));
                        return "ifnull(" + a0 + ", " + a1 + ")";
                    }
                case "nullif": Need(2, 2); return Call("nullif", 2);
                case "lower": Need(1, 1); return Call("tsql_lower", 1);
                case "left": Need(2, 2); return Call("tsql_left", 2);
                case "replace": Need(3, 3); return Call("tsql_replace", 3);
                case "getdate": Need(0, 0); return "tsql_getdate()";
                case "getutcdate": Need(0, 0); return "tsql_getutcdate()";
                case "dateadd": Need(3, 3); return "tsql_dateadd(" + Unit() + ", " + A(1) + ", " + A(2) + ")";
                case "datediff": Need(3, 3); return "tsql_datediff(" + Unit() + ", " + A(1) + ", " + A(2) + ")";
                // Only the one-argument form is taken; SQL Server's OBJECT_ID also accepts an
                // object type as a second argument.
                case "object_id": Need(1, 1); return "(SELECT id FROM main.tsql_objects WHERE name = " + A(0) + ")";
                case "serverproperty":
                    {
                        // The two properties the project reads, from what the stand-in is; any other is NULL.
                        Need(1, 1);
                        string property = (f.Args[0] as Lit)?.Value as string;
                        if (Eq(property, "ProductVersion")) return Literal(session.SqliteVersion);
                        if (Eq(property, "Edition")) return Literal("SQL Server stand-in on SQLite");
                        return "NULL";
                    }
            }
            // Any built-in function not handled above raises this error here, even where SQL
            // Server has it.
            throw new SqlException("'" + f.Name + "' is not a recognized built-in function name.");
        }

        // ---------------------------------------------------------------- types

        public TypeSpec Infer(Expr e, Scope sc)
        {
            switch (e)
            {
                case Lit l: return l.Type;
                case VarRef v: return VarType(v.Name);
                case ColRef c: return c.IsStar ? null : Resolve(c, sc)?.Type;
                case CastExpr ce: return ce.To;
                case Binary b:
                    switch (b.Op)
                    {
                        case "+": case "-":
                            {
                                var lt = Infer(b.L, sc);
                                var rt = Infer(b.R, sc);
                                // The concatenation type has a fixed length of 4000 or 8000,
                                // whereas SQL Server adds the operands' lengths.
                                if (Values.IsChar(lt) && Values.IsChar(rt)) return Values.Higher(lt, rt).Name.StartsWith("n") ? new TypeSpec("nvarchar", 4000) : new TypeSpec("varchar", 8000);
                                var t = Values.Higher(lt, rt);
                                // Precision is fixed at 38 here, whereas SQL Server takes max(s1,
                                // s2) + max(p1 - s1, p2 - s2) + 1, capped at 38; the scale,
                                // max(s1, s2), matches.
                                return Values.IsExactDecimal(t) ? new TypeSpec("decimal", 38, Math.Max(Values.IsExactDecimal(lt) ? lt.S : 0, Values.IsExactDecimal(rt) ? rt.S : 0)) : t;
                            }
                        case "*": case "/": case "%": case "&": case "|": case "^":
                            {
                                var t = Values.Higher(Infer(b.L, sc), Infer(b.R, sc));
                                // A decimal result gets precision 38 and no scale argument here,
                                // whereas SQL Server derives the scale from both operands, s1 + s2
                                // for multiplication.
                                return Values.IsExactDecimal(t) ? new TypeSpec("decimal", 38) : t;
                            }
                        default: return null;
                    }
                case SubqueryExpr sq:
                    Query(sq.Sub, sc, out var cols);
                    return cols.Count > 0 ? cols[0].Type : null;
                case CaseExpr ce:
                    {
                        TypeSpec t = null;
                        foreach (var (_, then) in ce.Whens) t = Values.Higher(t, Infer(then, sc));
                        return ce.Else != null ? Values.Higher(t, Infer(ce.Else, sc)) : t;
                    }
                case FuncCall f: return InferFunction(f, sc);
            }
            return null;
        }

        TypeSpec InferFunction(FuncCall f, Scope sc)
        {
            TypeSpec Arg(int i) => i < f.Args.Count ? Infer(f.Args[i], sc) : null;
            TypeSpec Text(int i) { var t = Arg(i); return Values.IsChar(t) ? t : new TypeSpec("varchar", 8000); }
            switch (f.Name)
            {
                case "count": case "datediff": case "object_id":
                    return new TypeSpec("int");
                case "count_big": case "row_number": return new TypeSpec("bigint");
                case "sum":
                    {
                        var t = Arg(0);
                        if (Values.IsInteger(t)) return new TypeSpec(t.Name == "bigint" ? "bigint" : "int");
                        return Values.IsFloat(t) ? new TypeSpec("float") : t;
                    }
                case "avg":
                    {
                        var t = Arg(0);
                        return t != null && t.Name == "real" ? new TypeSpec("float") : t;
                    }
                case "min": case "max": case "nullif":
                    return Arg(0);
                case "stdev":
                    return new TypeSpec("float");
                case "isnull": return Arg(0) ?? Arg(1);
                case "left": case "replace": case "lower":
                    return Text(0);
                // DATEADD is typed datetime whatever its date argument, whereas SQL Server returns
                // the argument's own type, so a date or datetime2 input stays date or datetime2
                // there.
                case "getdate": case "getutcdate": case "dateadd": return new TypeSpec("datetime");
                // SQL Server types SERVERPROPERTY as sql_variant; it is nvarchar(128) here.
                case "serverproperty": return new TypeSpec("nvarchar", 128);
            }
            return null;
        }
    }
}
