/*
 * Defines the stored record for one business event: a SQLite row with an auto-incremented key,
 * whose Type and Status hold enum values as plain ints, plus a two-way mapping between
 * BusinessEventType and short code strings. The full constructor stamps creation and update times
 * with the local clock, starts every event it builds at ReadyToLoad and stores the item-type
 * dictionary as JSON text in ItemTypeList. The enums are nested, so callers cast Type and Status
 * back, as the list adapters do with (BusinessEvents.BusinessEventType)item.Type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Callavio.BL.Contracts;

namespace Callavio.BL
{
    public class BusinessEvents : IBusinessEntity
    {
        /// <summary>
        /// Parameterless constructor for SQLite, which creates objects through it when it reads
        /// rows from the table.
        /// </summary>
        public BusinessEvents()
        {
        }

        /// <summary>
        /// Builds a new event from back-office data; the caller's publicId becomes the stored
        /// PublicId in string form, and CreationDate and LastUpdateDate both take DateTime.Now in
        /// local time, so they start equal.
        /// </summary>
        public BusinessEvents(DateTime lastUpdateBackOffice, int type, string name, string boName, string novadocId, string tag, int tagsToScan, int tagsWharehouseMissing, string clientId, string destAddress, string destZip, string destTown, string destInstructions, string destPhone, string destName,string regexMasterType, string regexMaster, string regexDetail,bool withCheck, bool withDuplicates, Guid publicId, Dictionary<string,string> itemTypeList)
        {
            this.PublicId = System.Guid.NewGuid().ToString();
            this.CreationDate = System.DateTime.Now;
            this.LastUpdateDate = System.DateTime.Now;
            this.LastUpdateBackOffice = lastUpdateBackOffice;
            this.Type = type;
            // Every event built here starts at ReadyToLoad, stored as its int value 10.
            this.Status = (int)BusinessEventStatus.ReadyToLoad;
            this.Name = name;
            this.BoName = boName;
            this.NovadocId = novadocId;
            this.Tag = tag;
            this.TagsToScan = tagsToScan;
            this.TagsWharehouseMissing = tagsWharehouseMissing;
            this.ClientId = clientId;
            this.DestAddress = destAddress;
            this.DestZip = destZip;
            this.DestTown = destTown;
            this.DestInstructions = destInstructions;
            this.DestPhone = destPhone;
            this.DestName = destName;
            this.RegexMasterType = regexMasterType;
            this.RegexMaster = regexMaster;
            this.RegexDetail = regexDetail;
            this.WithCheck = withCheck;
            this.WithDuplicates = withDuplicates;
            this.PublicId = publicId.ToString();
            // The dictionary becomes one JSON object string so it fits a single text column, e.g.
            // {"A":"B"} for one entry; a null dictionary becomes the text null.
            this.ItemTypeList = Newtonsoft.Json.JsonConvert.SerializeObject(itemTypeList);
        }
        /// <summary>
        /// Stored in Type as ints, with gaps between values, so these numbers must stay as written
        /// for saved rows to keep their meaning.
        /// </summary>
        public enum BusinessEventType
        {
            unknow=0,
            ShippingRetreival = 1,
            ShippingRefilling = 2,
            ShippingPurchasing = 10,
            ShippingInventoried = 20,
            ShippingUninventoried = 21
        }

        /// <summary>
        /// Maps a type to its short code; unknow and any value outside the enum fall to the empty
        /// string. The string overload below is the reverse mapping.
        /// </summary>
        public static string GetBusinessEventTypeDescription(BusinessEventType beType)
        {
            switch (beType)
            {
                case BusinessEventType.ShippingRetreival:
                    return "DDC";
                case BusinessEventType.ShippingRefilling:
                    return "DDR";
                case BusinessEventType.ShippingPurchasing:
                    return "LF";
                case BusinessEventType.ShippingInventoried:
                    return "VI";
                case BusinessEventType.ShippingUninventoried:
                    return "VNI";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on the code: "LF" gives ShippingPurchasing (10), while "lf",
        /// null or any other text gives unknow.
        /// </summary>
        public static BusinessEventType GetBusinessEventTypeDescription(string type)
        {
            switch (type)
            {
                case "DDC":
                    return BusinessEventType.ShippingRetreival;
                case "DDR":
                    return BusinessEventType.ShippingRefilling;
                case "LF":
                    return BusinessEventType.ShippingPurchasing;
                case "VI":
                    return BusinessEventType.ShippingInventoried;
                case "VNI":
                    return BusinessEventType.ShippingUninventoried;
                default:
                    return BusinessEventType.unknow;
            }
        }

        /// <summary>
        /// Status is stored as these ints; there is no 15 or 18, and casting an unlisted int still
        /// succeeds but matches no name.
        /// </summary>
        public enum BusinessEventStatus
        {
            ReadyToLoad = 10,
            Loading = 11,
            Loaded = 12,
            Unloading = 13,
            Unloaded = 14,
            ClientChecked = 16,
            SupplierChecked = 17,
            Cancelled = 19
        }

        /// <summary>
        /// SQLite assigns Id on insert, so a new object carries 0 until it is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string PublicId { get; set; }
        public string CheckId { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime LastUpdateBackOffice { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public string BoName { get; set; }
        public string NovadocId { get; set; }
        public string Tag { get; set; }
        public int TagsToScan { get; set; }
        public int TagsWharehouseMissing { get; set; }
        public string ClientId { get; set; }
        public string DestAddress { get; set; }
        public string DestZip { get; set; }
        public string DestTown { get; set; }
        public string DestInstructions { get; set; }
        public string DestPhone { get; set; }
        public string DestName { get; set; }
        public string RegexMasterType { get; set; }
        public string RegexMaster { get; set; }
        public string RegexDetail { get; set; }
        public bool WithCheck { get; set; }
        public bool WithDuplicates { get; set; }
        /// <summary>
        /// JSON text written by the constructor; read it back by deserialising it into a
        /// string-to-string dictionary.
        /// </summary>
        public string ItemTypeList { get; set; }
    }
}
