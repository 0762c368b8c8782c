/*
 * Confirmation screen for QR merchant payments that keeps the raw EMV QR payload passed in by the
 * caller. After the PIN/biometric screen returns Ok, OnActivityResult decodes that payload with
 * CoreUtils.DecodeEmvco into emvcoData and routes by QRCodeType: "11" goes to
 * RequestFixedCodeTransfer and anything else to RequestDynamicCodeTransfer. Each path builds a
 * tag-length-value request, calls the gateway on a background thread and shows the gateway
 * description in an alert that closes the activity on a "00" return. A decode failure shows a
 * message through ShowMessage and leaves the screen open. Intent extras are cached in fields in
 * OnCreate, but the request builders read UserID from the Intent again.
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
    [Activity(Label = "CodeQR Payment Confirmation")]
    public class NQRCodePaymentConfirmActivity : Activity
    {
        /// <summary>
        /// Only APPVERSION is taken from the settings string, and the result is not used again
        /// here.
        /// </summary>
        String GlobalVariables = "";
        String AppVersion = "";

        /// <summary>
        /// Filled once from the Intent in OnCreate and read by both request builders. Remarks is
        /// overwritten with a default the first time a request finds it blank.
        /// </summary>
        String Oficode, UserID, MerchantName, SubMerchantName, Amount, Sub_mch_no, Mch_no, NQREmvCode, Remarks;
        /// <summary>
        /// Created before base.OnCreate because OnCreate and OnActivityResult both depend on it.
        /// </summary>
        CoreUtils utilClass;
        /// <summary>
        /// Passed by ref to DecodeEmvco, which supplies the QRCodeType used for routing.
        /// </summary>
        Models.Emvco emvcoData;

        protected override void OnCreate(Bundle bundle)
        {
            utilClass = new CoreUtils();
            emvcoData = new Models.Emvco();

            base.OnCreate(bundle);

            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            AppVersion = utilClass.GetDataIn("APPVERSION", GlobalVariables);

            SetContentView(Resource.Layout.activity_nqrcheckout);

            // widget declaration
            TextView Account = FindViewById<TextView>(Resource.Id.tvAccountNo);
            TextView Bank = FindViewById<TextView>(Resource.Id.tvBank);
            TextView Amt = FindViewById<TextView>(Resource.Id.tvAmount);

            // In the shared checkout layout, the type view shows the sub-merchant name and the
            // name view shows the merchant name.
            TextView SubMch_no = FindViewById<TextView>(Resource.Id.tvAcctType);
            TextView MchName = FindViewById<TextView>(Resource.Id.tvAccountName);
            TextView tvRemarks = FindViewById<TextView>(Resource.Id.tvRemarks);

            // values gotten from previous activity/form
            UserID = Intent.GetStringExtra("UserID");

            MerchantName = Intent.GetStringExtra("MerchantName");
            SubMerchantName = Intent.GetStringExtra("SubMerchantName");
            Amount = Intent.GetStringExtra("Amount");
            Sub_mch_no = Intent.GetStringExtra("Sub_mch_no");
            Mch_no = Intent.GetStringExtra("Mch_no");
            NQREmvCode = Intent.GetStringExtra("NQREmvCode");
            Remarks = Intent.GetStringExtra("Remarks");

            Account.Text = Sub_mch_no;
            Amt.Text = Amount;
            Bank.Text = Mch_no;
            SubMch_no.Text = SubMerchantName;
            MchName.Text = MerchantName;
            tvRemarks.Text = Remarks;

            Button btnsendTransfer = FindViewById<Button>(Resource.Id.btnSaveBeneficiary);
            Button btnAbortTransfer = FindViewById<Button>(Resource.Id.btnAbortTransfer);
            btnsendTransfer.Click += btnsendTransferClicked;
            btnAbortTransfer.Click += btnAbortTransferClicked;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Nothing is decoded or sent when the PIN screen is cancelled, and the data Intent may
            // be null in that case.
            if (resultCode != Result.Ok)
            {
                return;
            }
            String loginOption = data.GetStringExtra("LOGINOPTION");
            String lpin = data.GetStringExtra("LOGINPIN");
            String loginValidity = data.GetStringExtra("LOGINVALIDITY");
            // decodeErr is filled by DecodeEmvco but not shown; the user sees a generic message.
            String decodeErr = "";
            string tra_status = "";
            try
            {
                // The payload is decoded only after credentials are given, so a bad QR code
                // surfaces after the PIN step.
                tra_status = utilClass.DecodeEmvco(NQREmvCode, ref decodeErr, ref emvcoData);
            }
            catch (Exception ex)
            {
                // A decode exception shows its message and stops, so no request is sent.
                ShowMessage("Exception :" + ex.Message);
                return;
            }

            // Any status other than "00" is treated as a decode failure.
            if (tra_status != "00")
            {
                ShowMessage("Unable to Decode NQR Code");
                return;
            }

            // Only QRCodeType "11" takes the fixed-code path; any other value, including null,
            // takes the dynamic path.
            if (emvcoData.QRCodeType == "11")
                RequestFixedCodeTransfer(loginOption, lpin, loginValidity);
            else RequestDynamicCodeTransfer(loginOption, lpin, loginValidity);
           
        }

        void btnsendTransferClicked(object sender, EventArgs e)
        {
            Intent mylogin = new Intent(this, typeof(PINBiometricActivity));
            // Request code 10 is not checked when the result comes back.
            StartActivityForResult(mylogin, 10);
        }

        /// <summary>
        /// A biometric login marked invalid stops silently. Otherwise the cached merchant fields
        /// and the Intent's UserID are encoded as tag + two-digit length + value after a
        /// yyMMddHHmmss timestamp and "NA".
        /// </summary>
        private void RequestFixedCodeTransfer(string loginOption, string lpin, string loginValidity)
        {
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

            // Writes the default into the field, so later retries also send "NQR Transfer" (12
            // characters, encoded as "TRAREM12NQR Transfer").
            if (string.IsNullOrWhiteSpace(Remarks))
            {
                Remarks = "NQR Transfer";
            }

            String RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") +
                 "NADEVID" + deviceid.Length.ToString("00") + deviceid + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                 "_MERCHANTNO" + Mch_no.Length.ToString("00") + Mch_no + "SECPARM" + lpin.Length.ToString("00") + lpin + "_SUBMERCHANTNO" + Sub_mch_no.Length.ToString("00") + Sub_mch_no + "TRAAMT" + Amount.Length.ToString("00") + Amount + "TRAREM" + Remarks.Length.ToString("00") + Remarks;

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                         {
                             string dResponse = "";


                             JalreTor.GatewayToMFB.GatewayToMFB Channels_ServiceAPI = new JalreTor.GatewayToMFB.GatewayToMFB();
                             // Two-minute timeout (120000 ms) on the blocking call that runs off
                             // the UI thread.
                             Channels_ServiceAPI.Timeout = 120000;
                             String response_code = "";
                             String response_desc = "";
                             try
                             {
                                 dResponse = Channels_ServiceAPI.NQR_Request_FixedCodePayment(Oficode, "0999", "YOUR_GATEWAY_PASSWORD", RequestMsg, ref response_code, ref response_desc).ToString();
                             }
                             catch (Exception)
                             {
                                 // "99" keeps the activity open after OK, and the description
                                 // tells the user the call failed.
                                 dResponse = "99";
                                 response_desc = "99: Exception NQR_Request_FixedCodePayment";
                             }
                             RunOnUiThread(() =>
                            {
                                progress.Dismiss();
                                AlertDialog closemsg = new Android.App.AlertDialog.Builder(this).Create();
                                closemsg.SetMessage(response_desc);
                                closemsg.SetCancelable(false);
                                closemsg.SetButton("OK", (o, args) =>
                                {
                                    // Closes only when the return value starts with "00";
                                    // otherwise the user can press send again, which repeats the
                                    // PIN step.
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

        /// <summary>
        /// Builds its request exactly like RequestFixedCodeTransfer, including the Remarks default;
        /// the only difference is the description used when the call throws.
        /// </summary>
        private void RequestDynamicCodeTransfer(string loginOption, string lpin, string loginValidity)
        {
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

            if (string.IsNullOrWhiteSpace(Remarks))
            {
                Remarks = "NQR Transfer";
            }

            String RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") +
                 "NADEVID" + deviceid.Length.ToString("00") + deviceid + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                 "_MERCHANTNO" + Mch_no.Length.ToString("00") + Mch_no + "SECPARM" + lpin.Length.ToString("00") + lpin + "_SUBMERCHANTNO" + Sub_mch_no.Length.ToString("00") + Sub_mch_no + "TRAAMT" + Amount.Length.ToString("00") + Amount + "TRAREM" + Remarks.Length.ToString("00") + Remarks;

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                string dResponse = "";

                JalreTor.GatewayToMFB.GatewayToMFB Channels_ServiceAPI = new JalreTor.GatewayToMFB.GatewayToMFB();
                Channels_ServiceAPI.Timeout = 120000;
                String response_code = "";
                String response_desc = "";
                try
                {
                    dResponse = Channels_ServiceAPI.NQR_Request_FixedCodePayment(Oficode, "0999", "YOUR_GATEWAY_PASSWORD", RequestMsg, ref response_code, ref response_desc).ToString();
                }
                catch (Exception)
                {
                    dResponse = "99";
                    // This description is what the alert shows when the gateway call throws on
                    // this path.
                    response_desc = "99: Exception NQR_Request_DynamicCodePayment";
                }
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    AlertDialog closemsg = new Android.App.AlertDialog.Builder(this).Create();
                    closemsg.SetMessage(response_desc);
                    closemsg.SetCancelable(false);
                    closemsg.SetButton("OK", (o, args) =>
                    {
                        // Needs a return value of at least two characters; "99" and gateway
                        // returns are checked the same way as on the fixed path.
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

        /// <summary>
        /// Shows a non-cancelable alert whose OK handler does nothing, so the screen stays open
        /// after decode problems.
        /// </summary>
        void ShowMessage(string msgOut)
        {
            AlertDialog closemsg = new Android.App.AlertDialog.Builder(this).Create();
            closemsg.SetMessage(msgOut);
            closemsg.SetCancelable(false);
            closemsg.SetButton("OK", (o, args) =>
            {
            });
            closemsg.Show();
        }

        /// <summary>
        /// Same rules as the other screens: ANDROID_ID above Android 9; on older versions the IMEI
        /// and SIM serial (null serial becomes "") when READ_PHONE_STATE is granted and the IMEI
        /// exists, else ANDROID_ID for both.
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
    }
}
