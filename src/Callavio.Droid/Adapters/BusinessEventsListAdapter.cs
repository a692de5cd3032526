/*
 * Binds a list of business events to BusinessEventsHome rows, reusing the recycled row view when
 * Android supplies one. Each row shows a status icon chosen from both status and type, the type's
 * short code, two name fields, the count of items to scan with a missing count when above zero,
 * and the destination instructions.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Callavio.BL;

namespace Callavio.Droid.Adapters
{
    public class BusinessEventsListAdapter : BaseAdapter<BusinessEvents>
    {
        protected Activity Context;
        /// <summary>
        /// Replaced by the constructor's list, which the adapter reads directly, so later changes
        /// to that list appear after NotifyDataSetChanged.
        /// </summary>
        protected IList<BusinessEvents> BusinessEvents = new List<BusinessEvents>();

        public BusinessEventsListAdapter(Activity context, IList<BusinessEvents> businessEvents)
        {
            this.Context = context;
            this.BusinessEvents = businessEvents;
        }

        public override BusinessEvents this[int position]
        {
            get { return this.BusinessEvents[position]; }
        }

        public override long GetItemId(int position)
        {
            // Item ids are just positions, so they do not follow an item when the list changes.
            return position;
        }

        public override int Count
        {
            get { return this.BusinessEvents.Count;}
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            BusinessEvents item = this.BusinessEvents[position];
            if(item!=null)
            {
                var beType = (BusinessEvents.BusinessEventType) item.Type;

                View view = convertView;
                if (view == null)
                {
                    // Inflated with a null parent, so the row is not attached here; the list view
                    // adds it.
                    view = this.Context.LayoutInflater.Inflate(Resource.Layout.BusinessEventsHome, null);
                }

                // image
                ImageView iv = view.FindViewById<ImageView>(Resource.Id.imageRow);
                var beStatus = (BusinessEvents.BusinessEventStatus)item.Status;
                if (iv != null)
                {
                    // CommonResources picks the icon from the pair of status and type.
                    iv.SetImageResource(CommonResources.GetBusinessEventStatusIcon(beStatus,beType));
                }

                // The type code labels the row; a type outside the enum shows blank.
                view.FindViewById<TextView>(Resource.Id.txtRowId).Text = string.Format("{0}", Callavio.BL.BusinessEvents.GetBusinessEventTypeDescription(beType));
                view.FindViewById<TextView>(Resource.Id.txtRowName).Text = string.Format("{0}", item.BoName);
                view.FindViewById<TextView>(Resource.Id.txtRowBoName).Text = string.Format("{0}", item.DestName);

                // Purchasing events count articles and every other type counts archives; e.g. 5 to
                // scan and 2 missing gives "5 article(s), 2 infructueux".
                var tagsTxt = "archive(s)";
                if(beType == Callavio.BL.BusinessEvents.BusinessEventType.ShippingPurchasing)
                {
                    tagsTxt = "article(s)";
                }
                string rowNameText = string.Format("{0} {1}", item.TagsToScan, tagsTxt);
                if(item.TagsWharehouseMissing>0)
                {
                    rowNameText = string.Format("{0}, {1} infructueux", rowNameText, item.TagsWharehouseMissing);
                }
                view.FindViewById<TextView>(Resource.Id.txtRowInstructions).Text = rowNameText;
                view.FindViewById<TextView>(Resource.Id.txtRowDestInstructions).Text = string.Format("{0}", item.DestInstructions);

                return view;
            }
            else
            {
                return null;
            }
        }
    }
}
