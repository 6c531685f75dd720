/*
 * Writes error events to SQL log tables. ErrorLogEventCatcher subscribes to fd-specific error
 * events in its static constructor. Calling the empty KickStart forces that constructor, and so
 * the subscription, to run. Each event becomes an ErrorLogs instance whose Store writes it through
 * SqlDataThread.LogMsg. It goes to the one server for its fd number, or to every server in
 * accessParms when no fd number was given.
 */
using System;
using WELRITRO.Common;

namespace WELRITRO.BL.Data.SqlData
{
    public static class ErrorLogEventCatcher
    {
        static ErrorLogEventCatcher()
        {
            EventDispatcher.SubscribeFdSpecificError(GetErrorEvents);
        }

        public static void KickStart()
        { 
            
        }

        private static void GetErrorEvents(object sender, EventArgsFdSpecificError e)
        {
            new ErrorLogs(e.FdNum, e.MessageTime, e.TriggerSource, e.MessageText).Store();
        }
    }

    public class ErrorLogs
    {
        private int msgFdNum;
        private DateTime msgTime;
        private string msgSource;
        private string msgText;

        public ErrorLogs()
        {
            // -1 means "no fd number", and Store then sends the message to all servers.
            msgFdNum = -1;
        }

        public ErrorLogs(int fdNum, DateTime d, string src, string errorText)
            : this()
        {
            this.msgFdNum = fdNum;
            this.msgTime = d;
            this.msgSource = src;
            this.msgText = errorText;
        }

        /// <summary>
        /// This leaves msgFdNum at -1, so Store broadcasts.
        /// </summary>
        public ErrorLogs(DateTime d, string src, string errorText)
            : this()
        {
            this.msgTime = d;
            this.msgSource = src;
            this.msgText = errorText;
        }

        public void Store()
        {
            // For example, fd number 2 posts only to accessParms[2], while -1 posts to every
            // entry.
            if (msgFdNum != -1)
            {
                Post(msgFdNum, msgTime, msgSource, msgText);
            }
            else
            {
                Post(msgTime, msgSource, msgText);
            }
        }

        private static void Post(int fdNum, DateTime d, string src, string errorText)
        {
            using (var Thread = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
            {
                Thread.LogMsg(d, src, errorText, false);
            }
        }

        private static void Post(DateTime d, string src, string errorText)
        {
            // Each server gets its own thread, which is opened and disposed in turn. An exception
            // escapes the loop and skips the servers after it.
            foreach (ServerAccess ac in SqlDataThread.accessParms)
            {
                using (var Thread = new SqlDataThread(ac))
                {
                    Thread.LogMsg(d, src, errorText, false);
                }
            }
        }
    }
}
