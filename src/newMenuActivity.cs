/*
 * Shows a menu of nine buttons that either open another activity or start one of three account
 * requests. Screen-opening buttons pass along the user ID, office code and global settings string
 * taken from the launching intent. Account buttons first ask for an account type, then open
 * PINBiometricActivity for a result. When that result returns Ok, OnActivityResult uses the
 * request code (0, 1 or 7) and the account type stored in a field to pick a request builder. Each
 * builder writes a length-prefixed text message, sends it to the bridge service on a worker thread
 * (or by SMS for the transaction enquiry when preferences say so), and handles the reply back on
 * the UI thread.
 */
using Android.App;
using Android.Net;
using Android.OS;
using Android.Widget;
using System;
using System.Threading;
using Android.Provider;
using Android.Telephony;
using System.Net.NetworkInformation;
using JalreTor.eMobileHub;
using Android.Content;

namespace JalreTor
{
    /// <summary>
    /// Expects the launching intent to carry Oficode, GlobalVariables and UserID extras; UserID is
    /// not kept in a field but read from the intent again each time it is needed.
    /// </summary>
    [Activity(Label = "Mobile - Menu")]
    public class newMenuActivity : Activity
    {

        //region Variables

        string Oficode;
        /// <summary>
        /// Whole settings string from the intent; it is forwarded unchanged to every screen this
        /// menu opens and searched once in OnCreate for the app version.
        /// </summary>
        private string GlobalVariables = "";
        /// <summary>
        /// Sent with every bridge call; filled in OnCreate from the APPVERSION entry of
        /// GlobalVariables.
        /// </summary>
        private string AppVersion = "";
        /// <summary>
        /// Set by an account-type dialog just before the PIN screen opens and read back in
        /// OnActivityResult, because the result intent does not carry it; if several dialogs are
        /// answered, the latest choice wins.
        /// </summary>
        private string AccountType;
        //endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Every request builder reads Oficode.Length, so the launching intent must provide
            // this extra.
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

            //----------------------INITIAL STATUS CHECK-------------------------

            var progress = ProgressDialog.Show(this, "Please wait...", "Initializing....", false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            // The ping can block for up to its 3000 ms timeout, so it runs off the UI thread; the
            // layout setup below continues at once without waiting for the result.
            new Thread(() =>
            {
                //Check Internet Connectivity
                if (!isInternetAvailable())
                {
                    // Dialogs may only be shown from the UI thread, so the failure message is
                    // posted back to it.
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        showMessage("This service requires Internet Connection");
                    });

                    return; //end of thread. Returns back to runonUIThread
                }

                progress.Dismiss();
                return;//end of first thread
            }).Start();

            //---------------------------------------------------------

