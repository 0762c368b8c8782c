/*
 * Collects an interbank transfer. Choosing a category loads either the user's saved beneficiaries
 * or that category's institutions on a worker thread, then fills the bank spinner on the UI
 * thread. Picking a bank entry sets SelectedBankCode, and for saved beneficiaries it also fills
 * the account number. Submit validates the form and runs a name enquiry on another thread: "00"
 * opens FTInterbankConfirmActivity, "88" opens VersionUpdateActivity, and any other code shows the
 * response text. The lookup arrays, SelectedCategory and SelectedBankCode are shared by the
 * loading code and the handlers, so a category must be loaded before a bank pick resolves to a
 * code.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using System;
using Android.Content;
using Android.Net;
using System.Threading;
using Android.Telephony;
using Environment = Android.OS.Environment;

using static Xamarin.Essentials.Platform;
using System.Linq;
using System.Text;
using System.Xml.Linq;


namespace JalreTor
{
    [Activity(Label = "Interbank Fund Transfer")]
    public class FTInterbankActivity : Activity
    {
        /// <summary>
        /// Holds the most recently created instance of this activity, set in OnCreate.
        /// </summary>
        public static Activity fa;

        //My beneficiary
        string[] AccountNumberArray;
        /// <summary>
        /// Together with AccountNumberArray, these are parallel arrays filled by populateBanks for
        /// category "0". Index 0 is a placeholder row and index i (i ≥ 1) is the i-th beneficiary
        /// row, which matches that row's position in the bank spinner.
        /// </summary>
        string[] AccountNamesArray;
        string[] AccountBankArray;
        string[] AccountBankNameArray;

        //Fetch Banks and Beneficiaries
        string[] BankCodesArray;
        /// <summary>
        /// Parallel to BankCodesArray. Index 0 pairs "Select Bank" with "00", and each later index
        /// pairs an institution name with its code in response order, so a spinner position maps
        /// straight to a code.
        /// </summary>
        string[] BankNameArray;
        /// <summary>
        /// Labels shown in the bank spinner for saved beneficiaries, built from the parallel
        /// beneficiary arrays.
        /// </summary>
        string[] DropdownArray;
        /// <summary>
        /// Written by BanksSpinner_ItemSelected and read on submit. The value "00" comes from the
        /// institution placeholder and is rejected by validateNContinue.
        /// </summary>
        string SelectedBankCode;
        /// <summary>
        /// Set during validation to "10" for Savings and "20" otherwise, then forwarded under two
        /// extras.
        /// </summary>
        string destTypeCode;
        string AppVersion = "";
        /// <summary>
        /// Category code from CodeOfCategory, where "0" selects the beneficiary branch; it stays
        /// null until a non-placeholder category is picked.
        /// </summary>
        string SelectedCategory;
        string Oficode;
        string GlobalVariables;
        Spinner sBanks;
        Spinner sCategory;
        Spinner sBeneFlag;
        /// <summary>
        /// SimSerial and DevSerial are filled by GetDeviceId in OnCreate and embedded in the
        /// request that populateBanks sends.
        /// </summary>
        string SimSerial = "";
        string DevSerial;

        /// <summary>
        /// Reads Oficode and GlobalVariables from the launching intent and takes AppVersion from
        /// GlobalVariables; both service calls later send these values. It then sets up the
        /// spinners and buttons.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

            fa = this;
            SetContentView(Resource.Layout.fund_transfer_interbank);

            // CodeOfCategory maps these positions one to one, so the order here must stay in step
            // with its switch.
            var category = new[] {"Select Category", "My Beneficiaries",
                "Commercial Banks", "MicroFinance Banks", "Mortgage Banks",
                "Mobile Money", "Service Banks", "Merchant Banks",
                "Finance Houses", "Others"};

            var CategoryAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text, category);
            sCategory = FindViewById<Spinner>(Resource.Id.spzCategory);
            sCategory.Adapter = CategoryAdapter;

            // Position 1 ("Yes") becomes BeneFlag "Y" on submit; every other position sends "N".
            var BeneFlag = new[] { "Select Option", "Yes", "No" };
            ArrayAdapter sbeneFlag = new ArrayAdapter<string>(this, Resource.Layout.spinner_text, BeneFlag);
            // sBanks gets no adapter here; populateBanks supplies one once a category has loaded.
            sBanks = FindViewById<Spinner>(Resource.Id.spzBanks);
             sBeneFlag = FindViewById<Spinner>(Resource.Id.spzBeneFlag);
            sBeneFlag.Adapter = sbeneFlag;

            SimSerial = "";
            // SimSerial is passed by ref so one call returns the device id and also fills the SIM
            // id.
            DevSerial = GetDeviceId(ref SimSerial);

            Button Submit = FindViewById<Button>(Resource.Id.btnSubmit);
            Button Reset = FindViewById<Button>(Resource.Id.btnResetForm);
            Submit.Click += validateNContinue;
            Reset.Click += resetformclicked;

            sCategory.ItemSelected += CategorySpinner_ItemSelected;
            sBanks.ItemSelected += BanksSpinner_ItemSelected;

        }

        /// <summary>
        /// On API levels above P, both outputs are the Android ID. On older devices it uses the
        /// IMEI and SIM serial when READ_PHONE_STATE is granted and the IMEI is non-null,
        /// substituting "" for a null SIM serial. Otherwise it falls back to the Android ID for
        /// both.
        /// </summary>
        public string GetDeviceId(ref string SimSerial)
        {
            string devid;
            if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.P)
            {
                // Android 10 and above implementation
                devid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver,
                    Android.Provider.Settings.Secure.AndroidId);
                SimSerial = devid;
            }
            else
            {
                // Lower Android Q
                var telephonyManager = (TelephonyManager)GetSystemService(TelephonyService);
                // && short-circuits, so Imei is read only after the permission check succeeds.
                if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && telephonyManager.Imei != null){
                    devid = telephonyManager.Imei;
                    SimSerial = telephonyManager.SimSerialNumber ?? "";
                }
                else
                {
                    devid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver,
                    Android.Provider.Settings.Secure.AndroidId);
                    SimSerial = devid;
                }
            }

            return devid;
        }


        /// <summary>
        /// Position 0 returns early, so reselecting the placeholder keeps the previous list and
        /// SelectedCategory. The code is copied into a local so the worker thread uses the value
        /// chosen at this moment, and populateBanks runs off the UI thread because it makes a
        /// service call.
        /// </summary>
        private void CategorySpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            int selIndex = e.Position;
            if (selIndex == 0) { return; }
            SelectedCategory = CodeOfCategory(selIndex);
            string category = SelectedCategory;
            new Thread(new ThreadStart(delegate { populateBanks(category); })).Start();
        }

        /// <summary>
        /// For category "0", the position indexes the beneficiary arrays, fills the account field
        /// and skips the placeholder at 0. For other categories, it clears the account field and
        /// takes the code from BankCodesArray, where position 0 yields "00".
        /// </summary>
        private void BanksSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            int selIndex = e.Position;
            if (SelectedCategory == "") { return; }
            EditText accountNo = FindViewById<EditText>(Resource.Id.edAccountNo);

            if (SelectedCategory == "0")
            {
                if (selIndex <= 0) { return; }
                accountNo.Text = AccountNumberArray[selIndex];
                SelectedBankCode = AccountBankArray[selIndex];
            }
            else
            {
                accountNo.Text = "";
                SelectedBankCode = BankCodesArray[selIndex];
            }
        }

        /// <summary>
        /// Checks run in a fixed order: bank, account present, account length, then amount. Each
        /// failure shows a dialog and returns before any network call.
        /// </summary>
        private void validateNContinue(object sender, EventArgs e)
        {
            EditText lAccount = FindViewById<EditText>(Resource.Id.edAccountNo);
            EditText amount = FindViewById<EditText>(Resource.Id.edAmount);

            Spinner banksSelected = FindViewById<Spinner>(Resource.Id.spzBanks);
            RadioButton Savings = FindViewById<RadioButton>(Resource.Id.rdSavings);
            RadioButton Current = FindViewById<RadioButton>(Resource.Id.rdCurrent);
            EditText txRemarks = FindViewById<EditText>(Resource.Id.edRemarks);           

            string acctType;

            // The selected label is forwarded to the confirm screen as "Bank".
            string dbank = banksSelected.SelectedItem?.ToString();
            var dBankId = banksSelected.SelectedItemId;
            string dBankCode = SelectedBankCode;

            // For an ArrayAdapter, SelectedItemId equals the position, so the placeholder (0) or
            // no selection (-1) fails here. "00" catches the institution placeholder through
            // SelectedBankCode.
            if ((dBankId <= 0) || (dBankCode == "00"))
            {
                showMessage("Select Destination Bank or Saved Beneficiary !");
                return;
            }

        
           // Anything other than Savings counts as Current, including when neither radio button is
           // checked.
           if (Savings.Checked)
            {
                acctType = "Savings";
            }
            else
            {
                acctType = "Current";
            }

            if (acctType == "Savings")
            {
                destTypeCode = "10";
            }
            else
            {
                destTypeCode = "20";
            }

            if ((lAccount.Text == "") || (lAccount.Text == null))
            {
                showMessage("Enter beneficiary account");
                return;
            }

            // Only the length is checked: exactly 10 characters, with no digit check.
            if ((lAccount.Text.Length != 10) )
            {
                showMessage("Invalid NUBAN number");
                return;
            }

            // TryParse plus the > 0 test rejects inputs such as "abc", "0" and "-5".
            if ((amount.Text == "") || (amount.Text == null) || (!decimal.TryParse(amount.Text, out decimal transferAmount) || transferAmount <= 0))
            {
                showMessage("Enter valid Transfer amount");
                return;
            }


            // The dialog cannot be cancelled; the "00" and error branches dismiss it on the UI
            // thread.
            ProgressDialog progress = new ProgressDialog(this);
            progress.SetMessage("Contacting Host please wait...");
            progress.SetCancelable(false);
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();
            // response_code is filled by ref from the service call. If the call throws, it stays
            // "", which sends control to the error branch.
            string dResponse = "";
            string response_code = "";
            string response_desc = "";
            
            new Thread(new ThreadStart(delegate
            {
                GatewayToMFB.GatewayToMFB MFBGWSObj = new GatewayToMFB.GatewayToMFB();
                try
                    {                       
                        // Each field is a tag, a two-digit length and the value. For example, bank
                        // code "123" and account "0123456789" give
                        // "BANKCODE03123ACCOUNTNUMBER100123456789".
                        string SubRequest = "BANKCODE" + dBankCode.Length.ToString("00") + dBankCode +
                                            "ACCOUNTNUMBER" + lAccount.Text.Length.ToString("00") + lAccount.Text;						
						dResponse = MFBGWSObj.Channels_RequestService("CHANNELS_NAME_ENQUIRY", AppVersion, Oficode, "0999", "YOUR_SERVICE_PASSWORD", SubRequest, ref response_code, ref response_desc).ToString();
                    }
                    catch (Exception)
                    {
                        // With response_code still "", this text is what the error dialog shows.
                        dResponse = "99: Exception (FTInterbankActivity)";
                    }
					
                    string vBeneFlag = "N";
                    // SelectedItemId 1 is the "Yes" entry.
                    if (sBeneFlag.SelectedItemId == 1) { vBeneFlag = "Y"; }
					// On "88", the response body is passed as dURL to VersionUpdateActivity.
					if (response_code == "88"){
                        var intent = new Intent(this, typeof(VersionUpdateActivity));
                        intent.PutExtra("dURL", dResponse);
                        StartActivity(intent);
                    }

                    if (response_code == "00")
                    {

                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            Intent vwConfirm = new Intent(this, typeof(FTInterbankConfirmActivity));
                            vwConfirm.PutExtra("UserID", Intent.GetStringExtra("UserID"));
                            vwConfirm.PutExtra("AcctType", acctType);
                            vwConfirm.PutExtra("AccountNo", lAccount.Text);
                            vwConfirm.PutExtra("Amount", amount.Text);
                            vwConfirm.PutExtra("Bank", dbank);
                            vwConfirm.PutExtra("BankCode", dBankCode);
                            // The account name is the enquiry response with its first two
                            // characters removed.
                            vwConfirm.PutExtra("AccountName", dResponse.Substring(2));
                            // The same destTypeCode value is sent under both DestAcctType and
                            // DestAcctTypeCode.
                            vwConfirm.PutExtra("DestAcctType", destTypeCode);//Destination Savings / Current
                            vwConfirm.PutExtra("DestAcctTypeCode", destTypeCode);
                            vwConfirm.PutExtra("NameEnqRef", "");
                            vwConfirm.PutExtra("TransferRemarks", txRemarks.Text);
                            vwConfirm.PutExtra("CallingActivity", "FTInterbank");
                            vwConfirm.PutExtra("Oficode", Oficode);
                            vwConfirm.PutExtra("BeneFlag", vBeneFlag);
                            vwConfirm.PutExtra("GlobalVariables",GlobalVariables);
							
                            StartActivity(vwConfirm);
                        });
                    }

                    // Any code other than "00" or "88", including the "" left after an exception,
                    // shows dResponse in a modal dialog.
                    if ((response_code != "00") && (response_code != "88"))
                    {
                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
                            alert.SetMessage(dResponse);
                            alert.SetCancelable(false);

                            alert.SetButton("OK", (c, ev) =>
                            {
                        });
                            alert.Show();
                        });
                    }
                    
                



            })).Start();



        }

        /// <summary>
        /// Runs on a worker thread. It builds the request, calls the service for either
        /// beneficiaries or institutions, then parses the XML and sets the spinner adapter inside
        /// RunOnUiThread, because views may only be changed on the UI thread.
        /// </summary>
        private void populateBanks(string category)
        {
            string dResponse;
            // The request starts with a yyMMddHHmmss timestamp, followed by tag, two-digit length
            // and value fields. For example, a DevSerial of "abc" becomes "LBDEVID03abc".
            string onCommand = DateTime.Now.ToString("yyMMddHHmmss") + "LBDEVID" + DevSerial.Length.ToString("00") + DevSerial +
            "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial +
               "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") +
              "CHANNEL011";
            
            eMobileHub.n_microehub_cloud_mobile_bridge service = new eMobileHub.n_microehub_cloud_mobile_bridge();
            
            var results = "";
            // Category "0" calls mobile_bridge_banking_v2 for saved beneficiaries; any other code
            // calls get_institutions with that code.
            if (category == "0")
            {
                try
                {
					results = service.mobile_bridge_banking_v2("0", "YOUR_SERVICE_PASSWORD", "0999", AppVersion, onCommand);                    
                    // The response is read as a two-character code at positions 0–1, and the
                    // payload is taken from position 3 onward.
                    dResponse = results.ToString().Substring(3);	//We're removing the 00 Response Y to Nothing                    

                    RunOnUiThread(() =>
                    {
                        // A "88" reply opens VersionUpdateActivity with the payload as dURL.
                        if(results.Substring(0,2)=="88"){
                            var intent = new Intent(this, typeof(VersionUpdateActivity));
                            intent.PutExtra("dURL", results.Substring(3));
                            StartActivity(intent);
                        }


                        if (results.Substring(0, 2) == "00")
                        {
                            try
                            {
                                XElement xml1 = XDocument.Parse(dResponse).Root;
                                long index = 1;
                                // Each array is sized to the row count plus one, so index 0 holds
                                // a placeholder and row n lands at index n, matching its spinner
                                // position.
                                AccountNumberArray = new string[xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_account").Count() + 1];
                                AccountNumberArray[0] = "";
                                foreach (XElement sElement in xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_account"))
                                {
                                    AccountNumberArray[index] = sElement.Value.ToUpper();
                                    index += 1;
                                }

                                index = 1;
                                AccountBankArray = new string[xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_bank").Count() + 1];
                                AccountBankArray[0] = "";
                                foreach (XElement sElement in xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_bank"))
                                {
                                    AccountBankArray[index] = sElement.Value;
                                    index += 1;
                                }

                                index = 1;
                                AccountBankNameArray = new string[xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_bank_name").Count() + 1];
                                AccountBankNameArray[0] = "";
                                foreach (XElement sElement in xml1.Elements("d_beneficiary_list_row").Elements("beneficiary_bank_name"))
                                {
                                    AccountBankNameArray[index] = sElement.Value;
                                    index += 1;
                                }

                                index = 1;
                                AccountNamesArray = new string[xml1.Elements("d_beneficiary_list_row").Elements("account_name").Count() + 1];
                                // The placeholder label sits at index 0, so the first dropdown
                                // entry is built from it plus the empty number and bank name at
                                // index 0.
                                AccountNamesArray[0] = "Select Beneficiary";
                                foreach (XElement sElement in xml1.Elements("d_beneficiary_list_row").Elements("account_name"))
                                {
                                    AccountNamesArray[index] = sElement.Value;
                                    index += 1;
                                }
                                // The loop indexes AccountNamesArray, AccountNumberArray and
                                // AccountBankNameArray by the same position, so every row is
                                // expected to carry all three elements.
                                var noOfAccts = xml1.Elements("d_beneficiary_list_row").Elements("account_name").Count() + 1;

                                DropdownArray = new string[xml1.Elements("d_beneficiary_list_row").Elements("account_name").Count() + 1];
                                for (int i = 0; i < noOfAccts; i++)
                                {
                                    // For example, name "savings one", account "0123456789" and
                                    // bank "BANK X" give "SAVINGS ONE (0123456789) - BANK X". Row
                                    // 0 becomes "SELECT BENEFICIARY () - ".
                                    DropdownArray[i] = AccountNamesArray[i].ToUpper() + " (" + AccountNumberArray[i] + ") - " + AccountBankNameArray[i];
                                }

                                var adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text, DropdownArray);
                                sBanks.Adapter = adapter;
                            }
                            catch (Exception e2)
                            {
                                // XML or indexing failures are reported in a toast with the
                                // exception message.
                                dResponse = e2.Message;
                                Toast.MakeText(this, "Unable to populate beneficiaries :" + dResponse, ToastLength.Short).Show();

                            }
                        }
                        // Codes other than "00" and "88" show the payload in a toast.
                        if ((results.Substring(0, 2) != "00")&&(results.Substring(0,2)!="88"))
                        {

                            Toast.MakeText(this, "Unable to populate beneficiaries :" + dResponse, ToastLength.Short).Show();
                        }

                        return;
                    });
                }
                catch (Exception e2)
                {
                    dResponse = "Unable To Connect To Host Bank";

                }
            }
            else
            {
                try
                {
                    results = service.get_institutions("0999", "YOUR_SERVICE_PASSWORD", category);
                    dResponse = results.ToString().Substring(3);	//We're removing the 00 Response Y to Nothing

                    RunOnUiThread(() =>
                    {
                        if (results.Substring(0, 2) == "00")
                        {
                            try
                            {
                                XElement xml1 = XDocument.Parse(dResponse).Root;
                                long index = 1;
                                // Names are uppercased, and index 0 holds "Select Bank" so
                                // positions line up with BankCodesArray.
                                BankNameArray = new string[xml1.Elements("d_financialinstitutions_row").Elements("institutionname").Count() + 1];
                                BankNameArray[0] = "Select Bank";
                                foreach (XElement sElement in xml1.Elements("d_financialinstitutions_row").Elements("institutionname"))
                                {
                                    BankNameArray[index] = sElement.Value.ToUpper();
                                    index += 1;
                                }

                                index = 1;
                                BankCodesArray = new string[xml1.Elements("d_financialinstitutions_row").Elements("institutioncode").Count() + 1];
                                // This "00" pairs with "Select Bank" and is the code
                                // validateNContinue rejects.
                                BankCodesArray[0] = "00";
                                foreach (XElement sElement in xml1.Elements("d_financialinstitutions_row").Elements("institutioncode"))
                                {
                                    BankCodesArray[index] = sElement.Value;
                                    index += 1;
                                }

                                var adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text, BankNameArray);
                                sBanks.Adapter = adapter;
                            }
                            catch (Exception e2)
                            {
                                dResponse = e2.Message;
                                showMessage("Unable to Load Bank list");
                            }
                        }
                        else
                        {
                            // Every code other than "00", including "88", ends here with the
                            // payload in a toast.
                            Toast.MakeText(this, "Call Failed :" + dResponse, ToastLength.Short).Show();
                        }
                        return;
                    });
                }
                catch (Exception e2)
                {
                    dResponse = e2.Message;
                }
            }

        }

        /// <summary>
        /// Clears only the account and amount fields. The spinners, radio buttons, remarks and
        /// SelectedBankCode keep their values.
        /// </summary>
        private void resetformclicked(object sender, EventArgs e)
        {
            EditText lAccount = FindViewById<EditText>(Resource.Id.edAccountNo);
            EditText amount = FindViewById<EditText>(Resource.Id.edAmount);

            lAccount.Text = "";
            amount.Text = "";
            return;
        }

        /// <summary>
        /// Shows a modal dialog with an OK button that only closes it. Every caller runs on the UI
        /// thread, either from a click handler or inside RunOnUiThread.
        /// </summary>
        private void showMessage(string msgOut)
        {
            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(this).Create();
            alert.SetMessage(msgOut);
            alert.SetCancelable(false);
            alert.SetButton("OK", (c, ev) => { });
            alert.Show();
        }

        /// <summary>
        /// Maps a category spinner position to the service category code. For example, position 3
        /// ("MicroFinance Banks") returns "9". Position 0 never arrives here because the handler
        /// returns first.
        /// </summary>
        private string CodeOfCategory(int catIndex)
        {

            switch (catIndex)
            {
                case 1:
                    return "0";
                case 2:
                    return "2"; //Commercial Banks `   
                case 3:
                    return "9";    //Microfinance Banks                                                   
                case 4:
                    return "7";     //Mortgage Banks                                             
                case 5:
                    return "10";    //Mobile Money                                                
                case 6:
                    return "12";    //Service Banks                                                
                case 7:
                    return "6";     //'Merchant Banks'                                                      
                case 8:
                    return "5";     //Finance Houses                                  
                case 9:
                    return "11";     //'Others'                                         
                default:
                    return "0";
            }
        }
    }
}
