/*
 * Holds a vehicle's name and type under a number, all set once through the constructor and
 * read-only afterwards.
 */
namespace WELRITRO.BL.Data
{
    public class VehicleOnRun
    {
        public int fdNum { get; private set; }
        public string vehicleName { get; private set; }
        public string vehicleType { get; private set; }
        private VehicleOnRun() { }
        public VehicleOnRun(int fdNum, string vehicleName, string vehicleType)
        {
            this.fdNum = fdNum; 
            this.vehicleName = vehicleName;
            this.vehicleType = vehicleType;
        }
    }
}
