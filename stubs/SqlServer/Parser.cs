// Stands in for SQL Server in the tests: parses T-SQL batches into statements.
using System.Collections.Generic;
using System.Globalization;

namespace System.Data.SqlClient
{
    internal sealed class Parser
    {
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND","AS","ASC","BEGIN","BY","CASE","CLOSE","CREATE","CURSOR","DEALLOCATE","DECLARE","DELETE","DESC","DISTINCT",
            "DROP","ELSE","END","EXEC","EXECUTE","EXISTS","FETCH","FOR","FROM","GO","GROUP","IF","IN","INNER","INSERT","INTO",
            "IS","JOIN","LEFT","LIKE","NOT","NULL","ON","OPEN","OR","ORDER","OVER","PROCEDURE","SELECT","SET","TABLE","THEN",
            "TOP","UNION","UPDATE","VALUES","WHEN","WHERE","WHILE"
        };

        static readonly HashSet<string> KnownTypes = new HashSet<string>
        {
            "int", "bigint", "tinyint", "bit", "real", "float", "decimal", "datetime", "varchar", "nvarchar", "sysname", "uniqueidentifier",
            "varbinary", "image"
        };

        readonly string sql;
        readonly List<Token> toks;
        int pos;

        public Parser(string text)
        {
            sql = text;
            toks = Lexer.Tokenize(text);
        }

        public static List<Stmt> ParseBatch(string text)
        {
            var p = new Parser(text);
            var list = new List<Stmt>();
            while (p.Peek().Kind != Tok.End)
            {
                var s = p.ParseStatement();
                if (s != null) list.Add(s);
            }
            return list;
        }

        Token Peek(int k = 0) => toks[Math.Min(pos + k, toks.Count - 1)];
        Token Next() => toks[Math.Min(pos++, toks.Count - 1)];
        bool Accept(string word) { if (Peek().Is(word)) { pos++; return true; } return false; }
        bool AcceptOp(string op) { if (Peek().IsOp(op)) { pos++; return true; } return false; }
        void Expect(string word) { if (!Accept(word)) throw Syntax(); }
        void ExpectOp(string op) { if (!AcceptOp(op)) throw Syntax(); }
        SqlException Syntax() => new SqlException("Incorrect syntax near '" + Peek() + "'.");
        static SqlException Unsupported(string what) => new SqlException("The SQL Server stand-in does not run " + what + ".");
        static bool IsReserved(Token t) => t.Kind == Tok.Ident && !t.Quoted && Reserved.Contains(t.Text);

        string Ident()
        {
            var t = Peek();
            if (t.Kind != Tok.Ident || IsReserved(t)) throw Syntax();
            pos++;
            return t.Text;
        }

        // Object names: the schema part is dropped, sys.* keeps it.
        string ObjectName()
        {
            var parts = new List<string> { Ident() };
            while (AcceptOp(".")) parts.Add(Ident());
            return NormalizeName(parts);
        }

        public static string NormalizeName(IList<string> parts)
        {
            string last = parts[parts.Count - 1];
            if (parts.Count >= 2)
            {
                string schema = parts[parts.Count - 2];
                if (schema.Equals("sys", StringComparison.OrdinalIgnoreCase)) return "sys." + last.ToLowerInvariant();
            }
            return last;
        }

        // ---------------------------------------------------------------- statements

