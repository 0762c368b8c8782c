/*
 * Offers a menu of account and device settings. Each button passes a fixed option number to
 * OptionClicked, which does one of three things: opens another activity with the caller's UserID,
 * Oficode and GlobalVariables; shows a confirmation; or starts PINBiometricActivity for a result.
 * OnActivityResult routes that PIN/biometric result by request code to the account number, account
 * name or debit block request. Those requests, like device deactivation, build a length-prefixed
 * message from a timestamp, a device ID and a SIM value taken from GetDeviceId. Each message is
 * sent through n_microehub_cloud_mobile_bridge on a background thread while a spinner shows, and
 * the reply is handled back on the UI thread. Oficode, GlobalVariables and AppVersion are read
 * from the launching intent in OnCreate and must be set before any option runs.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using Android.Content;
using Android.Net;
using Android.App;
using Android.Telephony;
using JalreTor.eMobileHub;
using Android.Provider;
using Xamarin.Essentials;
using Plugin.Fingerprint;
using ZXing.Net.Mobile.Android;
using Plugin.Fingerprint.Abstractions;
using Android.Telephony.Gsm;
using Android.Content.PM;

namespace JalreTor
{
    [Activity(Label = "Settings and Utilties")]
    public class newSettingsOptionsActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Oficode's length is read when every request message is built, so the launching
            // intent needs to supply this extra.
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            CoreUtils coreUtils = new CoreUtils();
            // AppVersion is looked up by key inside the GlobalVariables string and is sent with
            // every bridge request.
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

            // Set our view from the "newSettingsOptions" layout resource
            SetContentView(Resource.Layout.layout_newSettingsOptions);

            var txtActivateDevice = FindViewById<Button>(Resource.Id.ActivateDevice);
            // The numbers passed to OptionClicked do not follow the layout order: deactivation is
            // 4, account numbers 5, account names 6, password reset 7, debit limit 8 and debit
            // block 9. A new button needs an unused number and a matching case.
            txtActivateDevice.Click += delegate { OptionClicked(0); };

            var txtChangePinOption = FindViewById<Button>(Resource.Id.ChangePinOption);
            txtChangePinOption.Click += delegate { OptionClicked(1); };

            var txtChangePassword = FindViewById<Button>(Resource.Id.ChangePassword);
            txtChangePassword.Click += delegate { OptionClicked(2); };

            var txtChangeUID = FindViewById<Button>(Resource.Id.ChangeUserID);
            txtChangeUID.Click += delegate { OptionClicked(3); };

            var txtViewAccountNo = FindViewById<Button>(Resource.Id.FetchAcctNo);
            txtViewAccountNo.Click += delegate { OptionClicked(5); };

            var txtViewAccountName = FindViewById<Button>(Resource.Id.FetchAcctNames);
            txtViewAccountName.Click += delegate { OptionClicked(6); };

            var txtDeActivateDevice = FindViewById<Button>(Resource.Id.DeActivateDevice);
            txtDeActivateDevice.Click += delegate { OptionClicked(4); };

            var txtResetMyPassword = FindViewById<Button>(Resource.Id.ResetMyPwd);
            txtResetMyPassword.Click += delegate { OptionClicked(7); };

            var txtUpdateDebitLimit = FindViewById<Button>(Resource.Id.UpdateDebitLimit);
            txtUpdateDebitLimit.Click += delegate { OptionClicked(8); };

            var txtBlockDebit = FindViewById<Button>(Resource.Id.btnBlockDebit);
            txtBlockDebit.Click += delegate { OptionClicked(9); };

        }

        #region Biometric Login
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A cancelled or failed PIN/biometric screen ends here with no request sent. Otherwise
            // data carries LOGINOPTION, LOGINPIN and LOGINVALIDITY, which are passed in that order
            // to the handler matching the request code chosen in OptionClicked.
            if (resultCode != Result.Ok)
            {
                return;
            }
            switch (requestCode)
            {
                case (int)RequestCodes.FETCH_ACCTNO:
                    getAccountNos(data.GetStringExtra("LOGINOPTION"), data.GetStringExtra("LOGINPIN"), data.GetStringExtra("LOGINVALIDITY"));
                    break;

                case (int)RequestCodes.FETCH_ACCTNAME:
                    getAccountNames(data.GetStringExtra("LOGINOPTION"), data.GetStringExtra("LOGINPIN"), data.GetStringExtra("LOGINVALIDITY"));
                    break;

                case (int)RequestCodes.BLOCK_DEBIT_ON_ACCOUNT:
                    SendAccountBlockRequest(data.GetStringExtra("LOGINOPTION"), data.GetStringExtra("LOGINPIN"), data.GetStringExtra("LOGINVALIDITY"));
                    break;


            }
        }
        #endregion

        private void OptionClicked(int dOption)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            // One intent is reused by cases 5, 6 and 9. Each starts it with a different request
            // code, so OnActivityResult can tell which action to finish.
            Intent PINBiometricLogin = new Intent(this, typeof(PINBiometricActivity));

            switch (dOption)
            {

                // Cases 0 to 3 and case 8 each open a screen with the same three extras: the
                // UserID copied from this activity's own intent, Oficode and GlobalVariables.
                case 0:
                    // Requesting Device Activation
                    Intent newform = new Intent(this, typeof(RequestActivationActivity));
                    newform.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    newform.PutExtra("Oficode", Oficode);
                    newform.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(newform);
                    break;

                case 1:
                    // Change PIN Option
                    Intent dnewform = new Intent(this, typeof(ChangePINActivity));
                    dnewform.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    dnewform.PutExtra("Oficode", Oficode);
                    dnewform.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(dnewform);
                    break;

                case 2:
                    // Change Password
                    Intent pnewform = new Intent(this, typeof(ChangePasswordActivity));
                    pnewform.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    pnewform.PutExtra("Oficode", Oficode);
                    pnewform.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(pnewform);
                    break;

                case 3:
                    // Change User ID
                    Intent uidnewform = new Intent(this, typeof(ChangeUserIDActivity));
                    uidnewform.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    uidnewform.PutExtra("Oficode", Oficode);
                    uidnewform.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(uidnewform);
                    break;

                case 4:
                    // Requesting Device DeActivation
                    AlertDialog dialogx = builder.Create();
                    dialogx.SetMessage("Sure you want to deactive this device from MobileBanking Service ?");
                    dialogx.SetCancelable(false);
                    dialogx.SetButton("Yes", delegate (object o, DialogClickEventArgs args) {

                        SendDeviceDeActivationRequest();
                    });

                    // The No button has an empty handler, so pressing it only closes the dialog.
                    dialogx.SetButton2("No", delegate (object o, DialogClickEventArgs args) {
                    });
                    dialogx.Show();
                    break;

                case 5:
                    // Viewing Account No
                    StartActivityForResult(PINBiometricLogin, (int)RequestCodes.FETCH_ACCTNO);
                    break;

                case 6:
                    // Viewing Account Names   
                    StartActivityForResult(PINBiometricLogin, (int)RequestCodes.FETCH_ACCTNAME);
                    break;

                case 8:
                    // Requesting Debit Limit Update
                    Intent llnewform = new Intent(this, typeof(UpdateLimitActivity));
                    llnewform.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    llnewform.PutExtra("Oficode", Oficode);
                    llnewform.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(llnewform);
                    break;

                case 7:
                    // Resetting Password
                    Toast.MakeText(this, "Function not Activated", ToastLength.Short).Show();
                    break;


                case 9:
                    // The confirmation comes first. Only Yes opens the PIN/biometric login, and
                    // the block request itself is sent later from OnActivityResult.
                    AlertDialog aldialogy = builder.Create();
                    aldialogy.SetMessage("Sure you want to block your account(s) against Debit ?");
                    aldialogy.SetCancelable(false);
                    aldialogy.SetButton("Yes", delegate (object o, DialogClickEventArgs args) {

                        StartActivityForResult(PINBiometricLogin, (int)RequestCodes.BLOCK_DEBIT_ON_ACCOUNT);
                    });

                    aldialogy.SetButton2("No", delegate (object o, DialogClickEventArgs args) {
                    });
                    aldialogy.Show();
                    break;

            }

        }


        #region Get Device id
        //
        // Summary  : To get Device ID
        //
        public string GetDeviceId(ref string SimSerial)
        {
            // Returns the device ID and sets SimSerial through the ref parameter. Above Android 9
            // (BuildVersionCodes.P), both are the Android ID. On older versions, the IMEI and SIM
            // serial are used when the IMEI is readable; otherwise both fall back to the Android
            // ID.
            TelephonyManager mTelephonyMgr;
            string strDeviceID;
            mTelephonyMgr = (TelephonyManager)GetSystemService(Context.TelephonyService);

            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                strDeviceID = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = strDeviceID;
            }
            else
            {
                // CheckSelfPermission only checks and never requests READ_PHONE_STATE, so without
                // an earlier grant the Android ID branch runs.
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && mTelephonyMgr.Imei != null)
                {
                    strDeviceID = mTelephonyMgr.Imei;
                    // The ?? "" keeps SimSerial non-null, because its Length is read when every
                    // request message is built.
                    SimSerial = mTelephonyMgr.SimSerialNumber ?? "";
                }
                else
                {
                    strDeviceID = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = strDeviceID;
                }
            }

            return strDeviceID;

        }
        #endregion

        #region Requesting Device DeActivation
        //
        // Summary: Device DeActivation Request
        //
        private void SendDeviceDeActivationRequest()
        {
            ProgressDialog progres;
            // The spinner cannot be cancelled, so the user stays on it until the background thread
            // dismisses it.
            progres = new ProgressDialog(this);
            progres.SetMessage("Contacting Host please wait.");
            progres.SetCancelable(false);
            progres.SetProgressStyle(ProgressDialogStyle.Spinner);
            progres.Show();

            string dResponse;
            string SimSerial = "";
            string strDeviceID = GetDeviceId(ref SimSerial);

            // After a 12-digit yyMMddHHmmss timestamp, each field is a tag, a two-digit length and
            // then the value; a user ID of "abc" becomes "USERID03abc". ToString("00") pads
            // lengths under 10 to two digits and writes longer lengths in full, so 120 gives
            // "120". The first tag is different for each request type.
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "DDDEVID" + strDeviceID.Length.ToString("00") + strDeviceID + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID");
           

            // The bridge call runs on its own thread so the UI thread is not blocked. dResponse is
            // assigned there and read inside RunOnUiThread, because dialogs and activities may
            // only be touched on the UI thread.
            new System.Threading.Thread(() =>
            {
                // A new bridge client is created for each request; none is shared between calls.
                n_microehub_cloud_mobile_bridge nMicroehub = new n_microehub_cloud_mobile_bridge();
                try
                {
                    // Send Request
                    dResponse = nMicroehub.mobile_bridge_banking_v2(
                        "0",
                        "<SERVICE_PASSWORD>",
                        "0999",
                        AppVersion,
                        RequestMsg
                        ).ToString();

                }
                catch (System.Exception)
                {
                    // Any exception is turned into a "99:" message, so the UI step always has a
                    // string to show.
                    dResponse = "99: Exception (Unable to Connect to cloud bridge)";
                }

                RunOnUiThread(() =>
                {
                    progres.Dismiss();
                    // A reply starting with "88" opens VersionUpdateActivity with everything from
                    // index 3 onward as dURL, skipping the two code characters and the one after
                    // them; "88:xyz" gives "xyz". Any other reply is shown word for word in a
                    // dialog.
                    if (dResponse.Substring(0, 2) == "88")
                    {
                        Intent newform = new Intent(this, typeof(VersionUpdateActivity));
                        newform.PutExtra("dURL", dResponse.Substring(3));
                        StartActivity(newform);
                    }
                    else
                    {
                        AlertDialog alert = new AlertDialog.Builder(this).Create();
                        alert.SetMessage(dResponse);
                        alert.SetCancelable(false);
                        // The OK button has an empty handler, so pressing it only closes the
                        // alert.
                        alert.SetButton("OK", delegate (object o, DialogClickEventArgs args) {                         
                        });
                        alert.Show();
                    }
                 
                });
            }).Start();

        }
        #endregion

        // Fetch Account #
        public void getAccountNos(string loginOption, string lpin, string loginValidity)
        {
            // A biometric login reported as invalid stops here without any message. PIN logins go
            // on and send the entered value as SECPARM.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE") return;

            string SimSerial = "";
            string strDeviceID = GetDeviceId(ref SimSerial);

            // Uses the deactivation layout plus LOGINOPTION and SECPARM fields, with the PIN from
            // PINBiometricActivity carried in SECPARM.
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "MYDEVID" + strDeviceID.Length.ToString("00") + strDeviceID + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "SECPARM" + lpin.Length.ToString("00") + lpin;
            string dResponse;

            ProgressDialog progres;
            progres = new ProgressDialog(this);
            progres.SetMessage("Contacting Host please wait.");
            progres.SetCancelable(false);
            progres.SetProgressStyle(ProgressDialogStyle.Spinner);
            // The spinner appears only after the device ID and message are ready, just before the
            // thread starts.
            progres.Show();

            new System.Threading.Thread(() =>
            {

            n_microehub_cloud_mobile_bridge nMicroehub = new n_microehub_cloud_mobile_bridge();
            try
            {
                // Request For Account No
                // Send Request
                dResponse = nMicroehub.mobile_bridge_banking_v2(
                    "0",
                    "<SERVICE_PASSWORD>",
                    "0999",
                    AppVersion,
                    RequestMsg
                ).ToString();

            }
            catch (System.Exception)
            {
                dResponse = "99: Exception (Unable to Connect to cloud bridge)";
            }

                // The spinner is closed first, so it never stays on top of the reply dialog or the
                // update screen.
                RunOnUiThread(() =>{

                  progres.Dismiss();

                  if (dResponse.Substring(0, 2) == "88")
                  {
                      Intent newform = new Intent(this, typeof(VersionUpdateActivity));
                      newform.PutExtra("dURL", dResponse.Substring(3));
                      StartActivity(newform);
                  }
                  else
                  {
                      AlertDialog dialog = new AlertDialog.Builder(this).Create();
                      dialog.SetMessage(dResponse);
                      dialog.SetCancelable(false);
                      dialog.SetButton("OK", delegate (object o, DialogClickEventArgs args) {
                      });
                      dialog.Show();
                  }

              });

            }).Start();

        }


        // Fetch Account Name for #
        public void getAccountNames(string loginOption, string lpin, string loginValidity)
        {
            // Uses the same guard, message layout and reply handling as getAccountNos; only the
            // first tag differs. A change to the format or to the "88" handling has to be made in
            // every copy of this pattern.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE") return;

            string RequestMsg;
            string dResponse;

            string SimSerial = "";
            string strDeviceID = GetDeviceId(ref SimSerial);

            // As in the other requests, Intent.GetStringExtra("UserID") is read twice, once for
            // its length and once for its value.
            RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "ATDEVID" + strDeviceID.Length.ToString("00") + strDeviceID + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "SECPARM" + lpin.Length.ToString("00") + lpin;

            ProgressDialog progres;
            progres = new ProgressDialog(this);
            progres.SetMessage("Contacting Host please wait.");
            progres.SetCancelable(false);
            progres.SetProgressStyle(ProgressDialogStyle.Spinner);
            progres.Show();

            new System.Threading.Thread(() =>
            {

               // The bridge is called with the same fixed first three arguments as in every other
               // request; only RequestMsg changes.
               n_microehub_cloud_mobile_bridge nMicroehub = new n_microehub_cloud_mobile_bridge();
               try
               {
                  // Request For Account Names
                  // Send Request
                  dResponse = nMicroehub.mobile_bridge_banking_v2(
                      "0",
                      "<SERVICE_PASSWORD>",
                      "0999",
                      AppVersion,
                      RequestMsg
                  ).ToString();

               }
               catch (System.Exception)
               {
                  dResponse = "99: Exception (Unable to Connect to cloud bridge)";
               }

               RunOnUiThread(() =>
               {

                  progres.Dismiss();

                  if (dResponse.Substring(0, 2) == "88")
                  {
                      Intent newform = new Intent(this, typeof(VersionUpdateActivity));
                      newform.PutExtra("dURL", dResponse.Substring(3));
                      StartActivity(newform);
                  }
                  else
                  {
                      AlertDialog dialog = new AlertDialog.Builder(this).Create();
                      dialog.SetMessage(dResponse);
                      dialog.SetCancelable(false);
                      dialog.SetButton("OK", delegate (object o, DialogClickEventArgs args) {
                      });
                      dialog.Show();
                  }
               });

            }).Start();
        }

        #region Send Account Blocking Request
        private void SendAccountBlockRequest(string loginOption, string lpin, string loginValidity)
        {
            // A biometric login marked invalid sends no block request, even though the user
            // confirmed Yes earlier.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE") return;

            ProgressDialog progres;
            progres = new ProgressDialog(this);
            progres.SetMessage("Contacting Host please wait.");
            progres.SetCancelable(false);
            progres.SetProgressStyle(ProgressDialogStyle.Spinner);
            progres.Show();

            string dResponse;
            string SimSerial = "";
            string strDeviceID = GetDeviceId(ref SimSerial);

            // Carries the same fields as the account queries under its own first tag, so the host
            // can tell this block request apart.
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "BDDEVID" + strDeviceID.Length.ToString("00") + strDeviceID + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "SECPARM" + lpin.Length.ToString("00") + lpin;

            new System.Threading.Thread(() =>
            {
               n_microehub_cloud_mobile_bridge nMicroehub = new n_microehub_cloud_mobile_bridge();
               try
               {
                  // Request For Debit Block
                  // Send Request
                  dResponse = nMicroehub.mobile_bridge_banking_v2(
                       "0",
                       "<SERVICE_PASSWORD>",
                       "0999",
                       AppVersion,
                       RequestMsg
                   ).ToString();

               }
               catch (System.Exception)
               {
                  dResponse = "99: Exception (Unable to Connect to cloud bridge)";
               }

               RunOnUiThread(() =>{

                  progres.Dismiss();
                  // Unlike the other requests, this reply is always shown in a dialog; an "88"
                  // reply does not open VersionUpdateActivity.
                  AlertDialog dialog = new AlertDialog.Builder(this).Create();
                  dialog.SetMessage(dResponse);
                  dialog.SetCancelable(false);
                  dialog.SetButton("OK", delegate(object o, DialogClickEventArgs args) {
                  });
                  dialog.Show();
              });

            }).Start();
        }

        #endregion

        // Parameter Variables
        private string Oficode;
        /// <summary>
        /// Empty until OnCreate copies the values from the intent. AppVersion is also read on the
        /// background request threads.
        /// </summary>
        private string GlobalVariables = "";
        private string AppVersion = "";

    }

}
