/*
 * Binds the tags of one business event to TagsScanRow views, with the event type fixed when the
 * adapter is built. Each row shows the detail tag split onto a new line at every slash, prefixed
 * by the scanned quantity for purchasing and uninventoried events, an icon for the tag status and,
 * for warehouse-missing tags, an explanatory note.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Callavio.BL;

namespace Callavio.Droid.Adapters
{
    public class TagsListAdapter : BaseAdapter<Tags>
    {
        protected Activity Context;
        /// <summary>
        /// Set once per adapter; it decides whether quantities prefix the tag text, so one adapter
        /// serves a single event type.
        /// </summary>
        protected BusinessEvents.BusinessEventType BeType;
        protected IList<Tags> Tags = new List<Tags>();

        public TagsListAdapter(Activity context, IList<Tags> tags, BusinessEvents.BusinessEventType beType)
        {
            this.Context = context;
            this.Tags = tags;
            this.BeType = beType;
        }

        public override Tags this[int position]
        {
            get { return this.Tags[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return this.Tags.Count;}
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Tags item = this.Tags[position];
            View view = convertView;
            if (view == null)
            {
                view = this.Context.LayoutInflater.Inflate(Resource.Layout.TagsScanRow, null);
            }

            TextView tv = view.FindViewById<TextView>(Resource.Id.txtRowId);
            if (tv != null)
            {
                // Each slash becomes a line break, so "A/B" shows on two lines; DetailTag must not
                // be null.
                tv.Text = string.Format("{0}", item.DetailTag.Replace("/","\n"));
            }

            // Only these two types show quantities; e.g. quantity 3 and tag "A/B" give "3 A" with
            // "B" on the next line.
            switch (BeType)
            {
                case BusinessEvents.BusinessEventType.ShippingPurchasing:
                case BusinessEvents.BusinessEventType.ShippingUninventoried:
                    tv.Text = string.Format("{0} {1}", item.ScanQuantity, tv.Text);
                    break;
            }

            ImageView iv = view.FindViewById<ImageView>(Resource.Id.imageRow);
            if (iv != null)
            {
                // A status outside the enum sets no image, so a recycled row keeps whatever icon
                // it showed before.
                switch ((Tags.TagStatusType)item.Status)
                {
                    case Callavio.BL.Tags.TagStatusType.unknow:
                        iv.SetImageResource(Resource.Drawable.listquestionmark);
                        break;
                    case Callavio.BL.Tags.TagStatusType.Checked:
                        iv.SetImageResource(Resource.Drawable.listcheck);
                        break;
                    case Callavio.BL.Tags.TagStatusType.Missing:
                        iv.SetImageResource(Resource.Drawable.listerrorquestionmark);
                        break;
                    case Callavio.BL.Tags.TagStatusType.Improper:
                        iv.SetImageResource(Resource.Drawable.listimproper);
                        break;
                    case Callavio.BL.Tags.TagStatusType.WharehouseMissing:
                        iv.SetImageResource(Resource.Drawable.listerror);
                        break;
                }
            }

            var infoLabel = view.FindViewById<TextView>(Resource.Id.txtRowName);
            if (infoLabel != null)
            {
                // The note is cleared for every other status because a recycled row could still
                // carry it from an earlier tag.
                if (item.Status == (int)Callavio.BL.Tags.TagStatusType.WharehouseMissing)
                {
                    infoLabel.Text = "Recherche infructueuse : cette recherche a été déclarée infructueuse par le dépôt.";
                }
                else
                { 
                    infoLabel.Text = ""; 
                }
            }
            return view;
        }
    }
}