        Stmt ParseStatement()
        {
            var t = Peek();
            if (t.IsOp(";")) { pos++; return null; }
            if (t.Kind != Tok.Ident || t.Quoted) throw Syntax();
            switch (t.Text.ToUpperInvariant())
            {
                case "BEGIN":
                    pos++;
                    var block = new BlockStmt();
                    while (!Peek().Is("END"))
                    {
                        if (Peek().Kind == Tok.End) throw Syntax();
                        var s = ParseStatement();
                        if (s != null) block.Body.Add(s);
                    }
                    pos++;
                    return block;
                case "IF":
                    {
                        pos++;
                        var st = new IfStmt { Cond = ParseExpr() };
                        st.Then = ParseBody();
                        while (Peek().IsOp(";")) pos++;
                        if (Accept("ELSE")) st.Else = ParseBody();
                        return st;
                    }
                case "WHILE":
                    pos++;
                    return new WhileStmt { Cond = ParseExpr(), Body = ParseBody() };
                case "DECLARE": return ParseDeclare();
                case "SET": return ParseSet();
                case "SELECT": return new SelectStmt { Q = ParseQuery() };
                case "INSERT": return ParseInsert();
                case "UPDATE": return ParseUpdate();
                case "DELETE": return ParseDelete();
                case "CREATE": return ParseCreate();
                case "DROP": return ParseDrop();
                case "EXEC":
                case "EXECUTE": return ParseExec();
                case "OPEN":
                case "CLOSE":
                case "DEALLOCATE":
                    pos++;
                    return new CursorStmt { Op = t.Text.ToUpperInvariant(), Name = Ident() };
                case "FETCH":
                    {
                        pos++;
                        // Only FETCH NEXT FROM is taken; SQL Server also allows other directions
                        // such as PRIOR or FIRST, and allows leaving out FROM.
                        Expect("NEXT");
                        Expect("FROM");
                        var st = new CursorStmt { Op = "FETCH", Name = Ident() };
                        Expect("INTO");
                        do
                        {
                            if (Peek().Kind != Tok.Var) throw Syntax();
                            st.Into.Add(Next().Text.ToLowerInvariant());
                        } while (AcceptOp(","));
                        return st;
                    }
                // Any other leading word is refused, including statements SQL Server runs, such as
                // TRUNCATE, ALTER, PRINT, RETURN and MERGE.
                default:
                    throw Unsupported("the statement beginning with '" + t.Text + "'");
            }
        }

        Stmt ParseBody()
        {
            while (Peek().IsOp(";")) pos++;
            var s = ParseStatement();
            if (s == null) throw Syntax();
            return s;
        }

        Stmt ParseDeclare()
        {
            pos++;
            if (Peek().Kind == Tok.Ident)
            {
                string name = Ident();
                Expect("CURSOR");
                Expect("FOR");
                return new DeclareCursorStmt { Name = name, Q = ParseQuery() };
            }
            var st = new DeclareStmt();
            do
            {
                if (Peek().Kind != Tok.Var) throw Syntax();
                // Each variable takes just a type; SQL Server also allows AS before the type, an =
                // initial value and table variables, which all fail here.
                st.Vars.Add((Next().Text.ToLowerInvariant(), ParseType()));
            } while (AcceptOp(","));
            return st;
        }

        Stmt ParseSet()
        {
            pos++;
            if (Peek().Kind == Tok.Var)
            {
                string name = Next().Text.ToLowerInvariant();
                ExpectOp("=");
                return new SetVarStmt { Name = name, Value = ParseExpr() };
            }
            // SET NOCOUNT is the only SET option known; others that SQL Server accepts, such as
            // SET ANSI_NULLS, fail here as a syntax error.
            Expect("NOCOUNT");
            var v = Next();
            if (v.Kind == Tok.End) throw Syntax();
            return new SetNoCountStmt { On = v.Is("ON") };
        }

        Stmt ParseInsert()
        {
            pos++;
            Expect("INTO");
            var st = new InsertStmt { Table = ObjectName() };
            if (AcceptOp("("))
            {
                st.Cols = new List<string>();
                do st.Cols.Add(Ident()); while (AcceptOp(","));
                ExpectOp(")");
            }
            if (Accept("VALUES"))
            {
                st.Rows = new List<List<Expr>>();
                do
                {
                    ExpectOp("(");
                    var row = new List<Expr>();
                    do row.Add(ParseExpr()); while (AcceptOp(","));
                    ExpectOp(")");
                    st.Rows.Add(row);
                } while (AcceptOp(","));
            }
            else st.Q = ParseQuery();
            return st;
        }

