/*
 * Shows the login screen, pre-fills the user ID saved in the "CBSecFile1" preferences, and sends
 * the user on to newMenuActivity after either a fingerprint match or a typed password that matches
 * the saved one. OnCreate first asks for runtime permissions. It then reads the office code and
 * the GlobalVariables string from the launching intent and passes both on, with the user ID, in
 * the menu intent. Password checks and rehashing go through CoreUtils, and the version shown in
 * the title is read out of GlobalVariables with CoreUtils.GetDataIn.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using System;
using System.Text;
using System.Threading.Tasks;
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.Content;
using System.Threading;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Android.Content.PM;
using JalreTor.Models;

namespace JalreTor
{
    [Activity(Label = "Mobile Login")]
    public class MainActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>
        /// Length-prefixed settings string from the launching activity; single fields are read from
        /// it with CoreUtils.GetDataIn, and the whole string is passed unchanged to the next
        /// activity.
        /// </summary>
        private string GlobalVariables = "";
        string AppVersion = "";

        /// <summary>
        /// User ID saved at activation; when it is empty the fingerprint path below is skipped.
        /// </summary>
        private string SavedUser;
        private string Oficode;
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            

            // The await ends once the permission request or the rationale dialog has been shown,
            // not when the user answers; the answer arrives later in OnRequestPermissionsResult,
            // which may close this activity.
            await TryToGetPermissions();

            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            var coreUtils = new CoreUtils();
            this.AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

            Title = coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables) + "(V" + AppVersion + ")04/12/2023:18:41"; 

            SetContentView(Resource.Layout.login);

            ISharedPreferences prefvar;
            const string PrefName = "CBSecFile1";
            prefvar = GetSharedPreferences(PrefName, FileCreationMode.Private);
            // A missing entry comes back as an empty string, so the check below treats "never
            // saved" and "saved empty" alike.
            SavedUser = prefvar.GetString("UserID", "");

            TextView usertxt = FindViewById<EditText>(Resource.Id.etUsername);
            usertxt.Text = SavedUser;

            Button logbutton = FindViewById<Button>(Resource.Id.logbutton);
            logbutton.Click += loginbuttonclick;

            var closeImageButton = FindViewById<Button>(Resource.Id.closeButton);
            closeImageButton.Click += closeButton_click;

            // Without a saved user there is no one for a fingerprint match to log in as, so the
            // method stops before offering it. The typed login also fails in this state, because
            // the saved ID "" never equals a non-empty entry.
            if (string.IsNullOrWhiteSpace(SavedUser) == true)
            {
                string amessage = "Application has to be activated before you can login";
                Android.Widget.Toast.MakeText(this, amessage, ToastLength.Short).Show();
                return;
            }

            var fingerprintManager = FingerprintManagerCompat.From(this);

            // All four must hold: a sensor is present, the lock screen is secure, at least one
            // finger is enrolled and the fingerprint permission is granted; otherwise only the
            // password form is offered.
            if (fingerprintManager.IsHardwareDetected &&
            (GetSystemService(Service.KeyguardService) as Android.App.KeyguardManager).IsKeyguardSecure &&
            fingerprintManager.HasEnrolledFingerprints &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.UseFingerprint) == Permission.Granted)
            {

                // The plugin needs the current activity to show its prompt, so the resolver is set
                // before AuthenticateAsync is called.
                CrossFingerprint.SetCurrentActivityResolver(() => this);
                var fingerprintService = new FingerprintImplementation();
                var authconfig = new AuthenticationRequestConfiguration("Biometric", "login using biometric");

                try
                {
                    // A failed or cancelled match leaves Authenticated false and the form stays
                    // open. Any exception is swallowed and has the same result.
                    var result = await fingerprintService.AuthenticateAsync(authconfig, CancellationToken.None);
                    if (result.Authenticated)
                    {
                        // Finish comes first so the login screen leaves the back stack; the new
                        // activity still starts because Finish only schedules the close.
                        this.Finish();
                        Intent home = new Intent(this, typeof(newMenuActivity));
                        home.PutExtra("UserID", SavedUser);
                        home.PutExtra("Oficode", Oficode);
                        home.PutExtra("GlobalVariables", GlobalVariables);
                        StartActivity(home);
                    }
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Checks that both fields are filled, then compares the user ID exactly (case-sensitive)
        /// with the saved one and the password through CoreUtils.PasswordMatches. Either mismatch
        /// shows the same message.
        /// </summary>
        private void loginbuttonclick(object sender, System.EventArgs e)
        {
            EditText useredittext = this.FindViewById<EditText>(Resource.Id.etUsername);
            EditText Pass = this.FindViewById<EditText>(Resource.Id.etPassword);
            if ((useredittext.Text == null) || (useredittext.Text == ""))
            {
                Android.Widget.Toast.MakeText(this, "Invalid User ID", ToastLength.Short).Show();
                return;
            }
            if ((Pass.Text == null) || (Pass.Text == ""))
            {
                Android.Widget.Toast.MakeText(this, "Enter Valid Password", ToastLength.Short).Show();
                return;
            }
            ISharedPreferences savvar;
            const string PrefName = "CBSecFile1";
            string savedUserID = "";
            savvar = GetSharedPreferences(PrefName, FileCreationMode.Private);
            savedUserID = savvar.GetString("UserID", "");
            string savedPassword = savvar.GetString("Passwrd", "");

            if ((savedUserID != (useredittext.Text)) || !CoreUtils.PasswordMatches(savedPassword, Pass.Text))
            {
                Android.Widget.Toast.MakeText(this, "Invalid User ID or Password", ToastLength.Short).Show();
                return;
            }
            // Each successful login rehashes the password with a fresh salt and saves it, which
            // also converts a password saved as plain text into the PBKDF2 form. Commit writes
            // synchronously before the activity finishes.
            savvar.Edit().PutString("Passwrd", CoreUtils.HashPassword(Pass.Text)).Commit();


            this.Finish();

            Intent home = new Intent(this, typeof(newMenuActivity));
            home.PutExtra("UserID", useredittext.Text);
            home.PutExtra("Oficode", Oficode);
            home.PutExtra("GlobalVariables", GlobalVariables);
            Pass.Text = "";
            StartActivity(home);
        }

        private void closeButton_click(object sender, System.EventArgs e)
        {
            this.Finish();
        }



        /// <summary>
        /// Runtime permission requests exist only from Android 6.0 (M); older versions grant at
        /// install time and nothing is asked here.
        /// </summary>
        async Task TryToGetPermissions()
        {


            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
                return;
            }
        }

        async Task GetPermissionsAsync()
        {

            const int RequestPermissionsId = 0;

            // Only ReadPhoneState is checked, but when it is missing the whole RequiredPermissions
            // list is requested.
            if (CheckSelfPermission(Manifest.Permission.ReadPhoneState) != Permission.Granted)
            {
                // True after an earlier denial. The request is then made only if the user taps the
                // dialog's positive button; Cancel only shows a toast.
                if (ShouldShowRequestPermissionRationale(Manifest.Permission.ReadPhoneState))
                {
                    //When permission is denied this time, app shows message why permissions needed
                    var alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Permissions Needed");
                    alert.SetMessage("The application need the permissions to continue");
                    alert.SetPositiveButton("Request Permissions", (senderAlert, args) => {
                        RequestPermissions(RequiredPermissions, RequestPermissionsId);
                    });


                    alert.SetNegativeButton("Cancel", (senderAlert, args) => {
                        Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show();
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();


                    return;
                }

                //Finally request permissions with the list of permissions and Id
                RequestPermissions(RequiredPermissions, RequestPermissionsId);
            }
        }

        /// <summary>
        /// RequestPermissionsId must equal the code used in GetPermissionsAsync, or the results are
        /// ignored. Only grantResults[0] is read, the answer for the first requested permission,
        /// ReadPhoneState; denying it closes the login screen.
        /// </summary>
        public async override void OnRequestPermissionsResult(int requestCode,
            string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            const int RequestPermissionsId = 0;

            if (requestCode == RequestPermissionsId)
            {
                if (grantResults[0] == Permission.Granted)
                {
                    //Permission granted

                }
                else
                {
                    //Permission Denied :(
                    Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();

                    this.Finish();
                }
            }
        }
           /// <summary>
           /// Order matters: OnRequestPermissionsResult reads only the first result, so
           /// ReadPhoneState has to stay first in this list.
           /// </summary>
           private readonly string[] RequiredPermissions =
        {
                Android.Manifest.Permission.ReadPhoneState,
                Android.Manifest.Permission.CallPhone,
            Android.Manifest.Permission.Internet,
            Manifest.Permission.UseBiometric
        };
    }
  
}
