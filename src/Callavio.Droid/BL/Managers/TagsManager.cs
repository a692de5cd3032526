/*
 * Manages the tags of business events. It lists them, counts them by status or by scanned
 * quantity, records scans coming from the screens, and reconciles them with tags sent by the back
 * office. A tag points to its event through the event's PublicId, so lookups by event Id first
 * resolve that PublicId and then filter the whole Tags table. Each scan path reloads the stored
 * event, asks BusinessEventsManager whether scanning is allowed, raises the event's status on its
 * first scan, then saves the tag and writes a log row. The quantity and scan-all paths call
 * ScanTag for each tag, so each tag passes those same checks. String results carry a message, bool
 * results success, and int results a count or an Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Callavio.DAL;

namespace Callavio.BL.Managers
{
    public class TagsManager
    {
        /// <summary>
        /// Messages returned by the string scan methods when the event or the quantity is refused.
        /// </summary>
        private const string MessageUnknownBusinessEvent = "Demande introuvable.";
        private const string MessageScanNotAllowed = "Flashage non autorisé pour cette demande.";
        private const string MessageWrongQuantity = "Quantité incorrecte : saisissez un nombre entier positif.";

        public TagsManager()
        {
        }

        //#############################################################
        // GET METHODS
        //#############################################################
        public static List<Tags> GetTags(int beId)
        {
            // An unknown event Id gives an empty list rather than null.
            BusinessEvents be = BusinessEventsManager.GetBusinessEvent(beId);
            if (be == null)
            {
                return new List<Tags>();
            }
            return GetTags(be.PublicId);
        }

        // Tags.IdBusinessEvents holds the business event's PublicId
        public static List<Tags> GetTags(string publicId)
        {
            // An empty PublicId returns no tags, so tags whose event reference is empty are not
            // listed through here.
            if (string.IsNullOrEmpty(publicId))
            {
                return new List<Tags>();
            }
            // The whole table is read and filtered in memory, keeping the repository's ascending
            // Id order.
            return new List<Tags>(DataBaseRepository.GetTags()).FindAll(Whr => Whr.IdBusinessEvents == publicId);
        }

        //#############################################################
        // COUNT METHODS
        //#############################################################
        public static int GetTagsCheckedCount(IList<Tags> tags)
        {
            return GetTagsCheckedCount(tags, false);
        }

        // quantity: the sum of the scanned quantities, else the number of tags
        public static int GetTagsCheckedCount(IList<Tags> tags, bool quantity)
        {
            // With quantity on, two checked tags of quantity 3 and 2 give 5; with it off they give
            // 2.
            return CountTags(tags, Whr => Whr.Status == (int)Tags.TagStatusType.Checked, quantity);
        }

        public static int GetTagsMissedCount(IList<Tags> tags)
        {
            return CountTags(tags, Whr => Whr.Status == (int)Tags.TagStatusType.Missing, false);
        }

        public static int GetTagsImproperCount(IList<Tags> tags)
        {
            return CountTags(tags, Whr => Whr.Status == (int)Tags.TagStatusType.Improper, false);
        }

        public static int GetTagsWharehouseMissingCount(IList<Tags> tags)
        {
            return CountTags(tags, Whr => Whr.Status == (int)Tags.TagStatusType.WharehouseMissing, false);
        }

        // the tags handled (any status but unknow)
        public static int GetTagsCount(IList<Tags> tags, bool quantity)
        {
            return CountTags(tags, Whr => Whr.Status != (int)Tags.TagStatusType.unknow, quantity);
        }

        /// <summary>
        /// A null list counts 0. In quantity mode, ScanQuantity is summed over the matching tags
        /// and cast to int; otherwise the matching tags are counted.
        /// </summary>
        private static int CountTags(IList<Tags> tags, Func<Tags, bool> filter, bool quantity)
        {
            if (tags == null)
            {
                return 0;
            }
            if (quantity)
            {
                return (int)tags.Where(filter).Sum(Sm => Sm.ScanQuantity);
            }
            return tags.Count(filter);
        }

        // one line of the client check's text
        public static string GetTagsCountDescription(BusinessEvents be)
        {
            if (be == null)
            {
                return "";
            }

            List<Tags> tags = GetTags(be.PublicId);
            bool quantity = IsQuantityBusinessEvent(be);
            // TagsToScan is the expected total. When it is 0 or less, the total is counted from
            // the tags, leaving out warehouse-missing ones. For example, checked, missing,
            // warehouse-missing and unknown tags give a total of 3.
            int total = be.TagsToScan;
            if (total <= 0)
            {
                total = CountTags(tags, Whr => Whr.Status != (int)Tags.TagStatusType.WharehouseMissing, quantity);
            }

            // The checked figure uses quantities for quantity event types, while the missing and
            // improper figures always count tags.
            string description = string.Format("{0} {1} : {2} validé(s) / {3}, {4} absent(s), {5} non conforme(s)",
                BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)be.Type), be.BoName,
                GetTagsCheckedCount(tags, quantity), total, GetTagsMissedCount(tags), GetTagsImproperCount(tags));

            int wharehouseMissing = GetTagsWharehouseMissingCount(tags);
            if (wharehouseMissing > 0)
            {
                // The warehouse-missing part is added only when there is at least one such tag.
                description += string.Format(", {0} infructueux", wharehouseMissing);
            }
            return description;
        }

        //#############################################################
        // SCAN METHODS
        //#############################################################

        // a known tag scanned: decided on the stored business event of the tag (screens hold grouped or stale copies)
        public static bool ScanTag(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be, Tags tag, Tags.ScanSourceType scanSource, Tags.TagStatusType status)
        {
            if (tag == null)
            {
                return false;
            }

            // The event is taken from the database through the tag's own event PublicId, and the
            // scan is refused if that event is gone or not open to scanning in this context.
            BusinessEvents storedBe = BusinessEventsManager.GetPublicBusinessEvent(tag.IdBusinessEvents);
            if (storedBe == null || !BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, storedBe))
            {
                return false;
            }

            // The stored tag is reloaded so the screen's copy cannot overwrite fields changed in
            // the database since it was read.
            Tags storedTag = DataBaseRepository.GetTag(tag.Id);
            if (storedTag == null)
            {
                return false;
            }

            // repeated scan
            if (status == Tags.TagStatusType.Checked && storedTag.Status == (int)Tags.TagStatusType.Checked)
            {
                return false;
            }

            IncreaseStatusOnFirstScan(workingContext, storedBe);

            // the status change may have reset the tags
            storedTag = DataBaseRepository.GetTag(tag.Id);
            if (storedTag == null)
            {
                return false;
            }
            storedTag.Status = (int)status;
            storedTag.ScanSource = (int)scanSource;
            storedTag.ScanDate = DateTime.Now;
            // Only status, source and date change; the other stored fields are kept.
            DataBaseRepository.SaveTags(storedTag);

            // The caller's copy gets the same values, so the screen shows the scan without
            // reloading.
            tag.Status = storedTag.Status;
            tag.ScanSource = storedTag.ScanSource;
            tag.ScanDate = storedTag.ScanDate;

            LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Flashage {0} ({1}) de l'étiquette {2} : {3}",
                storedBe.BoName, Tags.GetScanSourceTypeDescription(scanSource), storedTag.DetailTag, Tags.GetTagStatusDescription(status)));
            return true;
        }

        // a new label scanned (DDR code entry, VI camera)
        public static bool ScanNewTag(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be, string code)
        {
            if (be == null || string.IsNullOrEmpty(code))
            {
                return false;
            }

            // The event is reloaded by its Id, and the scan is refused if the event is gone or not
            // open to scanning.
            BusinessEvents storedBe = BusinessEventsManager.GetBusinessEvent(be.Id);
            if (storedBe == null || !BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, storedBe))
            {
                return false;
            }

            // An empty RegexDetail accepts any code. An invalid pattern refuses it and logs an
            // error.
            if (!IsTagMatching(storedBe, code))
            {
                LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Etiquette {0} refusée pour {1} : format non conforme", code, storedBe.BoName));
                return false;
            }

            // Unless the event allows duplicates, a code already present among its tags, whatever
            // its status, is refused.
            if (!storedBe.WithDuplicates && GetTags(storedBe.PublicId).Exists(Whr => Whr.DetailTag == code))
            {
                LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Etiquette {0} refusée pour {1} : déjà flashée", code, storedBe.BoName));
                return false;
            }

            IncreaseStatusOnFirstScan(workingContext, storedBe);

            // The new tag is created checked, with quantity 1 and an empty key.
            Tags tag = new Tags(storedBe.PublicId, code, Tags.TagStatusType.Checked, 1, "");
            tag.ScanSource = (int)Tags.ScanSourceType.barcode;
            tag.ScanDate = DateTime.Now;
            SaveTag(tag);

            LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Ajout de l'étiquette {0} ({1}) à {2}",
                code, Tags.GetScanSourceTypeDescription(Tags.ScanSourceType.barcode), storedBe.BoName));
            return true;
        }

        // a quantity of a format (VNI): the format is one of the labels of the business event's ItemTypeList
        public static string ScanNewTag(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be, string type, string quantity)
        {
            long scanQuantity;
            // The quantity must be plain digits after Trim, because NumberStyles.None rejects
            // signs, separators and decimals. For example, ' 12 ' passes, while '1,5', '-3' and
            // '0' all give MessageWrongQuantity. The quantity is checked before the event is
            // looked up.
            if (string.IsNullOrEmpty(quantity) || !long.TryParse(quantity.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out scanQuantity) || scanQuantity <= 0)
            {
                return MessageWrongQuantity;
            }

            if (be == null)
            {
                return MessageUnknownBusinessEvent;
            }
            BusinessEvents storedBe = BusinessEventsManager.GetBusinessEvent(be.Id);
            if (storedBe == null)
            {
                return MessageUnknownBusinessEvent;
            }
            if (!BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, storedBe))
            {
                return MessageScanNotAllowed;
            }

            string key;
            string label;
            // When no format matches, an empty type and an unknown type get different messages.
            if (!FindItemType(storedBe.ItemTypeList, type, out key, out label))
            {
                if (string.IsNullOrEmpty(type))
                {
                    return "Aucun format sélectionné.";
                }
                return string.Format("Format inconnu : {0}", type);
            }

            IncreaseStatusOnFirstScan(workingContext, storedBe);

            // The new checked tag is built from the format's label, the entered quantity and the
            // format's key.
            Tags tag = new Tags(storedBe.PublicId, label, Tags.TagStatusType.Checked, scanQuantity, key);
            tag.ScanSource = (int)Tags.ScanSourceType.quantity;
            tag.ScanDate = DateTime.Now;
            SaveTag(tag);

            string message = string.Format("Ajout de {0} {1}", scanQuantity, label);
            LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("{0} ({1}) à {2}",
                message, Tags.GetScanSourceTypeDescription(Tags.ScanSourceType.quantity), storedBe.BoName));
            // The same message is logged with the source and event name, and returned to the
            // caller.
            return message;
        }

        // quantity entry: the quantity of a tag left for edition, else a number of tags to check
        public static string ScanTags(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be, int count)
        {
            if (be == null)
            {
                return MessageUnknownBusinessEvent;
            }
            if (count <= 0)
            {
                return MessageWrongQuantity;
            }

            // a grouped copy (no PublicId) stands for the business events of its group
            List<BusinessEvents> businessEvents = new List<BusinessEvents>();
            // A grouped copy is resolved to its events by client, destination address, destination
            // name, creation date and type.
            if (string.IsNullOrEmpty(be.PublicId))
            {
                businessEvents.AddRange(BusinessEventsManager.GetBusinessEvents(be.ClientId, be.DestAddress, be.DestName, be.CreationDate, be.Type));
            }
            else
            {
                BusinessEvents storedBe = BusinessEventsManager.GetBusinessEvent(be.Id);
                if (storedBe != null)
                {
                    businessEvents.Add(storedBe);
                }
            }
            if (businessEvents.Count == 0)
            {
                return MessageUnknownBusinessEvent;
            }

            List<Tags> tags = new List<Tags>();
            foreach (BusinessEvents bsnEvt in businessEvents)
            {
                // Only tags still in unknown status are candidates.
                tags.AddRange(GetTags(bsnEvt.PublicId).FindAll(Whr => Whr.Status == (int)Tags.TagStatusType.unknow));
            }

            // quantity of a tag (missing articles)
            Tags editedTag = tags.Find(Whr => Whr.ScanSource == (int)Tags.ScanSourceType.QuantityEdition);
            if (editedTag != null)
            {
                if (!ScanTag(workingContext, be, editedTag, Tags.ScanSourceType.QuantityEdition, Tags.TagStatusType.Checked))
                {
                    return MessageScanNotAllowed;
                }

                // The tag is reloaded after ScanTag saved it, so that writing the quantity keeps
                // the new checked status.
                Tags storedTag = DataBaseRepository.GetTag(editedTag.Id);
                if (storedTag != null)
                {
                    long oldQuantity = storedTag.ScanQuantity;
                    storedTag.ScanQuantity = count;
                    DataBaseRepository.SaveTags(storedTag);
                    LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Modification de la quantité de l'étiquette {0} : {1} > {2}", storedTag.DetailTag, oldQuantity, count));
                }
                return string.Format("Quantité modifiée : {0}", count);
            }

            // number of tags
            int validated = 0;
            // Pending tags are tried in Id order until count of them are validated. Refused ones
            // are not counted, so fewer than count can be validated; for example, count 3 over 5
            // pending tags stops after the third accepted one.
            foreach (Tags tag in tags)
            {
                if (validated >= count)
                {
                    break;
                }
                if (ScanTag(workingContext, be, tag, Tags.ScanSourceType.quantity, Tags.TagStatusType.Checked))
                {
                    validated++;
                }
            }
            return string.Format("{0} étiquette(s) validée(s)", validated);
        }

        // every tag of the business event not yet scanned (VI "flash all")
        public static string ScanAllBeTags(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be)
        {
            if (be == null)
            {
                return MessageUnknownBusinessEvent;
            }
            BusinessEvents storedBe = BusinessEventsManager.GetBusinessEvent(be.Id);
            if (storedBe == null)
            {
                return MessageUnknownBusinessEvent;
            }
            if (!BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, storedBe))
            {
                return MessageScanNotAllowed;
            }

            int scanned = 0;
            // Each unknown tag goes through ScanTag with the handMade source, and only accepted
            // ones are counted.
            foreach (Tags tag in GetTags(storedBe.PublicId).FindAll(Whr => Whr.Status == (int)Tags.TagStatusType.unknow))
            {
                if (ScanTag(workingContext, storedBe, tag, Tags.ScanSourceType.handMade, Tags.TagStatusType.Checked))
                {
                    scanned++;
                }
            }
            return string.Format("{0} étiquette(s) flashée(s)", scanned);
        }

        // a missing label declared from the label menu (DDR, LF)
        public static bool ScanMissingTag(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be)
        {
            if (be == null)
            {
                return false;
            }
            BusinessEvents storedBe = BusinessEventsManager.GetBusinessEvent(be.Id);
            if (storedBe == null || !BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, storedBe))
            {
                return false;
            }

            IncreaseStatusOnFirstScan(workingContext, storedBe);

            // The description of the missing status is used as the label, so each missing tag
            // added this way has the same DetailTag.
            string detailTag = Tags.GetTagStatusDescription(Tags.TagStatusType.Missing);
            Tags tag = new Tags(storedBe.PublicId, detailTag, Tags.TagStatusType.Missing, 1, "");
            tag.ScanSource = (int)Tags.ScanSourceType.contextMenu;
            tag.ScanDate = DateTime.Now;
            SaveTag(tag);

            LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Ajout d'une étiquette {0} ({1}) à {2}",
                detailTag, Tags.GetScanSourceTypeDescription(Tags.ScanSourceType.contextMenu), storedBe.BoName));
            return true;
        }

        // the warning shown before a label menu choice that would cancel the business event, empty otherwise
        public static string CheckMenuScanTag(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents be, IList<Tags> tags, UsersManager.ContextMenuTagType contextMenuTag)
        {
            if (be == null || tags == null || tags.Count == 0)
            {
                return "";
            }
            // Only the archive choices for missing or improper labels can lead to cancelling the
            // event.
            if (contextMenuTag != UsersManager.ContextMenuTagType.missingArchive && contextMenuTag != UsersManager.ContextMenuTagType.improperArchive)
            {
                return "";
            }
            if (!BusinessEventsManager.IsBusinessEventScanAllowed(workingContext, be))
            {
                return "";
            }

            // Warns when, counting the tag about to be marked, every tag would be missing or
            // improper. For example, 4 tags with 2 missing and 1 improper give 2 + 1 + 1 = 4,
            // which reaches 4, so the warning is returned.
            if (GetTagsMissedCount(tags) + GetTagsImproperCount(tags) + 1 >= tags.Count)
            {
                return string.Format("Toutes les étiquettes seront absentes ou non conformes : la demande {0} sera annulée. Confirmez-vous ?", be.BoName);
            }
            return "";
        }

        //#############################################################
        // INSERT UPDATE DELETE
        //#############################################################
        public static int SaveTag(Tags tag)
        {
            return DataBaseRepository.SaveTags(tag);
        }

        // tags back to be scanned again (unloading)
        public static int ResetScanTags(int beId)
        {
            int count = 0;
            foreach (Tags tag in GetTags(beId))
            {
                // Warehouse-missing status is kept, while the source is cleared on every tag, so
                // IsTagHandled sees them all as unhandled again.
                if (tag.Status != (int)Tags.TagStatusType.WharehouseMissing)
                {
                    tag.Status = (int)Tags.TagStatusType.unknow;
                }
                tag.ScanSource = (int)Tags.ScanSourceType.unknow;
                DataBaseRepository.SaveTags(tag);
                count++;
            }
            // Returns the number of tags saved, which is every tag of the event.
            return count;
        }

        // a tag from the back office: the local tag of the same label is updated, else the tag is added
        public static int UpdateTag(int beId, string bePublicId, Tags tag)
        {
            if (tag == null)
            {
                return 0;
            }

            // bePublicId is used when given; beId is looked up only when it is empty.
            string publicId = bePublicId;
            if (string.IsNullOrEmpty(publicId))
            {
                BusinessEvents be = BusinessEventsManager.GetBusinessEvent(beId);
                if (be == null)
                {
                    return 0;
                }
                publicId = be.PublicId;
            }

            // The local tag is matched by DetailTag within the event, and the first match is used.
            Tags localTag = GetTags(publicId).Find(Whr => Whr.DetailTag == tag.DetailTag);
            if (localTag == null)
            {
                // The back office's Id is cleared so that SaveTags inserts the tag instead of
                // matching it against a local row with that Id.
                tag.Id = 0;
                tag.IdBusinessEvents = publicId;
                int id = SaveTag(tag);
                LogsManager.InsertLog(Logs.LogsType.AppWebService, string.Format("Ajout de l'étiquette {0} par le serveur", tag.DetailTag));
                return id;
            }

            // Only MasterTypeTag, MasterTag, TagKey and ScanQuantity are taken from the server, so
            // local status and scan fields survive. Each change adds a part such as "quantité '2'
            // > '5' ", and the row is saved only when something differs.
            string message = "";
            if (localTag.MasterTypeTag != tag.MasterTypeTag)
            {
                message += string.Format("type maître '{0}' > '{1}' ", localTag.MasterTypeTag, tag.MasterTypeTag);
                localTag.MasterTypeTag = tag.MasterTypeTag;
            }
            if (localTag.MasterTag != tag.MasterTag)
            {
                message += string.Format("maître '{0}' > '{1}' ", localTag.MasterTag, tag.MasterTag);
                localTag.MasterTag = tag.MasterTag;
            }
            if (localTag.TagKey != tag.TagKey)
            {
                message += string.Format("clé '{0}' > '{1}' ", localTag.TagKey, tag.TagKey);
                localTag.TagKey = tag.TagKey;
            }
            if (localTag.ScanQuantity != tag.ScanQuantity)
            {
                message += string.Format("quantité '{0}' > '{1}' ", localTag.ScanQuantity, tag.ScanQuantity);
                localTag.ScanQuantity = tag.ScanQuantity;
            }

            if (!string.IsNullOrEmpty(message))
            {
                SaveTag(localTag);
                LogsManager.InsertLog(Logs.LogsType.AppWebService, string.Format("Actualisation de l'étiquette {0} : {1}", localTag.DetailTag, message.Trim()));
            }
            // The local Id is returned even when nothing changed.
            return localTag.Id;
        }

        // the local tags that the back office no longer lists are deleted;
        // tags already handled on the device (scanned, or added by a scan) are kept
        public static int RemoveExtraTags(int beId, List<Tags> tags)
        {
            if (tags == null)
            {
                return 0;
            }

            // Tags are compared by DetailTag only. An empty server list removes every unhandled
            // local tag, while a null list removes nothing.
            List<string> serverTags = tags.Select(Sel => Sel.DetailTag).ToList();
            int count = 0;
            foreach (Tags localTag in GetTags(beId))
            {
                if (!serverTags.Contains(localTag.DetailTag) && !IsTagHandled(localTag))
                {
                    LogsManager.InsertLog(Logs.LogsType.AppWebService, string.Format("Suppression de l'étiquette {0} par le serveur", localTag.DetailTag));
                    // The log flag is false because the server deletion has just been logged.
                    count += DeleteTag(beId, localTag.Id, false);
                }
            }
            return count;
        }

        public static int DeleteTag(int beId, int tagId, bool log)
        {
            // An unknown tag Id returns 0 without any log row.
            Tags tag = DataBaseRepository.GetTag(tagId);
            if (tag == null)
            {
                return 0;
            }
            if (log)
            {
                LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Suppression de l'étiquette {0}", tag.DetailTag));
            }
            return DataBaseRepository.DeleteTags(tagId);
        }

        //#############################################################
        // PRIVATE METHODS
        //#############################################################
        private static void IncreaseStatusOnFirstScan(BusinessEventsManager.WorkingContextType workingContext, BusinessEvents storedBe)
        {
            // Raises the event's status when BusinessEventsManager reports this as its first scan
            // in the context. Every caller does this before saving its tag.
            if (BusinessEventsManager.IsBusinessEventFirstScan(workingContext, storedBe))
            {
                BusinessEventsManager.IncreaseBusinessEventStatus(storedBe.Id);
            }
        }

        private static bool IsQuantityBusinessEvent(BusinessEvents be)
        {
            // Shipping refilling, purchasing and uninventoried events are counted by quantity in
            // GetTagsCountDescription.
            switch ((BusinessEvents.BusinessEventType)be.Type)
            {
                case BusinessEvents.BusinessEventType.ShippingRefilling:
                case BusinessEvents.BusinessEventType.ShippingPurchasing:
                case BusinessEvents.BusinessEventType.ShippingUninventoried:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsTagHandled(Tags tag)
        {
            // A tag counts as handled when a scan source is set, or its status is neither unknown
            // nor warehouse-missing. For example, a checked tag or one with a barcode source is
            // kept by RemoveExtraTags.
            return tag.ScanSource != (int)Tags.ScanSourceType.unknow
                || (tag.Status != (int)Tags.TagStatusType.unknow && tag.Status != (int)Tags.TagStatusType.WharehouseMissing);
        }

        private static bool IsTagMatching(BusinessEvents be, string code)
        {
            if (string.IsNullOrEmpty(be.RegexDetail))
            {
                return true;
            }
            try
            {
                // IsMatch finds the pattern anywhere in the code unless the pattern is anchored;
                // for example, '\d{4}' accepts 'AB1234'.
                return Regex.IsMatch(code, be.RegexDetail);
            }
            catch (ArgumentException ex)
            {
                LogsManager.InsertLog(Logs.LogsType.AppError, string.Format("Erreur format des étiquettes de {0} : {1}", be.BoName, ex.Message));
                return false;
            }
        }

        // the key and label of a format of ItemTypeList (JSON key > label), found by its label (or its key)
        private static bool FindItemType(string itemTypeList, string type, out string key, out string label)
        {
            key = null;
            label = null;
            if (string.IsNullOrEmpty(itemTypeList) || string.IsNullOrEmpty(type))
            {
                return false;
            }

            Dictionary<string, string> typesList;
            try
            {
                // Malformed JSON is treated as not found.
                typesList = JsonConvert.DeserializeObject<Dictionary<string, string>>(itemTypeList);
            }
            catch (JsonException)
            {
                return false;
            }
            if (typesList == null)
            {
                return false;
            }

            // A label match is tried first, in the dictionary's order, then an exact key. For
            // example, with {"A4":"Carton"}, both 'Carton' and 'A4' give key 'A4' and label
            // 'Carton'.
            foreach (KeyValuePair<string, string> item in typesList)
            {
                if (item.Value == type)
                {
                    key = item.Key;
                    label = item.Value;
                    return true;
                }
            }
            if (typesList.ContainsKey(type))
            {
                key = type;
                // A null label in the JSON falls back to the key.
                label = typesList[type] ?? type;
                return true;
            }
            return false;
        }
    }
}
