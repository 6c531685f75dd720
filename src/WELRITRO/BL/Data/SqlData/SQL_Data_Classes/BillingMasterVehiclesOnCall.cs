/*
 * Holds a vehicle's ID, alias and hospital name, and lets bound listeners subscribe to property
 * changes.
 */
using System.ComponentModel;

namespace WELRITRO.BL.Data.SqlData.SQL_Data_Classes
{
    public class BillingMasterVehiclesOnCall : INotifyPropertyChanged
    {
        public string VehicleID { get; set; }
        public string Alias { get; set; }
        public string HospitalName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The null-conditional call raises nothing when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
