// Stand-in for SQL Server written for this project (not SQL Server): SELECT (joins, WHERE, GROUP BY,
// ORDER BY, TOP, DISTINCT, UNION, subqueries) and expression evaluation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	/// <summary>
	/// Evaluates SELECT statements against in-memory tables. A FROM clause becomes a list of tuples
	/// with one row slot per source, and a Scope maps each column name to a (source, column)
	/// position, caching every lookup. Sources are joined by nested loops, which switch to a hash
	/// of the right side when the ON condition holds a column-equals-column pair of like types.
	/// RowEnvs filters the tuples with WHERE and folds them into groups. RunQuery then projects the
	/// select list and applies DISTINCT, UNION, ORDER BY and TOP. Eval and TypeOf walk expression
	/// trees and follow each Env's Outer link, so correlated subqueries see the enclosing row.
	/// </summary>
	internal sealed class SourceDesc
	{
		public string Name, Alias;
		public List<Column> Columns;
		public Table Table;
		public bool Matches(string q)
		{
			if (q == null) return true;
			if (Alias != null) return string.Equals(Alias, q, StringComparison.OrdinalIgnoreCase);
			return string.Equals(Name, q, StringComparison.OrdinalIgnoreCase);
		}
	}

	internal sealed class Scope
	{
		public readonly List<SourceDesc> Sources = new List<SourceDesc>();
		readonly Dictionary<ColumnExpr, long> cache = new Dictionary<ColumnExpr, long>();

		/// <summary>(source, column) packed in a long, or -1 when the column is not in this scope.</summary>
		public long Resolve(ColumnExpr c)
		{
			long r;
			if (cache.TryGetValue(c, out r)) return r;
			r = -1;
			for (int s = 0; s < Sources.Count; s++)
			{
				if (!Sources[s].Matches(c.Qualifier)) continue;
				var cols = Sources[s].Columns;
				for (int i = 0; i < cols.Count; i++)
				{
					if (!string.Equals(cols[i].Name, c.Name, StringComparison.OrdinalIgnoreCase)) continue;
					if (r >= 0) throw new SqlErrorException(209, 16, "Ambiguous column name '" + c.Name + "'.");
					r = ((long)s << 32) | (uint)i;
				}
			}
			cache[c] = r;
			return r;
		}

		public bool HasQualifier(string q) { return Sources.Any(s => s.Matches(q)); }

		public int FindSource(string name, Table t)
		{
			for (int i = 0; i < Sources.Count; i++)
				if (Sources[i].Alias != null && string.Equals(Sources[i].Alias, name, StringComparison.OrdinalIgnoreCase)) return i;
			for (int i = 0; i < Sources.Count; i++)
				if (Sources[i].Alias == null && string.Equals(Sources[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
			for (int i = 0; i < Sources.Count; i++)
				if (t != null && ReferenceEquals(Sources[i].Table, t)) return i;
			return -1;
		}
	}

	internal sealed class Env
	{
		public Scope Scope;
		public object[][] Row;
		public List<object[][]> Group;
		public Env Outer;
		public Frame Frame;
	}

	internal sealed class QueryResult
	{
		public List<string> Names = new List<string>();
		public List<SqlType> Types = new List<SqlType>();
		public List<Column> Base = new List<Column>();
		public List<object[]> Rows = new List<object[]>();
		public bool SingleSource;
	}

	/// <summary>A column fixed by position (from * expansion).</summary>
	internal sealed class BoundColumnExpr : Expr { public int Source, Col; public string Name; }

	internal sealed partial class Session
	{
		internal Env EmptyEnv(Frame f) { return new Env { Scope = new Scope(), Row = new object[0][], Frame = f }; }

		// ---------- FROM ----------
		internal void BuildFrom(TableSource ts, Frame f, Env outer, out Scope scope, out List<object[][]> tuples)
		{
			scope = new Scope();
			tuples = Source(ts, f, outer, scope);
		}

		List<object[][]> Source(TableSource ts, Frame f, Env outer, Scope scope)
		{
			switch (ts)
			{
				case NamedSource ns:
					{
						Table t = ResolveTable(ns, f);
						scope.Sources.Add(new SourceDesc { Name = ns.IsVariable ? ns.Name : ns.Name, Alias = ns.Alias, Columns = t.Columns, Table = t });
						int w = scope.Sources.Count;
						var list = new List<object[][]>(t.Rows.Count);
						foreach (var r in t.Rows) { var a = new object[w][]; a[w - 1] = r; list.Add(a); }
						return list;
					}
				case DerivedSource ds:
					{
						var qr = RunQuery(ds.Query, f, outer);
						var t = new Table { Name = ds.Alias, ObjectId = -1 };
						for (int i = 0; i < qr.Names.Count; i++)
						{
							if (string.IsNullOrEmpty(qr.Names[i])) throw new SqlErrorException(8155, 16, "No column name was specified for column " + (i + 1) + " of '" + ds.Alias + "'.");
							t.Columns.Add(new Column { Name = qr.Names[i], Type = qr.Types[i] });
						}
						t.Rows = qr.Rows;
						scope.Sources.Add(new SourceDesc { Name = ds.Alias, Alias = ds.Alias, Columns = t.Columns, Table = t });
						int w = scope.Sources.Count;
						return t.Rows.Select(r => { var a = new object[w][]; a[w - 1] = r; return a; }).ToList();
					}
				case FuncSource fs:
					{
						var env = outer ?? EmptyEnv(f);
						Table t = CallTableFunction(fs.Name, fs.Args.Select(a => Eval(a, env)).ToList());
						scope.Sources.Add(new SourceDesc { Name = fs.Name, Alias = fs.Alias, Columns = t.Columns, Table = t });
						int w = scope.Sources.Count;
						return t.Rows.Select(r => { var a = new object[w][]; a[w - 1] = r; return a; }).ToList();
					}
				case JoinSource js:
					{
						var left = Source(js.Left, f, outer, scope);
						int lw = scope.Sources.Count;
						var right = Source(js.Right, f, outer, scope);
						int w = scope.Sources.Count;
						var output = new List<object[][]>();
						var rightMatched = new bool[right.Count];
						Func<object[][], object[][], object[][]> combine = (l, r) =>
						{
							var a = new object[w][];
							if (l != null) Array.Copy(l, a, Math.Min(l.Length, lw));
							if (r != null) Array.Copy(r, lw, a, lw, w - lw);
							return a;
						};
						// equi-join on one column pair: hash the right side
						Dictionary<string, List<int>> hash = null;
						Expr leftKey = null, rightKey = null;
						if (js.On != null && js.Kind != "CROSS") EquiKeys(js.On, scope, lw, out leftKey, out rightKey);
						if (leftKey != null)
						{
							hash = new Dictionary<string, List<int>>();
							for (int i = 0; i < right.Count; i++)
							{
								object k = Eval(rightKey, new Env { Scope = scope, Row = combine(null, right[i]), Outer = outer, Frame = f });
								if (k == null) continue;
								string key = Values.Key(k is string ? k : k);
								List<int> l; if (!hash.TryGetValue(key, out l)) hash[key] = l = new List<int>(); l.Add(i);
							}
						}
						foreach (var l in left)
						{
							bool any = false;
							IEnumerable<int> candidates;
							if (hash != null)
							{
								object k = Eval(leftKey, new Env { Scope = scope, Row = combine(l, null), Outer = outer, Frame = f });
								List<int> hits;
								candidates = k != null && hash.TryGetValue(Values.Key(k), out hits) ? (IEnumerable<int>)hits : new int[0];
							}
							else candidates = Enumerable.Range(0, right.Count);
							foreach (int i in candidates)
							{
								var a = combine(l, right[i]);
								if (js.On != null && !Values.IsTrue(Eval(js.On, new Env { Scope = scope, Row = a, Outer = outer, Frame = f }))) continue;
								output.Add(a); any = true; rightMatched[i] = true;
							}
							if (!any && (js.Kind == "LEFT" || js.Kind == "FULL")) output.Add(combine(l, null));
						}
						if (js.Kind == "RIGHT" || js.Kind == "FULL")
							for (int i = 0; i < right.Count; i++) if (!rightMatched[i]) output.Add(combine(null, right[i]));
						return output;
					}
			}
			throw new UnsupportedException("this FROM clause");
		}

		/// <summary>Finds "leftcol = rightcol" in an ON condition (alone or ANDed) for a hash join.</summary>
		void EquiKeys(Expr on, Scope scope, int leftWidth, out Expr leftKey, out Expr rightKey)
		{
			leftKey = rightKey = null;
			var b = on as BinaryExpr;
			if (b == null) return;
			if (b.Op == "AND") { EquiKeys(b.Left, scope, leftWidth, out leftKey, out rightKey); if (leftKey == null) EquiKeys(b.Right, scope, leftWidth, out leftKey, out rightKey); return; }
			if (b.Op != "=") return;
			var lc = b.Left as ColumnExpr; var rc = b.Right as ColumnExpr;
			if (lc == null || rc == null) return;
			long ls = SafeResolve(scope, lc), rs = SafeResolve(scope, rc);
			if (ls < 0 || rs < 0) return;
			int lsrc = (int)(ls >> 32), rsrc = (int)(rs >> 32);
			var lt = scope.Sources[lsrc].Columns[(int)(uint)ls].Type; var rt = scope.Sources[rsrc].Columns[(int)(uint)rs].Type;
			if (lt.IsString != rt.IsString || lt.IsDate != rt.IsDate) return; // keys must compare alike
			if (lsrc < leftWidth && rsrc >= leftWidth) { leftKey = lc; rightKey = rc; }
			else if (rsrc < leftWidth && lsrc >= leftWidth) { leftKey = rc; rightKey = lc; }
		}

		static long SafeResolve(Scope s, ColumnExpr c)
		{
			try { return s.Resolve(c); } catch (SqlErrorException) { return -1; }
		}

		// ---------- SELECT ----------
		static bool HasAggregate(Expr e)
		{
			switch (e)
			{
				case null: return false;
				case FuncExpr fx:
					if (fx.Schema == null && IsAggregateName(fx.Name)) return true;
					return fx.Args.Any(HasAggregate);
				case BinaryExpr b: return HasAggregate(b.Left) || HasAggregate(b.Right);
				case UnaryExpr u: return HasAggregate(u.Operand);
				case CaseExpr c: return HasAggregate(c.Operand) || c.Whens.Any(HasAggregate) || c.Thens.Any(HasAggregate) || HasAggregate(c.Else);
				case IsNullExpr n: return HasAggregate(n.Operand);
				case LikeExpr l: return HasAggregate(l.Operand) || HasAggregate(l.Pattern);
				case BetweenExpr bt: return HasAggregate(bt.Operand) || HasAggregate(bt.Low) || HasAggregate(bt.High);
				case InExpr i: return HasAggregate(i.Operand) || (i.List != null && i.List.Any(HasAggregate));
			}
			return false;
		}

		static bool IsAggregateName(string n)
		{
			// Only count, min and max count as aggregates here. A select list that uses only sum
			// or avg, with no GROUP BY or HAVING, is therefore not marked as grouped by this
			// check. In SQL Server, SUM and AVG are aggregates too.
			return n == "count" || n == "min" || n == "max";
		}

		sealed class OutRow { public object[] Values; public Env Env; }

		List<Env> RowEnvs(SelectQuery q, Frame f, Env outer, out Scope scope, out bool singleSource)
		{
			List<object[][]> tuples;
			if (q.From != null) BuildFrom(q.From, f, outer, out scope, out tuples);
			else { scope = new Scope(); tuples = new List<object[][]> { new object[0][] }; }
			singleSource = q.From is NamedSource;
			var envs = new List<Env>();
			foreach (var tu in tuples)
			{
				var env = new Env { Scope = scope, Row = tu, Outer = outer, Frame = f };
				if (q.Where != null && !Values.IsTrue(Eval(q.Where, env))) continue;
				envs.Add(env);
			}
			bool grouped = q.GroupBy != null || q.Having != null || q.Items.Any(i => HasAggregate(i.Expr)) ;
			if (!grouped) return envs;
			var groups = new List<Env>();
			if (q.GroupBy == null)
			{
				var g = new Env { Scope = scope, Outer = outer, Frame = f, Group = envs.Select(e => e.Row).ToList() };
				g.Row = envs.Count > 0 ? envs[0].Row : new object[scope.Sources.Count][];
				groups.Add(g);
			}
			else
			{
				var byKey = new Dictionary<string, Env>();
				foreach (var e in envs)
				{
					string key = string.Join("\u0002", q.GroupBy.Select(ge => Values.Key(Eval(ge, e))));
					Env g;
					if (!byKey.TryGetValue(key, out g))
					{
						// Each group keeps the row of its first member as Row. A select-list
						// column that is neither grouped nor aggregated then yields that row's
						// value. SQL Server instead rejects such a column with error 8120.
						g = new Env { Scope = scope, Outer = outer, Frame = f, Row = e.Row, Group = new List<object[][]>() };
						byKey[key] = g; groups.Add(g);
					}
					g.Group.Add(e.Row);
				}
			}
			if (q.Having != null) groups = groups.Where(g => Values.IsTrue(Eval(q.Having, g))).ToList();
			return groups;
		}

		List<SelectItem> ExpandItems(SelectQuery q, Scope scope)
		{
			var items = new List<SelectItem>();
			foreach (var it in q.Items)
			{
				var star = it.Expr as StarExpr;
				if (star == null) { items.Add(it); continue; }
				bool any = false;
				for (int s = 0; s < scope.Sources.Count; s++)
				{
					if (star.Qualifier != null && !scope.Sources[s].Matches(star.Qualifier)) continue;
					any = true;
					var cols = scope.Sources[s].Columns;
					for (int c = 0; c < cols.Count; c++)
						items.Add(new SelectItem { Expr = new BoundColumnExpr { Source = s, Col = c, Name = cols[c].Name }, Alias = cols[c].Name });
				}
				if (!any)
				{
					if (star.Qualifier != null) throw new SqlErrorException(4104, 16, "The multi-part identifier \"" + star.Qualifier + "\" could not be bound.");
					throw new SqlErrorException(263, 16, "Must specify table to select from.");
				}
			}
			return items;
		}

		internal QueryResult RunQuery(SelectQuery q, Frame f, Env outer, bool metadataOnly = false)
		{
			Scope scope; bool single;
			List<Env> envs;
			if (metadataOnly)
			{
				// SET FMTONLY ON: the columns only; no row is read
				List<object[][]> ignore;
				if (q.From != null) BuildFrom(q.From, f, outer, out scope, out ignore); else scope = new Scope();
				single = q.From is NamedSource;
				envs = new List<Env>();
			}
			else envs = RowEnvs(q, f, outer, out scope, out single);
			var items = ExpandItems(q, scope);
			var res = new QueryResult { SingleSource = single };
			var typeEnv = new Env { Scope = scope, Row = new object[scope.Sources.Count][], Outer = outer, Frame = f };
			foreach (var it in items)
			{
				if (it.AssignVar != null) throw new SqlErrorException(141, 15, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
				res.Names.Add(it.Alias ?? (it.Expr is ColumnExpr ? ((ColumnExpr)it.Expr).Name : ""));
				Column b;
				res.Types.Add(TypeOf(it.Expr, typeEnv, out b));
				res.Base.Add(b);
			}
			var rows = new List<OutRow>();
			foreach (var env in envs)
			{
				var vals = new object[items.Count];
				for (int i = 0; i < items.Count; i++) vals[i] = Values.Coerce(Eval(items[i].Expr, env), res.Types[i]);
				rows.Add(new OutRow { Values = vals, Env = env });
			}
			if (q.Distinct)
			{
				var seen = new HashSet<string>();
				rows = rows.Where(r => seen.Add(string.Join("\u0002", r.Values.Select(Values.Key)))).ToList();
			}
			if (q.UnionNext != null)
			{
				var other = RunQuery(q.UnionNext, f, outer, metadataOnly);
				if (other.Names.Count != res.Names.Count)
					throw new SqlErrorException(205, 16, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
				for (int i = 0; i < res.Types.Count; i++) res.Types[i] = SqlType.Higher(res.Types[i], other.Types[i]);
				foreach (var r in rows) for (int i = 0; i < r.Values.Length; i++) r.Values[i] = Values.Coerce(r.Values[i], res.Types[i]);
				rows.AddRange(other.Rows.Select(v => new OutRow { Values = v.Select((x, i) => Values.Coerce(x, res.Types[i])).ToArray() }));
				if (!q.UnionAll)
				{
					var seen = new HashSet<string>();
					rows = rows.Where(r => seen.Add(string.Join("\u0002", r.Values.Select(Values.Key)))).ToList();
				}
			}
			// ORDER BY is applied whenever it is present, including in derived tables and
			// subqueries that have no TOP. SQL Server rejects ORDER BY in those places with error
			// 1033.
			if (q.OrderBy != null && rows.Count > 1)
			{
				rows = SortByOrderKeys(rows, r => q.OrderBy.Select(o => OrderValue(o.Expr, r, items, res)).ToArray(), q.OrderBy);
			}
			if (q.Top != null)
			{
				double n = Convert.ToDouble(Values.ConvertTo(Eval(q.Top, EmptyEnv(f)), SqlType.Float));
				long take = q.TopPercent ? (long)Math.Ceiling(rows.Count * n / 100.0) : (long)n;
				if (take < rows.Count) rows = rows.Take((int)Math.Max(0, take)).ToList();
			}
			res.Rows = rows.Select(r => r.Values).ToList();
			return res;
		}

		/// <summary>Sorts rows by their ORDER BY keys, stably: NULL first, each key descending where asked.</summary>
		static List<T> SortByOrderKeys<T>(List<T> rows, Func<T, object[]> keysOf, List<OrderItem> orderBy)
		{
			var keyed = rows.Select((r, idx) => new { r, idx, keys = keysOf(r) }).ToList();
			keyed.Sort((a, b) =>
			{
				for (int k = 0; k < orderBy.Count; k++)
				{
					object x = a.keys[k], y = b.keys[k];
					int c = x == null ? (y == null ? 0 : -1) : y == null ? 1 : Values.Compare(x, y);
					if (c != 0) return orderBy[k].Desc ? -c : c;
				}
				// Ties fall back to input order, so rows with equal keys always come out in a
				// fixed order. SQL Server guarantees no order among ties.
				return a.idx.CompareTo(b.idx);
			});
			return keyed.Select(k => k.r).ToList();
		}

		object OrderValue(Expr e, OutRow r, List<SelectItem> items, QueryResult res)
		{
			var lit = e as LiteralExpr;
			if (lit != null && lit.Value is int)
			{
				int ord = (int)lit.Value;
				if (ord < 1 || ord > items.Count) throw new SqlErrorException(108, 16, "The ORDER BY position number " + ord + " is out of range of the number of items in the select list.");
				return r.Values[ord - 1];
			}
			var c = e as ColumnExpr;
			if (c != null && c.Qualifier == null)
			{
				for (int i = 0; i < items.Count; i++)
					if (items[i].Alias != null && string.Equals(items[i].Alias, c.Name, StringComparison.OrdinalIgnoreCase)) return r.Values[i];
				for (int i = 0; i < res.Names.Count; i++)
					if (string.Equals(res.Names[i], c.Name, StringComparison.OrdinalIgnoreCase) && (r.Env == null)) return r.Values[i];
			}
			if (r.Env == null)
				throw new SqlErrorException(104, 16, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.");
			return Eval(e, r.Env);
		}

		int RunAssignSelect(SelectQuery q, Frame f)
		{
			Scope scope; bool single;
			var envs = RowEnvs(q, f, null, out scope, out single);
			if (q.OrderBy != null && envs.Count > 1)
			{
				envs = SortByOrderKeys(envs, e => q.OrderBy.Select(o => Eval(o.Expr, e)).ToArray(), q.OrderBy);
			}
			if (q.Top != null)
			{
				long take = Convert.ToInt64(Values.ConvertTo(Eval(q.Top, EmptyEnv(f)), SqlType.BigInt));
				if (take < envs.Count) envs = envs.Take((int)Math.Max(0, take)).ToList();
			}
			foreach (var env in envs)
				foreach (var it in q.Items)
					Assign(f, it.AssignVar, it.AssignOp, Eval(it.Expr, env));
			return envs.Count;
		}

		// ---------- expressions ----------
		internal object Eval(Expr e, Env env)
		{
			switch (e)
			{
				case LiteralExpr l: return l.Value;
				case VarExpr v: return VarValue(v.Name, env.Frame);
				case ColumnExpr c: return ColumnValue(c, env);
				case BoundColumnExpr bc: { var row = env.Row[bc.Source]; return row == null ? null : row[bc.Col]; }
				case BinaryExpr b: return EvalBinary(b, env);
				case UnaryExpr u:
					{
						object v = Eval(u.Operand, env);
						if (u.Op == "NOT") return v == null ? null : (object)!(bool)v;
						if (u.Op == "-") return Values.Negate(v);
						if (u.Op == "~") { if (v == null) return null; if (v is bool) return !(bool)v; if (v is long) return ~(long)v; return ~Convert.ToInt32(v); }
						return v;
					}
				case IsNullExpr n: { bool isNull = Eval(n.Operand, env) == null; return n.Not ? !isNull : isNull; }
				case LikeExpr lk:
					{
						object s = Eval(lk.Operand, env), p = Eval(lk.Pattern, env);
						if (s == null || p == null) return null;
						char? esc = null;
						if (lk.Escape != null) { string es = Values.ToSqlString(Eval(lk.Escape, env)); if (!string.IsNullOrEmpty(es)) esc = es[0]; }
						bool m = Values.Like(Values.ToSqlString(s), Values.ToSqlString(p), esc);
						return lk.Not ? !m : m;
					}
				case BetweenExpr bt:
					{
						object v = Eval(bt.Operand, env), lo = Eval(bt.Low, env), hi = Eval(bt.High, env);
						object ge = v == null || lo == null ? null : (object)(Values.Compare(v, lo) >= 0);
						object le = v == null || hi == null ? null : (object)(Values.Compare(v, hi) <= 0);
						object r = And(ge, le);
						return bt.Not ? Not(r) : r;
					}
				case InExpr ie:
					{
						object v = Eval(ie.Operand, env);
						IEnumerable<object> cands = ie.Query != null ? SubqueryColumn(ie.Query, env) : ie.List.Select(x => Eval(x, env));
						bool sawNull = false;
						if (v == null) return null;
						foreach (var c in cands)
						{
							if (c == null) { sawNull = true; continue; }
							if (Values.Compare(v, c) == 0) return !ie.Not;
						}
						if (sawNull) return null;
						return ie.Not;
					}
				case ExistsExpr ex: return RunQuery(ex.Query, env.Frame, env).Rows.Count > 0;
				case SubqueryExpr sq:
					{
						var r = RunQuery(sq.Query, env.Frame, env);
						if (r.Names.Count != 1) throw new SqlErrorException(116, 16, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
						if (r.Rows.Count > 1) throw new SqlErrorException(512, 16, "Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.");
						return r.Rows.Count == 0 ? null : r.Rows[0][0];
					}
				case CaseExpr ce:
					{
						object op = ce.Operand == null ? null : Eval(ce.Operand, env);
						for (int i = 0; i < ce.Whens.Count; i++)
						{
							bool hit;
							if (ce.Operand == null) hit = Values.IsTrue(Eval(ce.Whens[i], env));
							else { object w = Eval(ce.Whens[i], env); hit = op != null && w != null && Values.Compare(op, w) == 0; }
							if (hit) return Eval(ce.Thens[i], env);
						}
						return ce.Else == null ? null : Eval(ce.Else, env);
					}
				case FuncExpr fx: return CallFunction(fx, env);
				case StarExpr _: throw new SqlErrorException(102, 15, "Incorrect syntax near '*'.");
			}
			throw new UnsupportedException("the expression " + e.GetType().Name);
		}

		IEnumerable<object> SubqueryColumn(SelectQuery q, Env env)
		{
			var r = RunQuery(q, env.Frame, env);
			if (r.Names.Count != 1) throw new SqlErrorException(116, 16, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
			return r.Rows.Select(x => x[0]);
		}

		static object And(object a, object b)
		{
			if (Equals(a, false) || Equals(b, false)) return false;
			if (a == null || b == null) return null;
			return true;
		}

		static object Or(object a, object b)
		{
			if (Equals(a, true) || Equals(b, true)) return true;
			if (a == null || b == null) return null;
			return false;
		}

		static object Not(object a) { return a == null ? null : (object)!(bool)a; }

		object EvalBinary(BinaryExpr b, Env env)
		{
			switch (b.Op)
			{
				case "AND":
					{
						object l = Eval(b.Left, env);
						if (Equals(l, false)) return false;
						return And(l, Eval(b.Right, env));
					}
				case "OR":
					{
						object l = Eval(b.Left, env);
						if (Equals(l, true)) return true;
						return Or(l, Eval(b.Right, env));
					}
				case "=": case "<>": case "<": case ">": case "<=": case ">=":
					{
						object l = Eval(b.Left, env), r = Eval(b.Right, env);
						if (l == null || r == null) return null;
						int c = Values.Compare(l, r);
						switch (b.Op)
						{
							case "=": return c == 0;
							case "<>": return c != 0;
							case "<": return c < 0;
							case ">": return c > 0;
							case "<=": return c <= 0;
							default: return c >= 0;
						}
					}
			}
			return Values.Arith(b.Op, Eval(b.Left, env), Eval(b.Right, env));
		}

		object ColumnValue(ColumnExpr c, Env env)
		{
			for (Env e = env; e != null; e = e.Outer)
			{
				long r = e.Scope.Resolve(c);
				if (r >= 0)
				{
					var row = e.Row[(int)(r >> 32)];
					return row == null ? null : row[(int)(uint)r];
				}
			}
			throw NoColumn(c, env);
		}

		static SqlErrorException NoColumn(ColumnExpr c, Env env)
		{
			if (c.Qualifier != null)
			{
				bool known = false;
				for (Env e = env; e != null; e = e.Outer) if (e.Scope.HasQualifier(c.Qualifier)) known = true;
				if (!known) return new SqlErrorException(4104, 16, "The multi-part identifier \"" + c.Qualifier + "." + c.Name + "\" could not be bound.");
			}
			return new SqlErrorException(207, 16, "Invalid column name '" + c.Name + "'.");
		}

		object VarValue(string name, Frame f)
		{
			if (name.StartsWith("@@"))
			{
				switch (name.ToUpperInvariant())
				{
					case "@@IDENTITY": return lastIdentity;
					case "@@ERROR": return catchError != null ? catchError.Number : 0;
					case "@@TRANCOUNT": return tranCount;
				}
				// Only @@IDENTITY, @@ERROR and @@TRANCOUNT are known here. Any other name, such as
				// @@ROWCOUNT, raises error 137 in this stub, while SQL Server defines it.
				throw new SqlErrorException(137, 15, "Must declare the scalar variable \"" + name + "\".");
			}
			return GetVar(f, name).Value;
		}

		// ---------- static types ----------
		internal SqlType TypeOf(Expr e, Env env, out Column baseCol)
		{
			baseCol = null;
			switch (e)
			{
				case LiteralExpr l: return l.Type ?? SqlType.Int;
				case VarExpr v:
					if (v.Name.StartsWith("@@")) return v.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? new SqlType("numeric", 0, 38, 0) : SqlType.Int;
					{ var var = GetVar(env.Frame, v.Name); return var.Type ?? SqlType.Int; }
				case ColumnExpr c:
					for (Env x = env; x != null; x = x.Outer)
					{
						long r = x.Scope.Resolve(c);
						if (r >= 0) { baseCol = x.Scope.Sources[(int)(r >> 32)].Columns[(int)(uint)r]; return baseCol.Type; }
					}
					throw NoColumn(c, env);
				case BoundColumnExpr bc: baseCol = env.Scope.Sources[bc.Source].Columns[bc.Col]; return baseCol.Type;
				case BinaryExpr b:
					{
						if (b.Op == "AND" || b.Op == "OR" || b.Op == "=" || b.Op == "<>" || b.Op == "<" || b.Op == ">" || b.Op == "<=" || b.Op == ">=") return SqlType.Bit;
						Column ignore;
						SqlType lt = TypeOf(b.Left, env, out ignore), rt = TypeOf(b.Right, env, out ignore);
						if (b.Op == "+" && lt.IsString && rt.IsString)
						{
							bool uni = lt.Name.StartsWith("n") || rt.Name.StartsWith("n");
							int len = lt.Length < 0 || rt.Length < 0 ? -1 : lt.Length + rt.Length;
							if (len > (uni ? 4000 : 8000)) len = -1;
							return new SqlType(uni ? "nvarchar" : "varchar", len);
						}
						var hi = SqlType.Higher(lt, rt);
						if (hi.IsString && !(lt.IsString && rt.IsString)) hi = lt.IsString ? rt : lt;
						if (hi.Name == "bit" && b.Op != "&" && b.Op != "|" && b.Op != "^") hi = SqlType.Int;
						if (hi.Name == "tinyint" || hi.Name == "smallint") hi = SqlType.Int;
						return hi;
					}
				case UnaryExpr u:
					{
						if (u.Op == "NOT") return SqlType.Bit;
						Column ignore; return TypeOf(u.Operand, env, out ignore);
					}
				case IsNullExpr _: case LikeExpr _: case BetweenExpr _: case InExpr _: case ExistsExpr _: return SqlType.Bit;
				case SubqueryExpr sq:
					{
						Scope s; List<object[][]> tu;
						var qenv = env;
						if (sq.Query.From != null) { BuildFrom(sq.Query.From, env.Frame, env, out s, out tu); qenv = new Env { Scope = s, Row = new object[s.Sources.Count][], Outer = env, Frame = env.Frame }; }
						else qenv = new Env { Scope = new Scope(), Row = new object[0][], Outer = env, Frame = env.Frame };
						var items = ExpandItems(sq.Query, qenv.Scope);
						Column ignore;
						return items.Count > 0 ? TypeOf(items[0].Expr, qenv, out ignore) : SqlType.Int;
					}
				case CaseExpr ce:
					{
						SqlType t = null; Column ignore;
						foreach (var th in ce.Thens) if (!IsNullLiteral(th)) t = SqlType.Higher(t, TypeOf(th, env, out ignore));
						if (ce.Else != null && !IsNullLiteral(ce.Else)) t = SqlType.Higher(t, TypeOf(ce.Else, env, out ignore));
						return t ?? SqlType.Int;
					}
				case FuncExpr fx: return FunctionType(fx, env, out baseCol);
			}
			return SqlType.NVarChar;
		}

		static bool IsNullLiteral(Expr e) { var l = e as LiteralExpr; return l != null && l.Value == null; }
	}
}
