/*
 * Binds client missions to MissionEventsRow views, reusing the recycled row view when given one.
 * Each row shows the client id, the creation date in the current culture's short date format, the
 * destination address, zip and town joined by spaces, the mission's type strings separated by
 * dashes, and a fixed mission icon.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Callavio.BL;

namespace Callavio.Droid.Adapters
{
    public class MissionEventsListAdapter : BaseAdapter<ClientMission>
    {
        protected Activity Context;
        protected IList<ClientMission> ClientMission = new List<ClientMission>();

        public MissionEventsListAdapter(Activity context, IList<ClientMission> clientMission)
        {
            this.Context = context;
            this.ClientMission = clientMission;
        }

        public override ClientMission this[int position]
        {
            get { return this.ClientMission[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return this.ClientMission.Count;}
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ClientMission item = this.ClientMission[position];
            if (item != null)
            {
                View view = convertView;
                if (view == null)
                {
                    view = this.Context.LayoutInflater.Inflate(Resource.Layout.MissionEventsRow, null);
                }

                view.FindViewById<TextView>(Resource.Id.txtRowId).Text = item.ClientId;
                // Date drops the time part, and the "d" format gives the current culture's short
                // date pattern.
                view.FindViewById<TextView>(Resource.Id.txtRowName).Text = item.CreationDate.Date.ToString("d");
                // A null part joins as an empty string, leaving only the spaces around it.
                view.FindViewById<TextView>(Resource.Id.txtRowBoName).Text = item.DestAddress + " " + item.DestZip + " " + item.DestTown;
                string sTypes = "";
                // Each type gets a trailing " - "; Types must not be null when the row is bound.
                foreach(string s in item.Types)
                {
                    sTypes += s + " - ";
                }
                // Strips the last separator: "DDC - LF - " becomes "DDC - LF" after Trim,
                // TrimEnd('-') and Trim again, and an empty Types list gives an empty string.
                view.FindViewById<TextView>(Resource.Id.txtRowInstructions).Text = sTypes.Trim().TrimEnd('-').Trim();

                // image
                ImageView iv = view.FindViewById<ImageView>(Resource.Id.imageRow);
                if (iv != null)
                {
                    iv.SetImageResource(Resource.Drawable.listmission);
                }

                return view;
            }
            else
            {
                return null;
            }
        }
    }
}
