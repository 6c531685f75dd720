/*
 * Installs LogStartUpInfo, a procedure that appends one StartUpInfo row per call, holding a record
 * time, a machine name and nine bigint startup measurements. Execute runs on every connection and
 * installs version 1.0 only when CheckForUpdate returns false; InstallRoutine then runs the script
 * and records that version.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spLogStartUpInfo : SqlDbMgmt
    {
        private string entityName = "LogStartUpInfo";
        private string entityType = "Procedure";
        public spLogStartUpInfo()
        {
        }
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            // The version pair checked here must equal the pair InstallRoutine records, or the
            // check will not match the installed version.
            if (!CheckForUpdate(entityType, entityName, 1, 0))
            {
                InstallRoutine(1, 0);
            }
        }
        /// <summary>
        /// Refreshes the connection and routine info without installing.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // Parameters map by position onto the column list: @RecordTime fills LastRecord and
            // @Machine fills MachineName, while the rest go into columns of the same name. Every
            // call inserts a new row; nothing is updated or deduplicated.
            command += @"
                @RecordTime DateTime,
                @Machine varchar(50),
                @SoundManager bigint,
                @TimedTreeData bigint,
                @QuickUpdateThread bigint,
                @GeoCoder bigint,
                @WxReader bigint,
                @TimedTreeDataTriggerTimer bigint,
                @RequestDelayedClose bigint,
                @TriggerFormLoadCompleted bigint,
                @TotalStartup bigint
                as
                begin
	            insert into StartUpInfo (LastRecord, MachineName, SoundManager, TimedTreeData, QuickUpdateThread, GeoCoder, WxReader, TimedTreeDataTriggerTimer, RequestDelayedClose, TriggerFormLoadCompleted, TotalStartup)
	            values
		            (@RecordTime, @Machine, @SoundManager, @TimedTreeData, @QuickUpdateThread, @GeoCoder, @WxReader, @TimedTreeDataTriggerTimer, @RequestDelayedClose, @TriggerFormLoadCompleted, @TotalStartup)
                end ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
