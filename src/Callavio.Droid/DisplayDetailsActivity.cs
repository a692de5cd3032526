/*
 * Shows one business event in full. Whoever starts the activity passes the event as a JSON string
 * extra named "BusinessEvent". OnCreate deserializes that extra, puts the mission type description
 * in the action bar title, and fills the TxtDetails text view with one labelled line per field.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using Callavio.BL;

namespace Callavio.Droid
{
    [Activity(Label = "Détails", Icon = "@drawable/icon")]
    public class DisplayDetailsActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.DisplayDetails);

            // recupération événement métier
            BusinessEvents be = JsonConvert.DeserializeObject<BusinessEvents>(Intent.GetStringExtra("BusinessEvent"));
            if (be != null)
            {
                ActionBar.Title = string.Format("Mission {0}", BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)be.Type));
                // Status is formatted through its enum, so it prints the member name, or the bare
                // number when the int matches no member. DestAddress, DestZip and DestTown share
                // the single "Adresse" line, separated by spaces.
                FindViewById<TextView>(Resource.Id.TxtDetails).Text = string.Format("Demande : {0}\nClient : {1}\nDestinataire : {2}\nAdresse : {3} {4} {5}\nTéléphone : {6}\nInstructions : {7}\nArchives : {8}\nStatut : {9}",
                    be.BoName, be.ClientId, be.DestName, be.DestAddress, be.DestZip, be.DestTown, be.DestPhone, be.DestInstructions, be.TagsToScan, (BusinessEvents.BusinessEventStatus)be.Status);
            }
        }
    }
}
