/*
 * Runs both sides of an NQR payment on one phone. The merchant activates, turns on NQR and shows
 * codes; then the device is activated again for the payer, who scans them. QR images on screen are
 * read back with ZXing and their EMVCo strings decoded with the app's CoreUtils. Facts check the
 * code's fields as well as the balances the bank replacement holds.
 */
using Android.App;
using Android.Widget;
using JalreTor.Models;
using Xunit;

namespace JalreTor.Tests
{
    public class NqrTests : PhoneTest
    {
        /// <summary>
        /// Throws, failing the test, when the image holds no readable QR code, since ZXing's Decode
        /// then returns null.
        /// </summary>
        static string QrCode()
        {
            Android.Graphics.Bitmap image = Device.Top.FindViewById<ImageView>(Resource.Id.qrCodeImageView).Bitmap;
            var pixels = new ZXing.RGBLuminanceSource(image.Pixels, image.Width, image.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
            return new ZXing.BarcodeReaderGeneric().Decode(pixels).Text;
        }

        /// <summary>
        /// Fails the test unless the app's decoder answers "00", and returns the fields it filled.
        /// </summary>
        static Emvco Decode(string code)
        {
            string description = "";
            var emvco = new Emvco();
            Assert.Equal("00", new CoreUtils().DecodeEmvco(code, ref description, ref emvco));
            return emvco;
        }

        /// <summary>Musa activates the app and NQR on this phone, and shows his static code.</summary>
        string MerchantsStaticCode()
        {
            Activate("musa", "0190000021", "08059876543");
            Do("tap btnNFCCheckOut", "tap btnActivateNQR");
            // 4321 is this merchant's PIN. OK clears the activation result before the code is
            // shown.
            Pin("4321");
            Do("press OK", "tap btnDisplayNQR");
            return QrCode();
        }

        [Fact]
        public void ActivateNqr_MakesTheCustomerAMerchant_BeforeWhichCodesAreRefused()
        {
            Activate();
            // The default customer is not a merchant yet, so showing a code is refused. OK and
            // closeDQR1 then return to the NQR options to activate.
            Assert.Contains("NQR is not active for ADA OBI", Do("tap btnNFCCheckOut", "tap btnDisplayNQR"));
            Do("press OK", "tap closeDQR1", "tap btnActivateNQR");
            DenyPin<NQRServices>();
            Do("tap btnActivateNQR");
            // The same sub-merchant number must appear in the message and on the customer the bank
            // holds.
            Assert.Contains("NQR is active for ADA OBI: sub-merchant number 01900000001", Pin());
            Assert.Equal("01900000001", Customer("ADA OBI").SubMerchantNo);
        }

        [Fact]
        public void MyStaticCode_ShowsTheQrOfTheCustomersEmvcoString()
        {
            string code = MerchantsStaticCode();
            Top<DisplayNQR>();
            Emvco emvco = Decode(code);
            // "11" marks the static code, against "12" for the dynamic codes below.
            Assert.Equal("11", emvco.QRCodeType);
            Assert.Equal("01900000001", emvco.SubMerchantNumber);
            Assert.Equal("MUSA BELLO", emvco.MerchantName);
        }

        [Fact]
        public void Receive_ShowsADynamicCodeHoldingTheAmount_AndCancelShowsNone()
        {
            MerchantsStaticCode();
            Assert.Contains("textViewQRAmount (TextView): Amount: 2500", Do("tap closeDQR1", "tap btnReceiveNQRPayment", "input 2500", "press OK"));
            Emvco emvco = Decode(QrCode());
            Assert.Equal("12", emvco.QRCodeType);
            // The typed 2500 comes back with two decimals as "2500.00", and the code carries an
            // order number starting "ORD".
            Assert.Equal("2500.00", emvco.Amount);
            Assert.Equal("01900000001", emvco.SubMerchantNumber);
            Assert.StartsWith("ORD", emvco.OrderNumber);
            // Cancelling the amount prompt leaves the image view empty.
            Assert.Contains("qrCodeImageView (ImageView): (no image)", Do("tap closeDQR1", "tap btnReceiveNQRPayment", "press Cancel"));
        }

        [Fact]
        public void PayByScanning_AStaticCodeAsksTheAmount_ThenDebitsThePayerAndCreditsTheMerchant()
        {
            string code = MerchantsStaticCode();
            // Three backs leave the merchant's screens so that Activate can set up the payer on
            // the same phone.
            Do("tap closeDQR1", "back", "back", "back");
            Activate();
            // Starting the camera and backing out turns it off, since Phone's back command scans
            // nothing while the camera is on. The screen must then show no crash.
            Do("tap btnNFCCheckOut", "tap btnSendNQRPayment", "tap btnStart", "back");
            Assert.DoesNotContain("CRASH", Screen);
            Top<QRCodeTransferActivity>();
            // Scanned text that is no EMVCo string is refused. OK clears each message before the
            // next step.
            Assert.Contains("Unable to Decode NQR Code", Do("tap btnStart", "scan RendaDor"));
            Assert.Contains("Enter Amount to Pay", Do("press OK", "tap btnStart", "scan " + code));
            // OK with no amount typed asks again.
            Assert.Contains("Enter Amount to Pay", Do("press OK"));
            string confirm = Do("input 1500", "press OK");
            Assert.Contains("tvAccountName (TextView): MUSA BELLO", confirm);
            Assert.Contains("tvAmount (TextView): 1,500.00", confirm);
            Do("tap btnSaveBeneficiary");
            Assert.Contains("NQR payment of NGN 1,500.00 to MUSA BELLO successful", Pin());
            // 1,500 moves from the payer's savings (250,000 to 248,500) to the merchant's
            // 0190000021 (120,000 to 121,500).
            Assert.Equal(248500, Balance("0190000011"));
            Assert.Equal(121500, Balance("0190000021"));
        }

        [Fact]
        public void PayByScanning_ADynamicCodePaysItsOwnAmount()
        {
            MerchantsStaticCode();
            Do("tap closeDQR1", "tap btnReceiveNQRPayment", "input 750", "press OK");
            string code = QrCode();
            Do("tap closeDQR1", "back", "back", "back");
            Activate();
            Do("tap btnNFCCheckOut", "tap btnSendNQRPayment", "tap btnStart");
            // The dynamic code's own 750.00 goes straight to the confirm screen, with no amount
            // prompt.
            Assert.Contains("tvAmount (TextView): 750.00", Do("scan " + code));
            Do("tap btnSaveBeneficiary");
            DenyPin<NQRCodePaymentConfirmActivity>();
            Do("tap btnSaveBeneficiary");
            Assert.Contains("NQR payment of NGN 750.00 to MUSA BELLO successful", Pin());
            // The merchant's 120,000 plus the 750 gives 120,750.
            Assert.Equal(120750, Balance("0190000021"));
        }
    }
}