        Stmt ParseUpdate()
        {
            pos++;
            var st = new UpdateStmt { Target = ObjectName() };
            Expect("SET");
            do
            {
                string col = Ident();
                ExpectOp("=");
                st.Sets.Add((col, ParseExpr()));
            } while (AcceptOp(","));
            if (Accept("WHERE")) st.Where = ParseExpr();
            return st;
        }

        Stmt ParseDelete()
        {
            pos++;
            Expect("FROM");
            var st = new DeleteStmt { Target = ObjectName() };
            if (Accept("WHERE")) st.Where = ParseExpr();
            return st;
        }

        Stmt ParseCreate()
        {
            var start = Next();
            if (Accept("TABLE")) return ParseCreateTable();
            if (Accept("VIEW"))
            {
                var v = new CreateViewStmt { Name = ObjectName() };
                Expect("AS");
                v.Q = ParseQuery();
                return v;
            }
            // Only the full word PROCEDURE is accepted, not SQL Server's PROC, parameters are not
            // read inside parentheses, and OUTPUT after a parameter makes the AS check fail.
            Expect("PROCEDURE");
            var p = new CreateProcStmt { Name = ObjectName(), Text = sql.Substring(start.Start) };
            while (Peek().Kind == Tok.Var)
            {
                var d = new ParamDef { Name = Next().Text.ToLowerInvariant() };
                d.Type = ParseType();
                if (AcceptOp("=")) d.Default = ParseArgValue();
                p.Params.Add(d);
                if (!AcceptOp(",")) break;
            }
            Expect("AS");
            while (Peek().Kind != Tok.End)
            {
                var s = ParseStatement();
                if (s != null) p.Body.Add(s);
            }
            return p;
        }

        Stmt ParseCreateTable()
        {
            var st = new CreateTableStmt { Name = ObjectName() };
            ExpectOp("(");
            do
            {
                if (Accept("PRIMARY"))
                {
                    Expect("KEY");
                    ExpectOp("(");
                    do st.Pk.Add(Ident()); while (AcceptOp(","));
                    ExpectOp(")");
                    continue;
                }
                var c = new ColumnDef { Name = Ident(), Type = ParseType() };
                // Column options stop at NULL, NOT NULL and PRIMARY KEY; SQL Server's IDENTITY,
                // DEFAULT and CONSTRAINT clauses end this loop and then fail the closing
                // parenthesis check.
                while (true)
                {
                    if (Accept("NOT")) { Expect("NULL"); c.NotNull = true; }
                    else if (Accept("NULL")) { }
                    else if (Accept("PRIMARY")) { Expect("KEY"); c.Pk = true; }
                    else break;
                }
                st.Cols.Add(c);
            } while (AcceptOp(","));
            ExpectOp(")");
            return st;
        }

        Stmt ParseDrop()
        {
            pos++;
            var st = new DropStmt();
            if (Accept("TABLE")) st.Kind = "U";
            else if (Accept("VIEW")) st.Kind = "V";
            else { Expect("PROCEDURE"); st.Kind = "P"; }
            st.Name = ObjectName();
            return st;
        }

        Stmt ParseExec()
        {
            pos++;
            var st = new ExecStmt();
            if (AcceptOp("("))
            {
                st.Dynamic = ParseExpr();
                ExpectOp(")");
                return st;
            }
            st.Proc = ObjectName();
            if (!IsArgStart(Peek())) return st;
            do
            {
                string name = null;
                if (Peek().Kind == Tok.Var && Peek(1).IsOp("="))
                {
                    name = Next().Text.ToLowerInvariant();
                    pos++;
                }
                // An OUTPUT marker after an argument, allowed in SQL Server, is not read; OUTPUT
                // then starts a new statement and is refused.
                st.Args.Add((name, ParseArgValue()));
            } while (AcceptOp(","));
            return st;
        }

        static bool IsArgStart(Token t) =>
            t.Kind == Tok.Var || t.Kind == Tok.Str || t.Kind == Tok.Num || (t.Kind == Tok.Ident && (!IsReserved(t) || t.Is("NULL")));

