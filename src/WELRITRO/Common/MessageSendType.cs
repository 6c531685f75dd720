namespace WELRITRO.Common
{
	/// <summary>
	/// How the notifications for a run are sent. Stored as an int in Activity.PageMethod, whose
	/// column default is 0, the same as a new run's default Manual.
	/// </summary>
	public enum MessageSendType
	{
		Manual = 0,
		Automatic = 1,
		Selective = 2,
		EmailSelective = 3,
		RVSMSEmailSelective = 4
	}
}
