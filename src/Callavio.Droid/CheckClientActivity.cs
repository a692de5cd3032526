/*
 * Collects a client's signature and comment confirming the operations of the operation point given
 * in the OperationPoint extra, and records them with a GPS position. OnResume subscribes to
 * location updates and OnPause removes them. The validate button starts disabled and is enabled by
 * the first location fix, by the lack of any enabled provider, or by a 10-second timer fallback.
 * Validating inserts a client check with the last stored coordinates, writes the signature as a
 * PNG when the pad isn't blank, then closes the screen.
 */
using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using Xamarin.Controls;
using Android.Locations;
using Android.Views;
using System.Timers;
using Android.Content;
using Android.Graphics;
using Callavio.BL.Managers;
using Callavio.BL;

namespace Callavio.Droid
{
    [Activity(Label = "Signature client", Icon = "@drawable/icon")]
    public class CheckClientActivity : Activity, ILocationListener
    {
        private LocationManager GpsManager;
        /// <summary>
        /// Last coordinates from OnLocationChanged. They remain 0 when no fix arrived before
        /// validation, and those zeros are what InsertClientCheck receives.
        /// </summary>
        private double GpsLatitude;
        private double GpsLongitude;
        /// <summary>
        /// Key of the operation point, used both for the title description and for the check
        /// insert.
        /// </summary>
        private string OperationPoint = "";

        private SignaturePadView Signature;
        private Button BtnCancel;
        private Button BtnValid;
        private EditText TxtComment;
        /// <summary>
        /// One-shot fallback that allows validation when no fix arrives within 10 seconds.
        /// </summary>
        private System.Timers.Timer GpsTimer;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // init variables
            SetContentView(Resource.Layout.CheckClient);

            // GetStringExtra returns null when the extra is absent.
            OperationPoint = Intent.GetStringExtra("OperationPoint");

            BindControls();
            // The timer starts in OnCreate, but GPS only starts in OnResume, which runs after it.
            InitTimerGpsLess();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Updates are requested again on every resume because OnPause removed them.
            InitGps();
        }

        protected override void OnPause()
        {
            base.OnPause();

            StopGps();
        }

        void BindControls()
        {
            // récupération controles
            TxtComment = FindViewById<EditText>(Resource.Id.EditTxtComment);
            TextView TxtTitle = FindViewById<TextView>(Resource.Id.TxtTitle);
            if (TxtTitle != null)
            {
                TxtTitle.Text = String.Format("En signant puis validant cet écran, vous confirmez " + 
                    "la bonne réalisation de la(des) demande(s) suivante(s) :\n{0}", 
                    BusinessEventsManager.GetOperationPointCheckDescription(OperationPoint));
            }
            Signature = FindViewById<SignaturePadView>(Resource.Id.signaturePad);
            Signature.SignatureLineColor = Android.Graphics.Color.Gainsboro;
            Signature.SetBackgroundColor(Android.Graphics.Color.Gainsboro);
            Signature.SignaturePrompt.Text = "";
            Signature.Caption.Text = "Veuillez signer dans ce cadre.";
            Signature.ClearLabel.Text = "Effacer";
            Signature.StrokeColor = Android.Graphics.Color.Black;
            Signature.StrokeWidth = 2.0F;
            // Tapping the signature pad takes focus away from the comment field.
            Signature.Click += delegate {
                if (TxtComment.HasFocus)
                {
                    TxtComment.ClearFocus();
                    TxtComment.Enabled = false;
                    TxtComment.Enabled = true;
                }
            };

            // cancel
            BtnCancel = FindViewById<Button>(Resource.Id.buttonCancel);
            if (BtnCancel != null)
            {
                BtnCancel.Click += delegate {
                    Finish();
                };
            }

            // validation
            BtnValid = FindViewById<Button>(Resource.Id.buttonValid);
            if (BtnValid != null)
            {
                // Kept disabled until a location fix, a missing provider or the timer fallback
                // enables it.
                BtnValid.Enabled = false;
                BtnValid.Click += delegate {
                    // Disabling before saving stops a second tap from inserting a second check.
                    BtnValid.Enabled = false;
                    CheckClientOperations();
                    Finish();
                };
            }
        }

