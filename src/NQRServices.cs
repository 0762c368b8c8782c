/*
 * Hosts the NQR menu. Three buttons open the send-payment scanner and two QR display screens, each
 * given the user ID, office code and GlobalVariables from this activity's own intent. The fourth
 * opens PINBiometricActivity for a result, and the returned login option, PIN and validity drive
 * an onboarding request to the gateway. That request is a timestamped, length-prefixed message
 * sent on a background thread behind a non-cancelable spinner, and the gateway's description is
 * then shown in an alert on the UI thread. The file also holds CoreUtils: the EMVCo QR parser, the
 * length-prefixed field reader and writer, and the PBKDF2 password hashing used by the login
 * screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Widget;
using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Threading;
using static Android.Views.View;


namespace JalreTor
{
    [Activity(Label = "NQRServices")]
    public class NQRServices : Activity
    {
           private string GlobalVariables = "";
        string AppVersion = "";
        private string Oficode;
        private string userID;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");

            userID = Intent.GetStringExtra("UserID");
            var coreUtils = new CoreUtils();
            this.AppVersion = coreUtils.GetDataIn("APPVERSION",GlobalVariables);

            SetContentView(Resource.Layout.NQRBanking);

            Button sendNQRPayment = FindViewById<Button>(Resource.Id.btnSendNQRPayment);
            sendNQRPayment.Click += btnNQRPaymentClicked;

            
           var receiveNQRPayment = FindViewById<Button>(Resource.Id.btnReceiveNQRPayment);
            receiveNQRPayment.Click += btnReceiveNQRPaymentClicked;

            Button displayNQR = FindViewById<Button>(Resource.Id.btnDisplayNQR);
            displayNQR.Click += btnDisplayNQRClicked;

            Button activateNQR = FindViewById<Button>(Resource.Id.btnActivateNQR);
            activateNQR.Click += btnActivateNQRClicked;

        }
        /// <summary>
        /// Handles results for any request code. Only Result.Ok goes on, and the returned intent
        /// has to carry LOGINOPTION, LOGINPIN and LOGINVALIDITY for the onboarding message.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {

            if (resultCode != Result.Ok)
            {
                return;
            }
            string LoginOption = data.GetStringExtra("LOGINOPTION");
            string LoginPIN = data.GetStringExtra("LOGINPIN");
            string LoginValidity = data.GetStringExtra("LOGINVALIDITY");
           
            RequestNQROnboarding(LoginOption, LoginPIN, LoginValidity);
        }

        private void btnActivateNQRClicked(object sender, System.EventArgs e)
        {
            Intent logint = new Intent(this, typeof(PINBiometricActivity));
            // 0x11 is the request code; OnActivityResult does not check it, so any OK result
            // returning to this activity is treated as an activation.
            StartActivityForResult(logint, 0x11);

            
        }
        private void btnDisplayNQRClicked(object sender, System.EventArgs e)
        {
            Intent displaynqr = new Intent(this, typeof(DisplayNQR));
            displaynqr.PutExtra("UserID", Intent.GetStringExtra("UserID"));
            displaynqr.PutExtra("Oficode", Oficode);
            displaynqr.PutExtra("GlobalVariables", GlobalVariables);
            StartActivity(displaynqr);
        }
        private void btnReceiveNQRPaymentClicked(object sender, System.EventArgs e)
        {
            Intent nextact = new Intent(this, typeof(DisplayDynamicNQR));
            nextact.PutExtra("UserID", Intent.GetStringExtra("UserID"));
            nextact.PutExtra("Oficode", Oficode);
            nextact.PutExtra("GlobalVariables", GlobalVariables);
            StartActivity(nextact);
        }
        private void btnNQRPaymentClicked(object sender, System.EventArgs e)
        {
            Intent nextact = new Intent(this, typeof(QRCodeTransferActivity));
            nextact.PutExtra("UserID", Intent.GetStringExtra("UserID"));
            nextact.PutExtra("Oficode", Oficode);
            nextact.PutExtra("GlobalVariables", GlobalVariables);            
            StartActivity(nextact);
        }
        /// <summary>
        /// Reads ten fields by position, not by tag. Returns "00" on success, or "99" with retdesc
        /// set for empty input, fewer than six characters, or a start other than "00". There is no
        /// catch, so a non-numeric length or a string too short for any Substring throws to the
        /// caller.
        /// </summary>
        public string DecodeEmvco(string emvcoCode,ref string retdesc, ref Models.Emvco emvcoData)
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
            var endMessage = NQRServices.Right(emvcoCode, 4);
            if (messageStart != "00")
            {
                retdesc = "Invalid Start or End message value";
                return "99";

            }
            // ptr points at the two length digits of a field and skips its ID. Starting at 8 fits
            // a string whose first object takes six characters, e.g. "000201": ID 00 at 0, length
            // 02 at 2, value at 4, next ID at 6, its length at 8.
            var ptr = 8;
            int fieldlength = 0;
            var fieldvalue = "";
            var domainreversedomain = "";
            // Each pass moves ptr past the 2 length digits, the value and the next 2-character ID.
            // With ptr 8 and length 02, the value sits at 10–11, the next ID at 12 and the next
            // length at 14.
            for (int i = 1; i <= 10; i++,ptr=ptr+fieldlength+4)
            {
                fieldlength = System.Convert.ToInt16(emvcoCode.Substring(ptr, 2));

                fieldvalue = emvcoCode.Substring(ptr + 2, fieldlength);
                // Keeps the first field's value, which later decides whether an order number is
                // read.
                if (i == 1)
                {
                    domainreversedomain = fieldvalue;
                }
                switch (i)
                {
                    case 1:
                        emvcoData.QRCodeType = fieldvalue;
                        break;
                    case 2:
                        emvcoData.RecordReference = fieldvalue;
                        break;
                    case 3:
                        emvcoData.DomainReference = fieldvalue;
                        break;
                    case 4:
                        emvcoData.MerchantCategoryCode = fieldvalue;
                        break;
                    case 5:
                        emvcoData.CurrencyNumber = fieldvalue;
                        break;
                    case 6:
                        emvcoData.Amount = fieldvalue;
                        break;
                    case 7:
                        emvcoData.CountryCode = fieldvalue;
                        break;
                    case 8:
                        emvcoData.MerchantName = fieldvalue;
                        break;
                    case 9:
                        emvcoData.CityName = fieldvalue;
                        break;
                    case 10:
                        emvcoData.EndOfMessage = fieldvalue;
                        break;
                }

            }

            // The third field is cut at fixed offsets: characters 0–25 become ReverseDomainName
            // and 26–36 become SubMerchantNumber, so that field must be at least 37 characters
            // long.
            emvcoData.ReverseDomainName = emvcoData.DomainReference.Substring(0, 26);
            emvcoData.SubMerchantNumber = emvcoData.DomainReference.Substring(26, 11);
            // When the first field is "11", no order number is taken. Otherwise 30 characters from
            // offset 41 are taken, which needs a third field of at least 71 characters.
            if (domainreversedomain == "11")
            {
                emvcoData.OrderNumber = "";
            }
            else
            {
                emvcoData.OrderNumber = emvcoData.DomainReference.Substring(41, 30);
            }

            emvcoData.MessageStart = messageStart;
            // Replaces the value stored for field ten with the last four characters of the whole
            // string.
            emvcoData.EndOfMessage = endMessage;
            return "00";
        }
        /// <summary>
        /// Returns the last length characters, e.g. Right("ABCDEF", 4) is "CDEF". A shorter value
        /// comes back whole, and null or empty gives an empty string.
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
        public void RequestNQROnboarding(string loginOption,string lpin,string loginValidity)
        {

                        // A BIOMETRIC login marked invalid ends here without any message; every
                        // other combination goes on to the gateway.
                        if (loginOption == "BIOMETRIC" && loginValidity == "FALSE")
            {
                return;
            }
            string simserial = "";
            string userdevid = GetDeviceId(ref simserial);
            string RequestMsg;
            string responseCode = "";
            string responseDesc = "";
            

            // After a 12-digit yyMMddHHmmss timestamp, each field is a tag, a two-digit length and
            // the value; Oficode "ABC" adds "OFICODE03ABC". The fixed parts use the same layout:
            // SERVICECHANNEL with length 06 and value MOBILE, TRAAMT with length 03 and value 100.
            // A value of 100 or more characters gets a three-digit length.
            RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "NADEVID" + (userdevid.Length.ToString().PadLeft(2, '0')) + userdevid +
                "LOGINOPTION" + (loginOption.Length.ToString().PadLeft(2, '0')) + loginOption+ 
                "OFICODE" + (Oficode.Length.ToString("00")) + Oficode +
                 "SIMID" + (simserial.Length.ToString("00")) + simserial +
                  "USERID" + (Intent.GetStringExtra("UserID").Length.ToString("00")) + Intent.GetStringExtra("UserID") +
                  "SERVICECHANNEL06MOBILESECPARM" + (lpin.Length.ToString("00")) + lpin +
                 "TRAAMT03100";



            // Not cancelable, so the screen stays blocked until the worker thread's posted
            // callback dismisses it.
            var progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait.");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
             // The gateway call blocks, so it runs on a separate thread; responseCode and
             // responseDesc are filled through ref parameters.
             new Thread(new ThreadStart(delegate
            {
                var req = new GatewayToMFB.GatewayToMFB();
                try
                {
                    
                    req.NQR_Request_Client_Onboarding(Oficode, userID, "<service-password>", RequestMsg, ref responseCode, ref responseDesc);
                }
                catch (Exception e)
                {
                    // Any failure replaces the description with a fixed connection message; only
                    // responseDesc is shown, never responseCode.
                    responseDesc = "99: Exception (Unable to Connect to cloud bridge)";
                }

                // Dialogs may only be touched on the UI thread, so closing the spinner and showing
                // the result are posted back to it.
                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    var glalert = new AlertDialog.Builder(this).Create();
                    glalert.SetMessage(responseDesc);
                    glalert.SetCancelable(false);
                    glalert.SetButton("OK", (o, args) => { return; });
                    glalert.Show();
                });

            })).Start();


        }
        /// <summary>
        /// Above Android 9 (P), the Android ID is returned and also written to SimSerial. On 9 or
        /// lower, the IMEI and SIM serial are used when phone-state permission is granted and an
        /// IMEI exists; otherwise the Android ID is used for both again. A null SIM serial becomes
        /// "", so the message can always write its length.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string userdevid;
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                userdevid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                SimSerial = userdevid;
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
    /// <summary>
    /// Shared helpers used by the activities: EMVCo parsing, reading and writing length-prefixed
    /// fields, and password hashing.
    /// </summary>
    public class CoreUtils
    {
        string Oficode;

        /// <summary>
        /// Each EMVCo data object is a two-character ID, a two-digit length and that many
        /// characters. IDs not in the switch are skipped by their length, and tag 26 is split the
        /// same way into sub-objects 00, 01 and 02. Returns "00" on success and leaves retdesc as
        /// passed in; returns "99" with retdesc for empty input, under six characters, a start
        /// other than "00", or any exception during parsing.
        /// </summary>
        public string DecodeEmvco(string emvcoCode, ref string retdesc, ref Models.Emvco emvcoData)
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
                // Stops before the last four characters. A string ending in ID 63, length 04 and a
                // four-character value starts that object 8 from the end, so it is still read.
                // Example: "000201…" reads ID 00, length 2, value "01", then moves pointer to 6.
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
                            // Walks tag 26's sub-objects until its value is used up. A length that
                            // runs past the end throws, and the outer catch reports "99".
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
                            emvcoData.Amount=TagValue;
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
        /// dtype must occur in themsg, and only its first occurrence is read. Two length digits
        /// follow the tag, then the value. E.g. "XAPPVERSION03abc": IndexOf gives 1, startpoint is
        /// 1+10+1 = 12, the digits at 11–12 read 03, and 3 characters from 13 give "abc".
        /// </summary>
        public string GetDataIn(string dtype, string themsg)
        {
            int startpoint = 0;
            int sizex = 0;
            startpoint = themsg.IndexOf(dtype) + dtype.Length + 1;
            sizex = System.Convert.ToInt32(themsg.Substring(startpoint - 1, 2));
            return themsg.Substring(startpoint + 1, sizex);
        }
         
        /// <summary>
        /// Appends a two-digit length and the value, e.g. ("AB", "xyz") gives "AB03xyz". Lengths of
        /// 100 or more keep only the last two digits, so 123 is written as 23.
        /// </summary>
        public string PutDataInString(string theText, string theValue)
        {
            int size = theValue.Length;
            string sizevar = "00" + size.ToString();
            sizevar = Right(sizevar, 2);
            return theText + sizevar + theValue;
        }

        // The login password is kept as PBKDF2$salt$hash; a password saved as plain text before that still reads.
        public static string HashPassword(string password)
        {
            // A new 16-byte salt is drawn on each call, so hashing the same password twice gives
            // different strings. Base64 never contains '$', which keeps the three parts
            // splittable.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            return "PBKDF2$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(DerivePassword(password, salt));
        }

        /// <summary>
        /// A string that does not split into exactly three parts headed "PBKDF2" is compared as
        /// plain text. Otherwise the password is derived again with the stored salt and compared
        /// with FixedTimeEquals, whose timing does not depend on where the bytes differ.
        /// </summary>
        public static bool PasswordMatches(string saved, string password)
        {
            string[] parts = saved.Split('$');
            if (parts.Length != 3 || parts[0] != "PBKDF2")
            {
                return saved == password;
            }
            return CryptographicOperations.FixedTimeEquals(DerivePassword(password, Convert.FromBase64String(parts[1])), Convert.FromBase64String(parts[2]));
        }

        /// <summary>
        /// Iterations, hash and output size are not stored in the saved string, so changing any of
        /// them makes every saved hash stop matching.
        /// </summary>
        static byte[] DerivePassword(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
        string AccessString = "";

        string documentID = "";

    }   
}
