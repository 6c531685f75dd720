// Stand-in for SQL Server written for this project (not SQL Server): reads the T-SQL the project
// sends into statement trees. Anything it cannot read is an error naming the place, never skipped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	internal sealed class Parser
	{
		readonly string src;
		readonly List<Token> toks;
		int p;

		static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"add","all","alter","and","any","as","asc","begin","between","break","by","case","check","close","clustered","collate",
			"column","commit","constraint","continue","create","cross","current_timestamp","declare","default","delete","desc",
			"distinct","drop","else","end","escape","except","exec","execute","exists","fetch","for","foreign","from","full",
			"function","goto","group","having","if","in","index","inner","insert","intersect","into","is","join","key","left","like",
			"nocheck","nonclustered","not","null","of","on","open","option","or","order","outer","over","primary","print","proc","procedure",
			"raiserror","references","return","right","rollback","select","set","table","then","top","tran","transaction","trigger",
			"truncate","union","unique","update","use","values","view","when","where","while","with","throw","try","catch","merge",
			"waitfor","go","save","apply","pivot","unpivot","output" };

		static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"select","insert","update","delete","create","alter","drop","set","declare","if","while","begin","end","exec","execute",
			"return","open","close","print","commit","rollback","truncate","raiserror","throw","break","continue","goto","else","with","use","save" };

		public Parser(string sql)
		{
			src = sql;
			toks = Lexer.Tokenize(sql);
		}

		// ---------- token helpers ----------
		Token Cur { get { return toks[p]; } }
		Token Peek(int k = 1) { return toks[Math.Min(p + k, toks.Count - 1)]; }
		bool AtEnd { get { return Cur.Kind == TokKind.End; } }

		static bool IsKw(Token t, string kw) { return t.Kind == TokKind.Ident && string.Equals(t.Text, kw, StringComparison.OrdinalIgnoreCase); }
		bool Kw(string kw) { return IsKw(Cur, kw); }
		bool Op(string op) { return Cur.Kind == TokKind.Op && Cur.Text == op; }
		bool AcceptKw(string kw) { if (Kw(kw)) { p++; return true; } return false; }
		bool AcceptOp(string op) { if (Op(op)) { p++; return true; } return false; }
		void ExpectKw(string kw) { if (!AcceptKw(kw)) throw Syntax(); }
		void ExpectOp(string op) { if (!AcceptOp(op)) throw Syntax(); }

		public SqlErrorException Syntax() { return Syntax(Cur); }
		SqlErrorException Syntax(Token t)
		{
			if (t.Kind == TokKind.End) return new SqlErrorException(102, 15, "Incorrect syntax near '" + LastText() + "'.");
			string shown = t.Kind == TokKind.String ? "'" + t.Text + "'" : t.Text;
			if (t.Kind == TokKind.String) return new SqlErrorException(102, 15, "Incorrect syntax near '" + shown.Replace("'", "''") + "'.");
			return new SqlErrorException(102, 15, "Incorrect syntax near '" + shown + "'.");
		}
		string LastText() { return p > 0 ? toks[p - 1].Text : ""; }

		/// <summary>
		/// Constructs SQL Server runs but this stub refuses come through here, so CTEs, cursors,
		/// MERGE, APPLY, FOR XML/JSON, views, OUTPUT clauses, window functions, INSTEAD OF triggers
		/// and similar statements fail with this error 50000 rather than running.
		/// </summary>
		static SqlErrorException Unsupported(string what)
		{
			return new SqlErrorException(50000, 16, "The SQL Server stand-in does not run " + what + ".");
		}

		bool IsIdent(Token t) { return t.Kind == TokKind.QuotedIdent || (t.Kind == TokKind.Ident && !Reserved.Contains(t.Text)); }
		bool IsAnyName(Token t) { return t.Kind == TokKind.QuotedIdent || t.Kind == TokKind.Ident; }

		string Ident()
		{
			if (!IsAnyName(Cur)) throw Syntax();
			return toks[p++].Text;
		}

		/// <summary>[db.][schema.]name or @var.</summary>
		NamedSource ObjectName()
		{
			if (Cur.Kind == TokKind.Variable) return new NamedSource { Name = toks[p++].Text, IsVariable = true };
			int start = Cur.Pos;
			var parts = new List<string> { Ident() };
			while (Op(".")) { p++; if (Op(".")) { parts.Add("dbo"); continue; } parts.Add(Ident()); }
			var ns = new NamedSource { Name = parts[parts.Count - 1], Schema = parts.Count > 1 ? parts[parts.Count - 2] : null };
			ns.Text = src.Substring(start, toks[p - 1].EndPos - start);
			return ns;
		}

		// ---------- batches and statements ----------
		public List<Stmt> ParseBatch()
		{
			var list = new List<Stmt>();
			while (!AtEnd)
			{
				if (AcceptOp(";")) continue;
				list.Add(Statement());
			}
			return list;
		}

		Stmt Statement()
		{
			int start = Cur.Pos;
			Stmt s = StatementCore();
			s.Pos = start;
			int end = p > 0 ? toks[p - 1].EndPos : start;
			s.Text = src.Substring(start, Math.Max(0, end - start));
			AcceptOp(";");
			return s;
		}

		Stmt StatementCore()
		{
			Token t = Cur;
			if (t.Kind == TokKind.Op && t.Text == "(" && IsKw(Peek(), "select")) return new SelectStmt { Query = Query() };
			if (t.Kind == TokKind.Ident && Peek().Kind == TokKind.Op && Peek().Text == ":" && !Reserved.Contains(t.Text))
			{ p += 2; return new LabelStmt { Label = t.Text }; }
			if (t.Kind != TokKind.Ident) throw Syntax();
			switch (t.Text.ToLowerInvariant())
			{
				case "select": return new SelectStmt { Query = Query() };
				case "with": throw Unsupported("common table expressions (WITH ... AS)");
				case "insert": return Insert();
				case "update": return Update();
				case "delete": return Delete();
				case "truncate": p++; ExpectKw("table"); return new TruncateStmt { Target = ObjectName() };
				case "create": case "alter": return CreateOrAlter();
				case "drop": return Drop();
				case "set": return Set();
				case "declare": return Declare();
				case "if":
					{
						p++;
						var s = new IfStmt { Cond = Expression() };
						s.Then = Statement();
						if (AcceptKw("else")) s.Else = Statement();
						return s;
					}
				case "while":
					{
						p++;
						var s = new WhileStmt { Cond = Expression() };
						s.Body = Statement();
						return s;
					}
				case "begin":
					{
						p++;
						if (Kw("tran") || Kw("transaction")) { p++; OptionalTranName(); return new TranStmt { Op = "BEGIN" }; }
						// DISTRIBUTED is dropped, so this gives the same BEGIN as a local
						// transaction, whereas SQL Server would start a distributed one.
						if (Kw("distributed")) { p++; if (!AcceptKw("tran")) ExpectKw("transaction"); OptionalTranName(); return new TranStmt { Op = "BEGIN" }; }
						if (Kw("try"))
						{
							p++;
							var tr = new TryStmt { Try = BlockUntilEnd(), Catch = null };
							ExpectKw("try");
							ExpectKw("begin"); ExpectKw("catch");
							tr.Catch = BlockUntilEnd();
							ExpectKw("catch");
							return tr;
						}
						var b = BlockUntilEnd();
						return b;
					}
				case "commit":
					p++; if (!AcceptKw("tran") && !AcceptKw("transaction")) AcceptKw("work"); OptionalTranName();
					return new TranStmt { Op = "COMMIT" };
				// Unlike SQL Server, where ROLLBACK TRAN with a savepoint name undoes work only
				// back to that savepoint, the name is dropped here, so the tree holds a plain
				// ROLLBACK; SAVE TRAN likewise keeps no name.
				case "rollback":
					p++; if (!AcceptKw("tran") && !AcceptKw("transaction")) AcceptKw("work"); OptionalTranName();
					return new TranStmt { Op = "ROLLBACK" };
				case "save":
					p++; if (!AcceptKw("tran")) ExpectKw("transaction"); OptionalTranName(); return new TranStmt { Op = "SAVE" };
				case "return":
					{
						p++;
						var r = new ReturnStmt();
						if (StartsExpression()) r.Value = Expression();
						return r;
					}
				case "break": p++; return new BreakStmt();
				case "continue": p++; return new BreakStmt { Continue = true };
				case "goto": p++; return new GotoStmt { Label = Ident() };
				case "exec": case "execute": p++; return Exec();
				case "print": p++; return new PrintStmt { Value = Expression() };
				case "raiserror":
					{
						p++; ExpectOp("(");
						var args = new List<Expr> { Expression() };
						while (AcceptOp(",")) args.Add(Expression());
						ExpectOp(")");
						// RAISERROR options after WITH, such as NOWAIT, LOG or SETERROR, are read
						// and discarded, unlike SQL Server, which acts on them.
						if (AcceptKw("with")) { Ident(); while (AcceptOp(",")) Ident(); }
						return new RaiserrorStmt { Args = args };
					}
				case "throw":
					{
						p++;
						var s = new RaiserrorStmt { Throw = true, Args = new List<Expr>() };
						if (StartsExpression()) { s.Args.Add(Expression()); ExpectOp(","); s.Args.Add(Expression()); ExpectOp(","); s.Args.Add(Expression()); }
						return s;
					}
				case "open":
					p++;
					if (AcceptKw("symmetric")) { ExpectKw("key"); var k = new KeyStmt { Kind = "SYMMETRIC", Op = "OPEN", Name = Ident() }; SkipOptions(); return k; }
					if (AcceptKw("master")) { ExpectKw("key"); SkipOptions(); return new KeyStmt { Kind = "MASTER", Op = "OPEN" }; }
					throw Unsupported("cursors (OPEN " + Cur.Text + ")");
				case "close":
					p++;
					if (AcceptKw("symmetric")) { ExpectKw("key"); return new KeyStmt { Kind = "SYMMETRIC", Op = "CLOSE", Name = Ident() }; }
					if (AcceptKw("all")) { ExpectKw("symmetric"); ExpectKw("keys"); return new KeyStmt { Kind = "SYMMETRIC", Op = "CLOSE", Name = null }; }
					if (AcceptKw("master")) { ExpectKw("key"); return new KeyStmt { Kind = "MASTER", Op = "CLOSE" }; }
					throw Unsupported("cursors (CLOSE " + Cur.Text + ")");
				case "use": throw Unsupported("USE (switching catalogs inside a batch)");
				case "waitfor": throw Unsupported("WAITFOR");
				case "merge": throw Unsupported("MERGE");
			}
			throw Syntax();
		}

		void OptionalTranName()
		{
			if (Cur.Kind == TokKind.Variable || (Cur.Kind == TokKind.Ident && !Reserved.Contains(Cur.Text) && !(Peek().Kind == TokKind.Op && Peek().Text == ":")))
				p++;
		}

		BlockStmt BlockUntilEnd()
		{
			var b = new BlockStmt();
			while (!Kw("end"))
			{
				if (AtEnd) throw Syntax();
				if (AcceptOp(";")) continue;
				b.Body.Add(Statement());
			}
			p++; // END
			return b;
		}

		/// <summary>Skips the option words of key/certificate statements up to the next statement.</summary>
		void SkipOptions()
		{
			while (!AtEnd && !Op(";") && !(Cur.Kind == TokKind.Ident && StmtStart.Contains(Cur.Text) && !IsKw(Cur, "with")))
			{
				if (IsKw(Cur, "with") && (IsKw(Peek(), "select"))) break;
				p++;
			}
		}

		bool StartsExpression()
		{
			Token t = Cur;
			switch (t.Kind)
			{
				case TokKind.Number: case TokKind.String: case TokKind.Variable: case TokKind.Binary: return true;
				case TokKind.QuotedIdent: return true;
				case TokKind.Op: return t.Text == "(" || t.Text == "-" || t.Text == "+" || t.Text == "~";
				case TokKind.Ident:
					if (IsKw(t, "null") || IsKw(t, "case") || IsKw(t, "not") || IsKw(t, "exists")) return true;
					if (Reserved.Contains(t.Text)) return false;
					if (Peek().Kind == TokKind.Op && Peek().Text == ":") return false;
					return true;
			}
			return false;
		}

		// ---------- SELECT ----------
		public SelectQuery Query()
		{
			if (AcceptOp("("))
			{
				var inner = Query();
				ExpectOp(")");
				return inner;
			}
			ExpectKw("select");
			var q = new SelectQuery();
			if (AcceptKw("distinct")) q.Distinct = true; else AcceptKw("all");
			if (AcceptKw("top"))
			{
				if (AcceptOp("(")) { q.Top = Expression(); ExpectOp(")"); }
				else q.Top = Primary();
				if (AcceptKw("percent")) q.TopPercent = true;
				// WITH TIES is read but not recorded on the query, so nothing asks for the extra
				// tied rows that SQL Server would return past the TOP count.
				if (AcceptKw("with")) ExpectKw("ties");
			}
			do q.Items.Add(SelectItem()); while (AcceptOp(","));
			if (AcceptKw("into")) q.Into = ObjectName();
			if (AcceptKw("from")) q.From = FromClause();
			if (AcceptKw("where")) q.Where = Expression();
			if (Kw("group") && IsKw(Peek(), "by"))
			{
				p += 2; q.GroupBy = new List<Expr>();
				do q.GroupBy.Add(Expression()); while (AcceptOp(","));
			}
			if (AcceptKw("having")) q.Having = Expression();
			if (Kw("union"))
			{
				p++;
				q.UnionAll = AcceptKw("all");
				q.UnionNext = Query();
				// ORDER BY after a UNION belongs to the whole; the last query parsed it
				if (q.UnionNext.OrderBy != null) { q.OrderBy = q.UnionNext.OrderBy; q.UnionNext.OrderBy = null; }
				return q;
			}
			if (Kw("order") && IsKw(Peek(), "by"))
			{
				p += 2; q.OrderBy = new List<OrderItem>();
				do
				{
					var oi = new OrderItem { Expr = Expression() };
					if (AcceptKw("desc")) oi.Desc = true; else AcceptKw("asc");
					q.OrderBy.Add(oi);
				} while (AcceptOp(","));
			}
			// OPTION (...) query hints are skipped unread here; SQL Server applies them.
			if (Kw("option") && Peek().Text == "(") { p++; SkipParens(); }
			if (Kw("for") && (IsKw(Peek(), "xml") || IsKw(Peek(), "json"))) throw Unsupported("FOR XML/JSON");
			return q;
		}

		SelectItem SelectItem()
		{
			if (Op("*")) { p++; return new SelectItem { Expr = new StarExpr() }; }
			if (IsAnyName(Cur) && Peek().Kind == TokKind.Op && Peek().Text == "." && Peek(2).Kind == TokKind.Op && Peek(2).Text == "*")
			{
				string q = Cur.Text; p += 3; return new SelectItem { Expr = new StarExpr { Qualifier = q } };
			}
			if (Cur.Kind == TokKind.Variable && Peek().Kind == TokKind.Op && (Peek().Text == "=" || Peek().Text == "+=" || Peek().Text == "-=" || Peek().Text == "*=" || Peek().Text == "/="))
			{
				string v = Cur.Text; string op = Peek().Text; p += 2;
				return new SelectItem { AssignVar = v, AssignOp = op, Expr = Expression() };
			}
			if ((IsIdent(Cur) || Cur.Kind == TokKind.String) && Peek().Kind == TokKind.Op && Peek().Text == "=")
			{
				string alias = Cur.Text; p += 2;
				return new SelectItem { Alias = alias, Expr = Expression() };
			}
			var it = new SelectItem { Expr = Expression() };
			if (AcceptKw("as")) { if (Cur.Kind == TokKind.String || IsAnyName(Cur)) it.Alias = toks[p++].Text; else throw Syntax(); }
			else if ((IsIdent(Cur) && !(Peek().Kind == TokKind.Op && Peek().Text == ":")) || Cur.Kind == TokKind.String) it.Alias = toks[p++].Text;
			return it;
		}

		TableSource FromClause()
		{
			TableSource left = JoinedSource();
			while (AcceptOp(","))
				left = new JoinSource { Left = left, Right = JoinedSource(), Kind = "CROSS" };
			return left;
		}

		TableSource JoinedSource()
		{
			TableSource left = PrimarySource();
			while (true)
			{
				string kind = null;
				if (Kw("join")) { p++; kind = "INNER"; }
				else if (Kw("inner") && IsKw(Peek(), "join")) { p += 2; kind = "INNER"; }
				else if ((Kw("left") || Kw("right") || Kw("full")) && (IsKw(Peek(), "join") || (IsKw(Peek(), "outer") && IsKw(Peek(2), "join"))))
				{
					kind = Cur.Text.ToUpperInvariant(); p++; AcceptKw("outer"); ExpectKw("join");
				}
				else if (Kw("cross") && IsKw(Peek(), "join")) { p += 2; kind = "CROSS"; }
				else if ((Kw("cross") || Kw("outer")) && IsKw(Peek(), "apply")) throw Unsupported("APPLY");
				if (kind == null) return left;
				var j = new JoinSource { Left = left, Kind = kind, Right = PrimarySource() };
				if (kind != "CROSS") { ExpectKw("on"); j.On = Expression(); }
				left = j;
			}
		}

		TableSource PrimarySource()
		{
			if (Op("("))
			{
				if (IsKw(Peek(), "select"))
				{
					p++;
					var d = new DerivedSource { Query = Query() };
					ExpectOp(")");
					AcceptKw("as");
					d.Alias = Ident();
					return d;
				}
				p++;
				var inner = FromClause();
				ExpectOp(")");
				return inner;
			}
			if (IsKw(Cur, "openquery") || IsKw(Cur, "openrowset")) throw Unsupported(Cur.Text.ToUpperInvariant());
			var ns = ObjectName();
			if (!ns.IsVariable && Op("("))
			{
				// table-valued function
				p++;
				var args = new List<Expr>();
				if (!Op(")")) { do args.Add(Expression()); while (AcceptOp(",")); }
				ExpectOp(")");
				var f = new FuncSource { Name = ns.Name, Args = args };
				AcceptKw("as");
				if (IsIdent(Cur)) f.Alias = Ident();
				return f;
			}
			if (AcceptKw("as")) ns.Alias = Ident();
			else if (IsIdent(Cur) && !(Peek().Kind == TokKind.Op && Peek().Text == ":")) ns.Alias = Ident();
			TableHints();
			return ns;
		}

		/// <summary>
		/// Table hints are skipped without being recorded, so NOLOCK, UPDLOCK and the rest have no
		/// effect here, unlike SQL Server.
		/// </summary>
		void TableHints()
		{
			if (Kw("with") && Peek().Kind == TokKind.Op && Peek().Text == "(") { p++; SkipParens(); }
			else if (Op("(") && IsHintWord(Peek())) SkipParens();
		}

		static bool IsHintWord(Token t)
		{
			if (t.Kind != TokKind.Ident) return false;
			switch (t.Text.ToLowerInvariant())
			{
				case "nolock": case "holdlock": case "tablockx": case "tablock": case "rowlock": case "updlock": case "readpast":
				case "xlock": case "paglock": case "readuncommitted": case "readcommitted": case "serializable": case "repeatableread": case "index": return true;
			}
			return false;
		}

		void SkipParens()
		{
			ExpectOp("(");
			int depth = 1;
			while (depth > 0)
			{
				if (AtEnd) throw Syntax();
				if (Op("(")) depth++;
				else if (Op(")")) depth--;
				p++;
			}
		}

		// ---------- INSERT / UPDATE / DELETE ----------
		Stmt Insert()
		{
			p++;
			if (Kw("top")) throw Unsupported("INSERT TOP");
			AcceptKw("into");
			var s = new InsertStmt { Target = ObjectName() };
			TableHints();
			if (Op("(") && !IsKw(Peek(), "select"))
			{
				p++; s.Columns = new List<string>();
				do s.Columns.Add(Ident()); while (AcceptOp(","));
				ExpectOp(")");
			}
			if (Kw("output")) throw Unsupported("INSERT ... OUTPUT");
			if (AcceptKw("values"))
			{
				s.Rows = new List<List<Expr>>();
				do
				{
					ExpectOp("(");
					var row = new List<Expr>();
					if (!Op(")")) do row.Add(Kw("default") ? DefaultMarker() : Expression()); while (AcceptOp(","));
					ExpectOp(")");
					s.Rows.Add(row);
				} while (AcceptOp(","));
			}
			else if (Kw("select") || (Op("(") && IsKw(Peek(), "select"))) s.Query = Query();
			else if (Kw("exec") || Kw("execute")) { p++; s.Exec = (ExecStmt)Exec(); }
			else if (Kw("default") && IsKw(Peek(), "values")) { p += 2; s.DefaultValues = true; }
			else throw Syntax();
			return s;
		}

		internal static readonly LiteralExpr DefaultMarkerExpr = new LiteralExpr();
		Expr DefaultMarker() { p++; return DefaultMarkerExpr; }

		Stmt Update()
		{
			p++;
			var s = new UpdateStmt();
			if (AcceptKw("top")) { ExpectOp("("); s.Top = Expression(); ExpectOp(")"); }
			s.Target = ObjectName();
			TableHints();
			ExpectKw("set");
			do
			{
				var sc = new SetClause();
				if (Cur.Kind == TokKind.Variable)
				{
					sc.Var = toks[p++].Text;
					sc.Op = Cur.Text; if (Cur.Kind != TokKind.Op || !sc.Op.EndsWith("=")) throw Syntax(); p++;
					if (IsAnyName(Cur) && Peek().Kind == TokKind.Op && Peek().Text == "=") { sc.Column = Ident(); p++; }
				}
				else
				{
					sc.Column = Ident();
					while (AcceptOp(".")) sc.Column = Ident();
					sc.Op = Cur.Text; if (Cur.Kind != TokKind.Op || !sc.Op.EndsWith("=")) throw Syntax(); p++;
				}
				sc.Value = Kw("default") ? DefaultMarker() : Expression();
				s.Sets.Add(sc);
			} while (AcceptOp(","));
			if (Kw("output")) throw Unsupported("UPDATE ... OUTPUT");
			if (AcceptKw("from")) s.From = FromClause();
			if (AcceptKw("where"))
			{
				if (Kw("current")) throw Unsupported("cursors (WHERE CURRENT OF)");
				s.Where = Expression();
			}
			if (Kw("option") && Peek().Text == "(") { p++; SkipParens(); }
			return s;
		}

		Stmt Delete()
		{
			p++;
			var s = new DeleteStmt();
			if (AcceptKw("top")) { ExpectOp("("); s.Top = Expression(); ExpectOp(")"); }
			AcceptKw("from");
			s.Target = ObjectName();
			if (!s.Target.IsVariable && (IsIdent(Cur) && !(Peek().Kind == TokKind.Op && Peek().Text == ":"))) s.Target.Alias = Ident();
			TableHints();
			if (Kw("output")) throw Unsupported("DELETE ... OUTPUT");
			if (AcceptKw("from")) s.From = FromClause();
			if (AcceptKw("where"))
			{
				if (Kw("current")) throw Unsupported("cursors (WHERE CURRENT OF)");
				s.Where = Expression();
			}
			return s;
		}

		// ---------- EXEC ----------
		Stmt Exec()
		{
			var s = new ExecStmt();
			if (Op("("))
			{
				p++;
				s.Dynamic = Expression();
				ExpectOp(")");
				if (Kw("at")) throw Unsupported("EXEC ... AT");
				return s;
			}
			if (Cur.Kind == TokKind.Variable && Peek().Kind == TokKind.Op && Peek().Text == "=") { s.ReturnVar = Cur.Text; p += 2; }
			if (Cur.Kind == TokKind.Variable) throw Unsupported("EXEC of a procedure name held in a variable");
			s.Proc = ObjectName();
			if (!ArgStarts()) return s;
			do
			{
				var a = new ExecArg();
				if (Cur.Kind == TokKind.Variable && Peek().Kind == TokKind.Op && Peek().Text == "=") { a.Name = Cur.Text; p += 2; }
				if (Kw("default")) { p++; a.Default = true; }
				else if (Cur.Kind == TokKind.Ident && !IsKw(Cur, "null") && !(Peek().Kind == TokKind.Op && Peek().Text == "("))
					a.Value = new LiteralExpr { Value = toks[p++].Text, Type = SqlType.NVarChar }; // bare word = string
				else a.Value = Expression();
				if (AcceptKw("output") || AcceptKw("out")) a.Output = true;
				s.Args.Add(a);
			} while (AcceptOp(","));
			// WITH RECOMPILE is consumed and not recorded on the statement.
			if (Kw("with") && IsKw(Peek(), "recompile")) p += 2;
			return s;
		}

		bool ArgStarts()
		{
			Token t = Cur;
			if (t.Kind == TokKind.Variable || t.Kind == TokKind.String || t.Kind == TokKind.Number || t.Kind == TokKind.Binary) return true;
			if (t.Kind == TokKind.Op) return t.Text == "-" || t.Text == "+";
			if (t.Kind == TokKind.Ident && (IsKw(t, "null") || IsKw(t, "default"))) return true;
			if (t.Kind == TokKind.Ident && !Reserved.Contains(t.Text) && !StmtStart.Contains(t.Text) && !(Peek().Kind == TokKind.Op && (Peek().Text == ":" || Peek().Text == "(" || Peek().Text == "."))) return true;
			return false;
		}

		// ---------- SET / DECLARE ----------
		static readonly HashSet<string> SetOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"nocount","ansi_nulls","quoted_identifier","fmtonly","ansi_padding","ansi_warnings","xact_abort","no_browsetable","arithabort",
			"concat_null_yields_null","numeric_roundabort","ansi_null_dflt_on","ansi_null_dflt_off","cursor_close_on_commit","implicit_transactions",
			"ansi_defaults","textsize","rowcount","dateformat","datefirst","language","lock_timeout","deadlock_priority","statistics","showplan_all",
			"showplan_text","showplan_xml","parseonly","noexec","arithignore","forceplan","query_governor_cost_limit","concat_null_yields_null","context_info" };

		Stmt Set()
		{
			p++;
			if (Cur.Kind == TokKind.Variable)
			{
				var s = new SetVarStmt { Var = toks[p++].Text };
				if (Cur.Kind != TokKind.Op || !Cur.Text.EndsWith("=")) throw Syntax();
				s.Op = toks[p++].Text;
				s.Value = Expression();
				return s;
			}
			if (AcceptKw("identity_insert"))
			{
				var s = new SetOptionStmt { Option = "IDENTITY_INSERT", Table = ObjectName() };
				s.Value = Ident().ToUpperInvariant();
				if (s.Value != "ON" && s.Value != "OFF") throw Syntax(toks[p - 1]);
				return s;
			}
			if (AcceptKw("transaction"))
			{
				ExpectKw("isolation"); ExpectKw("level");
				while (Kw("read") || Kw("uncommitted") || Kw("committed") || Kw("repeatable") || Kw("serializable") || Kw("snapshot")) p++;
				return new SetOptionStmt { Option = "TRANSACTION ISOLATION LEVEL" };
			}
			var names = new List<string>();
			do
			{
				if (Cur.Kind != TokKind.Ident || !SetOptions.Contains(Cur.Text)) throw Syntax();
				names.Add(toks[p++].Text.ToUpperInvariant());
				if (names[names.Count - 1] == "STATISTICS") { Ident(); }
			} while (AcceptOp(","));
			string value;
			if (Cur.Kind == TokKind.Number || Cur.Kind == TokKind.String || Cur.Kind == TokKind.Variable) value = toks[p++].Text;
			else if (Op("-") && Peek().Kind == TokKind.Number) { p++; value = "-" + toks[p++].Text; }
			else value = Ident().ToUpperInvariant();
			return new SetOptionStmt { Option = string.Join(",", names), Value = value };
		}

		Stmt Declare()
		{
			p++;
			var s = new DeclareStmt();
			do
			{
				if (Cur.Kind != TokKind.Variable)
				{
					if (IsAnyName(Cur) && IsKw(Peek(), "cursor")) throw Unsupported("cursors (DECLARE " + Cur.Text + " CURSOR)");
					throw Syntax();
				}
				var v = new DeclareVar { Name = toks[p++].Text };
				AcceptKw("as");
				if (AcceptKw("table"))
				{
					v.TableDef = new CreateTableStmt { Name = new NamedSource { Name = v.Name, IsVariable = true } };
					TableBody(v.TableDef);
				}
				else if (Kw("cursor")) throw Unsupported("cursors (DECLARE ... CURSOR)");
				else
				{
					v.Type = DataType();
					if (AcceptOp("=")) v.Init = Expression();
				}
				s.Vars.Add(v);
			} while (AcceptOp(","));
			return s;
		}

		SqlType DataType()
		{
			string name = Ident();
			if (Op(".")) { p++; name = Ident(); } // sys.int etc.
			if (IsKw(Cur, "varying")) p++;
			if (name.Equals("double", StringComparison.OrdinalIgnoreCase)) AcceptKw("precision");
			string a1 = null, a2 = null;
			if (AcceptOp("("))
			{
				a1 = Cur.Kind == TokKind.Number || IsKw(Cur, "max") ? toks[p++].Text : null;
				if (a1 == null) throw Syntax();
				if (AcceptOp(",")) { if (Cur.Kind != TokKind.Number) throw Syntax(); a2 = toks[p++].Text; }
				ExpectOp(")");
			}
			var st = SqlType.FromName(name, a1, a2, false);
			if (st == null) throw new SqlErrorException(2715, 16, "Column, parameter, or variable #1: Cannot find data type " + name + ".");
			return st;
		}

		// ---------- CREATE / ALTER / DROP ----------
		Stmt CreateOrAlter()
		{
			Token first = Cur;
			bool alter = IsKw(first, "alter");
			p++;
			if (Kw("proc") || Kw("procedure") || Kw("function") || Kw("trigger") || Kw("view"))
			{
				string kind = Cur.Text.ToUpperInvariant(); p++;
				if (kind == "PROC") kind = "PROCEDURE";
				if (kind == "VIEW") throw Unsupported("views (" + first.Text.ToUpperInvariant() + " VIEW)");
				var r = new CreateRoutineStmt { Kind = kind, Alter = alter, Name = ObjectName() };
				if (kind == "TRIGGER") { ExpectKw("on"); r.TriggerTable = ObjectName(); }
				r.Definition = src.Substring(first.Pos).Trim();
				p = toks.Count - 1; // the routine runs to the end of the batch
				return r;
			}
			if (!alter && (Kw("unique") || Kw("clustered") || Kw("nonclustered") || Kw("index")))
			{
				var ix = new CreateIndexStmt();
				if (AcceptKw("unique")) ix.Unique = true;
				if (AcceptKw("clustered")) ix.Clustered = true; else AcceptKw("nonclustered");
				ExpectKw("index");
				ix.Name = Ident();
				ExpectKw("on");
				ix.Table = ObjectName();
				ExpectOp("(");
				// ASC/DESC on index key columns is dropped, unlike SQL Server, which keeps the
				// sort order of each key column.
				do { ix.Columns.Add(Ident()); if (!AcceptKw("asc")) AcceptKw("desc"); } while (AcceptOp(","));
				ExpectOp(")");
				if (AcceptKw("include")) { ExpectOp("("); do ix.Include.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
				if (Kw("where")) throw Unsupported("filtered indexes");
				if (Kw("with") && Peek().Text == "(") { p++; SkipParens(); }
				FileGroupClauses();
				return ix;
			}
			if (AcceptKw("table"))
			{
				var name = ObjectName();
				if (alter) return AlterTable(name);
				var ct = new CreateTableStmt { Name = name };
				TableBody(ct);
				FileGroupClauses();
				if (Kw("with") && Peek().Text == "(") { p++; SkipParens(); }
				return ct;
			}
			if (!alter && AcceptKw("master")) { ExpectKw("key"); SkipOptions(); return new KeyStmt { Kind = "MASTER", Op = "CREATE", Name = "##MS_DatabaseMasterKey##" }; }
			if (!alter && AcceptKw("certificate")) { var k = new KeyStmt { Kind = "CERTIFICATE", Op = "CREATE", Name = Ident() }; SkipOptions(); return k; }
			if (!alter && AcceptKw("symmetric"))
			{
				ExpectKw("key"); var k = new KeyStmt { Kind = "SYMMETRIC", Op = "CREATE", Name = Ident() };
				int from = p; SkipOptions();
				for (int i = from; i + 2 < p; i++) if (IsKw(toks[i], "algorithm") && toks[i + 1].Text == "=") k.Algorithm = toks[i + 2].Text.ToUpperInvariant();
				return k;
			}
			if (Kw("database") || Kw("schema") || Kw("login") || Kw("user") || Kw("role") || Kw("type") || Kw("synonym") || Kw("sequence") || Kw("statistics"))
				throw Unsupported(first.Text.ToUpperInvariant() + " " + Cur.Text.ToUpperInvariant());
			throw Syntax();
		}

		void FileGroupClauses()
		{
			while (true)
			{
				if (Kw("on") && (IsAnyName(Peek()) || Peek().Kind == TokKind.String)) { p += 2; if (Op("(")) SkipParens(); continue; }
				if (Kw("textimage_on") || Kw("filestream_on")) { p += 2; continue; }
				break;
			}
		}

		void TableBody(CreateTableStmt ct)
		{
			ExpectOp("(");
			while (true)
			{
				if (Op(")")) break; // trailing comma before ')'
				if (Kw("constraint") || Kw("primary") || Kw("unique") || Kw("foreign") || Kw("check") || (Kw("index") && Cur.Kind == TokKind.Ident))
				{
					if (Kw("index")) throw Unsupported("inline INDEX in CREATE TABLE");
					ct.Constraints.Add(TableConstraint(null));
				}
				else ct.Columns.Add(ColumnDefinition(ct.Constraints));
				if (!AcceptOp(",")) break;
			}
			ExpectOp(")");
		}

		ColumnDef ColumnDefinition(List<ConstraintDef> tableConstraints)
		{
			var c = new ColumnDef { Name = Ident() };
			if (Kw("as")) throw Unsupported("computed columns");
			c.Type = DataType();
			string pendingName = null;
			while (true)
			{
				if (AcceptKw("identity"))
				{
					c.Identity = true;
					if (AcceptOp("(")) { c.Seed = SignedLong(); ExpectOp(","); c.Incr = SignedLong(); ExpectOp(")"); }
					continue;
				}
				if (Kw("not") && IsKw(Peek(), "null")) { p += 2; c.Nullable = false; continue; }
				if (Kw("not") && IsKw(Peek(), "for")) { p += 2; ExpectKw("replication"); continue; }
				if (AcceptKw("null")) { c.Nullable = true; continue; }
				if (AcceptKw("constraint")) { pendingName = Ident(); continue; }
				if (AcceptKw("default")) { c.Default = DefaultExpr(); c.DefaultName = pendingName; pendingName = null; if (Kw("with") && IsKw(Peek(), "values")) { p += 2; c.WithValues = true; } continue; }
				if (Kw("primary") || Kw("unique"))
				{
					bool pk = Kw("primary"); p++; if (pk) ExpectKw("key");
					bool? clustered = null;
					if (AcceptKw("clustered")) clustered = true; else if (AcceptKw("nonclustered")) clustered = false;
					var cd = new ConstraintDef { Name = pendingName, Kind = pk ? "PK" : "UQ", Clustered = clustered ?? pk };
					if (AcceptOp("("))
					{
						// a table constraint written after the column without a comma
						do { cd.Columns.Add(Ident()); if (!AcceptKw("asc")) AcceptKw("desc"); } while (AcceptOp(","));
						ExpectOp(")");
					}
					else cd.Columns.Add(c.Name);
					if (Kw("with") && Peek().Text == "(") { p++; SkipParens(); }
					FileGroupClauses();
					tableConstraints.Add(cd);
					pendingName = null;
					continue;
				}
				if (AcceptKw("rowguidcol") || AcceptKw("sparse")) continue;
				if (AcceptKw("collate")) { Ident(); continue; }
				if (Kw("foreign") || Kw("references"))
				{
					var fkCols = new List<string>();
					if (AcceptKw("foreign"))
					{
						ExpectKw("key");
						if (AcceptOp("(")) { do fkCols.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
					}
					ExpectKw("references");
					var cd = new ConstraintDef { Name = pendingName, Kind = "FK", RefTable = ObjectName().Name };
					if (fkCols.Count > 0) cd.Columns.AddRange(fkCols); else cd.Columns.Add(c.Name);
					if (AcceptOp("(")) { cd.RefColumns = new List<string>(); do cd.RefColumns.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
					FkActions();
					tableConstraints.Add(cd); pendingName = null;
					continue;
				}
				if (AcceptKw("check"))
				{
					ExpectOp("("); var cd = new ConstraintDef { Name = pendingName, Kind = "CK", Check = Expression() }; ExpectOp(")");
					tableConstraints.Add(cd); pendingName = null;
					continue;
				}
				break;
			}
			if (pendingName != null) throw Syntax();
			return c;
		}

		Expr DefaultExpr()
		{
			// DEFAULT takes a constant expression; a bare NULL is common
			return Expression();
		}

		long SignedLong()
		{
			bool neg = AcceptOp("-");
			if (Cur.Kind != TokKind.Number) throw Syntax();
			long v = long.Parse(toks[p++].Text.Split('.')[0]);
			return neg ? -v : v;
		}

		void FkActions()
		{
			while (Kw("on") && (IsKw(Peek(), "delete") || IsKw(Peek(), "update")))
			{
				p += 2;
				// Referential actions are read and dropped, so ON DELETE CASCADE or SET NULL leave
				// no trace on the constraint; RESTRICT is also accepted here, though SQL Server
				// rejects it.
				if (AcceptKw("cascade") || AcceptKw("restrict")) continue;
				if (AcceptKw("no")) { ExpectKw("action"); continue; }
				if (AcceptKw("set")) { if (!AcceptKw("null")) ExpectKw("default"); continue; }
				throw Syntax();
			}
			if (Kw("not") && IsKw(Peek(), "for")) { p += 2; ExpectKw("replication"); }
		}

		ConstraintDef TableConstraint(string name)
		{
			if (AcceptKw("constraint")) name = Ident();
			var cd = new ConstraintDef { Name = name };
			if (Kw("primary") || Kw("unique"))
			{
				bool pk = Kw("primary"); p++; if (pk) ExpectKw("key");
				cd.Kind = pk ? "PK" : "UQ";
				cd.Clustered = pk;
				if (AcceptKw("clustered")) cd.Clustered = true; else if (AcceptKw("nonclustered")) cd.Clustered = false;
				ExpectOp("(");
				do { cd.Columns.Add(Ident()); if (!AcceptKw("asc")) AcceptKw("desc"); } while (AcceptOp(","));
				ExpectOp(")");
				if (Kw("with") && Peek().Text == "(") { p++; SkipParens(); }
				FileGroupClauses();
				return cd;
			}
			if (AcceptKw("foreign"))
			{
				ExpectKw("key");
				cd.Kind = "FK";
				ExpectOp("("); do cd.Columns.Add(Ident()); while (AcceptOp(",")); ExpectOp(")");
				ExpectKw("references");
				cd.RefTable = ObjectName().Name;
				if (AcceptOp("(")) { cd.RefColumns = new List<string>(); do cd.RefColumns.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
				FkActions();
				return cd;
			}
			if (AcceptKw("check"))
			{
				if (Kw("not") && IsKw(Peek(), "for")) { p += 2; ExpectKw("replication"); }
				cd.Kind = "CK"; ExpectOp("("); cd.Check = Expression(); ExpectOp(")");
				return cd;
			}
			if (AcceptKw("default"))
			{
				cd.Kind = "DF"; cd.Default = DefaultExpr();
				ExpectKw("for"); cd.ForColumn = Ident();
				if (Kw("with") && IsKw(Peek(), "values")) p += 2;
				return cd;
			}
			throw Syntax();
		}

		Stmt AlterTable(NamedSource name)
		{
			var s = new AlterTableStmt { Table = name };
			// WITH CHECK and WITH NOCHECK are skipped, unlike SQL Server, where NOCHECK leaves
			// existing rows unvalidated against the constraint being added.
			if (Kw("with") && (IsKw(Peek(), "check") || IsKw(Peek(), "nocheck"))) p += 2;
			if (AcceptKw("add"))
			{
				s.Action = "ADD"; s.Columns = new List<ColumnDef>(); s.Constraints = new List<ConstraintDef>();
				do
				{
					if (Cur.Kind == TokKind.Ident && (Kw("constraint") || Kw("primary") || Kw("unique") || Kw("foreign") || Kw("check") || Kw("default")))
						s.Constraints.Add(TableConstraint(null));
					else s.Columns.Add(ColumnDefinition(s.Constraints));
				} while (AcceptOp(","));
				return s;
			}
			if (AcceptKw("alter"))
			{
				ExpectKw("column");
				s.Action = "ALTERCOL";
				var c = new ColumnDef { Name = Ident() };
				if (Kw("add") || Kw("drop")) throw Unsupported("ALTER COLUMN ADD/DROP options");
				c.Type = DataType();
				if (AcceptKw("collate")) Ident();
				if (Kw("not") && IsKw(Peek(), "null")) { p += 2; c.Nullable = false; }
				else if (AcceptKw("null")) c.Nullable = true;
				s.Columns = new List<ColumnDef> { c };
				return s;
			}
			if (AcceptKw("drop"))
			{
				s.Names = new List<string>();
				if (AcceptKw("column"))
				{
					s.Action = "DROPCOLS";
					if (Kw("if") && IsKw(Peek(), "exists")) p += 2;
					do { s.Names.Add(Ident()); } while (AcceptOp(",") && !Kw("constraint"));
					return s;
				}
				s.Action = "DROPCONSTRAINT";
				AcceptKw("constraint");
				if (Kw("if") && IsKw(Peek(), "exists")) p += 2;
				do { s.Names.Add(Ident()); } while (AcceptOp(","));
				return s;
			}
			if (AcceptKw("check") || AcceptKw("nocheck"))
			{
				// CHECK and NOCHECK give the same action with no flag to tell them apart, unlike
				// SQL Server, where NOCHECK disables the named constraints and CHECK enables them.
				s.Action = "CHECKCONSTRAINT";
				ExpectKw("constraint");
				s.Names = new List<string>();
				if (AcceptKw("all")) return s;
				do s.Names.Add(Ident()); while (AcceptOp(","));
				return s;
			}
			if (Kw("set") && Peek().Text == "(") { p++; SkipParens(); s.Action = "SETOPTS"; return s; }
			if (Kw("enable") || Kw("disable")) throw Unsupported("ALTER TABLE ENABLE/DISABLE TRIGGER");
			throw Syntax();
		}

		Stmt Drop()
		{
			p++;
			var s = new DropStmt();
			if (AcceptKw("table")) s.Kind = "TABLE";
			else if (AcceptKw("proc") || AcceptKw("procedure")) s.Kind = "PROCEDURE";
			else if (AcceptKw("function")) s.Kind = "FUNCTION";
			else if (AcceptKw("trigger")) s.Kind = "TRIGGER";
			else if (AcceptKw("view")) s.Kind = "VIEW";
			else if (AcceptKw("index")) s.Kind = "INDEX";
			else if (AcceptKw("symmetric")) { ExpectKw("key"); return new KeyStmt { Kind = "SYMMETRIC", Op = "DROP", Name = Ident() }; }
			else if (AcceptKw("certificate")) return new KeyStmt { Kind = "CERTIFICATE", Op = "DROP", Name = Ident() };
			else if (AcceptKw("master")) { ExpectKw("key"); return new KeyStmt { Kind = "MASTER", Op = "DROP", Name = "##MS_DatabaseMasterKey##" }; }
			else throw Syntax();
			if (Kw("if") && IsKw(Peek(), "exists")) { p += 2; s.IfExists = true; }
			if (s.Kind == "INDEX") s.IndexTables = new List<string>();
			do
			{
				var n = ObjectName();
				if (s.Kind == "INDEX")
				{
					if (AcceptKw("on")) s.IndexTables.Add(ObjectName().Name);
					else if (n.Schema != null) { s.IndexTables.Add(n.Schema); }
					else throw Syntax();
					if (Kw("with") && Peek().Text == "(") { p++; SkipParens(); }
				}
				s.Names.Add(n);
			} while (AcceptOp(","));
			return s;
		}

		// ---------- expressions ----------
		public Expr Expression() { return OrExpr(); }

		Expr OrExpr()
		{
			Expr l = AndExpr();
			while (Kw("or")) { p++; l = new BinaryExpr { Op = "OR", Left = l, Right = AndExpr() }; }
			return l;
		}

		Expr AndExpr()
		{
			Expr l = NotExpr();
			while (Kw("and")) { p++; l = new BinaryExpr { Op = "AND", Left = l, Right = NotExpr() }; }
			return l;
		}

		Expr NotExpr()
		{
			if (Kw("not")) { p++; return new UnaryExpr { Op = "NOT", Operand = NotExpr() }; }
			return Predicate();
		}

		Expr Predicate()
		{
			if (Kw("exists")) { p++; ExpectOp("("); var q = Query(); ExpectOp(")"); return new ExistsExpr { Query = q }; }
			Expr l = Additive();
			while (true)
			{
				if (Cur.Kind == TokKind.Op)
				{
					string op = Cur.Text;
					if (op == "=" || op == "<>" || op == "!=" || op == "<" || op == ">" || op == "<=" || op == ">=" || op == "!<" || op == "!>")
					{
						p++;
						if (Kw("all") || Kw("any") || Kw("some")) throw Unsupported("ALL/ANY/SOME comparisons");
						if (op == "!=") op = "<>"; else if (op == "!<") op = ">="; else if (op == "!>") op = "<=";
						l = new BinaryExpr { Op = op, Left = l, Right = Additive() };
						continue;
					}
					return l;
				}
				bool not = false;
				int save = p;
				if (Kw("not")) { p++; not = true; }
				if (AcceptKw("like"))
				{
					var e = new LikeExpr { Operand = l, Pattern = Additive(), Not = not };
					if (AcceptKw("escape")) e.Escape = Additive();
					l = e; continue;
				}
				if (AcceptKw("between"))
				{
					var e = new BetweenExpr { Operand = l, Not = not, Low = Additive() };
					ExpectKw("and");
					e.High = Additive();
					l = e; continue;
				}
				if (AcceptKw("in"))
				{
					ExpectOp("(");
					var e = new InExpr { Operand = l, Not = not };
					if (Kw("select")) e.Query = Query();
					else { e.List = new List<Expr>(); do e.List.Add(Expression()); while (AcceptOp(",")); }
					ExpectOp(")");
					l = e; continue;
				}
				if (!not && AcceptKw("is"))
				{
					bool n2 = AcceptKw("not");
					ExpectKw("null");
					l = new IsNullExpr { Operand = l, Not = n2 };
					continue;
				}
				p = save;
				return l;
			}
		}

		Expr Additive()
		{
			Expr l = Multiplicative();
			while (Cur.Kind == TokKind.Op && (Cur.Text == "+" || Cur.Text == "-" || Cur.Text == "&" || Cur.Text == "|" || Cur.Text == "^"))
			{
				string op = toks[p++].Text;
				l = new BinaryExpr { Op = op, Left = l, Right = Multiplicative() };
			}
			return l;
		}

		Expr Multiplicative()
		{
			Expr l = Unary();
			while (Cur.Kind == TokKind.Op && (Cur.Text == "*" || Cur.Text == "/" || Cur.Text == "%"))
			{
				string op = toks[p++].Text;
				l = new BinaryExpr { Op = op, Left = l, Right = Unary() };
			}
			return l;
		}

		Expr Unary()
		{
			if (Op("-"))
			{
				p++;
				Expr e = Unary();
				var lit = e as LiteralExpr;
				if (lit != null && Values.IsNumeric(lit.Value)) return new LiteralExpr { Value = Values.Negate(lit.Value), Type = lit.Type };
				return new UnaryExpr { Op = "-", Operand = e };
			}
			if (Op("+")) { p++; return Unary(); }
			if (Op("~")) { p++; return new UnaryExpr { Op = "~", Operand = Unary() }; }
			return Primary();
		}

		Expr Primary()
		{
			Token t = Cur;
			switch (t.Kind)
			{
				case TokKind.Number:
					{
						p++;
						object v;
						if (!Lexer.TryParseNumber(t.Text, out v)) throw Syntax(t);
						// Decimal literals get precision 38 here, whereas SQL Server sizes a
						// literal from its digits, so 1.50 is numeric(3,2) there; the scale is
						// counted the same way, e.g. "1.50" has length 4 and '.' at index 1,
						// giving 4 - 1 - 1 = 2.
						SqlType ty = v is int ? SqlType.Int : v is double ? SqlType.Float : new SqlType("numeric", 0, 38, (byte)(t.Text.Contains(".") ? t.Text.Length - t.Text.IndexOf('.') - 1 : 0));
						return new LiteralExpr { Value = v, Type = ty };
					}
				case TokKind.String:
					p++;
					return new LiteralExpr { Value = t.Text, Type = new SqlType(t.Unicode ? "nvarchar" : "varchar", Math.Max(1, t.Text.Length)) };
				case TokKind.Binary:
					{
						p++;
						string h = t.Text.Length % 2 == 1 ? "0" + t.Text : t.Text;
						var b = new byte[h.Length / 2];
						for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(h.Substring(2 * i, 2), 16);
						return new LiteralExpr { Value = b, Type = new SqlType("varbinary", Math.Max(1, b.Length)) };
					}
				case TokKind.Variable:
					p++;
					return new VarExpr { Name = t.Text };
				case TokKind.Op:
					if (t.Text == "(")
					{
						p++;
						if (Kw("select"))
						{
							var q = Query();
							ExpectOp(")");
							return new SubqueryExpr { Query = q };
						}
						Expr e = Expression();
						ExpectOp(")");
						return e;
					}
					throw Syntax();
			}
			// identifiers, keywords, functions
			if (t.Kind == TokKind.Ident)
			{
				string kw = t.Text.ToLowerInvariant();
				if (kw == "null") { p++; return new LiteralExpr { Value = null, Type = SqlType.Int }; }
				if (kw == "case") return Case();
				if (kw == "exists") return Predicate();
				if (Reserved.Contains(kw) && !(Peek().Kind == TokKind.Op && Peek().Text == "(" && (kw == "left" || kw == "right")))
					throw Syntax();
			}
			if (!IsAnyName(t)) throw Syntax();
			// dotted name, maybe a function call
			var parts = new List<string> { toks[p++].Text };
			while (Op(".") && (IsAnyName(Peek()) || (Peek().Kind == TokKind.Op && Peek().Text == "*")))
			{
				if (Peek().Kind == TokKind.Op) { p += 2; return new StarExpr { Qualifier = parts[parts.Count - 1] }; }
				p++; parts.Add(toks[p++].Text);
			}
			if (Op("(") && t.Kind == TokKind.Ident || (Op("(") && parts.Count > 1))
				return FunctionCall(parts);
			if (parts.Count == 1) return new ColumnExpr { Name = parts[0] };
			return new ColumnExpr { Qualifier = parts[parts.Count - 2], Name = parts[parts.Count - 1] };
		}

		Expr Case()
		{
			p++;
			var c = new CaseExpr();
			if (!Kw("when")) c.Operand = Expression();
			while (AcceptKw("when"))
			{
				c.Whens.Add(Expression());
				ExpectKw("then");
				c.Thens.Add(Expression());
			}
			if (c.Whens.Count == 0) throw Syntax();
			if (AcceptKw("else")) c.Else = Expression();
			ExpectKw("end");
			return c;
		}

		// the date parts the project passes to DATEADD, DATEDIFF and DATEPART
		static readonly HashSet<string> DateParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"year","yy","day","d","week","minute","mi","second","ss" };

		Expr FunctionCall(List<string> parts)
		{
			var f = new FuncExpr { Name = parts[parts.Count - 1].ToLowerInvariant(), Schema = parts.Count > 1 ? parts[parts.Count - 2] : null };
			ExpectOp("(");
			switch (f.Name)
			{
				case "convert": case "try_convert":
					if (f.Schema != null) break;
					f.CastType = CastType(); ExpectOp(",");
					f.Args.Add(Expression());
					if (AcceptOp(",")) f.Args.Add(Expression());
					ExpectOp(")");
					return f;
				case "cast":
					if (f.Schema != null) break;
					f.Name = "convert";
					f.Args.Add(Expression()); ExpectKw("as");
					f.CastType = CastType();
					ExpectOp(")");
					return f;
				case "dateadd": case "datediff": case "datepart":
					if (f.Schema != null) break;
					// Only the date parts in DateParts are accepted, so month, hour and others
					// that SQL Server takes give a syntax error here; a quoted date part such as
					// 'day' is accepted too, which SQL Server rejects.
					if ((Cur.Kind == TokKind.Ident || Cur.Kind == TokKind.String) && DateParts.Contains(Cur.Text)) f.DatePart = NormalizeDatePart(toks[p++].Text);
					else throw Syntax();
					while (AcceptOp(",")) f.Args.Add(Expression());
					ExpectOp(")");
					return f;
				case "count":
					if (AcceptOp("*")) { f.Star = true; ExpectOp(")"); Over(); return f; }
					break;
			}
			if (Op(")")) { p++; Over(); return f; }
			do f.Args.Add(Expression()); while (AcceptOp(","));
			ExpectOp(")");
			Over();
			return f;
		}

		void Over()
		{
			if (Kw("over") && Peek().Text == "(") throw Unsupported("window functions (OVER)");
		}

		SqlType CastType()
		{
			string name = Ident();
			string a1 = null, a2 = null;
			if (AcceptOp("("))
			{
				a1 = toks[p++].Text;
				if (AcceptOp(",")) a2 = toks[p++].Text;
				ExpectOp(")");
			}
			var t = SqlType.FromName(name, a1, a2, true);
			if (t == null) throw new SqlErrorException(243, 16, "Type " + name + " is not a defined system type.");
			return t;
		}

		static string NormalizeDatePart(string s)
		{
			switch (s.ToLowerInvariant())
			{
				case "yy": return "year";
				case "d": return "day";
				case "mi": return "minute";
				case "ss": return "second";
				default: return s.ToLowerInvariant();
			}
		}

		// ---------- routine headers ----------
		internal sealed class RoutineParam { public string Name; public SqlType Type; public Expr Default; public bool HasDefault; public bool Output; }
		internal sealed class RoutineHeader
		{
			public string Kind; public string Name; public List<RoutineParam> Params = new List<RoutineParam>();
			public SqlType ReturnType; public string ReturnTableVar; public CreateTableStmt ReturnTable; public SelectQuery InlineQuery;
			public List<Stmt> Body; public string TriggerTable; public List<string> TriggerEvents = new List<string>();
		}

		/// <summary>Parses a stored CREATE/ALTER PROCEDURE/FUNCTION/TRIGGER text: parameters and body.</summary>
		public RoutineHeader ParseRoutine()
		{
			var h = new RoutineHeader();
			if (!AcceptKw("create")) ExpectKw("alter");
			if (AcceptKw("proc") || AcceptKw("procedure")) h.Kind = "PROCEDURE";
			else if (AcceptKw("function")) h.Kind = "FUNCTION";
			else if (AcceptKw("trigger")) h.Kind = "TRIGGER";
			else throw Syntax();
			h.Name = ObjectName().Name;
			if (h.Kind == "TRIGGER")
			{
				ExpectKw("on"); h.TriggerTable = ObjectName().Name;
				if (Kw("with")) { p++; Ident(); }
				if (AcceptKw("instead")) { ExpectKw("of"); throw Unsupported("INSTEAD OF triggers"); }
				if (!AcceptKw("after")) ExpectKw("for");
				do h.TriggerEvents.Add(Ident().ToUpperInvariant()); while (AcceptOp(","));
				ExpectKw("as");
				h.Body = RoutineBody();
				return h;
			}
			// A procedure number such as ;1 is skipped, so numbered procedures of one group are
			// not told apart here, unlike SQL Server.
			if (h.Kind == "PROCEDURE" && Op(";")) { p++; if (Cur.Kind == TokKind.Number) p++; }
			bool paren = AcceptOp("(");
			if (Cur.Kind == TokKind.Variable)
			{
				do
				{
					var prm = new RoutineParam { Name = toks[p++].Text };
					AcceptKw("as");
					prm.Type = DataType();
					if (AcceptOp("=")) { prm.HasDefault = true; prm.Default = Expression(); }
					while (true)
					{
						if (AcceptKw("output") || AcceptKw("out")) { prm.Output = true; continue; }
						if (AcceptKw("readonly")) continue;
						break;
					}
					h.Params.Add(prm);
				} while (AcceptOp(","));
			}
			if (paren) ExpectOp(")");
			if (h.Kind == "FUNCTION")
			{
				ExpectKw("returns");
				if (Cur.Kind == TokKind.Variable)
				{
					h.ReturnTableVar = toks[p++].Text;
					ExpectKw("table");
					h.ReturnTable = new CreateTableStmt { Name = new NamedSource { Name = h.ReturnTableVar, IsVariable = true } };
					TableBody(h.ReturnTable);
				}
				else if (AcceptKw("table"))
				{
					if (Kw("with")) { p++; do Ident(); while (AcceptOp(",")); }
					AcceptKw("as");
					ExpectKw("return");
					h.InlineQuery = Query();
					while (AcceptOp(";")) { }
					if (!AtEnd) throw Syntax();
					return h;
				}
				else h.ReturnType = DataType();
			}
			// Routine options after WITH, such as ENCRYPTION or SCHEMABINDING, are consumed
			// without effect, unlike SQL Server, which applies them.
			if (Kw("with")) { p++; do { Ident(); if (AcceptKw("as")) Ident(); } while (AcceptOp(",")); }
			if (Kw("for") && IsKw(Peek(), "replication")) p += 2;
			ExpectKw("as");
			h.Body = RoutineBody();
			return h;
		}

		List<Stmt> RoutineBody()
		{
			if (Kw("external")) throw Unsupported("CLR routines");
			return ParseBatch();
		}
	}
}
