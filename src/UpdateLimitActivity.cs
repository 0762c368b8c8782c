/*
 * Collects a daily limit and a per-transaction limit, asks for confirmation, then opens
 * PINBiometricActivity to get the user's PIN or biometric outcome. When that activity returns Ok,
 * OnActivityResult passes its extras to SendLimitRequest. SendLimitRequest builds a
 * length-prefixed request from the device, office, user, PIN and both limits, and sends it to the
 * remote bridge service on a background thread while a spinner blocks the screen. The reply, or
 * the exception message if the call throws, is shown in an alert, except that a reply beginning
 * with "88" opens VersionUpdateActivity instead. The limit fields are read again at send time, so
 * their contents at that moment are what gets sent.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Icu.Text;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using static Android.Telephony.CarrierConfigManager;
using static Android.Widget.GridLayout;

namespace JalreTor
{
    [Activity(Label = "Update Limits")]
    public class UpdateLimitActivity : Activity
    {
        private string Oficode  ;
        private string GlobalVariables = "";
        private string AppVersion = "";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

            SetContentView(Resource.Layout.update_limit);
            Button btnSendLimitRequest = FindViewById<Button>(Resource.Id.btnSendLimitRequest);
            Button btnAbortLimit = FindViewById<Button>(Resource.Id.btnAbortLimit);
            btnSendLimitRequest.Click += btnSendLimitRequest_click;
            btnAbortLimit.Click += btnAbortLimit_click;
        }
        /// <summary>
        /// Any Ok result is handled whatever the requestCode is. The only request this activity
        /// starts is code 12, so the extras are expected to come from PINBiometricActivity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled or failed PIN entry leaves the screen as it was and sends nothing.
            if (resultCode != Result.Ok)
            {
                return;
            }
            string loginOption = data.GetStringExtra("LOGINOPTION");
            string lpin = data.GetStringExtra("LOGINPIN");
            string loginValidity = data.GetStringExtra("LOGINVALIDITY");
            SendLimitRequest(lpin, loginOption, loginValidity);
        }

        void btnAbortLimit_click(object sender, EventArgs e)
        {
            Finish();
        }
        private void btnSendLimitRequest_click(object sender, EventArgs e)
        {
            EditText dailylimit = FindViewById<EditText>(Resource.Id.OpenDailyLimitTop);
            EditText transactionlimit = FindViewById<EditText>(Resource.Id.OpenTransactionLimitBottom);

            // Only emptiness is checked here, and the limit text is sent as typed, with no numeric
            // parsing.
            if (String.IsNullOrEmpty(dailylimit.Text))
            {
                Toast.MakeText(this, "Enter your daily limit", ToastLength.Short).Show();
                return;
            }
            if (String.IsNullOrEmpty(transactionlimit.Text))
            {
                Toast.MakeText(this, "Enter Transaction Limit", ToastLength.Short).Show();
                return;
            }
            else
            {
                // The dialog cannot be dismissed by tapping outside it, so the user must choose
                // Yes or No, and No just closes it.
                AlertDialog alertConfirm = new AlertDialog.Builder(this).Create();
                alertConfirm.SetMessage("Sure you want to proceed with Limit Update ?");
                alertConfirm.SetCancelable(false);
                alertConfirm.SetButton("Yes", (object o, DialogClickEventArgs args) =>
                {
                    CollectPINandProceed();
                });
                alertConfirm.SetButton2("No", (object o, DialogClickEventArgs args) => {
                    return;
                });

                alertConfirm.Show();

            }
        }

        private void CollectPINandProceed()
        {
            // Request code 12 marks this call, and the answer comes back through OnActivityResult.
            Intent mintent = new Intent(this, typeof(PINBiometricActivity));
            StartActivityForResult(mintent, 12);
        }

        public void SendLimitRequest(string lpin, string loginOption, string loginValidity)
        {
            // A biometric login reported as not valid ends the request silently, with no message
            // to the user.
            if (loginOption=="BIOMETRIC" && loginValidity=="FALSE")
            {
                return;
            }

            string SimSerial = "";
            string DeviceID = GetDeviceId(ref SimSerial);
            string RequestMsg;

            EditText dailylimit = FindViewById<EditText>(Resource.Id.OpenDailyLimitTop);
            EditText transactionlimit = FindViewById<EditText>(Resource.Id.OpenTransactionLimitBottom);

            // The message starts with a 12-character yyMMddHHmmss timestamp. Each field follows as
            // its tag, a two-digit length and the value, so a transaction limit of 5000 becomes
            // TRANLIMIT045000. UserID is read again from the launching intent, and changing the
            // order, the tags or the length width changes what the service receives.
            RequestMsg = DateTime.Now.ToString("yyMMddHHmmss")
                + "LMDEVID" + DeviceID.Length.ToString("00") + DeviceID
                +"LOGINOPTION" + loginOption.Length.ToString("00") + loginOption
                + "OFICODE" + this.Oficode.Length.ToString("00") + this.Oficode
                + "SIMID" + SimSerial.Length.ToString("00") + SimSerial 
                + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID")
                + "SECPARM" + lpin.Length.ToString("00") + lpin
                + "TRANLIMIT" + transactionlimit.Text.Length.ToString("00") + transactionlimit.Text
                + "DAILYLIMIT" + dailylimit.Text.Length.ToString("00") + dailylimit.Text
                ;

            // The spinner cannot be cancelled, so the user cannot act until the UI callback below
            // dismisses it.
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
            // The blocking service call runs off the UI thread, and all work on views is posted
            // back through RunOnUiThread.
            new Thread(new ThreadStart(delegate
            {
                string dResponse;
                eMobileHub.n_microehub_cloud_mobile_bridge service = new eMobileHub.n_microehub_cloud_mobile_bridge();
                try
                {
                    dResponse = service.mobile_bridge_banking_v2("0", "YOUR_SERVICE_PASSWORD", "0999", AppVersion, RequestMsg).ToString();
                }
                catch (Exception ex)
                {
                    // A failure is not rethrown: its message becomes the response text and is
                    // shown like a normal reply.
                    dResponse = ex.Message;
                }
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    // For a reply starting with 88, everything from index 3 onward is passed as
                    // dURL. A reply of 88, one more character, then abc, yields dURL abc.
                    if (dResponse.Substring(0, 2) == "88")
                    {
                        Intent mintent = new Intent(this, typeof(VersionUpdateActivity));
                        mintent.PutExtra("dURL", dResponse.Substring(3));
                        StartActivity(mintent);
                        return;
                    }
                        AlertDialog alert = new AlertDialog.Builder(this).Create();
                    alert.SetMessage(dResponse);
                    alert.SetCancelable(false);
                    alert.SetButton("OK", (object o, DialogClickEventArgs args) => {
                        return;
                    });
                    alert.Show();
                });
            })).Start();
        }

        /// <summary>
        /// Above API 28 the Android ID is used as both the device ID and the SIM ID. On older
        /// versions the IMEI and SIM serial are used when READ_PHONE_STATE is granted and an IMEI
        /// is available. A null SIM serial becomes an empty string, and in every other case the
        /// Android ID fills both outputs.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            if (Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.P) // 28
            {
                string DeviceID = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                SimSerial = DeviceID; return DeviceID;
            }
            else
            {
                TelephonyManager mTelephonyMgr = (TelephonyManager)GetSystemService(TelephonyService);
                string DeviceID;
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && mTelephonyMgr.Imei != null)
                {
                    DeviceID = mTelephonyMgr.Imei; SimSerial = mTelephonyMgr.SimSerialNumber ?? ""; return DeviceID;
                }
                else
                {
                    DeviceID = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                    SimSerial = DeviceID; return DeviceID;
                }
            }
        }

    }
}
