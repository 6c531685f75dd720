// Stand-in for Enterprise Library Data (Microsoft.Practices.EnterpriseLibrary.Data), which no
// registry serves here: only the members this project calls. It hands every call on to
// System.Data.SqlClient: commands are SqlCommands, and each Execute*/Load* call opens its own
// connection from the connection string, runs the command and closes the connection again.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
	/// <summary>A database reached through one ADO.NET provider and one connection string.</summary>
	public abstract class Database
	{
		readonly DbProviderFactory factory;

		protected Database(string connectionString, DbProviderFactory factory)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			if (factory == null) throw new ArgumentNullException("factory");
			ConnectionString = connectionString;
			this.factory = factory;
		}

		protected string ConnectionString { get; private set; }

		/// <summary>The name the provider expects for a parameter (e.g. with its prefix).</summary>
		protected virtual string BuildParameterName(string name)
		{
			return name;
		}

		public DbCommand GetStoredProcCommand(string storedProcedureName)
		{
			return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
		}

		public DbCommand GetSqlStringCommand(string query)
		{
			return CreateCommand(CommandType.Text, query);
		}

		/// <summary>Adds an input parameter without a value; the caller sets Value before running.</summary>
		public void AddInParameter(DbCommand command, string name, DbType dbType)
		{
			AddParameter(command, name, dbType, ParameterDirection.Input, null);
		}

		/// <summary>Adds an input parameter. A null value is sent as SQL NULL (DBNull.Value).</summary>
		public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
		{
			AddParameter(command, name, dbType, ParameterDirection.Input, value);
		}

		public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
		{
			DbParameter parameter = AddParameter(command, name, dbType, ParameterDirection.Output, DBNull.Value);
			parameter.Size = size;
		}

		/// <summary>The parameter's value, e.g. an output value after the command has run.</summary>
		public object GetParameterValue(DbCommand command, string name)
		{
			if (command == null) throw new ArgumentNullException("command");
			return command.Parameters[BuildParameterName(name)].Value;
		}

		public int ExecuteNonQuery(DbCommand command)
		{
			using (DbConnection connection = OpenConnection(command))
			{
				try
				{
					return command.ExecuteNonQuery();
				}
				finally
				{
					command.Connection = null;
				}
			}
		}

		public object ExecuteScalar(DbCommand command)
		{
			using (DbConnection connection = OpenConnection(command))
			{
				try
				{
					return command.ExecuteScalar();
				}
				finally
				{
					command.Connection = null;
				}
			}
		}

		/// <summary>All result sets of the command, as tables named Table, Table1, Table2, ...</summary>
		public DataSet ExecuteDataSet(DbCommand command)
		{
			DataSet dataSet = new DataSet();
			FillDataSet(command, dataSet, new string[0]);
			return dataSet;
		}

		/// <summary>Loads the command's first result set into the table tableName of dataSet.</summary>
		public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName)
		{
			FillDataSet(command, dataSet, new string[] { tableName });
		}

		/// <summary>
		/// Runs the stored procedure with parameterValues bound by position: each value is sent as a
		/// parameter without a name, so the server matches them to the procedure's parameters in
		/// declaration order. Result set i loads into the table tableNames[i].
		/// </summary>
		public void LoadDataSet(string storedProcedureName, DataSet dataSet, string[] tableNames, params object[] parameterValues)
		{
			DbCommand command = GetStoredProcCommand(storedProcedureName);
			if (parameterValues != null)
			{
				foreach (object value in parameterValues)
				{
					DbParameter parameter = command.CreateParameter();
					parameter.Value = value;
					command.Parameters.Add(parameter);
					// SqlParameterCollection.Add names an unnamed parameter "ParameterN", which
					// the server would reject as unknown. Clearing the name after adding it makes
					// SqlClient send the parameter without a name, that is by position.
					parameter.ParameterName = "";
				}
			}
			FillDataSet(command, dataSet, tableNames);
		}

		/// <summary>Fills dataSet from every result set of the command; result set i goes to tableNames[i].</summary>
		void FillDataSet(DbCommand command, DataSet dataSet, string[] tableNames)
		{
			if (dataSet == null) throw new ArgumentNullException("dataSet");
			if (tableNames == null) throw new ArgumentNullException("tableNames");

			using (DbConnection connection = OpenConnection(command))
			using (DbDataAdapter adapter = factory.CreateDataAdapter())
			{
				try
				{
					adapter.SelectCommand = command;
					// The adapter calls result set i "Table" + (i == 0 ? "" : i); map those names.
					for (int i = 0; i < tableNames.Length; i++)
					{
						adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
					}
					adapter.Fill(dataSet);
				}
				finally
				{
					adapter.SelectCommand = null;
					command.Connection = null;
				}
			}
		}

		DbCommand CreateCommand(CommandType commandType, string commandText)
		{
			DbCommand command = factory.CreateCommand();
			command.CommandType = commandType;
			command.CommandText = commandText;
			return command;
		}

		DbParameter AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, object value)
		{
			if (command == null) throw new ArgumentNullException("command");
			DbParameter parameter = command.CreateParameter();
			parameter.ParameterName = BuildParameterName(name);
			parameter.DbType = dbType;
			parameter.Direction = direction;
			parameter.Value = value ?? DBNull.Value;
			command.Parameters.Add(parameter);
			return parameter;
		}

		/// <summary>A new open connection, attached to the command. The caller disposes it.</summary>
		DbConnection OpenConnection(DbCommand command)
		{
			if (command == null) throw new ArgumentNullException("command");
			DbConnection connection = factory.CreateConnection();
			connection.ConnectionString = ConnectionString;
			try
			{
				connection.Open();
				command.Connection = connection;
				return connection;
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}
	}
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
	/// <summary>A SQL Server database through System.Data.SqlClient.</summary>
	public class SqlDatabase : Database
	{
		public SqlDatabase(string connectionString) : base(connectionString, SqlClientFactory.Instance)
		{
		}

		/// <summary>Adds the '@' that SQL Server parameter names start with, if it is missing.</summary>
		protected override string BuildParameterName(string name)
		{
			if (string.IsNullOrEmpty(name)) return name;
			return name[0] == '@' ? name : "@" + name;
		}

		/// <summary>Adds an input parameter of a SQL Server type without a value.</summary>
		public void AddInParameter(DbCommand command, string name, SqlDbType dbType)
		{
			if (command == null) throw new ArgumentNullException("command");
			SqlParameter parameter = new SqlParameter(BuildParameterName(name), dbType);
			parameter.Direction = ParameterDirection.Input;
			command.Parameters.Add(parameter);
		}
	}
}
