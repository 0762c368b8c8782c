/*
 * Lets a user change the password stored on the device. The activity receives Oficode,
 * GlobalVariables and UserID extras and shows the user ID pre-filled. On Save it checks the four
 * fields in order before it touches storage. The old password is checked against the hash kept
 * under "Passwrd" in the private shared-preferences file. Only on a match are the user ID, the new
 * password hash and a cleared FirstRun flag written back together.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using Android.Widget;

namespace JalreTor
{
    [Activity(Label = "ChangePassword")]
    public class ChangePasswordActivity : Activity
    {
        private string Oficode;
        private string GlobalVariables = "";
        private string AppVersion = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Oficode = Intent.GetStringExtra("Oficode");
            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            //Get AppVersion from GlobalVariables
            CoreUtils coreUtils = new CoreUtils();
            // GlobalVariables carries values keyed by tag, as the launch screen assembled them
            // with PutDataInString, and GetDataIn is asked for single entries by those tags.
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            base.Title = "ChangePassword -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);

            SetContentView(Resource.Layout.change_password);
            EditText userid = FindViewById<EditText>(Resource.Id.tb_userid);
            // The extra is only a default, and whatever the user leaves in this field is what gets
            // saved as UserID.
            userid.Text = Intent.GetStringExtra("UserID");
            Button btnSave = FindViewById<Button>(Resource.Id.btnSave);
            btnSave.Click += btnSaveClick;
        }
        private void btnSaveClick(object sender, EventArgs e)
        {

            EditText userid = FindViewById<EditText>(Resource.Id.tb_userid);
            EditText oldpassword = FindViewById<EditText>(Resource.Id.tb_oldpassword);
            EditText newpassword = FindViewById<EditText>(Resource.Id.tb_newpassword);
            EditText confirmpassword = FindViewById<EditText>(Resource.Id.tb_confirmpassword);

            // The checks run top to bottom and stop at the first one that fails, so one tap shows
            // one toast. Because of this order, an empty confirm field gets its own message
            // instead of being reported as a mismatch.
            if (userid.Text == "" || userid.Text == null)
            {
                Toast.MakeText(this, "Enter your preferred Login ID", ToastLength.Short).Show();
                return;
            }
            else if (oldpassword.Text == "" || oldpassword.Text == null)
            {
                Toast.MakeText(this, "Enter your Old Login Password", ToastLength.Short).Show();
                return;
            }
            else if (newpassword.Text == "" || newpassword.Text == null)
            {
                Toast.MakeText(this, "Enter your preferred Login Password", ToastLength.Short).Show();
                return;
            }
            else if (confirmpassword.Text == "" || confirmpassword.Text == null)
            {
                Toast.MakeText(this, "Confirm Password", ToastLength.Long).Show();
                return;
            }
            else if (newpassword.Text != confirmpassword.Text)
            {
                Toast.MakeText(this, "Password mismatch !", ToastLength.Short).Show();
                return;
            }

            ISharedPreferences asharepref;
            string SecFile = "CBSecFile1";
            asharepref = GetSharedPreferences(SecFile, FileCreationMode.Private);
            // If no password has ever been stored, the entered old password is compared against
            // the empty-string default.
            if (!CoreUtils.PasswordMatches(asharepref.GetString("Passwrd", ""), oldpassword.Text))
            {
                Toast.MakeText(this, "Invalid Old Password", ToastLength.Short).Show();
                return;
            }

            // All three values go through one editor, and Commit writes them synchronously as one
            // batch. A failed old-password check returns before this point, so nothing is changed
            // on that path, and FirstRun is set to false on every successful change.
            ISharedPreferencesEditor editorsecfile = asharepref.Edit();
            editorsecfile.PutString("UserID", userid.Text);
            editorsecfile.PutString("Passwrd", CoreUtils.HashPassword(newpassword.Text));
            editorsecfile.PutBoolean("FirstRun", false);
            editorsecfile.Commit();

            Toast.MakeText(this, "Password successfully saved", ToastLength.Short).Show();
        }

    }
}
