// Stands in for SQL Server in the tests: splits T-SQL text into tokens.
using System.Collections.Generic;
using System.Text;

namespace System.Data.SqlClient
{
    internal enum Tok { Ident, Var, Str, Num, Op, End }

    internal sealed class Token
    {
        public Tok Kind;
        public string Text;      // identifier name (unquoted), variable name, string value, number or operator
        public bool Quoted;      // [bracketed] identifier
        public bool Unicode;     // N'...'
        public int Start;        // position in the source text

        public bool Is(string word) => Kind == Tok.Ident && !Quoted && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == Tok.Op && Text == op;
        public override string ToString() => Kind == Tok.End ? "end of batch" : Text;
    }

    internal static class Lexer
    {
        static readonly string[] TwoCharOps = { "<=", ">=", "<>", "!=" };

        public static List<Token> Tokenize(string sql)
        {
            var list = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                // An unclosed block comment just runs to the end of the text here, while SQL
                // Server rejects it for a missing end comment mark.
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                var t = new Token { Start = i };
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    t.Unicode = true;
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlException("Unclosed quotation mark after the character string '" + sb + "'.");
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    t.Kind = Tok.Str;
                    t.Text = sb.ToString();
                }
                else if (c == '[')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlException("Unclosed quotation mark after the character string '" + sb + "'.");
                        if (sql[i] == ']')
                        {
                            if (i + 1 < n && sql[i + 1] == ']') { sb.Append(']'); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    t.Kind = Tok.Ident;
                    t.Quoted = true;
                    t.Text = sb.ToString();
                }
                else if (char.IsDigit(c))
                {
                    // Numbers are only digits with an optional fraction; SQL Server also reads
                    // forms such as 1e3, .5 and 0x1F, which split into other tokens here.
                    int s = i;
                    while (i < n && char.IsDigit(sql[i])) i++;
                    if (i < n && sql[i] == '.') { i++; while (i < n && char.IsDigit(sql[i])) i++; }
                    t.Kind = Tok.Num;
                    t.Text = sql.Substring(s, i - s);
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    int s = i;
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '@')) i++;
                    t.Text = sql.Substring(s, i - s);
                    t.Kind = c == '@' ? Tok.Var : Tok.Ident;
                }
                else
                {
                    // Double quotes are not read as a quoted name, as SQL Server does with
                    // QUOTED_IDENTIFIER on; each quote becomes a one-character operator.
                    t.Kind = Tok.Op;
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    if (two != null && Array.IndexOf(TwoCharOps, two) >= 0) { t.Text = two; i += 2; }
                    else { t.Text = c.ToString(); i++; }
                }
                list.Add(t);
            }
            list.Add(new Token { Kind = Tok.End, Text = "", Start = n });
            return list;
        }
    }
}
