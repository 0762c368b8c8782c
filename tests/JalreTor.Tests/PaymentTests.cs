/*
 * Pushes each kind of debit through the app's screens: transfers within and between banks, airtime
 * and bills. Facts check the messages and the balances in the bank replacement. For transfers they
 * also check the PDF receipt and the saved beneficiary. The last fact sets limits and a block from
 * the settings screens and checks that refused debits leave the balance unchanged.
 */
using System.Linq;
using Android.App;
using RendaDorBank;
using UglyToad.PdfPig;
using Xunit;

namespace JalreTor.Tests
{
    public class PaymentTests : PhoneTest
    {
        /// <summary>
        /// Reads page 1 of the last item the device opened. Receipts.Pdf writes every receipt line
        /// on one page, so that page holds the whole receipt.
        /// </summary>
        static string ReceiptText() => PdfDocument.Open(Device.Opened.Last()).GetPage(1).Text;

        [Fact]
        public void TransferInTheBank_DebitsTheCheckedAccount_ShowsTheReceipt_AndKeepsTheBeneficiary()
        {
            Activate();
            // Checking acctCurr2 makes the current account 0190000012 the one debited.
            Do("tap btnFWT", "type destAccount 0190000021", "check acctCurr2");
            Assert.Contains("toast: Enter Amount", Do("tap btnSend"));
            // Without an amount the send is refused. With 1000, the confirm screen shows the name
            // the bank gives for 0190000021.
            Assert.Contains("tvAccountName (TextView): MUSA BELLO", Do("type amount 1000", "tap btnSend"));
            Do("tap btnsendTransfer");
            DenyPin<FTWithinConfirmActivity>();
            Do("tap btnsendTransfer");
            Assert.Contains("Transfer to MUSA BELLO was successfull", Pin());
            Assert.Contains("Sound played: raw/success", Screen);
            // 80,000 − 1,000 = 79,000 on the current account, and the payee's 120,000 + 1,000 =
            // 121,000.
            Assert.Equal(79000, Balance("0190000012"));
            Assert.Equal(121000, Balance("0190000021"));
            Do("tap btnPopOk");
            Assert.Contains("To: MUSA BELLO, account 0190000021", ReceiptText());
            // The payee is now first among the saved beneficiaries. Picking it fills destAccount
            // and disables the field.
            Assert.Contains("1. MUSA BELLO (0190000021)", Do("back", "tap btnFWT"));
            Assert.Contains("destAccount (EditText, disabled): \"0190000021\"", Do("pick accounts2 1"));
        }

        [Fact]
        public void InterbankTransfer_ListsInstitutions_EnquiresTheName_Transfers_AndKeepsTheBeneficiary()
        {
            Activate();
            Assert.Contains("1. FIRST BANK", Do("tap btnFIT", "pick spzCategory 2"));
            Do("pick spzBanks 1", "type edAccountNo 301234567", "type edAmount 500");
            // 301234567 has nine digits, one short of a NUBAN's ten, so it is refused.
            Assert.Contains("Invalid NUBAN number", Do("tap btnSubmit"));
            Do("press OK", "type edAccountNo 3012345678", "pick spzBeneFlag 1");
            string confirm = Do("tap btnSubmit");
            Assert.Contains("txACCTNAME (TextView): CHIDI EZE", confirm);
            Assert.Contains("txDEBITACCTTYP (TextView): Savings", confirm);
            Assert.Contains("txCREDITACCTTYP (TextView): 10", confirm);
            Do("tap btnOk");
            Assert.Contains("Transfer to CHIDI EZE was successfull", Pin());
            // 250,000 − 500 = 249,500, taken from savings since no account was checked.
            Assert.Equal(249500, Balance("0190000011"));
            Do("tap popOkButton");
            Assert.Contains("To: CHIDI EZE, account 3012345678, FIRST BANK", ReceiptText());
            // The saved interbank beneficiary is listed with its bank under category 1, and
            // picking it fills the account number again.
            Assert.Contains("1. CHIDI EZE (3012345678) - FIRST BANK", Do("back", "tap btnFIT", "pick spzCategory 1"));
            Assert.Contains("edAccountNo (EditText): \"3012345678\"", Do("pick spzBanks 1"));
        }

