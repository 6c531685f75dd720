namespace WELRITRO.BL.Data.SqlData.SQL_Data_Classes
{
    /// <summary>
    /// One entry of the DispatchContactSources list.
    /// </summary>
    public class ContactSource
    {
        public string Contact { get; set; }
    }
}
