using System;

namespace WELRITRO.Common
{
	/// <summary>
	/// Reads a data cell as a given type. Each method returns the default when the value is null,
	/// DBNull or cannot be converted.
	/// </summary>
	public static class TestObjects
	{
		public static string TestStringData(object value, string defaultValue)
		{
			if (value == null || value == DBNull.Value)
				return defaultValue;
			return value.ToString();
		}

		public static DateTime TestDateTimeData(object value, DateTime defaultValue)
		{
			if (value == null || value == DBNull.Value)
				return defaultValue;
			if (value is DateTime)
				return (DateTime)value;

			DateTime result;
			if (DateTime.TryParse(value.ToString(), out result))
				return result;
			return defaultValue;
		}

		/// <summary>
		/// Besides bool values this accepts "true"/"false" in any case and whole numbers, where
		/// any number other than 0 is true.
		/// </summary>
		public static bool TestBoolData(object value, bool defaultValue)
		{
			if (value == null || value == DBNull.Value)
				return defaultValue;
			if (value is bool)
				return (bool)value;

			string text = value.ToString().Trim();
			bool result;
			if (bool.TryParse(text, out result))
				return result;
			long number;
			if (long.TryParse(text, out number))
				return number != 0;
			return defaultValue;
		}
	}
}
