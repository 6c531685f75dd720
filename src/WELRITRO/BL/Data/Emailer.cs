/*
 * Queues outgoing mail and sends it on a background thread, writing each failure to the error log.
 * CreateMessage splits a recipient list into messages of at most maxGroupedMessageCount addresses.
 * It wraps each message in a MailForFD and puts it on the shared static MailBufferQueue. The
 * thread started by an EmailThreadManagement constructor peeks at the head of that queue while the
 * static ping flag is true and sends it through an Emailer. Depending on the returned reason, the
 * thread removes the item, retries it, or moves it to the tail with a pause time. Emailer reads
 * its SMTP settings, and the mapping from exception kinds to return reasons, from static fields
 * that must be assigned before sending.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using WELRITRO.Common;
using WELRITRO.BL.Data.SqlData;
using System.Security.Authentication;
using System.IO;
using System.Threading;
using System.Net.Security;

namespace WELRITRO.BL.Data
{
    #region class Emailer
    /// <summary>
    /// Sends one MailMessage with the static SMTP settings, counting attempts per instance and
    /// turning each kind of failure into an EmailerReturnReasons value.
    /// </summary>
    public class Emailer
    {
        /// <summary>
        /// Upper bound on SendMail calls per Emailer instance; the call after this many returns
        /// EXCEEDED_RETRIES without contacting the server.
        /// </summary>
        public static int MaximumAttempts;
        public static string EmailUsername;
        public static string EmailPassword;
        public static string EmailHost;
        public static int EmailPort;
        public static string EmailSender;
        public static bool UseSSL;
        /// <summary>
        /// When true, SendMail returns USER_NOT_SENDING_MAIL before counting an attempt, so nothing
        /// is sent and the queue thread removes the message.
        /// </summary>
        public static bool DontSendMail;
        public static string EmailDomain;
        /// <summary>
        /// Gates both building myCred and assigning it to the client; UseDefaultCredentials is
        /// applied to the client whatever this holds.
        /// </summary>
        public static bool UseCreds;
        public static bool UseDefaultCredentials;

        /// <summary>
        /// Result returned for each caught exception kind; these are assigned by the host, an
        /// unassigned one holds the enum's default value, and the chosen value decides how the
        /// queue thread treats that failure.
        /// </summary>
        public static EmailerReturnReasons ResponseArgumentOutOfRange;
        public static EmailerReturnReasons ResponseArgumentNull;
        public static EmailerReturnReasons ResponseObjectDisposed;
        public static EmailerReturnReasons ResponseInvalidOperation;

        public static EmailerReturnReasons ResponseInvalidCredential;
        public static EmailerReturnReasons ResponseAuthentication;
        public static EmailerReturnReasons ResponseSMTP1;
        public static EmailerReturnReasons ResponseSMTP2;
        public static EmailerReturnReasons ResponseSMTP3;
        public static EmailerReturnReasons ResponseGeneral;

        /// <summary>
        /// Built lazily on the first attempt and reused; cleared on authentication and SMTP
        /// failures so the next attempt rebuilds it from the current static user, password and
        /// domain.
        /// </summary>
        private NetworkCredential myCred;

        /// <summary>
        /// Counts SendMail calls on this instance from zero, including calls that end in an
        /// exception.
        /// </summary>
        private int attempts;

        private System.Net.Mail.MailMessage mailMessage;
        /// <summary>
        /// Passed unchanged to every ErrorLogs entry written for this message.
        /// </summary>
        private int fdNum;
		private Emailer()
		{
			attempts = 0;
        }

        public Emailer(MailMessage mailMessage, int fdNum) : this()
        {
            this.mailMessage = mailMessage;
            this.fdNum = fdNum;
        }

        public EmailerReturnReasons SendMail()
        {
			if (DontSendMail)
			{
				return EmailerReturnReasons.USER_NOT_SENDING_MAIL;
			}
			// Pre-increment: with MaximumAttempts 3, calls one to three try to send and the fourth
			// returns EXCEEDED_RETRIES; a MaximumAttempts of zero or less rejects the first call.
			if (++attempts > MaximumAttempts)
			{
				return MailException(fdNum, new Exception(EmailerReturnReasons.EXCEEDED_RETRIES.ToString()), EmailerReturnReasons.EXCEEDED_RETRIES);
			}
            try
            {
                // Only built when missing, so a cached credential survives successful sends and
                // the failures that do not clear it.
                if (UseCreds && myCred == null)
                {
                    if (string.IsNullOrEmpty(EmailDomain))
                    {
                        myCred = new NetworkCredential(EmailUsername, EmailPassword);
                    }
                    else
                    {
                        myCred = new NetworkCredential(EmailUsername, EmailPassword, EmailDomain);
                    }
                }

                // A new client per attempt, disposed when the send ends, so settings changed
                // between attempts take effect on the next one.
                using (SmtpClient smtpMail = new SmtpClient(EmailHost, EmailPort))
                {
                    smtpMail.EnableSsl = UseSSL;
                    smtpMail.UseDefaultCredentials = UseDefaultCredentials;
                    if (UseCreds)
                    {
                        smtpMail.Credentials = myCred;
                    }

                    smtpMail.Send(mailMessage);
                }
            }
            #region catch (SmtpFailedRecipientException e)
			catch (SmtpFailedRecipientException e)
            {
                // SmtpFailedRecipientException derives from SmtpException, so it has to be caught
                // ahead of that handler; it is the only exception mapped to the fixed
                // EXCEPTION_UNRECOVERABLE rather than a configurable response.
                return MailException(fdNum, e, EmailerReturnReasons.EXCEPTION_UNRECOVERABLE);
            }
            #endregion
            #region catch (ArgumentOutOfRangeException e) { "smtpPort" (0-65535) }
			catch (ArgumentOutOfRangeException e)
            {
                return MailException(fdNum, e, ResponseArgumentOutOfRange);
            }
            #endregion
            #region catch (ArgumentNullException e) { "mailMessage" }
			catch (ArgumentNullException e)
            {
                return MailException(fdNum, e, ResponseArgumentNull);
            }
            #endregion
            #region catch (ObjectDisposedException e)
			catch (ObjectDisposedException e)
            {
                return MailException(fdNum, e, ResponseObjectDisposed);
            }
            #endregion
            #region catch (InvalidOperationException e) { "The SmtpClient has not been completely configured." }
			catch (InvalidOperationException e)
            {
                return MailException(fdNum, e, ResponseInvalidOperation);
            }
            #endregion
            #region catch (InvalidCredentialException e) { }
			catch (InvalidCredentialException e)
            {
                // InvalidCredentialException derives from AuthenticationException and is caught
                // first so the two keep separate responses.
                myCred = null;
                return MailException(fdNum, e, ResponseInvalidCredential);
            }
            #endregion
            #region catch (AuthenticationException e) { }
			catch (AuthenticationException e)
            {
                myCred = null;
                return MailException(fdNum, e, ResponseAuthentication);
            }
            #endregion
            #region catch (SmtpException e) { "A recipient must be specified." or "Authentication Required" }
			catch (SmtpException e)
            {
                // Both sides are lower-cased, so the phrase checks ignore case; "5.7.1" is matched
                // as an SMTP status code anywhere in the text.
                string errorMessage = e.Message.ToLower();
                if (errorMessage.Contains("A recipient must be specified.".ToLower()))
                {
                    return MailException(fdNum, e, ResponseSMTP1);
                }
                if (errorMessage.Contains("Authentication Required".ToLower()) || errorMessage.Contains("5.7.1"))
                {
                    myCred = null;
                    return MailException(fdNum, e, ResponseSMTP2);
                }
                // Any other SMTP failure also drops the cached credential, so the next attempt
                // builds it anew.
                myCred = null;
                return MailException(fdNum, e, ResponseSMTP3);
            }
            #endregion
            #region catch (Exception e) just in case :->
			catch (Exception e)
            {
                return MailException(fdNum, e, ResponseGeneral);
            }
            #endregion

            // Reached only when Send returns without throwing.
            return EmailerReturnReasons.SUCCESS;
        }
        #region MailException(...)
        /// <summary>
        /// Writes one log entry with machine name, result, full exception text and the nested
        /// chain, then may raise a developer message; it returns returnResult unchanged so each
        /// handler can return the call directly.
        /// </summary>
        private EmailerReturnReasons MailException(int fdNum, Exception ex, EmailerReturnReasons returnResult)
        {
            string logMessage = Environment.MachineName + "\n" + returnResult.ToString() + "\n\n";
            logMessage += ex.ToString() + "\nTriggered by: " + ex.GetType().ToString() + "\n\n";
            logMessage += BuildExceptionMessage(ex);
            logMessage += "\n";
            new ErrorLogs(fdNum, DateTime.Now, "SendMail: ", logMessage).Store();

            // Alerts only for unrecoverable results, when the site parameter
            // DevMsgForUnrecoverableEmailError (read with "true" as default) parses true, and when
            // the failed mail's subject lacks "Emailer.SendMail", the marker this call puts in its
            // own developer message text.
            if (returnResult == EmailerReturnReasons.EXCEPTION_UNRECOVERABLE
                && bool.Parse(SiteParameters.GetSiteParameterValue(0, "DevMsgForUnrecoverableEmailError","true")[0])
                && !(mailMessage.Subject.Contains("Emailer.SendMail")))
            {
                DeveloperMessage.Create(LoggedInUser.UserName + " : Emailer.SendMail", 0, logMessage);
            }

            return returnResult;
        }
        #endregion
		#region BuildExceptionMessage(...)
		/// <summary>
		/// Recurses through InnerException, appending a separated block of type and message for
		/// each level, outermost first; three nested exceptions yield three blocks.
		/// </summary>
		public static string BuildExceptionMessage(Exception ex)
		{
			string message = "===============" + Environment.NewLine +
				ex.GetType().ToString() + Environment.NewLine +
				ex.Message + Environment.NewLine;

			if (ex.InnerException != null)
			{
				message += BuildExceptionMessage(ex.InnerException);
			}
			return message;
		}
		#endregion
    }
    #endregion

    #region class EmailThreadManagement
    /// <summary>
    /// Owns a background sending thread that drains MailBufferQueue; the queue, ping flag and
    /// grouping settings are static and shared by every instance, while each instance starts its
    /// own thread.
    /// </summary>
    public class EmailThreadManagement
    {
        /// <summary>
        /// Milliseconds the thread sleeps between passes over the queue.
        /// </summary>
        private int threadDelay = 100;

        #region ctor
        public EmailThreadManagement()
		{
            // Subscribes before the thread starts so ping changes are seen from the first pass;
            // Stop unsubscribes.
            EventDispatcher.SubscribePingStatusChanged(GetChangedPingStatus);
			mailThread = new System.Threading.Thread(manageEmailThread);
			mailThread.Name = "SMS-Mail Thread";
			mailThread.Start();
        }
        #endregion ctor

        /// <summary>
        /// FIFO shared between CreateMessage on any thread and the sending thread; the concurrent
        /// queue lets producers enqueue while the thread peeks and dequeues.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentQueue<MailForFD> MailBufferQueue = new System.Collections.Concurrent.ConcurrentQueue<MailForFD>();

        #region GetChangedPingStatus - local subscription call
        /// <summary>
        /// Updated by the ping event; while false the inner loop stops and queued mail waits.
        /// </summary>
        public static bool pingStatusOK = true;
        private void GetChangedPingStatus(object sender, EventArgsPingStatusChanged e)
        {
            pingStatusOK = e.pingStatusOK;
        }
        #endregion

        public static bool sendMsgsOncePerUser { get; set; }
        /// <summary>
        /// Recipients per MailMessage; CreateMessage starts a new message once To reaches this
        /// count.
        /// </summary>
        public static int maxGroupedMessageCount = 40;
        private Thread mailThread;
        private bool mailThreadDone;

        /// <summary>
        /// The outer loop runs until Stop; only this thread removes items, so the head it peeks is
        /// the head it later dequeues.
        /// </summary>
        private void manageEmailThread()
        {
            while (!(mailThreadDone))
            {
                while (MailBufferQueue.Count > 0 && !(mailThreadDone) && pingStatusOK) // pingStatusOK confirming mail server is available
                {
					if (MailBufferQueue.TryPeek(out MailForFD mfd))
					{
						// A paused head item is rotated to the tail so items behind it can be
						// sent; if every item is paused the loop keeps rotating until one's time
						// passes.
						if (mfd.pauseUntil > DateTime.Now)
						{
							// Spins until the head is removed; the item was already copied into
							// mfd and is re-added at the tail.
							while (!MailBufferQueue.TryDequeue(out _)) { }
							MailBufferQueue.Enqueue(mfd);
							continue;
						}
						MailMessage m = mfd.mm;
						int fdNum = mfd.fdNum;
						if (m.To.Count > 0)
						{
							// One Emailer per pass, so its attempt counter covers only this retry
							// loop; after an EXCEEDED_RETRIES requeue the next pass starts again
							// from zero.
							Emailer testMessage = new Emailer(m, fdNum);
							bool retry;
							do
							{
								retry = false;
								// Results not listed below leave the item at the head, so the next
								// pass sends it again with a new Emailer.
								switch (testMessage.SendMail())
								{
									// With MaximumAttempts 3, three recoverable failures 250 ms
									// apart lead to a fourth call returning EXCEEDED_RETRIES, and
									// the message moves to the tail and is skipped for 15 seconds.
									case EmailerReturnReasons.EXCEEDED_RETRIES:
										while (!MailBufferQueue.TryDequeue(out _)) { }
										mfd.pauseUntil = DateTime.Now + TimeSpan.FromSeconds(15);
										MailBufferQueue.Enqueue(mfd);
										break;
									case EmailerReturnReasons.SUCCESS:
									case EmailerReturnReasons.EXCEPTION_UNRECOVERABLE:
									case EmailerReturnReasons.USER_NOT_SENDING_MAIL:
										// Removes the head; the out parameter overwrites mfd with
										// the removed item.
										while (!MailBufferQueue.TryDequeue(out mfd)) { }
										break;
									case EmailerReturnReasons.EXCEPTION_RECOVERABLE:
										// Retries with the same Emailer, so each loop counts
										// toward MaximumAttempts.
										retry = true;
										break;
								}
								if (retry)
								{
									Thread.Sleep(250);//wait a fourth of a second before trying to send again
								}
							} while (retry && !mailThreadDone);
						}
					}
				}
                if (!mailThreadDone) Thread.Sleep(threadDelay);// keeps the e-mail thread from taking up 19% CPU time
            }
        }
        /// <summary>
        /// Logs the request, then builds one message per group of up to maxGroupedMessageCount
        /// valid addresses and enqueues each; 95 valid addresses give messages with 40, 40 and 15
        /// recipients.
        /// </summary>
        public static void CreateMessage(int fdNum, string Subject, string Body, List<string> EmailList, bool isHtml = false, string preplanFileName = null)
        {
            string errorMsg = Subject + Environment.NewLine + Body;
            foreach (string row in EmailList)
                errorMsg += Environment.NewLine + row;

            new ErrorLogs(fdNum, DateTime.Now, "Mail queued to send: ", errorMsg).Store();

            try
            {
                // Built once for all batches; a null, empty or malformed EmailSender throws here,
                // and the catches below log it and return before anything is queued.
                MailAddress senderMailAddr = new MailAddress(Emailer.EmailSender);

                System.Net.Mail.MailMessage mailMessage;
                bool addrRemaining = false;
                int emailListIndex = 0;

                while (!addrRemaining)
                {
                    mailMessage = new MailMessage();
                    mailMessage.From = senderMailAddr;
                    mailMessage.Subject = Subject;
                    mailMessage.Body = Body;
                    mailMessage.IsBodyHtml = isHtml; // default == false

                    if (!string.IsNullOrEmpty(preplanFileName))
                    {
                        // Each batch gets its own Attachment opened from the same file path.
                        mailMessage.Attachments.Add(new Attachment(preplanFileName, System.Net.Mime.MediaTypeNames.Application.Pdf));
                    }

					// Null, empty and invalid entries are skipped by AddMailAddress, so a batch
					// keeps drawing from the list until it holds maxGroupedMessageCount valid
					// addresses or the list ends.
					while (mailMessage.To.Count < maxGroupedMessageCount && emailListIndex < EmailList.Count)
                    {
                        AddMailAddress(mailMessage.To, EmailList[emailListIndex++]);
                    }

                    // A batch with no valid address is not queued; an empty EmailList yields one
                    // such batch and queues nothing.
                    if (mailMessage.To.Count > 0)
                        MailBufferQueue.Enqueue(new MailForFD(mailMessage, fdNum));

                    if (emailListIndex >= EmailList.Count)
                        addrRemaining = true;
                }
            }
            catch (ArgumentNullException nullEx)
            {
                // ArgumentNullException derives from ArgumentException and is caught first;
                // batches enqueued before a failure stay queued.
                new ErrorLogs(fdNum, DateTime.Now, "Mail Sender(" + Emailer.EmailSender + ")", nullEx.Message).Store();
                if (LoggedInUser.godMode) { TopMostMessageBox.Show(nullEx.Message); }
                return;
            }
            catch (ArgumentException argEx)
            {
                new ErrorLogs(fdNum, DateTime.Now, "Mail Sender(" + Emailer.EmailSender + ")", argEx.Message).Store();
                if (LoggedInUser.godMode) { TopMostMessageBox.Show(argEx.Message); }
                return;
            }
            catch (FormatException formatEx)
            {
                new ErrorLogs(fdNum, DateTime.Now, "Mail Sender(" + Emailer.EmailSender + ")", formatEx.Message).Store();
                if (LoggedInUser.godMode) { TopMostMessageBox.Show(formatEx.Message); }
                return;
            }
            #region catch (Exception e)
            catch (Exception e)
            {
                new ErrorLogs(fdNum, DateTime.Now, "Mail Sender(" + Emailer.EmailSender + ")", e.Message).Store();
                if (LoggedInUser.godMode) { TopMostMessageBox.Show(e.Message); }
                return;
            }
            #endregion
        }
        /// <summary>
        /// Adds recipient when it parses as a MailAddress; null or empty strings return silently,
        /// and unparseable ones are logged and skipped without reaching the caller.
        /// </summary>
        private static void AddMailAddress(MailAddressCollection mailAddressCollection, string recipient)
        {
			if (string.IsNullOrEmpty(recipient))
			{ return; }

            try
            {
                MailAddress mailAddress = new MailAddress(recipient);
                mailAddressCollection.Add(mailAddress);
            }
            catch (ArgumentException)
            {
                new ErrorLogs(DateTime.Now, "SendMail", "Empty address for recipient.").Store();
            }
            catch (FormatException sendEx)
            {
                new ErrorLogs(DateTime.Now, "SendMail", "Malformatted address: " + recipient + Environment.NewLine + sendEx.Message).Store();
            }
        }

        public void Stop()
        {
            // Read by the outer, inner and retry loops, so the thread leaves after its current
            // send and sleep.
            mailThreadDone = true;
            // Need to join the thread to have it ended before DB was (sometimes) closed and deleted for unit testing (Delete_while_in_use)
            // Having the DB not be accesable causes some stray mail go to a real send attempt while testing
            if (mailThread != null)
            {
                mailThread.Join(500);               // wait 0.5 sec. for it to complete.
                if (mailThread.IsAlive)
                {
                    mailThread.Abort();             // force thread-end for future Start().
                }
                // Clearing the reference makes a later Stop skip the join and the unsubscribe.
                mailThread = null;
                EventDispatcher.UnSubscribePingStatusChanged(GetChangedPingStatus);   //Extra Cleanup
            }
        }
    }

    #endregion
    /// <summary>
    /// Queue entry pairing a message with its number and the earliest time the thread may try it
    /// again; MinValue means no pause.
    /// </summary>
    public class MailForFD
    {
        public MailMessage mm;
        public int fdNum;

        public DateTime pauseUntil;
        private MailForFD() { }
        public MailForFD(MailMessage mm, int fdNum)
        {
            this.fdNum = fdNum;
            this.mm = mm;
            pauseUntil = DateTime.MinValue;
        }
    }
}
