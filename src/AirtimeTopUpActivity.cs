/*
 * Runs an airtime top-up screen. The user enters a mobile number and amount and picks a network,
 * line type and account type. Sending validates the inputs, saves the account type, then opens a
 * PIN/biometric screen for a result. The result's login extras, the device identifiers and the
 * form values are packed into one tagged request message. A background thread sends that message
 * to the gateway, and the outcome is shown on the UI thread as an alert or a version-update
 * screen.
 */
using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using Android.Widget;

namespace JalreTor
{
    [Activity(Label = "Airtime TopUp")]
    public class AirtimeTopUpActivity : Activity
    {
        /// <summary>
        /// GlobalVariables is the packed settings string passed in by the launching Intent, read
        /// key by key through CoreUtils.GetDataIn. Oficode is also taken from the Intent and sent
        /// with every request.
        /// </summary>
        String GlobalVariables = "", Oficode;
        String AppVersion = "";

        protected override void OnCreate(Bundle bundle)
        {
            //CREATE TOP-UP VIEW//
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.airtime_top_up);
            // The Oficode and GlobalVariables extras must be supplied by the caller, since later
            // steps read their lengths and keys.
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            CoreUtils coreUtils = new CoreUtils();
            // AppVersion is kept for the gateway call, which passes it along with the service
            // name.
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "Airtime TopUp -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);

            Spinner rnetworkSpinner = FindViewById<Spinner>(Resource.Id.rnetworkSpinner);
            Spinner rmobiletypeSpinner = FindViewById<Spinner>(Resource.Id.rmobiletypeSpinner);

            // The spinner's selected text is sent as-is in both the RNETWORK and VTUPRVD fields,
            // so these labels are part of the request format.
            string[] networks = { "MTN", "GLO", "AIRTEL", "9MOBILE", "VISA" };
            string[] mobileTypes = { "PREPAID", "POSTPAID" };

