/*
 * Plain data shape for a mission list row, not a table: it has no key attribute and does not
 * implement IBusinessEntity, and MissionEventsListAdapter joins its Types strings with dashes.
 */
using System;
using System.Collections.Generic;
using Callavio.BL.Contracts;

namespace Callavio.BL
{
    public class ClientMission
    {
        public string ClientId { get; set; }
        public string DestAddress { get; set; }
        public string DestZip { get; set; }
        public string DestTown { get; set; }
        public string DestInstructions { get; set; }
        public string DestPhone { get; set; }
        public string DestName { get; set; }
        public IEnumerable<string> Types { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime LastUpdateBackOffice { get; set; }
    }
}
