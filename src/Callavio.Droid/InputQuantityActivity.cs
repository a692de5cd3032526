/*
 * Asks for a quantity for the business event passed as JSON in the BusinessEvent extra and returns
 * it to the calling activity as its result. The prompt depends on the event type; for
 * ShippingUninventoried a spinner is filled from the event's ItemTypeList JSON so that a format is
 * chosen too. When the keyboard's Done action fires, the values go into a result intent with
 * Result.Ok. Any other editor action closes the screen without calling SetResult, so the caller
 * gets the default cancelled result.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Callavio.BL;
using Callavio.BL.Managers;

namespace Callavio.Droid
{
    [Activity(Label = "Saisir la quantité",
        Icon = "@drawable/icon",
        WindowSoftInputMode = SoftInput.StateVisible)]
    public class InputQuantityActivity : Activity
    {
        Spinner FormatSpinner;
        BusinessEvents Be;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.InputQuantity);

            // recupération événement métier
            string jsonBe = Intent.GetStringExtra("BusinessEvent");
            // Be comes only from the JSON extra, not from the database.
            Be = JsonConvert.DeserializeObject<BusinessEvents>(jsonBe);

            // construction message
            TextView textMessage = FindViewById<TextView>(Resource.Id.textView1);
            // Event types other than the four listed leave the message text unchanged and show no
            // spinner.
            switch ((BusinessEvents.BusinessEventType)Be.Type) {
                case BusinessEvents.BusinessEventType.ShippingRefilling:
                case BusinessEvents.BusinessEventType.ShippingRetreival:
                    textMessage.Text = "\n\nSaisir la quantité pour la commande\n\n " + 
                        BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)Be.Type) + "\n";
                    break;
                case BusinessEvents.BusinessEventType.ShippingPurchasing:
                    textMessage.Text = "\n\nSaisir la quantité pour la/les\n\n " + 
                        BusinessEvents.GetBusinessEventTypeDescription((BusinessEvents.BusinessEventType)Be.Type) + "\n";
                    break;
                case BusinessEvents.BusinessEventType.ShippingUninventoried:
                    textMessage.Text = "\n\nSélectionner le format et saisir la quantité\n";
                    FormatSpinner = FindViewById<Spinner>(Resource.Id.spinner);
                    // The spinner is filled only for ShippingUninventoried, so FormatSpinner stays
                    // null for every other type.
                    if (Be != null && FormatSpinner != null)
                    {
                        InitSpinner(Be);
                    }
                    break;
            }

            // événement contrôle
            EditText EditScanQty = FindViewById<EditText>(Resource.Id.quantity);
            if (EditScanQty != null) {
                EditScanQty.EditorAction += (sender, e) => {
                    if (e.ActionId == Android.Views.InputMethods.ImeAction.Done) {
                        // This intent only carries the result back through SetResult; the caller
                        // reads its extras.
                        Intent intent = new Intent(this, typeof(TagsActivity));
                        if (Be.Type == (int)BusinessEvents.BusinessEventType.ShippingUninventoried) {
                            // ShippingUninventoried returns the selected format label as "Type"
                            // and the text as "Quantity". Other types return the text as "Result".
                            // The quantity is sent as raw, unparsed text.
                            intent.PutExtra("Type", FormatSpinner.SelectedItem.ToString());
                            intent.PutExtra("Quantity", EditScanQty.Text);
                        }
                        else { 
                            intent.PutExtra("Result", EditScanQty.Text);
                        }
                        // The soft keyboard is hidden before finishing so it doesn't stay open
                        // over the caller.
                        Window.SetSoftInputMode(SoftInput.StateHidden);
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                    else {
                        Window.SetSoftInputMode(SoftInput.StateHidden);
                        Finish();
                    }
                };
            }
        }

        /// <summary>
        /// Fills the spinner with the values of the ItemTypeList dictionary, discarding the keys,
        /// and reselects the previous label if it is still present. Example: with
        /// {"a":"Carton","b":"Palette"} and "Palette" selected before a refill, index 1 is selected
        /// again.
        /// </summary>
        private void InitSpinner(BusinessEvents be) {
            if (FormatSpinner != null && be.ItemTypeList != null) 
            {
                FormatSpinner.Visibility = ViewStates.Visible;
                // On the first call the spinner has no adapter and SelectedItem is null, so
                // strSave stays "".
                string strSave = "";
                if (FormatSpinner.SelectedItem != null)
                {
                    strSave = FormatSpinner.SelectedItem.ToString();
                }
                Dictionary<string, string> typesList = JsonConvert.DeserializeObject<Dictionary<string, string>>(be.ItemTypeList);
                ArrayAdapter adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, 
                    typesList.Select(Sel => Sel.Value).ToArray());
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                FormatSpinner.Adapter = adapter;
                for (int i = 0; i < FormatSpinner.Count; i++)
                {
                    // The loop scans the whole list, so when several entries share the saved
                    // label, the last one ends up selected.
                    if (FormatSpinner.GetItemAtPosition(i).ToString() == strSave)
                    {
                        FormatSpinner.SetSelection(i);
                    }
                }
            }
        }
    }

}
