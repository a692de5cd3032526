/*
 * Shows a list of business events for the client and destination passed in the launching intent,
 * filtered by a working context chosen in a radio group and an operation point chosen in a
 * spinner. BindScreen reloads the raw list (BeList) from BusinessEventsManager and builds the
 * displayed rows (BeGrpd); list clicks, the context menu and barcode scans all resolve against
 * those two lists. Text entered in the barcode field is cut into 18-character codes, and each code
 * is matched against BeList to mark tags as checked. When every tag is checked, TagsActivity
 * opens. The check button opens a client or supplier check screen. Resuming, picking an operation
 * point or getting an Ok result rebinds the screen and also triggers the back-office service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Media;

using Newtonsoft.Json;

using ZXing.Mobile;

using Callavio.BL;
using Callavio.BL.Managers;
using static Callavio.BL.Checks;
using Callavio.Droid.Adapters;

namespace Callavio.Droid
{
    [Activity(Label = "Callavio2", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BusinessEventsActivity : ListActivity
    {
        protected BusinessEventsListAdapter 
            BusinessEventsAdapter;
        /// <summary>
        /// BeList holds the raw events for the current context and filters. BeGrpd holds the rows
        /// given to the list adapter, so list positions index into BeGrpd, not BeList.
        /// </summary>
        protected IList<BusinessEvents>
            BeList,
            BeGrpd;
        /// <summary>
        /// Filled from intent extras in OnCreate. ClientID and DestAddress filter the event query,
        /// and ClientID and DestZip filter the operation points.
        /// </summary>
        string ClientID = "";
        string DestAddress = "";
        string DestZip = "";

        protected ListView 
            LstBusinessEvents;
        protected RadioGroup
            RadioGroupContext;
        protected Spinner
            SpinnerOperationPoints;

        /// <summary>
        /// Parsed again from the intent's CreationDate extra on every BindScreen call.
        /// </summary>
        DateTime CreationDate;
        /// <summary>
        /// Holds the most recently started sound. Each player releases itself when playback
        /// completes.
        /// </summary>
        MediaPlayer Player;

        Button BtnCheck;
        EditText EditBarCode;
        /// <summary>
        /// An empty string means no operation point is selected, which corresponds to spinner
        /// position 0.
        /// </summary>
        string OperationPoint = "";
        
        BusinessEventsManager.WorkingContextType WorkingContext;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ClientID = this.Intent.GetStringExtra("ClientID");
            DestAddress = this.Intent.GetStringExtra("DestAddress");
            DestZip = this.Intent.GetStringExtra("DestZip");

            // Must be set before InitSpinner below, because InitSpinner passes WorkingContext to
            // the operation-point query. BindScreen later replaces it with the value taken from
            // the radio group.
            WorkingContext = BusinessEventsManager.WorkingContextType.Loading;

            SetContentView(Resource.Layout.BusinessEventsView);
            LstBusinessEvents = FindViewById<ListView>(Android.Resource.Id.List);
            // Enables long-press menus on the list, which OnCreateContextMenu builds per row.
            this.RegisterForContextMenu(FindViewById<ListView>(Android.Resource.Id.List));
            
            RadioGroupContext = FindViewById<RadioGroup>(Resource.Id.RadioGroupContext);
            RadioGroupContext.CheckedChange += new EventHandler<RadioGroup.CheckedChangeEventArgs>(OnRadioGroupCheckedChange);

            SpinnerOperationPoints = FindViewById<Spinner>(Resource.Id.SpinnerOperationPoints);
            SpinnerOperationPoints.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(OnSpinnerItemSelected);
            InitSpinner();

            EditBarCode = FindViewById<EditText>(Resource.Id.EditBarCode);
            // Focus goes to the barcode field while the soft keyboard stays hidden, so characters
            // entered there reach EditBarCode_TextChanged.
            EditBarCode.RequestFocus();
            InputMethodManager InputManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            InputManager.HideSoftInputFromWindow(EditBarCode.WindowToken, HideSoftInputFlags.None);
            EditBarCode.TextChanged += EditBarCode_TextChanged;

            BtnCheck = FindViewById<Button>(Resource.Id.BtnCheck);
            if (BtnCheck != null)
            {
                BtnCheck.Click += (object sender, EventArgs e) => {
                    OpenCheckScreen();
                };
            }




        }
        /// <summary>
        /// Rebinds without a server refresh, using the newly checked context but the previous
        /// OperationPoint, because the field is cleared only afterwards. Rebuilding the spinner can
        /// then raise ItemSelected, which rebinds again with a server refresh.
        /// </summary>
        protected void OnRadioGroupCheckedChange(object sender, EventArgs e)
        {
 
                BindScreen(false);

                OperationPoint = "";
                InitSpinner();
        }
        protected void OnSpinnerItemSelected(object sender, EventArgs e)
        {
            OperationPoint = "";
            // Position 0 leaves OperationPoint empty. Any other position uses the item's text as
            // the operation point.
            if (SpinnerOperationPoints.SelectedItemPosition > 0)
            {
                OperationPoint = SpinnerOperationPoints.SelectedItem.ToString();
            }

            BindScreen(true);
        }
        /// <summary>
        /// position indexes BeGrpd because the adapter was built from it. A grouped row carries the
        /// Id of its first member event and the summed TagsToScan of all members.
        /// </summary>
        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {           
            string jsonBe = JsonConvert.SerializeObject(BeGrpd[position]);

            Intent TagsActivity = new Intent(this, typeof(TagsActivity));
            TagsActivity.PutExtra("WorkingContext", (int)WorkingContext);
            TagsActivity.PutExtra("OperationPoint", OperationPoint);
            TagsActivity.PutExtra("BusinessEvent", jsonBe);
            StartActivity(TagsActivity);
        }
        /// <summary>
        /// Both check screens use request code 0, and their results return through
        /// OnActivityResult. Any other check status starts nothing.
        /// </summary>
        void OpenCheckScreen()
        {
            switch (BusinessEventsManager.GetCheckContext(WorkingContext, OperationPoint))
            {
                case CheckContextStatus.ClientCheck:
                    Intent CheckClientActivity = new Intent(this, typeof(CheckClientActivity));
                    CheckClientActivity.PutExtra("OperationPoint", OperationPoint);
                    StartActivityForResult(CheckClientActivity, 0);
                    break;
                case CheckContextStatus.SupplierCheck:
                    Intent CheckSupplierActivity = new Intent(this, typeof(CheckSupplierActivity));
                    CheckSupplierActivity.PutExtra("OperationPoint", OperationPoint);
                    StartActivityForResult(CheckSupplierActivity, 0);
                    break;
            }
        }
        /// <summary>
        /// The request code is not inspected, so an Ok result from either check screen or from the
        /// details screen triggers a rebind with a server refresh.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok)
            {
                BindScreen(true);
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            // This also runs right after OnCreate, so the first data load and the first service
            // trigger happen here.
            BindScreen(true);
        }
        /// <summary>
        /// Text shorter than 18 characters is left to accumulate. Once it reaches 18, it is cut
        /// into whole codes and the field is cleared. For example, 40 characters give 2 codes, and
        /// the trailing 4 characters are discarded when the field is emptied.
        /// </summary>
        void EditBarCode_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            int BarCodeLength = 18;
            // Replaces the field reference with the event sender, which is the same EditText the
            // handler was attached to.
            EditBarCode = (EditText)sender;


            if (EditBarCode.Text.Length >= BarCodeLength)
            {
                // Integer division counts only complete codes: 36 / 18 = 2 and 35 / 18 = 1.
                int BarCodeLoop = EditBarCode.Text.Length / BarCodeLength;
                string[] BarCodeArray = new string[BarCodeLoop];

                for (int i=0; i<BarCodeLoop; i++)
                {
                    BarCodeArray[i] = EditBarCode.Text.Substring(i * BarCodeLength, BarCodeLength);
                }
                foreach (string BarCode in BarCodeArray)
                {
                    if (BarCode.Length == BarCodeLength)
                    {
                        // Code layout: characters 0–1 are the tag type, 2–7 the client id, and
                        // 10–17 the business reference. Characters 8–9 are not read.
                        string TagType = BarCode.Substring(0, 2);
                        string ClientId = BarCode.Substring(2, 6);
                        string BusinessRef = BarCode.Substring(10);
                        // The short name is "DDC " plus the reference. The full name appends "."
                        // and the tag type unless the tag type is blank. For example, tag type "
                        // " keeps only the short name.
                        string BoName = String.Format("DDC {0}", BusinessRef);
                        string BoNameFull = BoName;
                        if (!String.IsNullOrEmpty(TagType.Trim()))
                        {
                            BoNameFull += String.Format(".{0}", TagType);
                        }
                        
                        // Order Client Management
                        if ((from Whr in BeList where Whr.BoName == BoName && Whr.ClientId == ClientId select Whr).Count() > 0
                            || (from Whr in BeList where Whr.BoName == BoNameFull && Whr.ClientId == ClientId select Whr).Count() > 0)
                        {
                            // The full-name match takes priority, and the short name is the
                            // fallback. Both lookups require the scanned client id. The enclosing
                            // condition already guarantees that one of the two matches exists.
                            BusinessEvents be = (from Whr in BeList where Whr.BoName == BoNameFull && Whr.ClientId == ClientId select Whr).FirstOrDefault();
                            if (be == null)
                            {
                                be = (from Whr in BeList where Whr.BoName == BoName && Whr.ClientId == ClientId select Whr).FirstOrDefault();
                            }

                            if (be != null)
                            {
                                // On the first scan of this event in the current context, the
                                // status of every event in BeList is advanced, not only the
                                // matched one.
                                if (BusinessEventsManager.IsBusinessEventFirstScan(WorkingContext, be))
                                {
                                    foreach (BusinessEvents bi in BeList)
                                    {
                                        BusinessEventsManager.IncreaseBusinessEventStatus(bi.Id);
                                    }
                                }

                                // Gestion des tags de chaque packet
                                List<Tags> TagsList = TagsManager.GetTags(be.Id);
                                // Every tag of the matched event is marked Checked with packet as
                                // the scan source.
                                foreach (Tags tag in TagsList)
                                {
                                    TagsManager.ScanTag(WorkingContext, be, tag, Tags.ScanSourceType.packet, Tags.TagStatusType.Checked);
                                }

                                // A new player is created for each matched code and released by
                                // its own Completion handler.
                                Player = MediaPlayer.Create(this, Resource.Raw.success1);
                                Player.Start();
                                Player.Completion += (s, ev) => ((MediaPlayer)s).Release();

                                // Si tout est complet, on change d'écran
                                List<Tags> lstTags = new List<Tags>();
                                // Completion is judged across all of BeList: the number of checked
                                // tags from every event must equal the sum of TagsToScan. For
                                // example, TagsToScan values of 3 and 2 need 5 checked tags.
                                foreach (BusinessEvents beg in BeList)
                                {
                                    lstTags.AddRange(TagsManager.GetTags(beg.Id));
                                }

                                int TotalTagsToScan = BeList.Sum(Ts => Ts.TagsToScan);
                                int TotalTagsChecked = TagsManager.GetTagsCheckedCount(lstTags);
                                if (TotalTagsToScan == TotalTagsChecked)
                                {
                                    Intent TagsActivity = new Intent(this, typeof(TagsActivity));
                                    string jsonBe = JsonConvert.SerializeObject(be);
                                    TagsActivity.PutExtra("BusinessEvent", jsonBe);
                                    TagsActivity.PutExtra("WorkingContext", (int)WorkingContext);
                                    TagsActivity.PutExtra("OperationPoint", OperationPoint);
                                    StartActivity(TagsActivity);
                                }
                                else
                                {
                                    // On a partial scan, the screen refreshes from local data
                                    // without triggering the server.
                                    BindScreen(false);
                                }
                            }
                        }
                        else
                        {
                            // A code with no matching event plays the error sound and changes
                            // nothing.
                            Player = MediaPlayer.Create(this, Resource.Raw.error1);
                            Player.Start();
                            Player.Completion += (s, ev) => ((MediaPlayer)s).Release();
                        } 
                    }
                }

                // Clearing the field raises TextChanged again, but the empty text is below 18
                // characters, so that call does nothing.
                EditBarCode.Text = "";
            }
        }
        /// <summary>
        /// getServerDatas only controls the back-office service trigger at the end; the local
        /// reload always happens.
        /// </summary>
        void BindScreen(bool getServerDatas)
        {
            string CreationDateString = this.Intent.GetStringExtra("CreationDate");
            string format = "dd/MM/yyyy HH:mm:ss";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            // The CreationDate extra must be present and match "dd/MM/yyyy HH:mm:ss" exactly, or
            // ParseExact throws.
            CreationDate = DateTime.ParseExact(CreationDateString, format, provider);

            // The context enum value is the index of the checked button inside the radio group, so
            // the order of the buttons in the layout must match the enum order.
            WorkingContext = (BusinessEventsManager.WorkingContextType)RadioGroupContext.IndexOfChild(FindViewById(RadioGroupContext.CheckedRadioButtonId));

            // After the reload, non-shipping events are merged into one row per client, creation
            // day, destination, type and status. Each row takes its Id, regexes and flags from the
            // first member and sums TagsToScan. Shipping events (inventoried or not) are appended
            // unmerged after those rows.
            BeList = BusinessEventsManager.GetBusinessEvents(WorkingContext, OperationPoint, ClientID, DestAddress, CreationDate);

            // Grouping pi by BusinessOrder and date
            BeGrpd = BeList.Where(Whr => Whr.Type != (int)BusinessEvents.BusinessEventType.ShippingInventoried && Whr.Type != (int)BusinessEvents.BusinessEventType.ShippingUninventoried).GroupBy(d => new { ClientId = d.ClientId, Date = d.CreationDate.Date, d.DestZip, d.DestTown, d.DestAddress, d.DestName, d.Type, d.Status })
                .Select(a => new BusinessEvents
                {
                    Id = a.Select(Rd => Rd.Id).FirstOrDefault(),
                    ClientId = a.Key.ClientId,
                    CreationDate = a.Key.Date,
                    DestZip = a.Key.DestZip,
                    DestTown = a.Key.DestTown,
                    DestAddress = a.Key.DestAddress,
                    DestName = a.Key.DestName,
                    Type = a.Key.Type,
                    Status = a.Key.Status,
                    TagsToScan = a.Sum(Ts => Ts.TagsToScan),
                    RegexDetail = a.Select(Rd => Rd.RegexDetail).FirstOrDefault(),
                    RegexMaster = a.Select(Rd => Rd.RegexMaster).FirstOrDefault(),
                    RegexMasterType = a.Select(Rd => Rd.RegexMasterType).FirstOrDefault(),
                    ItemTypeList = a.Select(Rd => Rd.ItemTypeList).FirstOrDefault(),
                    WithCheck = a.Select(Rd => Rd.WithCheck).FirstOrDefault(),
                    WithDuplicates = a.Select(Rd => Rd.WithDuplicates).FirstOrDefault()
                    }).ToList();
            ((List<BusinessEvents>)BeGrpd).AddRange(BeList.Where(Whr => Whr.Type == (int)BusinessEvents.BusinessEventType.ShippingInventoried || Whr.Type == (int)BusinessEvents.BusinessEventType.ShippingUninventoried));


            // The adapter is replaced on every bind, so list positions always refer to the current
            // BeGrpd.
            ListAdapter = new BusinessEventsListAdapter(this, BeGrpd);

            // The button is shown with a label matching the check context, or hidden when there is
            // no check. The barcode field is shown only while the button is hidden.
            BtnCheck.Visibility = ViewStates.Visible;
            EditBarCode.Visibility = ViewStates.Visible;
            switch (BusinessEventsManager.GetCheckContext(WorkingContext, OperationPoint))
            {
                case CheckContextStatus.ClientCheck:
                    BtnCheck.Text = "Signature client";
                    break;
                case CheckContextStatus.SupplierCheck:
                    BtnCheck.Text = "Signature chauffeur";
                    break;
                default:
                    BtnCheck.Visibility = ViewStates.Gone;
                    break;
            }
            if (BtnCheck.Visibility == ViewStates.Visible)
            {
                EditBarCode.Visibility = ViewStates.Gone;
            }

            // The service is addressed by action name and started through a PendingIntent with
            // UpdateCurrent.
            if (getServerDatas)
            {
                Intent Intent = new Intent("com.xamarin.BackOfficeConnexionService");
                PendingIntent.GetService(this, 0, Intent, PendingIntentFlags.UpdateCurrent).Send();
            }
        }
        /// <summary>
        /// The previously selected text is read from the spinner itself, not from OperationPoint,
        /// and passed to the query. After the adapter is replaced, that text is selected again if
        /// it is still present. If it is absent, the new adapter's default selection stays.
        /// </summary>
        void InitSpinner()
        {
            string LastOperationPoint = "";
            if(SpinnerOperationPoints!=null)
            {
                if (SpinnerOperationPoints.SelectedItem != null)
                {
                    LastOperationPoint = SpinnerOperationPoints.SelectedItem.ToString();
                }
            }

            ArrayAdapter Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, BusinessEventsManager.GetBusinessOperationPoints(WorkingContext, LastOperationPoint, ClientID, DestZip));
            Adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            SpinnerOperationPoints.Adapter = Adapter;

            // Every item is compared, so if several items have the same text, the last match stays
            // selected.
            for (int i = 0; i < SpinnerOperationPoints.Count; i++)
            {
                if (SpinnerOperationPoints.GetItemAtPosition(i).ToString() == LastOperationPoint)
                {
                    SpinnerOperationPoints.SetSelection(i);
                }
            }
        }
        /// <summary>
        /// The header shows the type of the pressed grouped row. The entries are every BeList event
        /// with the same DestName as that row, regardless of client or date.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu contextMenu, View view, IContextMenuContextMenuInfo menuInfo)
        {
            if (view.Id == Android.Resource.Id.List)
            {
                var MenuInfo = (AdapterView.AdapterContextMenuInfo)menuInfo;
                contextMenu.SetHeaderTitle(String.Format("Mission {0}", BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)BeGrpd[MenuInfo.Position].Type)));

                foreach (BusinessEvents be in BeList.Where(Whr => Whr.DestName == BeGrpd[MenuInfo.Position].DestName))
                {
                    // Instructions
                    string DisplayText = be.BoName + " : " + be.DestInstructions;
                    if (String.IsNullOrEmpty(be.DestInstructions))
                    {
                        DisplayText = be.BoName;
                    }

                    // The event Id is used as group id, item id and order. OnContextItemSelected
                    // relies on the item id being the event Id.
                    contextMenu.Add(be.Id, be.Id, be.Id, DisplayText);
                    DisplayText = string.Empty;
                }
            }
        }
        /// <summary>
        /// The event is fetched again by id rather than taken from BeList, then shown in the
        /// details screen with request code 0.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            if (info != null)
            {
                string jsonPack = JsonConvert.SerializeObject(BusinessEventsManager.GetBusinessEvent(item.ItemId));

                Intent Intent = new Intent(this, typeof(DisplayDetailsActivity));
                Intent.PutExtra("BusinessEvent", jsonPack);
                StartActivityForResult(Intent, 0);

                return true;
            }
            return false;
        }
        
        /// <summary>
        /// "Oui" writes an info log entry and finishes this activity. "Non" only closes the dialog.
        /// </summary>
        public void QuitApp()
        {
            AlertDialog alert = new AlertDialog.Builder(this).Create();
            alert.SetTitle("Sortir de Callavio ?");
            alert.SetIcon(Resource.Drawable.Alert);
            alert.SetMessage("Confirmez vous votre demande de sortie de Callavio ?");
            alert.SetButton2("Oui", (s, e) => {
                LogsManager.InsertLog(Logs.LogsType.AppInfo, "Sortie de l'application");
                Finish();
            });

            alert.SetButton("Non", (s, e) => { });

            alert.Show();
        }

        /// <summary>
        /// Returning true makes the inflated menu visible.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            this.MenuInflater.Inflate(Resource.Menu.my_menu, menu);

            return true;
        }

        /// <summary>
        /// Items not handled here fall through to the base implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.MnuLogsState:
                    StartActivity(typeof(LogsActivity));
                    return true;
                case Resource.Id.MnuApropos:
                    StartActivity(typeof(AboutActivity));
                    return true;
                case Resource.Id.MnuQuit:
                    QuitApp();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

    }
}
