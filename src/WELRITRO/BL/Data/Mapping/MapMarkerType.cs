/*
 * Lists map marker actions: three clearing commands and two marker kinds.
 */
namespace WELRITRO.BL.Data.Mapping
{

    public enum MapMarkerType
    {
        CLEAR_ALL = 0,
        CLEAR_INCIDENTS,
        CLEAR_AUXILIARY,
        INCIDENT_LOCATION,
        AUXILIARY_LOCATION
    }
}
