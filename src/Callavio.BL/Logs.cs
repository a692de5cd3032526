/*
 * Stored log entry: Type holds a LogsType value as an int, which LogsListAdapter uses to colour
 * errors red and web-service entries dark green, while Date and Description form the row text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Callavio.BL.Contracts;

namespace Callavio.BL
{
    public class Logs : IBusinessEntity
    {
        public Logs()
        {
        }

        public enum LogsType
        {
            unknow = 0,
            AppInfo = 1,
            AppError = 2,
            AppWebService = 3
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Type { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
    }
}
