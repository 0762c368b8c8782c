namespace JalreTor.Models
{
    // The bank's answer to NQR_Request_MerchantStatusQuery: the merchant behind a sub-merchant number.
    public class MerchantStatusQueryResponse
    {
        public string Mch_no { get; set; }
        public string MerchantName { get; set; }
        public string Sub_mch_no { get; set; }
        public string SubMerchantName { get; set; }
        public string QrType { get; set; }
        public string Amount { get; set; }
    }
}
