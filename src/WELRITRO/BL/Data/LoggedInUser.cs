/*
 * Holds the current session's login state in static members shared by the whole process: role
 * flags, volume, skin, user name and initials. Assigning an empty string to UserInitials builds
 * initials from userFullName, so userFullName should be set before that assignment.
 */
using System;


namespace WELRITRO.BL.Data
{
    public class LoggedInUser
    {
        /// <summary>
        /// NOUSER is -1, so BADPASSWORD takes 0 and the later names count up from 1.
        /// </summary>
        public enum LOGON_STATE { NOUSER = -1, BADPASSWORD, USER, DISPATCHER, ADMINISTRATOR, REPORTING };

        static public bool userLoggedIn { get; set; }
        static public bool reporterLoggedIn { get; set; }
        static public bool dispatcherLoggedIn { get; set; }
        static public bool administratorLoggedIn { get; set; }
        static public bool readOnlyAdminLoggedIn { get; set; }
        static public int UserVolumeLevel { get; set; }
        static public SKINS Skin { get; set; }
        /// <summary>
        /// True for dispatcher and both admin flags; a reporter or plain user alone gives false.
        /// </summary>
        static public bool DispatcherOrBetter { get { return dispatcherLoggedIn || administratorLoggedIn || readOnlyAdminLoggedIn; } }

        static public string userFullName = "";
        static private string userName = "";
        static public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
            }
        }

        static private string initials = "";
        static public string UserInitials
        {
            get
            {
                return initials;
            }
            set
            {
                // A null value throws here because Length is read; only an empty string triggers
                // the fallback.
                if (value.Length > 0)
                {
                    initials = value;
                }
                else
                {
                    initials = GetUserInitials();
                }
            }
        }

        /// <summary>
        /// Takes the upper-cased first letter of each space-separated word and skips the empty
        /// pieces that repeated spaces produce. For example, "mary  ann smith" gives "MAS", and an
        /// empty name gives "???".
        /// </summary>
        static private string GetUserInitials()
        {
            string[] Names = userFullName.Split(' ');
            string initials = "";

            foreach (string s in Names)
            {
                string trim = s.Trim();
                if (trim.Length > 0)
                {
                    initials += trim.Substring(0, 1).ToUpper();
                }
            }

            if (initials.Trim().Length > 0)
                return initials;

            return "???";
        }

        static public int UserFD { get; set; }

        static public bool godMode { get; set; }

        static public bool allowRoloEdit { get; set; }

        static public string xmlDocLayout { get; set; }

    }
}
