/*
 * Records a supplier confirmation of the operations of the operation point given in the
 * OperationPoint extra, with an optional comment but without a signature or GPS. The title lists
 * the operations through GetOperationPointCheckDescriptionFromCheck. Validating disables the
 * button, passes the comment to CheckManager.UpdateSupplierCheck and closes the screen, while
 * cancel closes without saving. The options menu opens logs or about, or goes back.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Callavio.BL.Managers;

namespace Callavio.Droid
{
    [Activity(Label = "Signature chauffeur", Icon = "@drawable/icon")]
    public class CheckSupplierActivity : Activity
    {
        private Button BtnCancel;
        private Button BtnValid;
        private EditText TxtComment;
        /// <summary>
        /// Key of the operation point. It is null when the extra is absent and is passed unchanged
        /// to both manager calls.
        /// </summary>
        private string OperationPoint = "";
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // init variables
            SetContentView(Resource.Layout.CheckSupplier);

            OperationPoint = Intent.GetStringExtra("OperationPoint");
            
            // récupération controles
            TxtComment = FindViewById<EditText>(Resource.Id.EditTxtComment);
            TextView TxtTitle = FindViewById<TextView>(Resource.Id.TxtTitle);
            if (TxtTitle != null) {
                TxtTitle.Text = String.Format("En validant cet écran, vous confirmez " +
                    "la bonne réalisation de la(des) demande(s) suivante(s) :\n{0}", 
                    BusinessEventsManager.GetOperationPointCheckDescriptionFromCheck(OperationPoint));
            }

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
                // The button is disabled before saving so that a second tap can't update the check
                // twice before Finish completes.
                BtnValid.Click += delegate {
                    BtnValid.Enabled = false;
                    CheckSupplierOperations();
                    Finish();
                };
            }
        }
        
        void CheckSupplierOperations()
        {
            // gestion commentaire
            string comment = "";
            if (TxtComment != null)
            {
                comment = TxtComment.Text;
            }

            // ajout check supplier
            CheckManager.UpdateSupplierCheck(OperationPoint, comment);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.CheckSupplier, menu);
            return true;
        }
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
    }
}
