/*
 * Main screen. Each time it resumes, it sends the com.xamarin.BackOfficeConnexionService intent.
 * It then turns the business events from BusinessEventsManager into one list row per client,
 * destination address and creation day. The rows are kept in Missions and handed to
 * MissionEventsListAdapter. Tapping a row opens BusinessEventsActivity with that row's key fields
 * as extras.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Callavio.BL;
using Callavio.BL.Managers;
using Callavio.Droid.Adapters;

namespace Callavio.Droid
{
    [Activity(Label = "Callavio", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : ListActivity
    {
        /// <summary>
        /// Rebuilt on every OnResume and indexed by list position in OnListItemClick, so it must
        /// stay the same list the adapter was given, or a tap would pick the wrong row.
        /// </summary>
        protected IList<ClientMission> Missions;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MainView);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This runs on every return to the screen, not only at first launch, so the service
            // matching this action is asked to run again each time.
            Intent Intent = new Intent("com.xamarin.BackOfficeConnexionService");
            PendingIntent.GetService(this, 0, Intent, PendingIntentFlags.UpdateCurrent).Send();

            // Grouping by client, address and day
            Missions = BusinessEventsManager.GetBusinessEvents().GroupBy(d => new { d.ClientId, d.DestAddress, Date = d.CreationDate.Date })
                .Select(a => new ClientMission
                {
                    ClientId = a.Key.ClientId,
                    DestAddress = a.Key.DestAddress,
                    DestZip = a.First().DestZip,
                    DestTown = a.First().DestTown,
                    CreationDate = a.Key.Date,
                    Types = a.Select(Sel => BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)Sel.Type)).Distinct().ToList()
                }).OrderBy(Odr => Odr.ClientId).ToList();
            // The grouping key uses CreationDate.Date, so two events for the same client and
            // address created at 09:00 and 17:30 on one day fall into one row. Zip and town come
            // from the group's first event, and Types lists each type description once. Rows are
            // ordered by ClientId only.
            ListAdapter = new MissionEventsListAdapter(this, Missions);
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            Intent BusinessEventsActivity = new Intent(this, typeof(BusinessEventsActivity));
            BusinessEventsActivity.PutExtra("ClientID", Missions[position].ClientId);
            BusinessEventsActivity.PutExtra("DestAddress", Missions[position].DestAddress);
            BusinessEventsActivity.PutExtra("DestZip", Missions[position].DestZip);
            // CreationDate here is the day's midnight from the grouping key, so the time part is
            // always 00:00:00; the invariant culture keeps the text independent of the phone's
            // locale.
            BusinessEventsActivity.PutExtra("CreationDate", Missions[position].CreationDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            StartActivity(BusinessEventsActivity);
        }
    }
}
