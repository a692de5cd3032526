/*
 * Shows an about screen with app, OS, user, company and equipment details, and offers diagnostic
 * buttons: a server check, a database write test, a log wipe for test users and a GPS readout.
 * Location updates are requested in OnResume and removed in OnPause, so the activity listens only
 * while in the foreground. Each update stores the coordinates and then geocodes them
 * asynchronously into GpsAddress, which both the GPS button and the optional toast read. The
 * toggle, on by default, decides whether each position change is announced by a toast.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Callavio.BL.Managers;
using Callavio.Core;

namespace Callavio.Droid
{
    [Activity(Label = "A propos", Icon = "@drawable/icon")]
    public class AboutActivity : Activity, ILocationListener
    {
        /// <summary>
        /// Set by InitGps; StopGps relies on it, which holds because Android always runs OnResume
        /// before OnPause.
        /// </summary>
        private LocationManager GpsManager;
        /// <summary>
        /// Latest coordinates from OnLocationChanged; both stay 0 until the first update arrives.
        /// </summary>
        private double GpsLatitude;
        private double GpsLongitude;
        /// <summary>
        /// First geocoder match for the latest position, or null when the lookup failed or found
        /// nothing.
        /// </summary>
        private Address GpsAddress;
        private Button BtnTestGps;
        private Button BtnInitLogs;
        private ToggleButton ToggleBtnGpsTest;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // BindControls must come after SetContentView, since its FindViewById calls need the
            // inflated layout.
            SetContentView(Resource.Layout.AboutView);
            BindControls();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Listening starts on every resume and ends in OnPause, so each request is paired with
            // a removal.
            InitGps();
        }

        protected override void OnPause()
        {
            base.OnPause();
            StopGps();
        }

        private void BindControls()
        {
            var textView = FindViewById<TextView>(Resource.Id.textViewInfos);
            // The info block starts and ends with a blank line to pad the text.
            var txtInfo = "\n";
            txtInfo += string.Format("Application : {0}\n", Application.Context.Resources.GetText(Resource.String.app_name));
            txtInfo += string.Format("OS : {0}\n", DroidSystemManager.GetOsName());
            txtInfo += string.Format("Utilisateur : {0}\n", UsersManager.GetUserId());
            txtInfo += string.Format("Société : {0}\n", UsersManager.GetCompanyId());
            txtInfo += "\n";
            textView.Text = txtInfo;

            var tv = FindViewById<TextView>(Resource.Id.textViewVersion);
            tv.Text = string.Format("Version : {0}", DroidSystemManager.GetReleaseName());
            tv.Text += string.Format("\n{0}", UsersManager.GetEquipmentId());

            var btnServeurTest = FindViewById<Button>(Resource.Id.btnServeurTest);
            btnServeurTest.Click += (a, c) =>
            {
                // The message is fetched synchronously on the click, using the TestMode
                // preference, before the dialog is built.
                var message = BackOfficeConnexionService.GetServeurTestMessage(new DroidSystemManager().GetUserPreference(this, "TestMode"));

                // An implicit action intent then starts the back-office service through a
                // PendingIntent; UpdateCurrent reuses a matching pending intent with request code
                // 0 and refreshes its extras.
                var intent = new Android.Content.Intent("com.xamarin.BackOfficeConnexionService");
                PendingIntent pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent);
                pendingIntent.Send();

                // affichage d'un message immédiat à l'utilisateur, sans attente du pending intent
                new AlertDialog.Builder(this)
                    .SetPositiveButton("OK", (sender, args) => { })
                    .SetMessage(message)
                    .SetTitle("Message du serveur")
                    .Show();
            };

            var btnDatabaseTest = FindViewById<Button>(Resource.Id.btnDatabaseTest);
            btnDatabaseTest.Click += (a, c) =>
            {
                var message = "L'accès à la base de données fonctionne.";
                // A log insert is the probe: success keeps the default message, and any exception
                // replaces it with the error text.
                try
                {
                    LogsManager.InsertLog(BL.Logs.LogsType.AppWebService, "Test accès à la base de données.");
                }
                catch (System.Exception ex)
                {
                    message= string.Format("Erreur base de données : {0}", ex.Message);
                }
                new AlertDialog.Builder(this)
                    .SetPositiveButton("OK", (sender, args) => { })
                    .SetMessage(message)
                    .SetTitle("Message de la base de données")
                    .Show();
            };

            BtnTestGps = FindViewById<Button>(Resource.Id.btnTestGps);
            BtnTestGps.Click += (a, c) =>
            {
                // Reads the last stored values rather than requesting a new fix, so before any
                // update this shows 0 and 0.
                var message = string.Format(" - latitude {0}\n - longitude {1}", GpsLatitude, GpsLongitude);
                if (GpsAddress != null)
                {
                    message = string.Format("{0} {1} {2} {3}\n\n - latitude {4}\n - longitude {5}",
                       GpsAddress.Thoroughfare, GpsAddress.PostalCode, GpsAddress.Locality, GpsAddress.CountryName,
                       GpsLatitude, GpsLongitude);
                }

                new AlertDialog.Builder(this)
                    .SetPositiveButton("OK", (sender, args) => { })
                    .SetMessage(message)
                    .SetTitle("Position actuelle")
                    .Show();
            };

            BtnInitLogs = FindViewById<Button>(Resource.Id.btnInitLogs);
            // Hidden unless the user is allowed for tests; Invisible keeps the button's layout
            // space.
            BtnInitLogs.Visibility = ViewStates.Invisible;
            if(UsersManager.IsUserAllowedForTest())
            {
                BtnInitLogs.Visibility = ViewStates.Visible;
            }
            BtnInitLogs.Click += (a, c) =>
            {
                // Runs the log wipe at once, with no confirmation dialog.
                LogsManager.DeleteLogs();
            };


            ToggleBtnGpsTest = FindViewById<ToggleButton>(Resource.Id.btnToggleGpsTest);
            // Announcements start on; GeocodeLocation reads Checked on each update.
            ToggleBtnGpsTest.Checked = true;

            ToggleBtnGpsTest.Click += (a, c) =>
            {
                // Only switching on shows the explanation dialog; switching off is silent.
                if(ToggleBtnGpsTest.Checked)
                {
                    new AlertDialog.Builder(this)
                        .SetPositiveButton("OK", (sender, args) => { })
                        .SetMessage("Un message indique chaque modification de position.\nS'il y a du réseau, l'adresse est indiquée en clair")
                        .SetTitle("Test actif")
                        .Show();
                }
            };
        }


        void InitGps()
        {
            // GetBestProvider with enabledOnly true returns an enabled provider or null, and on
            // null no updates are requested, so the screen keeps the last values.
            GpsManager = GetSystemService(Context.LocationService) as LocationManager;

            Criteria locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Coarse;
            locationCriteria.PowerRequirement= Power.Medium;

            var locationProvider = GpsManager.GetBestProvider(locationCriteria, true);
            if (locationProvider != null)
            {
                // Minimum time hint of 2000 ms and minimum distance of 1 metre between updates,
                // with this activity as the listener.
                GpsManager.RequestLocationUpdates(locationProvider, 2000, 1, this);
            }
        }

        void StopGps()
        {
            GpsManager.RemoveUpdates(this);
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            GpsLatitude = location.Latitude;
            GpsLongitude = location.Longitude;

            GeocodeLocation();
        }

        public void OnProviderDisabled(string provider)
        {
            // Both provider events rerun InitGps so the best provider is chosen again.
            InitGps();
        }

        public void OnProviderEnabled(string provider)
        {
            InitGps();
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// Runs as async void from the location callback, which cannot await it.
        /// </summary>
        private async void GeocodeLocation()
        {
            var coder = new Geocoder(this);
            IList<Address> addressList = null;
            try
            {
                // Asks for up to 10 matches, but only the first is kept.
                addressList = await coder.GetFromLocationAsync(GpsLatitude, GpsLongitude, 10);
            }
            catch (Java.IO.IOException)
            {
                // pas de réseau ou pas de service de géocodage : la position reste en coordonnées
            }
            // An empty or missing result clears GpsAddress, so an earlier street is not shown next
            // to new coordinates.
            if(addressList != null && addressList.Count>0)
            {
                GpsAddress = addressList.FirstOrDefault();
            }
            else
            {
                GpsAddress = null;
            }

            if (ToggleBtnGpsTest.Checked)
            {
                // affichage du message sur le thread ui pour éviter le bug toast directement après un dialog
                var GpsMessage = string.Format(" - latitude {0}\n - longitude {1}", GpsLatitude, GpsLongitude);
                if (GpsAddress != null)
                {
                    GpsMessage = string.Format("{0} {1} {2} {3}\n\n - latitude {4}\n - longitude {5}", 
                        GpsAddress.Thoroughfare, GpsAddress.PostalCode, GpsAddress.Locality, GpsAddress.CountryName, 
                        GpsLatitude, GpsLongitude);
                }
                RunOnUiThread(() => Toast.MakeText(this, GpsMessage, ToastLength.Long).Show());
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.Menu, menu);
            return true;
        }
        /// <summary>
        /// The settings item acts like Back; the logs item opens LogsActivity and finishes this
        /// one, so Back does not return here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_settings:
                    this.OnBackPressed();
                    return true;
                case Resource.Id.menu_logs:
                    StartActivity(typeof(LogsActivity));
                    this.Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
