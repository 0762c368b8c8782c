/*
 * Changes the user's PIN through a remote bridge call. OnCreate reads the Oficode and
 * GlobalVariables extras, derives the app version and title, and wires the save button. The click
 * handler validates the three PIN fields and asks for confirmation before SendPINChangeRequest
 * runs. That method packs device identity, the user ID extra and the PINs into one tagged request,
 * sends it on a background thread, then returns to the UI thread to open the version update screen
 * or show the host's reply.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using System.Threading;

namespace JalreTor
{
	[Activity(Label = "Change PIN")]
    public class ChangePINActivity : Activity
	{
		/// <summary>
		/// Raw GlobalVariables extra; AppVersion and the title suffix are both read from it with
		/// CoreUtils, and AppVersion goes out with every bridge call.
		/// </summary>
		string GlobalVariables = "";
		string AppVersion = "";
		String Oficode;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Oficode = Intent.GetStringExtra("Oficode");
			GlobalVariables = Intent.GetStringExtra("GlobalVariables");
			CoreUtils coreUtils = new CoreUtils();
			AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
			Title = "Change PIN -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);
			// Create your application here
			SetContentView(Resource.Layout.changepin);
			Button savePinChange = FindViewById<Button> (Resource.Id.btnSetupUserClose);
			savePinChange.Click += savePinChange_click;
		
		}

		/// <summary>
		/// Checks run in order and only the first failing one shows a toast. Null and empty text
		/// both count as missing. When all pass, a non-cancelable dialog appears: Yes calls
		/// SendPINChangeRequest and No closes it with nothing sent.
		/// </summary>
		public void savePinChange_click(object sender, EventArgs e)
		{
			EditText oldPIN = FindViewById<EditText>(Resource.Id.oldPIN);
			EditText newPin = FindViewById<EditText>(Resource.Id.newPIN);
			EditText newPin2 = FindViewById<EditText>(Resource.Id.newPIN2);

			if (oldPIN.Text == "" || oldPIN.Text == null)
			{
				Toast.MakeText(this, "Enter Old PIN", ToastLength.Short).Show();
			}
			else if (newPin.Text == "" || newPin.Text == null)
			{
				Toast.MakeText(this, "Enter new PIN", ToastLength.Short).Show();
			}
			else if (newPin2.Text == "" || newPin2.Text == null)
			{
				Toast.MakeText(this, "Confirm new PIN", ToastLength.Short).Show();
			}
			else if (newPin.Text != newPin2.Text)
			{
				Toast.MakeText(this, "PIN mismath !", ToastLength.Short).Show();
			}
			else
			{
				var alert = new AlertDialog.Builder(this).Create();
				alert.SetMessage("Sure you want to save new PIN ?");
				alert.SetCancelable(false);
				alert.SetButton("Yes", (o, args) =>
				{
					SendPINChangeRequest();
				});
				alert.SetButton2("No", (o, args) =>
				{

				});

				alert.Show();
			}
		}




		/// <summary>
		/// Returns the device identifier and overwrites the caller's SimSerial through the ref
		/// parameter. Above API 28 both values are the Android ID. On older versions the IMEI is
		/// used when READ_PHONE_STATE is granted and the IMEI is not null, with the SIM serial or
		/// "" as SimSerial. Otherwise both fall back to the Android ID.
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
					// Substituting "" for a missing SIM serial lets the request builder call
					// SimSerial.Length without a null check.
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
		/// Sends old and new PIN with the device and user identity while a non-cancelable spinner
		/// blocks further input.
		/// </summary>
		public void SendPINChangeRequest()
		{
			String SimSerial = "";
			String DevSerial = GetDeviceId(ref SimSerial);
			var progress = new ProgressDialog(this);
			progress.SetMessage("Contacting Host please wait.");
			progress.SetCancelable(false);
			EditText oldPIN = FindViewById<EditText>(Resource.Id.oldPIN);
			EditText newPin = FindViewById<EditText>(Resource.Id.newPIN);
			EditText newPin2 = FindViewById<EditText>(Resource.Id.newPIN2);
			// A yyMMddHHmmss timestamp comes first. Each field after it is a tag, the value's
			// length formatted with at least two digits, then the value; a user ID "ab" becomes
			// "USERID02ab". The confirmation field itself is not sent.
			string RequestMsg = DateTime.Now.ToString("yyMMddHHmmss") + "PCDEVID" +
					DevSerial.Length.ToString("00") + DevSerial + "OFICODE" + Oficode.Length.ToString("00") + Oficode
					+ "SIMID" + SimSerial.Length.ToString("00") + SimSerial + "USERID" + Intent.GetStringExtra("UserID").Length.ToString("00") + Intent.GetStringExtra("UserID")
					+ "OLPIN" + oldPIN.Text.Length.ToString("00") + oldPIN.Text + "NPIN" + newPin.Text.Length.ToString("00") + newPin.Text;

			progress.SetProgressStyle(ProgressDialogStyle.Spinner);
			progress.Show();

			// The bridge call blocks, so it runs on a new thread, and dialogs and views are only
			// touched inside RunOnUiThread.
			new Thread(new ThreadStart(delegate
			{
				
				String dResponse;
				eMobileHub.n_microehub_cloud_mobile_bridge msh = new eMobileHub.n_microehub_cloud_mobile_bridge();
				try
				{
					dResponse = msh.mobile_bridge_banking_v2("0", "<SERVICE_PASSWORD>", "0999", AppVersion, RequestMsg).ToString();
				}
				catch (Exception ex)
				{
					// A failed call becomes a reply starting with "99", so the UI step shows it
					// like any host message.
					dResponse = "99: Exception (Unable to Connect to cloud bridge)";
				}

				RunOnUiThread(() =>

				{
					progress.Dismiss();

					// The first two characters are the reply code. On "88", the text from index 3
					// on, after the code and one separator character, goes to
					// VersionUpdateActivity as dURL.
					if (dResponse.Substring(0, 2) == "88")
					{
						var intent = new Intent(this, typeof(VersionUpdateActivity));
						intent.PutExtra("dURL", dResponse.Substring(3));
						this.StartActivity(intent);
					}else{

					var alert = new AlertDialog.Builder(this).Create();
					alert.SetMessage(dResponse);
					alert.SetCancelable(false);
					// OK clears all three PIN fields whatever the reply said.
					alert.SetButton("OK", (o, args) =>
					{
						oldPIN.Text = "";
						newPin.Text = "";
						newPin2.Text = "";
					});

					alert.Show();
					}
				});
				
			})).Start();
		}



	}
}
