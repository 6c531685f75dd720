/*
 * Carries one run, as read from the database, to event handlers, together with the department
 * number, the event number and the moment of reading; the caller supplies all three rather than
 * taking them from the row or the clock. All work happens in the constructor, which copies each
 * column into a public field. Nothing is recomputed later, so the object shows the row exactly as
 * it was at timeDataWasRead.
 */
using System;
using System.Data;

namespace WELRITRO.Common
{
	/// <summary>
	/// One run's data as read back from the database (a row of GetEventInformation). The fields
	/// are filled from the row with the same columns and defaults DispatchRun uses when it loads
	/// a run: text defaults to "", except the call type, which defaults to "Med"; times default to
	/// DateTime.MinValue, except the call time, which defaults to now; flags default to false, but
	/// the paging method and the closed flag are read as they are.
	/// </summary>
	public class DispatchRunUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// fdNum and eventNumber identify the run and come from the caller, not from the row.
		/// </summary>
		public int fdNum;
		public int eventNumber;
		/// <summary>
		/// Stamped by the caller, so two copies of the same run can be ordered by when each was
		/// read.
		/// </summary>
		public DateTime timeDataWasRead;

		public string locationName;
		public string callAddress;
		public string zip;
		public string city;
		public string state;
		public string runTypeAbbreviation;
		public DateTime callTime;

		public bool station1;
		public bool station2;
		public bool station3;
		public bool call911;
		public string nature;
		public string comment;
		public string radioOperator;
		public string recvdBy;
		public MessageSendType PageMethod;
		public bool IncidentClosed;
		public string Disposition;
		public string agencyRunNumber;

		public DateTime fire10_74;

		public string mutualAidTo;
		public string mutualAidRecvd1;
		public string mutualAidRecvd2;
		public string mutualAidRecvd3;
		public string mutualAidRecvd4;
		public string mutualAidRecvd5;
		public string mutualAidRecvd6;

		public string mabasBox;
		public string mabasAlarmNo;
		public string knoxBoxLoc;
		public string callbackNum;
		public string keyHolder;
		public string newsPaperDescription;
		/// <summary>
		/// runNumber and agencyRunNumber come from separate columns and are kept apart.
		/// </summary>
		public string runNumber;
		public string notificationMethod;

		public string eLoc;
		public string eAddress;
		public string eCity;
		public string eState;
		public string eZip;
		public string ePhone;

		public string elecCoName;
		public DateTime elec10_8;
		public DateTime elec10_23;
		public string gasCoName;
		public DateTime gas10_8;
		public DateTime gas10_23;
		public string waterCoName;
		public DateTime water10_8;
		public DateTime water10_23;
		public string otherCoName;
		public DateTime otherCo10_8;
		public DateTime otherCo10_23;
		public string chaplainName;
		public DateTime chaplain10_8;
		public DateTime chaplain10_23;
		public string policeName;
		public DateTime police10_8;
		public DateTime police10_23;
		public string countyName;
		public string stateName;
		public DateTime winn10_8;
		public DateTime winn10_23;
		public DateTime state10_8;
		public DateTime state10_23;

		public string helo1Name;
		public string helo2Name;
		public DateTime helo1108;
		public DateTime helo11023;
		public DateTime helo11019;
		public DateTime helo11096;
		public DateTime helo2108;
		public DateTime helo21023;
		public DateTime helo21019;
		public DateTime helo21096;

		public DateTime DispatchTime;