        [Fact]
        public void Airtime_ChecksTheNumber_DebitsTheCheckedAccount_AndRefusesMoreThanTheBalance()
        {
            Activate();
            // 0803123456 has ten digits and is refused, and "." is refused as an amount.
            Assert.Contains("toast: Invalid mobile number", Do("tap btnAIRTime", "type rmobile 0803123456", "type ramount 500", "tap sendTopup"));
            Assert.Contains("toast: Invalid recharge amount", Do("type rmobile 08031234567", "type ramount .", "tap sendTopup"));
            Do("type ramount 500", "tap sendTopup");
            Assert.Contains("Airtime TopUp Successful", Pin());
            Assert.Equal(249500, Balance("0190000011"));
            Do("press OK", "type ramount 300000", "tap sendTopup");
            // 300,000 is more than the 249,500 left, so the bank refuses and the balance stays.
            Assert.Contains("Unable to Process", Pin());
            Assert.Equal(249500, Balance("0190000011"));
            Do("press OK", "check radioButtonCur", "type ramount 2000", "tap sendTopup");
            Assert.Contains("Airtime TopUp Successful", Pin());
            // Checking radioButtonCur debits the current account: 80,000 − 2,000 = 78,000.
            Assert.Equal(78000, Balance("0190000012"));
        }

        [Fact]
        public void Bills_ListsBillersAndItems_AsksForTheReference_ThenPays()
        {
            Activate();
            var billers = Bank.State.Billers;
            // With no billers the call fails and the app shows the "Call failed" toast. Restoring
            // the list lets the next visit list them.
            Bank.State.Billers = null;
            Assert.Contains("toast: Call failed :", Do("tap btnPAYTax"));
            Bank.State.Billers = billers;
            Assert.Contains("1. DSTV", Do("back", "tap btnPAYTax"));
            Assert.Contains("2. Meter Maintenance Fee(2000)", Do("pick list 0"));
            // Picking item 2 (the 2000 fee) and then item 1 should leave the amount at "0".
            Assert.Contains("txtAmount (EditText): \"0\"", Do("pick BillersList 2", "pick BillersList 1"));
            Assert.Contains("toast: Meter Number", Do("type txtAmount 3000", "tap btnProceed"));
            // "type txtAmount" with no text empties the field, since Phone.Act types "" when
            // nothing follows the id.
            Assert.Contains("toast: Enter Amount", Do("type txtMeterNo 45012345678", "type txtAmount", "tap btnProceed"));
            Do("type txtAmount 3000", "tap btnProceed", "press Yes");
            DenyPin<BillsPaymentActivity>();
            Do("tap btnProceed", "press Yes");
            Assert.Contains("00: Payment of NGN 3,000.00 to Ikeja Electric for Prepaid Token, Meter Number 45012345678", Pin());
            // 250,000 − 3,000 = 247,000.
            Assert.Equal(247000, Balance("0190000011"));
        }

        [Fact]
        public void LimitsAndBlocks_RefuseDebits()
        {
            Activate();
            // Sets 2,000 per transaction and 5,000 a day. Pin then sends the request.
            Do("tap btnSETTINGS", "tap UpdateDebitLimit", "type OpenDailyLimitTop 5000", "type OpenTransactionLimitBottom 2000", "tap btnSendLimitRequest", "press Yes");
            Pin();
            Do("press OK", "back", "back", "tap btnFWT", "type destAccount 0190000021", "type amount 2500", "tap btnSend", "tap btnsendTransfer");
            // 2,500 is over the 2,000 per-transaction limit.
            Assert.Contains("Transaction Limit Exceeded: transaction limit is NGN 2,000.00", Pin());
            Do("press OK");
            // Two transfers of 2,000 pass and use 4,000 of the day's 5,000. btnChildCancel closes
            // each result.
            for (int i = 0; i < 2; i++)
            {
                Do("type destAccount 0190000021", "type amount 2000", "tap btnSend", "tap btnsendTransfer");
                Pin();
                Do("tap btnChildCancel");
            }
            Do("type destAccount 0190000021", "type amount 1500", "tap btnSend", "tap btnsendTransfer");
            // A further 1,500 would make 5,500, over the daily limit.
            Assert.Contains("Transaction Limit Exceeded: daily limit is NGN 5,000.00", Pin());
            // Only the two 2,000 transfers were debited: 250,000 − 4,000 = 246,000.
            Assert.Equal(246000, Balance("0190000011"));
            Do("press OK", "back", "tap btnSETTINGS", "tap btnBlockDebit", "press Yes");
            Pin();
            Do("press OK", "back", "tap btnFWT", "type destAccount 0190000021", "type amount 100", "tap btnSend", "tap btnsendTransfer");
            // With debits blocked even 100 is refused, and the balance stays at 246,000.
            Assert.Contains("Account Suspended: debits are blocked on your accounts", Pin());
            Assert.Equal(246000, Balance("0190000011"));
        }
    }
}
