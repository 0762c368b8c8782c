/*
 * Walks through the start screen and the first use of the app: title, support call, About Us and
 * leaving, activation with its password check and bank answer, a refused account, and login by
 * saved password or finger.
 */
using Android.App;
using Xunit;

namespace JalreTor.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void Start_ShowsTheTitle_CallsSupport_ShowsAboutUs_AndBackLeaves()
        {
            Assert.Contains("Solutiontitle (TextView): RendaDor Mobile", Phone.Screen());
            Assert.Contains("Call placed to +2348000000000", Do("tap btncallSupport"));
            Assert.Contains("RendaDor Mobile is the mobile banking service", Do("tap btnaboutUs"));
            // From About Us it takes two backs to reach the close prompt, and Yes then sends the
            // phone home.
            Assert.Contains("Sure you want to close this app ?", Do("back", "back"));
            Do("press Yes");
            Assert.True(Device.Home);
        }

        [Fact]
        public void Activation_SavesTheLogin_AsksTheBank_AndOpensTheMenu()
        {
            // The confirmation differs from the password only in case, which is enough for the
            // mismatch toast.
            Do("tap btnrequestActivation", "type txtNewUserID ada", "type txtNewPassword secret", "type txtComfirmNewPassword secreT");
            Assert.Contains("toast: Password mismatch !", Do("tap btnSaveUser"));
            Do("type txtComfirmNewPassword secret", "type txtBankAcctNo 0190000011", "type txtMobileNo 08031234567", "tap btnSaveUser");
            Assert.Contains("00:Mobile banking activated for ADA OBI", Do("press OK"));
            Assert.Equal("ada", Device.Preferences["CBSecFile1"]["UserID"]);
            Do("press OK");
            Top<newMenuActivity>();
        }

        [Fact]
        public void Activation_OfAnAccountTheBankDoesNotKnow_GetsTheBanksRefusal()
        {
            Assert.Contains("07:Invalid Account", Activation(account: "0190009999"));
            // Since activation was refused, a later enquiry with a PIN gets the bank's 42 answer.
            Assert.Contains("42:Activate Required", Do("press OK", "tap btnEnquiry", "press Savings", "input 1234", "press OK"));
        }

        [Fact]
        public void Login_TakesTheSavedPassword_KeptHashed_OrTheEnrolledFinger()
        {
            Assert.Contains("Application has to be activated before you can login", Do("tap btnproceed"));
            Do("back");
            Activate();
            // The password is stored hashed, marked by its PBKDF2$ prefix, not as typed.
            Assert.StartsWith("PBKDF2$", (string)Device.Preferences["CBSecFile1"]["Passwrd"]);
            Do("back", "tap btnproceed", "type etPassword wrong");
            Assert.Contains("Invalid User ID or Password", Do("tap logbutton"));
            Do("type etPassword secret", "tap logbutton");
            Top<newMenuActivity>();
            // A touch by a finger named wrong leaves the login screen in place, while a plain
            // touch opens the menu.
            Do("back", "tap btnproceed", "touch wrong");
            Top<MainActivity>();
            Do("back", "tap btnproceed", "touch");
            Top<newMenuActivity>();
            // A plain-text password written straight into the preferences still logs in, and after
            // that login it is kept hashed.
            Device.Preferences["CBSecFile1"]["Passwrd"] = "secret";
            Do("back", "tap btnproceed", "type etPassword secret", "tap logbutton");
            Top<newMenuActivity>();
            Assert.StartsWith("PBKDF2$", (string)Device.Preferences["CBSecFile1"]["Passwrd"]);
        }
    }
}
