/*
 * Confirmation screen for a fixed-code QR merchant payment: it shows merchant and sub-merchant
 * details from the Intent and launches the PIN/biometric screen when the user confirms. An Ok
 * result goes to RequestTransfer, which builds a tag-length-value request and sends it to the
 * gateway's fixed-code payment method on a background thread. The result appears in a
 * non-cancelable alert, and its OK button closes the activity only when the returned value starts
 * with "00". Otherwise the screen stays open so the user can send again.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Telephony;
using Android.Widget;
using Xamarin.Essentials;

namespace JalreTor
{
    [Activity(Label = "Fixed CodeQR Payment Confirmation")]
    public class FixedCodePaymentConfirmActivity : Activity
    {
        /// <summary>
        /// Settings string from the caller; only APPVERSION is taken from it, and AppVersion is not
        /// used again in this class.
        /// </summary>
        String GlobalVariables = "";
        String AppVersion = "";

        String Oficode;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
           
            // Oficode is used both as a field in the request message and as a gateway argument.
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils utilclass = new CoreUtils();
            AppVersion = utilclass.GetDataIn("APPVERSION", GlobalVariables);

            SetContentView(Resource.Layout.activity_nqrcheckout);

            TextView Account = FindViewById<TextView>(Resource.Id.tvAccountNo);
            TextView Bank = FindViewById<TextView>(Resource.Id.tvBank);
            TextView Amount = FindViewById<TextView>(Resource.Id.tvAmount);
            TextView AccountName = FindViewById<TextView>(Resource.Id.tvAccountName);
            TextView AcctType = FindViewById<TextView>(Resource.Id.tvAcctType);
            TextView tvRemarks = FindViewById<TextView>(Resource.Id.tvRemarks);

            // The shared checkout layout is relabelled: the account view shows the sub-merchant
            // number, the bank view the merchant number, the name view the merchant name and the
            // type view the sub-merchant name.
            Account.Text = Intent.GetStringExtra("Sub_mch_no");
            Amount.Text = Intent.GetStringExtra("Amount");
            Bank.Text = Intent.GetStringExtra("Mch_no");
            AccountName.Text = Intent.GetStringExtra("MerchantName");
            AcctType.Text = Intent.GetStringExtra("SubMerchantName");
            tvRemarks.Text = Intent.GetStringExtra("Remarks");

            // In this layout, the confirm action sits on the view with the btnSaveBeneficiary ID.
            Button btnsendTransfer = FindViewById<Button>(Resource.Id.btnSaveBeneficiary);
            Button btnAbortTransfer = FindViewById<Button>(Resource.Id.btnAbortTransfer);
            btnsendTransfer.Click += btnsendTransferClicked;
            btnAbortTransfer.Click += btnAbortTransferClicked;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled PIN screen returns a non-Ok result, possibly with null data, so nothing
            // is read or sent.
            if (resultCode != Result.Ok)
            {
                return;
            }
            String loginOption = data.GetStringExtra("LOGINOPTION");
            String lpin = data.GetStringExtra("LOGINPIN");
            String loginValidity = data.GetStringExtra("LOGINVALIDITY");

            // Argument order here is PIN first, then login option, then validity.
            RequestTransfer(lpin, loginOption, loginValidity);
        }

        void btnsendTransferClicked(object sender, EventArgs e)
        {
            Intent mylogin = new Intent(this, typeof(PINBiometricActivity));
            // Request code 9 is not checked when the result comes back.
            StartActivityForResult(mylogin, 9);
        }

        /// <summary>
        /// Same rules as in the transfer screen: ANDROID_ID above Android 9; otherwise the IMEI and
        /// SIM serial when READ_PHONE_STATE is granted and the IMEI is non-null, else ANDROID_ID
        /// for both. SimSerial is never left null.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string deviceid;

            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                deviceid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = deviceid;
            }
            else
            {
                TelephonyManager telephonyManager = (TelephonyManager)GetSystemService(TelephonyService);
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && telephonyManager.Imei != null)
                {
                    deviceid = telephonyManager.Imei;
                    SimSerial = telephonyManager.SimSerialNumber ?? "";
                }
                else
                {
                    deviceid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = deviceid;
                }
            }
            return deviceid;
        }

        private void RequestTransfer(string lpin, string loginOption, string loginValidity)
        {
            // A biometric login marked invalid ends the request silently, before the spinner
            // appears.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }
            string SimSerial = "";
            string deviceid = GetDeviceId(ref SimSerial);
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            // Payment details are read from the Intent again at send time; a missing extra throws
            // when its Length is taken below.
            string Sub_mch_no = Intent.GetStringExtra("Sub_mch_no");
            string Amount = Intent.GetStringExtra("Amount");
            string Mch_no = Intent.GetStringExtra("Mch_no");
           
            string MerchantName = Intent.GetStringExtra("MerchantName");
            string SubMerchantName = Intent.GetStringExtra("SubMerchantName");

            string Remarks = Intent.GetStringExtra("Remarks");

            // A null or blank remark is replaced, so TRAREM always has content: "NQR Transfer" is
            // 12 characters and encodes as "TRAREM12NQR Transfer".
            if (string.IsNullOrWhiteSpace(Remarks))
            {
                Remarks = "NQR Transfer";
            }

            // Same tag + two-digit length + value scheme as the transfer request, but with "NA"
            // after the timestamp, merchant tags that start with an underscore, and no fixed
            // trailing tags.
            String RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") +
                 "NADEVID" + deviceid.Length.ToString("00") + deviceid + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                 "_MERCHANTNO" + Mch_no.Length.ToString("00") + Mch_no + "SECPARM" + lpin.Length.ToString("00") + lpin + "_SUBMERCHANTNO" + Sub_mch_no.Length.ToString("00") + Sub_mch_no + "TRAAMT" + Amount.Length.ToString("00") + Amount + "TRAREM" + Remarks.Length.ToString("00") + Remarks;

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                string dResponse = "";


                JalreTor.GatewayToMFB.GatewayToMFB Channels_ServiceAPI = new JalreTor.GatewayToMFB.GatewayToMFB();
                // 120000 ms gives the call two minutes before it times out.
                Channels_ServiceAPI.Timeout = 120000;
                String response_code = "";
                String response_desc = "";
                try
                {
                    // Only the return value decides whether the screen closes; response_desc
                    // supplies the alert text and response_code is not read.
                    dResponse = Channels_ServiceAPI.NQR_Request_FixedCodePayment(Oficode, "0999", "YOUR_GATEWAY_PASSWORD", RequestMsg, ref response_code, ref response_desc).ToString();
                }
                catch (Exception)
                {
                    // On an exception, "99" makes the "00" check fail, so the screen stays open,
                    // and response_desc explains the failure.
                    dResponse = "99";
                    response_desc = "99: Exception NQR_Request_FixedCodePayment";
                }
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    // The alert cannot be dismissed without pressing OK, so the user always sees
                    // the gateway description.
                    AlertDialog closemsg = new Android.App.AlertDialog.Builder(this).Create();
                    closemsg.SetMessage(response_desc);
                    closemsg.SetCancelable(false);
                    closemsg.SetButton("OK", (o, args) =>
                    {
                        // Success is judged from the first two characters of the return value; a
                        // return shorter than two characters throws here when OK is pressed.
                        if (dResponse.Substring(0, 2) == "00")
                        {

                            //NQR Transfer
                            this.Finish();
                        }
                    });
                    closemsg.Show();
                });

            })).Start();

        }

        void btnAbortTransferClicked(object sender, EventArgs e)
        {
            this.Finish();
        }

    }

}
