/*
 * Runs a continuous CODE_128 barcode scan loop over the tags of one business event, which is
 * loaded from the intent's BusinessEventID and WorkingContext extras. OnCreate loads the event and
 * its tags, builds the ZXing scanner with an inflated custom overlay (torch, cancel and a counter
 * button), then starts an async loop that awaits one scan at a time. Each non-empty result goes to
 * ScanTag, which either registers a new tag or checks an existing one, depending on the event
 * type, and plays a beep or a buzzer. The event and tag list are then reloaded and the "scanned /
 * total" counter is refreshed. The loop stops only after the cancel button clears ScanOn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Callavio.BL;
using Callavio.BL.Managers;
using Android.Runtime;
using Android.Views;
using Android.Media;
using Android.Content;
using ZXing.Mobile;
using Android.Graphics;

namespace Callavio.Droid
{
    [Activity(Label = "Flashage codes barres", Icon = "@drawable/icon")]
    public class BarCodeActivity : Activity
    {
        /// <summary>
        /// Tags of the current event. The list is reloaded after every accepted scan so that
        /// ScanTag's matching sees what the last scan stored.
        /// </summary>
        protected IList<Tags> Tags;
        protected BusinessEvents Be;
        private MediaPlayer Player;

        /// <summary>
        /// TagsToScan is the size of Tags, and TagsScanned is what TagsManager.GetTagsCount(Tags,
        /// false) returns. Both are shown on the overlay's count button.
        /// </summary>
        private int TagsToScan;
        private int TagsScanned;
        /// <summary>
        /// Condition of the scan loop. Cancel clears it before cancelling the scanner, so no new
        /// scan starts after the cancelled one returns.
        /// </summary>
        private bool ScanOn = true;
        /// <summary>
        /// Cast from the int extra, or -1 when the extra is absent. It is passed unchanged to
        /// TagsManager on every scan.
        /// </summary>
        private BusinessEventsManager.WorkingContextType WorkingContext;

        #region ZXing declarations

        Button BtnFlash;
        Button BtnExitBarCode;
        Button BtnScanTotal;
        View BarCodeOverlay;
        MobileBarcodeScanner BarCodeScanner;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // init variables
            SetContentView(Resource.Layout.BarCode);

            // récupération info événement métier
            BindData();

            // initilaisation composant itf personnalisé du scan code barre
            BarCodeScanner = new MobileBarcodeScanner();
            // With a custom overlay the scanner shows BarCodeOverlay (assigned below) instead of
            // its own UI, so the buttons wired here are the ones visible while scanning.
            BarCodeScanner.UseCustomOverlay = true;

            // récupération de l'activité pour le contexte
            BarCodeOverlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.BarCode, null);

            // instanciation plug in scan avec itf personnalisé
            BtnFlash = BarCodeOverlay.FindViewById<Button>(Resource.Id.imgButtonFlash);
            BtnFlash.Click += delegate {
                BarCodeScanner.ToggleTorch();
            };

            BtnExitBarCode = BarCodeOverlay.FindViewById<Button>(Resource.Id.imgButtonCancel);
            BtnExitBarCode.Click += delegate {
                ScanOn = false;
                BarCodeScanner.Cancel();
                Finish();
            };

            TextView TextInfo = BarCodeOverlay.FindViewById<TextView>(Resource.Id.CustomOverlayLayoutText); 
            // Be.Name needs BindData to have loaded an event, which happens only when
            // BusinessEventID is greater than 0.
            TextInfo.Text = String.Format("Flashage de la commande " + 
                "{0}\nViser un code barre avec l'écran. Le code barre va être scanné automatiquement.", Be.Name);

            BarCodeScanner.CustomOverlay = BarCodeOverlay;

            // RefreshCounters looks up the count button through CustomOverlay, so it must run
            // after the overlay is assigned.
            RefreshCounters();
            // The loop is async void: OnCreate returns at once while scanning continues through
            // awaits.
            AsyncStartScanBarCode();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The event is loaded again only when Be is still null; an event already loaded by
            // OnCreate or by the last scan is kept.
            if (Be == null)
            {
                BindData();
            }
        }

        private void BindData() {
            WorkingContext = (BusinessEventsManager.WorkingContextType) Intent.GetIntExtra("WorkingContext", -1);
            int beId = Intent.GetIntExtra("BusinessEventID", 0);
            // When the ID is 0 or missing, Be and Tags keep whatever values they already had.
            if (beId > 0) {
                Be = BusinessEventsManager.GetBusinessEvent(beId);
                Tags = TagsManager.GetTags(beId);
            }
        }
        private void RefreshCounters()
        {
            if (Tags != null) {
                TagsToScan = Tags.Count;
                // Example: with 10 tags and GetTagsCount returning 4, the button reads "4 / 10".
                // When Tags is null, nothing is updated.
                TagsScanned = TagsManager.GetTagsCount(Tags, false);
                if (BarCodeScanner != null) {
                    BtnScanTotal = BarCodeScanner.CustomOverlay.FindViewById<Button>(Resource.Id.buttonCount);
                    if (BtnScanTotal !=null) {
                        BtnScanTotal.Text = String.Format("{0} / {1}", TagsScanned, TagsToScan);
                    }
                }
            }
        }

        private async void AsyncStartScanBarCode()
        {
            var BarCodeOptions = new MobileBarcodeScanningOptions() {
                PossibleFormats = new List<ZXing.BarcodeFormat>() {
                    ZXing.BarcodeFormat.CODE_128 }
            };
            // Each await yields a single result, which is fully handled (sound, reload, counters)
            // before the next scan begins.
            while (ScanOn)
            {
                ResultScanBarCode(await BarCodeScanner.Scan(BarCodeOptions));
            }
        }
        private void ResultScanBarCode(ZXing.Result result)
        {
            // Null or empty results, such as the one from a cancelled scan, skip all processing
            // and the reload.
            if (result != null && !string.IsNullOrEmpty(result.Text))
            {
                ScanTag(result.Text, Callavio.BL.Tags.ScanSourceType.barcode);

                // mise à jour data core
                Be = BusinessEventsManager.GetBusinessEvent(Be.Id);
                Tags = TagsManager.GetTags(Be.Id);
                RefreshCounters();
            }
        }
        private void ScanTag(string tagScanned, Callavio.BL.Tags.ScanSourceType scanSource)
        {
            // For ShippingInventoried events the code must not already be in Tags and is added
            // through ScanNewTag. For other types it must match an existing DetailTag and is
            // marked Checked. Success beeps; a duplicate, an unknown code or a failed call buzzes.
            if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingInventoried)
            {
                // Matching uses exact, case-sensitive string equality on DetailTag.
                if (Tags.Where(Whr => Whr.DetailTag == tagScanned).Count() == 0)
                {
                    if (TagsManager.ScanNewTag(WorkingContext, Be, tagScanned))
                    {
                        Player = MediaPlayer.Create(this, Resource.Raw.beep);
                    }
                    else
                    {
                        Player = MediaPlayer.Create(this, Resource.Raw.buzzer);
                    }
                }
                else
                {
                    Player = MediaPlayer.Create(this, Resource.Raw.buzzer);
                }
            }
            else
            {
                if (Tags.Where(Whr => Whr.DetailTag == tagScanned).Count() > 0)
                {
                    // When several tags share the scanned DetailTag, only the first one is
                    // checked.
                    if (TagsManager.ScanTag(WorkingContext, Be, 
                        Tags.Where(Whr => Whr.DetailTag == tagScanned).FirstOrDefault(), 
                        scanSource, Callavio.BL.Tags.TagStatusType.Checked))
                    {
                        Player = MediaPlayer.Create(this, Resource.Raw.beep);
                    }
                    else
                    {
                        Player = MediaPlayer.Create(this, Resource.Raw.buzzer);
                    }
                }
                else
                {
                    Player = MediaPlayer.Create(this, Resource.Raw.buzzer);
                }
            }
            // Every branch above assigns Player. The Completion handler releases each player once
            // its sound ends.
            Player.Start();
            Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
        }
    }
}
