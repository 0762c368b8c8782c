/*
 * Shows a within-bank transfer passed in by the calling screen and asks a PIN/biometric screen for
 * credentials before anything is sent. When that screen returns Ok, OnActivityResult hands its
 * results to RequestFTWithin, which builds a tag-length-value request string and calls the gateway
 * on a background thread. Back on the UI thread, an "88" prefix opens a version-update screen,
 * response code "00" opens a receipt dialog with a success sound, and any other code shows an
 * error alert that closes the activity. The receipt dialog's OK button downloads and opens a PDF
 * receipt named after the device ID. Transfer details are re-read from the launching Intent at
 * send time, so that Intent must carry AccountNo, Amount, Remarks, UserID and AcctType.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Telephony;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Xamarin.Essentials;

namespace JalreTor
{
    [Activity(Label = "FT Within Confirmation", Theme = "@style/Theme.AppCompat.Light")]
    public class FTWithinConfirmActivity : AppCompatActivity
    {
        /// <summary>
        /// Packed settings string from the caller; OnCreate pulls AppVersion out of it with the key
        /// "APPVERSION", and AppVersion goes with every gateway call.
        /// </summary>
        String GlobalVariables = "";
        /// <summary>
        /// Receives the gateway's return value once a transfer succeeds.
        /// </summary>
        String treference = "";
        String AppVersion = "";

        /// <summary>
        /// Oficode comes from the Intent in OnCreate and is both a request field and a gateway
        /// argument; AccountType is set in OnCreate and set again on each send click.
        /// </summary>
        String Oficode, AccountType, loginOption, loginPin;
        Button btnshowPopup;
        Button btnPopupCancel, btnPopOk;
        /// <summary>
        /// Shared between the success branch, which creates and shows the dialog, and
        /// BtnPopupCancel_Click, which dismisses it.
        /// </summary>
        Dialog popupDialog;

        /// <summary>
        /// Holds the player for the success sound started after a "00" response.
        /// </summary>
        MediaPlayer _player;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Oficode = this.Intent.GetStringExtra("Oficode");
            GlobalVariables = this.Intent.GetStringExtra("GlobalVariables");
            CoreUtils utilclass = new CoreUtils();
            // Depends on GlobalVariables having been read from the Intent on the line above.
            AppVersion = utilclass.GetDataIn("APPVERSION", GlobalVariables);

            // Set our view from the "main" layout resource
            this.SetContentView(Resource.Layout.activity_ftwithinconfirm);

            // widget declaration
            TextView Account = FindViewById<TextView>(Resource.Id.tvAccountNo);
            TextView Bank = FindViewById<TextView>(Resource.Id.tvBank);
            TextView Amt = FindViewById<TextView>(Resource.Id.tvAmount);

            TextView AccountName = FindViewById<TextView>(Resource.Id.tvAccountName);
            TextView AcctType = FindViewById<TextView>(Resource.Id.tvAcctType);

            // values gotten from previous activity/form
            Account.Text = this.Intent.GetStringExtra("AccountNo");
            Amt.Text = this.Intent.GetStringExtra("Amount");
            Bank.Text = this.Intent.GetStringExtra("Bank");
            AccountName.Text = this.Intent.GetStringExtra("AccountName");
            AcctType.Text = this.Intent.GetStringExtra("AcctType");
            // Keeps the displayed account type as the value later sent under ACCTTYPE.
            AccountType = AcctType.Text;


            Button btnsendTransfer = FindViewById<Button>(Resource.Id.btnsendTransfer);
            Button btnAbortTransfer = FindViewById<Button>(Resource.Id.btnAbortTransfer);
            btnsendTransfer.Click += btnsendTransferClicked;
            btnAbortTransfer.Click += btnAbortTransferClicked;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancel or back press on the PIN screen gives a non-Ok result, and data may be null
            // then, so this check must come before any extra is read.
            if (resultCode != Result.Ok)
            {
                return;
            }
            String loginOption = data.GetStringExtra("LOGINOPTION");
            String lpin = data.GetStringExtra("LOGINPIN");
            String loginValidity = data.GetStringExtra("LOGINVALIDITY");

            // These locals hide the fields of the same name; only AccountType is taken from the
            // instance.
            RequestFTWithin(loginOption, loginValidity, lpin, AccountType);
        }

        void btnsendTransferClicked(object sender, EventArgs e)
        {
            // Refreshes AccountType from the Intent just before credentials are requested, so the
            // request uses the Intent's value.
            AccountType = this.Intent.GetStringExtra("AcctType");

            Intent mylogin = new Intent(this, typeof(PINBiometricActivity));
            // Request code 2 is never checked in OnActivityResult; any Ok result is treated as
            // this transfer's credentials.
            this.StartActivityForResult(mylogin, 2);
        }

        void btnAbortTransferClicked(object sender, EventArgs e)
        {
            this.Finish();
        }

        public void RequestFTWithin(string loginOption, string loginValidity, string lpin, string AcctType)
        {
            // A biometric login that the PIN screen marks invalid stops here without a message; a
            // PIN login goes on whatever its validity value is.
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }
            string SimSerial = "";
            // GetDeviceId fills SimSerial through the ref argument, which can never be null
            // afterwards.
            string deviceid = GetDeviceId(ref SimSerial);


            string AccountNo = this.Intent.GetStringExtra("AccountNo");
            String Amount = this.Intent.GetStringExtra("Amount");
            String Remarks = this.Intent.GetStringExtra("Remarks");

            // Layout: a 12-digit yyMMddHHmmss timestamp, then "T1", then tag + two-digit length +
            // value for each field. For example, an OFICODE of "ABC" becomes "OFICODE03ABC". A
            // value of 100 or more characters gets a three-digit length, and a missing Intent
            // extra throws here, before the spinner's thread starts. The trailing literal already
            // holds its own lengths: 06 for MOBILE, 01 for Y, 06 for WITHIN.
            String RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") +
                 "T1DEVID" + deviceid.Length.ToString("00") + deviceid + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + this.Intent.GetStringExtra("UserID").Length.ToString("00") + this.Intent.GetStringExtra("UserID") +
                 "ACCTTYPE" + AcctType.Length.ToString("00") + AcctType + "SECPARM" + lpin.Length.ToString("00") + lpin + "DESTACCT" + AccountNo.Length.ToString("00") + AccountNo + "TRAAMT" + Amount.Length.ToString("00") + Amount +
                 "TRAREM" + Remarks.Length.ToString("00") + Remarks + "SERVICECHANNEL06MOBILEBENEFLAG01YDESTBANKNAME06WITHIN";

            // The spinner cannot be cancelled and is shown before the worker thread starts; only
            // the UI-thread callback below dismisses it.
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            // The gateway call blocks, so it runs off the UI thread, and every view change goes
            // back through RunOnUiThread.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                string dResponse = "";
                JalreTor.GatewayToMFB.GatewayToMFB Channels_ServiceAPI = new JalreTor.GatewayToMFB.GatewayToMFB();
                // 120000 ms, so a call can take up to two minutes before it times out.
                Channels_ServiceAPI.Timeout = 120000;
                String response_code = "";
                String response_desc = "";
                try
                {
                    // Three outputs: the return value becomes dResponse, and the service fills
                    // response_code and response_desc through ref.
                    dResponse = Channels_ServiceAPI.Channels_RequestService("CHANNELS_FUND_TRANSFER_WITHIN", AppVersion, Oficode, "0999", "YOUR_GATEWAY_PASSWORD", RequestMsg, ref response_code, ref response_desc).ToString();
                }
                catch (Exception)
                {
                    // Any failure becomes a "99" string; response_code stays empty, so the error
                    // alert branch runs with whatever response_desc holds.
                    dResponse = "99: Exception (FTWithinConfirmActivity)";
                }
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    // Needs dResponse to have at least two characters or Substring throws. On an
                    // "88" prefix, everything from index 3 on is passed as the update URL, so one
                    // separator character after the code is skipped.
                    if (dResponse.Substring(0, 2) == "88")
                    {
                        Intent intent = new Intent(this, typeof(VersionUpdateActivity));
                        intent.PutExtra("dURL", dResponse.Substring(3));
                        StartActivity(intent);
                        return;
                    }
                    // Success is judged by the ref response_code, not by dResponse.
                    if (response_code == "00")
                    {
                        treference = dResponse;
                        try
                        {

                            // Creating and showing the dialog is wrapped so a failure here does
                            // not end the callback; the window is resized after Show() so the
                            // width fills the screen.
                            popupDialog = new Dialog(this);
                            popupDialog.SetContentView(Resource.Layout.activity_receiptDialog);
                            popupDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
                            popupDialog.Show();
                            popupDialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                            popupDialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

                        }
                        catch (Exception) { }

                        // Wires the receipt dialog's buttons: OK downloads the receipt and Cancel
                        // closes the activity.
                        btnPopupCancel = popupDialog.FindViewById<Button>(Resource.Id.btnChildCancel);
                        btnPopOk = popupDialog.FindViewById<Button>(Resource.Id.btnPopOk);
                        btnPopupCancel.Click += BtnPopupCancel_Click;
                        btnPopOk.Click += BtnPopOk_Click;

                        TextView tvErrorCode = popupDialog.FindViewById<TextView>(Resource.Id.tvErrorCode);
                        TextView tvMessage = popupDialog.FindViewById<TextView>(Resource.Id.tvMessage);

                        String accountName = this.Intent.GetStringExtra("AccountName");

                        // The status text is fixed because this branch runs only for response code
                        // "00".
                        tvErrorCode.Text = "Status:00";
                        tvMessage.Text = "Transfer to " + accountName + " was successfull";

                        // Plays the bundled success sound; the player is kept in _player.
                        _player = MediaPlayer.Create(this, Resource.Raw.success);
                        _player.Start();
                    }
                    else
                    {
                        // Failure alert showing the gateway's description; OK closes the activity,
                        // so a retry means opening the screen again.
                        Android.App.AlertDialog closemsg = new Android.App.AlertDialog.Builder(this).Create();
                        closemsg.SetMessage(response_desc);
                        closemsg.SetCancelable(false);
                        closemsg.SetButton("OK", (o, args) =>
                        {
                            this.Finish();
                        });

                        closemsg.Show();
                    }
                });
            })).Start();
        }

        /// <summary>
        /// Names the receipt "Receipt_&lt;deviceid&gt;.pdf" and starts the download without
        /// awaiting it, so this try only catches errors thrown before the method's first await.
        /// </summary>
        private void BtnPopOk_Click(object sender, EventArgs e)
        {
            try
            {
                byte[] receiptPDFBitmapByte = null;

                String SimSerial = "";
                String deviceid = GetDeviceId(ref SimSerial);
                String pdfname = "Receipt_" + deviceid + ".pdf";
                DownloadPdfFileAsync(receiptPDFBitmapByte, pdfname);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Dismisses the receipt dialog and leaves the screen.
        /// </summary>
        private void BtnPopupCancel_Click(object sender, EventArgs e)
        {
            popupDialog.Dismiss();
            popupDialog.Hide();
            this.Finish();
        }


        /// <summary>
        /// Downloads the receipt from the base address in the JALRETOR_RECEIPTS_URL environment
        /// variable, or a built-in default, plus the file name. The bytes are saved and opened in
        /// the DownloadDataCompleted handler. Once the download task ends, the activity finishes
        /// and the local path is returned. Any exception caught here gives null. pdfBytes is a
        /// by-value parameter, so assigning it does not reach the caller.
        /// </summary>
        private async Task<string> DownloadPdfFileAsync(byte[] pdfBytes, string tmpFileName)
        {
            String baseAdd = System.Environment.GetEnvironmentVariable("JALRETOR_RECEIPTS_URL") ?? "https://receipts.example/Receipts/";
            Uri url = new Uri(baseAdd + tmpFileName);

            // Saves into the app's Personal special folder, under the same name as on the server.
            String path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filepath = System.IO.Path.Combine(path, tmpFileName);

            try
            {
                WebClient client = new WebClient();
                client.DownloadDataCompleted += async (s, e) =>
                {
                    byte[] bytes = e.Result;
                    System.IO.File.WriteAllBytes(filepath, bytes); // writes to local storage
                    pdfBytes = bytes;
                    if (filepath != null)
                    {
                        // Asks the platform to open the saved PDF with whatever app handles the
                        // file.
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(filepath)
                        });
                    }
                };
                await client.DownloadDataTaskAsync(url);
                // Runs after the download task finishes, whether or not the viewer has opened yet.
                this.Finish();

                return filepath;

            }
            catch (Exception)
            { }

            return null;
        }

        /// <summary>
        /// Returns a device identifier and sets SimSerial through ref. Above Android 9 (Pie), both
        /// come from Settings.Secure ANDROID_ID. On older versions the IMEI and SIM serial are used
        /// only when READ_PHONE_STATE is granted and the IMEI is non-null, with a null serial
        /// turned into "". Otherwise it falls back to ANDROID_ID for both.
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
