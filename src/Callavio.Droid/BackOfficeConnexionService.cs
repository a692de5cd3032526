/*
 * An Android background service synchronises local delivery missions ("business events"), their
 * scanned tags, signature checks and logs with a back-office web service over plain HTTP. Each run
 * picks the server address from user preferences, probes the server, and only if it answers pulls
 * the mission list before pushing finished missions, then checks, then older logs. All server
 * calls go through three helpers: a GET that returns null on failure, and two POSTs that succeed
 * only when the body is exactly "true". Errors are wrapped with the method name and rethrown, so
 * one failure ends the run and is logged once at the top.
 */
namespace Callavio.Droid
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Telephony;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Newtonsoft.Json;

    using Callavio.BL;
    using static Callavio.BL.Logs;
    using Callavio.BL.Managers;
    using Callavio.Core;

    /// <summary>
    /// As an IntentService, OnHandleIntent runs on a worker thread and queued intents are handled
    /// one after another, so two sync runs never overlap within this service.
    /// </summary>
    [Service]
    [IntentFilter(new String[] { "com.xamarin.BackOfficeConnexionService" })]
    class BackOfficeConnexionService : IntentService
    {
        #region Member variables
        // Working address used by every request; its initial value is always replaced by
        // SetServerBaseAddress before any call is made.
        string BaseServiceAddress = "https://backoffice.example/CallavioServices.svc";
        const string RefBaseServiceAddress = "https://backoffice.example/CallavioServices.svc";
        // Address chosen instead of the production one when the "TestMode" preference is on.
        const string RefBaseServiceAddressRec = "https://backoffice-test.example/CallavioServices.svc";
        #endregion

        #region Methods
        // The order matters: SendFinishedChecks runs after SendFinishedRequests because a check is
        // only sent once no local mission still points to it, and sending a mission deletes it
        // locally.
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // Refreshed on every intent, so preference changes take effect on the next run
                // without restarting the service.
                SetServerBaseAddress();
                // Nothing is read or sent unless the server answers the test call; an unreachable
                // server leaves all local data untouched.
                if (IsNetworkActive())
                {
                    GetNewRequests();
                    SendFinishedRequests();
                    SendFinishedChecks();
                    SendFinishedLogs();
                }
            }
            catch (Exception ex)
            {
                // The top-level catch keeps the service from crashing. Because each level wraps
                // with its own method name, the logged text reads like "Erreur OnHandleIntent :
                // Erreur GetNewRequests : Erreur ReadRequestsUpdates : ...".
                LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : {1}", new StackFrame().GetMethod().Name, ex.Message));
            }
        }

        // Precedence: a non-empty "ServerAddress" preference wins, otherwise "TestMode" selects
        // between the test and production addresses.
        private void SetServerBaseAddress()
        {
            if (new DroidSystemManager().GetUserPreference(this, "TestMode"))
            { BaseServiceAddress = RefBaseServiceAddressRec; }
            else
            { BaseServiceAddress = RefBaseServiceAddress; }
            string serverAddress = new DroidSystemManager().GetUserPreferenceString(this, "ServerAddress");
            if (!string.IsNullOrEmpty(serverAddress))
            { BaseServiceAddress = serverAddress; }
        }
        // Static version of the same precedence, for callers that have no service instance; it
        // therefore reads preferences through Application.Context.
        private static string GetServerBaseAddress(bool testMode)
        {
            string serverAddress = new DroidSystemManager().GetUserPreferenceString(Application.Context, "ServerAddress");
            if (!string.IsNullOrEmpty(serverAddress))
            { return serverAddress; }
            if (testMode)
            { return RefBaseServiceAddressRec; }
            else
            { return RefBaseServiceAddress; }
        }

        #region Reception procedures
        // Reconciles local missions with the server list: unknown names are inserted, names whose
        // server timestamp is newer are refreshed, and local missions absent from the list are
        // deleted.
        private void GetNewRequests()
        {
            try
            {
                List<RequestUpdate> be_request_updates = ReadRequestsUpdates();
                // A null list means the server did not reply, so the deletion loop is skipped too.
                // An empty list from a successful reply deletes every local mission.
                if (be_request_updates != null)
                {
                    foreach (RequestUpdate be_request_update in be_request_updates)
                    {
                        BusinessEvents be = BusinessEventsManager.GetBusinessEvent(be_request_update.BeName);
                        // The else branch rebuilds both timestamps without their fraction of a
                        // second, so only differences of a whole second or more trigger an update.
                        // Local 10:00:00.400 vs server 10:00:00.900 are equal and no update runs;
                        // server 10:00:01 would.
                        if (be == null)
                        {
                            LogsManager.InsertLog(LogsType.AppWebService, string.Format("Demande ajout {0} ({1:dd/MM/yy HH:mm})", be_request_update.BeName, be_request_update.LastUpdate));
                            InsertRequest(be_request_update.BeName);
                        }
                        else if (new DateTime(be.LastUpdateBackOffice.Year, be.LastUpdateBackOffice.Month, be.LastUpdateBackOffice.Day, be.LastUpdateBackOffice.Hour, be.LastUpdateBackOffice.Minute, be.LastUpdateBackOffice.Second) < new DateTime(be_request_update.LastUpdate.Year, be_request_update.LastUpdate.Month, be_request_update.LastUpdate.Day, be_request_update.LastUpdate.Hour, be_request_update.LastUpdate.Minute, be_request_update.LastUpdate.Second))
                        {
                            LogsManager.InsertLog(LogsType.AppWebService, string.Format("Demande actualisation {0}" + "(avant : {1:dd/MM/yy HH:mm}, après : {2:dd/MM/yy HH:mm})", be_request_update.BeName, be.LastUpdateBackOffice, be_request_update.LastUpdate));
                            UpdateRequest(be_request_update.BeName);
                        }
                    }
                    foreach (BusinessEvents be_local in BusinessEventsManager.GetBusinessEvents())
                    {
                        // Each local mission's name is looked up among the names the server just
                        // returned; matching is by name only.
                        if (!be_request_updates.Select(Sl => Sl.BeName).Contains(be_local.Name))
                        { LogsManager.InsertLog(LogsType.AppWebService, string.Format("Suppression de la demande {0} par le serveur", be_local.Name)); BusinessEventsManager.DeleteBusinessEvent(be_local.Id); }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private List<RequestUpdate> ReadRequestsUpdates()
        {
            try
            {
                // The user and company ids form path segments of the URL; a null reply from
                // GetHttpRequest is passed on as null.
                string json_data = GetHttpRequest(string.Format("{0}/GetBusinessEventsList/{1}/{2}", BaseServiceAddress, UsersManager.GetUserId(), UsersManager.GetCompanyId()));
                if (json_data != null)
                { return JsonConvert.DeserializeObject<List<RequestUpdate>>(json_data); }
                else
                { return null; }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private void InsertRequest(string be_name)
        {
            try
            {
                // The fetched mission already carries a new PublicId, current dates and the
                // ReadyToLoad status set by ReadServiceBusinessEvent.
                BusinessEvents be = ReadServiceBusinessEvent(be_name);
                if (be != null)
                {
                    List<Tags> tags = null;
                    // Inventory and de-palletising missions are saved without fetching tags. All
                    // other types need their tag list first.
                    switch ((BusinessEvents.BusinessEventType)be.Type)
                    {
                        //Pour le moment les tournées d'inventaire et de dépaletisation ne sont jamais vides
                        case BusinessEvents.BusinessEventType.ShippingInventoried:
                        case BusinessEvents.BusinessEventType.ShippingUninventoried:
                            BusinessEventsManager.SaveBusinessEvent(be);
                            LogsManager.InsertLog(LogsType.AppWebService, string.Format("Insertion {0}", be_name));
                            break;
                        default:
                            tags = ReadServiceTags(be);
                            if (tags == null)
                            { LogsManager.InsertLog(LogsType.AppError, string.Format("Pas de retour service de {0}", be_name)); break; }
                            // The mission and its tags are stored only when the tag count equals
                            // TagsToScan plus TagsWharehouseMissing. Example: 8 to scan and 2
                            // missing require exactly 10 tags. On a mismatch nothing is stored, so
                            // the name stays unknown locally and insertion is tried again on the
                            // next run.
                            if (be.TagsToScan + be.TagsWharehouseMissing == tags.Count)
                            {
                                BusinessEventsManager.SaveBusinessEvent(be);
                                // Re-read after saving so the tags are linked to the PublicId of
                                // the stored record.
                                be = BusinessEventsManager.GetBusinessEvent(be_name);
                                foreach (Tags tag in tags)
                                {
                                    tag.IdBusinessEvents = be.PublicId;
                                    TagsManager.SaveTag(tag);
                                }
                            }
                            LogsManager.InsertLog(LogsType.AppWebService, string.Format("Insertion {0} ({1} ligne(s))", be_name, tags.Count()));
                            break;
                    }
                }
                else
                { LogsManager.InsertLog(LogsType.AppError, string.Format("Pas de retour service de {0}", be_name)); }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private void UpdateRequest(string be_name)
        {
            try
            {
                BusinessEvents be = ReadServiceBusinessEvent(be_name);
                if (be != null)
                {
                    // The mission row is updated before its tags are fetched, so it is refreshed
                    // even if the tag request then fails.
                    BusinessEventsManager.UpdateBusinessEvent(be);
                    switch ((BusinessEvents.BusinessEventType)be.Type)
                    {
                        //Pour le moment les tournées d'inventaire et de dépaletisation ne contiennent pas de tag
                        case BusinessEvents.BusinessEventType.ShippingInventoried:
                        case BusinessEvents.BusinessEventType.ShippingUninventoried:
                            break;
                        default:
                            List<Tags> tags = ReadServiceTags(be);
                            if (tags == null)
                            { LogsManager.InsertLog(LogsType.AppError, string.Format("Pas de retour service de {0}", be_name)); break; }
                            // The local record supplies both the Id and the PublicId used to match
                            // and link tags, not the values on the freshly fetched object.
                            BusinessEvents be_local = BusinessEventsManager.GetBusinessEvent(be_name);
                            foreach (Tags tag in tags)
                            { TagsManager.UpdateTag(be_local.Id, be_local.PublicId, tag); }
                            // Called after all the updates, with the full server list, so local
                            // tags that are no longer in that list are removed.
                            TagsManager.RemoveExtraTags(be_local.Id, tags);
                            break;
                    }
                }
                else
                { LogsManager.InsertLog(LogsType.AppError, string.Format("Pas de retour service de {0}", be_name)); }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private BusinessEvents ReadServiceBusinessEvent(string be_name)
        {
            try
            {
                // A "/" in the name would add an extra URL path segment, so it is replaced by "€"
                // before the name is appended.
                string json_data = GetHttpRequest(string.Format("{0}/GetBusinessEvent/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetUserId(), UsersManager.GetCompanyId(), be_name.Replace("/", "€")));
                if (json_data != null)
                {
                    BusinessEvents be = JsonConvert.DeserializeObject<BusinessEvents>(json_data);
                    // These fields are set locally, overwriting whatever the JSON held; a null
                    // deserialisation result falls through and returns null.
                    if (be != null)
                    { be.PublicId = System.Guid.NewGuid().ToString(); be.CreationDate = System.DateTime.Now; be.LastUpdateDate = System.DateTime.Now; be.Status = (int)BusinessEvents.BusinessEventStatus.ReadyToLoad; return be; }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        // Three outcomes: null when the server did not reply, an empty list for an empty reply or
        // a null mission, otherwise the deserialised tags.
        private List<Tags> ReadServiceTags(BusinessEvents be)
        {
            try
            {
                List<Tags> tags = new List<Tags>();
                if (be != null)
                {
                    string json_data = GetHttpRequest(string.Format("{0}/GetTags/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetUserId(), UsersManager.GetCompanyId(), be.Name.Replace("/", "€")));
                    if (json_data == null)
                    { return null; }
                    if (!string.IsNullOrEmpty(json_data))
                    { tags = JsonConvert.DeserializeObject<List<Tags>>(json_data); }
                }
                return tags;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        #endregion

        #region Mission's sending
        private void SendFinishedRequests()
        {
            try
            {
                // Each call pushes missions of one type in one status. Retrieval and purchasing
                // missions are sent only when supplier-checked or cancelled, the other types also
                // while unloading or unloaded.
                SendRequests(BusinessEvents.BusinessEventType.ShippingRetreival, BusinessEvents.BusinessEventStatus.SupplierChecked);
                SendRequests(BusinessEvents.BusinessEventType.ShippingRetreival, BusinessEvents.BusinessEventStatus.Cancelled);
                SendRequests(BusinessEvents.BusinessEventType.ShippingRefilling, BusinessEvents.BusinessEventStatus.SupplierChecked);
                SendRequests(BusinessEvents.BusinessEventType.ShippingRefilling, BusinessEvents.BusinessEventStatus.Unloading);
                SendRequests(BusinessEvents.BusinessEventType.ShippingRefilling, BusinessEvents.BusinessEventStatus.Unloaded);
                SendRequests(BusinessEvents.BusinessEventType.ShippingRefilling, BusinessEvents.BusinessEventStatus.Cancelled);
                SendRequests(BusinessEvents.BusinessEventType.ShippingPurchasing, BusinessEvents.BusinessEventStatus.SupplierChecked);
                SendRequests(BusinessEvents.BusinessEventType.ShippingPurchasing, BusinessEvents.BusinessEventStatus.Cancelled);
                SendRequests(BusinessEvents.BusinessEventType.ShippingInventoried, BusinessEvents.BusinessEventStatus.SupplierChecked);
                SendRequests(BusinessEvents.BusinessEventType.ShippingInventoried, BusinessEvents.BusinessEventStatus.Unloading);
                SendRequests(BusinessEvents.BusinessEventType.ShippingInventoried, BusinessEvents.BusinessEventStatus.Unloaded);
                SendRequests(BusinessEvents.BusinessEventType.ShippingInventoried, BusinessEvents.BusinessEventStatus.Cancelled);
                SendRequests(BusinessEvents.BusinessEventType.ShippingUninventoried, BusinessEvents.BusinessEventStatus.SupplierChecked);
                SendRequests(BusinessEvents.BusinessEventType.ShippingUninventoried, BusinessEvents.BusinessEventStatus.Unloading);
                SendRequests(BusinessEvents.BusinessEventType.ShippingUninventoried, BusinessEvents.BusinessEventStatus.Unloaded);
                SendRequests(BusinessEvents.BusinessEventType.ShippingUninventoried, BusinessEvents.BusinessEventStatus.Cancelled);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private void SendRequests(BusinessEvents.BusinessEventType type, BusinessEvents.BusinessEventStatus status)
        {
            try
            {
                int Status = (int)status; int Type = (int)type;
                // Public ids of checks that have reached the SupplierCheck status; missions tied
                // to any other check are held back.
                List<string> endedChecks = CheckManager.GetChecks().Where(Whr => Whr.Status == (int)Checks.CheckContextStatus.SupplierCheck).Select(Sel => Sel.PublicId).ToList();
                // A mission qualifies when it matches both type and status and either has no check
                // or its check is in the list above.
                List<BusinessEvents> bes = BusinessEventsManager.GetBusinessEvents().Where(Whr => Whr.Status == Status && Whr.Type == Type && (string.IsNullOrEmpty(Whr.CheckId) || endedChecks.Contains(Whr.CheckId))).ToList();
                foreach (BusinessEvents be in bes)
                {
                    string operation_result = SendRequest(be);
                    LogsType logs_type = LogsType.AppWebService;
                    // SendRequest marks failures by starting its text with "Erreur"; anything
                    // else, including an empty string, is logged as a web-service event.
                    if (operation_result.StartsWith("Erreur"))
                    { logs_type = LogsType.AppError; }
                    LogsManager.InsertLog(logs_type, operation_result);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        // Sends every tag first, deleting each locally once the server accepts it, and posts the
        // mission itself only when no tag failed. If one tag of five fails, four are sent and
        // deleted, and the mission stays local so the next run resends only the remaining tag and
        // then the mission.
        private string SendRequest(BusinessEvents be)
        {
            try
            {
                string operation_result = "";
                if (be != null)
                {
                    //Sending tags
                    int sent_tag_no = 0;
                    List<Tags> tags = TagsManager.GetTags(be.Id);
                    foreach (Tags tag in tags)
                    {
                        string json_tag = Commons.ConvertToJson(tag);
                        if (PostHttpRequest(string.Format("{0}/PostTag/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId()), json_tag))
                        { sent_tag_no++; TagsManager.DeleteTag(be.Id, tag.Id, false); }
                        else
                        { operation_result += string.Format("Erreur transmission tag {0}. ", tag.DetailTag); }
                    }
                    // Any tag failure has already written text here, which blocks sending the
                    // mission in this run.
                    if (string.IsNullOrEmpty(operation_result))
                    {
                        //Sending businessEvents
                        string json_be = Commons.ConvertToJson(be);
                        // The mission is deleted locally only after the server accepts it;
                        // sent_tag_no counts only tags sent in this call.
                        if (PostHttpRequest(string.Format("{0}/PostBusinessEvent/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId()), json_be))
                        { BusinessEventsManager.DeleteBusinessEvent(be.Id); operation_result = string.Format("Envoi au serveur {0} ({1} flashages)", be.BoName, sent_tag_no); }
                        else
                        { operation_result = string.Format("Erreur envoi au serveur {0} ({1} flashages envoyé(s))", be.BoName, sent_tag_no); }
                    }
                }
                return operation_result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private void SendFinishedLogs()
        {
            try
            {
                // Midnight of the current day. Only logs dated strictly before it are sent, so
                // today's logs stay on the device until the next day.
                DateTime Today = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
                List<Logs> logs = LogsManager.GetLogs().Where(Whr => Whr.Date < Today).ToList();
                foreach (Logs log in logs)
                {
                    //Sending logs
                    string json_log = Commons.ConvertToJson(log);
                    // A log is deleted only once the server accepts it; failed ones stay and are
                    // retried on later runs.
                    if (PostHttpRequest(string.Format("{0}/PostLog/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId()), json_log))
                    { LogsManager.DeleteLog(log.Id); }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        private void SendFinishedChecks()
        {
            try
            {
                // Only checks in the SupplierCheck status are candidates for sending.
                List<Checks> checks = CheckManager.GetChecks().Where(Whr => Whr.Status == (int)Checks.CheckContextStatus.SupplierCheck).ToList();
                foreach (Checks check in checks)
                {
                    // A check is held back while any local mission still refers to its PublicId.
                    if (BusinessEventsManager.GetBusinessEvents().Where(Whr => Whr.CheckId == check.PublicId).Count() == 0)
                    {
                        LogsManager.InsertLog(LogsType.AppWebService, string.Format("Envoi au serveur de la signature {0}", check.OperationPoint));
                        // The signature picture must be uploaded, or already absent, before the
                        // check record is posted, and the check is deleted only after both
                        // succeed.
                        if (UploadFileToServer(check.PictureFileName))
                        {
                            string json_check = Commons.ConvertToJson(check);
                            if (PostHttpRequest(string.Format("{0}/PostCheck/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId()), json_check))
                            { CheckManager.DeleteCheck(check.Id); }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        // Returns true when the upload succeeds or when the file no longer exists on disk, so a
        // picture deleted by an earlier upload does not block its check. A null or empty name
        // returns false and the check stays local.
        private bool UploadFileToServer(string fileName)
        {
            try
            {
                bool operation_result = false;
                if (!String.IsNullOrEmpty(fileName))
                {
                    string path = System.IO.Path.Combine(DroidSystemManager.GetCheckPicturesFolder(), fileName);
                    if (File.Exists(path))
                    {
                        // The file name and its size in bytes are passed as URL path segments
                        // alongside the equipment, user and company ids.
                        string query = string.Format("{0}/PostFile/{1}/{2}/{3}/{4}/{5}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId(), Path.GetFileName(path), new FileInfo(path).Length);
                        // The local picture is deleted only after the server confirms the upload.
                        if (PostHttpRequestUploadFile(query, path))
                        { File.Delete(path); operation_result = true; }
                        else
                        { LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : Le fichier {1} n'a pas été transmis.", new StackFrame().GetMethod().Name, System.IO.Path.GetFileName(path))); }
                    }
                    else
                    { operation_result = true; }
                }
                return operation_result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        #endregion

        #region Http requests
        // Any failure while getting or reading the response returns null, which callers treat as
        // "no reply". A successful empty body returns an empty string instead.
        public string GetHttpRequest(string siteUrl)
        {
            try
            {
                // Only a failure to build the request, such as a malformed URL, reaches the outer
                // catch and is rethrown.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(siteUrl));

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        Stream stream = response.GetResponseStream();
                        string result = "";
                        using (StreamReader reader = new System.IO.StreamReader(stream))
                        { result = reader.ReadToEnd(); }
                        return result;
                    }
                }
                catch
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        public bool PostHttpRequest(string siteUrl, string data)
        {
            try
            {
                // Sends the JSON as UTF-8 bytes, and ContentLength counts bytes rather than
                // characters, so accented text is measured correctly.
                byte[] dataBytes = new UTF8Encoding().GetBytes(data);  //encode the data

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(siteUrl));
                request.Method = "POST";
                request.ContentType = "text/plain";
                request.ContentLength = dataBytes.Length;

                // Writing the body sits outside the inner try, so a connection failure here is
                // wrapped and rethrown, which ends the whole run.
                using (Stream stream = request.GetRequestStream())
                { stream.Write(dataBytes, 0, dataBytes.Length); }

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        Stream stream = response.GetResponseStream();
                        string result = "";
                        using (StreamReader reader = new StreamReader(stream))
                        { result = reader.ReadToEnd(); }
                        // Success requires the body to be exactly "true": "True", a quoted
                        // "\"true\"" or a padded value all count as failure.
                        return result == "true";
                    }
                }
                catch (Exception ex)
                {
                    LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : {1}", new StackFrame().GetMethod().Name, ex.Message));
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        // Same exchange as PostHttpRequest, but the body is the raw file content; it returns false
        // and logs when the file is missing or the response fails.
        public bool PostHttpRequestUploadFile(string siteUrl, string filePath)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(siteUrl));
                request.Method = "POST";
                request.ContentType = "text/plain";

                // Checked again here even though the caller already tested it, so a missing file
                // returns false instead of throwing.
                if (File.Exists(filePath))
                {
                    byte[] dataBytes = File.ReadAllBytes(filePath);  //encode the data
                    request.ContentLength = dataBytes.Length;

                    using (Stream stream = request.GetRequestStream())
                    { stream.Write(dataBytes, 0, dataBytes.Length); }

                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            Stream stream = response.GetResponseStream();
                            string result = "";
                            using (StreamReader reader = new StreamReader(stream))
                            { result = reader.ReadToEnd(); }
                            return result == "true";
                        }
                    }
                    catch (Exception ex)
                    {
                        LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : {1}", new StackFrame().GetMethod().Name, ex.Message));
                        return false;
                    }
                }
                else
                { LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : fichier {1} absent", new StackFrame().GetMethod().Name, filePath)); return false; }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erreur {0} : {1}.", new StackFrame().GetMethod().Name, ex.Message), ex);
            }
        }
        #endregion

        // The network counts as active only if the back-office answers the test call.
        private bool IsNetworkActive() //Please not we consider that the network is not active if we can't establish a connexion with the BO Host!
        {
            try
            {
                SetServerBaseAddress();
                // When GetHttpRequest returns null, Contains throws and the catch below turns that
                // into false, like a reply without the expected text.
                return GetHttpRequest(string.Format("{0}/Test/{1}/{2}", BaseServiceAddress, UsersManager.GetUserId(), UsersManager.GetCompanyId())).Contains("Callavio Services fonctionne");
            }
            catch
            {
                return false;
            }
        }
        
        // Used for a manual connection test: it takes testMode as an argument instead of reading
        // the service state, and it returns either the server's message or the exception message
        // rather than throwing.
        public static string GetServeurTestMessage(bool testMode)
        {
            try
            {
                // A configured "ServerAddress" preference overrides testMode here as well.
                string BaseServiceAddress = GetServerBaseAddress(testMode);
                string operationResult = string.Format("{0}/TestFull/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId());
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/TestFull/{1}/{2}/{3}", BaseServiceAddress, UsersManager.GetEquipmentId(), UsersManager.GetUserId(), UsersManager.GetCompanyId()));
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                { operationResult = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8).ReadToEnd(); }
                // Every double quote becomes a space before trimming, so a JSON string reply loses
                // its surrounding quotes. Example: "\"Service OK<br>Base OK\"" becomes "Service
                // OK\nBase OK" after the next line.
                operationResult = operationResult.Replace('"', ' ').Trim();
                operationResult = operationResult.Replace("<br>", "\n");
                LogsManager.InsertLog(LogsType.AppWebService, string.Format("Test service : {0}", operationResult));
                return operationResult;
            }
            catch (Exception ex)
            {
                LogsManager.InsertLog(LogsType.AppError, string.Format("Erreur {0} : {1}", new StackFrame().GetMethod().Name, ex.Message));
                // Returning the message lets the caller display the failure text directly.
                return ex.Message;
            }
        }

        #endregion
    }

    /// <summary>
    /// One entry of the GetBusinessEventsList reply: a mission name and the server's last update
    /// time, compared with the local LastUpdateBackOffice.
    /// </summary>
    public class RequestUpdate
    {
        /// <summary>
        /// Parameterless constructor so Json.NET can create instances during deserialisation.
        /// </summary>
        public RequestUpdate()
        { }
        public RequestUpdate(string be_name, DateTime last_update)
        { BeName = be_name; LastUpdate = last_update; }
        public string BeName { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
