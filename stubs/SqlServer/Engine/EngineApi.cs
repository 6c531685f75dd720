// Stand-in for SQL Server: the contract between the TDS front end (what Mono's SqlClient
// talks to) and the in-memory SQL engine behind it. Not SQL Server; see the README.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
	/// <summary>A parameter as the client sent it: name with its '@', value (null for NULL).</summary>
	public sealed class SqlParam
	{
		public string Name;
		public object Value;
		/// <summary>SQL type name as sent, lower case: int, bigint, smallint, tinyint, bit, float, real, decimal, money, datetime, nvarchar, varchar, ...</summary>
		public string TypeName;
		public int Length;
		public byte Precision, Scale;
		public bool IsOutput;
	}

	/// <summary>A column of a result set or of a table.</summary>
	public sealed class ColumnInfo
	{
		public string Name;
		/// <summary>Lower-case SQL type name: int, bigint, smallint, tinyint, bit, float, real, decimal, numeric, money, datetime, datetime2, date, time, nvarchar, varchar, nchar, char, ntext, text, varbinary, binary, image, uniqueidentifier.</summary>
		public string TypeName;
		/// <summary>Declared length in characters or bytes; -1 for (max).</summary>
		public int Length;
		public byte Precision, Scale;
		public bool Nullable = true;
		public bool Identity;
	}

	/// <summary>Rows of one SELECT. Cell values are CLR values that fit the column type
	/// (int, long, short, byte, bool, double, float, decimal, DateTime, TimeSpan, string, byte[], Guid) or null for NULL.</summary>
	public sealed class ResultSet
	{
		public List<ColumnInfo> Columns = new List<ColumnInfo>();
		public List<object[]> Rows = new List<object[]>();
	}

	/// <summary>The outcome of one statement: a result set (SELECT) and/or a count of rows affected (-1 when none applies).</summary>
	public sealed class StatementResult
	{
		public ResultSet Rows;
		public int RowCount = -1;
	}

	/// <summary>An error as SQL Server reports it (number, severity class, state, message).</summary>
	public class SqlErrorException : Exception
	{
		public readonly int Number;
		public readonly byte Class;
		public readonly byte State;
		public SqlErrorException(int number, byte errorClass, string message, byte state = 1) : base(message)
		{
			Number = number; Class = errorClass; State = state;
		}
	}

	/// <summary>What a batch or a procedure call produced. When Error is set, Results holds what ran before it.</summary>
	public sealed class ExecResult
	{
		public List<StatementResult> Results = new List<StatementResult>();
		public SqlErrorException Error;
		/// <summary>The procedure's return status (procedure calls only).</summary>
		public int? ReturnStatus;
		/// <summary>Values of output parameters, by name with its '@'.</summary>
		public Dictionary<string, object> OutputValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
	}

	public interface IEngine
	{
		/// <summary>Runs a batch of SQL text in the given catalog; parameters come with sp_executesql.</summary>
		ExecResult ExecuteBatch(string database, string sql, IList<SqlParam> parameters);
		/// <summary>Calls a stored procedure by name ("name" or "[dbo].[name]") in the given catalog.</summary>
		ExecResult ExecuteProcedure(string database, string procedureName, IList<SqlParam> parameters);
	}
}
