// Replacement for the app's two web-reference proxies (the mobile bridge and the channels gateway):
// each call is answered in process by the bank replacement in Bank.cs.
using RendaDorBank;

namespace JalreTor.eMobileHub
{
    public class n_microehub_cloud_mobile_bridge
    {
        public string mobile_banking_ofi_activate_2(string channel, string password, string oficode, string pin1, string pin2, string appVersion, string request) =>
            Bank.Bridge(appVersion, request, Bank.Activate);

        public string mobile_bridge_banking_v2(string channel, string password, string institution, string appVersion, string request) =>
            Bank.Bridge(appVersion, request, Bank.Banking);

        public string get_institutions(string institution, string password, string category) => Bank.Institutions(category);
    }
}

namespace JalreTor.GatewayToMFB
{
    public class GatewayToMFB
    {
        /// <summary>
        /// Timeout is stored but nothing here reads it, whereas a web-service proxy's Timeout
        /// limits how long a call waits for the server.
        /// </summary>
        public int Timeout { get; set; }

        public string Channels_RequestService(string service, string appVersion, string oficode, string institution, string password, string request,
            ref string responseCode, ref string responseDesc) =>
            Bank.Serve(appVersion, request, ref responseCode, ref responseDesc, r => Bank.Channel(service, r));

        public string NQR_Request_Client_Onboarding(string oficode, string userId, string password, string request, ref string responseCode, ref string responseDesc) =>
            Bank.Serve(null, request, ref responseCode, ref responseDesc, r => Bank.Nqr("Onboarding", r));

        /// <summary>Answers "00" and puts the static EMVCo string in responseCode.</summary>
        public string NQR_Request_Client_Emvcode(string oficode, string institution, string password, string request, ref string responseCode, ref string responseDesc)
        {
            string reply = Bank.Serve(null, request, ref responseCode, ref responseDesc, r => Bank.Nqr("Client_Emvcode", r));
            if (responseCode != "00") return reply;
            responseCode = reply;
            return "00";
        }

        public string NQR_Request_Dynamic_Emvcode(string oficode, string institution, string password, string request, ref string responseCode, ref string responseDesc) =>
            Bank.Serve(null, request, ref responseCode, ref responseDesc, r => Bank.Nqr("Dynamic_Emvcode", r));

        public string NQR_Request_MerchantStatusQuery(string oficode, string institution, string password, string request, ref string responseCode, ref string responseDesc) =>
            Bank.Serve(null, request, ref responseCode, ref responseDesc, r => Bank.Nqr("MerchantStatusQuery", r));

        public string NQR_Request_FixedCodePayment(string oficode, string institution, string password, string request, ref string responseCode, ref string responseDesc) =>
            Bank.Serve(null, request, ref responseCode, ref responseDesc, r => Bank.Nqr("FixedCodePayment", r));
    }
}