            //-------------------SET INTERFACE----------------------------
            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.layout_newMenu);

            // Each button passes a fixed index to OptionClicked; for the three account-type
            // options (0, 1 and 7), the send methods reuse the same number as the request code
            // that OnActivityResult matches.
            FindViewById<Button>(Resource.Id.btnEnquiry).Click += (o, e) => { OptionClicked(0); };
            FindViewById<Button>(Resource.Id.btnTransEnq).Click += (o, e) => { OptionClicked(1); };
            FindViewById<Button>(Resource.Id.btnFWT).Click += (o, e) => { OptionClicked(2); };
            FindViewById<Button>(Resource.Id.btnFIT).Click += (o, e) => { OptionClicked(3); };
            FindViewById<Button>(Resource.Id.btnAIRTime).Click += (o, e) => { OptionClicked(4); };
            FindViewById<Button>(Resource.Id.btnPAYTax).Click += (o, e) => { OptionClicked(5); };
            FindViewById<Button>(Resource.Id.btnSETTINGS).Click += (o, e) => { OptionClicked(6); };

            FindViewById<Button>(Resource.Id.btnVTUWithCard).Click += (o, e) => { OptionClicked(7); };
            FindViewById<Button>(Resource.Id.btnNFCCheckOut).Click += (o, e) => { OptionClicked(8); };
        }

        //---------------------OPTION BUTTONS------------------------

        private void OptionClicked(int dOption) {
            // Indexes 0, 1 and 7 open a three-choice account-type dialog; the other indexes start
            // a screen directly with the same three extras, and an index outside 0 to 8 does
            // nothing.
            switch (dOption) {
                case 0:
                    AlertDialog alertDialog0 = new AlertDialog.Builder(this).Create();
                    alertDialog0.SetMessage("Select Account type");
                    alertDialog0.SetCancelable(true);
                    // Loan, Savings and Current go to the positive, negative and neutral buttons;
                    // the button label itself becomes the account type text sent to the host.
                    alertDialog0.SetButton("Loan", (o, args) =>
                    {
                        sendDBalanceRequest("Loan");
                    });
                    alertDialog0.SetButton2("Savings", (o, args) =>
                    {
                        sendDBalanceRequest("Savings");
                    });
                    alertDialog0.SetButton3("Current", (o, args) =>
                    {
                        sendDBalanceRequest("Current");
                    });
                    // Show returns at once and the chosen handler runs later on the UI thread;
                    // because the dialog is cancelable, closing it by back or an outside touch
                    // sends nothing.
                    alertDialog0.Show();
                    break;
                case 1:
                    AlertDialog alertDialog1 = new AlertDialog.Builder(this).Create();
                    alertDialog1.SetMessage("Select Account type");
                    alertDialog1.SetCancelable(true);
                    alertDialog1.SetButton("Loan", (o, args) =>
                    {
                        transactionEnquiryRequest("Loan");
                    });
                    alertDialog1.SetButton2("Savings", (o, args) =>
                    {
                        transactionEnquiryRequest("Savings");
                    });
                    alertDialog1.SetButton3("Current", (o, args) =>
                    {
                        transactionEnquiryRequest("Current");
                    });
                    alertDialog1.Show();
                    break;
                case 2:
                    // UserID is copied straight from this activity's own launching intent.
                    var intent2 = new Intent(this, typeof(FTwithinMFBActivity));
                    intent2.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent2.PutExtra("Oficode", Oficode);
                    intent2.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent2);
                    break;
                case 3:
                    var intent3 = new Intent(this, typeof(FTInterbankActivity));
                    intent3.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent3.PutExtra("Oficode", Oficode);
                    intent3.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent3);
                    break;
                case 4:
                    var intent4 = new Intent(this, typeof(AirtimeTopUpActivity));
                    intent4.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent4.PutExtra("Oficode", Oficode);
                    intent4.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent4);
                    break;
                case 5:
                    var intent5 = new Intent(this, typeof(PaymentListItems));
                    intent5.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent5.PutExtra("Oficode", Oficode);
                    intent5.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent5);
                    break;
                case 6:
                    var intent6= new Intent(this, typeof(newSettingsOptionsActivity));
                    intent6.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent6.PutExtra("Oficode", Oficode);
                    intent6.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent6);
                    break;
                case 7:
                    AlertDialog alertDialog7 = new AlertDialog.Builder(this).Create();
                    alertDialog7.SetMessage("Select Account type");
                    alertDialog7.SetCancelable(true);
                    alertDialog7.SetButton("Loan", (o, args) =>
                    {
                        sendAccountInfoRequest("Loan");
                    });
                    alertDialog7.SetButton2("Savings", (o, args) =>
                    {
                        sendAccountInfoRequest("Savings");
                    });
                    alertDialog7.SetButton3("Current", (o, args) =>
                    {
                        sendAccountInfoRequest("Current");
                    });
                    alertDialog7.Show();
                    break;
                case 8:
                    var intent8 = new Intent(this, typeof(NQRServices));
                    intent8.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                    intent8.PutExtra("Oficode", Oficode);
                    intent8.PutExtra("GlobalVariables", GlobalVariables);
                    StartActivity(intent8);
                    break;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled or failed PIN/biometric screen ends the flow here, with no message and
            // no request.
            if (resultCode != Result.Ok)
            {
                return;
            }
            // The builders call Length on loginOption and the PIN, so an Ok result must carry both
            // of these extras.
            string loginOption = data.GetStringExtra("LOGINOPTION");
            string loginPIN = data.GetStringExtra("LOGINPIN");
            string loginValidity = data.GetStringExtra("LOGINVALIDITY");
            // Codes match those given to StartActivityForResult: 0 is balance, 1 is the
            // transaction enquiry and 7 is account information; any other code is ignored.
            switch(requestCode){
                case 0:
                    RequestBalance(loginOption, loginValidity, loginPIN, AccountType);
                    break;
                case 1:
                    Request5Transactions(loginOption, loginValidity, loginPIN, AccountType);
                    break;
                case 7:
                    RequestAccountInformation(loginOption, loginValidity, loginPIN, AccountType);
                    break;
            }
        }

        public void SendTransaction()
        {
        }

        /// <summary>
        /// Stores the choice for OnActivityResult, then asks the PIN/biometric screen for a result
        /// under request code 0.
        /// </summary>
        private void sendDBalanceRequest(string AcctType)
        {
            AccountType = AcctType;
            var intent0 = new Intent(this, typeof(PINBiometricActivity));
            StartActivityForResult(intent0, 0);
        }

        /// <summary>
        /// Same pattern as the balance request, but with request code 7, which leads to
        /// RequestAccountInformation.
        /// </summary>
        private void sendAccountInfoRequest(string AcctType)
        {
            AccountType = AcctType;
            var intent0 = new Intent(this, typeof(PINBiometricActivity));
            StartActivityForResult(intent0, 7);
        }

        public void RequestAccountInformation(string loginOption, string loginValidity, string lpin, string AcctType)
        {

            string SimSerial = "";

            // An unvalidated biometric login stops silently; a PIN login goes ahead whatever
            // loginValidity holds.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }

            // GetDeviceId fills SimSerial through ref, so it must run before the message is built.
            string DeviceID = GetDeviceId(ref SimSerial);
            // The message starts with a twelve-digit timestamp and a two-letter operation tag (AI
            // here, BR for balance, L5 for transactions) joined to the first field name. Each
            // field follows as NAME, then a two-digit length, then the value. For example, Oficode
            // "0123" gives OFICODE040123 and AcctType "Loan" gives ACCTTYPE04Loan; SECPARM comes
            // last.
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "AIDEVID" + DeviceID.Length.ToString("00") + DeviceID +
                                                  "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") +
                                                  Intent.GetStringExtra("UserID") + "ACCTTYPE" + AcctType.Length.ToString("00") + AcctType + "SECPARM" + lpin.Length.ToString("00") + lpin;

            // Not cancelable, so the wait stays on screen until the worker thread posts back and
            // dismisses it.
            var progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            new Thread(() =>
            {
                string dResponse;
                n_microehub_cloud_mobile_bridge service = new n_microehub_cloud_mobile_bridge();
                try
                {
                    // All three operations share this one bridge call; only the contents of
                    // RequestMsg tell the host which operation is meant.
                    dResponse = service.mobile_bridge_banking_v2("0", "SERVICE_PASSWORD", "0999", AppVersion, RequestMsg).ToString();
                }
                catch (Exception e)
                {
                    // Any failure becomes a reply starting with code 99, so the UI code below
                    // handles it like a host error and shows it in a dialog.
                    dResponse = "99: Exception (Unable to Connect to cloud bridge)";
                }

                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    // Replies begin with a two-character status code and one separator character,
                    // and Substring(3) below drops those three. A reply of three characters or
                    // fewer has no payload and only raises a toast.
                    if (dResponse.Length > 3)
                    {

                        //-----------CHECK FOR APP UPDATE---------------
                        if (dResponse.Substring(0, 2) == "88")
                        {
                            // Code 88 asks for an app update; the rest of the reply after the
                            // three-character prefix is passed on as dURL.
                            Intent intentUpdate = new Intent(this, typeof(VersionUpdateActivity));
                            intentUpdate.PutExtra("dURL", dResponse.Substring(3));
                            StartActivity(intentUpdate);
                        }


                        // Code 00 means success: the payload after the prefix goes to the account
                        // view under XMLTable, together with the usual three extras.
                        if (dResponse.Substring(0, 2) == "00")
                        {
                            string dStatement = dResponse.Substring(3);
                            var goStatement = new Intent(this, typeof(AccountInfo));
                            goStatement.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                            goStatement.PutExtra("XMLTable", dStatement);
                            goStatement.PutExtra("Oficode", Oficode);
                            goStatement.PutExtra("GlobalVariables", GlobalVariables);
                            StartActivity(goStatement);
                        }

                        // Any other code, including the 99 made from a caught exception, is shown
                        // word for word with its code.
                        if ((dResponse.Substring(0, 2) != "00") && (dResponse.Substring(0, 2) != "88"))
                        {
                            AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                            alertDialog.SetMessage(dResponse);
                            alertDialog.SetCancelable(false);
                            alertDialog.SetButton("OK", (bo, args) =>
                            {
                            });
                            alertDialog.Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Unable to retrieve Account Information", ToastLength.Short).Show();
                    }

                });//  end of runOnUIThread 
            }).Start();
        }

        /// <summary>
        /// Builds a BR-tagged message the same way as RequestAccountInformation, but its reply
        /// handling has only two branches. Code 88 opens the update screen, and everything else,
        /// success included, is shown as text in a dialog, so the host's reply text is what the
        /// user sees.
        /// </summary>
        public void RequestBalance(string loginOption, string loginValidity, string lpin, string AcctType)
        {
            string SimSerial = "";

            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }

            string DeviceID = GetDeviceId(ref SimSerial);
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "BRDEVID" + DeviceID.Length.ToString("00") + DeviceID +
                                                  "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") +
                                                  Intent.GetStringExtra("UserID") + "ACCTTYPE" + AcctType.Length.ToString("00") + AcctType + "SECPARM" + lpin.Length.ToString("00") + lpin;

            var progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            new Thread(() =>
            {
                string dResponse;
                n_microehub_cloud_mobile_bridge service = new n_microehub_cloud_mobile_bridge();
                try
                {
                    dResponse = service.mobile_bridge_banking_v2("0", "SERVICE_PASSWORD", "0999", AppVersion, RequestMsg).ToString();
                }
                catch (Exception e)
                {
                    dResponse = "99: Exception (Unable to Connect to cloud bridge)";
                }

                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    // The length check guards Substring(0, 2); for a reply of exactly three
                    // characters, Substring(3) yields an empty URL rather than throwing.
                    if (dResponse.Length > 2 && dResponse.Substring(0, 2) == "88")
                    {
                        Intent intentUpdate = new Intent(this, typeof(VersionUpdateActivity));
                        intentUpdate.PutExtra("dURL", dResponse.Substring(3));
                        StartActivity(intentUpdate);
                    }
                    else
                    {
                        AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                        alertDialog.SetMessage(dResponse);
                        alertDialog.SetCancelable(false);
                        alertDialog.SetButton("OK", (bo, args) =>
                        {
                        });
                        alertDialog.Show();
                    }

                });//  end of runOnUIThread 
            }).Start();
        }

        /// <summary>
        /// Request code 1 sends the PIN result on to Request5Transactions.
        /// </summary>
        private void transactionEnquiryRequest(string AcctType)
        {
            AccountType = AcctType;
            var intent1 = new Intent(this, typeof(PINBiometricActivity));
            StartActivityForResult(intent1, 1);
        }

        /// <summary>
        /// Unlike the other two builders, this one can also send by SMS, chosen by preferences
        /// stored under CBSecFile.
        /// </summary>
        public void Request5Transactions(string loginOption, string loginValidity, string lpin, string AcctType)
        {
            string SimSerial = "";

            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }

            string DeviceID = GetDeviceId(ref SimSerial);
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "L5DEVID" + DeviceID.Length.ToString("00") + DeviceID +
                                                  "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") +
                                                  Intent.GetStringExtra("UserID") + "ACCTTYPE" + AcctType.Length.ToString("00") + AcctType + "SECPARM" + lpin.Length.ToString("00") + lpin;

            // TransmissionMode defaults to GPRS, so only a stored value of exactly SMS takes the
            // SMS branch; ServiceNo falls back to its default when none is stored.
            ISharedPreferences Pref = GetSharedPreferences("CBSecFile", FileCreationMode.Private);
            string dServiceNo = Pref.GetString("ServiceNo", "+2340000000000");
            string dTransmissionMode = Pref.GetString("TransmissionMode", "GPRS");

            if (dTransmissionMode == "SMS") //Send the message via SMS
            {
                // The SMS carries the same RequestMsg text; no reply is awaited here, and the
                // toast only reports that sending was attempted.
                SmsManager.Default.SendTextMessage(dServiceNo, null, RequestMsg, null, null); //Send Message to service line
                Toast.MakeText(this, "Your request for balance has been sent! . Check shortly for response", ToastLength.Short).Show(); //Do Nothing far if SMS Notification is selected.
            }
            else // Send Message via GPRS
            {
                // From here on, the GPRS branch behaves just like RequestBalance.
                var progress = new ProgressDialog(this);
                progress.SetMessage("Contacting Host please wait.");
                progress.SetCancelable(false);
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                new Thread(() =>
                {
                    string dResponse;
                    n_microehub_cloud_mobile_bridge service = new n_microehub_cloud_mobile_bridge();
                    try
                    {
                        dResponse = service.mobile_bridge_banking_v2("0", "SERVICE_PASSWORD", "0999", AppVersion, RequestMsg).ToString();
                    }
                    catch (Exception e)
                    {
                        dResponse = "99: Exception (Unable to Connect to cloud bridge)";
                    }

                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        // A reply shorter than three characters skips the 88 test and is shown as
                        // it is.
                        if (dResponse.Length > 2 && dResponse.Substring(0, 2) == "88")
                        {
                            Intent intentUpdate = new Intent(this, typeof(VersionUpdateActivity));
                            intentUpdate.PutExtra("dURL", dResponse.Substring(3));
                            StartActivity(intentUpdate);
                        }
                        else
                        {
                            AlertDialog alertDialog = new AlertDialog.Builder(this).Create();
                            alertDialog.SetMessage(dResponse);
                            alertDialog.SetCancelable(false);
                            alertDialog.SetButton("OK", (bo, args) =>
                            {
                            });
                            alertDialog.Show();
                        }

                    });//  end of runOnUIThread 
                }).Start();
            }
        }

        //---------------------- DO EXIT -------------------
        void TerminateActivities()
        {

            // Opens the home screen in a new task and then finishes only this activity.
            Intent intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.NewTask);
            StartActivity(intent);

            Finish();
        }



        private void DoNothingHere() { }

        private bool isInternetAvailable()
        {
            try
            {
                // Only an exception from Send gives false; the status of the returned reply is not
                // checked.
                Ping dPing = new Ping();
                String host = "google.com";
                byte[] bytes = new byte[32];

                int timeout = 3000;
                // TTL of 64 with the don't-fragment flag set; the 32-byte buffer is the payload,
                // and the timeout is in milliseconds.
                PingOptions options = new PingOptions(64, true);

                dPing.Send(host, timeout, bytes, options);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void showMessage(string msgOut)
        {
            // Non-cancelable dialog whose OK button only closes it; it must be called on the UI
            // thread.
            AlertDialog alertDialog = new AlertDialog.Builder(this).Create();

            alertDialog.SetMessage(msgOut);
            alertDialog.SetCancelable(false);
            alertDialog.SetButton("OK", (o, args) =>
            {
            });

            alertDialog.Show();
        }

        //-----------------------END OF CORE APP FUNCTIONALITY------------------

        //Method to get device id
        public string GetDeviceId(ref string SimSerial)
        {
            //check for device 
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                //android 10 + specific
                string AndroidID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                // On Android 10 and later (SdkInt above P), the Android ID serves as both the
                // device ID and the SIM serial, so the DEVID and SIMID fields carry the same
                // value.
                SimSerial = AndroidID;
                return AndroidID;
            }

            TelephonyManager tm = (TelephonyManager)GetSystemService(TelephonyService);
            string DeviceId,SIMSerial;
            // The permission check comes first and && short-circuits, so tm.Imei is read only
            // after READ_PHONE_STATE is granted; a null IMEI also falls back to the Android ID.
            if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && tm.Imei != null)
            {
                DeviceId = tm.Imei;
                // A missing SIM serial becomes an empty string, which gives SIMID00 in the
                // request.
                SIMSerial = tm.SimSerialNumber ?? "";
            }
            else
            {
                DeviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SIMSerial = DeviceId;
            }

            //returned parameters
            SimSerial = SIMSerial;
            // The caller's SimSerial is overwritten on every path, whichever branch ran.
            return DeviceId;
        }
    }//end Of main Class
}//End Of Whole Class
