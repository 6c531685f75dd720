/*
 * Turns one DataRow into a flat patient record whose public fields are read and written directly,
 * with no further logic. Text columns go through TestObjects.TestStringData with an empty-string
 * default and the review flag through TestBoolData with false, while the two integer columns are
 * tested against DBNull by hand. Several columns feed fields of another name, such as needsReview
 * into dataNeedsReview, ptSubType into patientSubType and recUnit into receivingUnit.
 */
using System;
using System.Data;
using WELRITRO.Common;

namespace WELRITRO.BL.Data
{
	/// <summary>
	/// The transport of a REACT patient, as ReactData and PatientInfo store it: 0 is none chosen,
	/// so every real transport is at or above AMBULANCE.
	/// </summary>
	public enum MD_REACT_TRANSPORT_TYPE
	{
		NONE = 0,
		AMBULANCE = 1,
		HELICOPTER = 2
	}

	/// <summary>
	/// One patient of a run, from a row of the GetPatientInfo procedure.
	/// </summary>
	public class PatientInfo
	{
		public string FirstName;
		public string MiddleInitial;
		public string LastName;
		public string Address;
		public string City;
		public string State;
		public string Zip;
		public string Birth;
		public string Phone;
		public string Vehicle;
		public bool dataNeedsReview;
		public string diagnosis;
		public string issues;
		public string Acceptance;
		public string patientSubType;
		public int patientType;
		public string receivingPhysician;
		public string receivingUnit;
		public string referringFacility;
		public string facNum;
		public string referringPhysician;
		public string transportTeam;
		public MD_REACT_TRANSPORT_TYPE transportType;

		/// <summary>
		/// Every column named below must exist in the row's table, because the DataRow indexer
		/// throws for an unknown name, so the query's columns and this list have to change
		/// together.
		/// </summary>
		public PatientInfo(DataRow row)
		{
			FirstName = TestObjects.TestStringData(row["FirstName"], "");
			MiddleInitial = TestObjects.TestStringData(row["MiddleInitial"], "");
			LastName = TestObjects.TestStringData(row["LastName"], "");
			Address = TestObjects.TestStringData(row["Address"], "");
			City = TestObjects.TestStringData(row["City"], "");
			State = TestObjects.TestStringData(row["State"], "");
			Zip = TestObjects.TestStringData(row["Zip"], "");
			Birth = TestObjects.TestStringData(row["Birth"], "");
			Phone = TestObjects.TestStringData(row["Phone"], "");
			Vehicle = TestObjects.TestStringData(row["Vehicle"], "");
			dataNeedsReview = TestObjects.TestBoolData(row["needsReview"], false);
			diagnosis = TestObjects.TestStringData(row["diagnosis"], "");
			issues = TestObjects.TestStringData(row["issues"], "");
			Acceptance = TestObjects.TestStringData(row["Acceptance"], "");
			patientSubType = TestObjects.TestStringData(row["ptSubType"], "");
			// DBNull gives 0; any other value goes through Convert.ToInt32, so the text "2"
			// becomes 2 and non-numeric text throws.
			patientType = row["ptType"] == DBNull.Value ? 0 : Convert.ToInt32(row["ptType"]);
			receivingPhysician = TestObjects.TestStringData(row["recPhysician"], "");
			receivingUnit = TestObjects.TestStringData(row["recUnit"], "");
			referringFacility = TestObjects.TestStringData(row["refFacility"], "");
			facNum = TestObjects.TestStringData(row["facNum"], "");
			referringPhysician = TestObjects.TestStringData(row["refPhysician"], "");
			transportTeam = TestObjects.TestStringData(row["transportTeam"], "");
			// DBNull maps to NONE; other values are cast without a range check, so a stored 3
			// yields an enum value with no name rather than an error.
			transportType = row["TransportType"] == DBNull.Value ? MD_REACT_TRANSPORT_TYPE.NONE : (MD_REACT_TRANSPORT_TYPE)Convert.ToInt32(row["TransportType"]);
		}
	}
}
