/*
 * Carries one set of call details (run number, patient, alarm time, address, reason, type and
 * dispatch location), tagged with fdNum and index, whose values are fixed once the constructor
 * returns.
 */
using System;

namespace WELRITRO.BL.Data.Reports
{
    

    public class MasterCallInfoCrewMembers
    {
        /// <summary>
        /// The private setters mean values can change only inside this class, and only the
        /// constructor assigns them.
        /// </summary>
        public string fdNum { get; private set; }
        public int index { get; private set; }
        public string RunNumber { get; private set; }
        public string PatientName { get; private set; }
        public DateTime ActivityAlarmTime { get; private set; }
        public string ActivityAddress { get; private set; }
        public string ActivityReason { get; private set; }
        public string ActivityType { get; private set; }
        public int DispatchLocation { get; private set; }


        /// <summary>
        /// Code outside this class cannot call this constructor; an instance built through it keeps
        /// null strings, zero ints and DateTime.MinValue.
        /// </summary>
        private MasterCallInfoCrewMembers() { }

        public MasterCallInfoCrewMembers(string fdNum
                                , int index
                                , string RunNumber
                                , string PatientName
                                , DateTime ActivityAlarmTime
                                , string ActivityAddress
                                , string ActivityReason
                                , string ActivityType
                                , int DispatchLocation)
        {
            // Arguments are stored as given, with no null, empty or range checks.
            this.fdNum = fdNum;
            this.index = index;
            this.RunNumber = RunNumber;
            this.PatientName = PatientName;
            this.ActivityAlarmTime = ActivityAlarmTime;
            this.ActivityAddress = ActivityAddress;
            this.ActivityReason = ActivityReason;
            this.ActivityType = ActivityType;
            this.DispatchLocation = DispatchLocation;
        }

    }

}
