/*
 * Collects a login ID, password, bank account number, mobile number and account type, saves them
 * to private shared preferences, and then sends a device activation request to a remote hub
 * service. OnCreate reads the office code and a settings string from the launching intent, asks
 * for phone permissions, builds the form and wires its two buttons. Saving checks the fields in a
 * fixed order, writes the preferences, and asks whether to forward the request. Accepting runs
 * SendDeviceActivationRequest2, which builds a length-prefixed message from device identifiers and
 * the form, calls the hub on a background thread, and returns to the UI thread to show the reply.
 * The reply either opens VersionUpdateActivity or, once the user taps OK, the menu activity.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Views.InputMethods;
using Android.Runtime;
using System.Threading.Tasks;
using System;
using Android.Views;

namespace JalreTor
{
    /// <summary>
    /// Activity for setting up the login; it reads the "Oficode" and "GlobalVariables" extras from
    /// the intent that starts it.
    /// </summary>
    [Activity(Label = "Login Setup")]
    public class UserSetupActivity : Activity
    {
        /// <summary>
        /// Office code from the launching intent; it is passed to the hub as its own argument,
        /// embedded in the request message, and forwarded to the menu activity.
        /// </summary>
        private string Oficode = "";
        /// <summary>
        /// Settings string from the intent; APPVERSION is read from it, and it is passed on
        /// unchanged to the menu activity.
        /// </summary>
        private string GlobalVariables = "";
        private string AppVersion = "";
        /// <summary>
        /// All three are requested in one call, but OnRequestPermissionsResult looks only at the
        /// first result, so ReadPhoneState must stay first.
        /// </summary>
        readonly string[] RequiredPermissions = { Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.CallPhone, Android.Manifest.Permission.Internet };

        /// <summary>
        /// Request code that links the RequestPermissions calls to the check in
        /// OnRequestPermissionsResult.
        /// </summary>
        private const int RequestPermissionsId = 0;

        /// <summary>
        /// The awaited permission methods contain no awaits of their own, so they finish
        /// synchronously: the layout is set right after the request or rationale dialog is shown,
        /// not after the user answers.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            var appUtils = new CoreUtils();
            // Version text taken from the settings string through CoreUtils.GetDataIn under the
            // key APPVERSION; it is later sent to the hub with every activation call.
            AppVersion = appUtils.GetDataIn("APPVERSION", GlobalVariables);

            await TryToGetPermissions();

            // Set our view from the "userSetup" layout resource
            SetContentView(Resource.Layout.userSetup);

            Button ButtonSaveLogin = FindViewById<Button>(Resource.Id.btnSaveUser);
            ButtonSaveLogin.Click += btnSaveUserClick;

            Button ButtonCloseLogin = FindViewById<Button>(Resource.Id.btnCloseUser);
            ButtonCloseLogin.Click += btncloseUserSetup_click;

            // Account type spinner with two fixed choices; its selected text is stored in
            // preferences and also appended to the activation message under ACCTTYPE.
            var spinner = FindViewById<Spinner>(Resource.Id.sAccType1);

            string[] cases =
            {
                "Current",
                "Savings"
            };
            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, cases);
            spinner.Adapter = adapter;
        }

        private void btnSaveUserClick(object sender, EventArgs e)
        {
            EditText EditTextUserID = FindViewById<EditText>(Resource.Id.txtNewUserID);
            EditText EditTextPass = FindViewById<EditText>(Resource.Id.txtNewPassword);
            EditText EditTextCPass = FindViewById<EditText>(Resource.Id.txtComfirmNewPassword);
            EditText EditTextAcctNo = FindViewById<EditText>(Resource.Id.txtBankAcctNo);
            EditText EditTextMobileNo = FindViewById<EditText>(Resource.Id.txtMobileNo);
            var spinner = FindViewById<Spinner>(Resource.Id.sAccType1);


            // Checks run in a fixed order and stop at the first failure with a toast, so only one
            // problem is reported per tap; the mismatch check runs only after both password fields
            // are non-empty.
            if (EditTextUserID.Text == "" || EditTextUserID.Text == null)
            {
                Toast.MakeText(this, "Enter your preferred Login ID", ToastLength.Short).Show();
                return;
            }
            else if (EditTextPass.Text == "" || EditTextPass.Text == null)
            {
                Toast.MakeText(this, "Enter your preferred Login Password", ToastLength.Short).Show();
                return;
            }
            else if (EditTextCPass.Text == "" || EditTextCPass.Text == null)
            {
                Toast.MakeText(this, "Confirm Password", ToastLength.Long).Show();
                return;
            }
            else if (EditTextPass.Text != EditTextCPass.Text)
            {
                Toast.MakeText(this, "Password mismatch !", ToastLength.Short).Show();
                return;
            }
            else if (EditTextAcctNo.Text == "" || EditTextAcctNo.Text == null)
            {
                Toast.MakeText(this, "Enter your Account Number", ToastLength.Short).Show();
                return;
            }
            else if (EditTextMobileNo.Text == "" || EditTextMobileNo.Text == null)
            {
                Toast.MakeText(this, "Enter your Mobile Number", ToastLength.Short).Show();
                return;
            }


            // Preference file name; anything that reads these keys back must open the same file.
            const string PREFERENCE_FILENAME = "CBSecFile1";

            var prefs = GetSharedPreferences(PREFERENCE_FILENAME, FileCreationMode.Private);
            var writePrefs = prefs.Edit();
            writePrefs.PutString("UserID", EditTextUserID.Text);
            // Only the result of CoreUtils.HashPassword is stored, not the typed text; FirstRun
            // set to false marks the setup as done.
            writePrefs.PutString("Passwrd", CoreUtils.HashPassword(EditTextPass.Text));
            writePrefs.PutBoolean("FirstRun", false);
            writePrefs.PutString("AccountNo", EditTextAcctNo.Text);
            writePrefs.PutString("MobileNo", EditTextMobileNo.Text);
            writePrefs.PutString("AcctType", spinner.SelectedItem.ToString());
            // Commit writes synchronously, so the values are already saved when the dialog
            // appears; choosing Cancel below keeps them saved but does not contact the host.
            writePrefs.Commit();


            Toast.MakeText(this, "Password successfully saved", ToastLength.Short).Show();

            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
            alert.SetMessage("Your request for Mobile Banking Services will be forwarded to your bank");
            alert.SetCancelable(false); //Block the system back button
            alert.SetButton("OK", (s, ev) => {
                // Tapping OK starts the activation request; the saved preferences do not depend on
                // its outcome.
                SendDeviceActivationRequest2();
            });

            alert.SetButton2("Cancel", (s, ev) => {
            });
            alert.Show();
        }

        /// <summary>
        /// Builds the same request as SendDeviceActivationRequest2, but without fallback
        /// identifiers or a connectivity check; on an exception its reply text does not start with
        /// "88", so it goes to the alert branch.
        /// </summary>
        private void SendDeviceActivationRequest() {
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false); //Block the system back button
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            //Get local phone details
            string SimSerial = "";
            string RequestDevID = GetDeviceId(ref SimSerial);

            EditText EditTextAcctno = FindViewById<EditText>(Resource.Id.txtBankAcctNo);
            EditText EditTextMobileNo = FindViewById<EditText>(Resource.Id.txtMobileNo);
            EditText txtLogUser = FindViewById<EditText>(Resource.Id.txtNewUserID);
            var spinner = FindViewById<Spinner>(Resource.Id.sAccType1);
            // A 12-digit local timestamp (yyMMddHHmmss), then tag, two-digit length and value for
            // each field; for example an Oficode of "AB12" gives "OFICODE04AB12", and an empty SIM
            // serial gives "SIMID00".
            var RequestMsg = System.DateTime.Now.ToString("yyMMddHHmmss") +
                "ACDEVID" + RequestDevID.Length.ToString("00") + RequestDevID +
                "OFICODE" + Oficode.Length.ToString("00") + Oficode +
                "SIMID" + SimSerial.Length.ToString("00") + SimSerial +
                "USERID" + txtLogUser.Text.Length.ToString("00") + txtLogUser.Text +
                "ACCOUNTNO" + EditTextAcctno.Text.Length.ToString("00") + EditTextAcctno.Text +
                "MOBILENO" + EditTextMobileNo.Text.Length.ToString("00") + EditTextMobileNo.Text +
                "ACCTTYPE" + spinner.SelectedItem.ToString().Length.ToString("00") + spinner.SelectedItem.ToString();

            // The network call runs on a new thread so the UI thread is not blocked; the progress
            // dialog is captured by the closure and dismissed later.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                string dResponse;

                var dHubService = new eMobileHub.n_microehub_cloud_mobile_bridge();
                try
                {
                    // The hub reply is turned into text with ToString and drives the branching
                    // below.
                    dResponse =  dHubService.mobile_banking_ofi_activate_2("0", "YOUR_SERVICE_PASSWORD", Oficode, "123456", "123456", AppVersion, RequestMsg).ToString();


                }
                catch (Exception ex)
                {
                    dResponse =  "An Error has Occurred" ;
                }

                // Dialogs and activities may only be touched from the UI thread, hence
                // RunOnUiThread.
                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    // A reply starting "88" means an update is needed; Substring(3) skips the code
                    // and one separator character, so "88:abc" passes "abc" as dURL.
                    if (dResponse.Substring(0, 2) == "88")
                    {
                        Intent myIntent = new Intent(this, typeof(VersionUpdateActivity));
                        myIntent.PutExtra("dURL", dResponse.Substring(3));
                        StartActivity(myIntent);
                    }
                    else
                    {
                        Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
                        alert.SetMessage(dResponse);
                        alert.SetCancelable(false); //Block the system back button
                        alert.SetButton("OK", (s, ev) => {
                            // Any other reply, including error text, is shown first and leads to
                            // the menu only once OK is tapped.
                            StartMenuActivity(dResponse);
                        });
                        alert.Show();
                    }

                });
            })).Start();

        }


        private void StartMenuActivity(string rawxml)
        {
            // Finish only schedules the activity to close, so the view lookup below still finds
            // the user ID field.
            Finish();
            EditText EditTextUserID = FindViewById<EditText>(Resource.Id.txtNewUserID);
            var menuActivity = new Intent(this, typeof(newMenuActivity));

            //Pass parameters to the next activity
            menuActivity.PutExtra("UserID", EditTextUserID.Text);
            menuActivity.PutExtra("Oficode", Oficode);
            menuActivity.PutExtra("GlobalVariables", GlobalVariables);
            StartActivity(menuActivity);
        }


        /// <summary>
        /// Closes the screen; nothing is saved unless Save was tapped before.
        /// </summary>
        private void btncloseUserSetup_click(object sender, EventArgs e)
        {
            Finish();
            
        }

        /// <summary>
        /// Sends the activation request after the user confirms the save; unlike
        /// SendDeviceActivationRequest it substitutes fallback identifiers and checks connectivity
        /// before calling the hub.
        /// </summary>
        private void SendDeviceActivationRequest2()
        {
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false); //Block the system back button
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            //Get local phone details
            string SimSerial = "";
            string RequestDevID = GetDeviceId(ref SimSerial);

            EditText EditTextAcctno = FindViewById<EditText>(Resource.Id.txtBankAcctNo);
            EditText EditTextMobileNo = FindViewById<EditText>(Resource.Id.txtMobileNo);
            EditText txtLogUser = FindViewById<EditText>(Resource.Id.txtNewUserID);
            var spinner = FindViewById<Spinner>(Resource.Id.sAccType1);

            // Fallback values keep the ACDEVID and SIMID fields non-empty when no identifier is
            // available, so their length prefixes are never "00".
            if (string.IsNullOrEmpty(RequestDevID))
            {
                RequestDevID = "001122";
            }
            if (string.IsNullOrEmpty(SimSerial))
            {
                SimSerial = "334455";
            }

            var RequestMsg = System.DateTime.Now.ToString("yyMMddHHmmss") +
                "ACDEVID" + RequestDevID.Length.ToString("00") + RequestDevID +
                "OFICODE" + Oficode.Length.ToString("00") + Oficode +
                "SIMID" + SimSerial.Length.ToString("00") + SimSerial +
                "USERID" + txtLogUser.Text.Length.ToString("00") + txtLogUser.Text +
                "ACCOUNTNO" + EditTextAcctno.Text.Length.ToString("00") + EditTextAcctno.Text +
                "MOBILENO" + EditTextMobileNo.Text.Length.ToString("00") + EditTextMobileNo.Text +
                "ACCTTYPE" + spinner.SelectedItem.ToString().Length.ToString("00") + spinner.SelectedItem.ToString();

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                string dResponse;

                // The connectivity check runs on the background thread because the ping can block
                // for up to its timeout.
                if (!isInternetAvailable())
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        showMessage("This service requires Internet Connection");
                    });
                    // Leaves the thread without calling the hub once the message has been shown.
                    return;
                }
                else
                {
                    var dHubService = new eMobileHub.n_microehub_cloud_mobile_bridge();
                    try
                    {
                        dResponse = dHubService.mobile_banking_ofi_activate_2("0", "YOUR_SERVICE_PASSWORD", Oficode, "123456", "123456", AppVersion, RequestMsg).ToString();
                    }
                    catch (Exception ex)
                    {
                        // The failure text starts with "99", so the "88" check below takes the
                        // alert branch and shows it to the user.
                        dResponse = "99: Exception (Unable to Connect to cloud bridge)";
                    }

                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        if (dResponse.Substring(0, 2) == "88")
                        {
                            Intent myIntent = new Intent(this, typeof(VersionUpdateActivity));
                            myIntent.PutExtra("dURL", dResponse.Substring(3));
                            StartActivity(myIntent);
                        }
                        else
                        {
                            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
                            alert.SetMessage(dResponse);
                            alert.SetCancelable(false); //Block the system back button
                            alert.SetButton("OK", (s, ev) => {
                                StartMenuActivity(dResponse);
                            });
                            alert.Show();
                        }

                    });
                    return;
                }
            })).Start();

        }

        /// <summary>
        /// Sends one ping with a 32-byte buffer, a TTL of 64, the don't-fragment flag and a
        /// 3-second timeout; the reply status is not examined, so true means only that Send
        /// completed without throwing.
        /// </summary>
        private bool isInternetAvailable()
        {
            try
            {
                var ping = new System.Net.NetworkInformation.Ping();
                var myHost = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 3000;
                System.Net.NetworkInformation.PingOptions pingOptions = new System.Net.NetworkInformation.PingOptions(64, true);
                ping.Send(myHost, timeout, buffer, pingOptions);
                return true;
            }
            catch(Exception Exc)
            {
                return false;
            }

        }


        /// <summary>
        /// Modal dialog whose only button just closes it.
        /// </summary>
        private void showMessage(string msgOut)
        {
            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
            alert.SetMessage(msgOut);
            alert.SetCancelable(false); //Block the system back button
            alert.SetButton("OK", (s, ev) => {
            });
            alert.Show();
        }



        /// <summary>
        /// Get Device identification
        /// </summary>

        public string GetDeviceId(ref string SimSerial)
        {
            string deviceId;
            // On versions after Android 9 (API 28), the Android ID is used for both the device ID
            // and SimSerial; every path below overwrites the caller's SimSerial through the ref
            // parameter.
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = deviceId;
            }
            else
            {
                var telephonyManager = (Android.Telephony.TelephonyManager)GetSystemService(TelephonyService);
                // IMEI is used only when READ_PHONE_STATE is granted and the IMEI is non-null;
                // otherwise the code falls back to the Android ID, as on newer versions.
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && telephonyManager.Imei != null)
                {
                    deviceId = telephonyManager.Imei;
                    // A null SIM serial becomes "", so Length works when the message is built;
                    // SendDeviceActivationRequest2 then replaces it with its fallback.
                    SimSerial = telephonyManager.SimSerialNumber ?? "";
                }
                else
                {
                    deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = deviceId;
                }
            }

            return deviceId;
        }

        async Task TryToGetPermissions()
        {
            // Runtime permission requests exist only from API 23 (M); on earlier versions
            // permissions are granted at install, so nothing is requested.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
                return;
            }
        }

        async Task GetPermissionsAsync()
        {

            // Only ReadPhoneState is checked; if it is granted, the other permissions are not
            // requested here.
            if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted)
            {
                return;
            }


            // When a rationale is due, the request happens only if the user taps Request
            // Permissions; Cancel shows a toast and the activity stays open.
            if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadPhoneState))
            {
                //Explain to the user why we need to read the phone state
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);

                alert.SetTitle("Permissions Needed");
                alert.SetMessage("The application need the permissions to continue");

                alert.SetPositiveButton("Request Permissions", (senderAlert, args) =>
                {
                    RequestPermissions(RequiredPermissions, RequestPermissionsId);
                });

                alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show();
                });

                Dialog dialog = alert.Create();
                dialog.Show();

                return;
            }
            RequestPermissions(RequiredPermissions, RequestPermissionsId);
        }

        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Only the first result (ReadPhoneState) decides the outcome; a denial closes the
            // activity, while an empty result array, as from an interrupted request, is ignored.
            if (requestCode == RequestPermissionsId)
            {

                if (grantResults.Length > 0 && (grantResults[0] != Android.Content.PM.Permission.Granted))
                {
                    Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();
                    Finish();
                }
            }
        }
    }
}
