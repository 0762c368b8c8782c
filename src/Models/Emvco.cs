/*
 * Carries one decoded NQR (EMVCo) payment code as fifteen settable string properties, one per
 * field from MessageStart to EndOfMessage. Each field stays text with no parsing or checks, so
 * Amount and the numeric codes are strings and every property starts null.
 */
namespace JalreTor.Models
{
    // The fields of an NQR (EMVCo) code, as CoreUtils.DecodeEmvco reads them.
    public class Emvco
    {
        public string MessageStart { get; set; }
        public string QRCodeType { get; set; }
        public string RecordReference { get; set; }
        public string verificationCode { get; set; }
        public string DomainReference { get; set; }
        public string ReverseDomainName { get; set; }
        public string SubMerchantNumber { get; set; }
        public string OrderNumber { get; set; }
        public string MerchantCategoryCode { get; set; }
        public string CurrencyNumber { get; set; }
        public string Amount { get; set; }
        public string CountryCode { get; set; }
        public string MerchantName { get; set; }
        public string CityName { get; set; }
        public string EndOfMessage { get; set; }
    }
}
