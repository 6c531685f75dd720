/*
 * Turns each data-layer request into one database call on the Enterprise Library Database held in
 * sa.sqlDB. Nearly every public method builds a stored-procedure or SQL-text command, adds named
 * parameters, and passes it with a caller label to ExecuteDataSet, ExecuteNonQuery or
 * ExecuteScalar. Those three run the same retry loop. They record the last command in static
 * fields. On each failure they log through LogMsg and let sa.TestRetry either allow another
 * attempt or end the loop, in which case they return null or -1 rather than throw. Many
 * table-update methods reuse one command for every row and set a clear flag on the first call
 * only.
 */
using WELRITRO.BL.Data.SqlData.SQL_Data_Classes;
using WELRITRO.BL.Data.Mapping;
using WELRITRO.Common;
using GMap.NET;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WELRITRO.BL.Data.SqlData
{
	/// <summary>
	/// Each instance wraps one ServerAccess and disposes it in Dispose. Static fields give a
	/// process-wide view of live instances, of the last command sent and of the last SQL failure.
	/// Query methods on a disposed instance fail when they reach sa.sqlDB, because Dispose sets sa
	/// to null.
	/// </summary>
	public class SqlDataThread : IDisposable
	{
		/// <summary>
		/// Shared by all instances. In this class it is touched only by ResetDBCounts, which keeps
		/// the first entries and drops entries from the end.
		/// </summary>
		public static List<ServerAccess> accessParms = new List<ServerAccess>();
		/// <summary>
		/// Live-instance count. The private constructor raises it and Dispose lowers it once per
		/// instance, both under lockObjectCtr. An instance that is never disposed stays counted.
		/// </summary>
		public static int dataThreadCount = 0;

		/// <summary>
		/// Owned connection wrapper: Dispose disposes it and then sets it to null.
		/// </summary>
		public ServerAccess sa;
		private bool disposed = false;
		/// <summary>
		/// Caller text added to callingMethods at construction. Dispose searches for this exact
		/// string to remove one entry.
		/// </summary>
		private string currentInstantiator;

		/// <summary>
		/// Filled by LogMsg when setGlobalInfo is true, which the three Execute methods pass on
		/// every failure. These fields are shared by all instances, so the most recent failure
		/// anywhere wins. The defaults remain until the first failure.
		/// </summary>
		public static string lastSqlException = "None";
		public static DateTime lastSqlExceptionTime = DateTime.MinValue;
		public static string lastSqlExceptionSource = "N/A";

		/// <summary>
		/// Command text and local time of the most recent attempt from any instance. Both are
		/// written before each try, including retries. For a stored procedure the text is the
		/// procedure name.
		/// </summary>
		public static string lastCommand = "";
		public static DateTime lastCommandTime = DateTime.MinValue;

		/// <summary>
		/// Guards callingMethods. dataThreadCount has its own lock, lockObjectCtr.
		/// </summary>
		private static object lockObject = new object();
		private static object lockObjectCtr = new object();
		/// <summary>
		/// One entry per live instance, such as "SomeForm.Void Save()". Two instances created by
		/// the same method add two equal strings. Dispose removes one match each time, so the
		/// number of equal strings still equals the number of live instances from that caller.
		/// </summary>
		public static List<string> callingMethods = new List<string>();

		/// <summary>
		/// Reached only through the public constructor's chained call. Every instance is therefore
		/// counted before sa is assigned or the caller is recorded.
		/// </summary>
		private SqlDataThread()
		{
			lock (lockObjectCtr)
			{
				// dataThreadCount increments to keep track of all data threads while running.
				// In the Dispose method it is decremented. This offers administrative insight
				// into what is held by the data layer.
				dataThreadCount++;
			}
		}

		/// <summary>
		/// Takes ownership of sa, which Dispose disposes, so the caller should not dispose or reuse
		/// it separately.
		/// </summary>
		public SqlDataThread(ServerAccess sa)
			: this()
		{
			this.sa = sa;

			// By the time this runs, the private constructor has returned. Frame 0 is therefore
			// this constructor and frame 1 is the method that wrote new SqlDataThread(...).
			StackTrace stackTrace = new StackTrace();           // get call stack

			MethodBase mb = stackTrace.GetFrame(1).GetMethod();
			string callerClassName = mb.ReflectedType.Name;

			// The MethodBase text includes the return type and parameter types, so overloads are
			// told apart, for example "Foo.Void Run(Int32)" versus "Foo.Void Run()".
			this.currentInstantiator = callerClassName + "." + mb;

			lock (lockObject)
			{
				callingMethods.Add(this.currentInstantiator);
			}
		}

		/// <summary>
		/// The disposed flag makes every call after the first do nothing, so the count and the
		/// caller list are lowered only once.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// All work happens only when disposing is true; a call with false releases nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (disposed == false)
				{
					// Set before sa is touched, so a repeat call skips the whole block even if
					// sa.Dispose threw the first time.
					disposed = true;

					// Because the instance owns sa, the ServerAccess passed to the constructor is
					// finished after this.
					sa.Dispose();
					sa = null;

					lock (lockObjectCtr)
					{
						dataThreadCount--;
					}

					lock (lockObject)
					{
						// IndexOf returns the first equal string. When one caller made several
						// live instances, removing any one of them keeps the count per caller
						// correct.
						int removeIndex = callingMethods.IndexOf(currentInstantiator);

						if (removeIndex > -1)
						{
							callingMethods.RemoveAt(removeIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs cmd until it succeeds or sa.TestRetry gives up. Each failure is logged to the
		/// activity log as caller plus " ExecuteDataSet" and copied into the static
		/// lastSqlException fields. TestRetry(exc) then decides: if it returns normally, the same
		/// command runs again; if it throws, the loop ends. The method then returns null instead of
		/// propagating the exception, so callers see failure only as a null DataSet.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public DataSet ExecuteDataSet(DbCommand cmd, string caller)
		{
			while (true)
			{
				try
				{
					// Written on every attempt, so each retry refreshes lastCommandTime.
					lastCommand = cmd.CommandText;
					lastCommandTime = DateTime.Now;

					return sa.sqlDB.ExecuteDataSet(cmd);
				}
				catch (Exception exc)
				{
					try
					{
						// If the log write itself throws, control falls to the outer catch and the
						// loop ends without consulting TestRetry.
						LogMsg(DateTime.Now, caller + " ExecuteDataSet", exc.Message, true);

						try
						{
							// A throw here is rethrown into the outer catch, which breaks the
							// loop. A normal return leaves the catch block, and the while loop
							// tries the command again.
							this.sa.TestRetry(exc);
						}
						catch
						{
							throw;
						}
					}
					catch
					{
						break;
					}
				}
			}

			// Reached only through break, after TestRetry or the log write threw.
			return null;
		}

		/// <summary>
		/// A stored-procedure type makes statement a procedure name. Every other CommandType,
		/// including TableDirect, makes it SQL text. Both then share the retry path.
		/// </summary>
		public DataSet ExecuteDataSet(CommandType cmdType, string statement, string caller)
		{
			DbCommand cmd = null;

			if (cmdType == CommandType.StoredProcedure)
			{
				cmd = sa.sqlDB.GetStoredProcCommand(statement);
			}
			else
			{
				cmd = sa.sqlDB.GetSqlStringCommand(statement);
			}

			return ExecuteDataSet(cmd, caller);
		}

		/// <summary>
		/// Same retry loop as ExecuteDataSet. It returns the provider's affected-row count, or -1
		/// once TestRetry gives up.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int ExecuteNonQuery(DbCommand cmd, string caller)
		{
			while (true)
			{
				try
				{
					lastCommand = cmd.CommandText;
					lastCommandTime = DateTime.Now;

					return sa.sqlDB.ExecuteNonQuery(cmd);
				}
				catch (Exception exc)
				{
					try
					{
						// LogMsg writes through this method using the MessageToActivityLogs
						// procedure. Skipping the log for that command keeps a failing log write
						// from calling LogMsg again and recursing through this loop. TestRetry is
						// still consulted for it.
						if (cmd.CommandText != "MessageToActivityLogs")
						{
							LogMsg(DateTime.Now, caller + " ExecuteNonQuery", exc.Message, true);
						}

						try
						{
							sa.TestRetry(exc);
						}
						catch
						{
							throw;
						}
					}
					catch
					{
						break;
					}
				}
			}

			// UpdateActivityVehicle checks for this value to record a user issue.
			return -1;
		}

		public int ExecuteNonQuery(CommandType cmdType, string statement, string caller)
		{
			DbCommand cmd = null;

			if (cmdType == CommandType.StoredProcedure)
			{
				cmd = sa.sqlDB.GetStoredProcCommand(statement);
			}
			else
			{
				cmd = sa.sqlDB.GetSqlStringCommand(statement);
			}

			return ExecuteNonQuery(cmd, caller);
		}

		/// <summary>
		/// Same retry loop again. It returns the first column of the first row, or null once
		/// TestRetry gives up. Several callers unbox the result straight to int or string.
		/// GetDuplicatedRunNumber and GetMemberFontSize test for null first.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object ExecuteScalar(DbCommand cmd, string caller)
		{
			while (true)
			{
				try
				{
					lastCommand = cmd.CommandText;
					lastCommandTime = DateTime.Now;

					return sa.sqlDB.ExecuteScalar(cmd);
				}
				catch (Exception exc)
				{
					try
					{
						LogMsg(DateTime.Now, caller + " ExecuteScalar", exc.Message, true);

						try
						{
							this.sa.TestRetry(exc);
						}
						catch
						{
							throw;
						}
					}
					catch
					{
						break;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// In these parameterless readers the procedure is named once and the caller label, used
		/// only in failure logs, is passed separately.
		/// </summary>
		public DataSet GetVehicleListForMaint()
		{
			string command = "GetVehicleDataForMaint";
			return this.ExecuteDataSet(CommandType.StoredProcedure, command, "GetVehicleDataForMaint");
		}

		public DataSet GetVehicleList()
		{
			string command = "GetVehicleData";
			return this.ExecuteDataSet(CommandType.StoredProcedure, command, "GetVehicleList");
		}

		/// <summary>
		/// p is trimmed before it is sent, so a null argument throws NullReferenceException before
		/// any database call.
		/// </summary>
		public DataSet GetVehicleContacts(string p)
		{
			string command = "GetVehicleContacts";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "VehicleID", DbType.String, p.Trim());
			return this.ExecuteDataSet(cmd, command);
		}


		public DataSet GetMemberContactDataFromDisplayName(string displayName)
		{
			string command = "GetMemberContactDataFromDisplayName";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "displayName", DbType.String, displayName.Trim());
			return this.ExecuteDataSet(cmd, command);
		}

		public DataSet GetHospitalList()
		{
			string command = "GetHospitalList";
			return this.ExecuteDataSet(CommandType.StoredProcedure, command, "GetHospitalList");
		}

		/// <summary>
		/// Sends every status time for one vehicle on one event in a single call. Times with a year
		/// below 1900 are replaced through presetDate. A null or empty alias is sent as DBNull, and
		/// the computer identity is appended. When ExecuteNonQuery returns -1, a user-issue record
		/// naming the event index is written through LogUserIssue.
		/// </summary>
		public void UpdateActivityVehicle(int eventId, string vehicleName, DateTime enroute, DateTime onScene, DateTime toHospital,
				DateTime atHospital, DateTime returning, DateTime inQuarters, double startMiles, double endMiles, int hospitalIndex, 
				string hospitalName, bool moveUp, string crewList, string alias)
		{
			string command = "updateActivityVehicle";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);

			// presetDate turns unset times such as DateTime.MinValue into 1900-01-01. This keeps
			// them inside SQL Server's datetime range, which starts in 1753.
			enroute = presetDate(enroute);
			onScene = presetDate(onScene);
			toHospital = presetDate(toHospital);
			atHospital = presetDate(atHospital);
			returning = presetDate(returning);
			inQuarters = presetDate(inQuarters);

			this.sa.sqlDB.AddInParameter(cmd, "EventID", DbType.Int32, eventId);
			this.sa.sqlDB.AddInParameter(cmd, "VehicleID", DbType.String, vehicleName);
			this.sa.sqlDB.AddInParameter(cmd, "Enroute", DbType.DateTime, enroute);
			this.sa.sqlDB.AddInParameter(cmd, "OnScene", DbType.DateTime, onScene);
			this.sa.sqlDB.AddInParameter(cmd, "ToHospital", DbType.DateTime, toHospital);
			this.sa.sqlDB.AddInParameter(cmd, "AtHospital", DbType.DateTime, atHospital);
			this.sa.sqlDB.AddInParameter(cmd, "Returning", DbType.DateTime, returning);
			this.sa.sqlDB.AddInParameter(cmd, "InQuarters", DbType.DateTime, inQuarters);
			this.sa.sqlDB.AddInParameter(cmd, "MilesStart", DbType.Decimal, startMiles);
			this.sa.sqlDB.AddInParameter(cmd, "MilesEnd", DbType.Decimal, endMiles);
			this.sa.sqlDB.AddInParameter(cmd, "Hospital", DbType.Int16, hospitalIndex);
			this.sa.sqlDB.AddInParameter(cmd, "HospitalName", DbType.String, hospitalName);
			this.sa.sqlDB.AddInParameter(cmd, "MoveUp", DbType.Boolean, moveUp);
			this.sa.sqlDB.AddInParameter(cmd, "crewList", DbType.String, crewList);
			this.sa.sqlDB.AddInParameter(cmd, "alias", DbType.String, alias);
			// AddInParameter stores the name with an @ prefix, which is why the lookup uses
			// "@alias". The value is replaced rather than the parameter being dropped, so the
			// procedure still receives it.
			if (string.IsNullOrEmpty(alias)){
				cmd.Parameters["@alias"].Value = DBNull.Value;
			}
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());

			// The user-issue write goes through ExecuteNonQuery too, so it follows the same
			// TestRetry rules.
			if (ExecuteNonQuery(cmd, "UpdateActivityVehicle") == -1)
			{
				LogUserIssue(DateTime.Now, Identity.GetComputerIdent(), Identity.GetUserName(), "UpdateActivityVehicle", "EvtIdx: " + eventId.ToString() + " failed to update database.");
			}
		}

		public DataSet GetVehicleDataActivity(int fdNum, int eventId)
		{
			string command = "getVehicleDataForActivity";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "EventID", DbType.Int32, eventId);

			return this.ExecuteDataSet(cmd, "GetVehicleDataActivity");
		}

		/// <summary>
		/// Takes the same three arguments as GetAllRuns, which calls the
		/// GetRunReferencesIncludingLinked procedure instead.
		/// </summary>
		public DataSet GetRunReferences(DateTime startDate, int maxItems, int maxAge)
		{
			string command = "GetRunReferences";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "startDate", DbType.DateTime, startDate);
			this.sa.sqlDB.AddInParameter(cmd, "maxItems", DbType.Int32, maxItems);
			this.sa.sqlDB.AddInParameter(cmd, "maxAge", DbType.Int32, maxAge);
			return this.ExecuteDataSet(cmd, "GetRunReferences");
		}

		public DataSet GetRunReference(int eventID)
		{
			string command = "GetRunReference";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx",  DbType.Int32, eventID);
			return this.ExecuteDataSet(cmd, "GetRunReference");
		}

		public DataSet GetAllRuns(DateTime startDate, int maxItems, int maxAge)
		{
			string command = "GetRunReferencesIncludingLinked";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "startDate", DbType.DateTime, startDate);
			this.sa.sqlDB.AddInParameter(cmd, "maxItems", DbType.Int32, maxItems);
			this.sa.sqlDB.AddInParameter(cmd, "maxAge", DbType.Int32, maxAge);
			return this.ExecuteDataSet(cmd, "GetAllRuns");
		}

		public DataSet GetRunInformation(int evtNum)
		{
			string command = "GetEventInformation";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, evtNum);
			return this.ExecuteDataSet(cmd, "GetRunInformation");
		}


		/// <summary>
		/// The outcome is not checked. A call that gives up leaves only the activity-log entry
		/// written by ExecuteNonQuery.
		/// </summary>
		public void RemoveVehicleFromCall(int EventNumber, string VehicleName)
		{
			string command = "removeVehicleFromCall";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, EventNumber);
			this.sa.sqlDB.AddInParameter(cmd, "VehicleName", DbType.String, VehicleName);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			this.ExecuteNonQuery(cmd, "RemoveVehicleFromCall");
		}

		public DataSet GetDispatchers()
		{
			string command = "GetDispatcherData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetDispatchers");
		}

		public DataSet GetCallQuickEntryInformation()
		{
			string command = "GetCallQuickEntryInformation";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetCallQuickEntryInformation");
		}

		/// <summary>
		/// Years 1 through 1899 map to 1900-01-01, and later dates pass through unchanged. For
		/// example, 1899-12-31 23:00 becomes 1900-01-01 00:00, while 1900-01-01 08:15 is kept. The
		/// original time of day is lost along with the date.
		/// </summary>
		private static DateTime presetDate(DateTime inputDate)
		{
			if (inputDate.Year < 1900)
			{
				inputDate = new DateTime(1900, 1, 1);    // kind of a setting null value.
			}

			return inputDate;

		}

		// Email to allow emailing on certain things
		public DataSet GetAmboEmailPreferences()
		{
			string command = "GetAmboEmail";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetAmboEmailPreferences");
		}

		public DataSet GetEmtDriverEmailPreferences()
		{
			string command = "GetEmtDriverEmail";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetEmtDriverEmailPreferences");
		}

		public DataSet GetMedicEmailPreferences()
		{
			string command = "GetMedicalEmail";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetMedicEmailPreferences");
		}

		public DataSet GetOperatorEmailPreferences()
		{
			string command = "GetOperatorEmail";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetOperatorEmailPreferences");
		}
		public DataSet GetFirefighterEmailPreferences()
		{
			string command = "GetFirefighterEmail";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetFirefighterEmailPreferences");
		}

		/// <summary>
		/// The two selective send types read GetSelectiveCallEmail, and every other value reads
		/// GetRunNotificationEmail. Both procedures receive the same callType parameter.
		/// </summary>
		public DataSet GetRunNotificationEmailPreferences(string callType, MessageSendType messageSendType)
		{
			string command = "";

			switch (messageSendType)
			{
				case MessageSendType.EmailSelective:
				case MessageSendType.RVSMSEmailSelective:
					command = "GetSelectiveCallEmail";
					break;
				default:
					command = "GetRunNotificationEmail";
					break;
			}

			// Both null and empty are replaced, so the procedure never receives a blank call type.
			if (string.IsNullOrEmpty(callType))
			{
				callType = "Med";   // message will be sent if none specififed. 
			}

			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "callType", DbType.String, callType);
			return this.ExecuteDataSet(cmd, "GetRunNotificationEmailPreferences");
		}

		/// <summary>
		/// Writes one activity-log row through ExecuteNonQuery. When setGlobalInfo is true, it
		/// first copies the text, time and source into the static lastSqlException fields. The
		/// Execute methods pass true on every failed attempt, so a command retried three times
		/// leaves three log rows. A failure of this write is not logged again.
		/// </summary>
		public void LogMsg(DateTime timestamp, string MessageSource, string errorText, bool setGlobalInfo = false)
		{
			if (setGlobalInfo)
			{
				lastSqlException = errorText;
				lastSqlExceptionTime = timestamp;
				lastSqlExceptionSource = MessageSource;
			}

			string command = "MessageToActivityLogs";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "timestamp", DbType.DateTime, timestamp);
			this.sa.sqlDB.AddInParameter(cmd, "source", DbType.String, MessageSource);
			this.sa.sqlDB.AddInParameter(cmd, "message", DbType.String, errorText);
			this.ExecuteNonQuery(cmd, "LogMsg");
		}

		/// <summary>
		/// Both dates are parsed with DateTime.Parse under the current culture. Text it cannot read
		/// throws FormatException before the database is contacted.
		/// </summary>
		public DataSet GetRunDataForPaper(int actType, string startDate, string endDate)
		{
			string command = "GetRunDataForPaper";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "actType", DbType.Int32, actType);
			this.sa.sqlDB.AddInParameter(cmd, "startDate", DbType.DateTime, DateTime.Parse(startDate));
			this.sa.sqlDB.AddInParameter(cmd, "endDate", DbType.DateTime, DateTime.Parse(endDate));
			return this.ExecuteDataSet(cmd, "GetRunDataForPaper");
		}

		public DataSet GetButtonNotificationData()
		{
			string command = "GetActivityNotifications";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return this.ExecuteDataSet(cmd, "GetButtonNotificationData");
		}

		public void AddButtonNotificationData(DateTime d, string src)
		{
			string command = "MessageToActivityNotifications";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "timestamp", DbType.DateTime, d);
			this.sa.sqlDB.AddInParameter(cmd, "source", DbType.String, src);
			this.ExecuteNonQuery(cmd, "AddButtonNotificationData");

		}

		public DataSet GetActivityLogData(int MaxElements, DateTime minDate)
		{
			string command = "GetActivityLogData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "maxElements", DbType.Int32, MaxElements);
			this.sa.sqlDB.AddInParameter(cmd, "compareTime", DbType.DateTime, minDate);
			return ExecuteDataSet(cmd, "GetActivityLogData");
		}

		public DataSet GetRespondingAgencies()
		{
			string command = "GetRespondingAgencies";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetRespondingAgencies");
		}


		/// <summary>
		/// Builds one command with placeholder values, then overwrites the four values and runs it
		/// once for each row of the first table, in row order. No RowState filter is applied. Each
		/// row is a separate call, so a row that gives up does not stop the rows after it.
		/// </summary>
		public void UpdateRespondingAgencies(DataSet responseAgencies)
		{
			string command = "UpdateResponseAgency";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "agencyType", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "agencyName", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "agencyPhone", DbType.String, "");

			foreach (DataRow dr in responseAgencies.Tables[0].Rows)
			{
				cmd.Parameters["@idx"].Value = (int)dr["idx"];
				cmd.Parameters["@agencyType"].Value = (int)dr["agencyType"];
				cmd.Parameters["@agencyName"].Value = (string)dr["agencyName"].ToString();
				cmd.Parameters["@agencyPhone"].Value = (string)dr["agencyPhone"].ToString();
				ExecuteNonQuery(cmd, "UpdateRespondingAgencies");
			}
		}

		public DataSet GetResponseTypes()
		{
			string command = "GetResponseTypes";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetResponseTypes");
		}

		public DataSet GetResponseButtons()
		{
			string command = "GetResponseButtons";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetResponseButtons");
		}

		public DataSet GetDispatchContactSources()
		{
			string command = "GetDispatchContactSources";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetDispatchContactSources");
		}


		/// <summary>
		/// A DataSet with no tables returns before any command is built. A first table with no rows
		/// builds the command but sends nothing.
		/// </summary>
		public void UpdateHospitals(DataSet hospitals)
		{
			string command = "UpdateHospitals";
			if (hospitals.Tables.Count == 0)
			{
				return;
			}
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "HospitalName", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "Contact", DbType.String, "");

			foreach (DataRow dr in hospitals.Tables[0].Rows)
			{
				cmd.Parameters["@idx"].Value = (int)dr["idx"];
				cmd.Parameters["@HospitalName"].Value = (string)dr["Hospitalname"].ToString();
				cmd.Parameters["@Contact"].Value = (string)dr["Contact"].ToString();
				ExecuteNonQuery(cmd, "UpdateHospitals");
			}
		}

		public DataSet GetUserList()
		{
			string command = "GetMemberData";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetUserList");
		}

		/// <summary>
		/// Writes one member and can then replace that member's contacts and call-type selections.
		/// Work is done only when the row is not Deleted or Unchanged; in that case the returned
		/// list names the login as added or modified. The member index returned by UpdateUsers
		/// through ExecuteScalar keys every later write, so a newly added member's contacts use the
		/// index the procedure assigned rather than the row's idx.
		/// </summary>
		public List<string> UpdateMember(DataRow userDataRow, DataSet contacts, DataSet callTypeSelections)
		{
			List<string> actions = new List<string>();
			string command = "UpdateUsers";

			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			int memberIdx;
			// Detached rows also pass this test. They are written but add no text to the returned
			// list.
			if (userDataRow.RowState != DataRowState.Deleted && userDataRow.RowState != DataRowState.Unchanged)
			{
				// Diagnostics for audit trail
				if (userDataRow.RowState == DataRowState.Added)
				{
					actions.Add("User record added: " + userDataRow["loginName"].ToString());
				}
				else if (userDataRow.RowState == DataRowState.Modified)
				{
					actions.Add("User record modified: " + userDataRow["loginName"].ToString());
				}

				// This row value is replaced by the ExecuteScalar result before it is used.
				memberIdx = (int)userDataRow["idx"];

				// Placeholders only. ApplyUserParameters fills these by their @-prefixed names, so
				// every name added here must match a lookup there.
				this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
				this.sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, "");
				this.sa.sqlDB.AddInParameter(cmd, "password", DbType.String, "");
				this.sa.sqlDB.AddInParameter(cmd, "Surname", DbType.String, "");
				this.sa.sqlDB.AddInParameter(cmd, "GivenName", DbType.String, "");
				this.sa.sqlDB.AddInParameter(cmd, "Active", DbType.Int32, 0);
				this.sa.sqlDB.AddInParameter(cmd, "Role", DbType.Int32, 0);
				this.sa.sqlDB.AddInParameter(cmd, "wantAmboData", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "wantEMTDrvrReq", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "wantMedicReq", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "wantOperReq", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "disableAllNotifications", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "wantFirefighterReq", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "wantSelectiveCalls", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "roloEdit", DbType.Boolean, false);
				this.sa.sqlDB.AddInParameter(cmd, "Initials", DbType.String, "");

				ApplyUserParameters(cmd, userDataRow);

				// From here on, the procedure's scalar result is the member index used for
				// contacts and call-type selections.
				memberIdx = (int)ExecuteScalar(cmd, "UpdateUsers");


				// This section used to remove all contacts for the member given so that the current list can be rewritten
				if (contacts != null)
				{
					// A new command replaces the user command. Parameters added without a value
					// are filled per row below. clearAllContacts starts true, so whichever call
					// goes out first, the empty-set call or the first real contact, carries the
					// clear flag; it is set false after each call.
					command = "UpdateUserContact";
					cmd = sa.sqlDB.GetStoredProcCommand(command);
					this.sa.sqlDB.AddInParameter(cmd, "memberIdx", DbType.Int32);
					this.sa.sqlDB.AddInParameter(cmd, "hasData", DbType.Boolean);
					this.sa.sqlDB.AddInParameter(cmd, "Enabled", DbType.Boolean);
					this.sa.sqlDB.AddInParameter(cmd, "contactRef", DbType.String);
					this.sa.sqlDB.AddInParameter(cmd, "wantWx", DbType.Boolean);
					this.sa.sqlDB.AddInParameter(cmd, "wantMap", DbType.Boolean);
					this.sa.sqlDB.AddInParameter(cmd, "clearAllContacts", DbType.Boolean, true);

					// Counts the rows still present. Three rows with one marked Deleted give 2, so
					// two real writes follow and the first carries the clear flag. If all three
					// are deleted the count is 0, and only the hasData=false call below is sent.
					int contactsRecords = 0;
					foreach (DataRow dr in contacts.Tables[0].Rows)
					{
						if (dr.RowState != DataRowState.Deleted)
						{
							contactsRecords++;
						}
					}

					// If none remaining, craft a dummy entry to clear out member contacts.
					if (contactsRecords == 0)
					{
						cmd.Parameters["@memberIdx"].Value = memberIdx;
						cmd.Parameters["@hasData"].Value = false;

						// The write goes through ExecuteDataSet and its result is discarded. On
						// this call Enabled, contactRef, wantWx and wantMap have no value set.
						ExecuteDataSet(cmd, "UpdateUserContact");       // no need to set parms just saw them
						cmd.Parameters["@clearAllContacts"].Value = false;
					}

					foreach (DataRow dr in contacts.Tables[0].Rows)
					{
						if (dr.RowState != DataRowState.Deleted)
						{
							cmd.Parameters["@hasData"].Value = true;
							cmd.Parameters["@memberIdx"].Value = memberIdx;
							// A DBNull Enabled is sent as false. WantWx and WantMap have no such
							// guard, so they must hold booleans.
							cmd.Parameters["@Enabled"].Value = dr["Enabled"] is DBNull ? false : (bool)dr["Enabled"];
							cmd.Parameters["@contactRef"].Value = dr["contactRef"].ToString();
							cmd.Parameters["@wantWx"].Value = (bool)dr["WantWx"];
							cmd.Parameters["@wantMap"].Value = (bool)dr["WantMap"];

							ExecuteDataSet(cmd, "UpdateUserContact");       // no need to set parms just saw them
							cmd.Parameters["@clearAllContacts"].Value = false;
						}
					}
				}

				// If there are call type selections, process them as well...
				if (callTypeSelections != null)
				{
					command = "ManageMemberCallTypeSelections";
					cmd = sa.sqlDB.GetStoredProcCommand(command);

					this.sa.sqlDB.AddInParameter(cmd, "memberIdx", DbType.Int32);
					this.sa.sqlDB.AddInParameter(cmd, "callTypeIdx", DbType.Int32);
					this.sa.sqlDB.AddInParameter(cmd, "hasData", DbType.Boolean);
					this.sa.sqlDB.AddInParameter(cmd, "clearMemberCallTypeSelections", DbType.Boolean, true);

					// Counts only rows that are both present and enabled. A table where every
					// selection is unchecked therefore still clears the member's selections with
					// one hasData=false call.
					int selectionRecords = 0;
					foreach (DataRow dr in callTypeSelections.Tables[0].Rows)
					{
						// The (bool) cast needs a non-null enabled value on every row that is not
						// deleted.
						if (dr.RowState != DataRowState.Deleted && (bool)dr["enabled"])
						{
							selectionRecords++;
						}
					}

					// If none remaining, craft a dummy entry to clear out member CTyp selections.
					if (selectionRecords == 0)
					{
						cmd.Parameters["@memberIdx"].Value = memberIdx;
						cmd.Parameters["@hasData"].Value = false;

						ExecuteDataSet(cmd, command);       // no need to set parms just saw them
						cmd.Parameters["@clearMemberCallTypeSelections"].Value = false;
					}

					foreach (DataRow dr in callTypeSelections.Tables[0].Rows)
					{
						if (dr.RowState != DataRowState.Deleted)
						{
							// if record is enabled, set params for database write
							if ((bool)dr["enabled"])
							{
								cmd.Parameters["@hasData"].Value = true;
								cmd.Parameters["@memberIdx"].Value = memberIdx;
								cmd.Parameters["@callTypeIdx"].Value = (int)dr["callTypeIdx"];

								ExecuteDataSet(cmd, command);       // no need to set parms just saw them
								cmd.Parameters["@clearMemberCallTypeSelections"].Value = false;
							}
						}
					}
				}
			}

			return actions;
		}

		/// <summary>
		/// Copies the user row into the command built in UpdateMember, matching each @-named
		/// parameter to a column. Text columns go through ToString, so DBNull becomes an empty
		/// string. The int and bool casts need non-null values and throw InvalidCastException on
		/// DBNull.
		/// </summary>
		private static void ApplyUserParameters(DbCommand cmd, DataRow dr)
		{
			cmd.Parameters["@idx"].Value = (int)dr["idx"];
			cmd.Parameters["@loginName"].Value = dr["loginName"].ToString();
			cmd.Parameters["@password"].Value = dr["password"].ToString();
			cmd.Parameters["@Surname"].Value = dr["Surname"].ToString();
			cmd.Parameters["@GivenName"].Value = dr["GivenName"].ToString();
			cmd.Parameters["@Initials"].Value = dr["Initials"].ToString();
			cmd.Parameters["@Active"].Value = (int)dr["Active"];
			cmd.Parameters["@Role"].Value = (int)dr["Role"];
			cmd.Parameters["@roloEdit"].Value = (bool)dr["RoloEdit"];
			cmd.Parameters["@wantSelectiveCalls"].Value = (bool)dr["wantSelectiveCalls"];
			cmd.Parameters["@wantAmboData"].Value = (bool)dr["wantAmboData"];
			cmd.Parameters["@wantEMTDrvrReq"].Value = (bool)dr["wantEMTDrvrReq"];
			cmd.Parameters["@wantMedicReq"].Value = (bool)dr["wantMedicReq"];
			cmd.Parameters["@wantOperReq"].Value = (bool)dr["wantOperReq"];
			cmd.Parameters["@disableAllNotifications"].Value = (bool)dr["disableAllNotifications"];
			cmd.Parameters["@wantFirefighterReq"].Value = (bool)dr["wantFirefighterReq"];
		}

		public DataSet GetStationList(int stationLimit)
		{
			string command = "GetStationList";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "limit", DbType.Int32, stationLimit);
			return ExecuteDataSet(cmd, "GetStationList");
		}

		public DataSet GetStationFenceList(int stationNum)
		{
			string command = "GetStationFenceList";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "stationNum", DbType.Int32, stationNum);
			return ExecuteDataSet(cmd, "GetStationFenceList");
		}

		/// <summary>
		/// Sends one call with pointNum 0 and empty coordinates, then one call for each well-formed
		/// line, reusing the same command. A line is split on spaces with empty pieces dropped, and
		/// it is sent only when exactly two pieces remain, as latitude then longitude text.
		/// </summary>
		public void UpdateFenceList(int stationNum, List<string> fenceLines)
		{
			string command = "UpdateStationFenceList";
			string[] coords;
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "stationNum", DbType.Int32, stationNum);
			sa.sqlDB.AddInParameter(cmd, "pointNum", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "lat", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "lng", DbType.String, "");
			// Issued even when fenceLines is empty, so the station always receives this first
			// call.
			ExecuteNonQuery(cmd, "UpdateFenceList");
			int pointNum = 0;
			foreach (string coordPair in fenceLines)
			{
				// Incremented before the shape check. For the lines "40.1 -75.2", "bad" and "40.2
				// -75.3", points 1 and 3 are sent and point 2 is never written.
				pointNum++;
				// "40.1  -75.2 " yields two pieces because RemoveEmptyEntries drops the blank
				// between the double space. Tabs are not separators, so "40.1\t-75.2" stays one
				// piece and is skipped.
				coords = coordPair.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				if (coords.Length == 2)
				{
					cmd.Parameters["@pointNum"].Value = pointNum;
					cmd.Parameters["@lat"].Value = coords[0].Trim();
					cmd.Parameters["@lng"].Value = coords[1].Trim();
					ExecuteNonQuery(cmd, "UpdateFenceList");
				}
			}
		}

		/// <summary>
		/// One call per row of the first table, with no RowState filter. Coords is sent as the
		/// row's text, unparsed.
		/// </summary>
		public void UpdateStations(DataSet stationDataSet)
		{
			string command = "UpdateStations";

			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "Name", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "Coords", DbType.String, "");

			foreach (DataRow dr in stationDataSet.Tables[0].Rows)
			{
				cmd.Parameters["@idx"].Value = (int)dr["idx"];
				cmd.Parameters["@Name"].Value = dr["Name"].ToString();
				cmd.Parameters["@Coords"].Value = dr["Coords"].ToString();
				ExecuteNonQuery(cmd, "UpdateStations");
			}
		}

		/// <summary>
		/// The scalar is unboxed straight to int, so the procedure must return an int value.
		/// </summary>
		public int GetStationCountLimit()
		{
			string command = "GetStationCountLimit";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return (int)ExecuteScalar(cmd, "GetStationCountLimit");
		}

		public DataSet getVehicleTypes()
		{
			string command = "GetVehicleTypes";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "getVehicleTypes");
		}
		/// <summary>
		/// Writes the vehicle row, then replaces its contacts the same way UpdateMember does: the
		/// first call carries clearAllContacts true, and each contact that is not deleted gets one
		/// write. Unlike UpdateMember, the contacts are keyed on the row's own idx. A null contacts
		/// set still sends the hasData=false clear call.
		/// </summary>
		public void UpdateVehicles(DataRow dr, DataSet contacts)
		{
			string command = "UpdateVehicles";

			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "Name", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "Type", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "active", DbType.Boolean, false);
			sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());

			cmd.Parameters["@idx"].Value = (int)dr["idx"];
			cmd.Parameters["@Name"].Value = dr["VehicleID"].ToString().Trim();
			cmd.Parameters["@Type"].Value = dr["VehicleType"].ToString().Trim();
			// Passed as the raw column object, so a DBNull in active reaches the procedure as a
			// null.
			cmd.Parameters["@active"].Value = dr["active"];
			ExecuteNonQuery(cmd, "UpdateVehicles");

			// Negative indices are flipped before contacts are keyed: -7 becomes 7, and 7 stays 7.
			// The UpdateVehicles call above still received the original value.
			int vehicleIdx = (int)dr["idx"];
			if (vehicleIdx < 0)
			{
				vehicleIdx = -vehicleIdx;
			}
			command = "UpdateVehicleContact";

			cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "vehicleIdx", DbType.Int32);
			sa.sqlDB.AddInParameter(cmd, "vehicleID", DbType.String);
			sa.sqlDB.AddInParameter(cmd, "hasData", DbType.Boolean);
			sa.sqlDB.AddInParameter(cmd, "Enabled", DbType.Boolean);
			sa.sqlDB.AddInParameter(cmd, "contactRef", DbType.String);
			sa.sqlDB.AddInParameter(cmd, "wantWx", DbType.Boolean);
			sa.sqlDB.AddInParameter(cmd, "wantMap", DbType.Boolean);
			sa.sqlDB.AddInParameter(cmd, "clearAllContacts", DbType.Boolean, true);

			// A null contacts set and a set with only deleted rows both leave this count at 0.
			int contactsRecords = 0;
			if (contacts != null)
			{
				foreach (DataRow drContact in contacts.Tables[0].Rows)
				{
					if (drContact.RowState != DataRowState.Deleted)
					{
						contactsRecords++;
					}
				}
			}

			// If none remaining, craft a dummy entry to clear out member contacts.
			if (contactsRecords == 0)
			{
				cmd.Parameters["@vehicleIdx"].Value = vehicleIdx;
				cmd.Parameters["@hasData"].Value = false;

				ExecuteDataSet(cmd, "UpdateVehicleContact");       // no need to set parms just saw them
				cmd.Parameters["@clearAllContacts"].Value = false;
			}

			if (contacts != null)
			{
				foreach (DataRow drContact in contacts.Tables[0].Rows)
				{
					if (drContact.RowState != DataRowState.Deleted)
					{
						cmd.Parameters["@hasData"].Value = true;
						cmd.Parameters["@vehicleIdx"].Value = vehicleIdx;
						// vehicleID is set on every contact call but left without a value on the
						// clear call above.
						cmd.Parameters["@vehicleID"].Value = dr["VehicleID"].ToString().Trim();
						// A DBNull Enabled is sent as false. WantWx and WantMap must hold
						// booleans.
						cmd.Parameters["@Enabled"].Value = drContact["Enabled"] is DBNull ? false : (bool)drContact["Enabled"];
						cmd.Parameters["@contactRef"].Value = drContact["contactRef"].ToString().Trim();
						cmd.Parameters["@wantWx"].Value = (bool)drContact["WantWx"];
						cmd.Parameters["@wantMap"].Value = (bool)drContact["WantMap"];

						ExecuteDataSet(cmd, "UpdateVehicleContact");       // no need to set parms just saw them
						cmd.Parameters["@clearAllContacts"].Value = false;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the quick-entry codes. ClearTable is 1 on the first row's call and 0 after
		/// that, so only the first call carries the clear flag. With no rows nothing is sent and
		/// the stored codes remain, unlike UpdateCellProviders, which sends a clear call for an
		/// empty set. No RowState filter is applied.
		/// </summary>
		public void UpdateQuickEntryCodes(DataSet quickEntryDataSet)
		{
			string command = "UpdateQuickEntryCodes";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "ClearTable", DbType.Int32, 1);
			sa.sqlDB.AddInParameter(cmd, "CallGroup", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "CallType", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "CallTypeDescriptionText", DbType.String, "");

			foreach (DataRow dr in quickEntryDataSet.Tables[0].Rows)
			{
				cmd.Parameters["@CallGroup"].Value = dr["CallGroup"].ToString();
				cmd.Parameters["@CallType"].Value = dr["CallType"].ToString();
				cmd.Parameters["@CallTypeDescriptionText"].Value = dr["CallTypeDescriptionText"].ToString();
				ExecuteNonQuery(cmd, "UpdateQuickEntryCodes");
				cmd.Parameters["@ClearTable"].Value = 0;
			}
		}

		/// <summary>
		/// The scalar is unboxed to int, so the procedure must return one. The password is passed
		/// even when ignorePassword is true.
		/// </summary>
		public int TestLoggingIn(string userName, string password, bool ignorePassword)
		{
			string command = "LoginUser";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);

			sa.sqlDB.AddInParameter(cmd, "userName", DbType.String, userName);
			sa.sqlDB.AddInParameter(cmd, "password", DbType.String, password);
			sa.sqlDB.AddInParameter(cmd, "ignorePassword", DbType.Boolean, ignorePassword);
			return (int)ExecuteScalar(cmd, "TestLoggingIn");
		}

		public DataSet GetMemberInfo(string p)
		{
			string command = "GetMemberInfo";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, p);
			return ExecuteDataSet(cmd, "GetMemberInfo");
		}

		/// <summary>
		/// eventID is parsed with int.Parse, so non-numeric text throws FormatException before the
		/// call.
		/// </summary>
		public void DeleteRunAndRunVehicles(string eventID)
		{
			string command = "DeleteEventAndVehiclesOnEvent";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "EventID", DbType.Int32, int.Parse(eventID));
			ExecuteNonQuery(cmd, "DeleteRunAndRunVehicles");
		}

		public DataSet GetCellProviders()
		{
			string command = "GetCellProviders";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetCellProviders");
		}

		/// <summary>
		/// Counts the rows still present first. With none, one call goes out with ClearTable 1 and
		/// an empty name and suffix, and the method returns. Otherwise each present row is sent,
		/// with ClearTable 1 on the first and 0 after. For example, rows A, B (deleted) and C give
		/// two calls: A with 1 and C with 0.
		/// </summary>
		public void UpdateCellProviders(DataSet providers)
		{
			string command = "UpdateCellProviders";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "ClearTable", DbType.Int32, 1);
			sa.sqlDB.AddInParameter(cmd, "ProviderName", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "ProviderSuffix", DbType.String, "");

			int recordCount = 0;
			foreach (DataRow dr in providers.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					recordCount++;
				}
			}

			if (recordCount == 0)
			{
				cmd.Parameters["@ProviderName"].Value = "";
				cmd.Parameters["@ProviderSuffix"].Value = "";
				ExecuteNonQuery(cmd, "UpdateCellProviders");
				return;
			}

			foreach (DataRow dr in providers.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					cmd.Parameters["@ProviderName"].Value = dr["ProviderName"].ToString();
					cmd.Parameters["@ProviderSuffix"].Value = dr["ProviderSuffix"].ToString();
					ExecuteNonQuery(cmd, "UpdateCellProviders");
					// Reset only after a row is actually sent, so a deleted first row does not use
					// up the clear flag.
					cmd.Parameters["@ClearTable"].Value = 0;
				}
			}
		}

		/// <summary>
		/// A null or empty user name or user type is sent as an empty string, never as a null.
		/// </summary>
		public DataSet GetESSNotices(string userName, string userType)
		{
			string command = "GetESSNotices";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "username", DbType.String, string.IsNullOrEmpty(userName) ? "" : userName);
			sa.sqlDB.AddInParameter(cmd, "usertype", DbType.String, string.IsNullOrEmpty(userType) ? "" : userType);
			return this.ExecuteDataSet(cmd, "GetESSNotices");
		}

		/// <summary>
		/// The notice is identified by recipient, recipient type and message text taken from the
		/// row. ToString turns any DBNull among them into an empty string.
		/// </summary>
		public void MarkNoticeProcessed(DataRow dr)
		{
			string command = "MarkNoticesProcessed";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "recipient", DbType.String, dr["recipient"].ToString());
			sa.sqlDB.AddInParameter(cmd, "recipientType", DbType.String, dr["recipienttype"].ToString());
			sa.sqlDB.AddInParameter(cmd, "message", DbType.String, dr["message"].ToString());
			ExecuteNonQuery(cmd, "MarkNoticeProcessed");
		}

		public DataSet GetActivityTypes(bool wantAllTypes)
		{
			string command = "GetActivityTypes";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "wantAllTypes", DbType.Boolean, wantAllTypes);
			return ExecuteDataSet(cmd, "GetActivityTypes");
		}

		/// <summary>
		/// wantAllRanges is sent as an Int16 1 or 0 rather than a boolean. GetZipDataFromCityName
		/// and GetZipFromCityState send the same flag this way.
		/// </summary>
		public DataSet GetMatchingZip(string p, bool wantAllRanges = false)
		{
			string command = "GetMatchingZip";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "zipCode", DbType.String, p);
			sa.sqlDB.AddInParameter(cmd, "allCodes", DbType.Int16, wantAllRanges ? 1 : 0);
			return ExecuteDataSet(cmd, "GetMatchingZip");
		}

		public DataSet GetStates()
		{
			string command = "GetStates";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetStates");
		}

		public DataSet GetZipDataFromCityName(string city, bool wantAllRanges = false)
		{
			string command = "GetZipDataFromCityName";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city.Trim());
			sa.sqlDB.AddInParameter(cmd, "allCodes", DbType.Int16, wantAllRanges ? 1 : 0);
			return ExecuteDataSet(cmd, "GetZipDataFromCityName");
		}

		public DataSet GetZipFromCityState(string city, string state, bool wantAllRanges = false)
		{
			string command = "GetZipFromCityState";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city.Trim());
			sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			sa.sqlDB.AddInParameter(cmd, "allCodes", DbType.Int16, wantAllRanges ? 1 : 0);
			return ExecuteDataSet(cmd, "GetZipFromCityState");
		}
		public DataSet GetAllUserEmail()
		{
			string command = "GetAllUserEmail";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetAllUserEmail");
		}

		/// <summary>
		/// Loads the named procedure's result into resultSet under tableName, with args as the
		/// procedure's parameter values. This bypasses the retry loop and the logging: any
		/// exception returns false.
		/// </summary>
		public bool FillDataAdapterFromStoredProcWithArguments(string select, DataSet resultSet, string tableName, params object[] args)
		{
			try
			{
				sa.sqlDB.LoadDataSet(select, resultSet, new string[] { tableName }, args);
				// Tests only the first table. An empty resultSet filled as "Units" gives true. One
				// that already held a table named "Other" at index 0 gives false even if the load
				// succeeded.
				bool gotData = (resultSet.Tables.Count > 0) && (resultSet.Tables[0].TableName == tableName);
				return gotData;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A null userName is sent as an empty string, and issue defaults to empty.
		/// </summary>
		public void LogUserIssue(DateTime dateTime, string computer, string userName, string area, string issue = "")
		{
			string command = "LogUserIssue";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "timestamp", DbType.DateTime, dateTime);
			sa.sqlDB.AddInParameter(cmd, "machineName", DbType.String, computer);
			sa.sqlDB.AddInParameter(cmd, "userName", DbType.String, (null == userName) ? "" : userName);
			sa.sqlDB.AddInParameter(cmd, "area", DbType.String, area);
			sa.sqlDB.AddInParameter(cmd, "issue", DbType.String, issue);
			ExecuteNonQuery(cmd, "LogUserIssue");
		}

		/// <summary>
		/// Fills ds under the table name "UserIssues" through sa.sqlDB.LoadDataSet directly,
		/// outside the retry loop. Failures propagate as exceptions, nothing is logged, and
		/// lastCommand is not updated.
		/// </summary>
		public void GetUserIssueData(DataSet ds, int elementCount, DateTime minDate)
		{
			string command = "GetUserIssueData";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "maxElements", DbType.Int32, elementCount);
			sa.sqlDB.AddInParameter(cmd, "compareTime", DbType.DateTime, minDate);
			sa.sqlDB.LoadDataSet(cmd, ds, "UserIssues");
		}

		/// <summary>
		/// Adds one Int64 parameter per tuple, named by Item1 and valued by Item2, so the procedure
		/// must declare a parameter for every name passed. An empty list sends only RecordTime and
		/// Machine.
		/// </summary>
		public void LogStartUp(DateTime now, string machineName, List<Tuple<string, long>> startupTimes)
		{
			string command = "LogStartUpInfo";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "RecordTime", DbType.DateTime, now);
			sa.sqlDB.AddInParameter(cmd, "Machine", DbType.String, machineName);

			foreach (Tuple<string, long> tp in startupTimes)
			{
				sa.sqlDB.AddInParameter(cmd, tp.Item1, DbType.Int64, tp.Item2);
			}
			ExecuteNonQuery(cmd, "LogStartUpInfo");
		}


		/// <summary>
		/// Stores the whole preplan file as bytes together with the normalized address.
		/// </summary>
		public void StorePreplan(string num, string prefix, string street, string streetType, string suffix, string apt, string city, string state, int zip, string fName, string safeFileName)
		{
			string command = "StorePrePlan";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);

			// Stored in the form GetAddressesFromPreplanTable searches for: runs of spaces collapsed,
			// " #" before a given apartment. "12", "", "Main", "St", "", "3B" gives "12 Main St #3B".
			string address = (num + " " + prefix + " " + street + " " + streetType + " " + suffix).Trim() + (apt.Length > 0 ? " #" + apt : "");
			while (address.Contains("  "))
				address = address.Replace("  ", " ");
			sa.sqlDB.AddInParameter(cmd, "street", DbType.String, address);
			sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			sa.sqlDB.AddInParameter(cmd, "zip", DbType.Int32, zip);
			// File.ReadAllBytes runs while the parameters are being built, so a missing or
			// unreadable fName throws here and nothing is sent.
			sa.sqlDB.AddInParameter(cmd, "preplanFile", DbType.Object, File.ReadAllBytes(fName));
			sa.sqlDB.AddInParameter(cmd, "safeFileName", DbType.String, safeFileName);
			ExecuteNonQuery(cmd, "StorePreplan");
		}

		/// <summary>
		/// Builds a LIKE pattern matching the form StorePreplan stores: it always ends with %,
		/// starts with % when no house number is given, and has runs of spaces and % collapsed.
		/// With no number, street "Main" and type "St", "%  Main St " is trimmed to "%  Main St",
		/// gains a trailing "%" and collapses to "% Main St%". With number "12" and apt "3B" the
		/// result is "12 Main St #3B%".
		/// </summary>
		public DataSet GetAddressesFromPreplanTable(string num, string prefix, string street, string streetType, string suffix, string apt, string city, string state, int zip)
		{
			string search = num + " " + prefix + " " + street + " " + streetType + " " + suffix;
			// Without a number, any leading text is allowed, so stored addresses with any house
			// number match. num and apt must not be null, since their Length is read.
			if (num.Length == 0)
			{
				search = "%" + search;
			}

			if (apt.Length > 0)
			{
				search = search + " #" + apt;
			}
			search = search.Trim();
			search = search + "%";

			while (search.Contains("  "))
			{
				search = search.Replace("  ", " ");
			}

			// When every part is blank, the search is "%" followed by four spaces, which trims to
			// "%", becomes "%%" and collapses to a single "%". That matches every street in the
			// given city, state and zip.
			while (search.Contains("%%"))
			{
				search = search.Replace("%%", "%");
			}

			while (search.Contains("% %"))
			{
				search = search.Replace("% %", "%");
			}

			while (search.Contains("%%"))
			{
				search = search.Replace("%%", "%");
			}

			string command = "GetAddressFromPreplanTable";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "streetStuff", DbType.String, search);
			sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			sa.sqlDB.AddInParameter(cmd, "zip", DbType.Int32, zip);

			return ExecuteDataSet(cmd, "GetAddressesFromPreplanTable");
		}

		public DataSet GetLicenseInformation()
		{
			string command = "GetLicenseInformation";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetLicenseInformation");
		}

		/// <summary>
		/// True only when the procedure's count is 0. The scalar must be an int.
		/// </summary>
		public bool CheckRunNumberFree(string runNumber)
		{
			string command = "CheckRunNumberFree";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "runNumber", DbType.String, runNumber);
			int cnt = (int)ExecuteScalar(cmd, "CheckRunNumberFree");
			return cnt == 0;
		}

		/// <summary>
		/// Unboxed to string, so run numbers are handled as text here and the procedure must return
		/// a text value.
		/// </summary>
		public string GetHighestRunNumber()
		{
			string command = "GetHighestRunNumber";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);

			string valueToReturn = (string)ExecuteScalar(cmd, "GetHighestRunNumber");
			return valueToReturn;
		}

		public void SetMaxRunSiteParameter(int maxRun)
		{
			string command = "SetMaxRunSiteParameter";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			// Sent as decimal text, for example 1042 becomes "1042".
			this.sa.sqlDB.AddInParameter(cmd, "value", DbType.String, maxRun.ToString());
			ExecuteNonQuery(cmd, "SetMaxRunSiteParameter");

		}


		// Clean out the previously read dbCounts
		public static void ResetDBCounts(int dbCountLimit)
		{
			// Removes entries from the end until at most dbCountLimit remain. Five entries with a
			// limit of 2 drop indices 4, 3 and 2. A limit of 0 empties the list, and a limit at or
			// above the count changes nothing.
			while (accessParms.Count > dbCountLimit)
			{
				accessParms.RemoveAt(accessParms.Count - 1);
			}
		}

		public DataSet ReadCommonAddresses()
		{
			string command = "ReadCommonAddresses";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "ReadCommonAddresses");
		}

		public void DeleteCommonAddress(int idx)
		{
			string command = "DeleteCommonAddress";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, "DeleteCommonAddress");
		}

		public void AddCommonAddress(string personOrLocation, string streetAddress, string aptSuite, string city, string state, string zip, string phone, string notation)
		{
			string command = "AddCommonAddress";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "loc", DbType.String, personOrLocation);
			this.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, streetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "apt", DbType.String, aptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "notation", DbType.String, notation);
			this.ExecuteNonQuery(cmd, "AddCommonAddress");
		}

		/// <summary>
		/// idx is added last. Stored-procedure parameters bind by name, so its place in the list
		/// does not matter.
		/// </summary>
		public void UpdateCommonAddress(int idx, string personOrLocation, string streetAddress, string aptSuite, string city, string state, string zip, string phone, string notation)
		{
			string command = "UpdateCommonAddress";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "loc", DbType.String, personOrLocation);
			this.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, streetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "apt", DbType.String, aptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "notation", DbType.String, notation);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.ExecuteNonQuery(cmd, "UpdateCommonAddress");
		}

		public DataSet ReadDefinedSchedules(int fdNum)
		{
			string command = "ReadDefinedSchedules";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			return ExecuteDataSet(cmd, "ReadDefinedSchedules");
		}

		public void deleteScheduledRun(int idx)
		{
			string command = "DeleteScheduledRun";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, "deleteScheduledRun");
		}

		/// <summary>
		/// Makes two separate calls: RemoveAlarmRecord for the schedule's idx, then
		/// ModifyScheduledRun with every field. The first call's outcome is not checked, so the
		/// second runs even if the first gave up. The time is sent as "hh:mm" text from TimeOfDay,
		/// so 7 hours 5 minutes becomes "07:05"; a day component, if any, is not included.
		/// </summary>
		public void modifyScheduledRun(ScheduledRunData scheduledRunData)
		{
			string command = "RemoveAlarmRecord";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "refRecord", DbType.Int32, scheduledRunData.idx);   // Always regenerate
			ExecuteNonQuery(cmd, "modifyScheduledRun");

			command = "ModifyScheduledRun";
			cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "loc", DbType.String, scheduledRunData.LocationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, scheduledRunData.StreetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "apt", DbType.String, scheduledRunData.AptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, scheduledRunData.City);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, scheduledRunData.State);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, scheduledRunData.Zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, scheduledRunData.Phone);
			this.sa.sqlDB.AddInParameter(cmd, "notation", DbType.String, scheduledRunData.Notation);
			this.sa.sqlDB.AddInParameter(cmd, "toLoc", DbType.String, scheduledRunData.ToLocationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "toAddress", DbType.String, scheduledRunData.ToStreetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "toApt", DbType.String, scheduledRunData.ToAptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "toCity", DbType.String, scheduledRunData.ToCity);
			this.sa.sqlDB.AddInParameter(cmd, "toState", DbType.String, scheduledRunData.ToState);
			this.sa.sqlDB.AddInParameter(cmd, "toZip", DbType.String, scheduledRunData.ToZip);
			this.sa.sqlDB.AddInParameter(cmd, "toPhone", DbType.String, scheduledRunData.ToPhone);
			this.sa.sqlDB.AddInParameter(cmd, "toNotation", DbType.String, scheduledRunData.ToNotation);
			this.sa.sqlDB.AddInParameter(cmd, "startDate", DbType.DateTime, scheduledRunData.StartDate);
			this.sa.sqlDB.AddInParameter(cmd, "endDate", DbType.DateTime, scheduledRunData.EndDate);
			this.sa.sqlDB.AddInParameter(cmd, "time", DbType.String, scheduledRunData.TimeOfDay.ToString(@"hh\:mm"));
			this.sa.sqlDB.AddInParameter(cmd, "runOnce", DbType.Boolean, scheduledRunData.RunOnce);
			this.sa.sqlDB.AddInParameter(cmd, "Sun", DbType.Boolean, scheduledRunData.Sun);
			this.sa.sqlDB.AddInParameter(cmd, "Mon", DbType.Boolean, scheduledRunData.Mon);
			this.sa.sqlDB.AddInParameter(cmd, "Tue", DbType.Boolean, scheduledRunData.Tue);
			this.sa.sqlDB.AddInParameter(cmd, "Wed", DbType.Boolean, scheduledRunData.Wed);
			this.sa.sqlDB.AddInParameter(cmd, "Thu", DbType.Boolean, scheduledRunData.Thu);
			this.sa.sqlDB.AddInParameter(cmd, "Fri", DbType.Boolean, scheduledRunData.Fri);
			this.sa.sqlDB.AddInParameter(cmd, "Sat", DbType.Boolean, scheduledRunData.Sat);

			this.sa.sqlDB.AddInParameter(cmd, "reason", DbType.String, scheduledRunData.Reason);
			this.sa.sqlDB.AddInParameter(cmd, "ptFirstName", DbType.String, scheduledRunData.PatientFirstName);
			this.sa.sqlDB.AddInParameter(cmd, "ptMI", DbType.String, scheduledRunData.PatientMI);
			this.sa.sqlDB.AddInParameter(cmd, "ptLastName", DbType.String, scheduledRunData.PatientLastName);
			this.sa.sqlDB.AddInParameter(cmd, "ptAddress", DbType.String, scheduledRunData.PatientAddress);
			this.sa.sqlDB.AddInParameter(cmd, "ptCity", DbType.String, scheduledRunData.PatientCity);
			this.sa.sqlDB.AddInParameter(cmd, "ptState", DbType.String, scheduledRunData.PatientState);
			this.sa.sqlDB.AddInParameter(cmd, "ptZip", DbType.String, scheduledRunData.PatientZip);
			this.sa.sqlDB.AddInParameter(cmd, "ptDOB", DbType.String, scheduledRunData.PatientDOB);
			this.sa.sqlDB.AddInParameter(cmd, "ptPhone", DbType.String, scheduledRunData.PatientPhone);

			this.sa.sqlDB.AddInParameter(cmd, "WillCall", DbType.Boolean, scheduledRunData.WillCall);
			this.sa.sqlDB.AddInParameter(cmd, "DispatchLocation", DbType.Int32, scheduledRunData.DispatchLocation);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, scheduledRunData.idx);

			ExecuteNonQuery(cmd, "modifyScheduledRun");
		}

		/// <summary>
		/// Sends the same fields as ModifyScheduledRun except idx, and returns the index of the new
		/// record from the newId output parameter.
		/// </summary>
		public int addScheduledRun(ScheduledRunData scheduledRunData)
		{
			string command = "AddScheduledRun";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "loc", DbType.String, scheduledRunData.LocationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, scheduledRunData.StreetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "apt", DbType.String, scheduledRunData.AptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, scheduledRunData.City);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, scheduledRunData.State);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, scheduledRunData.Zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, scheduledRunData.Phone);
			this.sa.sqlDB.AddInParameter(cmd, "notation", DbType.String, scheduledRunData.Notation);
			this.sa.sqlDB.AddInParameter(cmd, "toLoc", DbType.String, scheduledRunData.ToLocationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "toAddress", DbType.String, scheduledRunData.ToStreetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "toApt", DbType.String, scheduledRunData.ToAptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "toCity", DbType.String, scheduledRunData.ToCity);
			this.sa.sqlDB.AddInParameter(cmd, "toState", DbType.String, scheduledRunData.ToState);
			this.sa.sqlDB.AddInParameter(cmd, "toZip", DbType.String, scheduledRunData.ToZip);
			this.sa.sqlDB.AddInParameter(cmd, "toPhone", DbType.String, scheduledRunData.ToPhone);
			this.sa.sqlDB.AddInParameter(cmd, "toNotation", DbType.String, scheduledRunData.ToNotation);
			this.sa.sqlDB.AddInParameter(cmd, "startDate", DbType.DateTime, scheduledRunData.StartDate);
			this.sa.sqlDB.AddInParameter(cmd, "endDate", DbType.DateTime, scheduledRunData.EndDate);
			this.sa.sqlDB.AddInParameter(cmd, "time", DbType.String, scheduledRunData.TimeOfDay.ToString(@"hh\:mm"));
			this.sa.sqlDB.AddInParameter(cmd, "runOnce", DbType.Boolean, scheduledRunData.RunOnce);
			this.sa.sqlDB.AddInParameter(cmd, "Sun", DbType.Boolean, scheduledRunData.Sun);
			this.sa.sqlDB.AddInParameter(cmd, "Mon", DbType.Boolean, scheduledRunData.Mon);
			this.sa.sqlDB.AddInParameter(cmd, "Tue", DbType.Boolean, scheduledRunData.Tue);
			this.sa.sqlDB.AddInParameter(cmd, "Wed", DbType.Boolean, scheduledRunData.Wed);
			this.sa.sqlDB.AddInParameter(cmd, "Thu", DbType.Boolean, scheduledRunData.Thu);
			this.sa.sqlDB.AddInParameter(cmd, "Fri", DbType.Boolean, scheduledRunData.Fri);
			this.sa.sqlDB.AddInParameter(cmd, "Sat", DbType.Boolean, scheduledRunData.Sat);

			this.sa.sqlDB.AddInParameter(cmd, "reason", DbType.String, scheduledRunData.Reason);
			this.sa.sqlDB.AddInParameter(cmd, "ptFirstName", DbType.String, scheduledRunData.PatientFirstName);
			this.sa.sqlDB.AddInParameter(cmd, "ptMI", DbType.String, scheduledRunData.PatientMI);
			this.sa.sqlDB.AddInParameter(cmd, "ptLastName", DbType.String, scheduledRunData.PatientLastName); 
			this.sa.sqlDB.AddInParameter(cmd, "ptAddress", DbType.String, scheduledRunData.PatientAddress);
			this.sa.sqlDB.AddInParameter(cmd, "ptCity", DbType.String, scheduledRunData.PatientCity);
			this.sa.sqlDB.AddInParameter(cmd, "ptState", DbType.String, scheduledRunData.PatientState);
			this.sa.sqlDB.AddInParameter(cmd, "ptZip", DbType.String, scheduledRunData.PatientZip);
			this.sa.sqlDB.AddInParameter(cmd, "ptDOB", DbType.String, scheduledRunData.PatientDOB);
			this.sa.sqlDB.AddInParameter(cmd, "ptPhone", DbType.String, scheduledRunData.PatientPhone);

			this.sa.sqlDB.AddInParameter(cmd, "WillCall", DbType.Boolean, scheduledRunData.WillCall);
			this.sa.sqlDB.AddInParameter(cmd, "DispatchLocation", DbType.Int32, scheduledRunData.DispatchLocation);
			// Declared as an Int32 output of size 4 and read through GetParameterValue only after
			// execution.
			this.sa.sqlDB.AddOutParameter(cmd, "newId", DbType.Int32, 4);
			this.ExecuteNonQuery(cmd, "addScheduledRun");
			// Unboxed to int, so the procedure must assign newId.
			return (int)this.sa.sqlDB.GetParameterValue(cmd, "newId");
		}

		/// <summary>
		/// killTime is the local clock at the moment of the call. The call goes through
		/// ExecuteDataSet and its result is discarded.
		/// </summary>
		public void CleanOutScheduledAlarms(int fdNum)
		{

			DbCommand cmd;
			cmd = sa.sqlDB.GetStoredProcCommand("CleanOutScheduledAlarms");
			this.sa.sqlDB.AddInParameter(cmd, "killTime", DbType.DateTime, DateTime.Now);
			this.ExecuteDataSet(cmd, "CleanOutScheduledAlarms");
		}

		public DataSet GetScheduledAlarms(int fdNum, string fdAcronym, DateTime alarmLimit)
		{
			string command = "GetScheduledAlarms";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "fdAcronym", DbType.String, fdAcronym);
			this.sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, alarmLimit);
			return ExecuteDataSet(cmd, "GetScheduledAlarms");
		}

		public void closeScheduledAlarm(int idx)
		{
			string command = "CloseScheduledAlarm";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, "closeScheduledAlarm");
		}

		/// <summary>
		/// Sends pick-up, drop-off, patient and destination details for one alarm record in a
		/// single call keyed by refRecord.
		/// </summary>
		public void ManageAlarmRecord(int refRecord, DateTime apptTime, string pickUpName, string dropOffName, string reason,
				string locationOrName, string streetAddress, string aptSuite, string city, string state, string zip, string phone,
				string ptFirstName, string ptMI, string ptLastName, string ptAddress, string ptCity, string ptState, string ptZip, string ptDOB,
				string ptPhone, string notation, string toNotation, string toLocationOrName, string toStreetAddress,
				string toAptSuite, string toCity, string toState, string toZip, string toPhone, int DispatchLocation)
		{
			string command = "ManageAlarmRecord";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);

			this.sa.sqlDB.AddInParameter(cmd, "recordIdx", DbType.Int32, refRecord);
			this.sa.sqlDB.AddInParameter(cmd, "apptTime", DbType.DateTime, apptTime);
			this.sa.sqlDB.AddInParameter(cmd, "pickUp", DbType.String, pickUpName);
			this.sa.sqlDB.AddInParameter(cmd, "dropOff", DbType.String, dropOffName);
			this.sa.sqlDB.AddInParameter(cmd, "reason", DbType.String, reason);

			this.sa.sqlDB.AddInParameter(cmd, "loc", DbType.String, locationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, streetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "apt", DbType.String, aptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);

			this.sa.sqlDB.AddInParameter(cmd, "ptFirstName", DbType.String, ptFirstName);
			this.sa.sqlDB.AddInParameter(cmd, "ptMI", DbType.String, ptMI);
			this.sa.sqlDB.AddInParameter(cmd, "ptLastName", DbType.String, ptLastName);
			this.sa.sqlDB.AddInParameter(cmd, "ptAddress", DbType.String, ptAddress);
			this.sa.sqlDB.AddInParameter(cmd, "ptCity", DbType.String, ptCity);
			this.sa.sqlDB.AddInParameter(cmd, "ptState", DbType.String, ptState);
			this.sa.sqlDB.AddInParameter(cmd, "ptZip", DbType.String, ptZip);
			this.sa.sqlDB.AddInParameter(cmd, "ptDOB", DbType.String, ptDOB);
			this.sa.sqlDB.AddInParameter(cmd, "ptPhone", DbType.String, ptPhone);
			this.sa.sqlDB.AddInParameter(cmd, "notation", DbType.String, notation);
			this.sa.sqlDB.AddInParameter(cmd, "toNotation", DbType.String, toNotation);

			// Destination fields go out under e-prefixed names such as eLoc and eAddress, while
			// toNotation keeps its own name. The procedure binds them by these names.
			this.sa.sqlDB.AddInParameter(cmd, "eLoc", DbType.String, toLocationOrName);
			this.sa.sqlDB.AddInParameter(cmd, "eAddress", DbType.String, toStreetAddress);
			this.sa.sqlDB.AddInParameter(cmd, "eApt", DbType.String, toAptSuite);
			this.sa.sqlDB.AddInParameter(cmd, "eCity", DbType.String, toCity);
			this.sa.sqlDB.AddInParameter(cmd, "eState", DbType.String, toState);
			this.sa.sqlDB.AddInParameter(cmd, "eZip", DbType.String, toZip);
			this.sa.sqlDB.AddInParameter(cmd, "ePhone", DbType.String, toPhone);
			this.sa.sqlDB.AddInParameter(cmd, "DispatchLocation", DbType.Int32, DispatchLocation);
			this.ExecuteNonQuery(cmd, "ManageAlarmRecord");
		}

		public DataSet GetDailyLogEntries(int fdNum, DateTime start, DateTime end)
		{
			string command = "GetDailyLogEntries";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "start", DbType.DateTime, start);
			this.sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, end);
			return ExecuteDataSet(cmd, "GetDailyLogEntries");
		}

		public DataSet GetDailyLogEntriesDates(int fdNum, DateTime start, DateTime end, string term)
		{
			string command = "GetDailyLogEntriesTimeAndSearchTerm";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "start", DbType.DateTime, start);
			this.sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, end);
			// "fire" becomes "%fire%" for a contains-match. Null and empty are passed unchanged.
			if (!string.IsNullOrEmpty(term))
			{
				term = "%" + term + "%";
			}
			this.sa.sqlDB.AddInParameter(cmd, "term", DbType.String, term);
			return ExecuteDataSet(cmd, "GetDailyLogEntriesDates");
		}

		public void deleteDailyLogEntry(int idxToKill)
		{
			string command = "DeleteDailyLogEntry";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "recordIdx", DbType.Int32, idxToKill);
			ExecuteNonQuery(cmd, "deleteDailyLogEntry");
		}


		public void addDailyLogEntry(DateTime logTime, string userName, string computer, string entry)
		{
			string command = "AddDailyLogEntry";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "logTime", DbType.DateTime, logTime);
			this.sa.sqlDB.AddInParameter(cmd, "userName", DbType.String, userName);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, computer);
			this.sa.sqlDB.AddInParameter(cmd, "entry", DbType.String, entry);
			ExecuteNonQuery(cmd, "addDailyLogEntry");
		}

		public void editDailyLogEntry(int idx, string userName, string computer, string entry)
		{
			string command = "EditDailyLogEntry";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "userName", DbType.String, userName);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, computer);
			this.sa.sqlDB.AddInParameter(cmd, "entry", DbType.String, entry);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			// Runs through ExecuteDataSet and discards the result. The entry is chosen by idx, and
			// the user and computer come from the caller rather than from Identity.
			ExecuteDataSet(cmd, "editDailyLogEntry");
		}

		public DataSet GetCrewAssignmentEntries()
		{
			string command = "GetCrewAssignmentEntries";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetCrewAssignmentEntries");
		}

		public void deleteCrewAssignmentEntryByIndex(int idxToDelete)
		{
			string command = "DeleteCrewAssignmentEntryByIdx";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idxToDelete);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "deleteCrewAssignmentEntryByIndex");
		}

		public void ClearCrewAssignments()
		{
			string command = "ClearCrewAssignments";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "ClearCrewAssignments");
		}

		public void AddCrewAssignments(string crew1, string crew2, string crew3, string crew4)
		{
			string command = "AddCrewAssignments";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "crew1", DbType.String, crew1);
			this.sa.sqlDB.AddInParameter(cmd, "crew2", DbType.String, crew2);
			this.sa.sqlDB.AddInParameter(cmd, "crew3", DbType.String, crew3);
			this.sa.sqlDB.AddInParameter(cmd, "crew4", DbType.String, crew4);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "AddCrewAssignments");

		}

		public DataSet GetCrewMemberNames()
		{
			string command = "GetCrewMemberNames";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetCrewMemberNames");
		}

		public string GetDuplicatedRunNumber(int fdNum, int eventNum)
		{
			string command = "GetDuplicateRunNumber";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, eventNum);
			object result = ExecuteScalar(cmd, "GetDuplicatedRunNumber");
			// null comes from ExecuteScalar when no row is returned or when it gives up. DBNull
			// comes from a row whose value is null. Both map to an empty string.
			if (result == null || result is DBNull)
			{
				return "";
			}
			else
			{
				return (string)result;
			}
		}



		public void LinkCallEvent(int fdNum, int eventNum, DateTime callTime, string callType, DateTime timeLinked)
		{
			string command = "LinkCallEvent";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, eventNum);
			this.sa.sqlDB.AddInParameter(cmd, "callTime", DbType.DateTime, callTime);
			this.sa.sqlDB.AddInParameter(cmd, "callType", DbType.String, callType);
			this.sa.sqlDB.AddInParameter(cmd, "linkTime", DbType.DateTime, timeLinked);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "LinkCallEvent");
		}

		public void UnlinkCallEvent(int fdNum, int eventNum)
		{
			string command = "UnlinkCallEvent";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, eventNum);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "UnlinkCallEvent");
		}


		public void UpdateLinkedCall(int idx, DateTime activityAlarmTime, string callType, string disposition, string locationName)
		{
			string command = "UpdateLinkedCall";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "activityAlarmTime", DbType.DateTime, activityAlarmTime);
			this.sa.sqlDB.AddInParameter(cmd, "callType", DbType.String, callType);
			this.sa.sqlDB.AddInParameter(cmd, "disposition", DbType.String, disposition);
			this.sa.sqlDB.AddInParameter(cmd, "locationName", DbType.String, locationName);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "UpdateLinkedCall");
		}

		/// <summary>
		/// Any nonzero value counts as linked, so 2 gives true. The scalar must be an int.
		/// </summary>
		public bool GetCallLinkStatus(int fdNum, int eventNum)
		{
			string command = "GetCallLinkStatus";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, eventNum);
			int result = (int)ExecuteScalar(cmd, "GetCallLinkStatus");
			return result != 0;
		}


		/// <summary>
		/// Flattens the matching rows into one list of four entries per row: login name, surname,
		/// given name, then role as an int. One match gives four entries, and no match gives an
		/// empty list.
		/// </summary>
		public List<object> AutoLoginUser(string username)
		{
			List<object> loginInfo = new List<object>();

			string command = "GetUserInfoActiveDirectory";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "userName", DbType.String, username);
			DataSet results = ExecuteDataSet(cmd, "AutoLoginUser section 1");
			if (results.Tables.Count > 0 && results.Tables[0].Rows.Count > 0)
			{
				foreach (DataRow dr in results.Tables[0].Rows)
				{
					loginInfo.AddRange(new object[] { dr["loginName"].ToString(), dr["surname"].ToString(), dr["givenname"].ToString() });
					loginInfo.Add((int)dr["role"]);
				}
			}

			return loginInfo;
		}

		public DataSet ReadRolodexSpeedCodes()
		{
			string command = "RoloSpeedCodeRead";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "ReadRolodexSpeedCodes");
		}

		/// <summary>
		/// Maps each row of the first table to a RolodexRecord. Field&lt;int&gt; throws on DBNull
		/// for lclIdx and idx, while masterIdx is read as int? and may be null. The string fields
		/// may be null.
		/// </summary>
		public List<RolodexRecord> ReadRolodex(string searchTerm, ROLODEX_SEARCH_MODE searchMode)
		{
			string searchValue = searchTerm;

			string command = "RoloDataRead";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "search", DbType.String, searchValue);
			this.sa.sqlDB.AddInParameter(cmd, "searchMode", DbType.Int16, searchMode);

			DataSet ds = ExecuteDataSet(cmd, "ReadRolodex");
			List<RolodexRecord> roloData = (from r in ds.Tables[0].AsEnumerable()
																			select new WELRITRO.Common.RolodexRecord
																			{
																				lclIdx = r.Field<int>("lclIdx"),
																				idx = r.Field<int>("idx"),
																				Name = r.Field<string>("Name"),
																				FacilityNumber = r.Field<string>("FacilityNumber"),
																				Department = r.Field<string>("Department"),
																				AddressLine1 = r.Field<string>("AddressLine1"),
																				City = r.Field<string>("City"),
																				State = r.Field<string>("State"),
																				Zip = r.Field<string>("Zip"),
																				Phone = r.Field<string>("Phone"),
																				PhExt = r.Field<string>("PhExt"),
																				Fax = r.Field<string>("Fax"),
																				FaxExt = r.Field<string>("FaxExt"),
																				masterIdx = r.Field<int?>("masterIdx"),
																				speedCode = r.Field<string>("speedCode"),
																				facilityType = r.Field<string>("facilityType"),
																				SpecialNotes = r.Field<string>("SpecialNotes"),
																				PrePlanFile = r.Field<string>("PrePlanFile"),
																			}).ToList();
			// The query is lazy until ToList, so the DataSet is disposed only after every row has
			// been copied.
			ds.Dispose();
			return roloData;
		}

		/// <summary>
		/// Returns 28 positions into roloData. Slot 0 is for names starting before "A", slots 1 to
		/// 26 are for "A" to "Z", and slot 27 is for names starting after "Z". Each slot holds the
		/// index of the first matching record, or -1. The slots point to the start of each letter's
		/// run only when roloData is sorted by Name.
		/// </summary>
		public List<int> LoadButtonSearchIndices(List<RolodexRecord> roloData)
		{
			List<int> searchEntries = new List<int>();

			const int SEARCH_SLOTS = 28;
			for (int refIdx = 0; refIdx < SEARCH_SLOTS; refIdx++)
			{
				int indexToTest = GetIndexOfRowStartingWith(refIdx, roloData);
				searchEntries.Add(indexToTest);
			}

			return searchEntries;
		}

		private int GetIndexOfRowStartingWith(int refIdx, List<RolodexRecord> roloData)
		{
			// Any exception, such as an empty list or a null Name on the first record in slot 0,
			// ends in -1.
			try
			{
				// Slot 0 checks only the first record. "3M Supply" starts with "3" (51), which is
				// below "A" (65), so the slot is 0. A first record that starts with a letter
				// leaves the slot at -1.
				if (refIdx == 0)
				{
					string startingSearch = roloData[0].Name.Trim().ToUpper();
					if (!string.IsNullOrWhiteSpace(startingSearch) && startingSearch.ToCharArray()[0] < 'A')
					{
						return 0;
					}
				}
				else if (refIdx < 27)   // 'A' - 'Z'
				{
					// refIdx 1 gives 65 ("A") and 26 gives 90 ("Z"). Blank or null names are
					// compared as " ", which matches no letter. Names are not trimmed here, so "
					// Acme" does not count under "A".
					char searchChar = (char)(65 + refIdx - 1);
					RolodexRecord respRec = roloData.Where(r => (string.IsNullOrWhiteSpace(r.Name) ? " " : r.Name).ToUpper().StartsWith(searchChar.ToString())).FirstOrDefault();
					if (respRec != null)
					{
						return roloData.IndexOf(respRec);
					}
				}
				else   // '>Z'
				{
					char searchChar = (char)90;   // captures [ \ ] ^ _ `  and all lower case...
					// Compares the first upper-cased character with "Z" (90): "_" (95) and "{"
					// (123) qualify. Digits and other characters below "A" never reach this slot.
					RolodexRecord respRec = roloData.Where(r => (string.IsNullOrWhiteSpace(r.Name) ? " " : r.Name).ToUpper().ToCharArray()[0] > searchChar).FirstOrDefault();
					if (respRec != null)
					{
						return roloData.IndexOf(respRec);
					}
				}

				return -1;
			}
			catch (Exception)
			{ }

			return -1;
		}


		public void RolodexDeletePrimary(int idx)
		{
			string command = "RoloDeletePrimary";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, "RolodexDeletePrimary");
		}

		public void RolodexDeleteDepartment(int idx)
		{
			string command = "RoloDeleteDepartment";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, "RolodexDeleteDepartment");
		}

		public void RolodexAddPrimary(string name, string facilityNumber, string address1, string city, string state, string zip, string phone, string phoneExt, string fax, string faxExt, string speedCode, string facilityType, string specialNotes, string prePlanFile)
		{
			string command = "RoloAddPrimary";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "name", DbType.String, name);
			this.sa.sqlDB.AddInParameter(cmd, "facNum", DbType.String, facilityNumber);
			this.sa.sqlDB.AddInParameter(cmd, "address1", DbType.String, address1);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "phoneExt", DbType.String, phoneExt);
			this.sa.sqlDB.AddInParameter(cmd, "fax", DbType.String, fax);
			this.sa.sqlDB.AddInParameter(cmd, "faxExt", DbType.String, faxExt);
			this.sa.sqlDB.AddInParameter(cmd, "speedCode", DbType.String, speedCode);
			this.sa.sqlDB.AddInParameter(cmd, "facilityType", DbType.String, facilityType);
			this.sa.sqlDB.AddInParameter(cmd, "specialNotes", DbType.String, specialNotes);
			this.sa.sqlDB.AddInParameter(cmd, "prePlanFile", DbType.String, prePlanFile);
			ExecuteNonQuery(cmd, "RolodexAddPrimary");
		}
		/// <summary>
		/// Department records take a masterIdx and no address, city, state or zip, unlike
		/// RolodexAddPrimary.
		/// </summary>
		public void RolodexAddDepartment(int masterIdx, string name, string phone, string phoneExt, string fax, string faxExt, string speedCode, string facilityType, string specialNotes)
		{
			string command = "RoloAddDepartment";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "masterIdx", DbType.Int32, masterIdx);
			this.sa.sqlDB.AddInParameter(cmd, "name", DbType.String, name);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "phoneExt", DbType.String, phoneExt);
			this.sa.sqlDB.AddInParameter(cmd, "fax", DbType.String, fax);
			this.sa.sqlDB.AddInParameter(cmd, "faxExt", DbType.String, faxExt);
			this.sa.sqlDB.AddInParameter(cmd, "speedCode", DbType.String, speedCode);
			this.sa.sqlDB.AddInParameter(cmd, "facilityType", DbType.String, facilityType);
			this.sa.sqlDB.AddInParameter(cmd, "specialNotes", DbType.String, specialNotes);
			ExecuteNonQuery(cmd, "RolodexAddDepartment");
		}


		public void RolodexEditPrimary(int idx, string name, string facilityNumber, string address1, string city, string state, string zip, string phone, string phoneExt, string fax, string faxExt, string speedCode, string facilityType, string specialNotes, string prePlanFile)
		{
			string command = "RoloEditPrimary";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "name", DbType.String, name);
			this.sa.sqlDB.AddInParameter(cmd, "facNum", DbType.String, facilityNumber);
			this.sa.sqlDB.AddInParameter(cmd, "address1", DbType.String, address1);
			this.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, state);
			this.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, zip);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "phoneExt", DbType.String, phoneExt);
			this.sa.sqlDB.AddInParameter(cmd, "fax", DbType.String, fax);
			this.sa.sqlDB.AddInParameter(cmd, "faxExt", DbType.String, faxExt);
			this.sa.sqlDB.AddInParameter(cmd, "speedCode", DbType.String, speedCode);
			this.sa.sqlDB.AddInParameter(cmd, "facilityType", DbType.String, facilityType);
			this.sa.sqlDB.AddInParameter(cmd, "specialNotes", DbType.String, specialNotes);
			this.sa.sqlDB.AddInParameter(cmd, "prePlanFile", DbType.String, prePlanFile);
			ExecuteNonQuery(cmd, "RolodexEditPrimary");
		}

		public void RolodexEditDepartment(int idx, string name, string phone, string phoneExt, string fax, string faxExt, string speedCode, string facilityType, string specialNotes)
		{
			string command = "RoloEditDepartment";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "name", DbType.String, name);
			this.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, phone);
			this.sa.sqlDB.AddInParameter(cmd, "phoneExt", DbType.String, phoneExt);
			this.sa.sqlDB.AddInParameter(cmd, "fax", DbType.String, fax);
			this.sa.sqlDB.AddInParameter(cmd, "faxExt", DbType.String, faxExt);
			this.sa.sqlDB.AddInParameter(cmd, "speedCode", DbType.String, speedCode);
			this.sa.sqlDB.AddInParameter(cmd, "facilityType", DbType.String, facilityType);
			this.sa.sqlDB.AddInParameter(cmd, "specialNotes", DbType.String, specialNotes);
			ExecuteNonQuery(cmd, "RolodexEditDepartment");
		}

		public DataSet GetBillingCallsForDepartment(DateTime start, DateTime end, int fdNum)
		{
			string command = "GetBillingCallsForDepartment";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "start", DbType.DateTime, start);
			this.sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, end);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			return ExecuteDataSet(cmd, "GetBillingCallsForDepartment");
		}

		public DataSet GetBillingMasterCallData(int fdNum, int callIndex)
		{
			string command = "GetBillingMasterCallData";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "callIndex", DbType.Int32, callIndex);
			return ExecuteDataSet(cmd, "GetBillingMasterCallData");
		}

		/// <summary>
		/// Copies three string columns of the first table into list items and disposes the DataSet
		/// once ToList has copied them. Any other columns in the result are dropped.
		/// </summary>
		public List<BillingMasterVehiclesOnCall> GetBillingMasterVehiclesOnCall(int callIndex)
		{
			string command = "GetBillingMasterVehiclesOnCall";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "callIndex", DbType.Int32, callIndex);
			DataSet results = ExecuteDataSet(cmd, "GetBillingMasterVehiclesOnCall");

			List<BillingMasterVehiclesOnCall> listToReturn = (from r in results.Tables[0].AsEnumerable()
																												select new BillingMasterVehiclesOnCall
																												{
																													VehicleID = r.Field<string>("VehicleID"),
																													Alias = r.Field<string>("Alias"),
																													HospitalName = r.Field<string>("HospitalName"),
																												}).ToList();
			results.Dispose();

			return listToReturn;
		}

		public DataSet GetAllDeptVehicleNames()
		{
			string command = "GetAllDeptVehicleNames";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetAllDeptVehicleNames");
		}

		public DataSet GetBillingSlaveVehiclesOnCall(int callIndex, string parsableVehicles)
		{
			string command = "GetBillingSlaveVehiclesOnCall";

			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "callIndex", DbType.Int32, callIndex);
			this.sa.sqlDB.AddInParameter(cmd, "vehicleList", DbType.String, parsableVehicles);
			return ExecuteDataSet(cmd, "GetBillingSlaveVehiclesOnCall");
		}

		public DataSet ReadVehicleContextMenuItems()
		{
			string command = "GetVehicleContextMenuItems";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "ReadVehicleContextMenuItems");
		}

		public void AddVehicleContextItem(DataRow dr)
		{
			string command = "AddVehicleContextMenuItem";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "MenuText", DbType.String, dr["MenuText"].ToString());
			this.sa.sqlDB.AddInParameter(cmd, "TextToGenerate", DbType.String, dr["TextToGenerate"].ToString());
			ExecuteNonQuery(cmd, "AddVehicleContextItem");
		}

		public void UpdateVehicleContextItem(DataRow dr)
		{
			string command = "UpdateVehicleContextMenuItem";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, (int)dr["idx"]);
			this.sa.sqlDB.AddInParameter(cmd, "MenuText", DbType.String, dr["MenuText"].ToString());
			this.sa.sqlDB.AddInParameter(cmd, "TextToGenerate", DbType.String, dr["TextToGenerate"].ToString());
			ExecuteNonQuery(cmd, "UpdateVehicleContextItem");
		}

		public void DeleteVehicleContextItem(int rowIdxToDelete)
		{
			string command = "DeleteVehicleContextMenuItem";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, rowIdxToDelete);
			ExecuteNonQuery(cmd, "DeleteVehicleContextItem");
		}

		public DataSet GetCallFailureReasons()
		{
			string command = "GetResponseFailures";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetCallFailureReasons");
		}

		public DataSet RolodexReadNameForType(string p)
		{
			string command = "RoloReadNameForType";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "typeToSearch", DbType.String, p);
			return ExecuteDataSet(cmd, "RolodexReadNameForType");
		}

		public void SetVehicleColorStatus(int vehicleIdx, int colorStatus)
		{
			string command = "SetVehicleColorStatus";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "vehicleIdx", DbType.Int32, vehicleIdx);
			this.sa.sqlDB.AddInParameter(cmd, "colorStatus", DbType.Int32, colorStatus);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "SetVehicleColorStatus");
		}

		public void SetVehicleCrewList(int vehicleIdx, string crewList)
		{
			string command = "SetVehicleCrewList";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "vehicleIdx", DbType.Int32, vehicleIdx);
			this.sa.sqlDB.AddInParameter(cmd, "crewList", DbType.String, crewList);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "SetVehicleCrewList");
		}

		/// <summary>
		/// Sends only Added and Modified rows; Unchanged, Deleted and Detached rows are skipped.
		/// Each sent row is its own call, with trimmed text, and canUse and defaultNotification
		/// must be non-null.
		/// </summary>
		public void UpdateActivityTypes(DataSet activityTypes)
		{
			string command = "UpdateActivityTypes";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);

			sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, 0);
			sa.sqlDB.AddInParameter(cmd, "activity", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "abbr", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "fileName", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "canUse", DbType.Boolean, false);
			sa.sqlDB.AddInParameter(cmd, "defaultNotification", DbType.Int32, 0);

			foreach (DataRow dr in activityTypes.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Unchanged && dr.RowState != DataRowState.Deleted)
				{
					if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Modified)
					{
						cmd.Parameters["@idx"].Value = (int)dr["idx"];
						cmd.Parameters["@activity"].Value = dr["Activity"].ToString().Trim();
						cmd.Parameters["@abbr"].Value = dr["Abbr"].ToString().Trim();
						cmd.Parameters["@fileName"].Value = dr["fileName"].ToString().Trim();
						cmd.Parameters["@canUse"].Value = (bool)dr["canUse"];
						cmd.Parameters["@defaultNotification"].Value = (int)dr["defaultNotification"];
						ExecuteNonQuery(cmd, "UpdateActivityTypes");
					}
				}
			}
		}

		public DataSet GetAgencyRunNumberInfo(int fdNum, int eventID)
		{
			string command = "GetAgencyRunNumberInfo";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			return ExecuteDataSet(cmd, "GetAgencyRunNumberInfo");
		}

		public void SetAgencyRunNumber(int idx, string agencyRunNumber)
		{
			string command = "SetAgencyRunNumber";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "agencyRunNumber", DbType.String, agencyRunNumber);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, "SetAgencyRunNumber");
		}

		/// <summary>
		/// Same ClearTable pattern and column names as UpdateQuickEntryCodes: the first row's call
		/// carries 1 and later calls 0. An empty table sends nothing.
		/// </summary>
		public void UpdateCallFailureReasons(DataSet failureReasonDataSet)
		{
			string command = "UpdateCallFailureReasons";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "ClearTable", DbType.Int32, 1);
			sa.sqlDB.AddInParameter(cmd, "CallGroup", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "CallType", DbType.String, "");
			sa.sqlDB.AddInParameter(cmd, "CallTypeDescriptionText", DbType.String, "");

			foreach (DataRow dr in failureReasonDataSet.Tables[0].Rows)
			{
				cmd.Parameters["@CallGroup"].Value = dr["CallGroup"].ToString();
				cmd.Parameters["@CallType"].Value = dr["CallType"].ToString();
				cmd.Parameters["@CallTypeDescriptionText"].Value = dr["CallTypeDescriptionText"].ToString();
				ExecuteNonQuery(cmd, "UpdateCallFailureReasons");
				cmd.Parameters["@ClearTable"].Value = 0;
			}
		}

		/// <summary>
		/// Reads the stored size as text and parses it with float.TryParse under the current
		/// culture. A scalar of 12.5 gives 12.5f. A null, a DBNull (whose text is empty) or
		/// unparsable text returns desiredDefaultSize.
		/// </summary>
		public float GetMemberFontSize(string UserName, float desiredDefaultSize)
		{
			string command = "GetMemberFontSize";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, UserName);
			object results = ExecuteScalar(cmd, "GetMemberFontSize");
			float result;
			if ((results != null) && float.TryParse(results.ToString(), out result))
			{
				return result;
			}
			else
			{
				return desiredDefaultSize;
			}

		}

		public void SetMemberFontSize(string UserName, float fontSize)
		{
			string command = "SetMemberFontSize";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, UserName);
			// The float is widened and sent as Double.
			sa.sqlDB.AddInParameter(cmd, "fontSize", DbType.Double, fontSize);
			ExecuteNonQuery(cmd, "SetMemberFontSize");
		}

		public void SetMemberVolume(string UserName, int Volume)
		{
			string command = "SetMemberVolume";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, UserName);
			sa.sqlDB.AddInParameter(cmd, "volume", DbType.Int32, Volume);
			ExecuteNonQuery(cmd, "SetMemberVolume");
		}

		/// <summary>
		/// The enum goes as its int value. The procedure name doubles as the caller label in
		/// failure logs.
		/// </summary>
		public void SetMemberSkin(string UserName, SKINS memberSkin)
		{
			string command = "SetMemberSkin";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, UserName);
			sa.sqlDB.AddInParameter(cmd, "skin", DbType.Int32, (int)memberSkin);

			ExecuteNonQuery(cmd, command);
		}

		public void SetMemberXMLConfig(string UserName, string xmlData)
		{
			string command = "SetMemberXMLDocData";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "loginName", DbType.String, UserName);
			sa.sqlDB.AddInParameter(cmd, "xmlData", DbType.String, xmlData);

			ExecuteNonQuery(cmd, command);
		}

		public DataSet GetReactPatientSubType()
		{
			string command = "GetReactPatientSubType";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetReactPatientSubType");
		}

		/// <summary>
		/// SubType starts as DBNull and ClearAllRecords as true. With no present rows, a single
		/// call sends that null subtype with the clear flag. Otherwise each present row sends its
		/// trimmed ptSubType, the first with ClearAllRecords true and the rest with false.
		/// </summary>
		public void UpdateReactPatientSubTypes(DataSet patientSubTypes)
		{
			string command = "UpdateReactPatientSubType";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "SubType", DbType.String, System.DBNull.Value);
			sa.sqlDB.AddInParameter(cmd, "ClearAllRecords", DbType.Boolean, true);

			int recordCount = 0;
			foreach (DataRow dr in patientSubTypes.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					recordCount++;
				}
			}

			if (recordCount == 0)
			{
				ExecuteNonQuery(cmd, "UpdateReactPatientSubTypes");
				return;
			}

			foreach (DataRow dr in patientSubTypes.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					cmd.Parameters["@SubType"].Value = dr["ptSubType"].ToString().Trim();
					ExecuteNonQuery(cmd, "UpdateReactPatientSubTypes");
					cmd.Parameters["@ClearAllRecords"].Value = false;
				}
			}
		}


		public void DeleteIncidentsBetweenDates(DateTime start, DateTime end)
		{
			string command = "DeleteIncidentsBetweenDates";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "start", DbType.DateTime, start);
			sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, end);
			ExecuteNonQuery(cmd, "DeleteIncidentsBetweenDates");
		}

		/// <summary>
		/// masterFdNum is sent as decimal text under the name masterCatalog, so 12 becomes "12".
		/// </summary>
		public void DeleteSlavedIncidentsBetweenDates(int masterFdNum, DateTime start, DateTime end)
		{
			string command = "DeleteSlavedIncidentsBetweenDates";
			DbCommand cmd = sa.sqlDB.GetStoredProcCommand(command);
			sa.sqlDB.AddInParameter(cmd, "masterCatalog", DbType.String, masterFdNum.ToString());
			sa.sqlDB.AddInParameter(cmd, "start", DbType.DateTime, start);
			sa.sqlDB.AddInParameter(cmd, "end", DbType.DateTime, end);
			ExecuteNonQuery(cmd, "DeleteSlavedIncidentsBetweenDates");
		}

		/// <summary>
		/// Reads every row of the named table as SQL text. Identifiers cannot be sent as
		/// parameters, so the name is wrapped by QuoteTableName and spliced in.
		/// </summary>
		public DataSet ReadInDataTable(string desiredTableName)
		{
			DbCommand dbCmd = sa.sqlDB.GetSqlStringCommand(string.Format("select * from {0}", QuoteTableName(desiredTableName)));
			return ExecuteDataSet(dbCmd, "ReadInDataTable: " + desiredTableName);
		}


		/// <summary>
		/// information_schema.TABLES lists views as well as tables. GetCurrentMethod().Name
		/// supplies "GetListOfTables" as the caller label.
		/// </summary>
		public DataSet GetListOfTables()
		{
			string sqlCommand = "SELECT Distinct TABLE_NAME FROM information_schema.TABLES order by TABLE_NAME";

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(sqlCommand);
			return ExecuteDataSet(cmd, MethodBase.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Deletes every row of the named table in one statement, through the retry path.
		/// </summary>
		public void EmptyTable(string tableName)
		{
			string sqlCommand = "delete from " + QuoteTableName(tableName);

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(sqlCommand);
			ExecuteNonQuery(cmd, "EmptyTable");
		}

		/// <summary>
		/// Wraps the name in brackets and doubles any "]" so it cannot close the bracket early.
		/// "Units" gives "[Units]", "a]b" gives "[a]]b]" and null gives "[]". "dbo.Units" becomes
		/// "[dbo.Units]", a single name containing a dot.
		/// </summary>
		private static string QuoteTableName(string tableName)
		{
			return "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
		}


		public void PopulateTable(DataTable sourceDataTable, DataTable destDataTable, List<string> tablesWithIdentity)
		{

			string sqlCommand = "SET IDENTITY_INSERT " + QuoteTableName(sourceDataTable.TableName) + " ON" + Environment.NewLine;

			// An exact, case-sensitive match on the source table's name. The second column of
			// GetTablesWithIdentityColumn's result holds bare names in this form.
			if (!tablesWithIdentity.Contains(sourceDataTable.TableName))
			{
				sqlCommand = string.Empty;
			}

			List<string> ColNames = BuildColumnNameLists(sourceDataTable, destDataTable);

			sqlCommand +=
				"INSERT INTO " + QuoteTableName(sourceDataTable.TableName) +
				" " + AddColumnNames(ColNames) +
				" VALUES "
				+ AddVariableNames(ColNames);

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(sqlCommand);
			AddCommandParameter(cmd, ColNames, sourceDataTable.Columns);

			foreach (DataRow dr in sourceDataTable.Rows)
			{
				PopulateCommandParameters(cmd, ColNames, dr);
				ExecuteNonQuery(cmd, "PopulateTable");
			}

			return;
		}


		/// <summary>
		/// Returns the source columns that also exist in the destination, in source order, compared
		/// case-sensitively. Source [Id, Name, Extra] against destination [Name, Id] gives [Id,
		/// Name]. Columns found only in the destination are left out of the INSERT.
		/// </summary>
		private List<string> BuildColumnNameLists(DataTable sourceDataTable, DataTable destDataTable)
		{
			List<string> VenueNames = new List<string>();

			List<string> originalColNames = new List<string>();

			foreach (DataColumn dClm in destDataTable.Columns)
			{
				originalColNames.Add(dClm.ColumnName);
			}

			foreach (DataColumn dClm in sourceDataTable.Columns)
			{
				if (originalColNames.Contains(dClm.ColumnName))
				{
					VenueNames.Add(dClm.ColumnName);
				}
			}

			return VenueNames;
		}

		/// <summary>
		/// Each row pairs "Table.Column" with the bare table name, for every column that
		/// COLUMNPROPERTY reports as an identity.
		/// </summary>
		public DataSet GetTablesWithIdentityColumn()
		{
			string sqlCommand = @"
							select TABLE_NAME + '.' + COLUMN_NAME, TABLE_NAME 
							from INFORMATION_SCHEMA.COLUMNS 
							where 
								-- TABLE_SCHEMA = 'dbo' and
								COLUMNPROPERTY(object_id(TABLE_NAME), COLUMN_NAME, 'IsIdentity') = 1 
							order by TABLE_NAME ";

			DbCommand idCmd = sa.sqlDB.GetSqlStringCommand(sqlCommand);
			return ExecuteDataSet(idCmd, "GetTablesWithIdentityColumn");
		}


		/// <summary>
		/// needsComma is set once a name has been written, so a comma precedes every
		/// name but the first. ["Id","Name"] gives "(Id, Name)". An empty list gives "()", so the
		/// two tables must share at least one column for the INSERT to parse.
		/// </summary>
		private string AddColumnNames(List<string> columnNames)
		{
			bool needsComma = false;
			string sColumnNames = "(";

			foreach (string sCol in columnNames)
			{
				if (needsComma)
				{
					sColumnNames += ", ";
				}

				sColumnNames += sCol;
				needsComma = true;
			}

			sColumnNames += ")";
			return sColumnNames;
		}

		private object AddVariableNames(List<string> columnNames)
		{
			// Same pattern as AddColumnNames with "@" before each name, so ["Id","Name"] gives
			// "(@Id, @Name)". These names must match the parameters AddCommandParameter registers.
			bool needsComma = false;
			string sColumnNames = "(";

			foreach (string sCol in columnNames)
			{
				if (needsComma)
				{
					sColumnNames += ", ";
				}

				sColumnNames += ("@" + sCol);
				needsComma = true;
			}

			sColumnNames += ")";
			return sColumnNames;
		}

		private void AddCommandParameter(System.Data.Common.DbCommand cmd, List<string> columnNames, DataColumnCollection dataColumnCollection)
		{
			// Walks the source columns rather than the name list, adding a parameter for each
			// listed column, typed by GetSqlType from the column's .NET type.
			// PopulateCommandParameters later finds each one under "@" plus the same name.
			foreach (DataColumn dClm in dataColumnCollection)
			{
				if (columnNames.Contains(dClm.ColumnName))
				{
					this.sa.sqlDB.AddInParameter(cmd, dClm.ColumnName, GetSqlType(dClm.DataType));
				}
			}
		}

		/// <summary>
		/// Infers the SQL type by letting SqlParameter inspect a default instance of the .NET type.
		/// For example, int gives Int, bool gives Bit and DateTime gives DateTime. String is
		/// handled first because it has no parameterless constructor. Nullable&lt;T&gt; is
		/// unwrapped because a default Nullable boxes to null, which carries no type. Other types
		/// with no parameterless constructor make CreateInstance throw; byte[], which has none, is
		/// taken before that as VarBinary.
		/// </summary>
		public static SqlDbType GetSqlType(Type type)
		{
			if (type == typeof(String))
				return SqlDbType.NVarChar;
			if (type == typeof(byte[]))
				return SqlDbType.VarBinary;

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
				type = Nullable.GetUnderlyingType(type);

			SqlParameter p = new SqlParameter("", Activator.CreateInstance(type));
			return p.SqlDbType;
		}

		private void PopulateCommandParameters(System.Data.Common.DbCommand cmd, List<string> colNames, DataRow dr)
		{
			// Copies each listed value from the row as it is, so DBNull in the source goes to the
			// database as NULL.
			foreach (string sCol in colNames)
			{
				cmd.Parameters["@" + sCol].Value = dr[sCol];
			}
		}

		/// <summary>
		/// Parameterized SQL text against Activity, matching the row by its idx column; no stored
		/// procedure is involved.
		/// </summary>
		public void ModifyRunNumber(int eventID, string newRunNumber)
		{
			string sqlCommand = "update Activity set RunNumber = @newRunNumber where idx = @eventID";
			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(sqlCommand);
			this.sa.sqlDB.AddInParameter(cmd, "newRunNumber", DbType.String, newRunNumber);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			ExecuteNonQuery(cmd, "ModifyRunNumber");
		}

		public DataSet GetDuplicatedRunData(int fdNum, int EventNumber)
		{
			string command = "GetDuplicateRunData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.Int32, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, EventNumber);
			return ExecuteDataSet(cmd, "GetDuplicatedRunData");
		}

		/// <summary>
		/// fdNum is sent as text, and showArchives as an Int16 1 or 0.
		/// </summary>
		public DataSet GetMasterDataForCall(string fdNum, int EventNumber, bool showArchives = false)
		{
			string command = "GetMasterDataForCall";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "fdNum", DbType.String, fdNum);
			this.sa.sqlDB.AddInParameter(cmd, "eventNum", DbType.Int32, EventNumber);
			this.sa.sqlDB.AddInParameter(cmd, "showArchives", DbType.Int16, showArchives ? 1 : 0);
			return ExecuteDataSet(cmd, "GetMasterDataForCall");
		}

		/// <summary>
		/// Reads changes since lastReadTime using the USE_SET_OUTPUT_PARMS format.
		/// GetFullUpdateList calls the same procedure with SET_RETURN_VALUES, and both log failures
		/// as "GetUpdateInfo".
		/// </summary>
		public DataSet GetUpdateInfo(DateTime lastReadTime, string identity)
		{
			string command = "GetUpdateInformation";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "minTime", DbType.DateTime, lastReadTime);
			this.sa.sqlDB.AddInParameter(cmd, "deleteAgeMins", DbType.Int32, 480); // Default 8 hours.
			this.sa.sqlDB.AddInParameter(cmd, "Identity", DbType.String, identity);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			this.sa.sqlDB.AddInParameter(cmd, "format", DbType.Int32, (int)ServerAccess.GET_UPDATE_FORMAT.USE_SET_OUTPUT_PARMS);
			return ExecuteDataSet(cmd, "GetUpdateInfo");
		}

		public DataSet GetFullUpdateList(int minsDataToRead, string identity)
		{
			// Counts back from the local clock, so 90 minutes at 14:00 gives 12:30 as minTime.
			DateTime limit = DateTime.Now.AddMinutes(-minsDataToRead);
			string command = "GetUpdateInformation";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "minTime", DbType.DateTime, limit);
			this.sa.sqlDB.AddInParameter(cmd, "deleteAgeMins", DbType.Int32, 480); // Default 8 hours.
			this.sa.sqlDB.AddInParameter(cmd, "Identity", DbType.String, identity);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			this.sa.sqlDB.AddInParameter(cmd, "format", DbType.Int32, (int)ServerAccess.GET_UPDATE_FORMAT.SET_RETURN_VALUES);
			return ExecuteDataSet(cmd, "GetUpdateInfo");
		}

		public DataSet GetWeather(DateTime minTimeReading, string city, string state)
		{
			string command = "GetWeather";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "oldestAllowed", DbType.DateTime, minTimeReading);
			this.sa.sqlDB.AddInParameter(cmd, "City", DbType.String, city);
			this.sa.sqlDB.AddInParameter(cmd, "State", DbType.String, state);
			return ExecuteDataSet(cmd, command);
		}

		public void UpdateWeather(DateTime timeOfReading, string City, string State, string Zip, string Weather)
		{
			string command = "UpdateWeather";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "timeOfReading", DbType.DateTime, timeOfReading);
			this.sa.sqlDB.AddInParameter(cmd, "City", DbType.String, City);
			this.sa.sqlDB.AddInParameter(cmd, "State", DbType.String, State);
			this.sa.sqlDB.AddInParameter(cmd, "Zip", DbType.String, Zip);
			this.sa.sqlDB.AddInParameter(cmd, "Weather", DbType.String, Weather);
			ExecuteNonQuery(cmd, command);
		}

		public void EmptyScheduledAlarms()
		{
			string command = "EmptyScheduledAlarms";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			ExecuteNonQuery(cmd, command);
		}

		/// <summary>
		/// Same procedure as ClearExpiredSchedules. This overload adds recIdx, and the other sends
		/// no parameters.
		/// </summary>
		public void ClearExpiredSchedule(int idxScheduleToTestDeleting)
		{
			string command = "ClearExpiredSchedules";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "recIdx", DbType.Int32, idxScheduleToTestDeleting);
			ExecuteNonQuery(cmd, command);
		}

		public void ClearExpiredSchedules()
		{
			string command = "ClearExpiredSchedules";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			ExecuteNonQuery(cmd, command);
		}

		/// <summary>
		/// Every string argument is trimmed before sending, so none may be null.
		/// </summary>
		public void PopulateLicenseTable(string expDate, string hashKey, string keyHolder, string orgName, int dbCount)
		{
			string command = "PopulateLicenseTable";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "expDate", DbType.String, expDate.Trim());
			this.sa.sqlDB.AddInParameter(cmd, "key", DbType.String, hashKey.Trim());
			this.sa.sqlDB.AddInParameter(cmd, "person", DbType.String, keyHolder.Trim());
			this.sa.sqlDB.AddInParameter(cmd, "org", DbType.String, orgName.Trim());
			this.sa.sqlDB.AddInParameter(cmd, "cnt", DbType.Int32, dbCount);
			ExecuteNonQuery(cmd, command);
		}

		public void SetAllZipsInRange(bool newInRangeValue)
		{
			string command = "SetAllZipsInRange";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "InRangeValue", DbType.Boolean, newInRangeValue);
			ExecuteNonQuery(cmd, command);
		}


		public DataSet ReadZipData()
		{
			string command = "ReadZipData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, command);
		}

		public void UpdateZipInRange(int idx, bool newInRangeValue)
		{
			string command = "UpdateZipInRange";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "InRangeValue", DbType.Boolean, newInRangeValue);
			ExecuteNonQuery(cmd, command);
		}

		public DataSet GetZipInfo(string dispatchZip)
		{
			string command = "GetZipInfo";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "zipCode", DbType.String, dispatchZip);
			return ExecuteDataSet(cmd, command);
		}

		public DataSet GetSoundList()
		{
			string command = "GetSoundData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "GetSoundList");
		}

		public void UpdateSoundList(int idx, string soundFile, int volume)
		{
			string command = "UpdateSoundData";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "sound", DbType.String, soundFile);
			this.sa.sqlDB.AddInParameter(cmd, "volume", DbType.Int32, volume);
			ExecuteNonQuery(cmd, "UpdateSoundList");
		}

		public DataSet GetCallGroupForIncidentFailure(string callStatusChangeReason)
		{

			string command = "GetCallGroupForIncidentFailureText";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "callText", DbType.String, callStatusChangeReason);
			return ExecuteDataSet(cmd, command);
		}

		public DataSet GetSearchFilters(string formName)
		{
			string command = "GetSearchFilters";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "formName", DbType.String, formName);
			return ExecuteDataSet(cmd, command);
		}

		/// <summary>
		/// filterStrings supplies six values by position: 0 and 1 are group 1 like and not-like, 2
		/// and 3 are group 2, and 4 and 5 are group 3. A list with fewer than six entries throws
		/// ArgumentOutOfRangeException before anything is sent. Extra entries are ignored.
		/// </summary>
		public void UpdateSearchFilters(int idx, string formName, string filterName, List<string> filterStrings, string creator)
		{
			string command = "UpdateSearchFilters";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "formName", DbType.String, formName);
			this.sa.sqlDB.AddInParameter(cmd, "filterName", DbType.String, filterName);
			this.sa.sqlDB.AddInParameter(cmd, "g1Like", DbType.String, filterStrings[0]);
			this.sa.sqlDB.AddInParameter(cmd, "g1NotLike", DbType.String, filterStrings[1]);
			this.sa.sqlDB.AddInParameter(cmd, "g2Like", DbType.String, filterStrings[2]);
			this.sa.sqlDB.AddInParameter(cmd, "g2NotLike", DbType.String, filterStrings[3]);
			this.sa.sqlDB.AddInParameter(cmd, "g3Like", DbType.String, filterStrings[4]);
			this.sa.sqlDB.AddInParameter(cmd, "g3NotLike", DbType.String, filterStrings[5]);
			this.sa.sqlDB.AddInParameter(cmd, "creator", DbType.String, creator);
			ExecuteNonQuery(cmd, command);
		}

		public void CleanExpiredUserMessages()
		{
			string command = "CleanExpiredUserMessages";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			ExecuteNonQuery(cmd, command);
		}

		public DataSet ReadActiveUserMessages()
		{
			string command = "ReadActiveUserMessages";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, command);
		}

		public void DeleteUserMessage(string message, string recipient)
		{
			string command = "DeleteUserMessage";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "message", DbType.String, message);
			this.sa.sqlDB.AddInParameter(cmd, "recipient", DbType.String, recipient);
			ExecuteNonQuery(cmd, command);
		}

		public void AddUserMessage(string message, bool canProcess, string recipient, string color, DateTime expiration, int duration, string hyperlink)
		{
			string command = "AddUserMessage";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "message", DbType.String, message);
			this.sa.sqlDB.AddInParameter(cmd, "canProcess", DbType.Boolean, canProcess);
			this.sa.sqlDB.AddInParameter(cmd, "recipient", DbType.String, recipient);
			this.sa.sqlDB.AddInParameter(cmd, "color", DbType.String, color);
			this.sa.sqlDB.AddInParameter(cmd, "expiration", DbType.DateTime, expiration);
			this.sa.sqlDB.AddInParameter(cmd, "duration", DbType.Int32, duration);
			this.sa.sqlDB.AddInParameter(cmd, "hyperlink", DbType.String, hyperlink);
			ExecuteNonQuery(cmd, command);
		}

		public void AddCommentEntry(int eventID, string comment)
		{
			string command = "AddCommentEntry";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			this.sa.sqlDB.AddInParameter(cmd, "comment", DbType.String, comment);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, command);
		}

		public void RemoveCommentEntry(int eventID, int idx)
		{
			string command = "DeleteCommentEntry";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, command);
		}

		/// <summary>
		/// "late" becomes "%late%", a contains-pattern, while the other overload removes a comment
		/// by idx.
		/// </summary>
		public void RemoveCommentEntry(int eventID, string comment)
		{
			string command = "DeleteCommentEntryMatching";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			this.sa.sqlDB.AddInParameter(cmd, "comment", DbType.String, "%" + comment + "%");
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, command);
		}

		public void UpdateCommentEntry(int eventID, int idx, string comment)
		{
			string command = "UpdateCommentEntry";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			this.sa.sqlDB.AddInParameter(cmd, "comment", DbType.String, comment);
			this.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
			ExecuteNonQuery(cmd, command);
		}

		public DataSet ReadComments(int eventID)
		{
			string command = "ReadComments";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
			return ExecuteDataSet(cmd, command);
		}

		public DataSet GetUserContacts(int userIdx)
		{
			string command = "GetSingleUserContacts";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "userIdx", DbType.Int32, userIdx);
			return ExecuteDataSet(cmd, command);
		}

		public DataSet GetPositionMatchingLocation(string location)
		{
			string command = "GetPositionMatchingLocation";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "location", DbType.String, location);
			return ExecuteDataSet(cmd, command);
		}

		/// <summary>
		/// pos.Value throws InvalidOperationException when pos is null, before anything is sent.
		/// GetPlacemarkMatchingLatLng has the same requirement.
		/// </summary>
		public void CreatePosition(string location, PointLatLng? pos)
		{
			string command = "CreatePositionRecord";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "location", DbType.String, location);
			this.sa.sqlDB.AddInParameter(cmd, "Lat", DbType.Double, pos.Value.Lat);
			this.sa.sqlDB.AddInParameter(cmd, "Lng", DbType.Double, pos.Value.Lng);
			ExecuteNonQuery(cmd, command);
		}

		public DataSet GetPlacemarkMatchingLatLng(PointLatLng? pos)
		{
			string command = "GetPlaceMarkMatchingLatLng";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "Lat", DbType.Double, pos.Value.Lat);
			this.sa.sqlDB.AddInParameter(cmd, "Lng", DbType.Double, pos.Value.Lng);
			return ExecuteDataSet(cmd, command);
		}

		public void CreatePlacemark(WelritroPlaceMark answer)
		{
			string command = "CreatePlacemark";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "Address", DbType.String, answer.Address);
			this.sa.sqlDB.AddInParameter(cmd, "Lat", DbType.Double, answer.Lat);
			this.sa.sqlDB.AddInParameter(cmd, "Lng", DbType.Double, answer.Lng);
			ExecuteNonQuery(cmd, command);
		}


		public void CleanLogTables()
		{
			string command = "CleanLogTables";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			ExecuteNonQuery(cmd, command);
		}

		public DataSet GetCitiesInRange()
		{
			string command = "GetCitiesInRange";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, command);
		}

		public void DeleteFormFilter(int idx)
		{
			string command = "DeleteFormFilter";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "idx", DbType.Int32, idx);
			ExecuteNonQuery(cmd, command);
		}

		public DataSet GetTransportTeams()
		{
			string command = "select Id, Team from TransportTeam";
			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			return ExecuteDataSet(cmd, "GetTransportTeam");
		}

		/// <summary>
		/// Deletes every TransportTeam row with plain SQL first, whatever the input. It then
		/// inserts one row per present input row with its trimmed Team text. The delete and each
		/// insert are separate calls, and only Team is supplied.
		/// </summary>
		public void UpdateTransportTeams(DataSet transportTeams)
		{
			string command = "delete from TransportTeam";

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			ExecuteNonQuery(cmd, "Clear TransportTeam");

			int recordCount = 0;
			foreach (DataRow dr in transportTeams.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					recordCount++;
				}
			}

			// When every input row is deleted, the table stays empty after the delete above.
			if (recordCount > 0)
			{
				cmd = this.sa.sqlDB.GetSqlStringCommand(@"insert into TransportTeam (Team) values (@Team)");
				this.sa.sqlDB.AddInParameter(cmd, "Team", DbType.String);

				foreach (DataRow dr in transportTeams.Tables[0].Rows)
				{
					if (dr.RowState != DataRowState.Deleted)
					{
						cmd.Parameters["@Team"].Value = dr["Team"].ToString().Trim();
						ExecuteNonQuery(cmd, "Update TransportTeam");
					}
				}
			}
		}


		public DataSet GetPatientAcceptance()
		{
			string command = "select Id, Acceptance from PatientAcceptance";
			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			return ExecuteDataSet(cmd, "GetPatientAcceptance");
		}

		/// <summary>
		/// Same clear-then-insert pattern as UpdateTransportTeams, applied to PatientAcceptance and
		/// its Acceptance column.
		/// </summary>
		public void UpdatePatientAcceptance(DataSet patientAcceptance)
		{
			string command = "delete from PatientAcceptance";

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			ExecuteNonQuery(cmd, "Clear TransportTeam");

			int recordCount = 0;
			foreach (DataRow dr in patientAcceptance.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					recordCount++;
				}
			}

			if (recordCount > 0)
			{
				cmd = this.sa.sqlDB.GetSqlStringCommand(@"insert into PatientAcceptance (Acceptance) values (@Acceptance)");
				this.sa.sqlDB.AddInParameter(cmd, "Acceptance", DbType.String);

				foreach (DataRow dr in patientAcceptance.Tables[0].Rows)
				{
					if (dr.RowState != DataRowState.Deleted)
					{
						cmd.Parameters["@Acceptance"].Value = dr["Acceptance"].ToString().Trim();
						ExecuteNonQuery(cmd, "Update PatientAcceptance");
					}
				}
			}
		}

		public DataSet GetIncidentIntermediateMessages()
		{
			string command = "select Id, MenuText, MessageToSend from IncidentIntermediateMessages";
			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			return ExecuteDataSet(cmd, "GetIncidentIntermediateMessages");
		}

		/// <summary>
		/// Same clear-then-insert pattern, with two trimmed text columns per present row.
		/// </summary>
		public void UpdateIncidentIntermediateMessages(DataSet intermediateMessages)
		{
			string command = "delete from IncidentIntermediateMessages";

			DbCommand cmd = this.sa.sqlDB.GetSqlStringCommand(command);
			ExecuteNonQuery(cmd, "Clear IncidentIntermediateMessages");

			int recordCount = 0;
			foreach (DataRow dr in intermediateMessages.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					recordCount++;
				}
			}

			if (recordCount > 0)
			{
				cmd = this.sa.sqlDB.GetSqlStringCommand(@"insert into IncidentIntermediateMessages (MenuText, MessageToSend) values (@MenuText, @MessageToSend)");
				this.sa.sqlDB.AddInParameter(cmd, "MenuText", DbType.String);
				this.sa.sqlDB.AddInParameter(cmd, "MessageToSend", DbType.String);

				foreach (DataRow dr in intermediateMessages.Tables[0].Rows)
				{
					if (dr.RowState != DataRowState.Deleted)
					{
						cmd.Parameters["@MenuText"].Value = dr["MenuText"].ToString().Trim();
						cmd.Parameters["@MessageToSend"].Value = dr["MessageToSend"].ToString().Trim();
						ExecuteNonQuery(cmd, "Update IncidentIntermediateMessages");
					}
				}
			}
		}

		public DataSet GetCannedMessages()
		{
			string command = "GetCannedMessages";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			return ExecuteDataSet(cmd, "Get Canned Messages");
		}

		/// <summary>
		/// ClearTable is sent as 1 with the first present row and 0 after. Deleted rows neither
		/// send nor use up the flag. With no present rows nothing is sent, so the stored messages
		/// stay.
		/// </summary>
		public void UpdateCannedMessages(DataSet messages)
		{
			string command = "UpdateCannedMessages";
			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "ClearTable", DbType.Int16);
			this.sa.sqlDB.AddInParameter(cmd, "MessageName", DbType.String);
			this.sa.sqlDB.AddInParameter(cmd, "MessageText", DbType.String);
			int initialIteration = 1;
			foreach (DataRow dr in messages.Tables[0].Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
				{
					cmd.Parameters["@ClearTable"].Value = initialIteration;
					cmd.Parameters["@MessageName"].Value = dr.Field<string>("MessageName");
					cmd.Parameters["@MessageText"].Value = dr.Field<string>("MessageText");

					ExecuteNonQuery(cmd, "UpdateCannedMessages");
					initialIteration = 0;
				}
			}
		}

		/// <summary>
		/// Same first-call clear flag over a plain list. An empty list sends nothing, and every
		/// entry is sent because a list carries no row state.
		/// </summary>
		public void UpdateContactSources(List<ContactSource> contactSources)
		{
			string command = "UpdateContactSources";

			DbCommand cmd = this.sa.sqlDB.GetStoredProcCommand(command);
			this.sa.sqlDB.AddInParameter(cmd, "ClearTable", DbType.Int16);
			this.sa.sqlDB.AddInParameter(cmd, "Source", DbType.String);
			int initialIteration = 1;

			foreach (ContactSource contactSource in contactSources)
			{
				cmd.Parameters["@ClearTable"].Value = initialIteration;
				cmd.Parameters["@Source"].Value = contactSource.Contact;

				ExecuteNonQuery(cmd, "UpdateContactSources");
				initialIteration = 0;
			}
		}

	}
}
