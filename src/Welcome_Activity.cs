/*
 * Launch screen of the app. It requests phone-related permissions, reads a device and SIM
 * identifier, and packs the office code, the identifiers, the display name, the support number and
 * the app version into the tagged GlobalVariables string. That string and the office code go as
 * intent extras to each screen its buttons open. It also places a direct call to the support
 * number once CALL_PHONE is granted, and asks for confirmation on Back before sending the user to
 * the home screen. Permission answers arrive in OnRequestPermissionsResult, which tells the
 * call-support request (code 0) apart from the startup request (code 1).
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;

namespace JalreTor
{
    [Activity(Label = "RendaDor Mobile", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class Welcome_Activity : Activity
    {
        /// <summary>
        /// These values identify the office and the app to the other screens, and appVersion is
        /// what those screens later send as AppVersion.
        /// </summary>
        string Oficode = "0190";
        string ofiname = "RendaDor Mobile";
        string mobile = "+2348000000000";
        string appVersion = "006";
        string GlobalVariables = "";
        CoreUtils coreUtils = new CoreUtils();
        /// <summary>
        /// These are requested together at startup, and the result handler looks only at the first
        /// entry, CALL_PHONE, when deciding whether to close.
        /// </summary>
        readonly string[] RequiredPermissions =
        {
            Android.Manifest.Permission.CallPhone,
            Android.Manifest.Permission.Internet,
            Android.Manifest.Permission.ReadPhoneState,
            Android.Manifest.Permission.CaptureAudioOutput
        };
        const int RequestPermissionsId = 1;

        /// <summary>
        /// OnCreate is async void so the permission work can be awaited. That work only posts a
        /// request or a dialog and returns, so the code below runs before the user answers. On API
        /// 28 or lower, GetDeviceId can therefore take its Android ID path on a first launch.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            await TryToGetPermissions();
            base.Title = ofiname;

            string SimSerial = ""; string DeviceID = GetDeviceId(ref SimSerial);
            // The first call starts the string and each later call appends to it, so the string
            // holds one tagged entry per key in this order.
            GlobalVariables = coreUtils.PutDataInString("OFICODE", Oficode);
            GlobalVariables = GlobalVariables + coreUtils.PutDataInString("DEVICEID", DeviceID);
            GlobalVariables = GlobalVariables + coreUtils.PutDataInString("SIMID", SimSerial);
            GlobalVariables = GlobalVariables + coreUtils.PutDataInString("SOLUTIONNAME", ofiname);
            GlobalVariables = GlobalVariables + coreUtils.PutDataInString("OFIMOBILE", mobile);
            GlobalVariables = GlobalVariables + coreUtils.PutDataInString("APPVERSION", appVersion);

            SetContentView(Resource.Layout.welcome_main);

            Button btnproceed = FindViewById<Button>(Resource.Id.btnproceed);
            Button btnrequestActivation = FindViewById<Button>(Resource.Id.btnrequestActivation);
            Button btncallSupport = FindViewById<Button>(Resource.Id.btncallSupport);
            Button btnaboutUs = FindViewById<Button>(Resource.Id.btnaboutUs);
            btnproceed.Click += btnproceed_clicked;
            btnrequestActivation.Click += btnrequestActivation_click;
            btncallSupport.Click += btncallSupport_click;
            btnaboutUs.Click += btnaboutUs_click;

            TextView textSolution = FindViewById<TextView>(Resource.Id.Solutiontitle);
            textSolution.Text = ofiname;
        }

        private void btnproceed_clicked(object sender, EventArgs e)
        {
            // Each onward screen gets the same two extras that were built in OnCreate.
            Intent mintent = new Intent(this, typeof(MainActivity));
            mintent.PutExtra("Oficode", this.Oficode);
            mintent.PutExtra("GlobalVariables", this.GlobalVariables);
            this.StartActivity(mintent);
        }

        private void btnrequestActivation_click(object sender, EventArgs e)
        {
            Intent mintent = new Intent(this, typeof(UserSetupActivity));
            mintent.PutExtra("Oficode", this.Oficode);
            mintent.PutExtra("GlobalVariables", this.GlobalVariables);
            this.StartActivity(mintent);
        }

        private void btncallSupport_click(object sender, EventArgs e)
        {
            // Runtime permission checks exist only from API 23, and below that the call is placed
            // directly.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                // Code 0 sends the answer to the call branch of OnRequestPermissionsResult, which
                // dials when the permission is granted.
                int RequestId = 0;
                if (CheckSelfPermission(Android.Manifest.Permission.CallPhone) == Permission.Granted)
                {
                    callCustomerCare();
                    return;
                }
                else if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.CallPhone))
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Permissions Needed");
                    alert.SetMessage("The application need the permissions to continue");

                    alert.SetPositiveButton("Request Permissions", (senderAlert, args) =>
                    {
                        RequestPermissions(new String[] { Android.Manifest.Permission.CallPhone }, RequestId);
                    });

                    alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                    {
                        Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show();
                    });

                    Android.App.Dialog dialog = alert.Create();
                    dialog.Show();

                    return;
                }
            }
            else
            {
                callCustomerCare();
            }
        }

        private void callCustomerCare()
        {
            // ACTION_CALL dials at once rather than opening the dialer, which is why CALL_PHONE is
            // checked first.
            var callUri = Android.Net.Uri.Parse(string.Format("tel:{0}", mobile));
            var callIntent = new Intent(Intent.ActionCall, callUri);
            callIntent.PutExtra("Oficode", this.Oficode);
            callIntent.PutExtra("GlobalVariables", this.GlobalVariables);
            this.StartActivity(callIntent);
        }

        private void btnaboutUs_click(object sender, EventArgs e)
        {
            Intent mintent = new Intent(this, typeof(AboutUsActivity));
            mintent.PutExtra("Oficode", this.Oficode);
            mintent.PutExtra("GlobalVariables", this.GlobalVariables);
            this.StartActivity(mintent);
        }

        void TerminateActivities()
        {
            // Starting the home activity as a new task puts the app in the background, and Finish
            // then closes this launcher screen.
            Intent intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }


        private void DoNothingHere()
        {
            //do nothing here
        }

        /// <summary>
        /// Back always asks first, and the dialog cannot be cancelled, so only Yes leaves.
        /// </summary>
        public override void OnBackPressed()
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetCancelable(false);
            alert.SetTitle("Sure you want to close this app ?");
            alert.SetPositiveButton("Yes", (object o, DialogClickEventArgs args) =>
            {
                TerminateActivities();
            });
            alert.SetNegativeButton("No", (object o, DialogClickEventArgs args) =>
            {
                DoNothingHere();
            });
            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        public string GetDeviceId(ref string SimSerial)
        {
            // This makes the same choice as UpdateLimitActivity.GetDeviceId. Above API 28 the
            // Android ID fills both outputs. Otherwise the IMEI and SIM serial are used when
            // READ_PHONE_STATE is granted and an IMEI exists, and the Android ID is the fallback.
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
        private async System.Threading.Tasks.Task TryToGetPermissions()
        {
            // Runtime requests apply only from API 23, so older versions go straight on.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
            }
        }

        /// <summary>
        /// No branch waits for the user's answer: each one returns as soon as a request or a dialog
        /// has been issued.
        /// </summary>
        private async System.Threading.Tasks.Task GetPermissionsAsync()
        {
            // Only READ_PHONE_STATE decides whether to ask, so when it is already held, nothing
            // else in the list is requested here.
            if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Permission.Granted)
            {
                return;
            }
            else if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadPhoneState))
            {
                // When Android indicates a rationale should be shown, the whole list is requested
                // only if the user taps Request Permissions, and Cancel leaves permissions
                // unchanged.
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

                Android.App.Dialog dialog = alert.Create();
                dialog.Show();

                return;
            }

            // On this path no rationale is needed, so the whole list is requested directly.
            RequestPermissions(RequiredPermissions, RequestPermissionsId);

        }

        /// <summary>
        /// Both branches read only grantResults[0]. For code 0 that is CALL_PHONE from the call
        /// button, and for code 1 it is also CALL_PHONE, the first entry of RequiredPermissions.
        /// </summary>
        public async override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            switch (requestCode)
            {
                case 0:
                    {
                        if (grantResults[0] == Permission.Granted)
                        {
                            callCustomerCare();

                        }
                        else
                        {
                            Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();
                        }
                        break;
                    }
                case RequestPermissionsId:
                    {
                        if (grantResults[0] != Permission.Granted)
                        {
                            Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();
                            // Declining that first startup permission closes the launcher screen.
                            Finish();
                        }
                        break;
                    }
            }
        }

    }
}
