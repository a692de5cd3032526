/*
 * Lists the stored log entries newest first, using LogsListAdapter on the layout's standard list
 * view. The list is rebuilt in OnResume rather than OnCreate, so entries added while another
 * screen was in front appear on return. The options menu either opens About, closing this screen,
 * or goes back.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Callavio.Droid.Adapters;
using Callavio.BL;
using Callavio.BL.Managers;

namespace Callavio.Droid
{
    [Activity(Label = "Traces", Icon = "@drawable/icon")]
    public class LogsActivity : ListActivity
    {
        protected LogsListAdapter LogsAdapter;
        protected List<Logs> Logs;
        protected ListView LstLogs;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LogsLayout);

            LstLogs = FindViewById<ListView>(Android.Resource.Id.List);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Ordering by Date descending puts the latest entry at the top of the list, and the
            // sorted copy is what the adapter receives.
            Logs = new List<Logs>(LogsManager.GetLogs().OrderByDescending(Odr => Odr.Date));
            ListAdapter = new LogsListAdapter(this, Logs);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.LogsMenu, menu);
            return true;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.HelpAbout:
                    StartActivity(typeof(AboutActivity));
                    // Finish removes this screen from the back stack, so backing out of About
                    // skips it.
                    Finish();
                    return true;

                case Resource.Id.Back:
                    OnBackPressed();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
