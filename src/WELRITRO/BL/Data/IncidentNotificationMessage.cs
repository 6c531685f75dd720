/*
 * Builds incident notifications for a dispatched run and hands them to several delivery channels:
 * e-mail, pager (SNPP) queues, an Emergency Reporting API queue and an Azure notification queue.
 * An IncidentNotificationMessage collects recipients from preference datasets and crew contacts,
 * then builds its text in a set order. DetermineMapText sets the address and map link,
 * DetermineSubject uses that address, DetermineWeather fills the weather text, and GetRecipients
 * or GetFullBody assemble messageBody. The static Generate methods run that sequence for each
 * channel. Recipients are grouped by whether they want a map and weather, and each group gets its
 * own body and send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;

using GMap.NET;
using GMap.NET.MapProviders;

using WELRITRO.Common;
using WELRITRO.Common.UtilityDataFunctions;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.BL.Data.Weather;

using WelritroAzureConnector;
using WelritroAzureConnector.Models;

using ESSSsnpp;
using WELRITROEmergencyReportingConnector;
using WELRITROEmergencyReportingConnector.Models;
using WelritroESOConnector;

namespace WELRITRO.BL.Data
{
    /// <summary>
    /// Message Contents sent to Incident[Notification/Reporting] systems.
    /// </summary>
    public class IncidentNotificationMessage
    {
        /// <summary>
        /// Set only by DetermineMapText and read by DetermineSubject, so the subject shows an empty
        /// address unless DetermineMapText runs first.
        /// </summary>
        private string address;
        /// <summary>
        /// Null until DetermineMapText runs, so the body builders skip it through their
        /// IsNullOrWhiteSpace checks.
        /// </summary>
        private string addressMapLink { get; set; }
        public string weatherText { get; set; }
        public string subject { get; set; }
        private string body { get; set; }
        /// <summary>
        /// Rewritten by every GetFullBody or GetRecipients call, so callers must read it right
        /// after the call that built it for the recipient group they are sending to.
        /// </summary>
        internal string messageBody { get; private set;}

        /// <summary>
        /// Starts true and is switched off only by DetermineSubject when the run is a cancellation.
        /// </summary>
        private bool wantMap { get; set; }
        private List<NotificationRecipient> recipients { get; set; }

        /// <summary>
        /// Stays null unless DetermineMapText resolves a location.
        /// </summary>
        internal WelritroAzureConnector.Models.LatLng Coordinates { get; private set; }

        /// <summary>
        /// Starts from the constructor argument and is forced to false by DetermineSubject on a
        /// cancellation, which stops DetermineWeather and the body builders from using weather.
        /// </summary>
        public bool wantWeather { get; private set; }

        public override string ToString()
        {
            return string.Format("S:{0}, M:{1}, Contacts:{2}", this.subject, this.body, this.recipients.Count);
        }

        public IncidentNotificationMessage(bool wantWeather = true)
        {
            this.subject = string.Empty;
            this.body = string.Empty;
            this.weatherText = string.Empty;

            this.recipients = new List<NotificationRecipient>();

            this.wantMap = true;
            this.wantWeather = wantWeather;
        }

        internal void AddRecipients(List<NotificationRecipient> incomingRecipients, bool wantSnpp = false, bool wantSmpp = false)
        {
            foreach (NotificationRecipient recipient in incomingRecipients)
            {
                bool isEmailSnpp = recipient.contactRef.ToString().EndsWith("@SNPP");
                bool isEmailSmpp = recipient.contactRef.ToString().EndsWith("@SMPP");
                //if wantSnpp==T, get all SNPP recipients, or get everybody
                if (wantSnpp && isEmailSnpp)
                {
                    this.recipients.Add(new NotificationRecipient(new string(recipient.contactRef.ToString().TakeWhile(c => c != '@').ToArray()), recipient.wantWx, recipient.wantMap, recipient.Enabled));
                }
                //if wantSMPP==T, get all SMPP recipients
                else if (wantSmpp && isEmailSmpp)
                {
                    this.recipients.Add(new NotificationRecipient(new string(recipient.contactRef.ToString().TakeWhile(c => c != '@').ToArray()), recipient.wantWx, recipient.wantMap, recipient.Enabled));
                }
                else if (!wantSnpp && !wantSmpp && !isEmailSmpp && !isEmailSnpp)
                {
                    this.recipients.Add(recipient);
                }
            }
        }

        /// <summary>
        /// Works like the list overload but reads the contactRef, WantWx, WantMap and Enabled
        /// columns of each row. The casts need real boolean values, so a DBNull in a flag column
        /// throws. With useOnlyFirstTable true, the loop stops after the first table.
        /// FindNotificationRecipients passes false, so every table is read.
        /// </summary>
        internal void AddRecipients(DataSet email, bool useOnlyFirstTable = true, bool wantSnpp = false, bool wantSmpp = false)
        {
            foreach (DataTable table in email.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    //since we just seperated emails to emails and snpps, we just get all these and add them to the message recipients, remove the "@SNPP" if needed
                    string contactRef = row["contactRef"].ToString().Trim();
                    bool wantThisContactRef = false;
                    bool isEmailSnpp = row["contactRef"].ToString().EndsWith("@SNPP");
                    bool isEmailSmpp = row["contactRef"].ToString().EndsWith("@SMPP");
                    //if wantSnpp==T, get all SNPP recipients, or get everybody
                    if (wantSnpp && isEmailSnpp)
                    {
                        contactRef = new string(contactRef.TakeWhile(c => c != '@').ToArray());
                        wantThisContactRef = true;
                    }
                    //if wantSMPP==T, get all SMPP recipients
                    else if (wantSmpp && isEmailSmpp)
                    {
                        contactRef = new string(contactRef.TakeWhile(c => c != '@').ToArray());
                        wantThisContactRef = true;
                    }
                    else if (!wantSnpp && !wantSmpp && !isEmailSmpp && !isEmailSnpp)
                    {
                        wantThisContactRef = true;
                    }
                    if (wantThisContactRef)
                    {
                        // Recipients are not de-duplicated here. GetRecipients applies Distinct to
                        // each group instead.
                        recipients.Add(new NotificationRecipient(contactRef, (bool)row["WantWx"], (bool)row["WantMap"], (bool)row["Enabled"]));
                    }
                }
                if (useOnlyFirstTable)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sets address to the raw call address and builds a Google link from the street, city,
        /// state and zip. The location is looked up first in stored positions, then through the
        /// GMap Google geocoder, then by parsing the address as coordinates. When any step finds a
        /// point, the link is rebuilt from that point and Coordinates is set.
        /// </summary>
        public void DetermineMapText(string callAddress, string city, string state, string zip, bool addressAsCoords = false)
        {
            bool isWorldAddress = false;
            address = callAddress;
            string addressToAlter = callAddress;
            // A '#' at index 0 is not cut, because the test is > 0.
            if (addressToAlter.IndexOf('#') > 0)
            {
                int poundIndex = addressToAlter.IndexOf('#');
                // The cut keeps text up to two characters before '#', which drops the space before
                // it: "12 Main St #4" becomes "12 Main St". This works only when a space precedes
                // '#'.
                addressToAlter = addressToAlter.Substring(0, poundIndex - 1);
            }
            // For example, "12 Main St", "Springfield", "OH", "45501" gives
            // "maps.google.com/maps?q=12+Main+St+Springfield+OH+45501" after the next line
            // replaces the spaces.
            addressMapLink = "maps.google.com/maps?q=" + addressToAlter + " " + city + " " + state + " " + zip;
            addressMapLink = addressMapLink.Replace(' ', '+');

            PointLatLng? placeLocation = null;

            // Positions are always read from and written to the connection at accessParms[0],
            // whatever department the run belongs to.
            using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[0]))
            {
                using (DataSet dataPositions = msg.GetPositionMatchingLocation(string.Format("{0}, {1} {2}", callAddress, city, state)))
                {
                    if (SystemData.HasAnyRows(dataPositions, 0))
                    {
                        DataRow row = dataPositions.Tables[0].Rows[0];
                        placeLocation = new PointLatLng((double)row["Lat"], (double)row["Lng"]);
                    }
                }

                if (!placeLocation.HasValue)
                {
                    GeoCoderStatusCode status = GeoCoderStatusCode.Unknow;
                    // Runs only when no stored position matched the same "address, city state"
                    // key.
                    placeLocation = GMapProviders.GoogleMap.GetPoint(string.Format("{0}, {1} {2}", callAddress, city, state), out status);

                    if (status == GeoCoderStatusCode.G_GEO_SUCCESS)
                    {
                        // A successful geocode is saved under that key, so later calls for the
                        // same address use the stored point.
                        msg.CreatePosition(string.Format("{0}, {1} {2}", callAddress, city, state), placeLocation);
                    }
                }
            }

            if (!placeLocation.HasValue)
            {
                placeLocation = Mapping.LocationConverter.ConvertLocationToLatLong(callAddress);

                // Only such an address is shown as its point, so later subjects show e.g.
                // "N41.5 W81.7"; a latitude of exactly 0 prints as "S", a longitude of 0 as "W".
                // A street address keeps its text.
                if (placeLocation.HasValue)
                    address = string.Format("{0}{1} {2}{3}", placeLocation.Value.Lat > 0 ? "N" : "S", Math.Abs(placeLocation.Value.Lat), placeLocation.Value.Lng > 0 ? "E" : "W", Math.Abs(placeLocation.Value.Lng));
            }

            // Any resolved point, whether stored, geocoded or parsed, sets isWorldAddress. So a
            // located street address also gets a coordinate link, while its subject keeps the
            // street text.
            if (placeLocation.HasValue)
            {
                isWorldAddress = true;
            }

            if (placeLocation.HasValue)
            {
                if (addressAsCoords || isWorldAddress)
                {
                    // For example, lat 39.9 and lng -83.8 give "N39.9 W83.8", and the link becomes
                    // "maps.google.com/maps?q=N39.9+W83.8".
                    addressToAlter = string.Format("{0}{1} {2}{3}", placeLocation.Value.Lat > 0 ? "N" : "S", Math.Abs(placeLocation.Value.Lat), placeLocation.Value.Lng > 0 ? "E" : "W", Math.Abs(placeLocation.Value.Lng));
                    addressMapLink = "maps.google.com/maps?q=" + addressToAlter;
                    addressMapLink = addressMapLink.Replace(' ', '+');
                }

                Coordinates = new WelritroAzureConnector.Models.LatLng()
                {
                    Latitude = placeLocation.Value.Lat,
                    Longitude = placeLocation.Value.Lng
                };
            }
        }

        /// <summary>
        /// Works without an instance and reads the WantBingMaps parameter of department 0,
        /// defaulting to true, to choose Bing or Google. An address containing '°' is treated as
        /// coordinates and sent alone. Otherwise city, state and zip are appended, and every space
        /// becomes '+'.
        /// </summary>
        public static string GetRunWindowMapLink(string address, string city, string state, string zip)
        {
            bool isWorldAddress;
            string mapLink;
            if (address.IndexOf('#') > -1)
            {
                int poundIndex = address.IndexOf('#');
                // As in DetermineMapText, the cut also drops the character before '#'.
                address = address.Substring(0, poundIndex - 1);
            }
            bool useBingMaps = bool.Parse(SiteParameters.GetSiteParameterValue(0, "WantBingMaps", "true")[0]);
            isWorldAddress = address.Contains("°");
            mapLink = (useBingMaps) ? "http://www.bing.com/maps/default.aspx?encType=1&where1=" : "http://maps.google.com/maps?q=";
            if (!isWorldAddress)
            {
                address = string.Format("{0} {1} {2} {3}", address, city, state, zip);
            }
            return (mapLink + address).Replace(' ', '+');
        }

        public void DetermineBody(string standardMessage)
        {
            this.body = standardMessage;
        }

        /// <summary>
        /// A cancellation uses the fixed unlinked text in place of the call nature.
        /// </summary>
        public void DetermineBody(bool unlink, string unlinkedMessage, string standardMessage)
        {
            this.body = unlink ? unlinkedMessage : standardMessage;
        }

        public void DetermineSubject(string acronym, string vehicle)
        {
            this.subject = acronym + ":" + this.address + " (" + vehicle + ")";
        }

        /// <summary>
        /// The branches are checked in order, so unlink wins over resend and link. For example,
        /// resend and link with "ACR" and "Fire" give "RESEND Aid ACR:&lt;address&gt; (Fire)", and
        /// unlink gives "Cancel:&lt;address&gt;". A cancellation also turns off weather and map, so
        /// the later steps leave them out.
        /// </summary>
        public void DetermineSubject(bool unlink, bool resend, bool link, string acronym, string callType)
        {
            if (unlink)
            {
                this.subject = "Cancel:" + this.address;
            }
            else if (resend && link)
            {
                this.subject = "RESEND Aid " + acronym + ":" + this.address + " (" + callType + ")";
            }
            else if (link)
            {
                this.subject = "Aid " + acronym + ":" + this.address + " (" + callType + ")";
            }
            else if (resend)
            {
                this.subject = "RESEND: " + acronym + ":" + this.address + " (" + callType + ")";
            }
            else
            {
                this.subject = acronym + ":" + this.address + " (" + callType + ")";
            }

            if (unlink)
            {
                this.wantWeather = false;
                this.wantMap = false;
            }
        }

        /// <summary>
        /// The weather lookup is skipped when wantWeather is false, which includes after a
        /// cancellation subject, so weatherText keeps its previous value, empty by default.
        /// </summary>
        public void DetermineWeather(string city, string state)
        {
            if (this.wantWeather)
            {
                WeatherForIncident weatherForCity = new WeatherForIncident(city, state);
                this.weatherText = weatherForCity.GetWeatherText();
            }
        }

        /// <summary>
        /// Puts the body, then the map link, then the weather on separate lines, leaving out any
        /// that are turned off or blank. Trim removes the last line break.
        /// </summary>
        public string GetFullBody()
        {
            StringBuilder messageBody = new StringBuilder();
            messageBody.AppendLine(this.body);
            if (this.wantMap && !string.IsNullOrWhiteSpace(this.addressMapLink))
            {
                messageBody.AppendLine(this.addressMapLink);
            }
            if (this.wantWeather && !string.IsNullOrWhiteSpace(this.weatherText))
            {
                messageBody.AppendLine(this.weatherText);
            }
            this.messageBody = messageBody.ToString().Trim();
            return this.messageBody;
        }

        /// <summary>
        /// Builds messageBody for one recipient group as a side effect and returns that group's
        /// distinct contact references. The groups follow the recipients' own flags: Base wants
        /// neither map nor weather, Map wants map only, Weather wants weather only, and Full wants
        /// both. Each recipient therefore falls into exactly one group, and Unlink takes everyone.
        /// The map and weather lines also need the message-level wantMap and wantWeather flags.
        /// </summary>
        internal List<string> GetRecipients(NotificationMessageType messageType)
        {
            StringBuilder messageBody = new StringBuilder();
            messageBody.AppendLine(this.body);
            if (messageType == NotificationMessageType.MapMessage || messageType == NotificationMessageType.FullMessage)
            {
                if (this.wantMap && !string.IsNullOrWhiteSpace(this.addressMapLink))
                {
                    messageBody.AppendLine(this.addressMapLink);
                }
            }
            if (messageType == NotificationMessageType.WeatherMessage || messageType == NotificationMessageType.FullMessage)
            {
                if (this.wantWeather && !string.IsNullOrWhiteSpace(this.weatherText))
                {
                    messageBody.AppendLine(this.weatherText);
                }
            }
            this.messageBody = messageBody.ToString().Trim();

            IEnumerable<string> relevantRecipients = null;

            switch (messageType)
            {
                case NotificationMessageType.UnlinkMessage:
                    relevantRecipients = recipients.Select(email => email.contactRef).Distinct();
                    break;
                case NotificationMessageType.BaseMessage:
                    relevantRecipients = recipients.Where(recipient => !recipient.wantMap && !recipient.wantWx).Select(recipient => recipient.contactRef).Distinct();
                    break;
                case NotificationMessageType.MapMessage:
                    relevantRecipients = recipients.Where(recipient => recipient.wantMap && !recipient.wantWx).Select(recipient => recipient.contactRef).Distinct();
                    break;
                case NotificationMessageType.WeatherMessage:
                    relevantRecipients = recipients.Where(recipient => !recipient.wantMap && recipient.wantWx).Select(recipient => recipient.contactRef).Distinct();
                    break;
                case NotificationMessageType.FullMessage:
                    relevantRecipients = recipients.Where(recipient => recipient.wantMap && recipient.wantWx).Select(recipient => recipient.contactRef).Distinct();
                    break;
                default:
                    // Any message type not listed above throws here, so a new enum member needs a
                    // case of its own.
                    throw new ArgumentOutOfRangeException("Message Type {0} is not supported.", messageType.ToString());
            }

            return relevantRecipients.ToList<string>();
        }
        
        /// <summary>Sends notification messages out to users depending on settings.</summary>
        /// <param name="desiredFdNum">Cross departmental FD number of subscribed users.</param>
        /// <param name="runNumber">Incident number for identification.</param>
        /// <param name="runData">Incident data including times, locations and notes for crafting notification.</param>
        /// <param name="resend">If the message was previously sent out.</param>
        /// <param name="link">If the agency is intended to respond to the incident.</param>
        /// <param name="unlink">If the agency was never engaged in the incident.</param>
        public static void GenerateMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, List<string> tags, bool resend, bool link = false, bool unlink = false, bool wantMailMessages = true, string dispositionText = "")
        {
            GenerateLegacyMessagesForRun(desiredFdNum, runNumber, runData, resend, link, unlink, wantMailMessages);
            GenerateEmergencyReportingMessagesForRun(desiredFdNum, runNumber, runData, tags, resend, link, unlink, wantMailMessages, dispositionText);
            GenerateSNPPMessagesForRun(desiredFdNum, runNumber, runData, resend, link, unlink, wantMailMessages);
        }

        /// <summary>
        /// Returns at once when the EsoFdCode parameter for the department is empty.
        /// </summary>
        private static void GenerateESOReportingMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, List<string> tags, bool resend, bool link, bool unlink, bool wantMailMessages, string dispositionText)
        {
            string esoStringForThisFdGoesInHere = SiteParameters.GetSiteParameterValue(desiredFdNum, "EsoFdCode", "")[0];
            if (string.IsNullOrEmpty(esoStringForThisFdGoesInHere))
            {
                return; //not configured. 
            }

            string esoGuidStringForThisFdGoesInHere = SiteParameters.GetSiteParameterValue(desiredFdNum, "EsoFdGuid", "")[0];
            string vendorGuidForThisFd = SiteParameters.GetSiteParameterValue(desiredFdNum, "ESOCadVendor", "Generic")[0];
            bool isTestMode = bool.Parse(SiteParameters.GetSiteParameterValue(desiredFdNum, "ESOTestMode", "true")[0]);
            int esoResponseMode = (runData.dpRunType.Value == "Med") ? 321 : 100;
            esoResponseMode = (new int[] { 30, 35, 40, 45, 50, 55, -6, 8220, 8221 })[0];
            try
            {
                var esoAgencyInfo = new EsoAgencyInfo();
                esoAgencyInfo.agencyId = esoStringForThisFdGoesInHere;
                esoAgencyInfo.agencyGuid = new Guid(esoGuidStringForThisFdGoesInHere);
                esoAgencyInfo.testMode = isTestMode;
            }
            catch (Exception)
            {
            }

            EsoCallInfo rundata = new EsoCallInfo();
            //only rundata vals
            rundata.IncidentNumber = runData.dpRunNumber.Value;
            rundata.IncidentTime = runData.dpCallTime.Value;
            rundata.DispatchTime = runData.dpDispatchTime.Value;
            rundata.Address = runData.dpCallAddress.Value;
            rundata.City = runData.dpCity.Value;
            rundata.State = runData.dpState.Value;
            rundata.Zip = runData.dpZip.Value;
            rundata.TypeOfServiceRequested = esoResponseMode;
        }

        /// <summary>
        /// Returns at once when EmRepFDCode is empty. Otherwise it queues one API message with the
        /// run basics. The dispatch-time reporting switch comes from department 0's
        /// ReportDispatchTimeToEmRep parameter, defaulting to false.
        /// </summary>
        private static void GenerateEmergencyReportingMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, List<string> tags, bool resend, bool link = false, bool unlink = false, bool wantMailMessages = true, string dispositionText = "")
        {
            string emRepUserName = SiteParameters.GetSiteParameterValue(desiredFdNum, "EmRepFDCode", "")[0];
            if (string.IsNullOrEmpty(emRepUserName))
            {
                return; //not configured
            }
            
            var message = new EmergencyReportingWrapper()
            {
                message = new EmergencyReportingMessage()
                {
                    data = new EmergencyReportingMessageContents()
                    {
                        FdNum = desiredFdNum,
                        DepartmentID = emRepUserName,
                        IncidentNumber = runNumber,

                        PrimaryStation = runData.dpStation1.Value ? "1" : runData.dpStation2.Value ? "2" : runData.dpStation3.Value ? "3" : "1",
                        CallType = runData.dpRunType.Value,
                        TimeOfCall = runData.dpCallTime.Value,
                        DispatchTime = runData.dpDispatchTime.Value,
                        ReportDispatchTime = bool.Parse(SiteParameters.GetSiteParameterValue(0, "ReportDispatchTimeToEmRep", "false")[0]),

                        MessageType = WELRITROEmergencyReportingConnector.Models.NotificationType.AidMessage,
                        RunInfo = new WELRITROEmergencyReportingConnector.Models.IncidentBasics()
                        {
                            Address = runData.dpCallAddress.Value,
                            City = runData.dpCity.Value,
                            State = runData.dpState.Value,
                            Zip = runData.dpZip.Value
                        }
                    }
                }
            };
            EmergencyReportingConnector.AddApiMessageToQueue(message);
            
        }

        /// <summary>
        /// Builds one notification to get the coordinates and, when wanted, the weather, then
        /// queues a tagged Azure message with the run details.
        /// </summary>
        public static void GenerateAzureMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, List<string> tags, bool resend, bool link = false, bool unlink = false, bool wantMailMessages = true, string dispositionText = "")
        {
            IncidentNotificationMessage notification = new IncidentNotificationMessage();
            notification.DetermineMapText(runData.dpCallAddress.Value, runData.dpCity.Value, runData.dpState.Value, runData.dpZip.Value);
            if (notification.wantWeather)
            {
                notification.DetermineWeather(runData.dpCity.Value, runData.dpState.Value);
            }

            var message = new NotificationHubWrapper()
            {
                Tags = tags,
                message = new NotificationHubMessage()
                {
                    data = new NotificationHubMessageContents()
                    {
                        Tags = tags,
                        
                        MessageType = WelritroAzureConnector.Models.NotificationType.AidMessage,

                        DepartmentID = SiteParameters.GetAgencyId(desiredFdNum),
                        IncidentNumber = runNumber,

                        RunInfo = new WelritroAzureConnector.Models.IncidentBasics()
                        {
                            Address = runData.dpCallAddress.Value,
                            City = runData.dpCity.Value,
                            State = runData.dpState.Value,
                            Zip = runData.dpZip.Value,
                            AgencyName = SiteParameters.GetFDShortName(desiredFdNum),
                            CallDescription = runData.dpNature.Value,
                            CallStatus = GetConditionalCallStatus(dispositionText, runData.dpDisposition.Value, runData.dpIncidentClosed.Value),
                            CallType = runData.dpRunType.Value,
                            IncidentNumber = runNumber,
                            TimeOfCall = runData.dpCallTime.Value,
                            WeatherInfo = notification.weatherText,
                            Coordinates = notification.Coordinates,
                            CallClosed = runData.dpIncidentClosed.Value
                        }
                    }
                }
            };


            // The subject is built after DetermineMapText, so it uses the address that method set.
            // That can be coordinate text such as "N41.5 W81.7" when the address itself parsed as
            // coordinates.
            var acronymText = SiteParameters.GetFDShortName(runData.fdNum);
            notification.DetermineSubject(unlink, resend, link, acronymText, runData.dpRunType.Value);

            // The CallStatus set above is replaced here by the subject, a new line and the status.
            // Trim removes the trailing break when the status is empty.
            message.message.data.RunInfo.CallStatus = (notification.subject + Environment.NewLine + GetConditionalCallStatus(dispositionText, runData.dpDisposition.Value, runData.dpIncidentClosed.Value)).Trim();
            AzureConnector.AddApiMessageToQueue(message); 
        }

        /// <summary>
        /// Explicit disposition text comes first, then the run's disposition if the call is closed,
        /// otherwise an empty string. For example, ("", "Cleared", true) gives "Cleared", and ("",
        /// "Cleared", false) gives "".
        /// </summary>
        public static string GetConditionalCallStatus(string dispositionText, string dispositionInRunData, bool callClosed)
        {
            if (!string.IsNullOrEmpty(dispositionText))
            {
                return dispositionText;
            }
            if (callClosed)
            {   
                return dispositionInRunData;
            }
            return string.Empty;
        }

        /// <summary>
        /// The weather choice comes from each department's WantWeatherInfo parameter, defaulting to
        /// true. The data-quality checks below log address, city/state/zip and nature problems
        /// against the run number.
        /// </summary>
        public static void GenerateLegacyMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, bool resend, bool link = false, bool unlink = false, bool wantMailMessages = true)
        {
            IncidentNotificationMessage notification = new IncidentNotificationMessage(bool.Parse(SiteParameters.GetSiteParameterValue(desiredFdNum, "WantWeatherInfo", "true")[0]));
            if (wantMailMessages)
            {

                FindNotificationRecipients(desiredFdNum, runNumber, runData, notification);
                if (notification.recipients.Count == 0)
                {
                    // This return also skips the data-quality logging at the end of the method.
                    // Those issues are logged only when there are no mail messages or when
                    // recipients were found.
                    return;
                }

                PrepareNotificationFields(desiredFdNum, runNumber, runData, resend, link, unlink, notification);

                // PrepareNotificationFields must run first, because it sets the subject, body and
                // flags that the message groups read.
                GenerateNotificationMessages(desiredFdNum, unlink, notification);
            }

            using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
            {
                if (runData.dpCallAddress.Value.Contains("&"))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "Call address contains & character: " + runData.dpCallAddress.Value);
                }
                if (string.IsNullOrEmpty(runData.dpCity.Value) || string.IsNullOrEmpty(runData.dpState.Value) || string.IsNullOrEmpty(runData.dpZip.Value))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "Missing parts of City/State/Zip. [" + runData.dpCity.Value + "], [" + runData.dpState.Value + "], [" + runData.dpZip.Value + "]");
                }
                if (string.IsNullOrEmpty(runData.dpNature.Value))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "No data describing the nature of the call.");
                }
            }
        }

        public static void GenerateSNPPMessagesForRun(int desiredFdNum, string runNumber, DispatchRun runData, bool resend, bool link = false, bool unlink = false, bool wantMailMessages = true)
        {
            // Same order as the legacy path, but it keeps only pager contacts and sends through
            // the SNPP queue instead of e-mail.
            IncidentNotificationMessage notification = new IncidentNotificationMessage(bool.Parse(SiteParameters.GetSiteParameterValue(desiredFdNum, "WantWeatherInfo", "true")[0]));
            if (wantMailMessages)
            {

                // true selects only pager contacts from the dataset and from the crew contacts.
                FindNotificationRecipients(desiredFdNum, runNumber, runData, notification, true);
                if (notification.recipients.Count == 0)
                {
                    return;
                }

                PrepareNotificationFields(desiredFdNum, runNumber, runData, resend, link, unlink, notification);

                using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
                {
                    List<string> contactRef = new List<string>();

                    NotificationMessageType messageStartType = (unlink) ? NotificationMessageType.UnlinkMessage : NotificationMessageType.BaseMessage;
                    NotificationMessageType messageEndType = (unlink) ? NotificationMessageType.UnlinkMessage : NotificationMessageType.FullMessage;
                    NotificationMessageType currentMessageType;

                    // The loop covers each NotificationMessageType value from BaseMessage through
                    // FullMessage in declaration order, or only UnlinkMessage on a cancellation.
                    // GetRecipients is called before messageBody is read, so each send carries
                    // that group's body.
                    for (currentMessageType = messageStartType; currentMessageType <= messageEndType; currentMessageType++)
                    {
                        contactRef = notification.GetRecipients(currentMessageType);
                        if (contactRef.Count > 0)
                        {
                            snppMessageBlock snpp = new snppMessageBlock(contactRef, notification.subject, notification.messageBody);
                            SnppConnector.AddSnppMessageToQueue(snpp);
                        }
                    }
                }
            }

            using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
            {
                if (runData.dpCallAddress.Value.Contains("&"))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "Call address contains & character: " + runData.dpCallAddress.Value);
                }
                if (string.IsNullOrEmpty(runData.dpCity.Value) || string.IsNullOrEmpty(runData.dpState.Value) || string.IsNullOrEmpty(runData.dpZip.Value))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "Missing parts of City/State/Zip. [" + runData.dpCity.Value + "], [" + runData.dpState.Value + "], [" + runData.dpZip.Value + "]");
                }
                if (string.IsNullOrEmpty(runData.dpNature.Value))
                {
                    msg.LogUserIssue(DateTime.Now, Environment.MachineName, LoggedInUser.UserName, runData.dpRunNumber.Value, "No data describing the nature of the call.");
                }
            }
        }

        /// <summary>
        /// Sends one e-mail per non-empty recipient group and records the subject and body as
        /// button notification data. Empty groups produce no e-mail and no record.
        /// </summary>
        private static void GenerateNotificationMessages(int desiredFdNum, bool unlink, IncidentNotificationMessage notification)
        {
            using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
            {
                List<string> contactRef = new List<string>();

                NotificationMessageType messageStartType = (unlink) ? NotificationMessageType.UnlinkMessage : NotificationMessageType.BaseMessage;
                NotificationMessageType messageEndType = (unlink) ? NotificationMessageType.UnlinkMessage : NotificationMessageType.FullMessage;
                NotificationMessageType currentMessageType;

                for (currentMessageType = messageStartType; currentMessageType <= messageEndType; currentMessageType++)
                {
                    contactRef = notification.GetRecipients(currentMessageType);
                    if (contactRef.Count > 0)
                    {
                        EmailThreadManagement.CreateMessage(desiredFdNum, notification.subject, notification.messageBody, contactRef);
                        msg.AddButtonNotificationData(DateTime.Now, notification.subject + " -- " + notification.messageBody);
                    }
                }
            }
        }
        /// <summary>
        /// The order matters. The map text sets the address before the subject uses it, and the
        /// subject turns off weather on a cancellation before the weather check. When weather is
        /// wanted, old "Wx: " automatic comments are removed, the weather is fetched, and after a
        /// 100 ms pause the new weather is added as an automatic comment.
        /// </summary>
        private static void PrepareNotificationFields(int desiredFdNum, string runNumber, DispatchRun runData, bool resend, bool link, bool unlink, IncidentNotificationMessage notification)
        {
            notification.DetermineMapText(runData.dpCallAddress.Value, runData.dpCity.Value, runData.dpState.Value, runData.dpZip.Value);

            notification.DetermineBody(unlink, "This call has been cancelled for your department.", runData.dpNature.Value);

            notification.DetermineSubject(unlink, resend, link, SiteParameters.GetFDAcronym(runData.fdNum), runData.dpRunType.Value);
            if (notification.wantWeather)
            {
                EventDispatcher.TriggerRemoveAutomaticComments(null, new AutomaticCommentEventArgs("Wx: ", DateTime.Now, LoggedInUser.UserInitials));
                notification.DetermineWeather(runData.dpCity.Value, runData.dpState.Value);
                System.Threading.Thread.Sleep(100);
                EventDispatcher.TriggerAutomaticComments(null, new AutomaticCommentEventArgs("Wx: " + notification.weatherText, DateTime.Now, LoggedInUser.UserInitials));
            }
        }
        /// <summary>
        /// Adds recipients from the run-type and paging-method preferences, filtered through the
        /// selective dialog when the paging method is Selective, and then adds the crew contacts of
        /// every vehicle. Both sources use the same pager filters.
        /// </summary>
        private static void FindNotificationRecipients(int desiredFdNum, string runNumber, DispatchRun runData, IncidentNotificationMessage notification, bool wantSnpp = false, bool wantSmpp = false)
        {
            using (SqlDataThread msg = new SqlDataThread(SqlDataThread.accessParms[desiredFdNum]))
            {
                DataSet email = msg.GetRunNotificationEmailPreferences(runData.dpRunType.Value, runData.dpPagingMethod.Value);

                if (runData.dpPagingMethod.Value == MessageSendType.Selective)
                {
                    email = ProcessSelectiveRecipients(email);
                }

                // false makes every table of the preference dataset count, not just the first.
                notification.AddRecipients(email, false, wantSnpp, wantSmpp);
                if (email != null)
                {
                    email.Clear();
                    email.Dispose();
                }

                notification.AddRecipients(runData.GetAllVehicleCrewContacts(desiredFdNum), wantSnpp, wantSmpp);
            }
        }

        /// <summary>
        /// This method preprocesses the Contact Notification list of recipients, and
        /// allows the user to selectively choose who to send the notification message
        /// to and who to not to send to.  It is completely modal and the user cannot
        /// cancel until it is done.
        /// 
        /// This method only applies to those users who are configured to use SELECTIVE
        /// notification sending.  Normally this routine is never called.
        /// </summary>
        /// <param name="email">This is the original dataset retrieved from the database of the users.</param>
        /// <param name="preSelectFilter">This allows a preselection of those users in the list to appear to be selected.  The actual
        /// database is filtered from trigger criterea.  This filter is simply just to be a convenience for the user.</param>
        /// <returns>The preprocessed modified dataset reflecting what the user selected as who should receive notification.</returns>
        public static DataSet ProcessSelectiveRecipients(DataSet email, string preSelectFilter = "", string alternateHelpText = "")
        {
            //bypass entire processing if there are no recipients from the incoming dataset..
            if (email == null || email.Tables.Count == 0 || email.Tables[0].Rows.Count == 0)
            {
                // The same dataset comes back unchanged, without opening the dialog.
                return email;
            }

            // The dialog is modal, and its displayContacts table replaces the incoming dataset,
            // which is disposed.
            SelectiveRecipientNotificationList srnl = new SelectiveRecipientNotificationList(email, preSelectFilter, alternateHelpText);
            System.Windows.Forms.DialogResult dr = srnl.ShowDialog();
            email.Dispose();
            email = new DataSet();
            email.Tables.Add(srnl.displayContacts);
            if (dr == System.Windows.Forms.DialogResult.Cancel)
            {
                // Cancel empties the table, so nobody on the list is notified.
                email.Tables[0].Rows.Clear();
            }
            else
            {
                // Rows whose "Select" value is 0 are removed, going backwards so that removals do
                // not shift the rows still to be checked. The cast needs Select to hold an int.
                for (int i = email.Tables[0].Rows.Count - 1; i >= 0; i--)
                {
                    if ((int)email.Tables[0].Rows[i]["Select"] == 0)
                    {
                        email.Tables[0].Rows.RemoveAt(i);
                    }
                }
            }
            return email;
        }
    }
}
