/*
 * Holds one scheduled run: a pickup address, a destination address, a date window, a time of day,
 * a run-once flag, weekday flags, a reason, patient details and a few numeric fields. Three
 * constructors fill it in, and each instance stands alone with no shared state. The first sets
 * defaults for a new schedule. The second reads a DataRow, either copying it directly or swapping
 * its From and To sides to build a return run. The third takes every value as an argument.
 */
using System;
using System.Data;

namespace WELRITRO.BL.Data
{
    public class ScheduledRunData
    {
        /// <summary>
        /// Stays 0 when the DataRow constructor gets an Added row or builds a return run, so the
        /// result then carries no key from the source row.
        /// </summary>
        public int idx { get; set; }
        public string LocationOrName { get; set; }
        public string StreetAddress { get; set; }
        public string AptSuite { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Notation { get; set; }
        public string ToLocationOrName { get; set; }
        public string ToStreetAddress { get; set; }
        public string ToAptSuite { get; set; }
        public string ToCity { get; set; }
        public string ToState { get; set; }
        public string ToZip { get; set; }
        public string ToPhone { get; set; }
        public string ToNotation { get; set; }
        /// <summary>
        /// The DataRow constructor falls back to DateTime.Now, with its time part, when StartDate
        /// or EndDate is DBNull. The int constructor instead uses midnight values.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan TimeOfDay { get; set; }
        public bool RunOnce { get; set; }
        /// <summary>
        /// Each weekday flag is read from its own non-nullable bool column. No check here ties
        /// these flags to RunOnce.
        /// </summary>
        public bool Sun { get; set; }
        public bool Mon { get; set; }
        public bool Tue { get; set; }
        public bool Wed { get; set; }
        public bool Thu { get; set; }
        public bool Fri { get; set; }
        public bool Sat { get; set; }
        public string Reason { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientMI { get; set; }
        public string PatientLastName { get; set; }
        public string PatientAddress { get; set; }
        public string PatientCity { get; set; }
        public string PatientState { get; set; }
        public string PatientZip { get; set; }
        public string PatientDOB { get; set; }
        public string PatientPhone { get; set; }
        public int fdNum { get; set; }
        public bool WillCall { get; set; }
        /// <summary>
        /// Only the DataRow constructor sets this. The long argument constructor has no parameter
        /// for it, so it stays 0 there.
        /// </summary>
        public int DispatchLocation { get; set; }

        // Features for creating Return Run from Schedule run row
        public bool buildReturnRunFromRecord { get; private set; }

        public ScheduledRunData() { }

        /// <summary>
        /// Defaults for a fresh schedule. If called at 15:40, StartDate is today at 00:00, EndDate
        /// is tomorrow at 00:00, and TimeOfDay is 19:00 whatever the current hour. idx stays 0.
        /// </summary>
        public ScheduledRunData(int fdNum)
        {
            this.fdNum = fdNum;
            StartDate = DateTime.Now.Date;
            EndDate = StartDate.AddDays(1);
            TimeOfDay = new TimeSpan(19, 0, 0);
        }

        /// <summary>
        /// Reads columns by name, so a missing column throws ArgumentException. Nullable text
        /// columns left as DBNull leave their property null, not empty. The bool and int columns
        /// are cast directly and will throw on DBNull.
        /// </summary>
        public ScheduledRunData(DataRow dr, bool buildReturnRunFromRecord = false)
        {
            this.buildReturnRunFromRecord = buildReturnRunFromRecord;
            // For rows still in the Added state, or when building a return run, idx is not read.
            if (dr.RowState != DataRowState.Added && !buildReturnRunFromRecord)
            {
                idx = (int)dr["idx"];
            }

            // if the row is being build for Return run, get the FROM address and use it then TO address as Return run's TO address
            if (!buildReturnRunFromRecord)
            {
                // Direct mode: each From column goes to its From property, and each To column goes
                // to its To property.
                if (!(dr["LocationOrName"] is DBNull))
                    LocationOrName = dr["LocationOrName"].ToString();
                if (!(dr["StreetAddress"] is DBNull))
                    StreetAddress = dr["StreetAddress"].ToString();
                if (!(dr["AptSuite"] is DBNull))
                    AptSuite = dr["AptSuite"].ToString();
                if (!(dr["City"] is DBNull))
                    City = dr["City"].ToString();
                if (!(dr["State"] is DBNull))
                    State = dr["State"].ToString();
                if (!(dr["Zip"] is DBNull))
                    Zip = dr["Zip"].ToString();
                if (!(dr["Phone"] is DBNull))
                    Phone = dr["Phone"].ToString();
                if (!(dr["Notation"] is DBNull))
                    Notation = dr["Notation"].ToString();
                if (!(dr["ToLocationOrName"] is DBNull))
                    ToLocationOrName = dr["ToLocationOrName"].ToString();
                if (!(dr["ToStreetAddress"] is DBNull))
                    ToStreetAddress = dr["ToStreetAddress"].ToString();
                if (!(dr["ToAptSuite"] is DBNull))
                    ToAptSuite = dr["ToAptSuite"].ToString();
                if (!(dr["ToCity"] is DBNull))
                    ToCity = dr["ToCity"].ToString();
                if (!(dr["ToState"] is DBNull))
                    ToState = dr["ToState"].ToString();
                if (!(dr["ToZip"] is DBNull))
                    ToZip = dr["ToZip"].ToString();
                if (!(dr["ToPhone"] is DBNull))
                    ToPhone = dr["ToPhone"].ToString();
                if (!(dr["ToNotation"] is DBNull))
                    ToNotation = dr["ToNotation"].ToString();
            }
            else
            {
                // Return mode swaps the two sides. A row with From = A and To = B yields From = B
                // and To = A. Phone and Notation move with their own address.
                if (!(dr["LocationOrName"] is DBNull))
                    ToLocationOrName = dr["LocationOrName"].ToString();
                if (!(dr["StreetAddress"] is DBNull))
                    ToStreetAddress = dr["StreetAddress"].ToString();
                if (!(dr["AptSuite"] is DBNull))
                    ToAptSuite = dr["AptSuite"].ToString();
                if (!(dr["City"] is DBNull))
                    ToCity = dr["City"].ToString();
                if (!(dr["State"] is DBNull))
                    ToState = dr["State"].ToString();
                if (!(dr["Zip"] is DBNull))
                    ToZip = dr["Zip"].ToString();
                if (!(dr["Phone"] is DBNull))
                    ToPhone = dr["Phone"].ToString();
                if (!(dr["Notation"] is DBNull))
                    ToNotation = dr["Notation"].ToString();
                if (!(dr["ToLocationOrName"] is DBNull))
                    LocationOrName = dr["ToLocationOrName"].ToString();
                if (!(dr["ToStreetAddress"] is DBNull))
                    StreetAddress = dr["ToStreetAddress"].ToString();
                if (!(dr["ToAptSuite"] is DBNull))
                    AptSuite = dr["ToAptSuite"].ToString();
                if (!(dr["ToCity"] is DBNull))
                    City = dr["ToCity"].ToString();
                if (!(dr["ToState"] is DBNull))
                    State = dr["ToState"].ToString();
                if (!(dr["ToZip"] is DBNull))
                    Zip = dr["ToZip"].ToString();
                if (!(dr["ToPhone"] is DBNull))
                    Phone = dr["ToPhone"].ToString();
                if (!(dr["ToNotation"] is DBNull))
                    Notation = dr["ToNotation"].ToString();
            }

            // A DBNull StartDate becomes the current date and time, not midnight as in the int
            // constructor.
            if (!(dr["StartDate"] is DBNull))
                StartDate = (DateTime)dr["StartDate"];
            else
                StartDate = DateTime.Now;
            // A DBNull EndDate also becomes the current moment. That gives a window ending now.
            if (!(dr["EndDate"] is DBNull))
                EndDate = (DateTime)dr["EndDate"];
            else
                EndDate = DateTime.Now;
            // Goes through the value's string form, so the column can hold a TimeSpan or parseable
            // text such as "07:30:00". Text that does not parse throws FormatException. DBNull
            // gives the current hour on the hour, so at 14:37 it gives 14:00:00.
            if (!(dr["TimeOfDay"] is DBNull))
                TimeOfDay = TimeSpan.Parse(dr["TimeOfDay"].ToString());
            else
                TimeOfDay = new TimeSpan(DateTime.Now.Hour, 0, 0);

            // These casts have no DBNull check. A null in RunOnce or in any weekday column throws
            // InvalidCastException.
            RunOnce = (bool)dr["RunOnce"];
            Sun = (bool)dr["Sun"];
            Mon = (bool)dr["Mon"];
            Tue = (bool)dr["Tue"];
            Wed = (bool)dr["Wed"];
            Thu = (bool)dr["Thu"];
            Fri = (bool)dr["Fri"];
            Sat = (bool)dr["Sat"];

            // In return mode the reason gets a prefix, so "Dialysis" becomes "Return: Dialysis". A
            // DBNull reason leaves Reason null in both modes, with no prefix added.
            if (!(dr["Reason"] is DBNull))
            {
                if (!buildReturnRunFromRecord)
                    Reason = dr["Reason"].ToString();
                else
                    Reason = "Return: " + dr["Reason"].ToString();
            }

            // Patient fields are copied unchanged in both modes, so a return run keeps the same
            // patient.
            if (!(dr["PatientFirstName"] is DBNull))
                PatientFirstName = dr["PatientFirstName"].ToString();
            if (!(dr["PatientMI"] is DBNull))
                PatientMI = dr["PatientMI"].ToString();
            if (!(dr["PatientLastName"] is DBNull))
                PatientLastName = dr["PatientLastName"].ToString();
            if (!(dr["PatientAddress"] is DBNull))
                PatientAddress = dr["PatientAddress"].ToString();
            if (!(dr["PatientCity"] is DBNull))
                PatientCity = dr["PatientCity"].ToString();
            if (!(dr["PatientState"] is DBNull))
                PatientState = dr["PatientState"].ToString();
            if (!(dr["PatientZip"] is DBNull))
                PatientZip = dr["PatientZip"].ToString();
            if (!(dr["PatientDOB"] is DBNull))
                PatientDOB = dr["PatientDOB"].ToString();
            if (!(dr["PatientPhone"] is DBNull))
                PatientPhone = dr["PatientPhone"].ToString();
            // fdNum, WillCall and DispatchLocation are cast without a DBNull check, like the flags
            // above.
            fdNum = (int)dr["fdNum"];
            WillCall = (bool)dr["WillCall"];
            DispatchLocation = (int)dr["DispatchLocation"];
        }

        /// <summary>
        /// Sets every property from its matching argument, except DispatchLocation, which stays 0.
        /// TimeOfDay arrives as a string. The patient arguments use the pt prefix but go to the
        /// Patient properties.
        /// </summary>
        public ScheduledRunData(int idx,
                                string LocationOrName,
                                string StreetAddress,
                                string AptSuite,
                                string City,
                                string State,
                                string Zip,
                                string Phone,
                                string Notation,
                                string ToLocationOrName,
                                string ToStreetAddress,
                                string ToAptSuite,
                                string ToCity,
                                string ToState,
                                string ToZip,
                                string ToPhone,
                                string ToNotation,
                                DateTime StartDate,
                                DateTime EndDate,
                                string TimeOfDay,
                                bool RunOnce,
                                bool Sun,
                                bool Mon,
                                bool Tue,
                                bool Wed,
                                bool Thu,
                                bool Fri,
                                bool Sat,
                                string Reason,
                                string ptFirstName,
                                string ptMI,
                                string ptLastName,
                                string ptAddress,
                                string ptCity,
                                string ptState,
                                string ptZip,
                                string ptDOB,
                                string ptPhone,
                                int fdNum,
                                bool WillCall)
        {
            this.idx = idx;
            this.LocationOrName = LocationOrName;
            this.StreetAddress = StreetAddress;
            this.AptSuite = AptSuite;
            this.City = City;
            this.State = State;
            this.Zip = Zip;
            this.Phone = Phone;
            this.Notation = Notation;
            this.ToLocationOrName = ToLocationOrName;
            this.ToStreetAddress = ToStreetAddress;
            this.ToAptSuite = ToAptSuite;
            this.ToCity = ToCity;
            this.ToState = ToState;
            this.ToZip = ToZip;
            this.ToPhone = ToPhone;
            this.ToNotation = ToNotation;
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            // "07:30" parses to 7 hours 30 minutes. A null string throws ArgumentNullException,
            // and a malformed one throws FormatException.
            this.TimeOfDay = TimeSpan.Parse(TimeOfDay);
            this.RunOnce = RunOnce;
            this.Sun = Sun;
            this.Mon = Mon;
            this.Tue = Tue;
            this.Wed = Wed;
            this.Thu = Thu;
            this.Fri = Fri;
            this.Sat = Sat;
            this.Reason = Reason;
            this.PatientFirstName = ptFirstName;
            this.PatientMI = ptMI;
            this.PatientLastName = ptLastName;
            this.PatientAddress = ptAddress;
            this.PatientCity = ptCity;
            this.PatientState = ptState;
            this.PatientZip = ptZip;
            this.PatientDOB = ptDOB;
            this.PatientPhone = ptPhone;
            this.fdNum = fdNum;
            this.WillCall = WillCall;
        }
    }
}
