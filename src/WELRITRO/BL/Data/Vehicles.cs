/*
 * Caches each department's vehicle list in memory, loaded from one SqlDataThread per entry in
 * SqlDataThread.accessParms, and answers lookups by department index (fdNum) and vehicle name or
 * position. A Vehicles instance must be constructed before the static lookups are used, because
 * the first construction fills the shared cache. A single static lock guards the cache, and the
 * colour and crew setters update both the cached Vehicle and the database. Vehicle orders itself
 * by a derived category and then by name, and Vehicles.Sort uses that ordering inside its own
 * display groups.
 */
using WELRITRO.BL.Data.SqlData;
using System.Collections.Generic;
using System.Data;

namespace WELRITRO.BL.Data
{
    public class Vehicle : System.IComparable<Vehicle>
    {
        public int VehicleIdx { get; private set; }
        public string VehicleType { get; private set; }
        public string VehicleName { get; private set; }
        public bool Attached { get; private set; }
        public bool Active { get; private set; }
        public int ColorStatus { get; private set; }
        public string crewList { get; private set; }
        /// <summary>
        /// Index of the department that owns this vehicle. Load sets it to the loop position, which
        /// is also the index into allDeptVehicles and SqlDataThread.accessParms.
        /// </summary>
        public int fdNum { get; private set; }
        /// <summary>
        /// The numeric values give the sort order used by CompareTo: AMBO (0), then NORMAL (1),
        /// then HELO (2), then EXTRA (3).
        /// </summary>
        private enum VehicleTypeEnum { AMBO = 0, NORMAL = 1, HELO = 2, EXTRA = 3 };
        private Vehicle()
        {
        }
        public Vehicle(int fdNum, int vehicleIdx, string vehType, string vehicleName, bool Attached, bool Active, int colorStatus, string crew)
        {
            this.fdNum = fdNum;
            this.VehicleIdx = vehicleIdx;
            this.VehicleType = vehType;
            this.VehicleName = vehicleName;
            this.Attached = Attached;
            this.Active = Active;
            this.ColorStatus = colorStatus;
            this.crewList = crew;
        }
        public void SetAttachedState(bool attached)
        {
            this.Attached = attached;
        }
        public void SetColorStatus(int newColorStatus)
        {
            this.ColorStatus = newColorStatus;
        }
        public void SetCrewList (string crew)
        {
            this.crewList = crew;
        }
        /// <summary>
        /// Orders by category first, then by name within the same category. For example, an
        /// "Ambulance" named "M1" against an "Engine" named "E1" compares AMBO (0) with NORMAL (1),
        /// so M1 sorts first even though "E1" is alphabetically earlier.
        /// </summary>
        public int CompareTo(Vehicle v)
        {
            VehicleTypeEnum thisVehicletype = GetEnumType(this.VehicleType, this.VehicleName);
            VehicleTypeEnum thatVehicleType = GetEnumType(v.VehicleType, v.VehicleName);
            if (thisVehicletype == thatVehicleType)
                return VehicleName.CompareTo(v.VehicleName);
            else
                return thisVehicletype.CompareTo(thatVehicleType);
        }

        /// <summary>
        /// The "#" name prefix is checked before the type, so a "Helicopter" named "#H1" counts as
        /// EXTRA. The type matches are exact and case-sensitive; any other type, including an empty
        /// one, is NORMAL.
        /// </summary>
        private VehicleTypeEnum GetEnumType(string vehType, string name)
        {
            if (name.StartsWith("#"))
                return VehicleTypeEnum.EXTRA;
            if (vehType == "Ambulance")
                return VehicleTypeEnum.AMBO;
            if (vehType == "Helicopter")
                return VehicleTypeEnum.HELO;

            return VehicleTypeEnum.NORMAL;
        }
    }
    public class Vehicles
    {
        /// <summary>
        /// These fields are static and shared by every Vehicles instance, so the data is loaded
        /// once per process unless RebuildVehicleList forces a reload.
        /// </summary>
        static bool listLoaded = false;
        /// <summary>
        /// The outer index is fdNum. Each inner list holds that department's vehicles in the row
        /// order the query returned.
        /// </summary>
        static List<List<Vehicle>> allDeptVehicles;
        static object lockObject = new object();

        /// <summary>
        /// Requires that a Vehicles instance has loaded the cache and that fdNum is a valid index;
        /// otherwise the indexer throws.
        /// </summary>
        public static int Count(int fdNum)
        {
            lock (lockObject)
            {
                return allDeptVehicles[fdNum].Count;
            }
        }

