using System.Data;

namespace WELRITRO.Common.UtilityDataFunctions
{
	/// <summary>
	/// Checks to make before reading rows out of a DataSet.
	/// </summary>
	public static class SystemData
	{
		/// <summary>
		/// True when the DataSet exists, has the table at tableIndex and that table has rows.
		/// </summary>
		public static bool HasAnyRows(this DataSet ds, int tableIndex = 0)
		{
			return CanAccessRows(ds, tableIndex) && ds.Tables[tableIndex].Rows.Count > 0;
		}

		/// <summary>
		/// True when the DataSet exists and has the table at tableIndex; the table may be empty.
		/// </summary>
		public static bool CanAccessRows(this DataSet ds, int tableIndex = 0)
		{
			return ds != null && tableIndex >= 0 && tableIndex < ds.Tables.Count;
		}
	}
}
