/*
 * Sets up SQL Server encryption objects in order: a database master key, then a certificate, then
 * a symmetric key encrypted by that certificate. Execute walks versions 1.1, 1.2 and 1.3 and runs
 * each step only when CheckForUpdate returns false for it. Each step first counts matching rows in
 * a system catalog view and issues its CREATE only when the count is 0.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Summary description for keySecurity.
	/// </summary>
	class keySecurity : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "KeySecurity";
        private string entityType = "Security";

		public keySecurity() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			// Prepare receives true here, while every other entity passes false.
			Prepare(conn, true);
			if (!CheckForUpdate(entityType, entityName, 1, 1))
				ManageSecurityKeys(1, 1);
			if (!CheckForUpdate(entityType, entityName, 1, 2))
				ManageSecurityKeys(1, 2);
			// The order matters: the symmetric key from 1.3 is encrypted by the certificate from
			// 1.2, and that certificate, created without its own password, is protected by the
			// database master key from 1.1.
			if (!CheckForUpdate(entityType, entityName, 1, 3))
				ManageSecurityKeys(1, 3);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void ManageSecurityKeys(int majorVersion, int minorVersion)
		{
			string cmd = "";
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
			{
				case 101:
					if (((int)ExecuteScalar("select count(*) from sys.symmetric_keys where name like '%DatabaseMasterKey%'")) == 0)
						cmd = "CREATE MASTER KEY Encryption by password = '<MASTER_KEY_PASSWORD>'";
					break;
				case 102:
					if (((int)ExecuteScalar("select count(*) from sys.CERTIFICATES where name like 'WELRITROCert'")) == 0)
						cmd = "CREATE CERTIFICATE WELRITROCert with subject = 'WELRITRO Data Certificate', EXPIRY_DATE = '12/31/2099'";
					break;
				case 103:
					if (((int)ExecuteScalar("select count(*) from sys.symmetric_keys where name like 'WelritroSymetricKey'")) == 0)
						cmd = "CREATE SYMMETRIC KEY WelritroSymetricKey WITH ALGORITHM = TRIPLE_DES ENCRYPTION BY CERTIFICATE WELRITROCert";
					break;
			}
			if (!string.IsNullOrEmpty(cmd))
				ExecuteNonQuery(cmd, "ManageSecurityKeys");
			// The version is recorded even when the object already existed and no command ran.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
