/*
 * Maps a business event's status and type to the drawable id of its status icon, which
 * TagsActivity uses for its action bar. The mapping is a static nested switch in which the type
 * matters only for the ReadyToLoad and Unloaded statuses.
 */
using System;

using Callavio.BL;

namespace Callavio.Droid
{
	public class CommonResources
	{
		public CommonResources()
		{
		}

        /// <summary>
        /// Most statuses map to a single icon whatever the type. For ReadyToLoad and Unloaded, the
        /// type chooses between two icons in crossed order: refilling, inventoried and
        /// uninventoried give Approach then Unloaded2, while retreival and purchasing give Load
        /// then Approach. For example, Unloaded with ShippingRetreival returns
        /// BusinessEventsApproach.
        /// </summary>
        public static Int32 GetBusinessEventStatusIcon(BusinessEvents.BusinessEventStatus beStatus, BusinessEvents.BusinessEventType beType)
        {
            switch (beStatus)
            {
                case BusinessEvents.BusinessEventStatus.ReadyToLoad:
                    switch (beType)
                    {
                        case BusinessEvents.BusinessEventType.ShippingRefilling:
                        case BusinessEvents.BusinessEventType.ShippingInventoried:
                        case BusinessEvents.BusinessEventType.ShippingUninventoried:
                            return Resource.Drawable.BusinessEventsApproach;

                        case BusinessEvents.BusinessEventType.ShippingRetreival:
                        case BusinessEvents.BusinessEventType.ShippingPurchasing:
                            return Resource.Drawable.BusinessEventsLoad;
                    }
                    break;

                case BusinessEvents.BusinessEventStatus.Loading:
                    return Resource.Drawable.BusinessEventsLoading;

                case BusinessEvents.BusinessEventStatus.Loaded:
                    return Resource.Drawable.BusinessEventsLoaded2;

                case BusinessEvents.BusinessEventStatus.Unloading:
                    return Resource.Drawable.BusinessEventsUnloading;

                case BusinessEvents.BusinessEventStatus.Unloaded:
                    switch (beType)
                    {
                        case BusinessEvents.BusinessEventType.ShippingRefilling:
                        case BusinessEvents.BusinessEventType.ShippingInventoried:
                        case BusinessEvents.BusinessEventType.ShippingUninventoried:
                            return Resource.Drawable.BusinessEventsUnloaded2;

                        case BusinessEvents.BusinessEventType.ShippingRetreival:
                        case BusinessEvents.BusinessEventType.ShippingPurchasing:
                            return Resource.Drawable.BusinessEventsApproach;
                    }
                    break;

                case BusinessEvents.BusinessEventStatus.ClientChecked:
                    return Resource.Drawable.BusinessEventsClientChecked;

                case BusinessEvents.BusinessEventStatus.SupplierChecked:
                    return Resource.Drawable.BusinessEventsSupplierChecked;

                case BusinessEvents.BusinessEventStatus.Cancelled:
                    return Resource.Drawable.BusinessEventsCancelled;
            }

            // Reached for any status not listed above, and when ReadyToLoad or Unloaded arrives
            // with a type outside its inner switch, because those cases break instead of
            // returning.
            return Resource.Drawable.BusinessEventsDone;
        }
	}
}
