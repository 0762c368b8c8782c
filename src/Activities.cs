/*
 * Defines six Android activities, each of which reads its context (office code, a settings string
 * queried through CoreUtils.GetDataIn, user ID) from Intent extras and builds its screen in
 * OnCreate. The two QR screens build a timestamped tag-length-value request from device and user
 * identifiers. They send it to GatewayToMFB on a worker thread behind a spinner, then draw the
 * returned code as a 500x500 QR bitmap on the UI thread. The private preferences file CBSecFile1
 * is shared state: the static QR code is cached there, and the user ID and password hash checked
 * by ChangeUserIDActivity live there too. The remaining screens list account rows parsed from XML,
 * show an update link, and hand a PIN or biometric login outcome back to the caller through
 * SetResult.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Linq;
using Android.Graphics;
using Android.Telephony;
using ZXing.Mobile;
using ZXing.QrCode;
using AndroidX.Fragment.App;
using Plugin.Fingerprint;

namespace JalreTor
{
    /// <summary>
    /// Asks for an amount, sends one gateway request per confirmed amount, and draws the code
    /// returned for that amount. Nothing is cached, so each launch makes a new request.
    /// </summary>
    [Activity(Label = "Generate QR-Code For Payment")]
    public class DisplayDynamicNQR : Activity
    {
        /// <summary>
        /// Office code from the launching Intent. It is embedded in the request message and also
        /// passed as the first gateway argument.
        /// </summary>
        private string Oficode;
        private string GlobalVariables = "";
        private string AppVersion = "";
        /// <summary>
        /// The three response fields are written by the worker thread through ref and return
        /// values, then read inside the queued UI-thread callbacks.
        /// </summary>
        string responseCode = "";
        string responseDesc = "";
        string dResponse = "";
        /// <summary>
        /// The amount dialog is shown with no button of its own to close it. All network work
        /// starts from its OK handler, so the layout stays empty until a request succeeds.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "Get Dynamic QRCode-" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);
            SetContentView(Resource.Layout.activity_displayqr);
            Button btnClose = FindViewById<Button>(Resource.Id.closeDQR1);
            btnClose.Click += closeButton_click;

            AlertDialog.Builder builder = new AlertDialog.Builder(this);


            AlertDialog amountDialog = builder.Create();
            amountDialog.SetMessage("Enter Amount to Receive");
            amountDialog.SetCancelable(false);

            EditText myInput = new EditText(this);
            // The numeric keyboard with the decimal flag limits entry to digits and a point, for
            // example "250.50". An empty entry is still accepted and sent with length "00".
            myInput.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            amountDialog.SetView(myInput);

            amountDialog.SetButton("OK", (sender, args) =>
            {
                string amount = myInput.Text;
                string SimSerial = "";
                string NADeviceID = GetDeviceId(ref SimSerial);
                // Every field except the leading yyMMddHHmmss timestamp is a tag, then the value
                // length as two digits, then the value. For example, Oficode "12345" gives
                // "OFICODE0512345" and amount "250.50" gives "TRAAMT06250.50". "SERVICECHANNEL" +
                // "06" + "MOBILE" follows the same shape, because "MOBILE" has six characters. A
                // value of 100 or more characters would print a three-digit length.
                string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "NADEVID" + NADeviceID.Length.ToString("00") + NADeviceID +
                        "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                        "SERVICECHANNEL" + "06" + "MOBILE" + "TRAAMT" + amount.Length.ToString("00") + amount;

                // Setting the spinner as not cancelable keeps the user from leaving the dialog
                // while the worker thread waits on the host.
                ProgressDialog progress = new ProgressDialog(this);
                progress.SetMessage("Contacting Host please wait...");
                progress.SetCancelable(false);
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                progress.Show();

                // The gateway call runs on a separate thread so that the blocking network request
                // does not freeze the UI thread. Any work on views inside it must go back through
                // RunOnUiThread.
                new System.Threading.Thread(new ThreadStart(delegate
                {
                    GatewayToMFB.GatewayToMFB dynamictransfer = new GatewayToMFB.GatewayToMFB();
                    try
                    {

                        // Here the method's return value is the text encoded into the QR image,
                        // and responseCode decides success. "0999" and the credential argument are
                        // passed to the gateway unchanged.
                        dResponse = dynamictransfer.NQR_Request_Dynamic_Emvcode(Oficode, "0999", "<GATEWAY_PASSWORD>", RequestMsg, ref responseCode, ref responseDesc);

                    }
                    catch (Exception emvException)
                    {
                        // When the call throws, responseCode keeps its previous value, which is ""
                        // on the first attempt. The check below then treats the attempt as failed
                        // and shows responseDesc, which may be empty.
                        dResponse = "99: Exception (Generate NQR Activity)";
                    }


                    // Success is judged only by responseCode equal to "00". Any other value,
                    // including an empty one, takes the error path.
                    if (responseCode != "00")
                    {

                        // The error dialog is built on the UI thread because dialogs must be
                        // created there. Its return only leaves the lambda, so the success
                        // callback below is still queued.
                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            AlertDialog errMsg = new AlertDialog.Builder(this).Create();
                            errMsg.SetMessage(responseDesc);
                            errMsg.SetCancelable(false);
                            errMsg.SetButton("OK", (s, v) =>
                            {
                                return;
                            });
                            errMsg.Show();
                            return;

                        });

                    }

                    // This is queued on every outcome. The repeated "00" check inside makes it do
                    // nothing after a failure.
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            if (responseCode == "00")
                            {

                                ImageView imgView = FindViewById<ImageView>(Resource.Id.qrCodeImageView);
                                TextView tAmount = FindViewById<TextView>(Resource.Id.textViewQRAmount);
                                tAmount.Text = "Amount: " + amount;
                                tAmount.TextAlignment = Android.Views.TextAlignment.Center;
                                tAmount.TextSize = 22;

                                // DisableECI leaves the ECI header out of the symbol. Together
                                // with the UTF-8 character set and the 500-pixel size, it fixes
                                // how the string is encoded into the image.
                                QrCodeEncodingOptions options = new QrCodeEncodingOptions
                                {
                                    DisableECI = true,
                                    CharacterSet = "UTF-8",
                                    Width = 500,
                                    Height = 500
                                };

                                var writer = new BarcodeWriter();

                                writer.Format = ZXing.BarcodeFormat.QR_CODE;
                                writer.Options = options;

                                // The whole dResponse string is encoded into the QR code. Any
                                // exception thrown while drawing is caught and ignored, which
                                // leaves the image view blank.
                                var bitmap = writer.Write(dResponse);
                                imgView.SetImageBitmap(bitmap);

                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    });

                    progress.Dismiss();
                    return;
                })).Start();


                return;
            });
            // Cancel only closes the dialog. The activity stays open with an empty layout until
            // the close button calls Finish.
            amountDialog.SetButton2("Cancel", (s, args) =>
            {
                return;
            });

            amountDialog.Show();

        }

        /// <summary>
        /// Returns the device identifier and writes a SIM identifier into SimSerial; both go into
        /// the request message. On Android versions after 9 (P), and whenever the IMEI route is
        /// unavailable, both values are the Settings.Secure Android ID. The IMEI and SIM serial are
        /// used only on 9 or earlier, when READ_PHONE_STATE is granted and an IMEI is reported.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string deviceId;

            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = deviceId;
            }
            else
            {
                TelephonyManager telephonyManager = (TelephonyManager)GetSystemService(Context.TelephonyService);
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && telephonyManager.Imei != null)
                {
                    deviceId = telephonyManager.Imei;
                    // A missing SIM serial becomes "" so the length prefix in the request becomes
                    // "00" instead of failing on null.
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

        /// <summary>
        /// Finish returns to whichever activity started this one.
        /// </summary>
        void closeButton_click(object sender, EventArgs e)
        {
            Finish();


        }
    }
}


namespace JalreTor
{
    /// <summary>
    /// Shows the static QR code for this office and user. On the first visit it fetches the code
    /// from the gateway, stores it in the preferences file, and recreates the activity. Later
    /// visits draw the stored code without any network call.
    /// </summary>
    [Activity(Label = "Display NQR")]
    public class DisplayNQR : Activity
    {
        private string Oficode;
        private string GlobalVariables = "";
        private string AppVersion = "";
        string responseCode = "";
        string responseDesc = "";
        string dResponse = "";
        /// <summary>
        /// Runs twice on a first visit: once before the fetch and once after Recreate. The second
        /// pass finds the cached value and draws it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "Display Static QRCode-" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);

            SetContentView(Resource.Layout.activity_displaystaticqr);

            Button btnClose = FindViewById<Button>(Resource.Id.closeDQR1);
            btnClose.Click += closeButton_click;

            ISharedPreferences preferences;
            string PrefFile = "CBSecFile1";
            preferences = GetSharedPreferences(PrefFile, FileCreationMode.Private);
            // responseCode is reused here to hold the cached code string read from the
            // "NQREMVCode" key, not a gateway status.
            responseCode = preferences.GetString("NQREMVCode", "");

            // When the cache is empty, GetEmvCode starts the fetch and returns at once. dResponse
            // is still "" at that point, so no image is drawn on this pass.
            if (string.IsNullOrWhiteSpace(responseCode))
                GetEmvCode();
            else
                dResponse = "00";

            ImageView imgView = FindViewById<ImageView>(Resource.Id.qrCodeImageView);

            try
            {
                // In this class dResponse is the success flag: "00" is set directly when a cached
                // code exists. In GetEmvCode it holds the gateway's returned status.
                if (dResponse == "00")
                {
                    QrCodeEncodingOptions options = new QrCodeEncodingOptions
                    {
                        DisableECI = true,
                        CharacterSet = "UTF-8",
                        Width = 500,
                        Height = 500
                    };

                    var writer = new BarcodeWriter();

                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                    writer.Options = options;

                    // The cached code string, not a status, is what gets encoded into the image.
                    var bitmap = writer.Write(responseCode);
                    imgView.SetImageBitmap(bitmap);

                }
            }
            catch (Exception ex)
            {

            }
        }

        public string GetDeviceId(ref string SimSerial)
        {
            string deviceId;

            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                deviceId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = deviceId;
            }
            else
            {
                TelephonyManager telephonyManager = (TelephonyManager)GetSystemService(Context.TelephonyService);
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && telephonyManager.Imei != null)
                {
                    deviceId = telephonyManager.Imei;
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

        /// <summary>
        /// Builds the same tag-length-value request as the dynamic screen, minus the TRAAMT amount
        /// field. It calls the gateway on a worker thread, and on success saves the code and
        /// recreates the activity so OnCreate draws it from the cache.
        /// </summary>
        public void GetEmvCode()
        {
            string SimSerial = "";
            string NADeviceID = GetDeviceId(ref SimSerial);
            string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "NADEVID" + NADeviceID.Length.ToString("00") + NADeviceID +
                    "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
                    "SERVICECHANNEL" + "06" + "MOBILE";



            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait...");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();


            // The gateway call blocks, so it runs off the UI thread. Saving to preferences happens
            // on this thread, and Recreate is sent back to the UI thread.
            new System.Threading.Thread(new ThreadStart(delegate
            {
                GatewayToMFB.GatewayToMFB getstaticnqremv = new GatewayToMFB.GatewayToMFB();

                //1. Get NQR EMVCode =====>
                try
                {
                    // Unlike the dynamic call, here the return value is checked as the status and
                    // the code arrives through responseCode.
                    dResponse = getstaticnqremv.NQR_Request_Client_Emvcode(Oficode, "0999", "<GATEWAY_PASSWORD>", RequestMsg, ref responseCode, ref responseDesc);
                }
                catch (Exception emvException)
                {
                    dResponse = "99: Exception (Display NQR Activity)";
                }

                progress.Dismiss();
                // On any status other than "00" the method returns before saving, so nothing is
                // cached and the next visit tries the fetch again.
                if (dResponse != "00")
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        AlertDialog errMsg = new AlertDialog.Builder(this).Create();
                        errMsg.SetMessage(responseDesc);
                        errMsg.SetCancelable(false);
                        errMsg.SetButton("OK", (s, v) =>
                        {
                            return;
                        });
                        errMsg.Show();
                        return;
                    });

                    return;

                }


                //// 2. Save EMVCode
                string PrefFile = "CBSecFile1";
                ISharedPreferences preferences = GetSharedPreferences(PrefFile, FileCreationMode.Private);
                ISharedPreferencesEditor editorM = preferences.Edit();
                // Commit writes synchronously. The value is therefore on disk before Recreate
                // runs, and the new OnCreate reads it.
                editorM.PutString("NQREMVCode", responseCode);
                editorM.Commit();
                // Recreate restarts the activity lifecycle. The second OnCreate takes the cached
                // branch and draws the QR image.
                RunOnUiThread(() => Recreate());

                return;
            })).Start();
        }

        void closeButton_click(object sender, EventArgs e)
        {
            Finish();
        }




    }
}

namespace JalreTor
{
    /// <summary>
    /// Tells the user the installed version is outdated and shows a download link taken from the
    /// "dURL" extra. Its only button sends the user to the home screen.
    /// </summary>
    [Activity(Label = "Version Update")]
    public class VersionUpdateActivity : Activity
    {
        /// <summary>
        /// The permissions requested together in one RequestPermissions call. Only the first grant
        /// result, for READ_PHONE_STATE, is checked in OnRequestPermissionsResult.
        /// </summary>
        readonly string[] RequiredPermissions =
                   {
                    Manifest.Permission.ReadPhoneState,
                    Manifest.Permission.CallPhone,
                    Manifest.Permission.Internet,
                    Manifest.Permission.UseBiometric
                    };

        const int RequestPermissionsId = 0;

        /// <summary>
        /// async void lets OnCreate await the permission step. The await only covers issuing the
        /// request, not the user's answer.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The awaited task finishes as soon as the request or the rationale dialog is issued.
            // The user's choice arrives later through OnRequestPermissionsResult, while the update
            // dialog below is already shown.
            await TryToGetPermissions();

            string durl = Intent.GetStringExtra("dURL");


            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

            TextView dv = new TextView(this);
            string sMsg = "App version is outdated. Click the link to dowload update \n\n\n";
            // The URL is placed inside an anchor tag, and FromHtml turns the text into a clickable
            // span.
            sMsg = sMsg + "<a href=\"" + durl + "\n\"\">Cutebanker Mobile</a>";

            dv.TextFormatted = Android.Text.Html.FromHtml(sMsg);
            dv.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);

            // LinkMovementMethod is what makes the anchor respond to taps and open the link.
            dv.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            dv.SetPadding(15, 15, 15, 15);


            builder.SetView(dv);

            // Starting the home launcher with NewTask and then finishing moves the app out of the
            // foreground without opening the link.
            builder.SetPositiveButton("OK", (e, l) =>
            {
                Intent intent = new Intent(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryHome);
                intent.SetFlags(ActivityFlags.NewTask);
                StartActivity(intent);
                Finish();

                return;
            });

            builder.Show();

        }

        /// <summary>
        /// Runtime permission requests exist only from Android 6.0 (M). On older versions the
        /// manifest grants apply and nothing is requested.
        /// </summary>
        async Task TryToGetPermissions()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
                return;
            }
        }

        /// <summary>
        /// READ_PHONE_STATE alone decides whether to ask. If it is already granted, the other
        /// listed permissions are not requested here.
        /// </summary>
        async Task GetPermissionsAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.ReadPhoneState) == Permission.Granted)
            {
                return;
            }

            // When Android reports that the user declined before, an explanation dialog comes
            // first, and the request is sent only if "Request Permissions" is tapped.
            if (ShouldShowRequestPermissionRationale(Manifest.Permission.ReadPhoneState))
            {
                //set alert for executing the task
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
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
            // First request, or a request after "don't ask again": the system dialog is shown
            // directly, or the system denies the request without showing anything.
            RequestPermissions(RequiredPermissions, RequestPermissionsId);
        }

        /// <summary>
        /// Handles the answer to the request sent with RequestPermissionsId. Only the first entry,
        /// READ_PHONE_STATE, is checked; a denial shows a toast and closes this screen.
        /// </summary>
        public override async void OnRequestPermissionsResult(
                   int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestPermissionsId)
            {
                if (grantResults[0] != Permission.Granted)
                {
                    Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();
                    Finish();
                }
            }
        }



    }
}

namespace JalreTor
{
    /// <summary>
    /// Renders the "XMLTable" extra as a two-column table of labels and values.
    /// </summary>
    [Activity(Label = "Account Information")]
    public class AccountInfo : Activity
    {

        private string Oficode;


        private string GlobalVariables = "";
        private string AppVersion = "";



        private void CloseInfo_Click(object sender, EventArgs e)
        {
            Finish();
        }



        /// <summary>
        /// Parsing and row building sit in one try block, so any malformed or missing XML ends in a
        /// toast rather than a crash. Rows added before the error stay on screen.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "Account Information -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);
            SetContentView(Resource.Layout.activityaccountinfo);

            // The expected shape is a root whose d_AccountInfo_row children each hold one
            // datalabel and one datavalue. For example, one row with "Balance" and "1,000"
            // produces one table row.
            string XMLTable = Intent.GetStringExtra("XMLTable");

            TableLayout tbAccountInfo = FindViewById<TableLayout>(Resource.Id.tbAccountInfo);

            Button btnClose = FindViewById<Button>(Resource.Id.btnClose);
            btnClose.Click += CloseInfo_Click;



            try
            {
                // A null or malformed string makes XDocument.Parse throw, which is handled by the
                // catch below.
                XElement root = XDocument.Parse(XMLTable).Root;

                long long_row = 0;
                // Both arrays are sized by the number of row elements. The labels are gathered in
                // one pass and the values in another, and they pair up only by position. A row
                // with two datalabel elements overruns the array and lands in the catch.
                string[] arrLabel = new string[root.Elements("d_AccountInfo_row").Count()];
                foreach (string EachNode in from node in root.Elements("d_AccountInfo_row").Elements("datalabel") select node.Value)
                {
                    arrLabel[long_row] = EachNode;
                    long_row += 1;
                }

                long_row = 0;
                string[] arrValue = new string[root.Elements("d_AccountInfo_row").Count()];
                // A row without a datavalue leaves the last slot null and shifts later values up
                // by one against their labels.
                foreach (string EachNode in from node in root.Elements("d_AccountInfo_row").Elements("datavalue") select node.Value)
                {
                    arrValue[long_row] = EachNode;
                    long_row += 1;
                }

                // Each index makes one TableRow: a bold serif label on the left and a blue bold
                // value beside it.
                for (long i = 0; i < arrLabel.Count(); i++)
                {
                    // create a new "row" 
                    TableRow row = new TableRow(this);


                    TextView ContentTextViewTitle = new TextView(this);
                    ContentTextViewTitle.Gravity = GravityFlags.Left;
                    ContentTextViewTitle.SetTypeface(Typeface.Serif, TypefaceStyle.Bold);
                    ContentTextViewTitle.SetPadding(12, 0, 35, 0);
                    ContentTextViewTitle.Text = arrLabel[i];

                    TextView ContentTextViewValue = new TextView(this);
                    ContentTextViewValue.SetTypeface(Typeface.Serif, TypefaceStyle.Bold);
                    ContentTextViewValue.SetTextColor(Color.Blue);
                    ContentTextViewValue.SetPadding(12, 0, 0, 0);
                    ContentTextViewValue.Text = arrValue[i];

                    row.AddView(ContentTextViewTitle);
                    row.AddView(ContentTextViewValue);

                    tbAccountInfo.AddView(row);

                }
            }
            catch (Exception ex)
            {
                // The exception message replaces XMLTable only so that it can be shown in the
                // toast.
                XMLTable = ex.Message;
                Toast.MakeText(this, "Table Parsing Error :" + XMLTable, ToastLength.Short).Show();
            }


        }


    }
}

namespace JalreTor
{
    /// <summary>
    /// Changes the stored login ID after checking the current password against the hash kept in
    /// CBSecFile1.
    /// </summary>
    [Activity(Label = "ChangeUserID")]
    public class ChangeUserIDActivity : Activity
    {
        private string Oficode;
        private string GlobalVariables = "";
        private string AppVersion = "";

        /// <summary>
        /// Pre-fills the login field with the "UserID" extra. The field stays editable and is only
        /// checked for being non-empty on save.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "ChangeUserID -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);
            SetContentView(Resource.Layout.activityChangeUserID);

            EditText eUserID = FindViewById<EditText>(Resource.Id.UserID);
            eUserID.Text = Intent.GetStringExtra("UserID");

            Button btnSave = FindViewById<Button>(Resource.Id.btn_change);
            btnSave.Click += btnSaveClick;


        }

        /// <summary>
        /// Checks the inputs in a fixed order, stops at the first failure with a toast, then checks
        /// the password, and only then writes anything.
        /// </summary>
        private void btnSaveClick(object sender, EventArgs e)
        {

            EditText UserIDLogin = FindViewById<EditText>(Resource.Id.UserID);
            EditText ePassword = FindViewById<EditText>(Resource.Id.ecPassword);
            EditText NewUserID = FindViewById<EditText>(Resource.Id.eUserIDNew);
            EditText NewUserIDConfirm = FindViewById<EditText>(Resource.Id.eUserIDNewConfirm);

            // Text on an EditText is normally "" rather than null. The null test covers both
            // cases.
            if ((UserIDLogin.Text == "") || (UserIDLogin.Text == null))
            {
                Toast.MakeText(this, "Enter your preferred Login ID", ToastLength.Short).Show();
                return;
            }

            if ((ePassword.Text == "") || (ePassword.Text == null))
            {
                Toast.MakeText(this, "Enter your Password", ToastLength.Short).Show();
                return;
            }

            if ((NewUserID.Text == "") || (NewUserID.Text == null))
            {
                Toast.MakeText(this, "Enter your New User ID", ToastLength.Short).Show();
                return;
            }

            if ((NewUserIDConfirm.Text == "") || (NewUserIDConfirm.Text == null))
            {
                Toast.MakeText(this, "Confirm New User ID", ToastLength.Long).Show();
                return;
            }

            // The comparison is exact and case-sensitive, so "abc" and "ABC" count as a mismatch.
            if (NewUserID.Text != NewUserIDConfirm.Text)
            {
                Toast.MakeText(this, "User ID Mismatch !", ToastLength.Short).Show();
                return;
            }



            ISharedPreferences preferences;
            string PrefFile = "CBSecFile1";
            preferences = GetSharedPreferences(PrefFile, FileCreationMode.Private);


            // A missing "Passwrd" key reads as "". The result then depends on how
            // CoreUtils.PasswordMatches handles an empty hash.
            string uPassword = preferences.GetString("Passwrd", "");
            if (!CoreUtils.PasswordMatches(uPassword, ePassword.Text))
            {
                Toast.MakeText(this, "Invalid Password", ToastLength.Short).Show();
                return;
            }

            ISharedPreferencesEditor editor = preferences.Edit();

            // The three writes and the flag go into a single editor and are applied together by
            // Commit.
            editor.PutString("UserID", NewUserID.Text);
            // The password does not change, but a new hash of the entered text is stored in place
            // of the old one.
            editor.PutString("Passwrd", CoreUtils.HashPassword(ePassword.Text));
            // FirstRun is set to false on every successful change.
            editor.PutBoolean("FirstRun", false);
            editor.Commit();
            Toast.MakeText(this, "User ID Successfully Changed", ToastLength.Short).Show();
        }

    }
}


namespace JalreTor
{

    /// <summary>
    /// Collects a login choice and returns it to the caller as LOGINOPTION ("PIN" or "BIOMETRIC"),
    /// LOGINPIN and LOGINVALIDITY ("TRUE"/"FALSE"). Every path sets Result.Ok, so the caller must
    /// read LOGINVALIDITY. The PIN is passed through without any checking here.
    /// </summary>
    [Activity(Label = "Security Login")]
    public class PINBiometricActivity : FragmentActivity
    {

        readonly string[] RequiredPermissions =
                   {
                    Manifest.Permission.ReadPhoneState,
                    Manifest.Permission.CallPhone,
                    Manifest.Permission.Internet,
                    Manifest.Permission.UseBiometric
                    };

        const int RequestPermissionsId = 0;

        /// <summary>
        /// The PIN dialog is shown first and stays up while the biometric prompt runs. Either path
        /// can end the activity, and whichever writes last decides the returned extras.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            await TryToGetPermissions();


            // One Intent is shared by every handler. PutExtra replaces a key's earlier value, so a
            // PIN entry made after a failed biometric attempt overwrites LOGINOPTION back to
            // "PIN".
            Intent retIntent = new Intent();

            AlertDialog pinDialog = new AlertDialog.Builder(this).Create();
            pinDialog.SetMessage("Enter PIN");
            pinDialog.SetCancelable(false);

            EditText myInput = new EditText(this);
            // NumberVariationPassword hides the digits as they are typed.
            myInput.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;

            pinDialog.SetView(myInput);

            // OK always reports validity "TRUE" along with the typed PIN, even when it is empty.
            // Checking the PIN is left to the caller.
            pinDialog.SetButton("OK", (o, args) =>
            {
                retIntent.PutExtra("LOGINOPTION", "PIN");
                retIntent.PutExtra("LOGINPIN", myInput.Text);
                retIntent.PutExtra("LOGINVALIDITY", "TRUE");
                SetResult(Result.Ok, retIntent);
                Finish();
            });
            // Cancel returns Result.Ok with validity "FALSE" and an empty PIN, not
            // Result.Canceled.
            pinDialog.SetButton2("Cancel", (o, args) =>
            {
                retIntent.PutExtra("LOGINOPTION", "PIN");
                retIntent.PutExtra("LOGINPIN", "");
                retIntent.PutExtra("LOGINVALIDITY", "FALSE");
                SetResult(Result.Ok, retIntent);
                Finish();
            });
            pinDialog.Show();


            // The biometric prompt is offered only when all four conditions hold: hardware is
            // present, a secure lock screen is set, a fingerprint is enrolled, and USE_FINGERPRINT
            // is granted. Otherwise only the PIN dialog is used.
            AndroidX.Core.Hardware.Fingerprint.FingerprintManagerCompat fingerprintManager =
                    AndroidX.Core.Hardware.Fingerprint.FingerprintManagerCompat.From(this);

            if (fingerprintManager.IsHardwareDetected)
            {
                if (((KeyguardManager)GetSystemService(Context.KeyguardService)).IsKeyguardSecure)
                {
                    if (fingerprintManager.HasEnrolledFingerprints)
                    {

                        if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Manifest.Permission.UseFingerprint) == Permission.Granted)
                        {
                            // The fingerprint plugin needs a resolver for the current activity to
                            // attach its prompt, so this one is registered before authenticating.
                            CrossFingerprint.SetCurrentActivityResolver(() => this);
                            var fingerprint = new Plugin.Fingerprint.FingerprintImplementation();

                            var dialogConfig = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Biometric", "login using biometric");

                            try
                            {
                                // The option and empty PIN are written before the await, so they
                                // stay in the Intent even if authentication throws.
                                retIntent.PutExtra("LOGINOPTION", "BIOMETRIC");
                                retIntent.PutExtra("LOGINPIN", "");
                                // A successful scan sets "TRUE" and closes the activity, which
                                // dismisses the still-open PIN dialog.
                                if ((await fingerprint.AuthenticateAsync(dialogConfig)).Authenticated)
                                {
                                    retIntent.PutExtra("LOGINVALIDITY", "TRUE");
                                    SetResult(Result.Ok, retIntent);
                                    Finish();
                                }
                                else
                                {
                                    // A failed scan records "FALSE" but does not finish, so the
                                    // user can still use the PIN dialog, which replaces this
                                    // result.
                                    retIntent.PutExtra("LOGINVALIDITY", "FALSE");
                                    SetResult(Result.Ok, retIntent);
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                        }

                    }

                }
            }



        }

        async Task TryToGetPermissions()
        {
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
                return;
            }
        }

        async Task GetPermissionsAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.ReadPhoneState) == Permission.Granted)
            {
                return;
            }

            if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadPhoneState))
            {
                //set alert for executing the task
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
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


        /// <summary>
        /// Closes the screen when READ_PHONE_STATE, the first requested permission, is denied. The
        /// caller then receives whatever result was set before that, which may be none.
        /// </summary>
        public override async void OnRequestPermissionsResult(
                   int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestPermissionsId)
            {
                if (grantResults[0] != Permission.Granted)
                {
                    Toast.MakeText(this, "Special permissions denied", ToastLength.Short).Show();
                    Finish();
                }
            }
        }



        /// <summary>
        /// Shows msgOut in a modal dialog that only its OK button closes.
        /// </summary>
        void showMessage(string msgOut)
        {
            AlertDialog errMsg = new AlertDialog.Builder(this).Create();
            errMsg.SetMessage(msgOut);
            errMsg.SetCancelable(false);
            errMsg.SetButton("OK", (s, v) =>
            {
                return;
            });
            errMsg.Show();
        }
    }
}
