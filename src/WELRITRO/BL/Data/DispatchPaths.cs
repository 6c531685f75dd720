/*
 * Resolves application folders and wraps a few System.IO.Path calls. DeterminePathType switches
 * the common data folder to a WELRITRO_Data folder beside the executable when that folder exists.
 * It must run before GetApplicationPath(CommonAppDataPath) for that choice to apply.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WELRITRO.BL.Data
{
	/// <summary>
	/// May be instantiated before Dispatch* classes, so could not make use
	/// of Logging
	/// </summary>
	public class DispatchPaths
	{
		/// <summary>
		/// Starts true, and only DeterminePathType sets it, and only to false.
		/// </summary>
		private static bool usingStandardPaths = true;

		private DispatchPaths() { }

		public static string GetTempFileName()
		{
			return Path.GetTempFileName();
		}

		public static string Combine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

        public static string ChangeExtension(string path, string extension)
        {
            return Path.ChangeExtension(path, extension);
        }

		public static string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public static string GetApplicationPath(PATHTYPES pathType)
		{
			string retval = "";

			switch (pathType)
			{
				case PATHTYPES.CommonAppDataPath:
					if (usingStandardPaths)
					{
						// Takes the parent of Application.CommonAppDataPath, dropping its last
						// folder.
						retval = GetDirectoryName(Application.CommonAppDataPath);
					}
					else
					{
						retval = Combine(GetDirectoryName(Application.ExecutablePath), exeDataPath);
					}
					break;

				case PATHTYPES.ExecutablePath:
					retval = Application.ExecutablePath;
					break;

				default:
					// Any PATHTYPES value other than the two handled here throws.
					throw new NotImplementedException("'Get Application Path' does not account for " + pathType.ToString());

			}
			return retval;
		}

		private const string exeDataPath = "WELRITRO_Data";

		public static void DeterminePathType()
		{
			// look relative to the executable path
			if (Directory.Exists(
				Combine(GetDirectoryName(GetApplicationPath(PATHTYPES.ExecutablePath)), exeDataPath)))
			{
				usingStandardPaths = false;
			}
		}
	}
}