            ArrayAdapter<string> adapter1 = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, networks);
            ArrayAdapter<string> adapter2 = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, mobileTypes);
            rnetworkSpinner.Adapter = adapter1;
            rmobiletypeSpinner.Adapter = adapter2;

            Button sendTopup = FindViewById<Button>(Resource.Id.sendTopup);
            Button resetTopup = FindViewById<Button>(Resource.Id.resetTopup);

            ///BIND BUTTON EVENTS///
            sendTopup.Click += sendTopup_clicked;
            // Both handlers look their EditTexts up again by id rather than holding references.
            resetTopup.Click += resetTopup_clicked;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Any returned result that carries data is treated as a login result; requestCode and
            // resultCode are not checked, and a null data (e.g. the user backed out) just abandons
            // the top-up.
            if (data == null)
            {
                return;
            }
            String loginOption = data.GetStringExtra("LOGINOPTION");
            String lpin = data.GetStringExtra("LOGINPIN");
            String loginValidity = data.GetStringExtra("LOGINVALIDITY");

            // AccountType was saved by sendTopup_clicked before the login screen opened, because
            // the local choice does not survive across the activity round trip.
            RequestTopUp(loginOption, lpin, loginValidity, AccountType);
        }

        /// <summary>
        /// Carries the Savings/Current choice from the Send click to OnActivityResult.
        /// </summary>
        public string AccountType;
        /// <summary>
        /// SEND TOP_UP EVENTS ///
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void sendTopup_clicked(object sender, EventArgs e)
        {
            // The connectivity check runs before any field validation, so an offline user sees
            // only the connection alert.
            if (!isInternetAvailable())
            {
                showMessage("This service requires Internet Connection");
                return;
            }
            EditText rmobile = FindViewById<EditText>(Resource.Id.rmobile);
            EditText ramount = FindViewById<EditText>(Resource.Id.ramount);
            RadioButton radioButtonSav = FindViewById<RadioButton>(Resource.Id.radioButtonSav);

            string acctType;
            // Only the savings radio button is read, and any other state counts as "Current".
            if (radioButtonSav.Checked) { acctType = "Savings"; }
            else { acctType = "Current"; }

            if (rmobile.Text == "" || rmobile.Text == null)
            {
                Toast.MakeText(this, "Enter mobile to be recharged", ToastLength.Short).Show();
                return;
            }
            // Only the length is checked, so any 11 characters pass, digits or not.
            if (rmobile.Text.Length != 11)
            {
                Toast.MakeText(this, "Invalid mobile number", ToastLength.Short).Show();
                return;
            }
            if (ramount.Text == "" || ramount.Text == null)
            {
                Toast.MakeText(this, "Enter recharge amount", ToastLength.Short).Show();
                return;
            }
            // Rejects non-numeric, zero and negative amounts: "0" and "-5" fail, and "50.5"
            // passes. The request later sends the raw text, not the parsed value.
            if (!decimal.TryParse(ramount.Text, out decimal rechargeAmount) || rechargeAmount <= 0)
            {
                Toast.MakeText(this, "Invalid recharge amount", ToastLength.Short).Show();
                return;
            }

            AccountType = acctType;
            var loginIntent = new Intent(this, typeof(PINBiometricActivity));
            // Request code 4 starts the PIN/biometric step, and its reply arrives in
            // OnActivityResult.
            StartActivityForResult(loginIntent, 4);
        }

        void resetTopup_clicked(object sender, EventArgs e)
        {
            //RESET <INPUTS>/////            
            EditText rmobile = FindViewById<EditText>(Resource.Id.rmobile);
            EditText ramount = FindViewById<EditText>(Resource.Id.ramount);
            rmobile.Text = "";
            ramount.Text = "";
        }

        public string GetDeviceId(ref string SimSerial)
        {
            string MyAndroidId;
            // From Android 10 on (SDK above P), the Android ID is used for both the device id and
            // the SIM id.
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                MyAndroidId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                SimSerial = MyAndroidId;
                return MyAndroidId;
            }
            TelephonyManager tMgr = (TelephonyManager)GetSystemService(TelephonyService);
            // Below Android 10, the IMEI is used only when READ_PHONE_STATE is granted and an IMEI
            // exists. The SIM serial falls back to an empty string.
            if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && tMgr.Imei != null)
            {
                MyAndroidId = tMgr.Imei;
                SimSerial = tMgr.SimSerialNumber ?? "";
            }
            else
            {
                // Without the permission or an IMEI, this takes the same Android ID path as newer
                // devices.
                MyAndroidId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                SimSerial = MyAndroidId;
            }
            return MyAndroidId;
        }

        void RequestTopUp(string loginOption, string lpin, string loginValidity, string acctType)
        {
            // A failed biometric login ends the flow silently with no message. A PIN login goes on
            // regardless of validity.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }

            string lsimserial = "";
            string lDeviceId = GetDeviceId(ref lsimserial);

            EditText rmobile = FindViewById<EditText>(Resource.Id.rmobile);
            EditText ramount = FindViewById<EditText>(Resource.Id.ramount);
            Spinner rnetworkSpinner = FindViewById<Spinner>(Resource.Id.rnetworkSpinner);
            Spinner rmobiletypeSpinner = FindViewById<Spinner>(Resource.Id.rmobiletypeSpinner);
            // SelectedItem is read as text, and the first entry is selected by default.
            string selectedNetwork = rnetworkSpinner.SelectedItem.ToString();
            string selectedMobileType = rmobiletypeSpinner.SelectedItem.ToString();
            
            ProgressDialog progress = ProgressDialog.Show(this, "Please wait...", "Contacting Host...", false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
            string narrative = "Mobile Topup";
            // The message starts with a 12-digit yyMMddHHmmss timestamp and "T5". Each field after
            // that is a tag, then a two-digit length, then the value. For example, network "MTN"
            // becomes "RNETWORK03MTN", and "CHANNEL01" + "1" writes its length by hand. The UserID
            // comes from the launching Intent.
            string theRequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "T5"
                    + "DEVID" + lDeviceId.Length.ToString("00") + lDeviceId
                    + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption
                    + "OFICODE" + Oficode.Length.ToString("00") + Oficode
                    + "SIMID" + lsimserial.Length.ToString("00") + lsimserial
                    + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID")
                    + "ACCTTYPE" + acctType.Length.ToString("00") + acctType                        
                    + "SECPARM" + lpin.Length.ToString("00") + lpin
                    + "TRAAMT" + ramount.Text.Length.ToString("00") + ramount.Text
                    + "TRAREM" + narrative.Length.ToString("00") + narrative                      
                    + "RMOBILE" + rmobile.Text.Length.ToString("00") + rmobile.Text                      
                    + "RAMOUNT" + ramount.Text.Length.ToString("00") + ramount.Text                    
                    + "RNETWORK" + selectedNetwork.Length.ToString("00") + selectedNetwork
                    + "VTUMOBILE" + rmobile.Text.Length.ToString("00") + rmobile.Text
                    + "VTUPRVD" + selectedNetwork.Length.ToString("00") + selectedNetwork
                    + "CHANNEL01" + "1"
                    + "VTUMODE" + selectedMobileType.Length.ToString("00") + selectedMobileType
                    + "SERVICECHANNEL06" + "MOBILE"
                    + "BENEFLAG01" + "N";

            // These are captured by the thread lambda and filled through the ref parameters of the
            // gateway call, then read again on the UI thread.
            string response_code = "";
            string response_desc = "";                

            // The network call runs off the UI thread, and every view change afterwards goes back
            // through RunOnUiThread.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                string cchannelResponse;
                JalreTor.GatewayToMFB.GatewayToMFB webMethodService = new JalreTor.GatewayToMFB.GatewayToMFB();
                string lres = "";
                try
                {
                    cchannelResponse = webMethodService.Channels_RequestService("CHANNELS_AIRTIME_TOPUP", AppVersion, Oficode, "0999", "YOUR_SERVICE_PASSWORD", theRequestMsg, ref response_code, ref response_desc).ToString();
                    // Only code "00" counts as success. Any other code shows a generic failure
                    // unless it is "88".
                    if (response_code == "00")
                    {
                        lres = "Airtime TopUp Successful";
                    }
                    else
                    {
                        lres = "Unable to Process";
                    }
                } 
                catch (Exception)
                {
                    // On an exception, response_code is left as the gateway set it or empty, so
                    // the exception message is shown.
                    cchannelResponse = "99";
                    lres = "Exception AirtimeTopUpActivity";
                }

                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    // Code "88" means a version update is needed. The gateway's return value is
                    // passed as the "dURL" extra instead of showing a message.
                    if (response_code == "88")
                    {
                        var versionUpdateIntent = new Intent(this, typeof(VersionUpdateActivity));
                        versionUpdateIntent.PutExtra("dURL", cchannelResponse);
                        StartActivity(versionUpdateIntent);
                        return;
                    }
                    showMessage(lres);                    
                });
            });
            thread.Start();
        }

        private bool isInternetAvailable()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 3000;
                PingOptions pingOptions = new PingOptions(64, true);
                // Sends a 32-byte ping with TTL 64, don't-fragment set and a 3-second timeout. Any
                // exception, such as no DNS or no route, makes the check return false.
                myPing.Send(host, timeout, buffer, pingOptions);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void showMessage(String msgOut)
        {       
            var alertDialog = new AlertDialog.Builder(this).Create();
            alertDialog.SetMessage(msgOut);
            // The alert cannot be dismissed with Back, and the empty OK handler simply closes it.
            alertDialog.SetCancelable(false);
            alertDialog.SetButton("OK", (o, args) => { });
            alertDialog.Show();

        }
    }
}
