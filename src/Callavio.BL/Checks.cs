/*
 * Stored record for one check: Status holds a CheckContextStatus value as an int, and separate
 * date and comment fields keep the client side and the supplier side apart, alongside a picture
 * file name, a GPS position and a town name.
 */
using System;
using SQLite;
using Callavio.BL.Contracts;

namespace Callavio.BL
{
    public class Checks : IBusinessEntity
    {
        public Checks()
        {
        }

        public enum CheckContextStatus
        {
            unknow = 0,
            ClientCheck = 1,
            SupplierCheck = 2,
            ReportSended = 10
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string PublicId { get; set; }
        public int Status { get; set; }
        public string OperationPoint { get; set; }
        public string OperationDescription { get; set; }
        public DateTime ClientCheckDate { get; set; }
        public DateTime SupplierCheckDate { get; set; }
        public string ClientComments { get; set; }
        public string SupplierComments { get; set; }
        public string PictureFileName { get; set; }
        public double GpsLatitude { get; set; }
        public double GpsLongitude { get; set; }
        public string GpsTown { get; set; }
    }
}
