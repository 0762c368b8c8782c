/*
 * Scans an NQR code with the ZXing camera scanner and parses it as EMVCo data. It then asks the
 * gateway for the merchant's status and details, settles the amount to pay, and opens
 * NQRCodePaymentConfirmActivity with the merchant names and numbers, the amount and the raw code.
 * The start button's handler hands the scan to HandleScanResult, which parses on the UI thread.
 * The gateway call, JSON parsing and amount choice then run on a worker thread that posts dialogs
 * back with RunOnUiThread. The activity has its own copies of DecodeEmvco and Right, matching
 * CoreUtils, and of GetDeviceId, matching NQRServices.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Widget;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using ZXing.Mobile;
using ZXing.Common;
using Android.Views;
using System.Collections.Generic;
using System.Threading;
using static Android.Views.View;
using JalreTor.Models;

namespace JalreTor
{
    [Activity(Label = "QRCode Transfer")]
    public class QRCodeTransferActivity : Activity 
    {

        string AccessString = "";

        string nqrCode = "";

        private string Oficode;
        private string GlobalVariables = "";
        private string AppVersion = "";

        protected override void  OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables=Intent.GetStringExtra("GlobalVariables");
            var coreUtils = new CoreUtils();
            this.AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            SetContentView(Resource.Layout.qrcodetransfer);

            Button startbutt = FindViewById<Button>(Resource.Id.btnStart);

            var closeImageButton = FindViewById<Button>(Resource.Id.btnClose);
            closeImageButton.Click += closeButton_click;

            Xamarin.Essentials.Platform.Init(this.Application);
            var scanner = new MobileBarcodeScanner();

            // Only QR codes are recognised, and AutoRotate lets the camera view follow the device
            // orientation.
            var scannerOption = new MobileBarcodeScanningOptions
            {
                AutoRotate = true,
                PossibleFormats = new List<ZXing.BarcodeFormat>
                 {
                    ZXing.BarcodeFormat.QR_CODE
                 }

            };

            // The overlay is inflated again on each press, so each scan gets a new flash button
            // wired to the same scanner's torch.
            startbutt.Click += async (object e, EventArgs l) =>
            {
                scanner.UseCustomOverlay = true;
                View zxingOverlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.layout_zxingoverlay, null);
                var flashButton = zxingOverlay.FindViewById<Button>(Resource.Id.btnFlashButton);

                flashButton.Click += (object sender, EventArgs s) =>
                {
                    scanner.ToggleTorch();
                };
                scanner.CustomOverlay = zxingOverlay;

                // Waits until a code is read or the scanner is closed; the await resumes on the UI
                // thread, where HandleScanResult runs.
                var result = await scanner.Scan(scannerOption);
                HandleScanResult(result, "VerifyDocument");

            };

        }
        /// <summary>
        /// A null result ends without a message. Blank text or a parse result other than "00" shows
        /// an alert; otherwise the gateway query starts.
        /// </summary>
        private void HandleScanResult(ZXing.Result result, string menuitem)
        {
            string dResponse;
            if (result == null)
            {
                return;
            }
            // Kept in a field so the confirmation screen receives the scanned text unchanged as
            // NQREmvCode.
            nqrCode = result.Text;
            if (string.IsNullOrWhiteSpace(nqrCode))
            {
                ShowMessage("Invalid NQR Image");
                return;
            }

            string retdesc = "";
            string iResult = "";
            Models.Emvco emvcoData = new Models.Emvco();
            try
            {
                iResult = DecodeEmvco(nqrCode, ref retdesc,ref emvcoData);
            }
            catch (Exception e)
            {
                ShowMessage("Exception :" + e.Message);
                return;
            }

            string responseCode = "";
            string responseDesc = "";
            string simserial = "";
            string userdevid = GetDeviceId(ref simserial);
            if (iResult != "00")
            {
                ShowMessage("Unable to Decode NQR Code");
                return;
            }


            var progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();


            // Uses the same layout as the onboarding message (tag, length, value), but the
            // sub-merchant length is written with plain ToString, e.g. an 11-character number
            // gives "_SubMerchantId11…". SubMerchantNumber comes from sub-object 01 of tag 26.
            string Mquery_RequestMsg =
                DateTime.Now.ToString("yyMMddHHmmss") + "MQDEVID" + (userdevid.Length.ToString().PadLeft(2, '0')) + userdevid +
                 "OFICODE" + (Oficode.Length.ToString("00")) + Oficode +
                 "SIMID" + (simserial.Length.ToString("00")) + simserial +
                  "USERID" + (Intent.GetStringExtra("UserID").Length.ToString("00")) + Intent.GetStringExtra("UserID") +
                  "_SubMerchantId" + emvcoData.SubMerchantNumber.Length.ToString() + emvcoData.SubMerchantNumber+
                 "CHANNEL011";

            // The status query blocks, so it runs off the UI thread. Only the dialogs are posted
            // back; JSON parsing and a direct StartConfirmation run on this worker thread.
            new Thread(new ThreadStart(delegate
            {
                var req = new GatewayToMFB.GatewayToMFB();
                try
                {
                    // On code "00", dResponse is read as JSON below; any other code shows
                    // dResponse itself as the message.
                    dResponse = req.NQR_Request_MerchantStatusQuery(Oficode, "0999", "<service-password>", Mquery_RequestMsg, ref responseCode, ref responseDesc);
                }
                catch (Exception e)
                {
                    // A failed call forces code "99", so the error branch below shows this text.
                    responseCode = "99";
                    dResponse = "Mobile Exception (QRCodeTransfer Activity)";
                }

                progress.Dismiss();
                if (responseCode != "00")
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        var glalert = new AlertDialog.Builder(this).Create();
                        glalert.SetMessage(dResponse);
                        glalert.SetCancelable(false);
                        glalert.SetButton("OK", (o, args) => { return; });
                        glalert.Show();
                    });
                    return;

                }
                // Parsed only after a "00" code. Its QrType and Amount feed the amount choice;
                // MerchantName, SubMerchantName, Mch_no and Sub_mch_no go to the next screen.
                var merchantDetailsResponse = JsonConvert.DeserializeObject<Models.MerchantStatusQueryResponse>(dResponse); 
                decimal dAmount = 0;
                // A QR type "11" code whose merchant record has QrType "0" asks the user for the
                // amount. Type "11" otherwise takes the merchant record's Amount, and any other
                // type uses tag 54 from the code.
                if (emvcoData.QRCodeType == "11")
                {
                    if (merchantDetailsResponse.QrType == "0")
                    {
                        RunOnUiThread(() =>
                        {
                        var alert = new AlertDialog.Builder(this).Create();
                        alert.SetMessage("Enter Amount to Pay");
                        alert.SetCancelable(false);
                        var myInput = new EditText(this);
                        // Accepts digits with a decimal point; a non-numeric entry shows the same
                        // dialog again.
                        myInput.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
                        alert.SetView(myInput);
                        alert.SetButton("OK",
                            (o, args) => { if (!decimal.TryParse(myInput.Text, out dAmount)) { alert.Show(); return; } StartConfirmation(); });
                        alert.SetButton2("Cancel", (o, args) => { return; });
                        alert.Show();
                        });
                        // Returns without starting confirmation; the dialog's OK button calls
                        // StartConfirmation itself.
                        return;
                    }
                    else
                    {
                        dAmount = System.Convert.ToDecimal(merchantDetailsResponse.Amount);
                    }

                }
                else
                {
                    dAmount = System.Convert.ToDecimal(emvcoData.Amount);
                }

                StartConfirmation();
                void StartConfirmation()
                {
                var Nextactivity = new Intent(this, typeof(NQRCodePaymentConfirmActivity));
                Nextactivity.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                Nextactivity.PutExtra("MerchantName", merchantDetailsResponse.MerchantName);
                Nextactivity.PutExtra("SubMerchantName", merchantDetailsResponse.SubMerchantName);
                // N2 gives two decimals with group separators in the current culture, e.g. 1234.5
                // becomes "1,234.50" under en-US.
                Nextactivity.PutExtra("Amount", dAmount.ToString("N2"));
                Nextactivity.PutExtra("Sub_mch_no", merchantDetailsResponse.Sub_mch_no);
                Nextactivity.PutExtra("Mch_no", merchantDetailsResponse.Mch_no);
                Nextactivity.PutExtra("Oficode", Oficode);
                Nextactivity.PutExtra("NQREmvCode", nqrCode);
                Nextactivity.PutExtra("GlobalVariables", GlobalVariables);
                StartActivity(Nextactivity);
                }
                return;

            })).Start();


        }
        private void closeButton_click(object sender, System.EventArgs e)
        {
            this.Finish();

        }


        /// <summary>
        /// Non-cancelable alert with one button. Its callers in HandleScanResult run on the UI
        /// thread, which dialogs need.
        /// </summary>
        void ShowMessage(string msgOut)
        {
            var alert = new AlertDialog.Builder(this).Create();
            alert.SetMessage(msgOut);
            alert.SetCancelable(false);
            alert.SetButton("OK", (o, args) => { return; });
            alert.Show();
        }
    /// <summary>
    /// Same tag-driven parser as CoreUtils.DecodeEmvco. It returns "00" or "99" with retdesc, and
    /// any parse exception is caught and reported as "99".
    /// </summary>
    public string DecodeEmvco(string emvcoCode, ref string retdesc, ref Emvco emvcoData)
        {
            try
            {
                if (string.IsNullOrEmpty(emvcoCode) == true)
                {
                    retdesc = "Empty input";
                    return "99";
                }
                if (emvcoCode.Length < 6)
                {
                    retdesc = "Invalid Input string";
                    return "99";
                }
                var messageStart = emvcoCode.Substring(0, 2);
                var endMessage = Right(emvcoCode, 4);
                if (messageStart != "00")
                {
                    retdesc = "Invalid Start or End message value";
                    return "99";

                }
                int pointer = 0;
                int codelen = emvcoCode.Length;
                string TagID = "";
                int TagLength = 0;
                string TagValue = "";
                // Stops four characters before the end, so a closing ID 63 with a four-character
                // value, starting 8 from the end, is still read. Each step moves pointer by 4 plus
                // the value length.
                while (pointer < (codelen - 4))
                {
                    TagID = emvcoCode.Substring(pointer, 2);
                    TagLength = System.Convert.ToInt32(emvcoCode.Substring(pointer + 2, 2));
                    TagValue = emvcoCode.Substring(pointer + 4, TagLength);
                    switch (TagID)
                    {
                        case "00":
                            emvcoData.MessageStart = TagValue;
                            break;
                        case "01":
                            emvcoData.QRCodeType = TagValue;
                            break;
                        case "15":
                            emvcoData.verificationCode = TagValue;
                            break;
                        case "26":
                            emvcoData.DomainReference = TagValue;
                            int pointer2 = 0;
                            int lenx2 = 0;
                            string TagID2 = "";
                            var len = TagValue.Length;
                            // Splits tag 26's value into sub-objects 00, 01 and 02 with the same
                            // ID, length, value layout.
                            while (pointer2 < len)
                            {
                                TagID2 = TagValue.Substring(pointer2, 2);
                                lenx2 = System.Convert.ToInt32(TagValue.Substring(pointer2 + 2, 2));
                                string Value2 = TagValue.Substring(pointer2 + 4, lenx2);
                                switch (TagID2)
                                {
                                    case "00":
                                        emvcoData.ReverseDomainName = Value2;
                                        break;
                                    case "01":
                                        emvcoData.SubMerchantNumber = Value2;
                                        break;
                                    case "02":
                                        emvcoData.OrderNumber = Value2;
                                        break;
                                }
                                pointer2 = pointer2 + 4 + lenx2;
                            }
                            break;
                        case "52":
                            emvcoData.MerchantCategoryCode = TagValue;
                            break;
                        case "53":
                            emvcoData.CurrencyNumber = TagValue;
                            break;
                        case "54":
                            emvcoData.Amount = TagValue;
                            break;
                        case "58":
                            emvcoData.CountryCode = TagValue;
                            break;
                        case "59":
                            emvcoData.MerchantName = TagValue;
                            break;
                        case "60":
                            emvcoData.CityName = TagValue;
                            break;
                        case "63":
                            emvcoData.EndOfMessage = TagValue;
                            break;
                    }
                    pointer = pointer + 4 + TagLength;
                }
                return "00";
            }
            catch (Exception e)
            {
                retdesc = "Exception:Invalid EMVCo Data";
                return "99";
            }
        }
        /// <summary>
        /// Last length characters of value, e.g. Right("ABCDEF", 4) is "CDEF"; a shorter value is
        /// returned whole, and null or empty gives "".
        /// </summary>
        public static String Right(string value, int length)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            else
            {
                return value.Length <= length ? value : value.Substring(value.Length - length);
            }
        }

        /// <summary>
        /// Above Android 9 (P), the Android ID is returned and copied into SimSerial. On 9 or
        /// lower, the IMEI and SIM serial are used when phone-state permission is granted and an
        /// IMEI exists; otherwise the Android ID again. A null SIM serial becomes "".
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string userdevid;
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                userdevid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial= userdevid;
            }
            else
            {
                TelephonyManager manager = (TelephonyManager)GetSystemService(Context.TelephonyService);
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && manager.Imei != null)
                {
                    userdevid = manager.Imei;
                    SimSerial = manager.SimSerialNumber ?? "";
                }
                else
                {
                    userdevid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = userdevid;
                }

            }

            return userdevid;

        }

    }
}