        void CheckClientOperations()
        {
            // gestion commentaire
            string comment = "";
            if (TxtComment != null)
            {
                comment = TxtComment.Text;
            }

            // gestion signature
            Checks check = CheckManager.GetCheck(CheckManager.InsertClientCheck(OperationPoint, comment, GpsLatitude, GpsLongitude));
            if (check != null && !Signature.IsBlank)
            {
                string pictureFileName = Path.Combine(DroidSystemManager.GetCheckPicturesFolder(),
                    check.PictureFileName);
                // Signature strokes are drawn black on a white fill.
                Bitmap bitmap = Signature.GetImage(Android.Graphics.Color.Black, Android.Graphics.Color.White, true, true);
                try
                {
                    using (var os = new FileStream(pictureFileName, FileMode.Create))
                    {
                        // PNG is lossless, so Android ignores the quality argument 0.
                        bitmap.Compress(Bitmap.CompressFormat.Png, 0, os);
                        os.Flush();
                        bitmap.Dispose();
                    }
                    LogsManager.InsertLog(Logs.LogsType.AppWebService, "Ecriture locale fichier " +
                        Path.GetFileName(pictureFileName));
                }
                catch (Exception ex)
                {
                    // A write failure is logged and shown in a dialog; the check inserted above is
                    // kept.
                    LogsManager.InsertLog(Logs.LogsType.AppWebService, "Erreur Ecriture fichier " + ex.Message);
                    new Android.App.AlertDialog.Builder(this)
                        .SetPositiveButton("OK", (sender, args) =>
                        {
                            return;
                        })
                        .SetMessage(ex.Message)
                        .SetTitle("Erreur")
                        .Show();
                }
            }
        }

        // gestion gps
        void InitGps()
        {
            // init GPS
            GpsManager = GetSystemService(Context.LocationService) as LocationManager;

            // définir critère utilisation du gps
            Criteria criteria = new Criteria()
            {
                Accuracy = Accuracy.Coarse, // précision existence gps
                PowerRequirement = Power.Medium // gestion conso batterie
            };

            // récupération du client gps à utiliser
            string bestLocationProvider = GpsManager.GetBestProvider(criteria, true);
            // With enabledOnly set to true, GetBestProvider returns null when no enabled provider
            // meets the coarse, medium-power criteria.
            if (bestLocationProvider != null)
            {
                // on "s'abonne" à la position gps
                GpsManager.RequestLocationUpdates(bestLocationProvider, 2000, 1, this);
            }
            else
            {
                // With no provider, validation is allowed at once with the current coordinates.
                BtnValid.Enabled = true;
            }
        }

        // arrêt gps
        void StopGps()
        {
            // Relies on InitGps having set GpsManager, which OnResume does before any OnPause.
            GpsManager.RemoveUpdates(this);
        }

        #region ILocationListener
        public void OnLocationChanged(Location location)
        {
            // Each fix overwrites both coordinates, so validation saves the most recent one.
            GpsLatitude = location.Latitude;
            GpsLongitude = location.Longitude;
            BtnValid.Enabled = true;
        }

        public void OnProviderDisabled(string provider)
        {
            // Enabling or disabling any provider re-runs provider selection and requests updates
            // again.
            InitGps();
        }

        public void OnProviderEnabled(string provider)
        {
            InitGps();
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
        #endregion

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.Check, menu);
            return true;
        }
        /// <summary>
        /// Opens logs or about, or goes back on exit. Other items fall through to the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_logs:
                    StartActivity(typeof(LogsActivity));
                    return true;
                case Resource.Id.menu_about:
                    StartActivity(typeof(AboutActivity));
                    return true;
                case Resource.Id.menu_exit:
                    OnBackPressed();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        #region GpsTimer
        void InitTimerGpsLess()
        {
            // normalement, la recupération du gps intervient avant mais on sait jamais
            GpsTimer = new System.Timers.Timer(10 * 1000);
            GpsTimer.Interval = 10 * 1000;
            GpsTimer.Elapsed += GpsTimerCallBack;
            GpsTimer.Enabled = true;
            GpsTimer.Start();
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, hence RunOnUiThread for the button.
        /// Stop and Dispose make the callback fire only once.
        /// </summary>
        protected void GpsTimerCallBack(Object sender, ElapsedEventArgs e)
        {
            GpsTimer.Stop();
            GpsTimer.Dispose();
            // quand on arrive sur la méthode call back c'est que l'on n'a pas eu les
            // coordonnées gps, on repasse en lecture
            if (this.BtnValid.Enabled == false)
            {
                InitGps();
                this.RunOnUiThread(() =>
                    this.BtnValid.Enabled = true
                );
            }
        }
        #endregion
    }
}