        /// <summary>
        /// Returns the cached inner list itself. The lock covers only fetching the reference, so
        /// callers that enumerate it are not protected by the lock.
        /// </summary>
        public List<Vehicle> GetAgencyVehicleList(int fdNum)
        {
            lock (lockObject)
            {
                return allDeptVehicles[fdNum];
            }
        }

        /// <summary>
        /// The unlocked check only skips the call; Load repeats the check under the lock.
        /// </summary>
        public Vehicles()
        {
            if (!listLoaded)
                Load();
        }

        /// <summary>
        /// Rebuilds one inner list per entry in SqlDataThread.accessParms, in the same order, so
        /// the list index equals fdNum. Clearing and refilling under the lock means no reader sees
        /// a half-built list; a list handed out before keeps its vehicles. The forceReload flag
        /// bypasses the loaded check.
        /// </summary>
        private void Load(bool forceReload = false)
        {
            lock (lockObject)
            {
                if (listLoaded && !forceReload)
                    return;

                listLoaded = false;
                if (allDeptVehicles == null)
                {
                    allDeptVehicles = new List<List<Vehicle>>();
                }
                else
                {
                    allDeptVehicles.Clear();
                }

                // Starts at -1 so the first increment gives 0. This keeps each vehicle's fdNum
                // equal to its accessParms position.
                int i = -1;
                foreach (ServerAccess s in SqlDataThread.accessParms)
                {
                    i++;
                    List<Vehicle> theseVehicles = new List<Vehicle>();
                    using (SqlDataThread thread = new SqlDataThread(s))
                    {
                        using (DataSet ds = thread.GetVehicleList())
                        {
                            // A null or table-less result still adds an empty list below, which
                            // keeps the later department indexes aligned.
                            if ((ds != null) && (ds.Tables.Count > 0))
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Attached always starts as false because it is not read from
                                    // the row. The direct (int) and (bool) casts require those
                                    // columns to hold exactly those types.
                                    Vehicle v = new Vehicle(i,
                                                            (int)dr["idx"],
                                                            dr["VehicleType"].ToString().Trim(),
                                                            dr["VehicleID"].ToString().Trim(),
                                                            false,
                                                            (bool)dr["Active"],
                                                            (int)dr["ColorStatus"],
                                                            dr["crewList"].ToString().Trim());
                                    theseVehicles.Add(v);
                                }
                            }
                        }
                    }
                    allDeptVehicles.Add(theseVehicles);
                    // Set only after at least one department is added. With an empty accessParms,
                    // listLoaded stays false, so the next constructor tries the load again.
                    listLoaded = true;
                }
            }
        }

        /// <summary>
        /// A negative fdNum returns "" before the lock is taken. pos is not range-checked, so an
        /// out-of-range position throws.
        /// </summary>
        public static string GetVehicleIdAtPosition(int fdNum, int pos)
        {
            if (fdNum < 0)
                return "";
            lock (lockObject)
            {
                return allDeptVehicles[fdNum][pos].VehicleName;
            }
        }

        /// <summary>
        /// Returns true for both "Ambulance" and "Helicopter" types. Only the first vehicle with a
        /// matching name is examined, and an unknown name gives false.
        /// </summary>
        public static bool GetVehicleTypeAmbulance(int fdNum, string vehicle)
        {
            if (fdNum < 0)
                return false;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicle)
                        return (v.VehicleType == "Ambulance" || v.VehicleType == "Helicopter");
            }
            return false;
        }

        public static bool GetVehicleTypeHelicopter(int fdNum, string vehicle)
        {
            if (fdNum < 0)
                return false;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicle)
                        return (v.VehicleType == "Helicopter");
            }
            return false;
        }

        /// <summary>
        /// Reports the Attached flag, which Load sets to false for every vehicle.
        /// </summary>
        public static bool GetAllocated(int fdNum, string vehicle)
        {
            if (fdNum < 0)
                return false;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicle)
                        return v.Attached;
            }
            return false;
        }

        public void RebuildVehicleList()
        {
            Load(true);
        }

        /// <summary>
        /// Looks up by list position, matching GetVehicleIdAtPosition. A negative fdNum gives 0.
        /// </summary>
        public static int GetVehicleColorStatus(int fdNum, int pos)
        {
            if (fdNum < 0)
                return 0;
            lock (lockObject)
            {
                return allDeptVehicles[fdNum][pos].ColorStatus;
            }
        }

        /// <summary>
        /// Returns 0 both for a negative fdNum and for an unknown name, so a caller cannot tell
        /// these apart from a real status of 0.
        /// </summary>
        public static int GetVehicleColorStatus(int fdNum, string vehicle)
        {
            if (fdNum < 0)
                return 0;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicle)
                        return v.ColorStatus;
            }
            return 0;
        }

        public static string GetVehicleCrewList(int fdNum, string vehicle)
        {
            if (fdNum < 0)
                return "";
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicle)
                        return v.crewList;
            }
            return "";
        }

        /// <summary>
        /// Updates only the first vehicle with a matching name. It writes the cache first and then
        /// the database, using the same accessParms entry that Load used for this department, while
        /// the lock is still held; other cache readers wait until the write finishes.
        /// </summary>
        public static void SetVehicleColorStatus(int fdNum, string vehicleID, int colorStatus)
        {
            if (fdNum < 0)
                return;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicleID)
                    {
                        v.SetColorStatus(colorStatus);
                        using (SqlDataThread thread = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
                        {
                            thread.SetVehicleColorStatus(v.VehicleIdx, colorStatus);
                        }
                        return;
                    }
            }
        }

        /// <summary>
        /// Follows the same pattern as SetVehicleColorStatus: first matching name only, cache then
        /// database, all under the lock.
        /// </summary>
        public static void SetVehicleCrewList(int fdNum, string vehicleID, string crewList)
        {
            if (fdNum < 0)
                return;
            lock (lockObject)
            {
                foreach (Vehicle v in allDeptVehicles[fdNum])
                    if (v.VehicleName == vehicleID)
                    {
                        v.SetCrewList(crewList);
                        using (SqlDataThread thread = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
                        {
                            thread.SetVehicleCrewList(v.VehicleIdx, crewList);
                        }
                        return;
                    }
            }
        }

        /// <summary>
        /// Searches the departments in LinkedRunList order. The search name is trimmed, while
        /// stored names were already trimmed by Load. When onlySearchActiveVehicles is set, an
        /// inactive match does not end the search, so an active vehicle with the same name in a
        /// later department can still return true.
        /// </summary>
        public static bool FindVehicleByNameFromAllLinkedDepartments(List<LinkedRunInfo> LinkedRunList, string vehicleNameToFind, bool onlySearchActiveVehicles = false)
        {
            lock (lockObject)
            {
                foreach (LinkedRunInfo i in LinkedRunList)
                {
                    int fd = i.fdNum;
                    foreach (Vehicle v in allDeptVehicles[fd])
                    {
                        if (v.VehicleName == vehicleNameToFind.Trim())
                        {
                            if (onlySearchActiveVehicles == false || v.Active == true)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the owning fdNum of the first vehicle with a matching name, ignoring Active, or
        /// -1 when no department has it.
        /// </summary>
        public static int FindVehicleFdByNameFromAllLinkedDepartments(List<LinkedRunInfo> LinkedRunList, string vehicleNameToFind)
        {
            lock (lockObject)
            {
                foreach (LinkedRunInfo i in LinkedRunList)
                {
                    int fd = i.fdNum;
                    foreach (Vehicle v in allDeptVehicles[fd])
                    {
                        if (v.VehicleName == vehicleNameToFind.Trim())
                            return v.fdNum;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds four groups in output order: ambulances, normal, "*"-prefixed, "#"-prefixed. Each
        /// group is ordered by CompareTo, so helicopters, which land in Normal, come after ordinary
        /// vehicles there. For example, E2, #X, *M5 (Ambulance), M1 (Ambulance), H1 (Helicopter),
        /// E1 becomes M1, E1, E2, H1, *M5, #X.
        /// </summary>
        public List<Vehicle> Sort(List<Vehicle> vehiclesForWindow, int baseDepartment)
        {
            List<Vehicle> returnList = new List<Vehicle>();

            List<Vehicle> Amboulances = new List<Vehicle>();
            List<Vehicle> Normal = new List<Vehicle>();
            List<Vehicle> Extra = new List<Vehicle>();
            List<Vehicle> NormalLinked = new List<Vehicle>();

            foreach (Vehicle v in vehiclesForWindow)
            {
                if (v.VehicleName.StartsWith("#"))
                {
                    Extra.Add(v);
                }
                else if (v.VehicleName.StartsWith("*"))
                {
                    NormalLinked.Add(v);
                }
                else if (v.VehicleType == "Ambulance")
                {
                    Amboulances.Add(v);
                }
                else
                {
                    Normal.Add(v);
                }
            }
            Amboulances.Sort();
            Normal.Sort();
            Extra.Sort();
            NormalLinked.Sort();

            returnList.AddRange(Amboulances);
            returnList.AddRange(Normal);
            returnList.AddRange(NormalLinked);
            returnList.AddRange(Extra);

            return returnList;
        }
    }
}
