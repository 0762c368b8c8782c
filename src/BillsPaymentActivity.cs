/*
 * Lets the user choose a payment item for the biller picked on the previous screen and pay it from
 * a savings or current account. OnCreate fetches the biller's payment items from the gateway on a
 * worker thread and fills a spinner from four parallel arrays. HandleItemSelected copies the
 * chosen item's amount into the amount box. BillsProceed validates the form and asks for
 * confirmation; CollectPINandProceed then starts PINBiometricActivity, and OnActivityResult passes
 * its returned login values to ProcessBillsPayment, which sends the payment request and shows the
 * gateway's answer. Both gateway requests are strings of tag, two-digit length and value, and
 * carry the identifiers from GetDeviceId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalreTor.GatewayToMFB;
using Xamarin.Essentials;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using ZXing.Mobile;
using Android.Content.Res;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalreTor
{
    [Activity(Label = "Bill/Services Payment")]
	public class BillsPaymentActivity : Activity
	{
        /// <summary>
        /// Parallel arrays filled in OnCreate and indexed by spinner position. Index 0 holds the
        /// "Select Service Type" prompt, and its ID and amount entries are never set, which
        /// BillsProceed relies on to reject the prompt row.
        /// </summary>
        private string[] PaymentNames;
        private string[] PaymentIDs;
        /// <summary>
        /// Kept as the raw gateway strings. Every display divides them by 100, so "150000" appears
        /// as 1500.
        /// </summary>
        private string[] PaymentAmounts;
        /// <summary>
        /// True where the gateway marks the item's amount as fixed, which disables the amount box
        /// for that row.
        /// </summary>
        private bool[] isAmountFixed;
        /// <summary>
        /// Settings string passed in by the caller; CoreUtils.GetDataIn reads named values such as
        /// APPVERSION and SOLUTIONNAME from it.
        /// </summary>
        private string GlobalVariables = "";
        private string AppVersion = "";
        private string Oficode;
        /// <summary>
        /// Biller ID taken from the SelectedBillerID extra. It is sent as BILLERID and BILLERNAME
        /// and is the prefix of the service code.
        /// </summary>
        private string ServiceProvider = "";
        /// <summary>
        /// Number of spinner rows, which is the number of payment items plus one for the prompt
        /// row.
        /// </summary>
        private long numberOfItems;

        /// <summary>
        /// Reads the caller's extras, then loads the payment items on a background thread under a
        /// non-cancelable progress dialog, and applies the results back on the UI thread. The
        /// button handlers are attached right away, before the load finishes.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");    
            CoreUtils coreutils = new CoreUtils();
            AppVersion = coreutils.GetDataIn("APPVERSION", GlobalVariables);
            Title = "Bill/Services -" + coreutils.GetDataIn("SOLUTIONNAME", GlobalVariables);
            // These locals are captured by the worker lambda and passed by ref to the gateway
            // call, so the values it writes are visible to the RunOnUiThread callback.
            string response_code = ""; string response_desc = "";
            string SimSerial = "";
            // Returns the device id and fills SimSerial through the ref parameter; both go into
            // the request.
            string DevSerial = GetDeviceId(ref SimSerial);
            ServiceProvider = Intent.GetStringExtra("SelectedBillerID");
            SetContentView(Resource.Layout.BillsPayment);
            Spinner payments = FindViewById<Spinner>(Resource.Id.BillersList);
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Loading Payment Items please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
            Thread thread = new Thread(new ThreadStart(() =>
            {
                GatewayToMFB.GatewayToMFB obj = new GatewayToMFB.GatewayToMFB();
                // After a 12-character yyMMddHHmmss timestamp, each field is a tag, then the
                // value's length as two digits, then the value; for example an Oficode of "1234"
                // becomes OFICODE041234. The two-digit length holds only for values under 100
                // characters. The message ends with a fixed literal suffix.
                string theRequestMsg =
                   DateTime.Now.ToString("yyMMddHHmmss") + "NADEVID" + DevSerial.Length.ToString("00") + DevSerial + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial +
                   "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "BILLERID" + ServiceProvider.Length.ToString("00") + ServiceProvider + "CHANNEL011SERVICECHANNEL06MOBILE";
                try
                {
                    // Blocks this worker thread. response_code and response_desc come back through
                    // ref and choose the branch below.
                    string dResponse = obj.Channels_RequestService("CHANNELS_GET_PAYMENT_ITEMS", AppVersion, Oficode,
                      "0999", "<GATEWAY_PASSWORD>", theRequestMsg, ref response_code, ref response_desc).ToString();
                    RunOnUiThread(() =>
                    {
                        // Code 88 hands the response text to VersionUpdateActivity as dURL, and
                        // this activity stays open behind it.
                        if (response_code == "88")
                        {
                            Intent i = new Intent(this, typeof(VersionUpdateActivity));
                            i.PutExtra("dURL", dResponse);
                            this.StartActivity(i);
                        }
                        if (response_code == "00")
                        {
                            // Any parse or conversion failure in this block is caught and shown as
                            // a toast, leaving the spinner empty. One example is a missing key,
                            // which makes the indexer return null.
                            try
                            {
                                // The first pass only counts the entries of the paymentitems array
                                // so the arrays can be sized. Three items give numberOfItems 4,
                                // with the items stored at indexes 1 to 3.
                                long crec = 0;
                                IList<JToken> result = JObject.Parse(dResponse).Children().ToList();
                                foreach (JProperty property in result)
                                {
                                    if (property.Name == "paymentitems")
                                    {
                                        foreach (JObject propertyItems in property.Value)
                                        {
                                            crec++;
                                        }
                                    }
                                }
                                numberOfItems = crec+1;
                                crec = 1;
                                PaymentNames = new string[numberOfItems];
                                PaymentIDs = new string[numberOfItems];
                                PaymentAmounts = new string[numberOfItems];
                                isAmountFixed = new bool[numberOfItems];

                                // Row 0 is the prompt shown before a choice is made.
                                PaymentNames[0] = "Select Service Type";
                                PaymentIDs[crec] = "00";
                                PaymentAmounts[crec] = "0";
                                isAmountFixed[crec] = false;

                                // The second pass fills each row from one item's paymentitemid,
                                // paymentitemname, amount and isAmountFixed values. isAmountFixed
                                // must be text that Convert.ToBoolean accepts, such as True or
                                // false.
                                foreach (JProperty property in result)
                                {
                                    if (property.Name == "paymentitems")
                                    {
                                        foreach (JObject propertyItems in property.Value)
                                        {
                                            var PaymentItemID = propertyItems["paymentitemid"].ToString();
                                            var PaymentItemName = propertyItems["paymentitemname"].ToString();
                                            var PaymentItemAmt = propertyItems["amount"].ToString();
                                            var fixedAmt = Convert.ToBoolean(propertyItems["isAmountFixed"].ToString());

                                            // The label shows the amount divided by 100, so an
                                            // item named Water with amount 150000 appears as
                                            // Water(1500).
                                            PaymentNames[crec] = PaymentItemName + "(" + (Convert.ToDecimal(PaymentItemAmt)/100M) + ")";
                                            PaymentIDs[crec] = PaymentItemID;
                                            PaymentAmounts[crec] = PaymentItemAmt;
                                            isAmountFixed[crec] = fixedAmt;

                                            crec++;
                                        }
                                    }
                                }
                                FindViewById<TextView>(Resource.Id.lblBillerName).Text = Intent.GetStringExtra("SelectedRefDescription");
                                ArrayAdapter<string> ad = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, PaymentNames);
                                payments.Adapter = ad;
                                // The handler is attached only after the arrays are filled and the
                                // adapter is set.
                                payments.ItemSelected += HandleItemSelected;
                            }
                            catch (Exception exp)
                            {
                                dResponse = exp.Message;
                                Toast.MakeText(this, "Call failed :" + dResponse, ToastLength.Short).Show();
                            }
                        }
                        // Any other code shows the raw response text.
                        if (response_code != "00" && response_code != "88")
                        {
                            Toast.MakeText(this, "Call failed :" + dResponse, ToastLength.Short).Show();
                        }
                    });

                }
                catch (Exception exp)
                {
                    progress.Dismiss();
                    // Reached when the gateway call throws. The toast is posted to the UI thread
                    // because Android toasts must be shown from there.
                    string dResponse = exp.Message;
                    RunOnUiThread(() => Toast.MakeText(this, "Call failed :" + dResponse, ToastLength.Short).Show());
                }
                progress.Dismiss();
            }));
            thread.Start();
            FindViewById<Button>(Resource.Id.btnProceed).Click += BillsProceed;
            FindViewById<Button>(Resource.Id.btnReset).Click += resetformclicked;
        }
        /// <summary>
        /// Copies the selected row's stored amount, divided by 100, into the amount box and locks
        /// the box for fixed-amount items. For the prompt row the amount entry is null, which
        /// Convert.ToDecimal turns into 0, and the box stays editable.
        /// </summary>
        private void HandleItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            EditText PaymentAmount = FindViewById<EditText>(Resource.Id.txtAmount);
            PaymentAmount.Text = Convert.ToString(Convert.ToDecimal(PaymentAmounts[e.Position]) / 100M);
            PaymentAmount.Enabled = !isAmountFixed[e.Position];
        }
        /// <summary>
        /// Clears only the reference number box; the spinner selection and the amount are left as
        /// they are.
        /// </summary>
        void resetformclicked(object sender, EventArgs e)
        {
            TextView txtMeterNo = FindViewById<TextView>(Resource.Id.txtMeterNo);
            txtMeterNo.Text = "";
        }

        /// <summary>
        /// Checks in turn that a reference number is entered, that a real payment item is chosen
        /// and that the amount parses as a positive decimal. It stops with a toast at the first
        /// failure, and otherwise asks for confirmation before the PIN step.
        /// </summary>
        void BillsProceed(object sender, EventArgs e)
        {
            EditText txtMeterNo = FindViewById<EditText>(Resource.Id.txtMeterNo);
            Spinner payments = FindViewById<Spinner>(Resource.Id.BillersList);
            if (txtMeterNo.Text == null || txtMeterNo.Text == "")
            {
                // The toast text is the biller's reference description, which names the missing
                // field.
                Toast.MakeText(this, Intent.GetStringExtra("SelectedRefDescription"), ToastLength.Short).Show();
                return;
            }
            // With an ArrayAdapter the item id equals the position, so it indexes the parallel
            // arrays directly. The prompt row at 0 has a null ID and is rejected.
            var selIndex = payments.SelectedItemId;
            if (PaymentIDs[selIndex] == null || PaymentIDs[selIndex] == "")
            {
                Toast.MakeText(this, "Select Payment Item ", ToastLength.Short).Show();
                return;
            }
            EditText txtAmount = FindViewById<EditText>(Resource.Id.txtAmount);
            // The amount is read from the box, so the amount checked here and later sent is the
            // one in the box, which the user can edit when the item is not fixed.
            if (!decimal.TryParse(txtAmount.Text, out decimal billAmount) || billAmount <= 0.00M)
            {
                Toast.MakeText(this, "Enter Amount ", ToastLength.Short).Show();
                return;
            }
            AlertDialog dConfirm = new AlertDialog.Builder(this).Create();
            string cString = "\n";
            cString = cString + Intent.GetStringExtra("SelectedRefDescription") + " : " + txtMeterNo.Text + "\n";
            cString = cString + "Service Type  : " + PaymentNames[selIndex] + "\n";
            cString = cString + "Service Amount: " + txtAmount.Text + "\n\n";
            cString = cString + "Sure you want to proceed with this payment ?";
            dConfirm.SetMessage(cString);
            dConfirm.SetCancelable(false);
            // Only Yes continues to the PIN step; No just closes the dialog.
            dConfirm.SetButton("Yes", (object o, DialogClickEventArgs args) =>
            {
                CollectPINandProceed();
            });
            dConfirm.SetButton2("No", (s, ev) => { });
            dConfirm.Show();
        }

        /// <summary>
        /// Receives the result of PINBiometricActivity. Any result other than Ok, such as the user
        /// backing out, ends the flow without paying.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode != Result.Ok)
            {
                return;
            }
            string LOGINOPTION = data.GetStringExtra("LOGINOPTION");
            string LOGINPIN = data.GetStringExtra("LOGINPIN");
            string LOGINVALIDITY = data.GetStringExtra("LOGINVALIDITY");
            ProcessBillsPayment(LOGINOPTION, LOGINPIN, LOGINVALIDITY);
        }

        /// <summary>
        /// Request code 8 starts the PIN or biometric prompt, and its answer arrives in
        /// OnActivityResult.
        /// </summary>
        private void CollectPINandProceed()
        {
            Intent nxfer = new Intent(this, typeof(PINBiometricActivity));
            StartActivityForResult(nxfer, 8);
        }

        /// <summary>
        /// Builds the payment request from the current form on the UI thread, sends it on a worker
        /// thread and shows the gateway's answer in a dialog. A biometric login whose validity is
        /// FALSE stops here without any message.
        /// </summary>
        private void ProcessBillsPayment(string loginOption, string lpin, string loginValidity)
        {
            if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }
            string SimSerial = "";
            string devSerial = GetDeviceId(ref SimSerial);
            EditText txtMeterNo = FindViewById<EditText>(Resource.Id.txtMeterNo);

            Spinner payments = FindViewById<Spinner>(Resource.Id.BillersList);
            var selIndex = payments.SelectedItemId;
            var pitemID = PaymentIDs[selIndex];
            var pitemAmount = Convert.ToString(Convert.ToDecimal(PaymentAmounts[selIndex]));

            RadioButton savings = FindViewById<RadioButton>(Resource.Id.rbSavings);
            RadioButton current = FindViewById<RadioButton>(Resource.Id.rbCurrent);
            EditText paymentAmount = FindViewById<EditText>(Resource.Id.txtAmount);

            // The service code is the biller ID followed by the item ID; for example, biller 123
            // and item 45 give 12345.
            string cde = ServiceProvider + pitemID;
            string acctType;
            // Any state other than Savings checked, including neither button checked, sends
            // Current.
            if (savings.Checked == true)
            {
                acctType = "Savings";
            }
            else
            {
                acctType = "Current";
            }
            string response_code = ""; string response_desc = "";

            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            string remark = "Bills Payment";

            // Built here rather than on the worker thread because it reads view text. It uses the
            // same tag, two-digit length and value layout as the item request: SECPARM carries the
            // PIN returned by PINBiometricActivity, CARDNO the reference number and TRAAMT the
            // amount text exactly as typed.
            string theRequestMsg =
                DateTime.Now.ToString("yyMMddHHmmss") + "T3DEVID" + devSerial.Length.ToString("00") + devSerial + "LOGINOPTION" + loginOption.Length.ToString("00") + loginOption + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial +
            "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +"ACCTTYPE" + acctType.Length.ToString("00") + acctType +
            "SECPARM" + lpin.Length.ToString("00") + lpin + "TRAREM" + remark.Length.ToString("00") + remark + "BILLERNAME" + ServiceProvider.Length.ToString("00") + ServiceProvider + "CARDNO" + txtMeterNo.Text.Length.ToString("00") + txtMeterNo.Text +
            "SERVICECODE" + cde.Length.ToString("00") + cde + "TRAAMT" + paymentAmount.Text.Length.ToString("00") + paymentAmount.Text + "CHANNEL011SERVICECHANNEL06MOBILEBENEFLAG01N";

            Thread thread = new Thread(new ThreadStart(() =>
            {
                string dResponse;
                GatewayToMFB.GatewayToMFB obj = new GatewayToMFB.GatewayToMFB();
                try
                {
                    dResponse = obj.Channels_RequestService("CHANNELS_SERVICE_PAYMENT", AppVersion, Oficode,
                      "0999", "<GATEWAY_PASSWORD>", theRequestMsg, ref response_code, ref response_desc).ToString();
                }
                catch (Exception)
                {
                    // A failed call is reported as 99 with a fixed description, so the result
                    // dialog below still appears.
                    dResponse = "99";
                    response_desc = "Exception BillsPaymentActivity";
                }
                RunOnUiThread(() =>
                {
                    // The dialog is shown for every outcome, including code 88, and combines the
                    // response text with the description.
                    progress.Dismiss();
                    if (response_code == "88")
                    {
                        Intent i = new Intent(this, typeof(VersionUpdateActivity));
                        i.PutExtra("dURL", dResponse);
                        this.StartActivity(i);
                    }
                    AlertDialog ddlg = new AlertDialog.Builder(this).Create();
                    ddlg.SetMessage(dResponse + ": " + response_desc);
                    ddlg.SetCancelable(false);
                    ddlg.SetButton("OK", (s, ev) =>
                    {
                        // Only a response text of exactly 00 closes this screen after OK. Any
                        // other answer leaves the form open for another try.
                        if (dResponse == "00")
                        {
                            this.Finish();
                        }
                    });
                        ddlg.Show();
                });

            }));
            thread.Start();

            
        }

        string FindResponse(string thestring)
        {
            string tString = "";
            for (int i = 0; i <= thestring.Length - 16; i++)
            {
                if ((thestring.Substring(i, 14)).ToUpper() == "<RESPONSECODE>")
                {
                    tString = thestring.Substring((i + 14), 2);
                    break;
                }
            }
            return tString;
        }

        string FindresponseDesc(string rCode)
        {
            string dResponse = "Unknown Error";
            switch (rCode)
            {
                case "00":
                    dResponse = "00-Operation Successful !";
                    break;
                case "05":
                    dResponse = "05-Invalid PIN";
                    break;
                case "07":
                    dResponse = "07-Invalid Account";
                    break;
                case "39":
                    dResponse = "39-Invalid Token";
                    break;
                case "37":
                    dResponse = "37-Biller Item Not Found";
                    break;
                case "30":
                    dResponse = "30-Processing";
                    break;
                case "21":
                    dResponse = "21-Smart Card Incorrect";
                    break;
                case "22":
                    dResponse = "22-Customer ID is Null";
                    break;
                case "28":
                    dResponse = "28-Biller Not Found";
                    break;
                case "29":
                    dResponse = "29-Payment Item Not Found";
                    break;
                case "23":
                    dResponse = "23-Bouquet Invalid";
                    break;
                case "24":
                    dResponse = "24-Insufficient Fund";
                    break;
                case "25":
                    dResponse = "25-Unknown Error";
                    break;
                case "26":
                    dResponse = "26-Account Suspended";
                    break;
                case "27":
                    dResponse = "27-Transaction Limit Exceeded";
                    break;
                case "31":
                    dResponse = "31-Service Unavailable";
                    break;
                case "32":
                    dResponse = "32-Unauthorized";
                    break;
                case "33":
                    dResponse = "33-Authentication Required";
                    break;
                case "34":
                    dResponse = "34-Accepted";
                    break;
                case "35":
                    dResponse = "35-Invalid Amount";
                    break;
                case "36":
                    dResponse = "36-Source Account Not Registered";
                    break;
                case "38":
                    dResponse = "38-Incomplete Parameter";
                    break;
                case "40":
                    dResponse = "Phone number already registed";
                    break;
                case "41":
                    dResponse = "41-Duplicate Reference";
                    break;
                case "42":
                    dResponse = "42-Activate Required";
                    break;
                case "43":
                    dResponse = "43-Invalid Security Answer";
                    break;
                default:
                    dResponse = "96-System Malfunction";
                    break;

            }
            return dResponse;
        }
        /// <summary>
        /// Picks the identifiers sent to the gateway. Above Android P, the Android ID is used for
        /// both the device id and SimSerial. On P and below, the IMEI and SIM serial are used when
        /// READ_PHONE_STATE is granted and an IMEI is available, with a null SIM serial becoming
        /// empty; otherwise the Android ID fills both.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string deviceId;
            if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.P)
            {
                deviceId = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = deviceId;
            }
            else
            {
                Android.Telephony.TelephonyManager manager = (Android.Telephony.TelephonyManager)GetSystemService(Context.TelephonyService);

                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && manager.Imei != null)
                {
                    deviceId = manager.Imei;
                    SimSerial = manager.SimSerialNumber ?? "";
                }
                else
                {
                    deviceId = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = deviceId;
                }
            }
            return deviceId;
        }

    }
}
