/*
 * Checks the app's own input rules. The EMVCo decoder and the global-variable string are called
 * directly, while the transfer, user-ID and bill forms are driven on an activated phone. Each form
 * test shows which check answers first and ends on the balance.
 */
using JalreTor.Models;
using Xunit;

namespace JalreTor.Tests
{
    public class RuleTests : PhoneTest
    {
        [Theory]
        [InlineData("", "Empty input")]
        [InlineData("0002", "Invalid Input string")]
        [InlineData("010212000201", "Invalid Start or End message value")]
        [InlineData("000201010211269900", "Exception:Invalid EMVCo Data")]
        public void DecodeEmvco_RefusesWhatIsNotAnEmvcoString(string code, string description)
        {
            // DecodeEmvco writes its description into found through the ref parameter, which is
            // read after the call.
            string found = "";
            var emvco = new Emvco();
            // Every refused input gets the same code 99, so only the description tells the cases
            // apart.
            Assert.Equal("99", new CoreUtils().DecodeEmvco(code, ref found, ref emvco));
            Assert.Equal(description, found);
        }

        [Fact]
        public void GlobalVariables_ReadBackWhatWelcomePutIn()
        {
            var utils = new CoreUtils();
            // GetDataIn must pick a single key's value out of three joined PutDataInString pairs.
            string globals = utils.PutDataInString("OFICODE", "0190") + utils.PutDataInString("SOLUTIONNAME", "RendaDor Mobile") + utils.PutDataInString("APPVERSION", "006");
            Assert.Equal("RendaDor Mobile", utils.GetDataIn("SOLUTIONNAME", globals));
            Assert.Equal("006", utils.GetDataIn("APPVERSION", globals));
        }

        [Fact]
        public void TransferForms_CheckTheirFieldsBeforeAskingTheBank()
        {
            Activate();
            Assert.Contains("toast: Invalid Amount", Do("tap btnFWT", "type destAccount 0190000021", "type amount 0", "tap btnSend"));
            Assert.Contains("toast: Invalid Amount", Do("type amount .", "tap btnSend"));
            // The FIT form checks the bank first, then the account, then the amount. Each press OK
            // closes the last error, and filling one more field moves the error to the next check.
            Assert.Contains("Select Destination Bank or Saved Beneficiary !", Do("back", "tap btnFIT", "tap btnSubmit"));
            Assert.Contains("Select Destination Bank or Saved Beneficiary !", Do("press OK", "pick spzCategory 2", "tap btnSubmit"));
            Assert.Contains("Enter beneficiary account", Do("press OK", "pick spzBanks 2", "tap btnSubmit"));
            Assert.Contains("Enter valid Transfer amount", Do("press OK", "type edAccountNo 0123456789", "tap btnSubmit"));
            Assert.Contains("Enter valid Transfer amount", Do("press OK", "type edAmount .", "tap btnSubmit"));
            // No submission reached the bank, so the balance is still 250000.
            Assert.Equal(250000, Balance("0190000011"));
        }

        [Fact]
        public void ChangeUserId_ChecksTheNewIdsAndThePassword()
        {
            Activate();
            // Both faults are present, yet the ID mismatch is reported first, and the password is
            // judged only once the confirmation matches.
            Do("tap btnSETTINGS", "tap ChangeUserID", "type ecPassword wrong", "type eUserIDNew obi", "type eUserIDNewConfirm obj");
            Assert.Contains("toast: User ID Mismatch !", Do("tap btn_change"));
            Assert.Contains("toast: Invalid Password", Do("type eUserIDNewConfirm obi", "tap btn_change"));
        }

        [Fact]
        public void Bills_AFixedItemFillsItsAmount_AndPaysIt()
        {
            Activate();
            // Picking a fixed-price item fills the amount and disables the field.
            Assert.Contains("txtAmount (EditText, disabled): \"15750\"", Do("tap btnPAYTax", "pick list 1", "pick BillersList 1"));
            Do("type txtMeterNo 7012345678", "tap btnProceed", "press Yes");
            Assert.Contains("00: Payment of NGN 15,750.00 to DStv for DStv Compact", Pin());
            // The fixed 15750 is taken from 250000, leaving 234250.
            Assert.Equal(234250, Balance("0190000011"));
        }
    }
}