        // A procedure argument or parameter default: a literal, a variable, NULL or a bare word.
        Expr ParseArgValue()
        {
            var t = Peek();
            if (t.Kind == Tok.Var) { pos++; return new VarRef { Name = t.Text.ToLowerInvariant() }; }
            if (t.Is("NULL")) { pos++; return new Lit(); }
            if (t.Kind == Tok.Ident && !IsReserved(t))
            {
                pos++;
                return new Lit { Value = t.Text, Type = new TypeSpec("nvarchar", 4000) };
            }
            return ParseUnary();
        }

        TypeSpec ParseType()
        {
            var t = Peek();
            if (t.Kind != Tok.Ident) throw Syntax();
            pos++;
            var ts = new TypeSpec(t.Text);
            if (!KnownTypes.Contains(ts.Name)) throw new SqlException("Cannot find data type " + t.Text + ".");
            if (ts.Name == "sysname") return new TypeSpec("nvarchar", 128);
            if (AcceptOp("("))
            {
                if (Accept("MAX")) ts.Max = true;
                else
                {
                    ts.P = int.Parse(Next().Text, CultureInfo.InvariantCulture);
                    if (AcceptOp(",")) ts.S = int.Parse(Next().Text, CultureInfo.InvariantCulture);
                }
                ExpectOp(")");
            }
            return ts;
        }

        // ---------------------------------------------------------------- queries

        public Query ParseQuery()
        {
            var q = new Query();
            q.Cores.Add(ParseQueryTerm());
            while (Accept("UNION"))
            {
                q.Ops.Add(Accept("ALL") ? "UNION ALL" : "UNION");
                q.Cores.Add(ParseQueryTerm());
            }
            if (Accept("ORDER"))
            {
                Expect("BY");
                q.OrderBy = ParseOrderList();
            }
            return q;
        }

        List<OrderItem> ParseOrderList()
        {
            var list = new List<OrderItem>();
            do
            {
                var item = new OrderItem { E = ParseExpr() };
                if (Accept("DESC")) item.Desc = true; else Accept("ASC");
                list.Add(item);
            } while (AcceptOp(","));
            return list;
        }

        SelectCore ParseQueryTerm()
        {
            Expect("SELECT");
            var c = new SelectCore();
            if (Accept("DISTINCT")) c.Distinct = true;
            if (Accept("TOP"))
            {
                if (AcceptOp("(")) { c.Top = ParseExpr(); ExpectOp(")"); }
                else if (Peek().Kind == Tok.Num) c.Top = ParsePrimary();
                else throw Syntax();
            }
            do c.Items.Add(ParseSelectItem()); while (AcceptOp(","));
            if (Accept("FROM")) c.From = ParseTableRef();
            if (Accept("WHERE")) c.Where = ParseExpr();
            // No HAVING clause is read, unlike SQL Server; a HAVING that follows is taken as a new
            // statement and refused.
            if (Accept("GROUP"))
            {
                Expect("BY");
                do c.GroupBy.Add(ParseExpr()); while (AcceptOp(","));
            }
            return c;
        }

        SelectItem ParseSelectItem()
        {
            var t = Peek();
            if (t.Kind == Tok.Var && Peek(1).IsOp("="))
            {
                pos += 2;
                return new SelectItem { AssignVar = t.Text.ToLowerInvariant(), E = ParseExpr() };
            }
            var item = new SelectItem { E = ParseExpr() };
            // An alias needs AS here; SQL Server also takes alias = expression, which parses here
            // as a comparison.
            if (Accept("AS"))
            {
                var a = Next();
                if (a.Kind != Tok.Ident && a.Kind != Tok.Str) throw Syntax();
                item.Alias = a.Text;
            }
            return item;
        }

