/*
 * Shows a confirmation screen for an interbank fund transfer using values passed in the launching
 * intent, then sends the transfer once a PIN or biometric step returns. OnCreate fills the views
 * and wires the buttons, and OK starts PINBiometricActivity for a result. OnActivityResult passes
 * the returned login values to RequestInterbankTransfer, which builds a tagged request string and
 * calls GatewayToMFB on a background thread. The reply is handled on the UI thread: code 88 opens
 * a version update, 00 shows a receipt popup with a sound, and any other code shows the
 * description and closes. The popup's OK downloads a PDF receipt named after the device id and
 * opens it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using System.IO;
using System.Net;
using System.Text;
using Android.Provider;
using Android.Telephony;
using System.Threading;
using Android.Views;
using Android.Runtime;

using Xamarin.Essentials;
using Android.Content.PM;
using System.Threading.Tasks;

using AndroidX.AppCompat.App;
using Android;
using Android.Content.Res;
using Android.Media;
using static Android.Media.MediaPlayer;
using static Android.Manifest;
using JalreTor.GatewayToMFB;

namespace JalreTor
{
    [Activity(Label = "Interbank FT Confirmation", Theme = "@style/Theme.AppCompat.Light")]
    public class FTInterbankConfirmActivity : AppCompatActivity
    {
        /// <summary>
        /// Read from the intent once, then both embedded in the request message and passed to the
        /// gateway call.
        /// </summary>
        string Oficode;
        /// <summary>
        /// Packed settings string; CoreUtils.GetDataIn pulls named values such as APPVERSION out of
        /// it.
        /// </summary>
        string GlobalVariables = "";
        string AppVersion = "";

        Button btnshowPopup;
        Button btnPopupCancel;
        Button btnPopOk;

        /// <summary>
        /// Created only when a transfer returns code 00, and used by both popup button handlers.
        /// </summary>
        Android.App.Dialog popupDialog;

        MediaPlayer _player;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            CoreUtils coreUtils = new CoreUtils();
            // Sent with every gateway request alongside Oficode.
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            SetContentView(Resource.Layout.ft_interbankconfirmation_layout);

            TextView acctNoTextView = FindViewById<TextView>(Resource.Id.txACCTNO);
            TextView transAmount = FindViewById<TextView>(Resource.Id.txAMOUNT);
            TextView bankName = FindViewById<TextView>(Resource.Id.txBANK);
            TextView acctName = FindViewById<TextView>(Resource.Id.txACCTNAME);
            TextView sourcedebitacctyp = FindViewById<TextView>(Resource.Id.txDEBITACCTTYP);
            TextView destcreditacctyp = FindViewById<TextView>(Resource.Id.txCREDITACCTTYP);
            TextView remarks = FindViewById<TextView>(Resource.Id.txREMARKS);

            // Each view shows its extra as passed in; the same extras are read again from Intent
            // when the request is built.
            acctNoTextView.Text = Intent.GetStringExtra("AccountNo");
            transAmount.Text = Intent.GetStringExtra("Amount");
            bankName.Text = Intent.GetStringExtra("Bank");
            sourcedebitacctyp.Text = Intent.GetStringExtra("AcctType");
            destcreditacctyp.Text = Intent.GetStringExtra("DestAcctType");
            acctName.Text = Intent.GetStringExtra("AccountName");
            remarks.Text = Intent.GetStringExtra("TransferRemarks");


            var button = FindViewById<Button>(Resource.Id.btnOk);
            var abortButton = FindViewById<Button>(Resource.Id.btnAbort);
            button.Click += btnsendTransferClicked;
            abortButton.Click += btnAbortTransferClicked;
        }
        /// <summary>
        /// Neither requestCode nor resultCode is checked, so any result that carries a data Intent
        /// starts a transfer; a null Intent, such as when the PIN screen closes without setting a
        /// result, does nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (data == null)
            {
                return;
            }

            string loginOptionResult = data.GetStringExtra("LOGINOPTION");
            string loginPIN = data.GetStringExtra("LOGINPIN");
            string loginValidity = data.GetStringExtra("LOGINVALIDITY");

            RequestInterbankTransfer(loginOptionResult, loginPIN, loginValidity);
        }

        void btnsendTransferClicked(object sender, EventArgs e)
        {
            Intent goToPin = new Intent(this, typeof(PINBiometricActivity));
            // Request code 3 starts the PIN or biometric screen; its reply arrives in
            // OnActivityResult.
            StartActivityForResult(goToPin, 3);
        }

        private void RequestInterbankTransfer(string loginOption, string lpin, string loginValidity)
        {
            // A failed biometric check, returned as validity "FALSE", stops before any dialog or
            // network work; other login options go ahead whatever the validity value.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }

            string Sim = "";
            // GetDeviceId returns the device id and fills Sim through the ref parameter.
            string devid = GetDeviceId(ref Sim);

            // create a new progress indicator dialog
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            // The spinner cannot be cancelled by the user and stays up until the UI-thread
            // callback dismisses it.
            progress.Show();

            string DestAcct = "";

            string acct_type = Intent.GetStringExtra("AcctType");
            string accountNo = Intent.GetStringExtra("AccountNo");
            string tranAmount = Intent.GetStringExtra("Amount");
            string bankName = Intent.GetStringExtra("Bank");
            string accountName = Intent.GetStringExtra("AccountName");
            string destAcctTyp = Intent.GetStringExtra("DestAcctTypeCode");
            string bankcode = Intent.GetStringExtra("BankCode");
            string EnqRef = Intent.GetStringExtra("NameEnqRef");
            string benefFlag = Intent.GetStringExtra("BeneFlag");

            string trRemarks = "";
            // Source name field joins account number and name with '#', e.g. number "0123" and
            // name "ADA" give "0123#ADA".
            string sAcctName = accountNo + "#" + accountName;
            // Blank or whitespace-only remarks are replaced with a default text so TRAREM is never
            // empty.
            if (!string.IsNullOrWhiteSpace(Intent.GetStringExtra("TransferRemarks")))
            {
                trRemarks = Intent.GetStringExtra("TransferRemarks");
            }
            else
            {
                trRemarks = "Mobile Transfer";
            }


            // Message is a yyMMddHHmmss timestamp, then "T7", then fields written as tag,
            // two-digit length and value, e.g. devid "abc" becomes "DEVID03abc". The literal
            // before BENEFLAG holds two fixed fields in the same form: CHANNEL, 01, "1" and
            // SERVICECHANNEL, 06, "MOBILE". Every value must be non-null because .Length is read
            // on each, and a value of 100 or more characters gives a three-digit length.
            string theRequestMsg = DateTime.Now.ToString("yyMMddHHmmss") +
                "T7" + "DEVID" + devid.Length.ToString("00") + devid +
                            "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption +
                            "OFICODE" + Oficode.Length.ToString("00") + Oficode +
                            "SIMID" + Sim.Length.ToString("00") + Sim +
                            "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                            "ACCTTYPE" + acct_type.Length.ToString("00") + acct_type +
                            "SECPARM" + lpin.Length.ToString("00") + lpin +
                            "DESTACCT" + DestAcct.Length.ToString("00") + DestAcct +
                            "TRAAMT" + tranAmount.Length.ToString("00") + tranAmount +
                            "TRAREM" + trRemarks.Length.ToString("00") + trRemarks +
                            "DBNKCODE" + bankcode.Length.ToString("00") + bankcode +
                            "DACCTNAME" + accountName.Length.ToString("00") + accountName +
                            "DACCTNO" + accountNo.Length.ToString("00") + accountNo +
                            "DACCTYPE" + destAcctTyp.Length.ToString("00") + destAcctTyp +
                            "CHANNEL011SERVICECHANNEL06MOBILEBENEFLAG" + benefFlag.Length.ToString("00") + benefFlag +
                            "BENEBANKNAME" + bankName.Length.ToString("00") + bankName +
                            "SACCTNAME" + sAcctName.Length.ToString("00") + sAcctName;

            // The gateway call runs on its own thread so the UI thread is not blocked; all view
            // work goes back through RunOnUiThread.
            ThreadStart threadTransfer = delegate
            {
                GatewayToMFB.GatewayToMFB gatewayToMFB = new GatewayToMFB.GatewayToMFB();

                // Timeout is in milliseconds, so the call waits up to two minutes.
                gatewayToMFB.Timeout = 120000;

                string response_code = "";
                string response_desc = "";

                string dResponse = "";

                try
                {
                    // response_code and response_desc are filled through ref parameters; the
                    // return value becomes dResponse.
                    dResponse = gatewayToMFB.Channels_RequestService("CHANNELS_FUND_TRANSFER", AppVersion, Oficode, "0999", "SERVICE_PASSWORD", theRequestMsg,
                                                                                ref response_code, ref response_desc).ToString();
                }
                catch (Exception e)
                {
                    // response_code stays empty here, so the UI callback takes the error branch
                    // and shows this description.
                    dResponse = "99";
                    response_desc = "99: Exception InterBankConfirmation";
                }


                RunOnUiThread(() =>
                {
                    //Wait dialog hide
                    progress.Dismiss();

                    // For code 88, dResponse is passed to VersionUpdateActivity as dURL, and this
                    // activity is left open underneath.
                    if (response_code == "88")
                    {
                        Intent versionUpdateIntent = new Intent(this, typeof(VersionUpdateActivity));
                        versionUpdateIntent.PutExtra("dURL", dResponse);
                        StartActivity(versionUpdateIntent);
                    }

                    else if (response_code == "00")
                    {
                        try
                        {
                            // SetLayout and the transparent background are applied after Show, so
                            // they act on the window already on screen.
                            popupDialog = new Android.App.Dialog(this);
                            popupDialog.SetContentView(Resource.Layout.popup_theme_receipt);
                            popupDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
                            popupDialog.Show();
                            popupDialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                            popupDialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
                        }
                        catch (Exception e)
                        {
                        }

                        btnPopupCancel = popupDialog.FindViewById<Button>(Resource.Id.popCancelButton);
                        btnPopOk = popupDialog.FindViewById<Button>(Resource.Id.popOkButton);

                        // Handlers are attached to this popup instance's buttons each time a
                        // success popup is built.
                        btnPopupCancel.Click += BtnPopupCancel_Click;
                        btnPopOk.Click += BtnPopOk_Click;

                        TextView txtStatus = popupDialog.FindViewById<TextView>(Resource.Id.popupTxStatus);
                        TextView txtReceiptGenerated = popupDialog.FindViewById<TextView>(Resource.Id.popupTxReceiptGenerated);

                        txtStatus.Text = "Status:00";
                        // The receipt text names the destination account holder taken from
                        // AccountName.
                        txtReceiptGenerated.Text = "Transfer to " + accountName + " was successfull";

                        // MediaPlayer.Create on a raw resource returns a prepared player, so Start
                        // can follow directly.
                        _player = Android.Media.MediaPlayer.Create(this, Resource.Raw.success);
                        _player.Start();
                    }
                    else
                    {
                        // For any code other than 88 or 00 the alert cannot be dismissed by
                        // tapping outside; its OK button closes this activity.
                        Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
                        alert.SetMessage(response_desc);
                        alert.SetCancelable(false);

                        alert.SetButton("OK", (object o, DialogClickEventArgs args) => {
                            Finish();
                        });
                        alert.Show();
                    }

                });
            };
            // The thread starts and this method returns at once; the results arrive later through
            // the callback.
            new Thread(threadTransfer).Start();
        }

        void btnAbortTransferClicked(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// File name comes from the device id, e.g. "abc" gives "Receipt_abc.pdf". The download
        /// task is not awaited, so this handler returns at once and its try only covers work before
        /// the task's first await.
        /// </summary>
        private void BtnPopOk_Click(object sender, EventArgs e)
        {
            try
            {
                byte[] pdfBytes = null;
                string simCardSerialNo = "";
                string device_no = GetDeviceId(ref simCardSerialNo);

                string fileName = "Receipt_" + device_no + ".pdf";

                DownloadPdfFileAsync(pdfBytes, fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the receipt popup and then this activity.
        /// </summary>
        private void BtnPopupCancel_Click(object sender, EventArgs e)
        {
            popupDialog.Dismiss();
            popupDialog.Hide();
            Finish();
        }

        /// <summary>
        /// Builds the download address from the JALRETOR_RECEIPTS_URL environment variable, or a
        /// built-in base when it is unset, followed by the file name. The file is saved in the
        /// app's personal folder. After the download task finishes the activity closes and the path
        /// is returned; any exception returns null instead.
        /// </summary>
        private async Task<string> DownloadPdfFileAsync(byte[] pdfBytes, string tmpFileName)
        {
            Uri uri = new Uri((System.Environment.GetEnvironmentVariable("JALRETOR_RECEIPTS_URL") ?? "https://receipts.example/Receipts/") + tmpFileName);
            string directory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filepath = System.IO.Path.Combine(directory, tmpFileName);

            try
            {
                var client = new WebClient();
                client.DownloadDataCompleted += async (s, e) =>
                {
                    // A failed or cancelled download leaves no file and opens nothing.
                    if (e.Error != null || e.Cancelled)
                    {
                        return;
                    }

                    var bytes = e.Result;
                    System.IO.File.WriteAllBytes(filepath, bytes);
                    // This assignment changes only the local parameter, so the caller's array is
                    // not updated.
                    pdfBytes = bytes;

                    if (filepath != null)
                    {
                        // Launcher.OpenAsync passes the saved PDF to whatever app on the device
                        // handles it.
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(filepath)
                        });
                    }
                };
                await client.DownloadDataTaskAsync(uri);

                Finish();
                return filepath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Picks the identity sent as DEVID and SIMID. Above Android 9 (P) the Android ID fills
        /// both outputs. On Android 9 or lower, the IMEI and SIM serial are used when
        /// READ_PHONE_STATE is granted and an IMEI is present, with an empty string if the serial
        /// is null. Otherwise the Android ID again fills both.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string myDeviceId;
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                myDeviceId = Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                SimSerial = myDeviceId;
            }
            else
            {
                var myTelephonyManager = (TelephonyManager)GetSystemService(Context.TelephonyService);
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && myTelephonyManager.Imei != null)
                {

                    myDeviceId = myTelephonyManager.Imei;
                    SimSerial = myTelephonyManager.SimSerialNumber ?? "";
                }
                else
                {
                    myDeviceId = Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
                    SimSerial = myDeviceId;
                }
            }

            return myDeviceId;
        }
    }
}
