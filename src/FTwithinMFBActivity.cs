/*
 * Sets up a funds transfer to an account at the same institution. OnCreate starts a background
 * bridge call that returns an XML beneficiary list, fills parallel arrays from it and binds a
 * dropdown, so choosing an entry fills and locks the destination account field. The send button
 * validates the form and sends an account lookup, again off the UI thread. A "00" reply opens
 * FTWithinConfirmActivity with the form values and the returned account name; "88" opens the
 * version update screen, and any other code is shown in a dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using System.Xml.Linq;
using Xamarin.Essentials;
using System.Threading;

namespace JalreTor
{
	[Activity(Label = "FT within MFB")]
	public class FTwithinMFBActivity : Activity
	{
		string GlobalVariables = "";
		string AppVersion = "";
		/// <summary>
		/// Parallel arrays filled from the beneficiary XML; index i in each is taken to describe
		/// the same beneficiary row, and DropdownArray is shifted by one for its placeholder entry.
		/// </summary>
		string[] AccountNumberArray;
		string[] AccountNamesArray;
		string[] BankCodesArray;
		string[] DropdownArray;
		String SelectedBankCode, SelectedBankName;
		String Oficode;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Oficode = Intent.GetStringExtra("Oficode");
			GlobalVariables = Intent.GetStringExtra("GlobalVariables");
			CoreUtils coreUtils = new CoreUtils();
			AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);

			// Create your application here
			SetContentView(Resource.Layout.ftwithinmfb);

			// Captured by the background thread's UI callback, which sets the spinner's adapter
			// once the list arrives.
			Spinner spinner = FindViewById<Spinner>(Resource.Id.accounts2);
			string SimSerial = "";
			// The device ID is read here on the UI thread and captured by the request built on the
			// worker thread.
			string DevSerial = GetDeviceId(ref SimSerial);
			var progress = ProgressDialog.Show(this, "Please wait...", "Loading beneficiaries....", false);
			progress.SetProgressStyle(ProgressDialogStyle.Spinner);
			progress.Show();

			new Thread(new ThreadStart(delegate
			{

				String dResponse;
				String results;
				eMobileHub.n_microehub_cloud_mobile_bridge msh = new eMobileHub.n_microehub_cloud_mobile_bridge();
				// Lookup request in the same tag, two-digit length, value layout as the other
				// bridge calls, closed by a fixed CHANNEL011 field.
				string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "LLDEVID" + DevSerial.Length.ToString("00") + DevSerial + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "CHANNEL011";
				try
				{
					 results = msh.mobile_bridge_banking_v2("0", "<SERVICE_PASSWORD>", "0999", AppVersion, RequestMsg);
					 // Drops the two-digit code and its separator character, leaving the XML
					 // payload.
					 dResponse = results.ToString().Substring(3);
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						if (results.Substring(0, 2) == "88")
						{
							var intent = new Intent(this, typeof(VersionUpdateActivity));
							intent.PutExtra("dURL", results.Substring(3));
							this.StartActivity(intent);
						}
						if (results.Substring(0, 2) == "00")
						{
							try
							{
								XDocument doc = XDocument.Parse(dResponse);
								XElement root = doc.Root;
								long CtrID = 0;

								long Ctr = 0;
								// A first pass counts the beneficiary_account elements so every
								// array can be sized before filling.
								foreach (XElement acct in root.Elements("d_beneficiary_list_local_row").Elements("beneficiary_account"))
								{
									Ctr++;
								}

								AccountNumberArray = new string[Ctr];
								foreach (XElement acct in root.Elements("d_beneficiary_list_local_row").Elements("beneficiary_account"))
								{
									AccountNumberArray[CtrID] = acct.Value.ToUpper();
									CtrID++;
								}

								//Bank Codes
								CtrID = 0;
								// Bank codes and names use the account count as their size and are
								// filled in document order, so they line up with
								// AccountNumberArray by position.
								BankCodesArray = new string[Ctr];
								foreach (XElement acct in root.Elements("d_beneficiary_list_local_row").Elements("beneficiary_bank"))
								{
									BankCodesArray[CtrID] = acct.Value;
									CtrID++;
								}


								//Account Names
								CtrID = 0;
								AccountNamesArray = new string[Ctr];
								foreach (XElement acct in root.Elements("d_beneficiary_list_local_row").Elements("account_name"))
								{
									AccountNamesArray[CtrID] = acct.Value;
									CtrID++;
								}
								
								//account names dropdown
								CtrID = 1;
								// One extra slot for the placeholder: two beneficiaries give three
								// entries, with "NAME (ACCOUNT)" at positions 1 and 2.
								DropdownArray = new string[Ctr + 1];
								DropdownArray[0] = "Select from saved beneficiaries...";
								foreach (XElement acct in root.Elements("d_beneficiary_list_local_row").Elements("account_name"))
								{
									DropdownArray[CtrID] = AccountNamesArray[CtrID - 1].ToUpper() + " (" + AccountNumberArray[CtrID - 1] + ")";
									CtrID++;
								}

								var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, DropdownArray);
								spinner.Adapter = adapter;
							}
							catch (Exception ex1)
							{
								dResponse = ex1.Message;
								Toast.MakeText(this, "Unable to populate beneficiaries :" + dResponse, ToastLength.Short).Show();
							}
						}

						// Any code other than "00" or "88" shows the reply text after the code in
						// a toast.
						if (results.Substring(0, 2) != "00" && results.Substring(0, 2) != "88")
						{
							Toast.MakeText(this, "Unable to populate beneficiaries :" + dResponse, ToastLength.Short).Show();
						}

					});

				}
				catch (Exception ex)
				{
					// A failure before the UI post dismisses the spinner, and the dropdown is left
					// without an adapter.
					progress.Dismiss();
					dResponse = "99: Exception (Unable to Connect to cloud bridge)";
				}
			})).Start();


			Button transfer = FindViewById<Button> (Resource.Id.btnSend);
			Button reset = FindViewById<Button>(Resource.Id.reset_btn);
			
			transfer.Click += btnSendTransClick;
			reset.Click += btnResetClick;
			spinner.ItemSelected += spinner_ItemSelected;
		}


		/// <summary>
		/// Validates the destination account and amount in order, stopping at the first failure
		/// with a toast. It then asks the host to look up the destination account and opens the
		/// confirmation screen with the returned name.
		/// </summary>
		private void btnSendTransClick(object sender, EventArgs e)
		{
			RadioButton current = FindViewById<RadioButton>(Resource.Id.acctCurr2);
			RadioButton savings = FindViewById<RadioButton>(Resource.Id.acctSav2);
			EditText destAccount = FindViewById<EditText>(Resource.Id.destAccount);
			EditText amount = FindViewById<EditText>(Resource.Id.amount);
			EditText remarks = FindViewById<EditText>(Resource.Id.remarks);
			string RequestMsg;
			string acctType;
			// Any state other than Current checked, including neither radio button checked, is
			// sent as Savings.
			if (current.Checked)
			{
				acctType = "Current";
			}
			else{
				acctType = "Savings";
			}

			if (destAccount.Text == null || destAccount.Text == "")
			{
				Toast.MakeText(this, "Enter Account Number", ToastLength.Short).Show();
			}
			else if (amount.Text == null || amount.Text == "")
			{
				Toast.MakeText(this, "Enter Amount", ToastLength.Short).Show();
			}
			else if (!decimal.TryParse(amount.Text, out decimal transferAmount) || transferAmount <= 0)
			{
				Toast.MakeText(this, "Invalid Amount", ToastLength.Short).Show();
			}
			else
			{
				string SimSerial = "";
				string DevSerial = GetDeviceId(ref SimSerial);
				var progress = new ProgressDialog(this);
				progress.SetMessage("Contacting Host please wait.");
				progress.SetCancelable(false);
				progress.SetProgressStyle(ProgressDialogStyle.Spinner);
				progress.Show();
				new Thread(new ThreadStart(delegate
				{
					string dResponse;
					// Only identity and the destination account are sent here; amount and remarks
					// are not sent in this call and go only to the confirmation screen.
					RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "ANDEVID" + DevSerial.Length.ToString("00") + DevSerial + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID") + "ACCTNO" + destAccount.Text.Length.ToString("00") + destAccount.Text;
					eMobileHub.n_microehub_cloud_mobile_bridge msh = new eMobileHub.n_microehub_cloud_mobile_bridge();
					try
					{
						dResponse = msh.mobile_bridge_banking_v2("0", "<SERVICE_PASSWORD>", "0999", AppVersion, RequestMsg).ToString();

					}
					catch (Exception ex)
					{
						dResponse= "99: Exception  (FTwithinMFB Activity)";
					}

					// Three separate checks on the reply code, so exactly one branch posts to the
					// UI thread and dismisses the spinner.
					if (dResponse.Substring(0, 2) == "88")
					{
						RunOnUiThread(() =>
						{
							progress.Dismiss();
							var intent = new Intent(this, typeof(VersionUpdateActivity));
							intent.PutExtra("dURL", dResponse.Substring(3));
							this.StartActivity(intent);
						});
					}
					if (dResponse.Substring(0, 2) == "00")
					{
						RunOnUiThread(() =>
						{
							progress.Dismiss();

							// The confirmation screen gets the amount as the raw typed text, Bank
							// set to "Local" with empty BankCode and NameEnqRef, and the reply
							// text after the code as AccountName.
							var intent = new Intent(this, typeof(FTWithinConfirmActivity));
							intent.PutExtra("UserID", Intent.GetStringExtra("UserID"));
							intent.PutExtra("AcctType", acctType);
							intent.PutExtra("AccountNo", destAccount.Text);
							intent.PutExtra("Amount", amount.Text);
							intent.PutExtra("Bank", "Local");
							intent.PutExtra("BankCode", "");
							intent.PutExtra("AccountName", dResponse.Substring(3));
							intent.PutExtra("NameEnqRef", "");
							intent.PutExtra("Remarks", remarks.Text);
							intent.PutExtra("Oficode", Oficode);
							intent.PutExtra("GlobalVariables", GlobalVariables);

							this.StartActivity(intent);
							// The extras were copied into the intent above, so clearing the form
							// afterwards does not change what the confirmation screen receives.
							ResetForm();
						});
					}
				
					if (dResponse.Substring(0, 2) != "00" && dResponse.Substring(0, 2) != "88")
					{
						RunOnUiThread(() =>
						{
							progress.Dismiss();
							var alert = new AlertDialog.Builder(this).Create();
							alert.SetMessage(dResponse);
							alert.SetCancelable(false);
							alert.SetButton("OK", (o, args) =>
							{

							});
							alert.Show();
						});
					}
				})).Start();
			}
		}


		/// <summary>
		/// Same device lookup as in the other activities: the Android ID above API 28, otherwise
		/// the IMEI when permitted and not null, with SimSerial overwritten through ref.
		/// </summary>
		public string GetDeviceId(ref string SimSerial)
		{
			string MobileID;

			if (Build.VERSION.SdkInt > BuildVersionCodes.P)
			{
				//version higher than API 28 (Google Pixels serials are evaluated to null thats why android id is used)
				MobileID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
				SimSerial = MobileID;
			}
			else
			{
				TelephonyManager m_manager = (TelephonyManager)GetSystemService(Context.TelephonyService);
				if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted && m_manager.Imei != null)
				{
					MobileID = m_manager.Imei;
					SimSerial = m_manager.SimSerialNumber ?? "";
				}
				else
				{
					MobileID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
					SimSerial = MobileID;
				}
			}
			return MobileID;

		}

		private void btnResetClick(object sender, EventArgs e)
		{
			ResetForm();
		}


		/// <summary>
		/// Clears the account, amount and remarks fields only; the radio buttons and the dropdown
		/// keep their state.
		/// </summary>
		void ResetForm()
		{
			EditText destAccount = FindViewById<EditText>(Resource.Id.destAccount);
			EditText amount2 = FindViewById<EditText>(Resource.Id.amount);
			EditText remarks = FindViewById<EditText>(Resource.Id.remarks);
			destAccount.Text = "";
			amount2.Text = "";
			remarks.Text = "";
		}

		/// <summary>
		/// Position 0 is the placeholder and reopens manual entry; any other position p reads index
		/// p - 1 of the parallel arrays.
		/// </summary>
		void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			EditText destAccount = FindViewById<EditText>(Resource.Id.destAccount);

			if (e.Position == 0)
			{
				destAccount.Enabled = true;
				destAccount.Text = "";
			}
			else
			{
				// Picking position 2 fills AccountNumberArray[1] and disables editing so the
				// chosen account is not altered.
				destAccount.Text = AccountNumberArray[e.Position - 1];
				destAccount.Enabled = false;
				SelectedBankCode = BankCodesArray[e.Position - 1];
			}
		}

	}
}