        TableRef ParseTableRef()
        {
            var left = ParseTablePrimary();
            while (true)
            {
                string kind;
                // Only INNER JOIN and LEFT JOIN are known; a bare JOIN, LEFT OUTER JOIN and RIGHT,
                // FULL or CROSS joins, all valid in SQL Server, end the FROM clause here.
                if (Peek().Is("INNER") && Peek(1).Is("JOIN")) { pos += 2; kind = "INNER"; }
                else if (Peek().Is("LEFT") && Peek(1).Is("JOIN")) { pos += 2; kind = "LEFT"; }
                else break;
                var right = ParseTablePrimary();
                Expect("ON");
                left = new JoinRef { L = left, R = right, Kind = kind, On = ParseExpr() };
            }
            return left;
        }

        TableRef ParseTablePrimary()
        {
            if (AcceptOp("("))
            {
                var q = ParseQuery();
                ExpectOp(")");
                // A derived table or table alias needs AS here, while SQL Server lets it be left
                // out.
                Expect("AS");
                return new DerivedTable { Q = q, Alias = Ident() };
            }
            var nt = new NamedTable { Name = ObjectName() };
            if (Accept("AS")) nt.Alias = Ident();
            return nt;
        }

        // ---------------------------------------------------------------- expressions

        public Expr ParseExpr()
        {
            var l = ParseAnd();
            while (Accept("OR")) l = new Binary { Op = "OR", L = l, R = ParseAnd() };
            return l;
        }

        Expr ParseAnd()
        {
            var l = ParseNot();
            while (Accept("AND")) l = new Binary { Op = "AND", L = l, R = ParseNot() };
            return l;
        }

        Expr ParseNot()
        {
            if (Accept("NOT")) return new NotExpr { Arg = ParseNot() };
            return ParsePredicate();
        }

        Expr ParsePredicate()
        {
            if (Accept("EXISTS"))
            {
                ExpectOp("(");
                var q = ParseQuery();
                ExpectOp(")");
                return new ExistsExpr { Sub = q };
            }
            var l = ParseAdditive();
            while (true)
            {
                var t = Peek();
                if (t.Kind == Tok.Op && (t.Text == "=" || t.Text == "<>" || t.Text == "!=" || t.Text == "<" || t.Text == ">"
                    || t.Text == "<=" || t.Text == ">="))
                {
                    pos++;
                    string op = t.Text == "!=" ? "<>" : t.Text;
                    l = new Binary { Op = op, L = l, R = ParseAdditive() };
                    continue;
                }
                bool not = false;
                if (t.Is("NOT") && (Peek(1).Is("IN") || Peek(1).Is("LIKE"))) { pos++; not = true; }
                if (Accept("IN"))
                {
                    ExpectOp("(");
                    var e = new InExpr { E = l, Not = not };
                    if (Peek().Is("SELECT")) e.Sub = ParseQuery();
                    else { e.List = new List<Expr>(); do e.List.Add(ParseExpr()); while (AcceptOp(",")); }
                    ExpectOp(")");
                    l = e;
                }
                else if (Accept("LIKE")) l = new LikeExpr { E = l, Not = not, Pattern = ParseAdditive() };
                else if (Accept("IS"))
                {
                    bool n = Accept("NOT");
                    Expect("NULL");
                    l = new IsNullExpr { E = l, Not = n };
                }
                else break;
            }
            return l;
        }

        Expr ParseAdditive()
        {
            var l = ParseMultiplicative();
            while (true)
            {
                var t = Peek();
                if (t.Kind == Tok.Op && (t.Text == "+" || t.Text == "-"))
                {
                    pos++;
                    l = new Binary { Op = t.Text, L = l, R = ParseMultiplicative() };
                }
                else return l;
            }
        }

        Expr ParseMultiplicative()
        {
            var l = ParseUnary();
            while (true)
            {
                var t = Peek();
                if (t.Kind == Tok.Op && (t.Text == "*" || t.Text == "/" || t.Text == "%"))
                {
                    pos++;
                    l = new Binary { Op = t.Text, L = l, R = ParseUnary() };
                }
                else return l;
            }
        }

