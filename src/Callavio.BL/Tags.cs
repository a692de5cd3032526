/*
 * Stored record for one scanned tag, holding the event reference it was built with as a string in
 * IdBusinessEvents rather than an int key. Status and ScanSource keep enum values as ints, and two
 * static lookups turn those enums into the fixed labels shown to users.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Callavio.BL.Contracts;

namespace Callavio.BL
{
    public class Tags : IBusinessEntity
    {
        public Tags()
        {
        }

        /// <summary>
        /// Builds a tag for an event; ScanDate, the master fields and ScanSource keep their
        /// defaults (DateTime.MinValue, null and 0, which is unknow) until the caller sets them.
        /// </summary>
        public Tags(string idBe, string detailTag, TagStatusType tagStatus, long scanQuantity, string tagKey)
        {
            this.IdBusinessEvents = idBe;
            this.DetailTag = detailTag;
            this.Status = (int)tagStatus;
            this.ScanQuantity = scanQuantity;
            this.TagKey = tagKey;
        }

        /// <summary>
        /// WharehouseMissing is 10, set apart from 0 to 3, so stored ints must match these values
        /// exactly.
        /// </summary>
        public enum TagStatusType
        {
            unknow = 0,
            Checked = 1,
            Missing = 2,
            Improper = 3,
            WharehouseMissing = 10
        }
        public enum ScanSourceType
        {
            unknow = 0,
            handMade = 1,
            quantity = 2,
            barcode = 3,
            contextMenu = 4,
            QuantityEdition = 10,
            packet=15
        }

        /// <summary>
        /// Unlike the scan-source lookup, unknow has a label here, so an unvalidated tag never
        /// shows blank; values outside the enum give an empty string.
        /// </summary>
        public static string GetTagStatusDescription(TagStatusType tagType)
        {
            switch (tagType)
            {
                case TagStatusType.unknow:
                    return "Non validé";
                case TagStatusType.Checked:
                    return "Validé";
                case TagStatusType.Missing:
                    return "Absent";
                case TagStatusType.Improper:
                    return "Non conforme";
                case TagStatusType.WharehouseMissing:
                    return "Infructueux dépôt";
                default:
                    return "";
            }
        }

        /// <summary>
        /// unknow and any value outside the enum give an empty string, so a tag with no recorded
        /// source shows nothing.
        /// </summary>
        public static string GetScanSourceTypeDescription(ScanSourceType scanSource)
        {
            switch (scanSource)
            {
                case ScanSourceType.handMade:
                    return "manuel";
                case ScanSourceType.quantity:
                    return "quantité";
                case ScanSourceType.barcode:
                    return "Code barre";
                case ScanSourceType.contextMenu:
                    return "Menu";
                case ScanSourceType.QuantityEdition:
                    return "Modification quantité";
                case ScanSourceType.packet:
                    return "colis";
                default:
                    return "";
            }
        }
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string IdBusinessEvents { get; set; }
        public System.DateTime ScanDate { get; set; }
        public string MasterTypeTag { get; set; }
        public string MasterTag { get; set; }
        public string DetailTag { get; set; }
        public int Status { get; set; }
        public int ScanSource { get; set; }
        public long ScanQuantity { get; set; }
        public string TagKey { get; set; }
    }
}
