// Stand-in for SQL Server written for this project (not SQL Server): splits T-SQL text into tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
	internal enum TokKind { Ident, QuotedIdent, Variable, Number, String, Binary, Op, End }

	internal sealed class Token
	{
		public TokKind Kind;
		public string Text;      // identifier/variable name, operator, or the string's value
		public bool Unicode;     // N'...'
		public int Pos, EndPos;  // offsets in the source text
		public override string ToString() { return Text; }
	}

	internal static class Lexer
	{
		static readonly string[] Ops2 = { "<>", "!=", "<=", ">=", "!<", "!>", "+=", "-=", "*=", "/=", "::" };

		public static List<Token> Tokenize(string sql)
		{
			var list = new List<Token>();
			int i = 0, n = sql.Length;
			while (true)
			{
				// whitespace and comments
				while (i < n)
				{
					char c = sql[i];
					if (char.IsWhiteSpace(c)) { i++; continue; }
					if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
					if (c == '/' && i + 1 < n && sql[i + 1] == '*')
					{
						int depth = 0;
						while (i < n)
						{
							if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
							else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
							else i++;
						}
						continue;
					}
					break;
				}
				if (i >= n) { list.Add(new Token { Kind = TokKind.End, Text = "", Pos = n, EndPos = n }); return list; }
				int start = i;
				char ch = sql[i];
				var t = new Token { Pos = start };
				if ((ch == 'N' || ch == 'n') && i + 1 < n && sql[i + 1] == '\'')
				{
					i++; t.Kind = TokKind.String; t.Unicode = true; t.Text = ReadQuoted(sql, ref i, '\'', '\'');
				}
				else if (ch == '\'') { t.Kind = TokKind.String; t.Text = ReadQuoted(sql, ref i, '\'', '\''); }
				else if (ch == '[') { t.Kind = TokKind.QuotedIdent; t.Text = ReadQuoted(sql, ref i, '[', ']'); }
				else if (ch == '"') { t.Kind = TokKind.QuotedIdent; t.Text = ReadQuoted(sql, ref i, '"', '"'); }
				else if (ch == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
				{
					i += 2; int s = i;
					while (i < n && Uri.IsHexDigit(sql[i])) i++;
					t.Kind = TokKind.Binary; t.Text = sql.Substring(s, i - s);
				}
				else if (char.IsDigit(ch) || (ch == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
				{
					while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
					if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < n && char.IsDigit(sql[i + 2]))))
					{
						i += 2; while (i < n && char.IsDigit(sql[i])) i++;
					}
					t.Kind = TokKind.Number; t.Text = sql.Substring(start, i - start);
				}
				else if (ch == '@' || ch == '#' || char.IsLetter(ch) || ch == '_')
				{
					i++;
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
					t.Text = sql.Substring(start, i - start);
					t.Kind = ch == '@' ? TokKind.Variable : TokKind.Ident;
				}
				else
				{
					t.Kind = TokKind.Op;
					string two = i + 1 < n ? sql.Substring(i, 2) : null;
					if (two != null && Array.IndexOf(Ops2, two) >= 0) { t.Text = two; i += 2; }
					else { t.Text = ch.ToString(); i++; }
				}
				t.EndPos = i;
				list.Add(t);
			}
		}

		static string ReadQuoted(string sql, ref int i, char open, char close)
		{
			int start = i;
			i++; // opening quote
			var sb = new StringBuilder();
			while (true)
			{
				if (i >= sql.Length)
					throw new SqlErrorException(105, 15, "Unclosed quotation mark after the character string '" + sql.Substring(start + 1) + "'.");
				char c = sql[i];
				if (c == close)
				{
					if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
					i++;
					return sb.ToString();
				}
				sb.Append(c); i++;
			}
		}

		public static bool TryParseNumber(string text, out object value)
		{
			value = null;
			if (text.IndexOf('e') >= 0 || text.IndexOf('E') >= 0)
			{
				double d;
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
				value = d; return true;
			}
			if (text.IndexOf('.') >= 0)
			{
				decimal m;
				if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out m)) return false;
				value = m; return true;
			}
			long l;
			if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out l))
			{
				if (l <= int.MaxValue) value = (int)l; else value = (decimal)l;
				return true;
			}
			// An integer too large for decimal (about 7.9e28) fails here and becomes a syntax
			// error, while SQL Server takes numeric literals of up to 38 digits.
			decimal big;
			if (decimal.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out big)) { value = big; return true; }
			return false;
		}
	}
}
