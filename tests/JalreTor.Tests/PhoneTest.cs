using System.Linq;
using Android.App;
using RendaDorBank;
using StandInPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalreTor.Tests
{
    /// <summary>A test on a new stand-in phone, with a fresh bank, that drives the app by the phone's commands.</summary>
    public abstract class PhoneTest
    {
        /// <summary>
        /// Each test gets a new Phone. Device and Bank.State are static and shared, so the assembly
        /// runs its tests one at a time.
        /// </summary>
        protected readonly Phone Phone = new Phone();
        protected string Screen;

        protected string Do(params string[] commands)
        {
            // Screen is left as the screen after the last command; with no commands the earlier
            // one is returned.
            foreach (string command in commands) Screen = Phone.Do(command);
            return Screen;
        }

        /// <summary>Asks for activation for a customer of bank.json (UserSetupActivity) and returns the bank's answer.</summary>
        protected string Activation(string user = "ada", string account = "0190000011", string mobile = "08031234567", int accountType = 1) =>
            Do("tap btnrequestActivation", "type txtNewUserID " + user, "type txtNewPassword secret", "type txtComfirmNewPassword secret",
                "type txtBankAcctNo " + account, "type txtMobileNo " + mobile, "pick sAccType1 " + accountType, "tap btnSaveUser", "press OK");

        /// <summary>Activates the app and ends on the menu, as its OK does.</summary>
        protected string Activate(string user = "ada", string account = "0190000011", string mobile = "08031234567", int accountType = 1)
        {
            // The bank must answer 00 before OK is pressed, or the test fails here.
            Assert.Contains("00:", Activation(user, account, mobile, accountType));
            return Do("press OK");
        }

        /// <summary>Types the PIN on PINBiometricActivity and presses OK.</summary>
        protected string Pin(string pin = "1234") => Do("input " + pin, "press OK");

        /// <summary>The user denies the phone permission that PINBiometricActivity asks for: it closes with no result,
        /// and the activity that asked for the PIN stays as it was.</summary>
        protected void DenyPin<T>() where T : Activity
        {
            Top<PINBiometricActivity>();
            Device.Attach();
            // The denial goes straight to the top activity with request code 0. The phone is then
            // settled before the screen is checked.
            Device.Top.OnRequestPermissionsResult(0, new[] { Android.Manifest.Permission.ReadPhoneState }, new[] { Android.Content.PM.Permission.Denied });
            Device.Settle();
            Assert.DoesNotContain("CRASH", Phone.Screen());
            Top<T>();
        }

        /// <summary>
        /// First throws when no customer has that name.
        /// </summary>
        protected static Customer Customer(string name) => Bank.State.Customers.First(c => c.Name == name);

        protected static decimal Balance(string number) => Bank.State.Customers.SelectMany(c => c.Accounts).First(a => a.Number == number).Balance;

        /// <summary>
        /// Assert.IsType wants the exact type, so a subclass of T fails.
        /// </summary>
        protected static T Top<T>() where T : Activity => Assert.IsType<T>(Device.Top);
    }
}
