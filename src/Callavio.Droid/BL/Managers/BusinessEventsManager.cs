/*
 * Selects business events from the repository for a loading, unloading or checking phase, builds
 * the operation-point lists the user chooses from, and decides which scan, quantity and validation
 * actions an event allows. It also moves an event through its status sequence, cancels it, merges
 * back-office changes into it, and saves or deletes it. The class has no fields, and most queries
 * ask DataBaseRepository for the full event list, then filter and sort it in memory with FindAll
 * and Sort. An operation point is a string. "Dépôt" or "" (no "/") selects the warehouse or
 * non-location branch, while a "ClientId / DestZip" label built by GetBusinessOperationPoints is
 * split back by GetOperationPointDecoded to filter by client and zip. Status changes go through
 * IncreaseBusinessEventStatus or SetBusinessEventStatusToCancel, which persist through
 * SaveBusinessEvent; that method stamps the update time and makes sure a PublicId exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callavio.DAL;

namespace Callavio.BL.Managers
{
    public class BusinessEventsManager
    {
        /// <summary>
        /// Phase the user is working in; every context-dependent method below switches on it, and a
        /// value outside these three members matches no case and falls through to that method's
        /// fallback result.
        /// </summary>
        public enum WorkingContextType
        {
            Loading,
            Unloading,
            Checking
        }

        public BusinessEventsManager()
        {
        }

        //#############################################################
        // GET METHODS
        //#############################################################
        public static BusinessEvents GetBusinessEvent(int id)
        {
            // Direct lookup by primary key through the repository, without going through
            // GetBusinessEvents() and a list scan like the name and public-id lookups below.
            return DataBaseRepository.GetBusinessEvent(id);
        }

        /// <summary>
        /// Scans the full list; when several events share the same Name, FindLast returns the one
        /// latest in repository order, and null when none matches. UpdateBusinessEvent uses this
        /// lookup to find the local copy of an incoming event.
        /// </summary>
        public static BusinessEvents GetBusinessEvent(string beName)
        {
            List<BusinessEvents> businessEvents = new List<BusinessEvents>(GetBusinessEvents());
            return businessEvents.FindLast(Whr => Whr.Name == beName);
        }

        /// <summary>
        /// Same last-match scan, keyed on PublicId; the string overload of
        /// IncreaseBusinessEventStatus looks events up this way, and SaveBusinessEvent gives every
        /// saved event a PublicId.
        /// </summary>
        public static BusinessEvents GetPublicBusinessEvent(string publicId)
        {
            List<BusinessEvents> businessEvents = new List<BusinessEvents>(GetBusinessEvents());
            return businessEvents.FindLast(Whr => Whr.PublicId == publicId);
        }

        public static IList<BusinessEvents> GetBusinessEvents()
        {
            // Returns a fresh List copy, so callers can add, remove or sort without changing the
            // sequence the repository returned.
            return new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents());
        }

        /// <summary>
        /// Selects the events shown for a phase at one operation point. A point without "/" takes
        /// the first branch of each case, and a "ClientId / DestZip" point filters the location
        /// queries by that client and zip. The result concatenates per-type lists in the order of
        /// the calls, each sorted on its own by ClientId + BoName, with no overall sort.
        /// operationPoint must not be null, because the branch tests call Contains on it.
        /// </summary>
        public static IList<BusinessEvents> GetBusinessEvents(WorkingContextType workingContext, string operationPoint)
        {
            // Starting value is the set of events whose Status is -1; every case overwrites be, so
            // this set is returned only when workingContext matches no case.
            List<BusinessEvents> be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.Status == -1);
            List<BusinessEvents.BusinessEventStatus> lstStatus = new List<BusinessEvents.BusinessEventStatus>();

            // For "C42 / 75001" this yields ["C42", "75001"]; for a point without "/" both entries
            // are null.
            string[] opPoint = GetOperationPointDecoded(operationPoint);

            switch (workingContext)
            {
                // Loading events
                case WorkingContextType.Loading:
                    // Warehouse
                    if (!operationPoint.Contains("/"))
                    {
                        // Warehouse loading takes only retrieval and purchasing events in
                        // ReadyToLoad or Loading; the empty clientId makes the helper skip client
                        // and zip filtering, so events of every client are returned.
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);
                        // The retrieval list becomes be and the purchasing list is appended to it,
                        // so retrieval events come first.
                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, "", "");
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, "", ""));
                    }
                    // Location
                    else
                    {
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);

                        // Location loading covers refilling, inventoried and uninventoried events,
                        // restricted to the decoded client and zip.
                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, opPoint[0], opPoint[1]);
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }

                    break;

                // Unloading events
                case WorkingContextType.Unloading:
                    // Warehouse
                    if (!operationPoint.Contains("/"))
                    {
                        // At the warehouse, unloading looks for events in SupplierChecked or
                        // Unloading.
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, "", "");
                        // Refilling is queried with "" and these two types with opPoint, but here
                        // opPoint holds two nulls because the point has no "/", and the helper
                        // treats a null clientId like an empty one, so all three queries ignore
                        // client and zip.
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }
                    // Location
                    else
                    {
                        // At a location, unloading takes events in Loaded or Unloading, filtered
                        // by the decoded client and zip.
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                        // Retrieval and purchasing, the same two types the warehouse loading
                        // branch selects.
                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, opPoint[0], opPoint[1]);
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, opPoint[0], opPoint[1]));
                    }
                    break;

                // Checking events
                case WorkingContextType.Checking:
                    // Supplier or Client
                    if (!operationPoint.Contains("/"))
                    {
                        // Checking at a point without "/" (supplier or client side) returns the
                        // Status == -1 events, the same set be already held.
                        be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.Status == -1);
                    }
                    else
                    {
                        // Each type gets its own status set: retrieval and purchasing enter
                        // checking from Unloaded, and refilling, inventoried and uninventoried
                        // from Loaded. ClientChecked, SupplierChecked and Cancelled are included
                        // for every type, so events already in those states stay in the list.
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, opPoint[0], opPoint[1]);

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, opPoint[0], opPoint[1]));

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, opPoint[0], opPoint[1]));

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        // Inventoried and uninventoried share one status set, so the same list
                        // serves both calls.
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }

                    break;
            }

            return be;
        }

        /// <summary>
        /// Same selection as the two-argument overload except in warehouse loading, where retrieval
        /// and purchasing events are narrowed to clientId, destAddress and the calendar day of
        /// creationDate. In every other branch those three arguments are ignored and the operation
        /// point drives the filter.
        /// </summary>
        public static IList<BusinessEvents> GetBusinessEvents(WorkingContextType workingContext, string operationPoint, string clientId, string destAddress, DateTime creationDate)
        {
            List<BusinessEvents> be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.Status == -1);
            List<BusinessEvents.BusinessEventStatus> lstStatus = new List<BusinessEvents.BusinessEventStatus>();

            string[] opPoint = GetOperationPointDecoded(operationPoint);

            switch (workingContext)
            {
                // Loading events
                case WorkingContextType.Loading:
                    // Warehouse
                    if (!operationPoint.Contains("/"))
                    {
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);
                        // These calls resolve to the five-argument private helper, which compares
                        // ClientId exactly and has no empty-client shortcut, so an empty clientId
                        // matches only events whose ClientId is also empty.
                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, clientId, destAddress, creationDate);
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, clientId, destAddress, creationDate));

                    }
                    // Location
                    else
                    {
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);

                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, opPoint[0], opPoint[1]);
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }
                    break;

                // Unloading events
                case WorkingContextType.Unloading:
                    // Warehouse
                    if (!operationPoint.Contains("/"))
                    {
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                        // As in the other overload, opPoint holds nulls in this branch, so these
                        // three unloading queries are not filtered by client or zip.
                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, "", "");
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }
                    // Location
                    else
                    {
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, opPoint[0], opPoint[1]);
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, opPoint[0], opPoint[1]));
                    }
                    break;

                // Checking events
                case WorkingContextType.Checking:
                    // No "/" means the non-location check, which returns the Status == -1 events.
                    if (!operationPoint.Contains("/"))
                    {
                        be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.Status == -1);
                    }
                    else
                    {
                        // These per-type status sets mirror the two-argument overload; changing
                        // one without the other makes the two overloads return different checking
                        // lists.
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be = GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, opPoint[0], opPoint[1]);

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, opPoint[0], opPoint[1]));

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, opPoint[0], opPoint[1]));

                        lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.SupplierChecked);
                        lstStatus.Add(BusinessEvents.BusinessEventStatus.Cancelled);

                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, opPoint[0], opPoint[1]));
                        be.AddRange(GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, opPoint[0], opPoint[1]));
                    }

                    break;
            }

            return be;
        }

        /// <summary>
        /// Returns events of one client and destination address created on the same calendar day as
        /// creationDate. Only the Date part is compared, so 10:15 and 23:59 on that day both match.
        /// </summary>
        public static IList<BusinessEvents> GetBusinessEvents(string clientId, string destAddress, DateTime creationDate)
        {
            List<BusinessEvents> result = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.ClientId == clientId && Whr.DestAddress == destAddress && Whr.CreationDate.Date == creationDate.Date);
            // The sort key is the concatenated string, not a two-level sort. ClientId "AB" with
            // BoName "C" gives "ABC", and ClientId "A" with BoName "BD" gives "ABD", so the "AB"
            // event sorts first. Null parts count as empty strings, and string.CompareTo compares
            // with the current culture.
            result.Sort((FirstItem, NextItem) => (FirstItem.ClientId + FirstItem.BoName).CompareTo(NextItem.ClientId + NextItem.BoName));

            return result;
        }

        /// <summary>
        /// Adds a match on the stored integer Type, so an enum value must be cast to int before it
        /// is passed in.
        /// </summary>
        public static IList<BusinessEvents> GetBusinessEvents(string clientId, string destAddress, DateTime creationDate, int type)
        {
            List<BusinessEvents> result = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.ClientId == clientId && Whr.DestAddress == destAddress && Whr.CreationDate.Date == creationDate.Date && Whr.Type == type);
            result.Sort((FirstItem, NextItem) => (FirstItem.ClientId + FirstItem.BoName).CompareTo(NextItem.ClientId + NextItem.BoName));

            return result;
        }

        /// <summary>
        /// Narrows further by DestName; every filter here is exact, case-sensitive string equality.
        /// </summary>
        public static IList<BusinessEvents> GetBusinessEvents(string clientId, string destAddress, string destName, DateTime creationDate, int type)
        {
            List<BusinessEvents> result = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => Whr.ClientId == clientId && Whr.DestAddress == destAddress && Whr.CreationDate.Date == creationDate.Date && Whr.Type == type && Whr.DestName == destName);
            result.Sort((FirstItem, NextItem) => (FirstItem.ClientId + FirstItem.BoName).CompareTo(NextItem.ClientId + NextItem.BoName));

            return result;
        }

        /// <summary>
        /// Core filter used by the phase queries and the operation-point lists. It keeps events
        /// whose Status is in statusList and whose Type equals beType. With a null or empty
        /// clientId, client and zip are not checked, and zipCode is ignored even if set; otherwise
        /// ClientId and DestZip must both match exactly.
        /// </summary>
        private static List<BusinessEvents> GetBusinessEvents(List<BusinessEvents.BusinessEventStatus> statusList, BusinessEvents.BusinessEventType beType, string clientId, string zipCode)
        {
            List<BusinessEvents> be = new List<BusinessEvents>();

            // Status and Type are stored as int, so the enum values are converted once here for
            // the comparisons inside the predicates.
            List<int> StatusList = new List<int>();
            foreach (BusinessEvents.BusinessEventStatus status in statusList)
            {
                StatusList.Add((int)status);
            }
            int RequestType = (int)beType;

            if (string.IsNullOrEmpty(clientId))
            {
                // No client given: events of every client in these statuses and this type.
                be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => StatusList.Contains(Whr.Status) && Whr.Type == RequestType);
            }
            else
            {
                // DestZip is compared with zipCode, the second part of a decoded operation point.
                be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => StatusList.Contains(Whr.Status) && Whr.Type == RequestType && Whr.ClientId == clientId && Whr.DestZip == zipCode);
            }

            // Same ClientId + BoName concatenation key as the public overloads, so every list
            // built from this helper has that ordering.
            be.Sort((FirstItem, NextItem) => (FirstItem.ClientId + FirstItem.BoName).CompareTo(NextItem.ClientId + NextItem.BoName));
            return be;
        }

        /// <summary>
        /// Helper for the warehouse-loading query of the date overload. It filters by status, type,
        /// exact ClientId and DestAddress, and the calendar day of CreationDate, and unlike the
        /// four-argument helper it always applies the client test.
        /// </summary>
        private static List<BusinessEvents> GetBusinessEvents(List<BusinessEvents.BusinessEventStatus> statusList, BusinessEvents.BusinessEventType beType, string clientId, string destAddress, DateTime creationDate)
        {
            List<int> StatusList = new List<int>();
            foreach (BusinessEvents.BusinessEventStatus status in statusList)
            {
                StatusList.Add((int)status);
            }
            int RequestType = (int)beType;

            List<BusinessEvents> be = new List<BusinessEvents>(DataBaseRepository.GetBusinessEvents()).FindAll(Whr => StatusList.Contains(Whr.Status) && Whr.Type == RequestType && Whr.ClientId == clientId && Whr.DestAddress == destAddress && Whr.CreationDate.Date == creationDate.Date);
            be.Sort((FirstItem, NextItem) => (FirstItem.ClientId + FirstItem.BoName).CompareTo(NextItem.ClientId + NextItem.BoName));

            return be;
        }

        //#############################################################
        // BUSINESS EVENT METHODS
        //#############################################################

        public static string GetBusinessEventTagsScreenTitle(WorkingContextType workingContext, BusinessEvents be)
        {
            // A null event, or a context value matching no case, yields an empty title.
            if (be != null)
            {
                switch (workingContext)
                {
                    case WorkingContextType.Loading:
                        // The French prefix names the phase ("Chargement" loading, "Déchargement"
                        // unloading, "Signature" checking), followed by the description returned
                        // for be.Type cast to BusinessEventType.
                        return string.Format("Chargement {0}", BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)be.Type));
                    case WorkingContextType.Unloading:
                        return string.Format("Déchargement {0}", BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)be.Type));
                    case WorkingContextType.Checking:
                        return string.Format("Signature {0}", BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)be.Type));
                }
            }
            return "";
        }

        public static string GetBusinessEventTagsScreenValidText(WorkingContextType workingContext, BusinessEvents be)
        {
            // Only loading and unloading have a validation caption; checking, like a null event,
            // gets "".
            if (be != null)
            {
                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                switch (workingContext)
                {
                    case WorkingContextType.Loading:
                        return string.Format("Validation chargement {0}", BusinessEvents.GetBusinessEventTypeDescription(beType));
                    case WorkingContextType.Unloading:
                        return string.Format("Validation déchargement {0}", BusinessEvents.GetBusinessEventTypeDescription(beType));
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the choice list of operation points for a phase. The first entry is "Dépôt" for
        /// loading and unloading and "" for checking; neither contains "/", so GetBusinessEvents
        /// treats both as the non-location branch. After it comes one "ClientId / DestZip" label
        /// per distinct pair among events in the phase's statuses, in order of first appearance.
        /// </summary>
        public static string[] GetBusinessOperationPoints(WorkingContextType workingContext, string selectedItem)
        {
            List<BusinessEvents.BusinessEventStatus> lstStatus = new List<BusinessEvents.BusinessEventStatus>();
            List<string> names = new List<string>();

            // Loading events
            switch (workingContext)
            {
                case WorkingContextType.Loading:
                    // Entry without "/", which GetBusinessEvents handles as the warehouse branch
                    // when it is selected.
                    names.Add("Dépôt");

                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);

                    // Loading points come only from refilling, inventoried and uninventoried
                    // events in ReadyToLoad or Loading; the "" arguments include every client.
                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, "", ""))
                    {
                        // The label format must stay "{0} / {1}": GetOperationPointDecoded splits
                        // at the first "/" and trims, turning "C42 / 75001" back into "C42" and
                        // "75001".
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        // Several events of the same client and zip produce the same label, and
                        // only its first occurrence is kept.
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    break;

                // Unloading events
                case WorkingContextType.Unloading:
                    names.Add("Dépôt");

                    // Unloading lists points with events in Loaded or Unloading for retrieval,
                    // purchasing, inventoried and uninventoried; refilling adds no point here.
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                    break;

                // Checking events
                case WorkingContextType.Checking:
                    // Checking starts with an empty label, the entry that selects the non-location
                    // branch of GetBusinessEvents.
                    names.Add("");

                    // BusinessEventStatus.Unloaded
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    // A point is listed for checking while it has events in Unloaded or
                    // ClientChecked, or in Loaded or ClientChecked for refilling; SupplierChecked
                    // and Cancelled events add no point here.
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Loaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    // Refilling events are listed for checking from Loaded rather than Unloaded.
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Unloaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Unloaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, "", ""))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    break;
            }
            // The caller's current selection is appended last when no event produced it, so it
            // always stays in the returned array. A null or empty selection is never added, and
            // the checking list already starts with "".
            if (!names.Contains(selectedItem) && !string.IsNullOrEmpty(selectedItem))
            {
                names.Add(selectedItem);
            }
            return names.ToArray();

        }

        /// <summary>
        /// Builds the same lists, but clientId and destZip are passed to the helper. With a
        /// non-empty clientId only events of that client and zip count, so at most one "ClientId /
        /// DestZip" label appears besides the first entry and selectedItem. With an empty clientId
        /// this matches the two-argument overload.
        /// </summary>
        public static string[] GetBusinessOperationPoints(WorkingContextType workingContext, string selectedItem, string clientId, string destZip)
        {
            List<BusinessEvents.BusinessEventStatus> lstStatus = new List<BusinessEvents.BusinessEventStatus>();
            List<string> names = new List<string>();

            // Loading events
            switch (workingContext)
            {
                case WorkingContextType.Loading:
                    names.Add("Dépôt");

                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ReadyToLoad);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loading);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    break;

                // Unloading events
                case WorkingContextType.Unloading:
                    names.Add("Dépôt");
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloading);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                    break;

                // Checking events
                case WorkingContextType.Checking:
                    names.Add("");

                    // BusinessEventStatus.Unloaded
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRetreival, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Loaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Loaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingRefilling, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Unloaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingPurchasing, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    // BusinessEventStatus.Unloaded
                    lstStatus = new List<BusinessEvents.BusinessEventStatus>();
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.Unloaded);
                    lstStatus.Add(BusinessEvents.BusinessEventStatus.ClientChecked);

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingInventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    foreach (BusinessEvents be in GetBusinessEvents(lstStatus, BusinessEvents.BusinessEventType.ShippingUninventoried, clientId, destZip))
                    {
                        string name = string.Format("{0} / {1}", be.ClientId, be.DestZip);
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }

                    break;
            }
            if (!names.Contains(selectedItem) && !string.IsNullOrEmpty(selectedItem))
            {
                names.Add(selectedItem);
            }
            return names.ToArray();
        }

        /// <summary>
        /// Splits an operation point at its first "/" into trimmed client and zip parts. "C42 /
        /// 75001" gives ["C42", "75001"] and "A/B/C" gives ["A", "B/C"]. Null, "Dépôt" or "" give
        /// [null, null], which the four-argument helper reads as no client filter.
        /// </summary>
        private static string[] GetOperationPointDecoded(string operationPoint)
        {
            // Both slots start null and are filled only when a "/" is present.
            string[] opPoint = new string[2];

            if (operationPoint != null)
            {
                if (operationPoint.Contains("/"))
                {
                    opPoint[0] = operationPoint.Substring(0, operationPoint.IndexOf("/")).Trim();
                    opPoint[1] = operationPoint.Substring(operationPoint.IndexOf("/") + 1).Trim();
                }
            }

            return opPoint;
        }

        /// <summary>
        /// Decides which kind of check the point is in. Only Checking is evaluated, and other
        /// contexts or a point with no checking events return unknow; any ClientChecked event also
        /// leaves unknow. Otherwise one SupplierChecked event gives SupplierCheck and none gives
        /// ClientCheck. Statuses {Unloaded, SupplierChecked} give SupplierCheck, and {Unloaded,
        /// Cancelled} give ClientCheck.
        /// </summary>
        public static Checks.CheckContextStatus GetCheckContext(BusinessEventsManager.WorkingContextType workingContext, string operationPoint)
        {
            Checks.CheckContextStatus result = Checks.CheckContextStatus.unknow;

            // Checking
            if (workingContext == WorkingContextType.Checking)
            {
                // Reuses the phase query, so the same "/" rules decide which events are inspected.
                List<BusinessEvents> be = new List<BusinessEvents>(GetBusinessEvents(workingContext, operationPoint));
                if (be.Count > 0)
                {
                    int Status = (int)BusinessEvents.BusinessEventStatus.ClientChecked;
                    if (be.FindAll(Whr => Whr.Status == Status).Count == 0)
                    {
                        // Status is captured by both lambdas, and FindAll runs each predicate at
                        // once, so reassigning Status here makes the second FindAll look for
                        // SupplierChecked.
                        Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                        if (be.FindAll(Whr => Whr.Status == Status).Count > 0)
                        {
                            result = Checks.CheckContextStatus.SupplierCheck;
                        }
                        else
                        {
                            result = Checks.CheckContextStatus.ClientCheck;
                        }
                    }
                }
            }
            return result;
        }

        public static string CheckBusinessEventValidation(WorkingContextType workingContext, string operationPoint)
        {
            string message = "";

            if (!string.IsNullOrEmpty(message))
            {
                Managers.LogsManager.InsertLog(Logs.LogsType.AppInfo, message);
            }
            return message;
        }

        /// <summary>
        /// Tells whether a scan would be the first of its phase: in loading only from ReadyToLoad,
        /// and in unloading from Loaded, or from SupplierChecked for refilling events only.
        /// Checking always gives false. be must not be null, because its Status is read without a
        /// test.
        /// </summary>
        public static bool IsBusinessEventFirstScan(WorkingContextType context, BusinessEvents be)
        {
            switch (context)
            {
                case WorkingContextType.Loading:
                    if (be.Status == (int)BusinessEvents.BusinessEventStatus.ReadyToLoad)
                    {
                        return true;
                    }
                    break;
                case WorkingContextType.Unloading:
                    BusinessEvents.BusinessEventStatus beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                    if (beStatus == BusinessEvents.BusinessEventStatus.Loaded)
                    {
                        return true;
                    }
                    else if (beStatus == BusinessEvents.BusinessEventStatus.SupplierChecked)
                    {
                        // A SupplierChecked event counts as a first unloading scan only when it is
                        // a refilling event.
                        return be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Advances every event the checking query returns for this point by one status step. The
        /// list is taken before any change, so the updates don't alter which events are processed.
        /// At a location point an Unloaded retrieval and a Loaded refilling both become
        /// SupplierChecked, and a SupplierChecked refilling moves on to Unloading. SupplierChecked
        /// retrieval or purchasing events and ClientChecked events keep their status but are saved
        /// again.
        /// </summary>
        public static void CheckBusinessEvents(string operationPoint)
        {
            List<BusinessEvents> be = new List<BusinessEvents>(GetBusinessEvents(WorkingContextType.Checking, operationPoint));
            foreach (BusinessEvents bsnEvt in be)
            {
                // The event is re-read by id inside IncreaseBusinessEventStatus, so the repository
                // copy is advanced, not bsnEvt.
                IncreaseBusinessEventStatus(bsnEvt.Id);
            }
        }

        /// <summary>
        /// Joins the tag-count descriptions of the point's checking events with "; ". Each is
        /// appended with a leading "; " and the first two characters are cut afterwards, so
        /// descriptions X and Y go from "; X; Y" to "X; Y". With no events the string stays "",
        /// Contains fails and Substring is not called.
        /// </summary>
        public static string GetOperationPointCheckDescription(string operationPoint)
        {
            string description = "";

            List<BusinessEvents> be = new List<BusinessEvents>(GetBusinessEvents(WorkingContextType.Checking, operationPoint));
            foreach (BusinessEvents bsnEvt in be)
            {
                description += string.Format("; {0}", TagsManager.GetTagsCountDescription(bsnEvt));
            }

            if (description.Contains("; "))
            {
                description = description.Substring(2);
            }

            return description;
        }

        /// <summary>
        /// Returns the OperationDescription of the ClientCheck-status check with the highest Id for
        /// this point, or "" when CheckManager returns none.
        /// </summary>
        public static string GetOperationPointCheckDescriptionFromCheck(string operationPoint)
        {
            List<Checks.CheckContextStatus> status = new List<Checks.CheckContextStatus>();
            status.Add(Checks.CheckContextStatus.ClientCheck);

            // The checks are ordered by Id descending and the first is taken; FirstOrDefault gives
            // null for an empty list.
            Checks check = new List<Checks>(CheckManager.GetChecks(operationPoint, status)).OrderByDescending(Odr => Odr.Id).FirstOrDefault();
            if (check != null)
            {
                return check.OperationDescription;
            }
            return "";
        }

        /// <summary>
        /// Scanning is allowed in loading while ReadyToLoad or Loading, and in unloading while
        /// Loaded or Unloading, or SupplierChecked for refilling events. It is never allowed in
        /// checking or for a null event. These are the first-scan states of
        /// IsBusinessEventFirstScan plus the in-progress ones.
        /// </summary>
        public static bool IsBusinessEventScanAllowed(WorkingContextType workingContext, BusinessEvents be)
        {
            if (be != null)
            {
                BusinessEvents.BusinessEventStatus beStatus;

                switch (workingContext)
                {
                    case WorkingContextType.Loading:
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                            case BusinessEvents.BusinessEventStatus.Loading:
                                return true;
                        }
                        break;
                    case WorkingContextType.Unloading:
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.Loaded:
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                return true;
                            case BusinessEvents.BusinessEventStatus.SupplierChecked:
                                // In unloading, SupplierChecked is a scannable state only for
                                // refilling events; other types get false.
                                return be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Validation depends on status and counts. In the entry states, ReadyToLoad for loading
        /// and Loaded for unloading, the counts must be equal; in Loading and Unloading the scanned
        /// count may exceed the expected one. With 5 to scan and 6 scanned, the result is false in
        /// ReadyToLoad and true in Loading for a retrieval event.
        /// </summary>
        public static bool IsBusinessEventValidationAllowed(WorkingContextType workingContext, BusinessEvents be, int tagsToScan, int tagsScanned)
        {
            if (be != null)
            {
                BusinessEvents.BusinessEventStatus beStatus;

                switch (workingContext)
                {
                    case WorkingContextType.Loading:
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                // 0 to scan with 0 scanned also passes, since only equality is
                                // tested.
                                return tagsToScan == tagsScanned;
                            case BusinessEvents.BusinessEventStatus.Loading:
                                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                                // Inventoried and uninventoried loads can be validated after a
                                // single scan, whatever tagsToScan says.
                                if (beType == BusinessEvents.BusinessEventType.ShippingInventoried || beType == BusinessEvents.BusinessEventType.ShippingUninventoried)
                                {
                                    return tagsScanned > 0;
                                }
                                else
                                {
                                    return tagsToScan <= tagsScanned;
                                }
                        }
                        break;
                    case WorkingContextType.Unloading:
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                return tagsToScan <= tagsScanned;
                            case BusinessEvents.BusinessEventStatus.Loaded:
                                return tagsToScan == tagsScanned;
                            case BusinessEvents.BusinessEventStatus.SupplierChecked:
                                // Refilling events are validated for unloading from
                                // SupplierChecked; other types in that state are refused.
                                return be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling && tagsToScan == tagsScanned;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Barcode scanning is open only in the loading and unloading states that allow scanning,
        /// without the SupplierChecked refilling case. It also requires fewer tags scanned than
        /// expected: with 5 to scan, 4 scanned gives true and 5 scanned gives false.
        /// </summary>
        public static bool IsBusinessEventScanBarCodeAllowed(WorkingContextType workingContext, BusinessEvents be, int tagsToScan, int tagsScanned)
        {
            if (be != null)
            {
                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                // Purchasing and uninventoried events never take barcode scans, in any context or
                // status.
                if (beType == BusinessEvents.BusinessEventType.ShippingPurchasing || beType == BusinessEvents.BusinessEventType.ShippingUninventoried)
                {
                    return false;
                }
                else
                {

                    BusinessEvents.BusinessEventStatus beStatus;

                    switch (workingContext)
                    {
                        case WorkingContextType.Loading:
                            beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                            switch (beStatus)
                            {
                                case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                case BusinessEvents.BusinessEventStatus.Loading:
                                    return tagsToScan > tagsScanned;
                            }
                            break;
                        case WorkingContextType.Unloading:
                            beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                            switch (beStatus)
                            {
                                case BusinessEvents.BusinessEventStatus.Loaded:
                                case BusinessEvents.BusinessEventStatus.Unloading:
                                    return tagsToScan > tagsScanned;
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Quantity input is never allowed for purchasing or inventoried events, and always allowed
        /// for uninventoried ones. Retrieval and refilling follow the same state-and-count rule as
        /// barcode scanning. A null event or any other type value returns false.
        /// </summary>
        public static bool IsBusinessEventQuantityInputAllowed(WorkingContextType workingContext, BusinessEvents be, int tagsToScan, int tagsScanned)
        {
            if (be != null)
            {
                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                switch (beType)
                {
                    case BusinessEvents.BusinessEventType.ShippingPurchasing:
                        return false;
                    case BusinessEvents.BusinessEventType.ShippingInventoried:
                        return false;
                    case BusinessEvents.BusinessEventType.ShippingRetreival:
                    case BusinessEvents.BusinessEventType.ShippingRefilling:
                        BusinessEvents.BusinessEventStatus beStatus;

                        switch (workingContext)
                        {
                            case WorkingContextType.Loading:
                                beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                                switch (beStatus)
                                {
                                    case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                    case BusinessEvents.BusinessEventStatus.Loading:
                                        return tagsToScan > tagsScanned;
                                }
                                break;
                            case WorkingContextType.Unloading:
                                beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                                switch (beStatus)
                                {
                                    case BusinessEvents.BusinessEventStatus.Loaded:
                                    case BusinessEvents.BusinessEventStatus.Unloading:
                                        return tagsToScan > tagsScanned;
                                }
                                break;
                        }

                        break;
                    case BusinessEvents.BusinessEventType.ShippingUninventoried:
                        // Returns true before be.Status or the counts are read, so this also holds
                        // in the Checking context.
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves an event one step along its type's status sequence and saves it. Retrieval and
        /// purchasing go ReadyToLoad, Loading, Loaded, Unloading, Unloaded, SupplierChecked.
        /// Refilling, inventoried and uninventoried go ReadyToLoad, Loading, Loaded,
        /// SupplierChecked, Unloading, Unloaded. Cancelled becomes SupplierChecked for all types,
        /// ClientChecked stays, and a status missing from a table is left unchanged. Returns null
        /// when the id is unknown.
        /// </summary>
        public static BusinessEvents IncreaseBusinessEventStatus(int beId)
        {
            BusinessEvents be = GetBusinessEvent(beId);
            if (be != null)
            {
                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                switch (beType)
                {
                    case BusinessEvents.BusinessEventType.ShippingRetreival:
                    case BusinessEvents.BusinessEventType.ShippingPurchasing:
                        // beStatus is declared in this case section but belongs to the whole
                        // switch block, which is why the second section can assign it without a
                        // declaration.
                        BusinessEvents.BusinessEventStatus beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loaded;
                                // For retrieval and purchasing, this transition is the only one
                                // that resets the event's scan tags; the refilling group resets
                                // them at ClientChecked instead.
                                TagsManager.ResetScanTags(beId);
                                break;
                            case BusinessEvents.BusinessEventStatus.Loaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloaded;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.Cancelled:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            // SupplierChecked has no case in this group, so such an event keeps
                            // its status but is still saved below.
                            case BusinessEvents.BusinessEventStatus.ClientChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.ClientChecked;
                                break;
                        }
                        break;
                    case BusinessEvents.BusinessEventType.ShippingRefilling:
                    case BusinessEvents.BusinessEventType.ShippingInventoried:
                    case BusinessEvents.BusinessEventType.ShippingUninventoried:
                        // This group passes through SupplierChecked before Unloading, the reverse
                        // of the retrieval order where SupplierChecked follows Unloaded.
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loaded;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.Cancelled:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.ClientChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.ClientChecked;
                                // For this group the scan tags are reset when a ClientChecked
                                // event is advanced, even though its status stays the same.
                                TagsManager.ResetScanTags(beId);
                                break;
                            case BusinessEvents.BusinessEventStatus.SupplierChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloaded;
                                break;
                        }
                        break;
                }

                // The event is saved on every path, including an unchanged status, so
                // LastUpdateDate is refreshed on each call.
                SaveBusinessEvent(be);
                return be;
            }
            return null;
        }

        /// <summary>
        /// Same transition table as the id overload, with the event looked up by PublicId through
        /// FindLast; the two tables have to be changed together to keep both overloads consistent.
        /// </summary>
        public static BusinessEvents IncreaseBusinessEventStatus(string publicBeId)
        {
            BusinessEvents be = GetPublicBusinessEvent(publicBeId);
            if (be != null)
            {
                BusinessEvents.BusinessEventType beType = (BusinessEvents.BusinessEventType)be.Type;
                switch (beType)
                {
                    case BusinessEvents.BusinessEventType.ShippingRetreival:
                    case BusinessEvents.BusinessEventType.ShippingPurchasing:
                        BusinessEvents.BusinessEventStatus beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loaded;
                                // Scan tags are reset by be.Id here, because only the public id
                                // was passed in.
                                TagsManager.ResetScanTags(be.Id);
                                break;
                            case BusinessEvents.BusinessEventStatus.Loaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloaded;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.Cancelled:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.ClientChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.ClientChecked;
                                break;
                        }
                        break;
                    case BusinessEvents.BusinessEventType.ShippingRefilling:
                    case BusinessEvents.BusinessEventType.ShippingInventoried:
                    case BusinessEvents.BusinessEventType.ShippingUninventoried:
                        beStatus = (BusinessEvents.BusinessEventStatus)be.Status;
                        switch (beStatus)
                        {
                            case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Loaded;
                                break;
                            case BusinessEvents.BusinessEventStatus.Loaded:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.Cancelled:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
                                break;
                            case BusinessEvents.BusinessEventStatus.ClientChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.ClientChecked;
                                TagsManager.ResetScanTags(be.Id);
                                break;
                            case BusinessEvents.BusinessEventStatus.SupplierChecked:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloading;
                                break;
                            case BusinessEvents.BusinessEventStatus.Unloading:
                                be.Status = (int)BusinessEvents.BusinessEventStatus.Unloaded;
                                break;
                        }
                        break;
                }

                SaveBusinessEvent(be);
                return be;
            }
            return null;
        }

        /// <summary>
        /// Cancels the event only when every tag counts as improper or missed. With 4 tags, 1
        /// improper and 3 missed, 1 + 3 == 4 and the status becomes Cancelled; with only 2 missed
        /// it stays. The event is returned either way. tags must not be null when be is set, since
        /// tags.Count is read.
        /// </summary>
        public static BusinessEvents SetBusinessEventStatusToCancel(BusinessEvents be, IList<Tags> tags)
        {
            if (be != null)
            {
                if ((TagsManager.GetTagsImproperCount(tags) + TagsManager.GetTagsMissedCount(tags)) == tags.Count)
                {
                    be.Status = (int)BusinessEvents.BusinessEventStatus.Cancelled;
                    SaveBusinessEvent(be);
                    // The log entry is the French text for cancelling the request, followed by the
                    // event's Name.
                    LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Annulation de la demande {0}", be.Name));
                }
            }
            return be;
        }

        //#############################################################
        // INSERT UPDATE DELETE
        //#############################################################
        public static int SaveBusinessEvent(BusinessEvents item)
        {
            // Local time, set on every save.
            item.LastUpdateDate = DateTime.Now;
            // An event saved without a PublicId gets a new GUID string, so GetPublicBusinessEvent
            // can find it after its first save; an existing PublicId is kept.
            if (string.IsNullOrEmpty(item.PublicId))
            {
                item.PublicId = Guid.NewGuid().ToString();
            }
            return DataBaseRepository.SaveBusinessEvents(item);
        }

        /// <summary>
        /// Merges back-office values from refBe into the local event with the same Name. Each
        /// differing field is copied and described in a French log fragment, and fields not listed
        /// here, such as Status and Type, keep their local values. Returns 0 whether or not
        /// anything was found or saved.
        /// </summary>
        public static int UpdateBusinessEvent(BusinessEvents refBe)
        {
            if (refBe != null)
            {
                // Matched by Name, not Id or PublicId; if no local event has that Name, nothing is
                // changed.
                BusinessEvents trgBe = GetBusinessEvent(refBe.Name);

                if (trgBe != null)
                {
                    // Copied unconditionally, but it reaches the database only when some other
                    // field also differs, because the save below runs only when message is
                    // non-empty.
                    trgBe.LastUpdateBackOffice = refBe.LastUpdateBackOffice;
                    string message = "";

                    if (trgBe.BoName != refBe.BoName)
                    {
                        // Fragments accumulate in field order: BoName "A" to "B" and TagsToScan 3
                        // to 5 give "Actualisation nom back office 'A' > 'B' Actualisation
                        // quantité '3' > '5' ".
                        message += string.Format("Actualisation nom back office '{0}' > '{1}' ", trgBe.BoName, refBe.BoName);
                        trgBe.BoName = refBe.BoName;
                    }
                    if (trgBe.Tag != refBe.Tag)
                    {
                        message += string.Format("Actualisation code '{0}' > '{1}' ", trgBe.Tag, refBe.Tag);
                        trgBe.Tag = refBe.Tag;
                    }
                    if (trgBe.TagsToScan != refBe.TagsToScan)
                    {
                        message += string.Format("Actualisation quantité '{0}' > '{1}' ", trgBe.TagsToScan, refBe.TagsToScan);
                        trgBe.TagsToScan = refBe.TagsToScan;
                    }
                    if (trgBe.ClientId != refBe.ClientId)
                    {
                        message += string.Format("Actualisation client '{0}' > '{1}' ", trgBe.ClientId, refBe.ClientId);
                        trgBe.ClientId = refBe.ClientId;
                    }
                    if (trgBe.DestAddress != refBe.DestAddress)
                    {
                        message += string.Format("Actualisation adresse '{0}' > '{1}' ", trgBe.DestAddress, refBe.DestAddress);
                        trgBe.DestAddress = refBe.DestAddress;
                    }
                    if (trgBe.DestZip != refBe.DestZip)
                    {
                        message += string.Format("Actualisation CP '{0}' > '{1}' ", trgBe.DestZip, refBe.DestZip);
                        trgBe.DestZip = refBe.DestZip;
                    }
                    if (trgBe.DestTown != refBe.DestTown)
                    {
                        message += string.Format("Actualisation ville '{0}' > '{1}' ", trgBe.DestTown, refBe.DestTown);
                        trgBe.DestTown = refBe.DestTown;
                    }
                    if (trgBe.DestInstructions != refBe.DestInstructions)
                    {
                        message += string.Format("Actualisation instructions '{0}' > '{1}' ", trgBe.DestInstructions, refBe.DestInstructions);
                        trgBe.DestInstructions = refBe.DestInstructions;
                    }                    
                    if (trgBe.DestPhone != refBe.DestPhone)
                    {
                        message += string.Format("Actualisation téléphone '{0}' > '{1}' ", trgBe.DestPhone, refBe.DestPhone);
                        trgBe.DestPhone = refBe.DestPhone;
                    }
                    if (trgBe.DestName != refBe.DestName)
                    {
                        message += string.Format("Actualisation nom '{0}' > '{1}' ", trgBe.DestName, refBe.DestName);
                        trgBe.DestName = refBe.DestName;
                    }
                    if (trgBe.RegexMasterType != refBe.RegexMasterType)
                    {
                        message += string.Format("Actualisation Regex master type '{0}' > '{1}' ", trgBe.RegexMasterType, refBe.RegexMasterType);
                        trgBe.RegexMasterType = refBe.RegexMasterType;
                    }
                    if (trgBe.RegexMaster != refBe.RegexMaster)
                    {
                        message += string.Format("Actualisation Regex master '{0}' > '{1}'", trgBe.RegexMaster, refBe.RegexMaster);
                        trgBe.RegexMaster = refBe.RegexMaster;
                    }
                    if (trgBe.RegexDetail != refBe.RegexDetail)
                    {
                        message += string.Format("Actualisation Regex detail '{0}' > '{1}'", trgBe.RegexDetail, refBe.RegexDetail);
                        trgBe.RegexDetail = refBe.RegexDetail;
                    }
                    if (trgBe.WithCheck != refBe.WithCheck)
                    {
                        message += string.Format("Actualisation contrôle '{0}' > '{1}'", trgBe.WithCheck, refBe.WithCheck);
                        trgBe.WithCheck = refBe.WithCheck;
                    }
                    if (trgBe.WithDuplicates != refBe.WithDuplicates)
                    {
                        message += string.Format("Actualisation doublons '{0}' > '{1}'", trgBe.WithDuplicates, refBe.WithDuplicates);
                        trgBe.WithDuplicates = refBe.WithDuplicates;
                    }

                    // An event with no differing field is neither logged nor saved.
                    if (!string.IsNullOrEmpty(message))
                    {
                        // Logged as AppWebService with the event Name and every fragment, then
                        // saved through SaveBusinessEvent, which also stamps LastUpdateDate.
                        Managers.LogsManager.InsertLog(Logs.LogsType.AppWebService, string.Format("Actualisation {0} : {1}", refBe.Name, message));
                        SaveBusinessEvent(trgBe);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Deletes the event's tags one by one through TagsManager, then the event itself, and
        /// returns the repository's result for the event delete.
        /// </summary>
        public static int DeleteBusinessEvent(int beId)
        {
            // delete tags per events
            List<Tags> tags = new List<Tags>(TagsManager.GetTags(beId));
            // The tags were copied into a new list first, so the loop does not enumerate the
            // collection the deletions act on.
            foreach (Tags tg in tags)
            {
                TagsManager.DeleteTag(beId, tg.Id, false);
            }
            // delete event
            return DataBaseRepository.DeleteBusinessEvents(beId);
        }
    }
}
