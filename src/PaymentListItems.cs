/*
 * Shows the list of billers fetched from the gateway and opens BillsPaymentActivity for the one
 * tapped. OnCreate sends the biller request on a worker thread. On code 00 it parses the XML reply
 * into three parallel arrays of names, IDs and reference descriptions, then binds the names to the
 * list. OnListItemClick reads the same position from all three arrays and forwards the values as
 * extras, together with the caller's UserID, Oficode and GlobalVariables.
 */
using System;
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
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace JalreTor
{
    [Activity(Label = "Payment Options")]
    [Obsolete]
    public class PaymentListItems : ListActivity
    {
        /// <summary>
        /// Parallel arrays indexed by list position, filled in OnCreate and read in
        /// OnListItemClick.
        /// </summary>
        string[] BillerNames;
        string[] BillerIDs;
        string[] RefDescriptions;
        private string GlobalVariables = "";
        private string AppVersion = "";
        string Oficode;

        /// <summary>
        /// Loads the biller list under a non-cancelable progress dialog. The network call runs off
        /// the UI thread, and its result is applied through RunOnUiThread.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");    
            CoreUtils coreutils = new CoreUtils();
            AppVersion = coreutils.GetDataIn("APPVERSION", GlobalVariables);
            string response_code = ""; string response_desc = "";
            string SimSerial = "";
            string DevSerial = GetDeviceId(ref SimSerial);
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Loading.. Please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            Thread thread = new Thread(new ThreadStart(() =>
            {
                GatewayToMFB.GatewayToMFB obj = new GatewayToMFB.GatewayToMFB();
                // The biller request carries only this fixed literal, with no device or user
                // fields.
                string theRequestMsg = "SERVICECHANNEL06MOBILE";
                try
                {
                    var results = obj.Channels_RequestService("CHANNELS_GET_BILLERS", AppVersion, Oficode,
                      "0999", "<GATEWAY_PASSWORD>", theRequestMsg, ref response_code, ref response_desc);
                    string dResponse = results.ToString();
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        // Code 88 opens VersionUpdateActivity with the response text as dURL.
                        if (response_code == "88")
                        {
                            Intent i = new Intent(this, typeof(VersionUpdateActivity));
                            i.PutExtra("dURL", dResponse);
                            this.StartActivity(i);
                        }
                        if (response_code == "00")
                        {
                            try // Parse XML Message
                            {
                                // Each array is built from all matching child elements across
                                // every channels_billers element, in document order. Names, IDs
                                // and descriptions line up by position only when each
                                // channels_billers element has exactly one of each; a biller
                                // missing one shifts every later entry.
                                XElement xElem = XDocument.Parse(results).Root;
                                long crec = 0;
                                BillerNames = new string[xElem.Elements("channels_billers").Elements("billername").Count()];
                                foreach (XElement billernameElement in xElem.Elements("channels_billers").Elements("billername"))
                                {
                                    // Names are uppercased for display and are forwarded in
                                    // uppercase as SelectedBiller.
                                    BillerNames[crec] = billernameElement.Value.ToUpper();
                                    crec++;
                                }
                                crec = 0;
                                BillerIDs = new string[xElem.Elements("channels_billers").Elements("billerid").Count()];
                                foreach (XElement billeridElement in xElem.Elements("channels_billers").Elements("billerid"))
                                {
                                    BillerIDs[crec] = billeridElement.Value;
                                    crec++;
                                }
                                crec = 0;
                                RefDescriptions = new string[xElem.Elements("channels_billers").Elements("refdescription").Count()];
                                foreach (XElement refdescriptionElement in xElem.Elements("channels_billers").Elements("refdescription"))
                                {
                                    RefDescriptions[crec] = refdescriptionElement.Value;
                                    crec++;
                                }
                                // Until the adapter is set the list has no rows, so
                                // OnListItemClick cannot reach the arrays before they are filled.
                                ListAdapter = new ArrayAdapter<string>(this, Resource.Layout.Rows, BillerNames);
                            }
                            catch (Exception exp)
                            {
                                // A malformed reply leaves the list empty and shows the parser's
                                // message.
                                dResponse = exp.Message;
                                Toast.MakeText(this, "Parsing failed :" + dResponse, ToastLength.Short).Show();
                            }
                        }
                        if (response_code != "00" && response_code != "88")
                        {
                            Toast.MakeText(this, "Call failed :" + dResponse, ToastLength.Short).Show();
                        }
                    });

                }
                catch (Exception exp)
                {
                    progress.Dismiss();
                    // Exceptions from the gateway call end here. The toast is posted to the UI
                    // thread.
                    string dResponse = exp.Message;
                    RunOnUiThread(() => Toast.MakeText(this, "Call failed :" + dResponse, ToastLength.Short).Show());
                }
            }));
            thread.Start();
        }

        /// <summary>
        /// Passes the tapped biller to BillsPaymentActivity, which uses SelectedBillerID as its
        /// biller ID and SelectedRefDescription as the label and prompt for the reference field.
        /// UserID, Oficode and GlobalVariables are passed through unchanged.
        /// </summary>
        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            string selectID = BillerIDs[position];
            string selectedBiller = BillerNames[position];
            string selectedRefDescription = RefDescriptions[position];
            Intent nxfer = new Intent(this, typeof(BillsPaymentActivity));
            nxfer.PutExtra("UserID", Intent.GetStringExtra("UserID"));
            nxfer.PutExtra("SelectedBillerID", selectID);
            nxfer.PutExtra("SelectedBiller", selectedBiller);
            nxfer.PutExtra("SelectedRefDescription", selectedRefDescription);
            nxfer.PutExtra("Oficode", Oficode);
            nxfer.PutExtra("GlobalVariables", GlobalVariables);
            this.StartActivity(nxfer);
        }

        /// <summary>
        /// Same identifier choice as BillsPaymentActivity.GetDeviceId. Above P it uses the Android
        /// ID; otherwise it uses the IMEI and SIM serial when READ_PHONE_STATE is granted and an
        /// IMEI exists, and the Android ID for both when not.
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
