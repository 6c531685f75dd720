/*
 * Holds one dispatch incident in memory and moves it between the user interface and the department
 * databases. Dozens of typed DispatchProperties fields carry the run's values and are also
 * registered in allProps. Values arrive from the database through UpdateFromDatabase, in the
 * import constructor and in ReceivedTimedCallUpdates, and from the app through UpdateFromApp.
 * ProcessUpdates writes them back: it creates the event first when there is no EventId, then saves
 * the fields and pushes a few summary fields to linked runs in other departments. A vehicle
 * DataSet merged from every linked run, and a patient DataSet loaded on demand, support the
 * vehicle, notification and patient helpers. Every database call picks its connection with
 * SqlDataThread.accessParms[fdNum], so fdNum must be set before any save or lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using WELRITRO.Common;
using UtilityDataFunctions = WELRITRO.Common.UtilityDataFunctions;
using System.Linq;
using WELRITRO.BL.Data.SqlData;
using WelritroAzureConnector;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace WELRITRO.BL.Data
	{
	/// <summary>
	/// Disposing a run that has an EventId above zero flushes its pending changes through
	/// ProcessUpdates. It also lowers the static dispatchRunCount that each constructor raised.
	/// </summary>
	public class DispatchRun : IDisposable
		{
		#region Data
		/// <summary>
		/// Set by the TabText, VehicleCount and DataUpdated setters. ProcessUpdates touches the
		/// database only while this is true and clears it at the end.
		/// </summary>
		private bool dataUpdated;
		/// <summary>
		/// Guards the create branch of ProcessUpdates. After a successful create it stays true;
		/// only a create that throws resets it.
		/// </summary>
		private bool eventIdRequested;
		/// <summary>
		/// Makes Dispose(bool) act once, so updates are flushed and the count lowered a single
		/// time.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Rebuilt from scratch by PrepVehiclesToRunWindow and null until then. GetCrew,
		/// TestMoveUp, GetAlias and the column getters index Tables[0] directly, so the data must
		/// be loaded before they are called.
		/// </summary>
		private DataSet vehicleDataSet;			// vehicle data - one row for each responding vehicle
		/// <summary>
		/// Cache filled from GetPatientInfoDataSet. Null means not loaded yet; LoadPatients
		/// disposes and replaces it.
		/// </summary>
		private DataSet patientsForThisRun;
		/// <summary>
		/// Database key of the incident. It is 0 until the import constructor or
		/// CreateRunOnDatabase sets it, and -1 after a create call that returned no data set.
		/// EventNumber exposes it read-only.
		/// </summary>
		private int EventId;
		/// <summary>
		/// Handed to LinkedRunInfo.UpdateLinkedCallInfo and, through ProcessUpdates, to
		/// CreateRunOnDatabase as the DispatchLocation parameter.
		/// </summary>
		public int DispatchLocation { get; private set; }
		/// <summary>
		/// Selects the connection from SqlDataThread.accessParms for every database call this run
		/// makes on its own department.
		/// </summary>
		public int fdNum { get; set; }			// set this in app - can't get it from database
		/// <summary>
		/// Reset to empty by both constructors; a write through TabText marks the run dirty.
		/// </summary>
		private string tabText;
		private int vehicleCount;
		/// <summary>
		/// Number of constructed runs minus those disposed with disposing true. A run reclaimed
		/// only by the finalizer is never subtracted.
		/// </summary>
		public static int dispatchRunCount { get; private set; }
		/// <summary>
		/// One entry per department sharing this incident, each carrying fdNum, EventID and
		/// runNumber. It is filled by UpdateLinkedCallInfo and read to merge vehicles and to push
		/// summary fields to other departments.
		/// </summary>
		public	List<LinkedRunInfo>		LinkedRunList;
		/// <summary>
		/// Set only when PrepVehiclesToRunWindow runs with its flag true. Timed refreshes pass
		/// false and leave it unchanged.
		/// </summary>
		public DateTime lastVehicleDataSetUserUpdate { get; private set; }

		/// <summary>
		/// Run types are upper-cased before they are matched against this list, so its entries must
		/// stay upper case. GetReactCallTypes hands out this same list object.
		/// </summary>
		private static List<string> reactTypes = new List<string> { "MD REACT", "TRAUMA", "IFT" };
		#endregion /Data

		/// <summary>
		/// Returns an empty list when vehicles are not loaded or the table has no rows.
		/// VehicleFdNum is cast straight to int, so a DBNull there throws.
		/// </summary>
		public List<VehicleOnRun> GetListOfVehiclesOnRun()
			{
			List<VehicleOnRun> lvor	= new List<VehicleOnRun>();
			if (vehicleDataSet != null && vehicleDataSet.Tables.Count > 0 && vehicleDataSet.Tables[0].Rows.Count > 0)
				{
				foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
					{
					// Name and type are trimmed, so padded values stored in the database compare
					// cleanly.
					lvor.Add(new VehicleOnRun((int)dr["VehicleFdNum"], dr["VehicleName"].ToString().Trim(), dr["VehicleType"].ToString().Trim()));
					}
				}
			return lvor;
			}

		/// <summary>
		/// Every DispatchProperties field, in constructor order. ProcessUpdates walks this list to
		/// tell each property that its value has been written.
		/// </summary>
		private List<DispatchPropertyBase> allProps;

		#region DispatchProperties
		/// <summary>
		/// Each field wraps one incident value whose default is set in the constructor; callers
		/// read it through Value. The DateTime fields use DateTime.MinValue as unset, and
		/// UpdateRunOnDatabase leaves such values off its command.
		/// </summary>
		public DispatchProperties<string>   dpLocationName;
		public DispatchProperties<string>   dpCallAddress;
		public DispatchProperties<string>   dpZip;
		public DispatchProperties<string>   dpCity;
		public DispatchProperties<string>   dpState;
		public DispatchProperties<string>   dpRunType;
		public DispatchProperties<DateTime> dpCallTime;
		public DispatchProperties<bool>     dpStation1;
		public DispatchProperties<bool>     dpStation2;
		public DispatchProperties<bool>     dpStation3;
		public DispatchProperties<bool>     dpCall911;
		public DispatchProperties<string>   dpNature;
		public DispatchProperties<string>   dpComment;
		public DispatchProperties<string>   dpRadioOperator;
		public DispatchProperties<string>   dpReceivedBy;
		public DispatchProperties<string>   dpKnoxBoxLoc;
		public DispatchProperties<string>   dpCallbackNum;
		public DispatchProperties<string>   dpKeyHolder;
		public DispatchProperties<string>   dpNewsPaper;
		public DispatchProperties<string>   dpRunNumber;
		public DispatchProperties<string>   dpNotificationMethod;
		public DispatchProperties<string>   dpMutualAidTo;
		public DispatchProperties<string>   dpMutualAidRecvd1;
		public DispatchProperties<string>   dpMutualAidRecvd2;
		public DispatchProperties<string>   dpMutualAidRecvd3;
		public DispatchProperties<string>   dpMutualAidRecvd4;
		public DispatchProperties<string>   dpMutualAidRecvd5;
		public DispatchProperties<string>   dpMutualAidRecvd6;
		public DispatchProperties<string>   dpMabasBox;
		public DispatchProperties<string>   dpMabasAlarmNo;
		public DispatchProperties<DateTime> dpFire10_74;
		public DispatchProperties<string>   dpeLoc;
		public DispatchProperties<string>   dpeAddress;
		public DispatchProperties<string>   dpeCity;
		public DispatchProperties<string>   dpeState;
		public DispatchProperties<string>   dpeZip;
		public DispatchProperties<string>   dpePhone;
		public DispatchProperties<string>   dpagencyRunNumber;
		public DispatchProperties<string>   dpElectricCompanyName;
		public DispatchProperties<DateTime> dpElectricCompany10_8;
		public DispatchProperties<DateTime> dpElectricCompany10_23;
		public DispatchProperties<string>   dpGasCompanyName;
		public DispatchProperties<DateTime> dpGasCompany10_8;
		public DispatchProperties<DateTime> dpGasCompany10_23;
		public DispatchProperties<string>   dpWaterCompanyName;
		public DispatchProperties<DateTime> dpWaterCompany10_8;
		public DispatchProperties<DateTime> dpWaterCompany10_23;
		public DispatchProperties<string>   dpOtherCompanyName;
		public DispatchProperties<DateTime> dpOtherCompany10_8;
		public DispatchProperties<DateTime> dpOtherCompany10_23;
		public DispatchProperties<string>   dpChaplainName;
		public DispatchProperties<DateTime> dpChaplain10_8;
		public DispatchProperties<DateTime> dpChaplain10_23;
		public DispatchProperties<string>   dpPoliceName;
		public DispatchProperties<DateTime> dpPolice10_8;
		public DispatchProperties<DateTime> dpPolice10_23;
		public DispatchProperties<string>   dpCountyName;
		public DispatchProperties<DateTime> dpCounty10_8;
		public DispatchProperties<DateTime> dpCounty10_23;
		public DispatchProperties<string>   dpStateName;
		public DispatchProperties<DateTime> dpState10_8;
		public DispatchProperties<DateTime> dpState10_23;
		public DispatchProperties<string>   dpHelo1Name;
		public DispatchProperties<DateTime> dpHelo110_8;
		public DispatchProperties<DateTime> dpHelo110_23;
		public DispatchProperties<DateTime> dpHelo110_19;
		public DispatchProperties<DateTime> dpHelo110_96;
		public DispatchProperties<string>   dpHelo2Name;
		public DispatchProperties<DateTime> dpHelo210_8;
		public DispatchProperties<DateTime> dpHelo210_23;
		public DispatchProperties<DateTime> dpHelo210_19;
		public DispatchProperties<DateTime> dpHelo210_96;
		/// <summary>
		/// Defaults to Manual. While it is Manual, RemoveContactsFromOriginalNotification returns
		/// its input as given.
		/// </summary>
		public DispatchProperties<MessageSendType> dpPagingMethod;
		/// <summary>
		/// ReceivedTimedCallUpdates watches this value change from true to false to post a reopen
		/// message.
		/// </summary>
		public DispatchProperties<bool>		dpIncidentClosed;
		public DispatchProperties<string>   dpDisposition;
		/// <summary>
		/// Passed together with the run number to UpdateLinkedCallInfo each time the linked list is
		/// refreshed.
		/// </summary>
		public DispatchProperties<DateTime> dpDispatchTime;

		#endregion /DispatchProperties
		#region ctor_dtor
		/// <summary>
		/// Builds every property with its default and registers it in allProps.
		/// creatingFromDatabase goes to each property and is true when called from the import
		/// constructor. A new run starts with EventId 0, no vehicles loaded and no patients cached.
		/// </summary>
		public DispatchRun(int DispatchLocation, bool creatingFromDatabase = false)
			{
			// Raised here for every instance; only Dispose(true) lowers it.
			++dispatchRunCount;
			this.DispatchLocation = DispatchLocation;

			tabText = "";

			// The list starts from LinkedRunInfo.GetNewList and is filled by UpdateLinkedCallInfo
			// after import or creation.
			LinkedRunList = LinkedRunInfo.GetNewList();

			allProps = new List<DispatchPropertyBase>();

			/* These need to be added in the same order as 'param_names' in the 'GetRunInformation' procedure from SQL */
			dpLocationName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpLocationName);
			dpCallAddress = new DispatchProperties<string>("", this, creatingFromDatabase); 
			allProps.Add(dpCallAddress);
			dpZip = new DispatchProperties<string>("", this, creatingFromDatabase); 
			allProps.Add(dpZip);
			dpCity = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpCity);
			dpState = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpState);
			dpRunType = new DispatchProperties<string>("", this, creatingFromDatabase); 
			allProps.Add(dpRunType);
			// The only DateTime property whose default is the construction time rather than
			// DateTime.MinValue. A new run therefore has a call time, which both save commands
			// send without a test.
			dpCallTime = new DispatchProperties<DateTime>(DateTime.Now, this, creatingFromDatabase);
			allProps.Add(dpCallTime);
			dpStation1 = new DispatchProperties<bool>(false, this, creatingFromDatabase);
			allProps.Add(dpStation1);
			dpStation2 = new DispatchProperties<bool>(false, this, creatingFromDatabase);
			allProps.Add(dpStation2);
			dpStation3 = new DispatchProperties<bool>(false, this, creatingFromDatabase);
			allProps.Add(dpStation3);
			dpCall911 = new DispatchProperties<bool>(false, this, creatingFromDatabase);
			allProps.Add(dpCall911);
			dpNature = new DispatchProperties<string>("", this, creatingFromDatabase); 
			allProps.Add(dpNature);
			dpComment = new DispatchProperties<string>("", this, creatingFromDatabase, "Comments");
			allProps.Add(dpComment);
			dpRadioOperator = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpRadioOperator);
			dpReceivedBy = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpReceivedBy);
			dpKnoxBoxLoc = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpKnoxBoxLoc);
			dpCallbackNum = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpCallbackNum);
			dpKeyHolder = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpKeyHolder);
			dpNewsPaper = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpNewsPaper);
			dpRunNumber = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpRunNumber);
			dpNotificationMethod = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpNotificationMethod);
			dpMutualAidTo = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidTo);

			dpMutualAidRecvd1 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd1);
			dpMutualAidRecvd2 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd2);
			dpMutualAidRecvd3 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd3);
			dpMutualAidRecvd4 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd4);
			dpMutualAidRecvd5 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd5);
			dpMutualAidRecvd6 = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMutualAidRecvd6);
			dpMabasBox = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMabasBox);
			dpMabasAlarmNo = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpMabasAlarmNo);
			dpFire10_74 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpFire10_74);

			dpeLoc = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpeLoc);
			dpeAddress = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpeAddress);
			dpeCity = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpeCity);
			dpeState = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpeState);
			dpeZip = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpeZip);
			dpePhone = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpePhone);
			dpagencyRunNumber = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpagencyRunNumber);

			dpElectricCompanyName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpElectricCompanyName);
			dpElectricCompany10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpElectricCompany10_8);
			dpElectricCompany10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpElectricCompany10_23);
			dpGasCompanyName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpGasCompanyName);
			dpGasCompany10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpGasCompany10_8);
			dpGasCompany10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpGasCompany10_23);
			dpWaterCompanyName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpWaterCompanyName);
			dpWaterCompany10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpWaterCompany10_8);
			dpWaterCompany10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpWaterCompany10_23);
			dpOtherCompanyName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpOtherCompanyName);
			dpOtherCompany10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpOtherCompany10_8);
			dpOtherCompany10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpOtherCompany10_23);
			dpChaplainName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpChaplainName);
			dpChaplain10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpChaplain10_8);
			dpChaplain10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpChaplain10_23);
			dpPoliceName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpPoliceName);
			dpPolice10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpPolice10_8);
			dpPolice10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpPolice10_23);
			dpCountyName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpCountyName);
			dpCounty10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpCounty10_8);
			dpCounty10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpCounty10_23);
			dpStateName = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpStateName);
			dpState10_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpState10_8);
			dpState10_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpState10_23);
			dpHelo1Name = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpHelo1Name);
			dpHelo110_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo110_8);
			dpHelo110_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo110_23);
			dpHelo110_19 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo110_19);
			dpHelo110_96 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo110_96);
			dpHelo2Name = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpHelo2Name);
			dpHelo210_8 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo210_8);
			dpHelo210_23 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo210_23);
			dpHelo210_19 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo210_19);
			dpHelo210_96 = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpHelo210_96);
			// The enum value is later sent to CreateNewEvent as a number in PageMethod.
			dpPagingMethod = new DispatchProperties<MessageSendType>(MessageSendType.Manual, this, creatingFromDatabase);
			allProps.Add(dpPagingMethod);

			dpIncidentClosed = new DispatchProperties<bool>(false, this, creatingFromDatabase);
			allProps.Add(dpIncidentClosed);

			dpDispatchTime = new DispatchProperties<DateTime>(DateTime.MinValue, this, creatingFromDatabase);
			allProps.Add(dpDispatchTime);

	//dpDisposition should always be the last in the 'allProps'
			dpDisposition = new DispatchProperties<string>("", this, creatingFromDatabase);
			allProps.Add(dpDisposition);


			// Null marks the patients as not loaded; GetPatientCount and GetPatientInfoObject load
			// them on first use.
			patientsForThisRun = null;
			}

		/* Import existing record */
		public DispatchRun(int DispatchLocation, int eventNumber, int fdNum) : this(DispatchLocation, true)
			{
			// Chains to the main constructor with creatingFromDatabase true. fdNum is set before
			// the read because the SqlDataThread below is chosen by it.
			this.fdNum = fdNum;
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				using (DataSet runInformation = sqlData.GetRunInformation(eventNumber))
					{
					// Each row overwrites every property, so if several rows come back the last
					// one wins. With no rows EventId stays 0 and the properties keep their
					// defaults.
					foreach (DataRow dataRow in runInformation.Tables[0].Rows)
						{
						// EventID, PageMethod and IncidentClosed are cast without a fallback, so a
						// null in any of them throws. The other columns go through TestObjects
						// helpers that supply a default.
						EventId = (int)dataRow["EventID"];

						// Every value is stamped with DateTime.Now as its read time.
						dpLocationName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["LocationName"], ""), DateTime.Now);
						dpCallAddress.UpdateFromDatabase(TestObjects.TestStringData(dataRow["address"], ""), DateTime.Now);
						dpZip.UpdateFromDatabase(TestObjects.TestStringData(dataRow["zip"], ""), DateTime.Now);
						dpCity.UpdateFromDatabase(TestObjects.TestStringData(dataRow["City"], ""), DateTime.Now);
						dpState.UpdateFromDatabase(TestObjects.TestStringData(dataRow["State"], ""), DateTime.Now);
						// A null callType falls back to "Med" rather than an empty string.
						dpRunType.UpdateFromDatabase(TestObjects.TestStringData(dataRow["callType"], "Med"), DateTime.Now);
						
						// A missing runTime becomes the current time, matching the constructor
						// default.
						dpCallTime.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["runTime"], DateTime.Now), DateTime.Now);

						/* Station test and run*/
						dpStation1.UpdateFromDatabase(TestObjects.TestBoolData(dataRow["station1"], false), DateTime.Now);
						dpStation2.UpdateFromDatabase(TestObjects.TestBoolData(dataRow["station2"], false), DateTime.Now);
						dpStation3.UpdateFromDatabase(TestObjects.TestBoolData(dataRow["station3"], false), DateTime.Now);

						dpCall911.UpdateFromDatabase(TestObjects.TestBoolData(dataRow["call911"], false), DateTime.Now);

						dpNature.UpdateFromDatabase(TestObjects.TestStringData(dataRow["nature"], ""), DateTime.Now);
						dpComment.UpdateFromDatabase(TestObjects.TestStringData(dataRow["comment"], ""), DateTime.Now);

						dpRadioOperator.UpdateFromDatabase(TestObjects.TestStringData(dataRow["radioOperator"], ""), DateTime.Now);
						dpReceivedBy.UpdateFromDatabase(TestObjects.TestStringData(dataRow["recvdBy"], ""), DateTime.Now);

						// The stored number is cast straight into the MessageSendType enum.
						dpPagingMethod.UpdateFromDatabase((MessageSendType)dataRow["PageMethod"], DateTime.Now);
						dpIncidentClosed.UpdateFromDatabase((bool)dataRow["IncidentClosed"], DateTime.Now);
						dpDisposition.UpdateFromDatabase(TestObjects.TestStringData(dataRow["Disposition"], ""), DateTime.Now);

						/* 1074 computer aided paging */
						dpFire10_74.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["fire10_74"], DateTime.MinValue), DateTime.Now);

						/* Mutual Aid */
						dpMutualAidTo.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidTo"], ""), DateTime.Now);
						dpMutualAidRecvd1.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd1"], ""), DateTime.Now);
						dpMutualAidRecvd2.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd2"], ""), DateTime.Now);
						dpMutualAidRecvd3.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd3"], ""), DateTime.Now);
						dpMutualAidRecvd4.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd4"], ""), DateTime.Now);
						dpMutualAidRecvd5.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd5"], ""), DateTime.Now);
						dpMutualAidRecvd6.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mutualAidRecvd6"], ""), DateTime.Now);
						
						/* Knox Box */
						dpMabasBox.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mabasBox"], ""), DateTime.Now);
						dpMabasAlarmNo.UpdateFromDatabase(TestObjects.TestStringData(dataRow["mabasAlarmNo"], ""), DateTime.Now);
						dpKnoxBoxLoc.UpdateFromDatabase(TestObjects.TestStringData(dataRow["KnoxBoxLoc"], ""), DateTime.Now);

						dpCallbackNum.UpdateFromDatabase(TestObjects.TestStringData(dataRow["CallbackNum"], ""), DateTime.Now);
						dpKeyHolder.UpdateFromDatabase(TestObjects.TestStringData(dataRow["KeyHolder"], ""), DateTime.Now);

						/* Newspaper */
						dpNewsPaper.UpdateFromDatabase(TestObjects.TestStringData(dataRow["NewsPaperDesc"], ""), DateTime.Now);

						dpRunNumber.UpdateFromDatabase(TestObjects.TestStringData(dataRow["runNumber"], ""), DateTime.Now);
						dpNotificationMethod.UpdateFromDatabase(TestObjects.TestStringData(dataRow["notificationMethod"], ""), DateTime.Now);

						dpagencyRunNumber.UpdateFromDatabase(TestObjects.TestStringData(dataRow["agencyRunNumber"], ""), DateTime.Now);
						/* Displaced */
						dpeLoc.UpdateFromDatabase(TestObjects.TestStringData(dataRow["eLoc"], ""), DateTime.Now);
						dpeAddress.UpdateFromDatabase(TestObjects.TestStringData(dataRow["eAddress"], ""), DateTime.Now);
						dpeCity.UpdateFromDatabase(TestObjects.TestStringData(dataRow["eCity"], ""), DateTime.Now);
						dpeState.UpdateFromDatabase(TestObjects.TestStringData(dataRow["eState"], ""), DateTime.Now);
						dpeZip.UpdateFromDatabase(TestObjects.TestStringData(dataRow["eZip"], ""), DateTime.Now);
						dpePhone.UpdateFromDatabase(TestObjects.TestStringData(dataRow["ePhone"], ""), DateTime.Now);

						/* Utility Companies*/
						dpElectricCompanyName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["elecCoName"], ""), DateTime.Now);
						dpElectricCompany10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["elec10_8"], DateTime.MinValue), DateTime.Now);
						dpElectricCompany10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["elec10_23"], DateTime.MinValue), DateTime.Now);
					
						dpGasCompanyName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["gasCoName"], ""), DateTime.Now);
						dpGasCompany10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["gas10_8"], DateTime.MinValue), DateTime.Now);
						dpGasCompany10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["gas10_23"], DateTime.MinValue), DateTime.Now);

						dpWaterCompanyName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["waterCoName"], ""), DateTime.Now);
						dpWaterCompany10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["water10_8"], DateTime.MinValue), DateTime.Now);
						dpWaterCompany10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["water10_23"], DateTime.MinValue), DateTime.Now);
					
						dpOtherCompanyName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["otherCoName"], ""), DateTime.Now);
						dpOtherCompany10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["otherCo10_8"], DateTime.MinValue), DateTime.Now);
						dpOtherCompany10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["otherCo10_23"], DateTime.MinValue), DateTime.Now);

						dpChaplainName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["ChaplainName"], ""), DateTime.Now);
						dpChaplain10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["chaplain10_8"], DateTime.MinValue), DateTime.Now);
						dpChaplain10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["chaplain10_23"], DateTime.MinValue), DateTime.Now);

						dpPoliceName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["policeName"], ""), DateTime.Now);
						dpPolice10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["police10_8"], DateTime.MinValue), DateTime.Now);
						dpPolice10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["police10_23"], DateTime.MinValue), DateTime.Now);

						dpCountyName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["countyName"], ""), DateTime.Now);
						dpStateName.UpdateFromDatabase(TestObjects.TestStringData(dataRow["stateName"], ""), DateTime.Now);
						// County times are read from the winn10_8 and winn10_23 columns, the same
						// names UpdateRunOnDatabase writes.
						dpCounty10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["winn10_8"], DateTime.MinValue), DateTime.Now);
						dpCounty10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["winn10_23"], DateTime.MinValue), DateTime.Now);
						dpState10_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["state10_8"], DateTime.MinValue), DateTime.Now);
						dpState10_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["state10_23"], DateTime.MinValue), DateTime.Now);

						dpHelo1Name.UpdateFromDatabase(TestObjects.TestStringData(dataRow["helo1Name"], ""), DateTime.Now);
						dpHelo2Name.UpdateFromDatabase(TestObjects.TestStringData(dataRow["helo2Name"], ""), DateTime.Now);
						dpHelo110_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo110_8"], DateTime.MinValue), DateTime.Now);
						dpHelo110_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo110_23"], DateTime.MinValue), DateTime.Now);
						dpHelo110_19.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo110_19"], DateTime.MinValue), DateTime.Now);
						dpHelo110_96.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo110_96"], DateTime.MinValue), DateTime.Now);

						dpHelo210_8.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo210_8"], DateTime.MinValue), DateTime.Now);
						dpHelo210_23.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo210_23"], DateTime.MinValue), DateTime.Now);
						dpHelo210_19.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo210_19"], DateTime.MinValue), DateTime.Now);
						dpHelo210_96.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["helo210_96"], DateTime.MinValue), DateTime.Now);

						dpDispatchTime.UpdateFromDatabase(TestObjects.TestDateTimeData(dataRow["DispatchTime"], DateTime.MinValue), DateTime.Now);

						}
					// Runs after the loop so that EventNumber and the run number are final. The
					// linked list must be filled before PrepVehiclesToRunWindow, which reads
					// vehicles once per linked entry.
					LinkedRunInfo.UpdateLinkedCallInfo(LinkedRunList, DispatchLocation, fdNum, EventNumber, dpRunNumber.Value, dpDispatchTime.Value);
					// true records this load as the last user-driven vehicle update.
					PrepVehiclesToRunWindow(true);
					tabText = "";	// To - and force reevalulation of the tab text.
					if (runInformation != null)
						runInformation.Dispose();
					}
				}
			}


		/// <summary>
		/// Refreshes LinkedRunList from the database without reloading vehicles. Vehicle rows from
		/// newly linked departments appear only after PrepVehiclesToRunWindow runs again.
		/// </summary>
		public void ForceUpdateLinkedRunList()
			{
			LinkedRunInfo.UpdateLinkedCallInfo(LinkedRunList, DispatchLocation, fdNum, EventNumber, dpRunNumber.Value, dpDispatchTime.Value);
			}
		#endregion /ctor_dtor
		#region VehicleData


		/// <summary>
		/// Matches on department number and trimmed name together, because the merged table can
		/// hold same-named vehicles from linked departments. Returns an empty string when no row
		/// matches.
		/// </summary>
		public string GetCrew(int vehicleFdNum, string vehicleName)
			{
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (((int)dr["VehicleFdNum"] == vehicleFdNum) && (dr["VehicleName"].ToString().Trim() == vehicleName))
					return dr["crewList"].ToString().Trim();
				}
			return "";
			}

		/// <summary>
		/// Uses the same department-and-name match. Returns false when nothing matches; a DBNull
		/// MoveUp fails the bool cast.
		/// </summary>
		public bool TestMoveUp(int vehicleFdNum, string vehicleName)
			{
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (((int)dr["VehicleFdNum"] == vehicleFdNum) && (dr["VehicleName"].ToString().Trim() == vehicleName))
					return (bool)dr["MoveUp"];
				}
			return false;
			}


		/// <summary>
		/// Uses the same match as GetCrew and returns the trimmed alias, or an empty string when no
		/// row matches.
		/// </summary>
		public string GetAlias(int vehicleFdNum, string vehicleName)
			{
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (((int)dr["VehicleFdNum"] == vehicleFdNum) && (dr["VehicleName"].ToString().Trim() == vehicleName))
					return dr["Alias"].ToString().Trim();
				}
			return "";
			}

		/// <summary>
		/// Returns the live row, so a caller's edits change vehicleDataSet directly. Returns null
		/// when no row matches.
		/// </summary>
		public DataRow GetVehicleDataRow(int vehicleFdNum, string vehicleName)
			{
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (((int)dr["VehicleFdNum"] == vehicleFdNum) && (dr["VehicleName"].ToString().Trim() == vehicleName))
					return dr;
				}
			return null;

			}

		/// <summary>
		/// Re-reads the run and applies row 0 to every property through a
		/// DispatchRunUpdateEventArgs, all stamped with one read time. It then reloads vehicles
		/// without moving lastVehicleDataSetUserUpdate and raises two reread events. When the query
		/// returns no rows nothing changes; LinkedRunList is not refreshed here.
		/// </summary>
		public void ReceivedTimedCallUpdates()
			{
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				// Only the first row is used, whereas the import constructor loops over all rows.
				DataSet runInformation = sqlData.GetRunInformation(EventNumber);
				if (runInformation != null && runInformation.Tables.Count > 0 && runInformation.Tables[0].Rows.Count > 0)
					{
					// The event args object turns the row into typed fields. timeDataWasRead is
					// captured once here and passed with every update below.
					DispatchRunUpdateEventArgs eventArgs = new DispatchRunUpdateEventArgs(fdNum, EventNumber, runInformation.Tables[0].Rows[0], DateTime.Now);

					dpLocationName.UpdateFromDatabase(eventArgs.locationName, eventArgs.timeDataWasRead);
					dpCallAddress.UpdateFromDatabase(eventArgs.callAddress, eventArgs.timeDataWasRead);
					dpZip.UpdateFromDatabase(eventArgs.zip, eventArgs.timeDataWasRead);
					dpCity.UpdateFromDatabase(eventArgs.city, eventArgs.timeDataWasRead);
					dpState.UpdateFromDatabase(eventArgs.state, eventArgs.timeDataWasRead);
					dpRunType.UpdateFromDatabase(eventArgs.runTypeAbbreviation, eventArgs.timeDataWasRead);
					dpCallTime.UpdateFromDatabase(eventArgs.callTime, eventArgs.timeDataWasRead);

					dpStation1.UpdateFromDatabase(eventArgs.station1, eventArgs.timeDataWasRead);
					dpStation2.UpdateFromDatabase(eventArgs.station2, eventArgs.timeDataWasRead);
					dpStation3.UpdateFromDatabase(eventArgs.station3, eventArgs.timeDataWasRead);
					dpCall911.UpdateFromDatabase(eventArgs.call911, eventArgs.timeDataWasRead);
					dpNature.UpdateFromDatabase(eventArgs.nature, eventArgs.timeDataWasRead);
					dpComment.UpdateFromDatabase(eventArgs.comment, eventArgs.timeDataWasRead);
					dpRadioOperator.UpdateFromDatabase(eventArgs.radioOperator, eventArgs.timeDataWasRead);
					dpReceivedBy.UpdateFromDatabase(eventArgs.recvdBy, eventArgs.timeDataWasRead);
					dpPagingMethod.UpdateFromDatabase(eventArgs.PageMethod, eventArgs.timeDataWasRead);
					if (dpIncidentClosed.Value == true && eventArgs.IncidentClosed == false)
						{
						// Site parameter for department 0, with default "true". bool.Parse throws
						// on any text other than true or false.
						if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "DevMsgForIncidentReopenedInBkgnd", "true")[0]))
							{
							string message = "Incident being REOPENED: " + dpRunNumber.Value + " at " + dpCallAddress.Value + " at " + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + " by " + Environment.MachineName;
							DeveloperMessage.Create("DispatchRun.ReceiveTimedCallUpdates()", fdNum, message);
							}
						}
					dpIncidentClosed.UpdateFromDatabase(eventArgs.IncidentClosed, eventArgs.timeDataWasRead);
					dpDisposition.UpdateFromDatabase(eventArgs.Disposition, eventArgs.timeDataWasRead);


					dpagencyRunNumber.UpdateFromDatabase(eventArgs.agencyRunNumber, eventArgs.timeDataWasRead);

					dpFire10_74.UpdateFromDatabase(eventArgs.fire10_74, eventArgs.timeDataWasRead);

					dpMutualAidTo.UpdateFromDatabase(eventArgs.mutualAidTo, eventArgs.timeDataWasRead);
					dpMutualAidRecvd1.UpdateFromDatabase(eventArgs.mutualAidRecvd1, eventArgs.timeDataWasRead);
					dpMutualAidRecvd2.UpdateFromDatabase(eventArgs.mutualAidRecvd2, eventArgs.timeDataWasRead);
					dpMutualAidRecvd3.UpdateFromDatabase(eventArgs.mutualAidRecvd3, eventArgs.timeDataWasRead);
					dpMutualAidRecvd4.UpdateFromDatabase(eventArgs.mutualAidRecvd4, eventArgs.timeDataWasRead);
					dpMutualAidRecvd5.UpdateFromDatabase(eventArgs.mutualAidRecvd5, eventArgs.timeDataWasRead);
					dpMutualAidRecvd6.UpdateFromDatabase(eventArgs.mutualAidRecvd6, eventArgs.timeDataWasRead);

					dpMabasBox.UpdateFromDatabase(eventArgs.mabasBox, eventArgs.timeDataWasRead);
					dpMabasAlarmNo.UpdateFromDatabase(eventArgs.mabasAlarmNo, eventArgs.timeDataWasRead);
					dpKnoxBoxLoc.UpdateFromDatabase(eventArgs.knoxBoxLoc, eventArgs.timeDataWasRead);
					dpCallbackNum.UpdateFromDatabase(eventArgs.callbackNum, eventArgs.timeDataWasRead);
					dpKeyHolder.UpdateFromDatabase(eventArgs.keyHolder, eventArgs.timeDataWasRead);


					dpNewsPaper.UpdateFromDatabase(eventArgs.newsPaperDescription, eventArgs.timeDataWasRead);

					dpRunNumber.UpdateFromDatabase(eventArgs.runNumber, eventArgs.timeDataWasRead);
					dpNotificationMethod.UpdateFromDatabase(eventArgs.notificationMethod, eventArgs.timeDataWasRead);

					dpeLoc.UpdateFromDatabase(eventArgs.eLoc, eventArgs.timeDataWasRead);
					dpeAddress.UpdateFromDatabase(eventArgs.eAddress, eventArgs.timeDataWasRead);
					dpeCity.UpdateFromDatabase(eventArgs.eCity, eventArgs.timeDataWasRead);
					dpeState.UpdateFromDatabase(eventArgs.eState, eventArgs.timeDataWasRead);
					dpeZip.UpdateFromDatabase(eventArgs.eZip, eventArgs.timeDataWasRead);
					dpePhone.UpdateFromDatabase(eventArgs.ePhone, eventArgs.timeDataWasRead);

					dpElectricCompanyName.UpdateFromDatabase(eventArgs.elecCoName, eventArgs.timeDataWasRead);
					dpElectricCompany10_8.UpdateFromDatabase(eventArgs.elec10_8, eventArgs.timeDataWasRead);
					dpElectricCompany10_23.UpdateFromDatabase(eventArgs.elec10_23, eventArgs.timeDataWasRead);

					dpGasCompanyName.UpdateFromDatabase(eventArgs.gasCoName, eventArgs.timeDataWasRead);
					dpGasCompany10_8.UpdateFromDatabase(eventArgs.gas10_8, eventArgs.timeDataWasRead);
					dpGasCompany10_23.UpdateFromDatabase(eventArgs.gas10_23, eventArgs.timeDataWasRead);

					dpWaterCompanyName.UpdateFromDatabase(eventArgs.waterCoName, eventArgs.timeDataWasRead);
					dpWaterCompany10_8.UpdateFromDatabase(eventArgs.water10_8, eventArgs.timeDataWasRead);
					dpWaterCompany10_23.UpdateFromDatabase(eventArgs.water10_23, eventArgs.timeDataWasRead);

					dpOtherCompanyName.UpdateFromDatabase(eventArgs.otherCoName, eventArgs.timeDataWasRead);
					dpOtherCompany10_8.UpdateFromDatabase(eventArgs.otherCo10_8, eventArgs.timeDataWasRead);
					dpOtherCompany10_23.UpdateFromDatabase(eventArgs.otherCo10_23, eventArgs.timeDataWasRead);

					dpChaplainName.UpdateFromDatabase(eventArgs.chaplainName, eventArgs.timeDataWasRead);
					dpChaplain10_8.UpdateFromDatabase(eventArgs.chaplain10_8, eventArgs.timeDataWasRead);
					dpChaplain10_23.UpdateFromDatabase(eventArgs.chaplain10_23, eventArgs.timeDataWasRead);

					dpPoliceName.UpdateFromDatabase(eventArgs.policeName, eventArgs.timeDataWasRead);
					dpPolice10_8.UpdateFromDatabase(eventArgs.police10_8, eventArgs.timeDataWasRead);
					dpPolice10_23.UpdateFromDatabase(eventArgs.police10_23, eventArgs.timeDataWasRead);

					dpCountyName.UpdateFromDatabase(eventArgs.countyName, eventArgs.timeDataWasRead);
					dpStateName.UpdateFromDatabase(eventArgs.stateName, eventArgs.timeDataWasRead);
					dpCounty10_8.UpdateFromDatabase(eventArgs.winn10_8, eventArgs.timeDataWasRead);
					dpCounty10_23.UpdateFromDatabase(eventArgs.winn10_23, eventArgs.timeDataWasRead);
					dpState10_8.UpdateFromDatabase(eventArgs.state10_8, eventArgs.timeDataWasRead);
					dpState10_23.UpdateFromDatabase(eventArgs.state10_23, eventArgs.timeDataWasRead);

					dpHelo1Name.UpdateFromDatabase(eventArgs.helo1Name, eventArgs.timeDataWasRead);
					dpHelo2Name.UpdateFromDatabase(eventArgs.helo2Name, eventArgs.timeDataWasRead);
					dpHelo110_8.UpdateFromDatabase(eventArgs.helo1108, eventArgs.timeDataWasRead);
					dpHelo110_23.UpdateFromDatabase(eventArgs.helo11023, eventArgs.timeDataWasRead);
					dpHelo110_19.UpdateFromDatabase(eventArgs.helo11019, eventArgs.timeDataWasRead);
					dpHelo110_96.UpdateFromDatabase(eventArgs.helo11096, eventArgs.timeDataWasRead);

					dpHelo210_8.UpdateFromDatabase(eventArgs.helo2108, eventArgs.timeDataWasRead);
					dpHelo210_23.UpdateFromDatabase(eventArgs.helo21023, eventArgs.timeDataWasRead);
					dpHelo210_19.UpdateFromDatabase(eventArgs.helo21019, eventArgs.timeDataWasRead);
					dpHelo210_96.UpdateFromDatabase(eventArgs.helo21096, eventArgs.timeDataWasRead);

					dpDispatchTime.UpdateFromDatabase(eventArgs.DispatchTime, eventArgs.timeDataWasRead);
					// false keeps lastVehicleDataSetUserUpdate at the last user-driven load.
					PrepVehiclesToRunWindow(false);
					// Both events are raised only after a row was read and the properties and
					// vehicles were refreshed. Each one carries this department and event number.
					EventDispatcher.TriggerRunInformationMustRereadDataEvent(this, new QuickUpdatesProcessed(fdNum, EventNumber));
					EventDispatcher.TriggerRunSupportMustRereadDataEvent(this, new QuickUpdatesProcessed(fdNum, EventNumber));
					}
				if (runInformation != null)
					runInformation.Dispose();
				}
			}

		/// <summary>
		/// Matches by trimmed name only, regardless of department. A same-named vehicle from a
		/// linked department therefore counts as on the run. Returns false when vehicles are not
		/// loaded, and any NullReferenceException inside is caught and also reported as false.
		/// </summary>
		public bool TestVehicleOnRun(string vehicle)
			{
			bool vehicleAlreadyExists = false;
			try
				{
				if (vehicleDataSet != null && vehicleDataSet.Tables.Count > 0)
					{
					foreach (DataRow dataRow in vehicleDataSet.Tables[0].Rows)
						{
						if (dataRow["VehicleName"].ToString().Trim() == vehicle)
							{
							vehicleAlreadyExists = true;
							break;
							}
						}
					}
				}
			catch (NullReferenceException)
				{

				}
			return vehicleAlreadyExists;
			}

		/// <summary>
		/// Adds an in-memory row holding only the trimmed name and the department number, then
		/// notifies that vehicle's contacts. A name already on the run from any department is
		/// ignored. The row is not written to the database here, and its other columns keep the
		/// table's defaults until the next reload.
		/// </summary>
		public void AddVehicleToRun(int fdNum, string vehicle)
			{

			if (!TestVehicleOnRun(vehicle))
				{
				DataRow ndr = vehicleDataSet.Tables[0].NewRow();
				ndr["VehicleName"] = vehicle.Trim();
				ndr["VehicleFdNum"] = fdNum;

				// The row must be in the table before SendRunMsgToVehicle runs, because the tag
				// lookup searches vehicleDataSet for this vehicle.
				vehicleDataSet.Tables[0].Rows.Add(ndr);
				SendRunMsgToVehicle(fdNum, vehicle);
				}
			}

		/// <summary>
		/// Sends two kinds of notice for one vehicle. Tag-based messages go through
		/// IncidentNotificationMessage.GenerateMessagesForRun. Direct messages are built from the
		/// vehicle and crew contacts and delivered by GenerateNotificationMessages.
		/// </summary>
		private void SendRunMsgToVehicle(int fdNum, string vehicle)
			{
				string agencyId = SiteParameters.GetAgencyId(fdNum);

				List<string> tags = new List<string>();
				// Tags come from the row just added: one for the vehicle and one per crew member,
				// if the row holds a crew list.
				tags.AddRange(GetThisVehicleAndCrewContactTags(fdNum, vehicle.Trim()));

				string runNumber = "";
				// Takes the run number of the linked entry for this department. If several entries
				// match the last one wins; if none match, the run number stays empty.
				foreach (LinkedRunInfo Lri in this.LinkedRunList)
					{
					if (Lri.fdNum == fdNum)
						runNumber = Lri.runNumber;
					}

				// The tag-based notice goes out whether or not any direct contacts exist.
				IncidentNotificationMessage.GenerateMessagesForRun(fdNum, runNumber, this, tags, true, false, false, false, "");

				List<NotificationRecipient> recipientContacts = GetVehicleCrewContacts(fdNum, vehicle);

				// Direct messages are built only when the vehicle or its crew has at least one
				// contact.
				if (recipientContacts.Count > 0)
					{
					// WantWeatherInfo is a per-department site parameter with default "true";
					// bool.Parse throws on any other text.
					bool wantWeather = bool.Parse(SiteParameters.GetSiteParameterValue(fdNum, "WantWeatherInfo", "true")[0]);
					IncidentNotificationMessage notification = new IncidentNotificationMessage(wantWeather);
					notification.AddRecipients(recipientContacts, false, false);
					notification.DetermineMapText(dpCallAddress.Value, dpCity.Value, dpState.Value, dpZip.Value, false);
					notification.DetermineBody(dpNature.Value);
					notification.DetermineSubject(SiteParameters.GetFDAcronym(fdNum), vehicle);
					// wantWeather is read back from the notification, so the weather lookup
					// follows the value its constructor kept.
					if (notification.wantWeather)
						notification.DetermineWeather(dpCity.Value, dpState.Value);

					GenerateNotificationMessages(fdNum, notification);
				
					}
			}

		/// <summary>
		/// Loops over every NotificationMessageType from BaseMessage to FullMessage inclusive.
		/// This depends on those enum values being contiguous and ordered.
		/// </summary>
		private static void GenerateNotificationMessages(int desiredFdNum, IncidentNotificationMessage notification)
			{
			using (SqlDataThread sda = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
				{
				List<string> recipients = new List<string>();
				for (NotificationMessageType notificationType = NotificationMessageType.BaseMessage; notificationType <= NotificationMessageType.FullMessage; notificationType++)
					{
					// Each message type gets its own recipient list from the notification, and an
					// empty list skips that type.
					recipients = notification.GetRecipients(notificationType);
					if (recipients.Count > 0)
						{
						// One fixed extra recipient is appended to every non-empty list, so it
						// receives each message type.
						recipients.Add("support@dispatchsupport.example");

						// Entries ending in "@SNPP" keep only the text before "@", so "ABC@SNPP"
						// becomes "ABC". The suffix test trims, but the kept text is taken from
						// the untrimmed entry.
						var snppMobiles = recipients.Where(r => r.Trim().EndsWith("@SNPP")).Select(r => new string(r.TakeWhile(c => c != '@').ToArray())).ToList();
						var smppMobiles = recipients.Where(r => r.Trim().EndsWith("@SMPP")).Select(r => new string(r.TakeWhile(c => c != '@').ToArray())).ToList();
						// Everything without either suffix is treated as an email address,
						// including the fixed recipient added above.
						var emailAddresses = recipients.Where(r => !r.Trim().EndsWith("@SNPP") && !r.Trim().EndsWith("@SMPP")).ToList();

						// SNPP targets are queued as one block per message type, with the same
						// subject and body as the email.
						if (snppMobiles.Any())
							ESSSsnpp.SnppConnector.AddSnppMessageToQueue(new ESSSsnpp.snppMessageBlock(snppMobiles, notification.subject, notification.messageBody));
						// Email goes out through EmailThreadManagement for the same department.
						if (emailAddresses.Any())
							EmailThreadManagement.CreateMessage(desiredFdNum, notification.subject, notification.messageBody, emailAddresses, false, null);
						}
					}
				}
			}

		/// <summary>
		/// Returns the list as given when it is empty or when paging is Manual. Otherwise it
		/// rewrites each contactRef to trimmed lower case, which changes the caller's objects, and
		/// returns the distinct contacts. Distinct depends on NotificationRecipient's own equality.
		/// </summary>
		private List<NotificationRecipient> RemoveContactsFromOriginalNotification(List<NotificationRecipient> vehicleContacts, int fdNum)
			{
			if (vehicleContacts.Count == 0)
				return vehicleContacts;
			if (dpPagingMethod.Value == MessageSendType.Manual)
				return vehicleContacts;
			foreach (NotificationRecipient contact in vehicleContacts)
				contact.contactRef = contact.contactRef.ToLower().Trim();
				List<NotificationRecipient> rejectedContacts = new List<NotificationRecipient>();

				using (SqlDataThread sda = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
					{
					using (DataSet runNotificationPreferences = sda.GetRunNotificationEmailPreferences(dpRunType.Value, MessageSendType.Automatic))
						{
						if (UtilityDataFunctions.SystemData.HasAnyRows(runNotificationPreferences, 0))
							{
							rejectedContacts = runNotificationPreferences.Tables[0].AsEnumerable()
								.Select(dr => new NotificationRecipient(dr["contactRef"].ToString().ToLower().Trim(), (bool)dr["WantWx"], (bool)dr["WantMap"], (bool)dr["Enabled"]))
								.ToList();
							runNotificationPreferences.Dispose();
							}
						}
					}
				return vehicleContacts.Distinct().ToList();
			}

		/// <summary>
		/// Collects contacts for each vehicle row of the given department only. Duplicates across
		/// vehicles are kept, since GetVehicleCrewContacts removes them only within one vehicle.
		/// </summary>
		public List<NotificationRecipient> GetAllVehicleCrewContacts(int fdNum)
			{
			List<NotificationRecipient> contactsData = new List<NotificationRecipient>();
			if (vehicleDataSet != null && vehicleDataSet.Tables.Count > 0)
				{
				foreach (DataRow vehicleData in vehicleDataSet.Tables[0].Rows)
					{
					if ((int)vehicleData["VehicleFdNum"] == fdNum)
						{
						contactsData.AddRange(GetVehicleCrewContacts((int)vehicleData["VehicleFdNum"], vehicleData["VehicleName"].ToString().Trim()));
						}
					}
				}
			return contactsData;
			}

		/// <summary>
		/// Returns the vehicle's contact DataSet with one extra table appended for each crew
		/// member. Each table is a copy renamed with the current table count as a suffix so names
		/// do not clash. With one vehicle table, the first crew table's name gets "1" appended.
		/// </summary>
		public DataSet GetVehicleCrewContactsDataSet(int fdNum, string vehicle)
			{
			DataSet contactsData = null;
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				contactsData = sqlData.GetVehicleContacts(vehicle.Trim());
				// The crew list is split on ';' and each piece is trimmed before the display-name
				// lookup, so "A; B" looks up "A" and "B".
				string[] crewMembers = Vehicles.GetVehicleCrewList(fdNum, vehicle).Split(';');
				foreach (string member in crewMembers)
					{
					DataSet newData = sqlData.GetMemberContactDataFromDisplayName(member.Trim());
					if (newData != null && newData.Tables.Count > 0)
						{
						// A DataTable can belong to only one DataSet, so the copy is what gets
						// added.
						DataTable dt = newData.Tables[0].Copy();
						dt.TableName += contactsData.Tables.Count.ToString();
						contactsData.Tables.Add(dt);
						// Clears the source rows after copying; the copy keeps its own rows.
						newData.Clear();
						}
					}
				}
			return contactsData;
			}
		/// <summary>
		/// Builds recipients from the vehicle's own contacts and then from each crew member's
		/// contacts, all over one connection. Duplicates are dropped before returning.
		/// </summary>
		public List<NotificationRecipient> GetVehicleCrewContacts(int fdNum, string vehicle)
			{
			List<NotificationRecipient> contactsData = new List<NotificationRecipient>();
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				DataSet cDs = sqlData.GetVehicleContacts(vehicle.Trim());
				if (cDs != null)
					{
					// When the vehicle query returns a set, it is assumed to hold at least one
					// table.
					foreach (DataRow rowObj in cDs.Tables[0].Rows)
						{
						contactsData.Add(new NotificationRecipient(rowObj["contactRef"].ToString().Trim(), (bool)rowObj["WantWx"], (bool)rowObj["WantMap"], (bool)rowObj["Enabled"]));
						}
					cDs.Dispose();
					}

				// The crew here comes from Vehicles.GetVehicleCrewList, not from the crewList
				// column of vehicleDataSet.
				string[] crewMembers = Vehicles.GetVehicleCrewList(fdNum, vehicle).Split(';');
				foreach (string member in crewMembers)
					{
					DataSet pDs = sqlData.GetMemberContactDataFromDisplayName(member.Trim());
					if (pDs != null && pDs.Tables.Count > 0)
						{
						foreach (DataRow rowPerson in pDs.Tables[0].Rows)
							{
							contactsData.Add(new NotificationRecipient(rowPerson["contactRef"].ToString().Trim(), (bool)rowPerson["WantWx"], (bool)rowPerson["WantMap"], (bool)rowPerson["Enabled"]));
							}
						}
					}
				}
			// Do not return duplicates
			return contactsData.Distinct().ToList();
			}


		/// <summary>
		/// Walks every vehicle row but passes the given fdNum to each lookup. Rows of other
		/// departments match nothing in GetThisVehicleAndCrewContactTags, so only that department's
		/// vehicles add tags.
		/// </summary>
		public List<string> GetAllVehicleAndCrewContactTags(int fdNum)
			{
			List<string> contactList = new List<string>();
			if (vehicleDataSet != null && vehicleDataSet.Tables.Count > 0)
				{
				foreach (DataRow vehicleData in vehicleDataSet.Tables[0].Rows)
					{
					contactList.AddRange(GetThisVehicleAndCrewContactTags(fdNum, vehicleData["VehicleName"].ToString().Trim()));
					}
				}
			return contactList;
			}


		/// <summary>
		/// Each tag is agencyId_name: one for the vehicle and one per ';'-separated crew member,
		/// with ", " and then single spaces turned into underscores. For agency "A1", vehicle "M5"
		/// and crew "Doe, Jo;Roe" the tags are A1_M5, A1_Doe_Jo and A1_Roe. Two matching rows would
		/// repeat the tags.
		/// </summary>
		public List<string> GetThisVehicleAndCrewContactTags(int fdNum, string vehicleName)
			{
			vehicleName = vehicleName.Trim();
			List<string> contactList = new List<string>();
			if (vehicleDataSet != null && vehicleDataSet.Tables.Count > 0)
				{
				foreach (DataRow vehicleData in vehicleDataSet.Tables[0].Rows)
					{
					if ((int)vehicleData["VehicleFdNum"] == fdNum && vehicleData["VehicleName"].ToString().Trim() == vehicleName)
						{
						// Looked up once per matching row.
						var agencyId = SiteParameters.GetAgencyId(fdNum);
						contactList.Add(string.Format("{0}_{1}", agencyId, vehicleName));
						var crewList = vehicleData["crewList"].ToString();
						if (!string.IsNullOrEmpty(crewList))
							{
							var crewMembers = crewList.Split(';').ToList();
							contactList.AddRange(crewMembers.Select(str => string.Format("{0}_{1}", agencyId, str.Trim().Replace(", ", "_").Replace(' ', '_'))).ToList());
							}
						}
					}
				}
			return contactList;
			}

		/// <summary>
		/// Scans backwards from the last row and removes only the first match it finds, which is
		/// the last matching row. Names are matched regardless of department, and the removal is
		/// not saved here.
		/// </summary>
		public void RemoveVehicleFromRun(string vehicle)
			{
			int vehicleRows = vehicleDataSet.Tables[0].Rows.Count;
			while (vehicleRows > 0)
				{
				--vehicleRows;
				if (vehicleDataSet.Tables[0].Rows[vehicleRows]["VehicleName"].ToString().Trim() == vehicle)
					{
					vehicleDataSet.Tables[0].Rows.RemoveAt(vehicleRows);
					return;
					}
				}
			}
		#endregion /VehicleData
		#region Dispose_ReDispose
		/// <summary>
		/// On the first explicit dispose, saves the pending changes of a run that already has an
		/// EventId and lowers dispatchRunCount. A run that never got an EventId is not created
		/// here. If ProcessUpdates throws, disposed stays false and the count is not lowered.
		/// </summary>
		private void Dispose(bool disposing)
			{
			if (!this.disposed)
				{
				if (disposing)
					{
					if (EventId > 0)
						{
						ProcessUpdates();
						}
					--dispatchRunCount;
					}
				}
			this.disposed = true;
			}

		public void Dispose()
			{
			Dispose(true);
			// Dispose(true) has already done everything the finalizer would, so finalization is
			// skipped.
			GC.SuppressFinalize(this);
			}

		~DispatchRun()
			{
			// Runs with disposing false, so the finalizer thread makes no database calls.
			Dispose(false);
			}
		#endregion /Dispose_Redispose
		#region Update
		/// <summary>
		/// Returns at once for users below dispatcher level, leaving dataUpdated set. When the run
		/// is dirty it creates the event if there is no EventId, saves all fields and copies four
		/// summary fields to linked runs of other departments. Afterwards every property is told
		/// its value was written and dataUpdated is cleared, even if nothing was dirty.
		/// </summary>
		public void ProcessUpdates()
			{
			if (!LoggedInUser.DispatcherOrBetter)
				return;
			if (dataUpdated)
				{
				// eventIdRequested ensures the create path runs at most once at a time; a failed
				// attempt clears it so a later call tries again.
				if (EventId == 0 && eventIdRequested == false)
					{
					eventIdRequested = true;
					int tries = 0;
					try
						{
						// CreateRunOnDatabase sets -1 when no data set comes back, which keeps
						// this loop trying. It ends only when an id above zero is returned or an
						// exception escapes.
						while (EventId <= 0)
							{
							++tries;
							// Raised before each attempt with the attempt number, starting at 1.
							EventDispatcher.TriggerCreateCallEvent(this, new CreateCallEventArgs(tries));
							CreateRunOnDatabase(DispatchLocation);
							}
						}
					catch
						{
						// Resets both fields so that the next ProcessUpdates call starts creation
						// over. The exception still reaches the caller, and the properties are not
						// marked as written.
						EventId = 0;
						eventIdRequested = false;
						throw;
						}
					// For fault tolerance
					if (tries > 1)
						{
						// Logged only when more than one attempt was needed; two failed calls
						// followed by a success leave tries at 3.
						using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
							{
							sqlData.LogMsg(DateTime.Now, "DispatchRun:CreateNewRun", "It required " + tries.ToString() + " attempts to generate the run.", false);
							}
						}
					// The access entry uses the run number returned by the create call, since
					// CreateRunOnDatabase has already stored it in dpRunNumber.
					new HipaaAccess(DateTime.Now, Environment.MachineName, Environment.UserName, "Incident Record Created", dpCallAddress.Value, dpRunNumber.Value, EventId).LogAccess();
					// The linked info and the vehicle load both depend on the new EventNumber, so
					// they come after creation.
					LinkedRunInfo.UpdateLinkedCallInfo(LinkedRunList, DispatchLocation, fdNum, EventNumber, dpRunNumber.Value, dpDispatchTime.Value);
					PrepVehiclesToRunWindow(true);
					}

				// Raised with this department and event before every save, not only after
				// creation.
				EventDispatcher.TriggerIncidentsToNotUpdate(this, new IncidentToNotUpdateEventArgs(fdNum, EventNumber));

				// Writes every field of this department's event, including the values the create
				// call sent as empty.
				UpdateRunOnDatabase();
				foreach (LinkedRunInfo lri in LinkedRunList)
					{
					// This department was saved just above, so linked entries with the same fdNum
					// are skipped.
					if (lri.fdNum != fdNum)
						{
						using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[lri.fdNum]))
							{
							// Only call time, run type, disposition and location name reach linked
							// events, each over that department's own connection.
							sqlData.UpdateLinkedCall(lri.EventID, dpCallTime.Value, dpRunType.Value, dpDisposition.Value, dpLocationName.Value);
							}
						}
					}
				}

			// Runs whether or not dataUpdated was set.
			foreach (DispatchPropertyBase prop in allProps)
				{
				prop.DataWrittenToDatabase(DateTime.Now);
				}
			dataUpdated = false;

			}

		/// <summary>
		/// Builds UpdateEventData for EventId. Most strings are added only when non-empty and most
		/// DateTime values only when not DateTime.MinValue, so unset values are left off the
		/// command. The flags, the dpe fields, run number, agency run number, notification method,
		/// disposition and computer id are always sent. The comment, paging method and dispatch
		/// time are not parameters here.
		/// </summary>
		private void UpdateRunOnDatabase()
			{
			using (SqlDataThread sda = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				string storedProc = "UpdateEventData";
				DbCommand cmd = sda.sa.sqlDB.GetStoredProcCommand(storedProc);
				sda.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, EventId);
				sda.sa.sqlDB.AddInParameter(cmd, "runTime", DbType.DateTime, dpCallTime.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "callType", DbType.String, dpRunType.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "locationName", DbType.String, this.dpLocationName.Value);

				// An empty address is left off the command.
				if (dpCallAddress.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, dpCallAddress.Value);
					}

				int zipValue;
				if (dpZip.Value.Length > 0 && Int32.TryParse(dpZip.Value.Split('-')[0], out zipValue))
					{
					// A ZIP+4 such as "12345-6789" is saved as its five-digit part; any other value
					// that is not a number is left off the command like an empty one.
					sda.sa.sqlDB.AddInParameter(cmd, "zip", DbType.Int32, zipValue);
					}

				if (dpCity.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, dpCity.Value);
					}

				if (dpState.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, dpState.Value);
					}

				if (dpNature.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "nature", DbType.String, dpNature.Value);
					}
				// The booleans are sent every time, unlike the optional strings around them.
				sda.sa.sqlDB.AddInParameter(cmd, "call911", DbType.Boolean, dpCall911.Value);

				if (dpRadioOperator.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "radioOperator", DbType.String, dpRadioOperator.Value);
					}

				if (dpReceivedBy.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "recvdBy", DbType.String, dpReceivedBy.Value);
					}

				sda.sa.sqlDB.AddInParameter(cmd, "station1", DbType.Boolean, dpStation1.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "station2", DbType.Boolean, dpStation2.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "station3", DbType.Boolean, dpStation3.Value);

				if (dpMutualAidTo.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidTo", DbType.String, dpMutualAidTo.Value);
				if (dpMutualAidRecvd1.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd1", DbType.String, dpMutualAidRecvd1.Value);
				if (dpMutualAidRecvd2.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd2", DbType.String, dpMutualAidRecvd2.Value);
				if (dpMutualAidRecvd3.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd3", DbType.String, dpMutualAidRecvd3.Value);
				if (dpMutualAidRecvd4.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd4", DbType.String, dpMutualAidRecvd4.Value);
				if (dpMutualAidRecvd5.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd5", DbType.String, dpMutualAidRecvd5.Value);
				if (dpMutualAidRecvd6.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mutualAidRecvd6", DbType.String, dpMutualAidRecvd6.Value);

				if (dpMabasBox.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mabasBox", DbType.String, dpMabasBox.Value);
				if (dpMabasAlarmNo.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "mabasAlarmNo", DbType.String, dpMabasAlarmNo.Value);

				// DateTime.MinValue is the unset marker, so a time cleared back to MinValue is
				// left off rather than sent.
				if (dpFire10_74.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "fire10_74", DbType.DateTime, dpFire10_74.Value);

				if (dpElectricCompanyName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "elecCoName", DbType.String, dpElectricCompanyName.Value);
				if (dpElectricCompany10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "elec10_8", DbType.DateTime, dpElectricCompany10_8.Value);
				if (dpElectricCompany10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "elec10_23", DbType.DateTime, dpElectricCompany10_23.Value);

				if (dpGasCompanyName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "gasCoName", DbType.String, dpGasCompanyName.Value);
				if (dpGasCompany10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "gas10_8", DbType.DateTime, dpGasCompany10_8.Value);
				if (dpGasCompany10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "gas10_23", DbType.DateTime, dpGasCompany10_23.Value);

				if (dpWaterCompanyName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "waterCoName", DbType.String, dpWaterCompanyName.Value);
				if (dpWaterCompany10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "water10_8", DbType.DateTime, dpWaterCompany10_8.Value);
				if (dpWaterCompany10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "water10_23", DbType.DateTime, dpWaterCompany10_23.Value);

				if (dpOtherCompanyName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "otherCoName", DbType.String, dpOtherCompanyName.Value);
				if (dpOtherCompany10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "otherCo10_8", DbType.DateTime, dpOtherCompany10_8.Value);
				if (dpOtherCompany10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "otherCo10_23", DbType.DateTime, dpOtherCompany10_23.Value);

				if (dpChaplainName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "chaplainName", DbType.String, dpChaplainName.Value);
				if (dpChaplain10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "chaplain10_8", DbType.DateTime, dpChaplain10_8.Value);
				if (dpChaplain10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "chaplain10_23", DbType.DateTime, dpChaplain10_23.Value);

				if (dpPoliceName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "policeName", DbType.String, dpPoliceName.Value);
				if (dpPolice10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "police10_8", DbType.DateTime, dpPolice10_8.Value);
				if (dpPolice10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "police10_23", DbType.DateTime, dpPolice10_23.Value);

				// County times are sent under the winn10_8 and winn10_23 names that the import
				// constructor reads.
				if (dpCounty10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "winn10_8", DbType.DateTime, dpCounty10_8.Value);
				if (dpCounty10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "winn10_23", DbType.DateTime, dpCounty10_23.Value);
				if (dpState10_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "state10_8", DbType.DateTime, dpState10_8.Value);
				if (dpState10_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "state10_23", DbType.DateTime, dpState10_23.Value);

				if (dpHelo1Name.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "helo1Name", DbType.String, dpHelo1Name.Value);
				if (dpHelo110_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "helo110_8", DbType.DateTime, dpHelo110_8.Value);
				if (dpHelo110_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "helo110_23", DbType.DateTime, dpHelo110_23.Value);
				if (dpHelo2Name.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "helo2Name", DbType.String, dpHelo2Name.Value);
				if (dpHelo210_8.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "helo210_8", DbType.DateTime, dpHelo210_8.Value);
				if (dpHelo210_23.Value != DateTime.MinValue) sda.sa.sqlDB.AddInParameter(cmd, "helo210_23", DbType.DateTime, dpHelo210_23.Value);

				if (dpKnoxBoxLoc.Value.Length > 0)
					sda.sa.sqlDB.AddInParameter(cmd, "knoxBoxLoc", DbType.String, dpKnoxBoxLoc.Value);
				if (dpCallbackNum.Value.Length > 0)
					sda.sa.sqlDB.AddInParameter(cmd, "callbackNum", DbType.String, dpCallbackNum.Value);
				if (dpKeyHolder.Value.Length > 0)
					sda.sa.sqlDB.AddInParameter(cmd, "keyHolder", DbType.String, dpKeyHolder.Value);

				if (dpCountyName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "countyName", DbType.String, dpCountyName.Value);
				if (dpStateName.Value.Length > 0) sda.sa.sqlDB.AddInParameter(cmd, "stateName", DbType.String, dpStateName.Value);

				if (dpNewsPaper.Value.Length > 0)
					sda.sa.sqlDB.AddInParameter(cmd, "newsPaperDesc", DbType.String, dpNewsPaper.Value);

				// From here on each value is sent even when empty, so a field cleared in the app
				// reaches the command as an empty string.
				sda.sa.sqlDB.AddInParameter(cmd, "agencyRunNumber", DbType.String, dpagencyRunNumber.Value);

				sda.sa.sqlDB.AddInParameter(cmd, "IncidentClosed", DbType.Boolean, dpIncidentClosed.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eLoc", DbType.String, dpeLoc.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eAddress", DbType.String, dpeAddress.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eCity", DbType.String, dpeCity.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eState", DbType.String, dpeState.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eZip", DbType.String, dpeZip.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "ePhone", DbType.String, dpePhone.Value);

				sda.sa.sqlDB.AddInParameter(cmd, "runNumber", DbType.String, dpRunNumber.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "notificationMethod", DbType.String, dpNotificationMethod.Value);

				sda.sa.sqlDB.AddInParameter(cmd, "Disposition", DbType.String, dpDisposition.Value);
				// Identifies the sending machine; the create and patient commands add the same
				// value.
				sda.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
				sda.ExecuteNonQuery(cmd, "UpdateRunInformation");
				}
			}

		/// <summary>
		/// Inserts a new event through CreateNewEvent and reads back the eventID and rnum output
		/// parameters. nature, knoxBox, callBack, keyHolder and newsPaper are sent as empty strings
		/// whatever the properties hold. The UpdateRunOnDatabase call that follows in
		/// ProcessUpdates sends their real values when they are non-empty. The DispatchLocation
		/// parameter hides the property of the same name.
		/// </summary>
		private void CreateRunOnDatabase(int DispatchLocation)
			{
			using (SqlDataThread sda = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				// Starts from the current run number, so a failed create writes that same value
				// back below.
				string runNumber = dpRunNumber.Value;
				string storedProc = "CreateNewEvent";
				DbCommand cmd = sda.sa.sqlDB.GetStoredProcCommand(storedProc);

				sda.sa.sqlDB.AddInParameter(cmd, "runTime", DbType.DateTime, dpCallTime.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "locationName", DbType.String, dpLocationName.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "callType", DbType.String, dpRunType.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, dpCallAddress.Value);

				int zipValue;
				if (dpZip.Value.Length > 0 && Int32.TryParse(dpZip.Value.Split('-')[0], out zipValue))
					{
					// Same handling of dpZip as in UpdateRunOnDatabase.
					sda.sa.sqlDB.AddInParameter(cmd, "zip", DbType.Int32, zipValue);
					}

				if (dpCity.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, dpCity.Value);
					}

				if (dpState.Value.Length > 0)
					{
					sda.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, dpState.Value);
					}

				sda.sa.sqlDB.AddInParameter(cmd, "nature", DbType.String, "");
				sda.sa.sqlDB.AddInParameter(cmd, "comment", DbType.String, dpComment.Value);

				sda.sa.sqlDB.AddInParameter(cmd, "knoxBox", DbType.String, "");
				sda.sa.sqlDB.AddInParameter(cmd, "callBack", DbType.String, "");
				sda.sa.sqlDB.AddInParameter(cmd, "keyHolder", DbType.String, "");
				sda.sa.sqlDB.AddInParameter(cmd, "newsPaper", DbType.String, "");

				sda.sa.sqlDB.AddInParameter(cmd, "eLoc", DbType.String, dpeLoc.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eAddress", DbType.String, dpeAddress.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eCity", DbType.String, dpeCity.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eState", DbType.String, dpeState.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "eZip", DbType.String, dpeZip.Value);
				sda.sa.sqlDB.AddInParameter(cmd, "ePhone", DbType.String, dpePhone.Value);

				// The enum is cast to int and sent as a 16-bit parameter.
				sda.sa.sqlDB.AddInParameter(cmd, "PageMethod", DbType.Int16, (int)dpPagingMethod.Value);

				sda.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());
				sda.sa.sqlDB.AddInParameter(cmd, "DispatchLocation", DbType.Int32, DispatchLocation);
				sda.sa.sqlDB.AddInParameter(cmd, "DispatchTime", DbType.DateTime, dpDispatchTime.Value);

				// The int output is sized at 4 and the run number output at 200 characters.
				sda.sa.sqlDB.AddOutParameter(cmd, "eventID", DbType.Int32, 4);
				sda.sa.sqlDB.AddOutParameter(cmd, "rnum", DbType.String, 200);

				// A null data set is the only failure handled here; exceptions propagate up to
				// ProcessUpdates.
				DataSet output = sda.ExecuteDataSet(cmd, "CreateNewRun");
				if (output != null)
					{
					// Output values are read after execution, and rnum is cast straight to string.
					runNumber = (string)sda.sa.sqlDB.GetParameterValue(cmd, "rnum");
					EventId = (int)sda.sa.sqlDB.GetParameterValue(cmd, "eventID");
					}
				else
					EventId = -1;

				// Runs on success and on failure. On success it stores the number assigned by the
				// database through the same UpdateFromApp path as a user edit.
				dpRunNumber.UpdateFromApp(runNumber);
				}
			}

		#endregion /Update
		#region contacts_units



		/// <summary>
		/// Rebuilds vehicleDataSet by disposing the old one and merging the vehicle activity of
		/// every linked run, each read over that department's own connection. With no linked runs
		/// vehicleDataSet stays null, which the guarded helpers treat as having no vehicles.
		/// </summary>
		public void PrepVehiclesToRunWindow(bool updateTheUpdateTimeValue = true)
			{

			if (vehicleDataSet != null)
				{
				vehicleDataSet.Dispose();
				vehicleDataSet = null;
				}

			// Recreated when a caller has set the public list to null.
			if (LinkedRunList == null)
				{
				LinkedRunList = LinkedRunInfo.GetNewList();
				}

			foreach (LinkedRunInfo Lri in LinkedRunList)
				{
				using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[Lri.fdNum]))
					{
					using (DataSet vds = sqlData.GetVehicleDataActivity(Lri.fdNum, Lri.EventID))
						{

						// The first result supplies only the schema; rows are added by ImportRow
						// below.
						if (vehicleDataSet == null)
							{
							vehicleDataSet = vds.Clone();
							}

						foreach (DataRow dr in vds.Tables[0].Rows)
							{
							// ImportRow copies the values and row state into this table, so vds
							// can be disposed when its using block ends.
							this.vehicleDataSet.Tables[0].ImportRow(dr);
							}
						}
					}
				}
			// Timed refreshes pass false so that this stamp reflects only user-driven loads.
			if (updateTheUpdateTimeValue)
				{
				lastVehicleDataSetUserUpdate = DateTime.Now;
				}
			}

		/// <summary>
		/// Reads the first row whose trimmed name matches, regardless of department, and returns an
		/// empty string when there is none. Only hospital name, crew list and alias are supported.
		/// Any other column throws NotImplementedException, but only when a row matched.
		/// </summary>
		public string GetStringVehicleColumnData(VehicleColumn vc, string vehicle)
			{
			string returnValue = "";
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (dr["VehicleName"].ToString().Trim() == vehicle)
					{
					switch (vc)
						{
						case VehicleColumn.HOSPITALNAME:
							returnValue = dr["HospitalName"].ToString().Trim();
							break;
						case VehicleColumn.CREWLIST:
							returnValue = dr["crewList"].ToString().Trim();
							break;
						case VehicleColumn.ALIAS:
							returnValue = dr["Alias"].ToString().Trim();
							break;
						default:
							throw new NotImplementedException();
						}
					return returnValue;
					}
				}
			return returnValue;
			}

		/// <summary>
		/// Writes the crew list or alias on the first matching row, then calls AcceptChanges, so
		/// the row reads as unchanged afterwards. The value is stored untrimmed; the getters trim
		/// on read. A name with no row does nothing.
		/// </summary>
		public void SetStringVehicleColumnData(VehicleColumn vc, string vehicle, string value)
			{
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (dr["VehicleName"].ToString().Trim() == vehicle)
					{
					switch (vc)
						{
						case VehicleColumn.CREWLIST:
							dr["crewList"] = value;
							dr.AcceptChanges();
							break;
						case VehicleColumn.ALIAS:
							dr["Alias"] = value;
							dr.AcceptChanges();
							break;
						default:
							throw new NotImplementedException();
						}
					return;
					}
				}
			}

		/// <summary>
		/// Each time case reads its own T_ column through TestDateTimeData. A null time and a
		/// missing vehicle both yield DateTime.MinValue.
		/// </summary>
		public DateTime GetDateTimeVehicleColumnData(VehicleColumn vc, string vehicle)
			{
			DateTime returnValue = DateTime.MinValue;
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (dr["VehicleName"].ToString().Trim() == vehicle)
					{
					switch (vc)
						{
						case VehicleColumn.ENROUTE:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_8"], DateTime.MinValue);
							break;
						case VehicleColumn.ONSCENE:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_23"], DateTime.MinValue);
							break;
						case VehicleColumn.TOHOSPITAL:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_8_H"], DateTime.MinValue);
							break;
						case VehicleColumn.ATHOSPITAL:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_23_H"], DateTime.MinValue);
							break;
						case VehicleColumn.RETURNING:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_19"], DateTime.MinValue);
							break;
						case VehicleColumn.INQUARTERS:
							returnValue = TestObjects.TestDateTimeData(dr["T_10_96"], DateTime.MinValue);
							break;
						default:
							throw new NotImplementedException();
						}
					return returnValue;
					}
				}
			return returnValue;
			}

		/// <summary>
		/// MoveUp is parsed from its text with bool.Parse. A DBNull value has empty text and throws
		/// a FormatException.
		/// </summary>
		public bool GetBoolVehicleColumnData(VehicleColumn vc, string vehicle)
			{
			bool returnValue = false;
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (dr["VehicleName"].ToString().Trim() == vehicle)
					{
					if (vc == VehicleColumn.MOVEUP)
						{
						returnValue = bool.Parse(dr["MoveUp"].ToString());
						}
					else
						{
						throw new NotImplementedException();
						}
					return returnValue;
					}
				}
			return returnValue;
			}

		/// <summary>
		/// Returns a double parsed from the StartMileage or EndMileage text. double.Parse throws on
		/// an empty column and follows the current culture's decimal separator.
		/// </summary>
		public double GetIntVehicleColumnData(VehicleColumn vc, string vehicle)
			{
			double returnValue = 0;
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if (dr["VehicleName"].ToString().Trim() == vehicle)
					{
					switch (vc)
						{
						case VehicleColumn.STARTMILES:
							returnValue = double.Parse(dr["StartMileage"].ToString());
							break;
						case VehicleColumn.ENDMILES:
							returnValue = double.Parse(dr["EndMileage"].ToString());
							break;
						default:
							throw new NotImplementedException();
						}
					return returnValue;
					}
				}
			return returnValue;
			}
		/// <summary>
		/// Returns -1 when the table cannot be accessed or no name matches. When names repeat
		/// across departments, the first row wins.
		/// </summary>
		public int GetVehicleFdNum(string vehicleName)
			{
			int vehicleFdNum = -1;
			if (UtilityDataFunctions.SystemData.CanAccessRows(vehicleDataSet, 0))
				{
				foreach (System.Data.DataRow vehicleDataRow in vehicleDataSet.Tables[0].Rows)
					{
					if (vehicleDataRow["VehicleName"].ToString().Trim() == vehicleName)
						{
						vehicleFdNum = (int)vehicleDataRow["VehicleFdNum"];
						break;
						}
					}
				}
			return vehicleFdNum;
			}



		#endregion /contacts_units
		/// <summary>
		/// False when vehicles are not loaded; true as soon as any row belongs to the given
		/// department.
		/// </summary>
		public bool AreDepartmentVehiclesAssignedToCall(int fdNum)
			{
			if (vehicleDataSet == null || vehicleDataSet.Tables.Count == 0)
				return false;
			foreach (DataRow dr in vehicleDataSet.Tables[0].Rows)
				{
				if ((int)dr["VehicleFdNum"] == fdNum)
					return true;
				}
			return false;
			}
		#region tab_text
		/// <summary>
		/// Any set, even to the same text, marks the run dirty for ProcessUpdates.
		/// </summary>
		public string TabText { get { return tabText; } set { tabText = value; dataUpdated = true; } }
		#endregion /tab_text

		#region vehiclecount
		/// <summary>
		/// Like TabText, any assignment marks the run dirty.
		/// </summary>
		public int VehicleCount { get { return vehicleCount; } set { vehicleCount = value; dataUpdated = true; } }
		#endregion /vehiclecount
		#region updated
		/// <summary>
		/// Lets callers force or cancel a save without changing any field.
		/// </summary>
		public bool DataUpdated { get { return dataUpdated; } set { dataUpdated = value; } }
		#endregion /updated

		/// <summary>
		/// Read-only view of EventId, which is 0 before creation. GetPatientInfoDataSet returns
		/// null while it is 0 or below.
		/// </summary>
		public int EventNumber
			{
			get
				{
				return EventId;
				}
			}

		/// <summary>
		/// Trims the candidate and returns false when it is empty. Returns true if
		/// Vehicles.FindVehicleByNameFromAllLinkedDepartments finds that name in a linked
		/// department, or if a vehicle on this run already uses it as an alias. The second check
		/// needs vehicleDataSet loaded.
		/// </summary>
		public bool DoesAliasExist(string p)
			{
			// Check for local departmental alias
			p = p.Trim();
			if (string.IsNullOrEmpty(p))
				return false;
			if (Vehicles.FindVehicleByNameFromAllLinkedDepartments(LinkedRunList, p, true))
				return true;
			// Check for Vehicle alias
			foreach (DataRow drVeh in vehicleDataSet.Tables[0].Rows)
				{
				// The alias is looked up again by name, so with two same-named rows both checks
				// read the first row's alias.
				if (GetStringVehicleColumnData(VehicleColumn.ALIAS, drVeh["VehicleName"].ToString().Trim()) == p)
					return true;
				}
			return false;
			}



		/// <summary>
		/// Loads patients on first use only; later calls reuse the cache until LoadPatients runs
		/// again. A run without an EventId counts 0, since the loader returns null.
		/// </summary>
		public int GetPatientCount()
			{
			if (patientsForThisRun == null)
				LoadPatients();

			if (patientsForThisRun == null || patientsForThisRun.Tables.Count == 0)
				return 0;
			return patientsForThisRun.Tables[0].Rows.Count;
			}

		/// <summary>
		/// Returns null when patientNum is out of range or no patients are loaded.
		/// </summary>
		public PatientInfo GetPatientInfoObject(int patientNum)
			{
			if (patientsForThisRun == null)
				LoadPatients();

			return GetPatientInfoRecord(patientsForThisRun, patientNum);
			}


		/// <summary>
		/// Re-queries every time and disposes any cached set. TestPatientRecordsForReactData and
		/// PatientExists call it on each use, which also refreshes the count seen by
		/// GetPatientCount.
		/// </summary>
		public void LoadPatients()
			{
			if (patientsForThisRun != null)
				patientsForThisRun.Dispose();
			patientsForThisRun = null;

			patientsForThisRun = GetPatientInfoDataSet(fdNum, EventNumber);
			}

		/// <summary>
		/// patientNum is a zero-based row position. A negative value passes the range check and
		/// throws in Rows[].
		/// </summary>
		public PatientInfo GetPatientInfoRecord(DataSet patientData, int patientNum)
			{
			if ((patientData != null) && (patientData.Tables.Count > 0) && (patientData.Tables[0].Rows.Count > patientNum))
				{
				return new PatientInfo(patientData.Tables[0].Rows[patientNum]);
				}
			else
				return null;
			}

		/// <summary>
		/// Reloads patients, then checks each one in order with TestPatientRecordForReactData.
		/// Returns false if there are no patients or any patient fails, and true when all pass.
		/// desiredField 0 checks every required field; any other value checks only that field
		/// number.
		/// </summary>
		public bool TestPatientRecordsForReactData(int desiredField = 0)
			{
			LoadPatients();
			int patientCount = 0;
			PatientInfo pi;

			do
				{
				pi = GetPatientInfoRecord(patientsForThisRun, patientCount);
				// Nothing at index 0 means the run has no patients, which fails the check.
				if (pi == null && patientCount <= 0)
					{
					return false;
					}
				else if (pi == null)
					{
					// Past the last patient, with at least one having passed.
					break;
					}
				else
					{
					if (!TestPatientRecordForReactData(pi, desiredField))
						{
						return false;
						}
					else
						{
						++patientCount;
						}
					}
				}
			while (pi != null);
			return true;
			}

		/// <summary>
		/// Field numbers 1 to 11 map to the checks below. A number is enforced only if it is in the
		/// site's required list and desiredField is 0 or equal to it. The list comes from
		/// RequiredMdReactFields, or from RequiredIFTFields when the run type is IFT in any letter
		/// case. With the IFT default "1,2,3", only patient type, subtype and diagnosis are tested.
		/// </summary>
		public bool TestPatientRecordForReactData(PatientInfo reactData, int desiredField = 0)
			{
			string requiredFieldsCSV = SiteParameters.GetSiteParameterValue(fdNum, "RequiredMdReactFields", "3,4,5,6,7,8,9,10")[0];

			if (dpRunType.Value.ToUpper() == "IFT")
				{
				requiredFieldsCSV = SiteParameters.GetSiteParameterValue(fdNum, "RequiredIFTFields", "1,2,3")[0];
				}

			string[] requiredFieldsTEXT = requiredFieldsCSV.Split(',');
			List<int> requiredFields = new List<int>();
			// Entries that are not numbers are skipped. int.TryParse accepts surrounding spaces,
			// so "3, 4" still yields 3 and 4.
			foreach (string s in requiredFieldsTEXT)
				{
				int i;
				if (int.TryParse(s, out i))
					requiredFields.Add(i);
				}
			bool transferPatient;

			// A null record fails, after the site parameters have already been read.
			if (reactData == null)
				return false;

			if (TestReactField(desiredField, 1, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.patientType.ToString()))
					return false;

			if (TestReactField(desiredField, 2, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.patientSubType))
					return false;

			if (TestReactField(desiredField, 3, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.diagnosis))
					return false;

			// Field 4 uses IsNullOrWhiteSpace, so blank acceptance text also fails.
			if (TestReactField(desiredField, 4, requiredFields) == true)
				if (string.IsNullOrWhiteSpace(reactData.Acceptance.ToString()))
					return false;

			if (TestReactField(desiredField, 5, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.referringFacility))
					return false;

			if (TestReactField(desiredField, 6, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.referringPhysician))
					return false;

			// Acceptance must equal "Transfer" exactly, case included, for fields 7 and 8 to
			// apply.
			transferPatient = (reactData.Acceptance == "Transfer");

			if (TestReactField(desiredField, 7, requiredFields) == true)
				if (transferPatient && string.IsNullOrEmpty(reactData.receivingUnit))
					return false;

			if (TestReactField(desiredField, 8, requiredFields) == true)
				if (transferPatient && string.IsNullOrEmpty(reactData.receivingPhysician))
					return false;

			// Field 9 fails for any transport type that sorts below AMBULANCE in the enum.
			if (TestReactField(desiredField, 9, requiredFields) == true)
				if (reactData.transportType < MD_REACT_TRANSPORT_TYPE.AMBULANCE)
					return false;

			// Field 10 requires a transport team only when transport is by helicopter.
			if (TestReactField(desiredField, 10, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.transportTeam)
					&& (reactData.transportType == MD_REACT_TRANSPORT_TYPE.HELICOPTER))
					return false;

			if (TestReactField(desiredField, 11, requiredFields) == true)
				if (string.IsNullOrEmpty(reactData.issues))
					return false;

			return true;
			}

		/// <summary>
		/// With desiredField 0, testField 5 and required {3,4,5} this gives true; with desiredField
		/// 3 and testField 5 it gives false.
		/// </summary>
		private bool TestReactField(int desiredField, int testField, List<int> requiredFields)
			{
			return ((desiredField == 0 || desiredField == testField) && requiredFields.Contains(testField));
			}

		/// <summary>
		/// Fills the dpe fields only when both the dpe location and address are still empty, and
		/// returns true when it did. "refusal", "no transport" and "lift assist", compared trimmed
		/// and lower-cased, are refused with false. With a rolodex row its fields are copied;
		/// without one, the typed text goes into both location and address and the rest is cleared.
		/// </summary>
		public bool LoadNewDropOffData(RolodexRow roloRow, string enteredAddress)
			{
			string ea = enteredAddress.Trim().ToLower();
			if (ea == "refusal" || ea == "no transport" || ea == "lift assist")
				{
				return false;
				}
			if (string.IsNullOrEmpty(dpeLoc.Value) && string.IsNullOrEmpty(dpeAddress.Value))
				{
				if (roloRow != null)
					{
					dpeLoc.UpdateFromApp(roloRow.Name);
					dpeAddress.UpdateFromApp(roloRow.AddressLine1);
					dpeCity.UpdateFromApp(roloRow.City);
					dpeState.UpdateFromApp(roloRow.State);
					dpeZip.UpdateFromApp(roloRow.Zip);
					dpePhone.UpdateFromApp(roloRow.Phone);
					}
				else
					{
					// The untrimmed text is stored, although the check above used the trimmed
					// form.
					dpeLoc.UpdateFromApp(enteredAddress);
					dpeAddress.UpdateFromApp(enteredAddress);
					dpeCity.UpdateFromApp("");
					dpeState.UpdateFromApp("");
					dpeZip.UpdateFromApp("");
					dpePhone.UpdateFromApp("");
					}
				return true;
				}
			else
				return false;
			}



		/// <summary>
		/// True when either the dpe location or address holds text. This is the same test
		/// LoadNewDropOffData uses before it writes.
		/// </summary>
		public bool TestReturnDataExists()
			{
			return (!(string.IsNullOrEmpty(dpeLoc.Value) && string.IsNullOrEmpty(dpeAddress.Value)));
			}

		/// <summary>
		/// Copies the support-agency values from the event args through UpdateFromApp. Fields not
		/// named here, such as the helo 10_19 and 10_96 times, keep their values.
		/// </summary>
		public void UpdateRunSupportAgencyFromEvent(RunSupportAgenciesUpdatedEventArgs e)
			{
			dpMabasAlarmNo.UpdateFromApp(e.mabasAlarmNo);
			dpMabasBox.UpdateFromApp(e.mabasBox);
			dpRadioOperator.UpdateFromApp(e.radioOperator);

			dpFire10_74.UpdateFromApp(e.fireOut);

			dpMutualAidTo.UpdateFromApp(e.mutualAidTo);
			dpMutualAidRecvd1.UpdateFromApp(e.mutualAid1);
			dpMutualAidRecvd2.UpdateFromApp(e.mutualAid2);
			dpMutualAidRecvd3.UpdateFromApp(e.mutualAid3);
			dpMutualAidRecvd4.UpdateFromApp(e.mutualAid4);
			dpMutualAidRecvd5.UpdateFromApp(e.mutualAid5);
			dpMutualAidRecvd6.UpdateFromApp(e.mutualAid6);

			dpPoliceName.UpdateFromApp(e.police);
			dpPolice10_8.UpdateFromApp(e.police1);
			dpPolice10_23.UpdateFromApp(e.police2);

			dpCountyName.UpdateFromApp(e.county);
			dpCounty10_8.UpdateFromApp(e.county1);
			dpCounty10_23.UpdateFromApp(e.county2);

			dpStateName.UpdateFromApp(e.state);
			dpState10_8.UpdateFromApp(e.state1);
			dpState10_23.UpdateFromApp(e.state2);

			dpElectricCompanyName.UpdateFromApp(e.elec);
			dpElectricCompany10_8.UpdateFromApp(e.elec1);
			dpElectricCompany10_23.UpdateFromApp(e.elec2);

			dpGasCompanyName.UpdateFromApp(e.gas);
			dpGasCompany10_8.UpdateFromApp(e.gas1);
			dpGasCompany10_23.UpdateFromApp(e.gas2);

			dpWaterCompanyName.UpdateFromApp(e.water);
			dpWaterCompany10_8.UpdateFromApp(e.water1);
			dpWaterCompany10_23.UpdateFromApp(e.water2);

			dpOtherCompanyName.UpdateFromApp(e.other);
			dpOtherCompany10_8.UpdateFromApp(e.other1);
			dpOtherCompany10_23.UpdateFromApp(e.other2);

			dpChaplainName.UpdateFromApp(e.chaplain);
			dpChaplain10_8.UpdateFromApp(e.chaplain1);
			dpChaplain10_23.UpdateFromApp(e.chaplain2);

			dpHelo1Name.UpdateFromApp(e.helo1);
			dpHelo110_8.UpdateFromApp(e.helo11);
			dpHelo110_23.UpdateFromApp(e.helo12);
			dpHelo2Name.UpdateFromApp(e.helo2);
			dpHelo210_8.UpdateFromApp(e.helo21);
			dpHelo210_23.UpdateFromApp(e.helo22);
			}

		/// <summary>
		/// May post a developer message, then stores the closed flag and disposition and saves at
		/// once through ProcessUpdates. Finally it refreshes a separate linked list and sends a run
		/// notice to each linked department. Each notice carries that department's run-type tags
		/// plus its vehicle and crew tags.
		/// </summary>
		public void MarkIncidentClosed(bool isClosed, string dispositionText)
			{
			// Used only in the message wording.
			string state = "closed";
			if (!isClosed)
				state = "opened";
			// Site parameter for department 0, with default "true".
			if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "DevMsgForIncidentClosed", "true")[0]))
				{
				// The location name is used when present, otherwise the call address.
				string message = dpRunNumber.Value +
					" at " + (string.IsNullOrEmpty(dpLocationName.Value) ? dpCallAddress.Value : dpLocationName.Value) +
					" marked as " + state + " at " + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + " by " + Environment.MachineName;
				if (!string.IsNullOrEmpty(dispositionText))
					{
					message += Environment.NewLine + dispositionText;
					}
				DeveloperMessage.Create(Environment.UserName, fdNum, message);
				}
			dpIncidentClosed.UpdateFromApp(isClosed);

			// A null disposition is stored as an empty string.
			dpDisposition.UpdateFromApp(string.IsNullOrEmpty(dispositionText) ? "" : dispositionText);

			// The save comes before the notices. For users below dispatcher level ProcessUpdates
			// returns without saving, but the notices are still sent.
			this.ProcessUpdates();

			// A local list leaves this.LinkedRunList as it was.
			List<LinkedRunInfo> incidents = LinkedRunInfo.GetNewList();
			LinkedRunInfo.UpdateLinkedCallInfo(incidents, this.DispatchLocation, fdNum, EventNumber, dpRunNumber.Value, dpDispatchTime.Value);
			foreach (LinkedRunInfo lri in incidents)
				{
				// Tags are built per linked department, using that department's agency id.
				List<string> runTags = AzureConnector.CreateTagList(SiteParameters.GetAgencyId(lri.fdNum), dpRunType.Value);
				runTags.AddRange(GetAllVehicleAndCrewContactTags(lri.fdNum));

				IncidentNotificationMessage.GenerateMessagesForRun(lri.fdNum, lri.runNumber, this, runTags, false, false, false, false, dispositionText);
				}

			}


		/// <summary>
		/// Returns an age label at the run date: years from 2 upward, else months from 2, else
		/// weeks from 2, else days. A birth 40 days before the run gives " (5 wks)" and 10 days
		/// gives " (10 days)". Unparseable or MinValue dates give "", future births "Not born" and
		/// same-day births "Born today". All counted labels start with a space.
		/// </summary>
		public static string ComputeAge1(string birthDate, DateTime runDate)
			{
			// The time of day is dropped so the run date compares as a whole day; birthDt keeps
			// whatever time its string carried.
			runDate = runDate.Date;
			DateTime birthDt;
			if (!DateTime.TryParse(birthDate, out birthDt))
				return "";
			if (birthDt > runDate.Date)
				return "Not born";
			else if (birthDt == DateTime.MinValue)
				return "";
			else if (birthDt == runDate.Date)
				return "Born today";

			int age = runDate.Year - birthDt.Year;
			// Lowers the year count by one when the birthday has not yet come by the run date.
			if (runDate.Month < birthDt.Month || (runDate.Month == birthDt.Month && runDate.Day < birthDt.Day))
				age--;
			if (age >= 2)
				return " (" + age.ToString() + " yrs)";

			age = 0;
			DateTime ageDt = birthDt;
			// Counts whole months that end strictly before the run date; a month landing exactly
			// on the run date is not counted.
			while (ageDt < runDate)
				{
				ageDt = ageDt.AddMonths(1);
				if (ageDt < runDate)
					age++;
				}
			if (age >= 2)
				return " (" + age.ToString() + " mths)";

			age = 0;
			ageDt = birthDt;
			while (ageDt < runDate)
				{
				// Counts weeks by the same strict rule as months.
				ageDt = ageDt.AddDays(7);
				if (ageDt < runDate)
					age++;
				}
			if (age >= 2)
				return " (" + age.ToString() + " wks)";
			TimeSpan ageSpan = runDate - birthDt;
			return " (" + ageSpan.Days.ToString() + " days)";
			}

		/// <summary>
		/// Keeps only the digits and splits them from the right: the last four are the line, the
		/// three before are the exchange and the three before that the area code. Extra leading
		/// digits are dropped and missing parts come back empty. "12 34 56 78 90" gives "123",
		/// "456", "7890", and "1234567" gives "", "123", "4567".
		/// </summary>
		public static List<string> ParsePhoneData(string phone)
			{
			List<string> phoneList = new List<string> { "", "", "" };
			// A null phone throws here.
			char[] chrArrSrc = phone.ToCharArray(0, phone.Length);
			string strDest = "";
			foreach (char c in chrArrSrc)
				{
				if (Char.IsDigit(c))
					strDest += c.ToString();
				}
			// Padding with ten spaces keeps the fixed Substring calls in range for short inputs;
			// Trim removes the leftover blanks.
			strDest = Reverse(strDest) + "          ";
			phoneList[0] = Reverse(strDest.Substring(7, 3)).Trim();
			phoneList[1] = Reverse(strDest.Substring(4, 3)).Trim();
			phoneList[2] = Reverse(strDest.Substring(0, 4)).Trim();
			return phoneList;
			}

		/// <summary>
		/// ParsePhoneData uses this to count digits from the right; it builds the result one
		/// character at a time.
		/// </summary>
		public static string Reverse(string input)
			{
			int i = input.Length - 1;
			string returnVal = "";
			while (i >= 0)
				returnVal += input[i--].ToString();
			return returnVal;
			}

		/// <summary>
		/// "1234567890" gives "(123)456-7890" and "1234567" gives "123-4567". The dash is added
		/// only when something precedes it, so four digits come back alone and no digits give "".
		/// </summary>
		public static string BuildFormattedPhoneNumber(string phone)
			{
			List<string> phoneList = ParsePhoneData(phone);
			string result = "";
			if (!string.IsNullOrEmpty(phoneList[0]))
				result += "(" + phoneList[0] + ")";
			result += phoneList[1];
			if (!string.IsNullOrEmpty(result))
				result += "-";
			result += phoneList[2];
			return result;
			}

		/// <summary>
		/// Forms "Last, First MI" and leaves out separators next to missing parts. ("Doe","Jo","Q")
		/// gives "Doe, Jo Q", ("Doe","","Q") gives "Doe Q", and all empty gives "".
		/// </summary>
		public static string BuildPatientName(string last, string first, string mi)
			{
			string patientName = last;
			if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(patientName))
				patientName += ", ";
			patientName += first;
			if (!string.IsNullOrEmpty(patientName))
				patientName += " ";
			patientName += mi;
			return patientName.Trim();
			}

		/// <summary>
		/// Upper-cases before the lookup, so "trauma" and "Trauma" both match; a null run type
		/// throws.
		/// </summary>
		public static bool RunTypeUsesReactRecord(string runType)
			{
			return reactTypes.Contains(runType.ToUpper());
			}

		/// <summary>
		/// Gives the same answer as RunTypeUsesReactRecord for every input.
		/// </summary>
		public static bool RunTypeWarnsIncompleteReactRecord(string runType)
		{
		return reactTypes.Contains(runType.ToUpper());
		}


		/// <summary>
		/// Callers get the shared list itself, so adding to it changes what both tests above
		/// accept.
		/// </summary>
		public static List<string> GetReactCallTypes()
			{
			return reactTypes;
			}

		#region Patients
		/// <summary>
		/// Returns null without a query when EventNumber is 0 or below, as for a run not yet
		/// created. Otherwise it runs GetPatientInfo for that event in the department's database.
		/// </summary>
		public static DataSet GetPatientInfoDataSet(int fdNum, int EventNumber)
			{
			if (EventNumber <= 0)
				return null;
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				string storedProc = "GetPatientInfo";
				DbCommand cmd = sqlData.sa.sqlDB.GetStoredProcCommand(storedProc);
				sqlData.sa.sqlDB.AddInParameter(cmd, "EventIdx", DbType.Int32, EventNumber);
				return sqlData.ExecuteDataSet(cmd, storedProc);
				}
			}

		/// <summary>
		/// Skips a patient with neither first nor last name. If PatientExists finds the same first
		/// name, last name and birth text on this run, it shows a message instead of inserting.
		/// Otherwise it inserts through AddPatientInfo. The cache is not refreshed, so
		/// GetPatientCount misses the new row until LoadPatients runs.
		/// </summary>
		public void AddPatient(PatientInfo pInfo)
			{
			if (string.IsNullOrEmpty(pInfo.FirstName) && String.IsNullOrEmpty(pInfo.LastName))
				return;
			if (PatientExists(pInfo.FirstName, pInfo.LastName, pInfo.Birth))
				{
				string pName = pInfo.LastName + ", " + pInfo.FirstName + "  " + pInfo.Birth;
				TopMostMessageBox.Show("Patient (" + pName + ") already exists in the data set for this run.");
				return;
				}

			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				string storedProc = "AddPatientInfo";
				DbCommand cmd = sqlData.sa.sqlDB.GetStoredProcCommand(storedProc);
				// Keyed by EventNumber, which is 0 until the run has been created.
				sqlData.sa.sqlDB.AddInParameter(cmd, "eventIdx", DbType.Int32, EventNumber);
				sqlData.sa.sqlDB.AddInParameter(cmd, "firstName", DbType.String, pInfo.FirstName);
				sqlData.sa.sqlDB.AddInParameter(cmd, "MI", DbType.String, pInfo.MiddleInitial);
				sqlData.sa.sqlDB.AddInParameter(cmd, "lastName", DbType.String, pInfo.LastName);
				sqlData.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, pInfo.Address);
				sqlData.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, pInfo.City);
				sqlData.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, pInfo.State);
				sqlData.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, pInfo.Zip);
				sqlData.sa.sqlDB.AddInParameter(cmd, "birth", DbType.String, pInfo.Birth);
				sqlData.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, pInfo.Phone);

				// 2012/07/18 - New fields for react
				sqlData.sa.sqlDB.AddInParameter(cmd, "vehicle", DbType.String, pInfo.Vehicle);
				sqlData.sa.sqlDB.AddInParameter(cmd, "needsReview", DbType.Boolean, pInfo.dataNeedsReview);
				sqlData.sa.sqlDB.AddInParameter(cmd, "diagnosis", DbType.String, pInfo.diagnosis);
				sqlData.sa.sqlDB.AddInParameter(cmd, "issues", DbType.String, pInfo.issues);
				sqlData.sa.sqlDB.AddInParameter(cmd, "Acceptance", DbType.String, pInfo.Acceptance);
				sqlData.sa.sqlDB.AddInParameter(cmd, "ptSubType", DbType.String, pInfo.patientSubType);
				sqlData.sa.sqlDB.AddInParameter(cmd, "ptType", DbType.Int32, pInfo.patientType);
				sqlData.sa.sqlDB.AddInParameter(cmd, "recPhysician", DbType.String, pInfo.receivingPhysician);
				sqlData.sa.sqlDB.AddInParameter(cmd, "recUnit", DbType.String, pInfo.receivingUnit);
				sqlData.sa.sqlDB.AddInParameter(cmd, "refFacility", DbType.String, pInfo.referringFacility);
				sqlData.sa.sqlDB.AddInParameter(cmd, "facNum", DbType.String, pInfo.facNum);
				sqlData.sa.sqlDB.AddInParameter(cmd, "refPhysician", DbType.String, pInfo.referringPhysician);
				sqlData.sa.sqlDB.AddInParameter(cmd, "transportTeam", DbType.String, pInfo.transportTeam);
				sqlData.sa.sqlDB.AddInParameter(cmd, "TransportType", DbType.Int32, pInfo.transportType);
				// We need this for the tables on the back end - not always necessary, but we need it.
				sqlData.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());

				sqlData.ExecuteNonQuery(cmd, storedProc);
				}
			}

		/// <summary>
		/// Reloads patients from the database, then compares exact, case-sensitive values against
		/// the trimmed FirstName, LastName and Birth columns. The inputs themselves are not
		/// trimmed.
		/// </summary>
		private bool PatientExists(string firstName, string lastName, string dob)
			{
			LoadPatients();
			if (patientsForThisRun == null || patientsForThisRun.Tables.Count == 0)
				return false;
			foreach (DataRow row in patientsForThisRun.Tables[0].Rows)
				{
				if (firstName == row["FirstName"].ToString().Trim() && lastName == row["LastName"].ToString().Trim() && dob == row["Birth"].ToString().Trim())
					{
					return true;
					}
				}
			return false;
			}

		/// <summary>
		/// Sends the same fields as AddPatient, keyed by recIdx instead of the event. No duplicate
		/// check or cache refresh happens here.
		/// </summary>
		public void UpdatePatient(int recIdx, PatientInfo pInfo)
			{
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				string storedProc = "UpdatePatientInfo";
				DbCommand cmd = sqlData.sa.sqlDB.GetStoredProcCommand(storedProc);
				sqlData.sa.sqlDB.AddInParameter(cmd, "recIdx", DbType.Int32, recIdx);
				sqlData.sa.sqlDB.AddInParameter(cmd, "firstName", DbType.String, pInfo.FirstName);
				sqlData.sa.sqlDB.AddInParameter(cmd, "MI", DbType.String, pInfo.MiddleInitial);
				sqlData.sa.sqlDB.AddInParameter(cmd, "lastName", DbType.String, pInfo.LastName);
				sqlData.sa.sqlDB.AddInParameter(cmd, "address", DbType.String, pInfo.Address);
				sqlData.sa.sqlDB.AddInParameter(cmd, "city", DbType.String, pInfo.City);
				sqlData.sa.sqlDB.AddInParameter(cmd, "state", DbType.String, pInfo.State);
				sqlData.sa.sqlDB.AddInParameter(cmd, "zip", DbType.String, pInfo.Zip);
				sqlData.sa.sqlDB.AddInParameter(cmd, "birth", DbType.String, pInfo.Birth);
				sqlData.sa.sqlDB.AddInParameter(cmd, "phone", DbType.String, pInfo.Phone);

				// 2012/07/18 - Additions for new react database schema feature.
				sqlData.sa.sqlDB.AddInParameter(cmd, "vehicle", DbType.String, pInfo.Vehicle);
				sqlData.sa.sqlDB.AddInParameter(cmd, "needsReview", DbType.Boolean, pInfo.dataNeedsReview);
				sqlData.sa.sqlDB.AddInParameter(cmd, "diagnosis", DbType.String, pInfo.diagnosis);
				sqlData.sa.sqlDB.AddInParameter(cmd, "issues", DbType.String, pInfo.issues);
				sqlData.sa.sqlDB.AddInParameter(cmd, "Acceptance", DbType.String, pInfo.Acceptance);
				sqlData.sa.sqlDB.AddInParameter(cmd, "ptSubType", DbType.String, pInfo.patientSubType);
				sqlData.sa.sqlDB.AddInParameter(cmd, "ptType", DbType.Int32, pInfo.patientType);
				sqlData.sa.sqlDB.AddInParameter(cmd, "recPhysician", DbType.String, pInfo.receivingPhysician);
				sqlData.sa.sqlDB.AddInParameter(cmd, "recUnit", DbType.String, pInfo.receivingUnit);
				sqlData.sa.sqlDB.AddInParameter(cmd, "refFacility", DbType.String, pInfo.referringFacility);
				sqlData.sa.sqlDB.AddInParameter(cmd, "facNum", DbType.String, pInfo.facNum);
				sqlData.sa.sqlDB.AddInParameter(cmd, "refPhysician", DbType.String, pInfo.referringPhysician);
				sqlData.sa.sqlDB.AddInParameter(cmd, "transportTeam", DbType.String, pInfo.transportTeam);
				sqlData.sa.sqlDB.AddInParameter(cmd, "TransportType", DbType.Int32, pInfo.transportType);
				// We need this for the tables on the back end - not always necessary, but we need it.
				sqlData.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());

				sqlData.ExecuteNonQuery(cmd, storedProc);
				}
			}

		/// <summary>
		/// Deletes by record index; the cached patient set keeps the row until the next
		/// LoadPatients.
		/// </summary>
		public void DeletePatient(int ptRecIdx)
			{
			using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				string storedProc = "DeletePatientInfo";
				DbCommand cmd = sqlData.sa.sqlDB.GetStoredProcCommand(storedProc);
				sqlData.sa.sqlDB.AddInParameter(cmd, "ptRecIdx", DbType.Int32, ptRecIdx);
				// We need this for the tables on the back end - not always necessary, but we need it.
				sqlData.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, Identity.GetComputerIdent());

				sqlData.ExecuteNonQuery(cmd, storedProc);
				}
			}

		#endregion /Patients

		/// <summary>
		/// True if any vehicle's type is exactly "Trauma" or its name starts with "trauma" in any
		/// letter case. False when vehicles are not loaded.
		/// </summary>
		public bool HasTraumaVehicle()
			{
			List<VehicleOnRun> vehicles = GetListOfVehiclesOnRun();
			foreach (VehicleOnRun vor in vehicles)
				{
				if (vor.vehicleType == "Trauma")
					return true;
				if (vor.vehicleName.ToLower().StartsWith("trauma"))
					return true;
				}
			return false;
			}

		/// <summary>
		/// Joins the trimmed Comment value of every returned row, one per line, then trims the
		/// result so no trailing newline remains. Returns an empty string when there are no rows.
		/// </summary>
		public string ReadComments()
			{
			StringBuilder sb = new StringBuilder();
			using (SqlDataThread sda = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
				{
				DataSet ds = sda.ReadComments(EventNumber);
				if (UtilityDataFunctions.SystemData.HasAnyRows(ds, 0))
					{
					foreach (string comm in ds.Tables[0].AsEnumerable().Select(dr => dr["Comment"].ToString().Trim()))
						sb.AppendLine(comm);
					}
				if (ds != null)
					ds.Dispose();
				}
			return sb.ToString().Trim();
			}
		}
	}
