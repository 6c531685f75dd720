// Stand-in for SQL Server written for this project (not SQL Server): the statement and expression
// trees the parser builds and the executor runs.
using System.Collections.Generic;

namespace SqlServerStandIn
{
	// ---------- expressions ----------
	internal abstract class Expr { }

	internal sealed class LiteralExpr : Expr { public object Value; public SqlType Type; }
	internal sealed class ColumnExpr : Expr { public string Qualifier; public string Name; }          // a.b or b
	internal sealed class StarExpr : Expr { public string Qualifier; }                                 // * or a.*
	internal sealed class VarExpr : Expr { public string Name; }                                       // @x or @@x
	internal sealed class UnaryExpr : Expr { public string Op; public Expr Operand; }                  // -, +, ~, NOT
	internal sealed class BinaryExpr : Expr { public string Op; public Expr Left, Right; }           // + - * / % & | ^, = <> < > <= >=, AND, OR
	internal sealed class FuncExpr : Expr
	{
		public string Schema;     // dbo for dbo.f(...)
		public string Name;       // lower case
		public List<Expr> Args = new List<Expr>();
		public bool Star;         // COUNT(*)
		public SqlType CastType;  // CONVERT target
		public string DatePart;   // DATEADD/DATEDIFF/DATEPART first argument
	}
	internal sealed class CaseExpr : Expr { public Expr Operand; public List<Expr> Whens = new List<Expr>(), Thens = new List<Expr>(); public Expr Else; }
	internal sealed class IsNullExpr : Expr { public Expr Operand; public bool Not; }
	internal sealed class LikeExpr : Expr { public Expr Operand, Pattern, Escape; public bool Not; }
	internal sealed class BetweenExpr : Expr { public Expr Operand, Low, High; public bool Not; }
	internal sealed class InExpr : Expr { public Expr Operand; public List<Expr> List; public SelectQuery Query; public bool Not; }
	internal sealed class ExistsExpr : Expr { public SelectQuery Query; }
	internal sealed class SubqueryExpr : Expr { public SelectQuery Query; }

	// ---------- queries ----------
	internal sealed class SelectItem
	{
		public Expr Expr;          // StarExpr for * / a.*
		public string Alias;
		public string AssignVar;   // SELECT @v = expr
		public string AssignOp;    // "=", "+=", ...
	}

	internal sealed class OrderItem { public Expr Expr; public bool Desc; }

	internal abstract class TableSource { }
	internal sealed class NamedSource : TableSource { public string Schema, Name, Alias; public bool IsVariable; public string Text; }
	internal sealed class DerivedSource : TableSource { public SelectQuery Query; public string Alias; }
	internal sealed class FuncSource : TableSource { public string Name; public List<Expr> Args; public string Alias; }
	internal sealed class JoinSource : TableSource { public TableSource Left, Right; public string Kind; public Expr On; } // INNER, LEFT, RIGHT, FULL, CROSS

	internal sealed class SelectQuery
	{
		public bool Distinct;
		public Expr Top; public bool TopPercent;
		public List<SelectItem> Items = new List<SelectItem>();
		public NamedSource Into;
		public TableSource From;
		public Expr Where;
		public List<Expr> GroupBy;
		public Expr Having;
		public List<OrderItem> OrderBy;
		public SelectQuery UnionNext; public bool UnionAll;
	}

	// ---------- statements ----------
	internal abstract class Stmt { public int Pos; public string Text; }

	internal sealed class SelectStmt : Stmt { public SelectQuery Query; }
	internal sealed class InsertStmt : Stmt
	{
		public NamedSource Target; public List<string> Columns;
		public List<List<Expr>> Rows; public SelectQuery Query; public ExecStmt Exec; public bool DefaultValues;
	}
	internal sealed class SetClause { public string Column; public string Var; public string Op; public Expr Value; }
	internal sealed class UpdateStmt : Stmt { public NamedSource Target; public List<SetClause> Sets = new List<SetClause>(); public TableSource From; public Expr Where; public Expr Top; }
	internal sealed class DeleteStmt : Stmt { public NamedSource Target; public TableSource From; public Expr Where; public Expr Top; }
	internal sealed class TruncateStmt : Stmt { public NamedSource Target; }

