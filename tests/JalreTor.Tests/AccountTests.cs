using System;
using Android.App;
using RendaDorBank;
using Xunit;

namespace JalreTor.Tests
{
    public class AccountTests : PhoneTest
    {
        /// <summary>
        /// Activates with the defaults and returns the settings screen, so a caller can search it
        /// too, as ResetPassword_IsNotActivated does.
        /// </summary>
        string Settings()
        {
            Activate();
            return Do("tap btnSETTINGS");
        }

        [Fact]
        public void PinEntry_HandsBackThePin_CancelIsRefused_AndATouchIsBiometric()
        {
            Activate();
            // Pressing Cancel on the PIN prompt does not abort the enquiry: the bank still
            // answers, with 05.
            Assert.Contains("05:Invalid PIN", Do("tap btnEnquiry", "press Savings", "press Cancel"));
            // "press OK" first clears the 05 result. The second enquiry is answered by a touch on
            // the fingerprint sensor with no typed PIN, and still gets 00.
            Assert.Contains("00:Savings account 0190000011 balance", Do("press OK", "tap btnEnquiry", "press Savings", "touch"));
        }

        [Fact]
        public void Balance_IsTheAccountsBalance_AndAWrongPinGets05()
        {
            Activate();
            Do("tap btnEnquiry", "press Savings");
            // The first enquiry's PIN prompt is left to DenyPin. The next two type PINs by hand:
            // 1234 gets the NGN 250,000.00 savings balance and 4321 gets 05.
            DenyPin<newMenuActivity>();
            Assert.Contains("00:Savings account 0190000011 balance: NGN 250,000.00", Do("tap btnEnquiry", "press Savings", "input 1234", "press OK"));
            Assert.Contains("05:Invalid PIN", Do("press OK", "tap btnEnquiry", "press Savings", "input 4321", "press OK"));
        }

        [Fact]
        public void LastFive_AreTheAccountsLatestTransactions_NewestFirst()
        {
            Activate();
            // Four debits of 1 to 4 naira go on the savings account and one goes on the current
            // account. With the earlier history, the five shown should be Purchase 4 down to
            // Purchase 1 and then the older card purchase, so the salary entry falls outside the
            // five and the current-account debit never shows.
            for (int i = 1; i <= 4; i++)
                Customer("ADA OBI").Transactions.Add(new Transaction { Date = DateTime.Now, Account = "0190000011", Amount = -i, Narration = "Purchase " + i });
            Customer("ADA OBI").Transactions.Add(new Transaction { Date = DateTime.Now, Account = "0190000012", Amount = -9, Narration = "Other account" });
            string screen = Do("tap btnTransEnq", "press Savings", "touch");
            // Each ".*" lets other columns of a row come before the narration, while "\n" keeps
            // the narrations on successive lines in this order.
            Assert.Matches("Purchase 4\n.*Purchase 3\n.*Purchase 2\n.*Purchase 1\n.*POS Shoprite Ikeja\n", screen);
            Assert.DoesNotContain("Salary November", screen);
            Assert.DoesNotContain("Other account", screen);
        }

        [Fact]
        public void AccountInformation_ShowsTheBanksRowsAsATable()
        {
            Activate();
            // Choosing Current and touching the sensor should show account 0190000012 with NGN
            // 80,000.00 as "label | value" rows, the way Phone.Show prints a TableRow.
            string screen = Do("tap btnVTUWithCard", "press Current", "touch");
            Top<AccountInfo>();
            Assert.Contains("Account Number | 0190000012", screen);
            Assert.Contains("Balance | NGN 80,000.00", screen);
        }

        [Fact]
        public void RequestActivation_ChecksItsFields_ThenAsksTheBank()
        {
            Settings();
            // An empty form is refused with a toast naming the account number first.
            Assert.Contains("toast: Enter your Account Number", Do("tap ActivateDevice", "tap btnSaveUser"));
            Do("type destAccount 0190000021", "type mobileNo 08059876543", "tap btnSaveUser");
            // The bank's answer shows only after OK is pressed on the dialog the save raises.
            // 0190000021 and 08059876543 are the account and mobile that MerchantsStaticCode also
            // activates with.
            Assert.Contains("00:Mobile banking activated for MUSA BELLO", Do("press OK"));
        }

        [Fact]
        public void ChangePin_ChecksTheNewPins_ThenTheOldPinIsRefusedAndTheNewOneTaken()
        {
            Settings();
            // newPIN2 differs from newPIN by one digit (2469 against 2468), so the first save must
            // end in the mismatch toast.
            Do("tap ChangePinOption", "type oldPIN 1234", "type newPIN 2468", "type newPIN2 2469");
            Assert.Contains("toast: PIN mismath !", Do("tap btnSetupUserClose"));
            Assert.Contains("00:Your PIN has been changed", Do("type newPIN2 2468", "tap btnSetupUserClose", "press Yes"));
            // Two backs from the result return to the menu, where the old PIN 1234 must now be
            // refused and 2468 accepted.
            Do("press OK", "back", "back");
            Assert.Contains("05:Invalid PIN", Do("tap btnEnquiry", "press Savings", "input 1234", "press OK"));
            Assert.Contains("00:Savings account", Do("press OK", "tap btnEnquiry", "press Savings", "input 2468", "press OK"));
        }

