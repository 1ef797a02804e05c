// Stands in for SQL Server in the tests: the parsed form of T-SQL batches.
using System.Collections.Generic;

namespace System.Data.SqlClient
{
    internal sealed class TypeSpec
    {
        public string Name;      // lower case T-SQL type name
        public int P = -1, S = -1;
        public bool Max;

        public TypeSpec(string name, int p = -1, int s = -1) { Name = name.ToLowerInvariant(); P = p; S = s; }
        public override string ToString() => Name + (Max ? "(max)" : P >= 0 ? "(" + P + (S >= 0 ? "," + S : "") + ")" : "");
    }

    internal abstract class Expr { }
    internal sealed class Lit : Expr { public object Value; public TypeSpec Type; }
    internal sealed class VarRef : Expr { public string Name; }
    internal sealed class ColRef : Expr { public string[] Parts; public bool IsStar => Parts[Parts.Length - 1] == "*"; }
    internal sealed class FuncCall : Expr
    {
        public string Name; public List<Expr> Args = new List<Expr>(); public bool StarArg;
        public List<Expr> Partition; public List<OrderItem> OverOrder; public bool HasOver;
    }
    internal sealed class CastExpr : Expr { public Expr Arg; public TypeSpec To; }
    internal sealed class NotExpr : Expr { public Expr Arg; }
    internal sealed class Binary : Expr { public string Op; public Expr L, R; }
    internal sealed class InExpr : Expr { public Expr E; public List<Expr> List; public Query Sub; public bool Not; }
    internal sealed class LikeExpr : Expr { public Expr E, Pattern; public bool Not; }
    internal sealed class IsNullExpr : Expr { public Expr E; public bool Not; }
    internal sealed class ExistsExpr : Expr { public Query Sub; }
    internal sealed class SubqueryExpr : Expr { public Query Sub; }
    internal sealed class CaseExpr : Expr { public Expr Operand; public List<(Expr When, Expr Then)> Whens = new List<(Expr, Expr)>(); public Expr Else; }

    internal sealed class OrderItem { public Expr E; public bool Desc; }
    internal sealed class SelectItem { public Expr E; public string Alias; public string AssignVar; }
    internal sealed class SelectCore
    {
        public bool Distinct; public Expr Top;
        public List<SelectItem> Items = new List<SelectItem>();
        public TableRef From;
        public Expr Where; public List<Expr> GroupBy = new List<Expr>();
    }
    internal sealed class Query
    {
        public List<SelectCore> Cores = new List<SelectCore>();
        public List<string> Ops = new List<string>();
        public List<OrderItem> OrderBy = new List<OrderItem>();
    }

    internal abstract class TableRef { }
    internal sealed class NamedTable : TableRef { public string Name, Alias; }
    internal sealed class DerivedTable : TableRef { public Query Q; public string Alias; }
    internal sealed class JoinRef : TableRef { public TableRef L, R; public string Kind; public Expr On; }

    internal abstract class Stmt { }
    internal sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    internal sealed class IfStmt : Stmt { public Expr Cond; public Stmt Then, Else; }
    internal sealed class WhileStmt : Stmt { public Expr Cond; public Stmt Body; }
    internal sealed class DeclareStmt : Stmt { public List<(string Name, TypeSpec Type)> Vars = new List<(string, TypeSpec)>(); }
    internal sealed class DeclareCursorStmt : Stmt { public string Name; public Query Q; }
    internal sealed class SetVarStmt : Stmt { public string Name; public Expr Value; }
    internal sealed class SetNoCountStmt : Stmt { public bool On; }
    internal sealed class SelectStmt : Stmt { public Query Q; }
    internal sealed class InsertStmt : Stmt
    {
        public string Table; public List<string> Cols; public List<List<Expr>> Rows; public Query Q;
    }
    internal sealed class UpdateStmt : Stmt
    {
        public string Target; public List<(string Col, Expr Value)> Sets = new List<(string, Expr)>(); public Expr Where;
    }
    internal sealed class DeleteStmt : Stmt { public string Target; public Expr Where; }
    internal sealed class ColumnDef
    {
        public string Name; public TypeSpec Type; public bool NotNull, Pk;
    }
    internal sealed class CreateTableStmt : Stmt { public string Name; public List<ColumnDef> Cols = new List<ColumnDef>(); public List<string> Pk = new List<string>(); }
    internal sealed class CreateViewStmt : Stmt { public string Name; public Query Q; }
    internal sealed class ParamDef { public string Name; public TypeSpec Type; public Expr Default; }
    internal sealed class CreateProcStmt : Stmt
    {
        public string Name, Text;
        public List<ParamDef> Params = new List<ParamDef>(); public List<Stmt> Body = new List<Stmt>();
    }
    internal sealed class DropStmt : Stmt { public string Kind, Name; }
    internal sealed class ExecStmt : Stmt
    {
        public string Proc; public Expr Dynamic;
        public List<(string Name, Expr Value)> Args = new List<(string, Expr)>();
    }
    internal sealed class CursorStmt : Stmt { public string Op, Name; public List<string> Into = new List<string>(); }
}