	internal sealed class ColumnDef
	{
		public string Name; public SqlType Type; public bool? Nullable; public bool Identity; public long Seed = 1, Incr = 1;
		public Expr Default; public string DefaultName; public bool WithValues;
	}
	internal sealed class ConstraintDef
	{
		public string Name; public string Kind; // PK, UQ, FK, CK, DF
		public List<string> Columns = new List<string>(); public bool Clustered;
		public string RefTable; public List<string> RefColumns; public Expr Check; public Expr Default; public string ForColumn;
	}
	internal sealed class CreateTableStmt : Stmt { public NamedSource Name; public List<ColumnDef> Columns = new List<ColumnDef>(); public List<ConstraintDef> Constraints = new List<ConstraintDef>(); }
	internal sealed class AlterTableStmt : Stmt
	{
		public NamedSource Table; public string Action; // ADDCOLS, ADDCONSTRAINT, ALTERCOL, DROPCOLS, DROPCONSTRAINT, CHECKCONSTRAINT, NOCHECK, SETOPTS
		public List<ColumnDef> Columns; public List<ConstraintDef> Constraints; public List<string> Names;
	}
	internal sealed class CreateIndexStmt : Stmt { public string Name; public NamedSource Table; public bool Unique, Clustered; public List<string> Columns = new List<string>(), Include = new List<string>(); }
	internal sealed class DropStmt : Stmt { public string Kind; public List<NamedSource> Names = new List<NamedSource>(); public bool IfExists; public List<string> IndexTables; }
	internal sealed class CreateRoutineStmt : Stmt { public string Kind; public bool Alter; public NamedSource Name; public string Definition; public NamedSource TriggerTable; }
	internal sealed class KeyStmt : Stmt { public string Kind; public string Op; public string Name; public string Algorithm; } // MASTER/CERTIFICATE/SYMMETRIC; CREATE/OPEN/CLOSE/DROP
	internal sealed class SetOptionStmt : Stmt { public string Option; public string Value; public NamedSource Table; }
	internal sealed class DeclareVar { public string Name; public SqlType Type; public Expr Init; public CreateTableStmt TableDef; }
	internal sealed class DeclareStmt : Stmt { public List<DeclareVar> Vars = new List<DeclareVar>(); }
	internal sealed class SetVarStmt : Stmt { public string Var; public string Op; public Expr Value; }
	internal sealed class IfStmt : Stmt { public Expr Cond; public Stmt Then, Else; }
	internal sealed class WhileStmt : Stmt { public Expr Cond; public Stmt Body; }
	internal sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
	internal sealed class TryStmt : Stmt { public BlockStmt Try, Catch; }
	internal sealed class TranStmt : Stmt { public string Op; } // BEGIN, COMMIT, ROLLBACK, SAVE
	internal sealed class ReturnStmt : Stmt { public Expr Value; }
	internal sealed class BreakStmt : Stmt { public bool Continue; }
	internal sealed class GotoStmt : Stmt { public string Label; }
	internal sealed class LabelStmt : Stmt { public string Label; }
	internal sealed class ExecArg { public string Name; public Expr Value; public bool Output; public bool Default; }
	internal sealed class ExecStmt : Stmt { public string ReturnVar; public NamedSource Proc; public List<ExecArg> Args = new List<ExecArg>(); public Expr Dynamic; }
	internal sealed class PrintStmt : Stmt { public Expr Value; }
	internal sealed class RaiserrorStmt : Stmt { public List<Expr> Args; public bool Throw; }
	internal sealed class NoopStmt : Stmt { }
}