		/// <summary>
		/// Every column named here must exist in row.Table, since the DataRow indexer throws for an
		/// unknown name. Several fields read columns with other names, such as callAddress from
		/// address, runTypeAbbreviation from callType, callTime from runTime and
		/// newsPaperDescription from NewsPaperDesc.
		/// </summary>
		public DispatchRunUpdateEventArgs(int fdNum, int eventNumber, DataRow row, DateTime timeDataWasRead)
		{
			this.fdNum = fdNum;
			this.eventNumber = eventNumber;
			this.timeDataWasRead = timeDataWasRead;

			locationName = TestObjects.TestStringData(row["LocationName"], "");
			callAddress = TestObjects.TestStringData(row["address"], "");
			zip = TestObjects.TestStringData(row["zip"], "");
			city = TestObjects.TestStringData(row["City"], "");
			state = TestObjects.TestStringData(row["State"], "");
			runTypeAbbreviation = TestObjects.TestStringData(row["callType"], "Med");
			// A run with no runTime gets the time of construction, so it cannot be told apart from
			// a run called at that moment.
			callTime = TestObjects.TestDateTimeData(row["runTime"], DateTime.Now);

			station1 = TestObjects.TestBoolData(row["station1"], false);
			station2 = TestObjects.TestBoolData(row["station2"], false);
			station3 = TestObjects.TestBoolData(row["station3"], false);
			call911 = TestObjects.TestBoolData(row["call911"], false);
			nature = TestObjects.TestStringData(row["nature"], "");
			comment = TestObjects.TestStringData(row["comment"], "");
			radioOperator = TestObjects.TestStringData(row["radioOperator"], "");
			recvdBy = TestObjects.TestStringData(row["recvdBy"], "");

			// This is an unboxing cast: the cell must hold a boxed value of the enum's underlying
			// integer type, so DBNull or another numeric type throws InvalidCastException.
			PageMethod = (MessageSendType)row["PageMethod"];
			// Unboxed to bool with no default, so a DBNull in IncidentClosed throws
			// InvalidCastException.
			IncidentClosed = (bool)row["IncidentClosed"];
			Disposition = TestObjects.TestStringData(row["Disposition"], "");
			agencyRunNumber = TestObjects.TestStringData(row["agencyRunNumber"], "");

			fire10_74 = TestObjects.TestDateTimeData(row["fire10_74"], DateTime.MinValue);

			// There are seven mutual aid slots, one outgoing and six received; unused slots read
			// as empty strings.
			mutualAidTo = TestObjects.TestStringData(row["mutualAidTo"], "");
			mutualAidRecvd1 = TestObjects.TestStringData(row["mutualAidRecvd1"], "");
			mutualAidRecvd2 = TestObjects.TestStringData(row["mutualAidRecvd2"], "");
			mutualAidRecvd3 = TestObjects.TestStringData(row["mutualAidRecvd3"], "");
			mutualAidRecvd4 = TestObjects.TestStringData(row["mutualAidRecvd4"], "");
			mutualAidRecvd5 = TestObjects.TestStringData(row["mutualAidRecvd5"], "");
			mutualAidRecvd6 = TestObjects.TestStringData(row["mutualAidRecvd6"], "");

			// These text fields are copied here without any check on format or length, so a
			// callback number or key holder name keeps whatever the row holds.
			mabasBox = TestObjects.TestStringData(row["mabasBox"], "");
			mabasAlarmNo = TestObjects.TestStringData(row["mabasAlarmNo"], "");
			knoxBoxLoc = TestObjects.TestStringData(row["KnoxBoxLoc"], "");
			callbackNum = TestObjects.TestStringData(row["CallbackNum"], "");
			keyHolder = TestObjects.TestStringData(row["KeyHolder"], "");
			newsPaperDescription = TestObjects.TestStringData(row["NewsPaperDesc"], "");
			runNumber = TestObjects.TestStringData(row["runNumber"], "");
			notificationMethod = TestObjects.TestStringData(row["notificationMethod"], "");

			// The e-prefixed fields mirror the location, address, city, state and zip fields of
			// the call, plus a phone, and are read with the same empty default.
			eLoc = TestObjects.TestStringData(row["eLoc"], "");
			eAddress = TestObjects.TestStringData(row["eAddress"], "");
			eCity = TestObjects.TestStringData(row["eCity"], "");
			eState = TestObjects.TestStringData(row["eState"], "");
			eZip = TestObjects.TestStringData(row["eZip"], "");
			ePhone = TestObjects.TestStringData(row["ePhone"], "");

			// elec, gas, water, otherCo, chaplain and police each pair a name with two times. An
			// unset time stays DateTime.MinValue, so comparing against MinValue tells a recorded
			// time from a missing one.
			elecCoName = TestObjects.TestStringData(row["elecCoName"], "");
			elec10_8 = TestObjects.TestDateTimeData(row["elec10_8"], DateTime.MinValue);
			elec10_23 = TestObjects.TestDateTimeData(row["elec10_23"], DateTime.MinValue);
			gasCoName = TestObjects.TestStringData(row["gasCoName"], "");
			gas10_8 = TestObjects.TestDateTimeData(row["gas10_8"], DateTime.MinValue);
			gas10_23 = TestObjects.TestDateTimeData(row["gas10_23"], DateTime.MinValue);
			waterCoName = TestObjects.TestStringData(row["waterCoName"], "");
			water10_8 = TestObjects.TestDateTimeData(row["water10_8"], DateTime.MinValue);
			water10_23 = TestObjects.TestDateTimeData(row["water10_23"], DateTime.MinValue);
			otherCoName = TestObjects.TestStringData(row["otherCoName"], "");
			otherCo10_8 = TestObjects.TestDateTimeData(row["otherCo10_8"], DateTime.MinValue);
			otherCo10_23 = TestObjects.TestDateTimeData(row["otherCo10_23"], DateTime.MinValue);
			chaplainName = TestObjects.TestStringData(row["ChaplainName"], "");
			chaplain10_8 = TestObjects.TestDateTimeData(row["chaplain10_8"], DateTime.MinValue);
			chaplain10_23 = TestObjects.TestDateTimeData(row["chaplain10_23"], DateTime.MinValue);
			policeName = TestObjects.TestStringData(row["policeName"], "");
			police10_8 = TestObjects.TestDateTimeData(row["police10_8"], DateTime.MinValue);
			police10_23 = TestObjects.TestDateTimeData(row["police10_23"], DateTime.MinValue);
			// countyName and stateName have no times of their own; the winn and state time pairs
			// follow them.
			countyName = TestObjects.TestStringData(row["countyName"], "");
			stateName = TestObjects.TestStringData(row["stateName"], "");
			winn10_8 = TestObjects.TestDateTimeData(row["winn10_8"], DateTime.MinValue);
			winn10_23 = TestObjects.TestDateTimeData(row["winn10_23"], DateTime.MinValue);
			state10_8 = TestObjects.TestDateTimeData(row["state10_8"], DateTime.MinValue);
			state10_23 = TestObjects.TestDateTimeData(row["state10_23"], DateTime.MinValue);

			helo1Name = TestObjects.TestStringData(row["helo1Name"], "");
			helo2Name = TestObjects.TestStringData(row["helo2Name"], "");
			// The helo fields drop the underscore of their columns: helo1108 reads helo110_8 and
			// helo21023 reads helo210_23, and the same holds for the _19 and _96 pairs.
			helo1108 = TestObjects.TestDateTimeData(row["helo110_8"], DateTime.MinValue);
			helo11023 = TestObjects.TestDateTimeData(row["helo110_23"], DateTime.MinValue);
			helo11019 = TestObjects.TestDateTimeData(row["helo110_19"], DateTime.MinValue);
			helo11096 = TestObjects.TestDateTimeData(row["helo110_96"], DateTime.MinValue);
			helo2108 = TestObjects.TestDateTimeData(row["helo210_8"], DateTime.MinValue);
			helo21023 = TestObjects.TestDateTimeData(row["helo210_23"], DateTime.MinValue);
			helo21019 = TestObjects.TestDateTimeData(row["helo210_19"], DateTime.MinValue);
			helo21096 = TestObjects.TestDateTimeData(row["helo210_96"], DateTime.MinValue);

			// A null dispatch time stays MinValue and is not replaced by the call time.
			DispatchTime = TestObjects.TestDateTimeData(row["DispatchTime"], DateTime.MinValue);
		}
	}
}
