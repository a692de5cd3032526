/*
 * Lists the tags of one business event, which arrives as JSON in the launching intent, and lets
 * the user check them by barcode text, list tap, context menu or quantity entry before validating
 * the event. OnCreate loads the event and wires the widgets. OnResume and each successful action
 * call BindControls, which reloads the event and its tags from the managers and recomputes
 * TagsToScan and TagsScanned, the counts that decide which buttons show. Be is reassigned by
 * BindControls, validation and menu actions, so later calls act on whatever event it last held.
 * Quantity entry goes through InputQuantityActivity and comes back in OnActivityResult.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Callavio.BL;
using Callavio.BL.Managers;
using Callavio.Core;
using Callavio.Droid.Adapters;

namespace Callavio.Droid
{
    [Activity(Label = "Flashages", Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TagsActivity : ListActivity
    {
        protected TagsListAdapter TagsAdapter;
        protected IList<Tags> TagsList;
        protected ListView LstTags;
        protected BusinessEvents Be;
        protected IList<BusinessEvents> BeList;
        /// <summary>
        /// Cast from the "WorkingContext" int extra, or from -1 when the extra is absent. It is
        /// passed to every manager call that decides what the user may do.
        /// </summary>
        private BusinessEventsManager.WorkingContextType WorkingContext;
        /// <summary>
        /// Holds the most recent sound player; each player releases itself when its playback
        /// completes.
        /// </summary>
        MediaPlayer Player;
        /// <summary>
        /// Both counts are computed by BindControls and feed the manager's allow checks and the
        /// "scanned / total" button text.
        /// </summary>
        private Int32 TagsToScan;
        private Int32 TagsScanned;
        /// <summary>
        /// Read from the intent in OnCreate and used only by the validation check.
        /// </summary>
        private string OperationPoint = "";

        Button BtnValid;
        Button BtnScanTotal;
        Button BtnBarCode;
        EditText EditBarCode;
        TextView TxtHelper;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.TagsLayout);

            WorkingContext = (BusinessEventsManager.WorkingContextType)Intent.GetIntExtra("WorkingContext", -1);
            OperationPoint = Intent.GetStringExtra("OperationPoint");

            String strBe = Intent.GetStringExtra("BusinessEvent");
            // Be is rebuilt from the JSON extra. BeList then holds the events that share its
            // client, destination address and name, creation date and type.
            Be = JsonConvert.DeserializeObject<BusinessEvents>(strBe);
            BeList = BusinessEventsManager.GetBusinessEvents(Be.ClientId, Be.DestAddress, Be.DestName, Be.CreationDate, Be.Type);
            // Widgets are looked up and wired only when that group is nonempty. Otherwise they
            // stay null, and BindControls skips every widget update.
            if (BeList.Count > 0)
            {
                LstTags = FindViewById<ListView>(Android.Resource.Id.List);
                // Registering the list lets a long press on a row open OnCreateContextMenu.
                RegisterForContextMenu(FindViewById<ListView>(Android.Resource.Id.List));
                BtnValid = FindViewById<Button>(Resource.Id.ButtonValid);
                BtnValid.Click += delegate (object sender, EventArgs e) { ValidateBusinessEvent(); };
                BtnScanTotal = FindViewById<Button>(Resource.Id.ButtonScanTotal);
                BtnScanTotal.Click += delegate (object sender, EventArgs e)
                {
                    // Inventoried events get a confirm-all dialog, while every other type opens
                    // quantity entry.
                    switch (Be.Type)
                    {
                        case (int)BusinessEvents.BusinessEventType.ShippingInventoried:
                            ReadAllTags();
                            break;
                        default:
                            StartEditQuantity();
                            break;
                    }
                };
                BtnBarCode = FindViewById<Button>(Resource.Id.ButtonBarCode);
                // The barcode button is hidden here and again on every BindControls.
                BtnBarCode.Visibility = ViewStates.Gone;
                EditBarCode = FindViewById<EditText>(Resource.Id.EditBarCode);
                // The input field takes focus so that typed characters land in it, while the soft
                // keyboard is kept hidden. TextChanged then parses the text as it arrives.
                EditBarCode.RequestFocus();
                InputMethodManager inputManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(EditBarCode.WindowToken, HideSoftInputFlags.None);
                EditBarCode.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(EditBarCode_TextChanged);
                TextView txtReceiverName = FindViewById<TextView>(Resource.Id.TextViewReceiverName);
                TextView txtReceiverAddress = FindViewById<TextView>(Resource.Id.TextViewReceiverAddress);
                TextView txtReceiverCPTown = FindViewById<TextView>(Resource.Id.TextViewReceiverCPTown);
                // The receiver fields are filled only when all three are found in the layout.
                if ((txtReceiverName != null) && (txtReceiverAddress != null) && (txtReceiverCPTown != null))
                {
                    txtReceiverName.Text = Be.ClientId;
                    txtReceiverAddress.Text = Be.DestAddress;
                    txtReceiverCPTown.Text = Be.DestZip + " " + Be.DestTown;
                }
                TxtHelper = FindViewById<TextView>(Resource.Id.TextViewHelppInfo);
            }
        }

        /// <summary>
        /// Waits until the field holds at least one full code, then splits the text into codes of
        /// fixed length, processes them as one batch and clears the field. For example, with length
        /// 19, 40 characters give codes at offsets 0 and 19, and the remaining 2 characters go when
        /// the field is cleared.
        /// </summary>
        private void EditBarCode_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Codes are 19 characters long, or 20 for refilling events.
            Int32 barCodeLength = 19;

            if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling)
            {
                barCodeLength = 20;
            }

            EditBarCode = (EditText)sender;
            if (EditBarCode.Text.Length >= barCodeLength)
            {
                var nbCodeBarsToScan = EditBarCode.Text.Length / barCodeLength;
                string[] arBarCodesToScan = new string[nbCodeBarsToScan];
                for (int i = 0; i < nbCodeBarsToScan; i++)
                {
                    arBarCodesToScan[i] = EditBarCode.Text.Substring(i * barCodeLength, barCodeLength);
                }

                // soundToPlay becomes true as soon as any code fails, so a batch plays at most one
                // error sound.
                bool soundToPlay = false;
                foreach (string BarCode in arBarCodesToScan)
                {
                    // For refilling, a code already present in TagsList counts as an error. An
                    // unknown code is added through ScanNewTag, and a false result from it also
                    // sets the error flag.
                    if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling)
                    {
                        if (TagsList.Where(Whr => Whr.DetailTag == BarCode).Count() == 0)
                        {
                            soundToPlay |= !TagsManager.ScanNewTag(WorkingContext, Be, BarCode);
                        }
                        else
                        {
                            soundToPlay = true;
                        }
                    }
                    else
                    {
                        // For other types, the code must match an existing tag's DetailTag and
                        // ScanTag must accept it.
                        Tags tag = TagsList.Where(Whr => Whr.DetailTag == BarCode).FirstOrDefault();
                        if (tag != null)
                        {
                            if (!TagsManager.ScanTag(WorkingContext, Be, tag, Tags.ScanSourceType.barcode, Tags.TagStatusType.Checked))
                            {
                                soundToPlay = true;
                            }
                        }
                        else
                        {
                            soundToPlay = true;
                        }
                    }
                }

                // Clearing the field fires TextChanged again with length 0, which is below the
                // threshold, so that call does nothing.
                EditBarCode.Text = "";
                // The list is rebound only when every code succeeded; on any error, only the sound
                // plays.
                if (soundToPlay)
                {
                    Player = MediaPlayer.Create(this, Resource.Raw.Erreur);
                    Player.Start();
                    // Releasing the player after playback frees it; the same pattern follows every
                    // sound in this class.
                    Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
                }
                else
                {
                    BindControls();
                }
            }
        }

        /// <summary>
        /// A tap checks the tapped tag by hand, except for refilling and purchasing events, where
        /// taps do nothing. The position indexes TagsList directly because the adapter is built
        /// over that list.
        /// </summary>
        protected override void OnListItemClick(ListView l, Android.Views.View v, int position, long id)
        {
            if ((Be.Type != (int)BusinessEvents.BusinessEventType.ShippingRefilling) && (Be.Type != (int)BusinessEvents.BusinessEventType.ShippingPurchasing))
            {
                ScanTag(TagsList[position], Tags.ScanSourceType.handMade, Tags.TagStatusType.Checked);
            }
        }

        /// <summary>
        /// Opens InputQuantityActivity with Be serialized under the same "BusinessEvent" key this
        /// screen reads, using request code 0, and the entered value returns through
        /// OnActivityResult. When the manager disallows scanning, only the error sound plays.
        /// </summary>
        private void StartEditQuantity()
        {
            if (Be != null)
            {
                if (BusinessEventsManager.IsBusinessEventScanAllowed(WorkingContext, Be))
                {
                    string strBe = JsonConvert.SerializeObject(Be);

                    Intent intentInputQuantity = new Intent(this, typeof(InputQuantityActivity));
                    intentInputQuantity.PutExtra("BusinessEvent", strBe);
                    StartActivityForResult(intentInputQuantity, 0);
                }
                else
                {
                    Player = MediaPlayer.Create(this, Resource.Raw.Erreur);
                    Player.Start();
                    Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before marking all of Be's tags scanned. The dialog does not
        /// block, so the log entry, the scan, the rebind and the count toast all run in the "Oui"
        /// handler after Show has returned.
        /// </summary>
        private void ReadAllTags()
        {
            string ScanResult = "";

            if (Be != null)
            {
                if (BusinessEventsManager.IsBusinessEventScanAllowed(WorkingContext, Be))
                {
                    AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                    alertDialog.SetTitle("Tout flasher ?");
                    alertDialog.SetIcon(Resource.Drawable.BusinessEventsDone);
                    alertDialog.SetMessage("Voulez-vous flasher toutes les étiquettes ?");
                    alertDialog.SetButton2("Oui", (sender, ev) =>
                    {
                        // The log entry records how many tags Be expects before the manager scans
                        // them all.
                        LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Flashage manuel de toutes les étiquettes ({0}) ?", Be.TagsToScan));

                        ScanResult = TagsManager.ScanAllBeTags(WorkingContext, Be);
                        BindControls();

                        Toast toast = Toast.MakeText(this, string.Format("Flashage de {0} étiquette(s)", Be.TagsToScan), ToastLength.Long);
                        toast.Show();
                    });
                    alertDialog.SetButton("Non", (sender, ev) => { });
                    alertDialog.Show();
                    if (!string.IsNullOrEmpty(ScanResult))
                    {
                        Toast toast = Toast.MakeText(this, ScanResult, ToastLength.Long);
                        toast.Show();
                    }
                }
                else
                {
                    Player = MediaPlayer.Create(this, Resource.Raw.Erreur);
                    Player.Start();
                    Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
                }
            }
        }

        /// <summary>
        /// Handles the quantity screen's result whatever the request code. A result other than Ok,
        /// such as the user backing out, changes nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            String strResult = "";

            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok)
            {
                // Uninventoried events create a new tag from the returned "Type" and "Quantity"
                // strings. Other types scan the count given in "Result", and an unparsable value
                // leaves nbTags at 0.
                if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingUninventoried)
                {
                    strResult = TagsManager.ScanNewTag(WorkingContext, Be, data.GetStringExtra("Type"), data.GetStringExtra("Quantity"));
                }
                else
                {
                    int nbTags = 0;
                    Int32.TryParse(data.GetStringExtra("Result"), out nbTags);
                    strResult = TagsManager.ScanTags(WorkingContext, Be, nbTags);
                }

                // The manager's returned text is shown as it is, and then the list is rebound with
                // the new counts.
                Toast toast = Toast.MakeText(this, strResult, ToastLength.Long);
                toast.Show();

                BindControls();
            }
        }

        /// <summary>
        /// Shared by list taps and context-menu actions. Success plays the success sound and
        /// rebinds, while failure plays the error sound and leaves the list untouched.
        /// </summary>
        private void ScanTag(Tags tag, Tags.ScanSourceType scanSource, Tags.TagStatusType status)
        {

            if (TagsManager.ScanTag(WorkingContext, Be, tag, scanSource, status))
            {
                Player = MediaPlayer.Create(this, Resource.Raw.Succes);
                Player.Start();
                Player.Completion += (s, ev) => ((MediaPlayer)s).Release();

                BindControls();
            }
            else
            {
                Player = MediaPlayer.Create(this, Resource.Raw.Erreur);
                Player.Start();
                Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
            }
        }

        /// <summary>
        /// Looks up a tag by its DetailTag. The first match is scanned as Checked, and no match
        /// plays the error sound.
        /// </summary>
        private void ScanTag(string tagScanned, Tags.ScanSourceType scanSource)
        {
            if (TagsList.Where(Whr => Whr.DetailTag == tagScanned).Count() > 0)
            {
                ScanTag(TagsList.Where(Whr => Whr.DetailTag == tagScanned).FirstOrDefault(), scanSource, Tags.TagStatusType.Checked);
            }
            else
            {
                Player = MediaPlayer.Create(this, Resource.Raw.Erreur);
                Player.Start();
                Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
            }
        }

        /// <summary>
        /// Runs the manager's validation check for the operation point. An empty or null message
        /// means validation may go ahead, and any other text is shown in an alert.
        /// </summary>
        private void ValidateBusinessEvent()
        {
            string CheckValidationError = BusinessEventsManager.CheckBusinessEventValidation(WorkingContext, OperationPoint);

            if (string.IsNullOrEmpty(CheckValidationError))
            {
                // For refilling and purchasing, the tags' ScanQuantity values are summed and
                // compared with Be.TagsToScan. For example, 5 planned against tags of quantity 2
                // and 2 gives 4, so the user must confirm the difference before validating.
                if ((Be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling) || (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingPurchasing))
                {
                    Int32 nbTags = 0;
                    foreach (Tags t in TagsList)
                    {
                        nbTags += (int)t.ScanQuantity;
                    }

                    if (Be.TagsToScan != nbTags)
                    {
                        AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                        alertDialog.SetTitle("Attention");
                        alertDialog.SetIcon(Resource.Drawable.BusinessEventsDone);
                        alertDialog.SetMessage(string.Format("Il était prévu d'enlever {0} conteneurs et vous enlevez {1}.\n\nConfirmez vous la validation de la mission ?", Be.TagsToScan, nbTags));
                        alertDialog.SetButton2("Oui", (sender, ev) =>
                        {
                            ValidateBusinessEvent(TagsList);
                        });
                        alertDialog.SetButton("Non", (sender, ev) => { });
                        alertDialog.Show();
                    }
                    else
                    {
                        ValidateBusinessEvent(TagsList);
                    }
               }
                else
                {
                    ValidateBusinessEvent(TagsList);
                }
            }
            else
            {
                ShowErrorMessage(CheckValidationError);
            }
        }

        /// <summary>
        /// Advances the status of the event with this id, keeps the event the manager returns in Be
        /// and leaves the screen.
        /// </summary>
        private void ValidateBusinessEvent(int businessEventId)
        {
            Be = BusinessEventsManager.IncreaseBusinessEventStatus(businessEventId);
            OnBackPressed();
        }

        /// <summary>
        /// Advances the status once for each run of consecutive tags that share IdBusinessEvents.
        /// beId holds the previous tag's event, and a change resets it so that the next tag
        /// triggers IncreaseBusinessEventStatus. For example, tags from A, A, B give two calls,
        /// first A and then B. Be ends as the last event returned, and the screen then closes.
        /// </summary>
        private void ValidateBusinessEvent(IList<Tags> tags)
        {
            string beId = "";

            foreach (Tags t in tags)
            {
                if (beId != t.IdBusinessEvents)
                {
                    beId = "";
                }

                if (string.IsNullOrEmpty(beId))
                {
                    Be = BusinessEventsManager.IncreaseBusinessEventStatus(t.IdBusinessEvents);
                }
                beId = t.IdBusinessEvents;
            }
            OnBackPressed();
        }

        /// <summary>
        /// Rebinding on every resume refreshes the counts after returning from the logs, About or
        /// quantity screens.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            BindControls();
        }

        /// <summary>
        /// Reloads the data, then refreshes the title, icon, buttons, helper text and adapter.
        /// Refilling and purchasing work on Be alone, while other types aggregate the whole group
        /// in BeList.
        /// </summary>
        private void BindControls()
        {
            if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingRefilling || Be.Type == (int)BusinessEvents.BusinessEventType.ShippingPurchasing)
            {
                if (Be != null)
                {
                    // Be and its tags are reloaded by Id, and TagsScanned counts checked tags with
                    // the flag set to true.
                    Be = BusinessEventsManager.GetBusinessEvent(Be.Id);
                    TagsList = TagsManager.GetTags(Be.Id);
                    TagsToScan = Be.TagsToScan;
                    TagsScanned = TagsManager.GetTagsCheckedCount(TagsList, true);
                }
            }
            else
            {
                // Tags are gathered only from group events whose status is at least Be's, and
                // their TagsToScan values are summed. lastBusEvent ends as the last event in
                // BeList, whatever its status.
                BeList = BusinessEventsManager.GetBusinessEvents(Be.ClientId, Be.DestAddress, Be.DestName, Be.CreationDate, Be.Type);
                if (BeList.Count > 0)
                {
                    TagsList = new List<Tags>();
                    BusinessEvents lastBusEvent = new BusinessEvents();
                    Int32 nbTagToScan = 0;

                    foreach (BusinessEvents be in BeList)
                    {
                        if (be.Status >= Be.Status)
                        {
                            ((List<Tags>)TagsList).AddRange(TagsManager.GetTags(be.PublicId));
                            nbTagToScan += be.TagsToScan;
                        }
                        lastBusEvent = be;
                    }

                    // When the checked count equals that sum, Be moves to the group's last event,
                    // and the title and icon follow it. For example, events needing 3 and 2 tags
                    // with 5 checked switch Be to the second event.
                    if (TagsList.Where(Whr => Whr.Status == (int)Tags.TagStatusType.Checked).Count() == nbTagToScan)
                    {
                        Be = lastBusEvent;
                    }

                    TagsToScan = nbTagToScan;
                    // TagsScanned counts every handled tag, whether checked, missed, improper or
                    // warehouse-missing, so tags marked through the context menu also count toward
                    // the total.
                    TagsScanned = TagsManager.GetTagsCheckedCount(TagsList, false) + TagsManager.GetTagsMissedCount(TagsList) + TagsManager.GetTagsImproperCount(TagsList)
                    + TagsManager.GetTagsWharehouseMissingCount(TagsList);
                }
            }

            ActionBar.Title = BusinessEventsManager.GetBusinessEventTagsScreenTitle(WorkingContext, Be);
            ActionBar.SetIcon(CommonResources.GetBusinessEventStatusIcon((BusinessEvents.BusinessEventStatus)Be.Status, (BusinessEvents.BusinessEventType)Be.Type));

            // These widgets are null unless OnCreate found events, so only the title and icon
            // update in that case.
            if ((BtnScanTotal != null) && (BtnBarCode != null) && (EditBarCode != null))
            {
                BtnValid.Text = BusinessEventsManager.GetBusinessEventTagsScreenValidText(WorkingContext, Be);
                if (BusinessEventsManager.IsBusinessEventValidationAllowed(WorkingContext, Be, TagsToScan, TagsScanned))
                {
                    BtnValid.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Invisible keeps the button's space in the layout, unlike the Gone used for
                    // the other controls.
                    BtnValid.Visibility = ViewStates.Invisible;
                }

                BtnBarCode.Visibility = ViewStates.Gone;
                if (BusinessEventsManager.IsBusinessEventScanBarCodeAllowed(WorkingContext, Be, TagsToScan, TagsScanned))
                {
                    EditBarCode.Visibility = ViewStates.Visible;
                }
                else
                {
                    EditBarCode.Visibility = ViewStates.Gone;
                }

                BtnScanTotal.Text = string.Format("{0} / {1}", TagsScanned, TagsToScan);
                if (BusinessEventsManager.IsBusinessEventQuantityInputAllowed(WorkingContext, Be, TagsToScan, TagsScanned))
                {
                    BtnScanTotal.Visibility = ViewStates.Visible;
                }
                else
                {
                    BtnScanTotal.Visibility = ViewStates.Gone;
                }

                // The helper text shows only when there are no tags. The uninventoried message
                // quotes BtnScanTotal.Text, for example "0 / 4", which is why that text is set
                // above before this point.
                if (TagsList.Count == 0)
                {
                    TxtHelper.Visibility = ViewStates.Visible;
                    switch ((BusinessEvents.BusinessEventType)Be.Type)
                    {
                        case BusinessEvents.BusinessEventType.ShippingInventoried:
                            TxtHelper.Text = "\nFlasher les étiquettes de conteneurs de la mission.";
                            break;

                        case BusinessEvents.BusinessEventType.ShippingUninventoried:
                            TxtHelper.Text = string.Format("\nCliquez sur le bouton '{0}' ci-dessus pour saisir les quantités de conteneurs enlevés.", BtnScanTotal.Text);
                            break;

                        default:
                            TxtHelper.Text = "\nIl n'y a pas d'étiquettes pour cette demande.";
                            break;
                    }
                }
                else
                {
                    TxtHelper.Visibility = ViewStates.Gone;
                }

                // A new adapter is built over TagsList on each call, so list positions match the
                // TagsList indexes used by taps and the context menu.
                ListAdapter = new TagsListAdapter(this, TagsList, (BusinessEvents.BusinessEventType)Be.Type);
                // Keeps the soft keyboard hidden after rebinding, as in OnCreate.
                Window.SetSoftInputMode(Android.Views.SoftInput.StateHidden);
            }
        }

        /// <summary>
        /// Builds the long-press menu for a tag row, titled with that row's DetailTag. Each item's
        /// key serves as both its id and its order, so OnContextItemSelected can cast ItemId back
        /// to ContextMenuTagType.
        /// </summary>
        public override void OnCreateContextMenu(Android.Views.IContextMenu contextMenu, Android.Views.View view, Android.Views.IContextMenuContextMenuInfo menuInfo)
        {
            if (view.Id == Android.Resource.Id.List)
            {
                Android.Widget.AdapterView.AdapterContextMenuInfo info = (Android.Widget.AdapterView.AdapterContextMenuInfo)menuInfo;
                contextMenu.SetHeaderTitle(string.Format("Etiquette {0}", TagsList[info.Position].DetailTag));
                foreach (var item in UsersManager.GetContextMenuTags((BusinessEvents.BusinessEventType)Be.Type))
                {
                    contextMenu.Add(0, (int)item.Key, (int)item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Resolves the tag's own event from its IdBusinessEvents and asks CheckMenuScanTag whether
        /// the chosen action needs confirmation. An empty answer applies the action at once.
        /// Otherwise the answer becomes the question of a dialog whose "Oui" applies the action,
        /// sets that event to cancelled with its freshly loaded tags and rebinds. The method
        /// returns true whenever menu info is present.
        /// </summary>
        public override bool OnContextItemSelected(Android.Views.IMenuItem item)
        {
            Android.Widget.AdapterView.AdapterContextMenuInfo MenuInfo = (Android.Widget.AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            bool MenuToPerform = false;

            if (MenuInfo != null)
            {
                BusinessEvents clickedBe = BusinessEventsManager.GetPublicBusinessEvent(TagsList[MenuInfo.Position].IdBusinessEvents);
                IList<Tags> tagsList = TagsManager.GetTags(clickedBe.Id);
                string checkAction = TagsManager.CheckMenuScanTag(WorkingContext, clickedBe, tagsList, (UsersManager.ContextMenuTagType)item.ItemId);

                if (string.IsNullOrEmpty(checkAction))
                {
                    ScanTagFromMenu(TagsList[MenuInfo.Position], (UsersManager.ContextMenuTagType)item.ItemId);
                }
                else
                {
                    AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                    alertDialog.SetTitle("Attention");
                    alertDialog.SetIcon(Resource.Drawable.BusinessEventsDone);
                    alertDialog.SetMessage(checkAction);
                    alertDialog.SetButton2("Oui", (sender, ev) =>
                    {
                        ScanTagFromMenu(TagsList[MenuInfo.Position], (UsersManager.ContextMenuTagType)item.ItemId);
                        Be = BusinessEventsManager.SetBusinessEventStatusToCancel(clickedBe, TagsManager.GetTags(clickedBe.Id));
                        BindControls();
                    });
                    alertDialog.SetButton("Non", (sender, ev) => { });
                    alertDialog.Show();
                }
                
                MenuToPerform = true;
            }

            return MenuToPerform;
        }

        /// <summary>
        /// Turns a context-menu action into a change on the tag or on Be. Where ScanTag is used,
        /// its success or error sound and its rebind follow.
        /// </summary>
        private bool ScanTagFromMenu(Tags tag, UsersManager.ContextMenuTagType contexteMenuItem)
        {
            switch (contexteMenuItem)
            {
                // For refilling and purchasing, cancelling deletes the tag; other types reset it
                // to unknow.
                case UsersManager.ContextMenuTagType.cancelScan:
                    switch (Be.Type)
                    {
                        case (int)BusinessEvents.BusinessEventType.ShippingRefilling:
                        case (int)BusinessEvents.BusinessEventType.ShippingPurchasing:
                            TagsManager.DeleteTag(Be.Id, tag.Id, true);
                            BindControls();
                            break;
                        default:
                            ScanTag(tag, Tags.ScanSourceType.contextMenu, Tags.TagStatusType.unknow);
                            break;
                    }
                    break;

                // For refilling and purchasing, the manager records a missing entry for Be and the
                // list is rebound. Other types mark this tag Missing.
                case UsersManager.ContextMenuTagType.missingArchive:
                    switch (Be.Type)
                    {
                        case (int)BusinessEvents.BusinessEventType.ShippingRefilling:
                        case (int)BusinessEvents.BusinessEventType.ShippingPurchasing:
                            TagsManager.ScanMissingTag(WorkingContext, Be);
                            BindControls();
                            break;
                        default:
                            ScanTag(tag, Tags.ScanSourceType.contextMenu, Tags.TagStatusType.Missing);
                            break;
                    }
                    break;

                case UsersManager.ContextMenuTagType.improperArchive:
                    ScanTag(tag, Tags.ScanSourceType.contextMenu, Tags.TagStatusType.Improper);
                    break;

                // Resets the tag to unknow with the QuantityEdition source, reloads Be as the
                // tag's own event and opens quantity entry for it. The result returns through
                // OnActivityResult with request code 0, the same as StartEditQuantity.
                case UsersManager.ContextMenuTagType.MissingArticles:
                    TagsManager.ScanTag(WorkingContext, Be, tag, Tags.ScanSourceType.QuantityEdition, Tags.TagStatusType.unknow);
                    Be = BusinessEventsManager.GetPublicBusinessEvent(tag.IdBusinessEvents);
                    Intent intentInputQuantity = new Intent(this, typeof(InputQuantityActivity));
                    string strBe = JsonConvert.SerializeObject(Be);
                    intentInputQuantity.PutExtra("BusinessEvent", strBe);

                    StartActivityForResult(intentInputQuantity, 0);
                    break;
            }
            return false;
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.TagsMenu, menu);
            return true;
        }

        /// <summary>
        /// Unlike the logs screen, opening About here keeps this activity alive, so returning to it
        /// resumes it and rebinds.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.ScanLogs:
                    StartActivity(typeof(LogsActivity));
                    return true;

                case Resource.Id.HelpAbout:
                    StartActivity(typeof(AboutActivity));
                    return true;

                case Resource.Id.Back:
                    OnBackPressed();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Shows the message with a single OK button, which only dismisses the dialog.
        /// </summary>
        private void ShowErrorMessage(string errorMessage)
        {
            new AlertDialog.Builder(this)
                .SetPositiveButton("OK", delegate (object sender, DialogClickEventArgs args) { })
                .SetMessage(errorMessage)
                .SetTitle("Attention")
                .Show();
        }
    }
}
