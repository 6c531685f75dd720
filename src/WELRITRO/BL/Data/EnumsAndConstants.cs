/*
 * Groups the enumerations shared by the business layer: path kinds, vehicle columns, notification
 * message kinds, mailer outcomes, contact search modes and sources, and skins. Every member has an
 * explicit number, so reordering members does not renumber them.
 */
namespace WELRITRO.BL.Data
{
	public enum PATHTYPES : int
	{
		CommonAppDataPath = 0,
		ExecutablePath = 1
	}

	/// <summary>
	/// Members run from 0 to 11 with no gaps, so each one maps to a distinct zero-based position
	/// among twelve.
	/// </summary>
	public enum VehicleColumn : int
	{
		ENROUTE = 0,
		ONSCENE = 1,
		RETURNING = 2,
		INQUARTERS = 3,
		MOVEUP = 4,
		TOHOSPITAL = 5,
		STARTMILES = 6,
		ATHOSPITAL = 7,
		ENDMILES = 8,
		HOSPITALNAME = 9,
		CREWLIST = 10,
		ALIAS = 11
	}

	public enum NotificationMessageType : int
	{
		UnlinkMessage = 0,
		BaseMessage = 1,
		MapMessage = 2,
		WeatherMessage = 3,
		FullMessage = 4
	}

    /// <summary>
    /// Zero is the only success value; the other four values each name a different way a send
    /// attempt ended without success.
    /// </summary>
    public enum EmailerReturnReasons : int
    {
        SUCCESS = 0,

        EXCEEDED_RETRIES = 1,

        EXCEPTION_RECOVERABLE = 2,

        EXCEPTION_UNRECOVERABLE = 3,

        USER_NOT_SENDING_MAIL = 4
    }

    public enum ROLODEX_SEARCH_MODE
	{
		SEARCH_CONTACTNAME = 0,
		SEARCH_SPEEDCODE = 1,
		SEARCH_FACILITYTYPE = 2,
		SEARCH_ADDRESS = 3
	}

    public enum RolodexSearchSource
    {
        AllContacts = 0,
        Hospitals = 1,
        Doctors = 2,
        ReactDoctors  = 3
    }

    public enum SKINS
	{
		STANDARD = 0,
		DARKSLATEGRAY = 1,
		DARKSLATEBLUE = 2,
		STEELBLUE = 3,
		CHARCOAL = 4,
		NAVY = 5,
		GRAY = 6
    }
}
