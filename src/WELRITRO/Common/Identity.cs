using System;

namespace WELRITRO.Common
{
	/// <summary>
	/// Names this workstation and its user in log and audit records.
	/// </summary>
	public static class Identity
	{
		/// <summary>
		/// The machine name of this computer.
		/// </summary>
		public static string GetComputerIdent()
		{
			return Environment.MachineName;
		}

		/// <summary>
		/// The name of the user logged in to this computer.
		/// </summary>
		public static string GetUserName()
		{
			return Environment.UserName;
		}
	}
}