        Expr ParseUnary()
        {
            // A minus sign before a number, as a value formatted from a negative number has.
            if (AcceptOp("-"))
            {
                // Only a number literal may follow the minus; SQL Server negates any numeric
                // expression, and -@x or -(a + b) throws a syntax error here.
                var arg = ParsePrimary();
                if (arg is Lit lit && lit.Value is long lv) return new Lit { Value = -lv, Type = lit.Type };
                if (arg is Lit dl && dl.Value is double dv) return new Lit { Value = -dv, Type = dl.Type };
                throw Syntax();
            }
            return ParsePrimary();
        }

        Expr ParsePrimary()
        {
            var t = Next();
            switch (t.Kind)
            {
                case Tok.Num: return NumberLiteral(t.Text);
                case Tok.Str: return new Lit { Value = t.Text, Type = new TypeSpec(t.Unicode ? "nvarchar" : "varchar", Math.Max(1, t.Text.Length)) };
                case Tok.Var: return new VarRef { Name = t.Text.ToLowerInvariant() };
                case Tok.Op:
                    if (t.Text == "(")
                    {
                        if (Peek().Is("SELECT"))
                        {
                            var q = ParseQuery();
                            ExpectOp(")");
                            return new SubqueryExpr { Sub = q };
                        }
                        var e = ParseExpr();
                        ExpectOp(")");
                        return e;
                    }
                    if (t.Text == "*") return new ColRef { Parts = new[] { "*" } };
                    break;
                case Tok.Ident:
                    if (!t.Quoted)
                    {
                        string word = t.Text.ToUpperInvariant();
                        if (word == "NULL") return new Lit();
                        if (word == "CASE") return ParseCase();
                        if (word == "CAST" && Peek().IsOp("("))
                        {
                            pos++;
                            var c = new CastExpr { Arg = ParseExpr() };
                            Expect("AS");
                            c.To = ParseType();
                            ExpectOp(")");
                            return c;
                        }
                        if (IsReserved(t) && !(Peek().IsOp("(") && word == "LEFT")) { pos--; throw Syntax(); }
                    }
                    if (Peek().IsOp("(") && !t.Quoted) return ParseCall(t.Text);
                    var parts = new List<string> { t.Text };
                    while (AcceptOp(".")) parts.Add(Ident());
                    return new ColRef { Parts = parts.ToArray() };
            }
            pos--;
            throw Syntax();
        }

        static Lit NumberLiteral(string text)
        {
            int dot = text.IndexOf('.');
            if (dot >= 0)
                return new Lit { Value = double.Parse(text, CultureInfo.InvariantCulture), Type = new TypeSpec("decimal", Math.Max(1, text.Length - 1), text.Length - dot - 1) };
            long v = long.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
            // An integer above the int range is typed bigint here; SQL Server gives such literals
            // a decimal type instead.
            return new Lit { Value = v, Type = new TypeSpec(v > int.MaxValue ? "bigint" : "int") };
        }

        Expr ParseCase()
        {
            var c = new CaseExpr();
            if (!Peek().Is("WHEN")) c.Operand = ParseExpr();
            while (Accept("WHEN"))
            {
                var w = ParseExpr();
                Expect("THEN");
                c.Whens.Add((w, ParseExpr()));
            }
            if (c.Whens.Count == 0) throw Syntax();
            if (Accept("ELSE")) c.Else = ParseExpr();
            Expect("END");
            return c;
        }

        Expr ParseCall(string name)
        {
            pos++; // (
            var f = new FuncCall { Name = name.ToLowerInvariant() };
            if (AcceptOp("*")) f.StarArg = true;
            else if (!Peek().IsOp(")"))
                do f.Args.Add(ParseExpr()); while (AcceptOp(","));
            ExpectOp(")");
            if (Accept("OVER"))
            {
                f.HasOver = true;
                ExpectOp("(");
                if (Accept("PARTITION"))
                {
                    Expect("BY");
                    f.Partition = new List<Expr>();
                    do f.Partition.Add(ParseExpr()); while (AcceptOp(","));
                }
                if (Accept("ORDER"))
                {
                    Expect("BY");
                    f.OverOrder = ParseOrderList();
                }
                ExpectOp(")");
            }
            return f;
        }
    }
}
