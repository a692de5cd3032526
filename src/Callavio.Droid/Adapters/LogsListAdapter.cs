/*
 * Binds stored log entries to LogsRow views, reusing the recycled row view when given one. Each
 * row shows the entry time as hours and minutes and its description, both in a colour chosen by
 * log type.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Callavio.BL;

namespace Callavio.Droid.Adapters
{
    public class LogsListAdapter : BaseAdapter<Logs>
    {
        protected Activity Context;
        protected IList<Logs> Logs = new List<Logs>();

        public LogsListAdapter(Activity context, IList<Logs> logs)
        {
            this.Context = context;
            this.Logs = logs;
        }

        public override Logs this[int position]
        {
            get { return this.Logs[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return this.Logs.Count;}
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Logs item = this.Logs[position];
            View view = convertView;
            if (view == null)
            {
                view = this.Context.LayoutInflater.Inflate(Resource.Layout.LogsRow, null);
            }

            // Black is the fallback for info, unknow and unlisted types; only AppError and
            // AppWebService change it.
            var color = Color.Black;
            switch ((Logs.LogsType)item.Type)
            {
                case Callavio.BL.Logs.LogsType.AppError:
                    color = Color.Red;
                    break;
                case Callavio.BL.Logs.LogsType.AppWebService:
                    color = Color.DarkGreen;
                    break;
            }

            TextView tv = view.FindViewById<TextView>(Resource.Id.txtRowDate);
            if (tv != null)
            {
                // Only the time of day is shown, in 24-hour form: 2:05 pm becomes 14:05.
                tv.Text = string.Format("{0:HH:mm}", item.Date);
                tv.SetTextColor(color);
            }
            // The same variable is reused for the description field, and each lookup is
            // null-checked so a layout without that view still binds.
            tv = view.FindViewById<TextView>(Resource.Id.txtRowId);
            if (tv != null)
            {
                tv.Text = string.Format("{0}", item.Description);
                tv.SetTextColor(color);
            }

            return view;
        }
    }
}