        [Fact]
        public void ChangePassword_RefusesAWrongOldOne_ThenLoginTakesOnlyTheNewOne()
        {
            Settings();
            // "secret" is the current password. "wrong" is refused, and the same form succeeds
            // once only the old password is corrected.
            Do("tap ChangePassword", "type tb_oldpassword wrong", "type tb_newpassword fresh", "type tb_confirmpassword fresh");
            Assert.Contains("toast: Invalid Old Password", Do("tap btnSave"));
            Assert.Contains("toast: Password successfully saved", Do("type tb_oldpassword secret", "tap btnSave"));
            // Three backs reach the screen with btnproceed, which leads to the login form. There
            // the old password "secret" must fail and "fresh" must log in.
            Do("back", "back", "back", "tap btnproceed", "type etPassword secret");
            Assert.Contains("Invalid User ID or Password", Do("tap logbutton"));
            Do("type etPassword fresh", "tap logbutton");
            Top<newMenuActivity>();
        }

        [Fact]
        public void ChangeUserId_ThenLoginTakesTheNewUserId()
        {
            Settings();
            Do("tap ChangeUserID", "type ecPassword secret", "type eUserIDNew obi", "type eUserIDNewConfirm obi");
            Assert.Contains("toast: User ID Successfully Changed", Do("tap btn_change"));
            Do("back", "back", "back", "tap btnproceed", "type etPassword secret");
            // The login form should already hold the new user ID, which is why only the password
            // is typed.
            Assert.Contains("etUsername (EditText): \"obi\"", Screen);
            Do("tap logbutton");
            Top<newMenuActivity>();
        }

        [Fact]
        public void AccountNumbers_AreTheCustomers()
        {
            Settings();
            Do("tap FetchAcctNo");
            // DenyPin takes the first request's PIN prompt. The second request must list all three
            // of the customer's accounts.
            DenyPin<newSettingsOptionsActivity>();
            Assert.Contains("00:Your account numbers: Savings 0190000011, Current 0190000012, Loan 0190000013", Do("tap FetchAcctNo", "input 1234", "press OK"));
        }

        [Fact]
        public void AccountNames_AreTheCustomers()
        {
            Settings();
            Assert.Contains("00:Your account names: 0190000011 ADA OBI (Savings)", Do("tap FetchAcctNames", "input 1234", "press OK"));
        }

        [Fact]
        public void DeactivateDevice_ThenTheBankAnswers42_UntilActivatedAgain()
        {
            Settings();
            // Once the device is deactivated, the next request gets "42:Activate Required" even
            // with the right PIN.
            Assert.Contains("00:This device has been deactivated", Do("tap DeActivateDevice", "press Yes"));
            Assert.Contains("42:Activate Required", Do("press OK", "tap FetchAcctNo", "input 1234", "press OK"));
            // Activating again with the default account 0190000011 and mobile 08031234567 clears
            // the 42. The two OKs dismiss the save's dialogs, and back returns to the settings
            // options.
            Do("press OK", "tap ActivateDevice", "type destAccount 0190000011", "type mobileNo 08031234567", "tap btnSaveUser", "press OK", "press OK", "back");
            Assert.Contains("00:Your account numbers", Do("tap FetchAcctNo", "input 1234", "press OK"));
        }

        [Fact]
        public void ResetPassword_IsNotActivated()
        {
            // The assertion searches the settings screen and the reset screen joined, so the toast
            // is found whichever command's output shows it.
            Assert.Contains("toast: Function not Activated", Settings() + Do("tap ResetMyPwd"));
        }

        [Fact]
        public void UpdateLimits_NeedsTheDailyLimit_ThenTheBankKeepsBoth()
        {
            Settings();
            Assert.Contains("toast: Enter your daily limit", Do("tap UpdateDebitLimit", "tap btnSendLimitRequest"));
            // A daily limit of 0 passes the phone's checks but not the bank's. The retry below
            // gets "35:Invalid Amount: 0", and the transaction limit stays at its starting 100000.
            Do("type OpenDailyLimitTop 0", "type OpenTransactionLimitBottom 5000", "tap btnSendLimitRequest", "press Yes");
            DenyPin<UpdateLimitActivity>();
            Do("tap btnSendLimitRequest", "press Yes");
            Assert.Contains("35:Invalid Amount: 0", Pin());
            Assert.Equal(100000, Customer("ADA OBI").TransactionLimit);
            // With 5000 a day and 2000 a transaction, the bank stores both, and its message shows
            // them in naira with thousands separators.
            Do("press OK", "type OpenDailyLimitTop 5000", "type OpenTransactionLimitBottom 2000", "tap btnSendLimitRequest", "press Yes");
            Assert.Contains("00:Limits updated: transaction limit NGN 2,000.00, daily limit NGN 5,000.00", Pin());
            Assert.Equal(2000, Customer("ADA OBI").TransactionLimit);
            Assert.Equal(5000, Customer("ADA OBI").DailyLimit);
        }

        [Fact]
        public void BlockDebits_NeedsThePin_ThenBlocksTheCustomersAccounts()
        {
            Settings();
            Do("tap btnBlockDebit", "press Yes");
            // The wrong PIN 9999 leaves the accounts unblocked.
            Assert.Contains("05:Invalid PIN", Pin("9999"));
            Assert.False(Customer("ADA OBI").Blocked);
            Do("press OK", "tap btnBlockDebit", "press Yes");
            Assert.Contains("00:Debits are now blocked on your accounts 0190000011, 0190000012", Pin());
            Assert.True(Customer("ADA OBI").Blocked);
        }

        [Fact]
        public void VersionUpdate_WhenTheBankServesOnlyNewerVersions_ShowsTheLink_AndOkLeaves()
        {
            Activate();
            // Raising the lowest version the bank serves to "007" makes the next banking call
            // answer with the update link on VersionUpdateActivity. OK there leaves the app for
            // the home screen.
            Bank.State.LowestVersion = "007";
            Do("tap btnEnquiry", "press Savings");
            Assert.Contains("Cutebanker Mobile (https://rendador.example/mobile/update)", Pin());
            Top<VersionUpdateActivity>();
            Do("press OK");
            Assert.True(Device.Home);
        }
    }
}
