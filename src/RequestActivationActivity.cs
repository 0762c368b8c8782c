/*
 * Sends a request to the bank to activate mobile banking for this device. OnCreate reads the
 * extras, prefills the login field with the UserID extra, offers Current and Savings as account
 * types and wires the save and close buttons. Saving validates three fields and confirms before
 * SendDeviceActivationRequest builds a tagged request and sends it through the bridge's activation
 * call on a background thread. The reply is shown in a dialog unless its code asks for a version
 * update.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading;
using Android.Text;

namespace JalreTor 
{
	[Activity(Label = "Service Activation Request")]
	public class RequestActivationActivity : Activity
	{
		String Oficode;

		string GlobalVariables = "";
		string AppVersion = "";


		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Oficode = Intent.GetStringExtra("Oficode");
			GlobalVariables = Intent.GetStringExtra("GlobalVariables");
			CoreUtils coreUtils = new CoreUtils();
			AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);


			// Create your application here
			SetContentView(Resource.Layout.request_activation);
		
			// The login ID field uses the bvn id and starts with the UserID extra, which the user
			// may edit before sending.
			EditText userID = FindViewById<EditText>(Resource.Id.bvn);
			Button save = FindViewById<Button>(Resource.Id.btnSaveUser);
			Spinner spinner = FindViewById<Spinner>(Resource.Id.accounts1);
			// The selected item's text, "Current" or "Savings", is sent verbatim as ACCTTYPE.
			String[] itemList = new String[] { "Current", "Savings"};
			var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, itemList);
			spinner.Adapter = adapter;

			userID.Text= Intent.GetStringExtra("UserID");

			save.Click += btnSaveUserClick;
			Button setupClose = FindViewById<Button>(Resource.Id.btnSetupUserClose2);
			setupClose.Click += btnCloseActivationRequest_click;		
		}

		void btnCloseActivationRequest_click(object sender, EventArgs e)
		{
			Finish();//close activity
		}

		/// <summary>
		/// Only the first empty or null field among login ID, account number and mobile number is
		/// reported. With all three filled, OK on the non-cancelable dialog sends the request and
		/// Cancel sends nothing.
		/// </summary>
		private void btnSaveUserClick(object sender, EventArgs e)
		{
			EditText loginID = FindViewById<EditText>(Resource.Id.bvn);
			EditText accountNo = FindViewById<EditText>(Resource.Id.destAccount);
			EditText mobileNo = FindViewById<EditText>(Resource.Id.mobileNo);

			if (loginID.Text == "" || loginID.Text == null)
			{
				Toast.MakeText(this, "Enter your preferred Login ID", ToastLength.Short).Show();
			}
			else if (accountNo.Text == "" || accountNo.Text == null)
			{
				Toast.MakeText(this, "Enter your Account Number", ToastLength.Short).Show();
			}
			else if (mobileNo.Text == "" || mobileNo.Text == null)
			{
				Toast.MakeText(this, "Enter your Mobile Number", ToastLength.Short).Show();
			}
			else
			{
				var alert = new AlertDialog.Builder(this).Create();
				alert.SetMessage("Your request for Mobile Banking Services will be forwarded to your bank");
				alert.SetCancelable(false);
				alert.SetButton("OK", (o, args) =>
				{
					SendDeviceActivationRequest();
				});
				alert.SetButton2("Cancel", (o, args) =>
				{

				});
				alert.Show();
			}

		}


		/// <summary>
		/// Returns the Android ID above API 28; below that, the IMEI when READ_PHONE_STATE is
		/// granted and the IMEI is not null, otherwise the Android ID. SimSerial is overwritten
		/// through ref with the SIM serial or "" in the IMEI case and with the Android ID in the
		/// others.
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


		/// <summary>
		/// Shows a non-cancelable spinner first, then reads the form on the UI thread so the worker
		/// thread only uses the finished request string.
		/// </summary>
		private void SendDeviceActivationRequest()
		{
			var progress = new ProgressDialog(this);
			progress.SetMessage("Contacting Host please wait.");
			progress.SetCancelable(false);
			progress.SetProgressStyle(ProgressDialogStyle.Spinner);
			progress.Show();

			string SimSerial = "";
			string DevSerial = GetDeviceId(ref SimSerial);
			EditText mobileNo = FindViewById<EditText>(Resource.Id.mobileNo);
			EditText accountNo = FindViewById<EditText>(Resource.Id.destAccount);
			Spinner spinner = FindViewById<Spinner>(Resource.Id.accounts1);
			EditText bvn = FindViewById<EditText>(Resource.Id.bvn);

			// Timestamp, then tag, two-digit length and value for each field: a mobile number of
			// 11 digits is sent as "MOBILENO11" followed by the digits, and Savings as
			// "ACCTTYPE07Savings".
			string	RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "ACDEVID" + DevSerial.Length.ToString("00") + DevSerial + "OFICODE" + Oficode.Length.ToString("00") + Oficode + "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + bvn.Text.Length.ToString("00") + bvn.Text + "ACCOUNTNO" + accountNo.Text.Length.ToString("00") + accountNo.Text + "MOBILENO" + mobileNo.Text.Length.ToString("00") + mobileNo.Text + "ACCTTYPE" + spinner.SelectedItem.ToString().Length.ToString("00") + spinner.SelectedItem.ToString() ;


			new Thread(new ThreadStart(delegate
			{
				
				String dResponse;
				eMobileHub.n_microehub_cloud_mobile_bridge msh = new eMobileHub.n_microehub_cloud_mobile_bridge();
				try
				{
					// Unlike the other screens this uses the activation call, which also takes the
					// Oficode as its own argument besides the request text.
					dResponse = msh.mobile_banking_ofi_activate_2("0", "<SERVICE_PASSWORD>", Oficode, "123456", "123456", AppVersion, RequestMsg).ToString();
				}
				catch (Exception ex)
				{
					// Connection failures become a "99" reply, so the dialog below reports them
					// like a host message.
					dResponse = "99: Exception (Unable to Connect to cloud bridge)";
				}
			
				RunOnUiThread(() =>
				{
					progress.Dismiss();
					// On "88" the text after the code and separator goes to VersionUpdateActivity
					// as dURL. Every other code, success included, shows the full reply in a
					// dialog whose OK only closes it.
					if (dResponse.Substring(0, 2) == "88")
					{
						var intent = new Intent(this, typeof(VersionUpdateActivity));
						intent.PutExtra("dURL", dResponse.Substring(3));
						this.StartActivity(intent);
					}
					else
					{
						var alert = new AlertDialog.Builder(this).Create();
						alert.SetMessage(dResponse);
						alert.SetCancelable(false);
						alert.SetButton("OK", (o, args) =>
						{

						});

						alert.Show();
					}
				});

			})).Start();
		}




	}
}
