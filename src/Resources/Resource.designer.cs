//------------------------------------------------------------------------------
// Resource ids of the app's layouts, views and raw sounds (src/Resources), as Xamarin generates them.
//------------------------------------------------------------------------------

namespace JalreTor
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int accounts1 = 0x7f080000;
            public const int accounts2 = 0x7f080001;
            public const int acctCurr2 = 0x7f080002;
            public const int acctSav2 = 0x7f080003;
            public const int ActivateDevice = 0x7f080004;
            public const int amount = 0x7f080005;
            public const int BillersList = 0x7f080006;
            public const int btn_change = 0x7f080007;
            public const int btnAbort = 0x7f080008;
            public const int btnAbortLimit = 0x7f080009;
            public const int btnAbortTransfer = 0x7f08000a;
            public const int btnaboutUs = 0x7f08000b;
            public const int btnActivateNQR = 0x7f08000c;
            public const int btnAIRTime = 0x7f08000d;
            public const int btnBlockDebit = 0x7f08000e;
            public const int btncallSupport = 0x7f08000f;
            public const int btnChildCancel = 0x7f080010;
            public const int btnClose = 0x7f080011;
            public const int btnCloseUser = 0x7f080012;
            public const int btnDisplayNQR = 0x7f080013;
            public const int btnEnquiry = 0x7f080014;
            public const int btnFIT = 0x7f080015;
            public const int btnFlashButton = 0x7f080016;
            public const int btnFWT = 0x7f080017;
            public const int btnNFCCheckOut = 0x7f080018;
            public const int btnOk = 0x7f080019;
            public const int btnPAYTax = 0x7f08001a;
            public const int btnPopOk = 0x7f08001b;
            public const int btnProceed = 0x7f08001c;
            public const int btnproceed = 0x7f08001d;
            public const int btnReceiveNQRPayment = 0x7f08001e;
            public const int btnrequestActivation = 0x7f08001f;
            public const int btnReset = 0x7f080020;
            public const int btnResetForm = 0x7f080021;
            public const int btnSave = 0x7f080022;
            public const int btnSaveBeneficiary = 0x7f080023;
            public const int btnSaveUser = 0x7f080024;
            public const int btnSend = 0x7f080025;
            public const int btnSendLimitRequest = 0x7f080026;
            public const int btnSendNQRPayment = 0x7f080027;
            public const int btnsendTransfer = 0x7f080028;
            public const int btnSETTINGS = 0x7f080029;
            public const int btnSetupUserClose = 0x7f08002a;
            public const int btnSetupUserClose2 = 0x7f08002b;
            public const int btnStart = 0x7f08002c;
            public const int btnSubmit = 0x7f08002d;
            public const int btnTransEnq = 0x7f08002e;
            public const int btnVTUWithCard = 0x7f08002f;
            public const int bvn = 0x7f080030;
            public const int ChangePassword = 0x7f080031;
            public const int ChangePinOption = 0x7f080032;
            public const int ChangeUserID = 0x7f080033;
            public const int closeButton = 0x7f080034;
            public const int closeDQR1 = 0x7f080035;
            public const int DeActivateDevice = 0x7f080036;
            public const int destAccount = 0x7f080037;
            public const int ecPassword = 0x7f080038;
            public const int edAccountNo = 0x7f080039;
            public const int edAmount = 0x7f08003a;
            public const int edRemarks = 0x7f08003b;
            public const int etPassword = 0x7f08003c;
            public const int etUsername = 0x7f08003d;
            public const int eUserIDNew = 0x7f08003e;
            public const int eUserIDNewConfirm = 0x7f08003f;
            public const int FetchAcctNames = 0x7f080040;
            public const int FetchAcctNo = 0x7f080041;
            public const int lblBillerName = 0x7f080042;
            public const int logbutton = 0x7f080043;
            public const int mobileNo = 0x7f080044;
            public const int newPIN = 0x7f080045;
            public const int newPIN2 = 0x7f080046;
            public const int oldPIN = 0x7f080047;
            public const int OpenDailyLimitTop = 0x7f080048;
            public const int OpenTransactionLimitBottom = 0x7f080049;
            public const int ourHistory = 0x7f08004a;
            public const int popCancelButton = 0x7f08004b;
            public const int popOkButton = 0x7f08004c;
            public const int popupTxReceiptGenerated = 0x7f08004d;
            public const int popupTxStatus = 0x7f08004e;
            public const int qrCodeImageView = 0x7f08004f;
            public const int radioButtonCur = 0x7f080050;
            public const int radioButtonSav = 0x7f080051;
            public const int ramount = 0x7f080052;
            public const int rbCurrent = 0x7f080053;
            public const int rbSavings = 0x7f080054;
            public const int rdCurrent = 0x7f080055;
            public const int rdSavings = 0x7f080056;
            public const int remarks = 0x7f080057;
            public const int reset_btn = 0x7f080058;
            public const int ResetMyPwd = 0x7f080059;
            public const int resetTopup = 0x7f08005a;
            public const int rmobile = 0x7f08005b;
            public const int rmobiletypeSpinner = 0x7f08005c;
            public const int rnetworkSpinner = 0x7f08005d;
            public const int sAccType1 = 0x7f08005e;
            public const int sendTopup = 0x7f08005f;
            public const int Solutiontitle = 0x7f080060;
            public const int spzBanks = 0x7f080061;
            public const int spzBeneFlag = 0x7f080062;
            public const int spzCategory = 0x7f080063;
            public const int tb_confirmpassword = 0x7f080064;
            public const int tb_newpassword = 0x7f080065;
            public const int tb_oldpassword = 0x7f080066;
            public const int tb_userid = 0x7f080067;
            public const int tbAccountInfo = 0x7f080068;
            public const int textViewQRAmount = 0x7f080069;
            public const int tvAccountName = 0x7f08006a;
            public const int tvAccountNo = 0x7f08006b;
            public const int tvAcctType = 0x7f08006c;
            public const int tvAmount = 0x7f08006d;
            public const int tvBank = 0x7f08006e;
            public const int tvErrorCode = 0x7f08006f;
            public const int tvMessage = 0x7f080070;
            public const int tvRemarks = 0x7f080071;
            public const int txACCTNAME = 0x7f080072;
            public const int txACCTNO = 0x7f080073;
            public const int txAMOUNT = 0x7f080074;
            public const int txBANK = 0x7f080075;
            public const int txCREDITACCTTYP = 0x7f080076;
            public const int txDEBITACCTTYP = 0x7f080077;
            public const int txREMARKS = 0x7f080078;
            public const int txtAmount = 0x7f080079;
            public const int txtBankAcctNo = 0x7f08007a;
            public const int txtComfirmNewPassword = 0x7f08007b;
            public const int txtMeterNo = 0x7f08007c;
            public const int txtMobileNo = 0x7f08007d;
            public const int txtNewPassword = 0x7f08007e;
            public const int txtNewUserID = 0x7f08007f;
            public const int UpdateDebitLimit = 0x7f080080;
            public const int UserID = 0x7f080081;
        }

        public partial class Layout
        {
            public const int activity_displayqr = 0x7f0b0000;
            public const int activity_displaystaticqr = 0x7f0b0001;
            public const int activity_ftwithinconfirm = 0x7f0b0002;
            public const int activity_nqrcheckout = 0x7f0b0003;
            public const int activity_receiptDialog = 0x7f0b0004;
            public const int activityaccountinfo = 0x7f0b0005;
            public const int activityChangeUserID = 0x7f0b0006;
            public const int airtime_top_up = 0x7f0b0007;
            public const int BillsPayment = 0x7f0b0008;
            public const int change_password = 0x7f0b0009;
            public const int changepin = 0x7f0b000a;
            public const int ft_interbankconfirmation_layout = 0x7f0b000b;
            public const int ftwithinmfb = 0x7f0b000c;
            public const int fund_transfer_interbank = 0x7f0b000d;
            public const int layout_AboutUs = 0x7f0b000e;
            public const int layout_newMenu = 0x7f0b000f;
            public const int layout_newSettingsOptions = 0x7f0b0010;
            public const int layout_zxingoverlay = 0x7f0b0011;
            public const int login = 0x7f0b0012;
            public const int NQRBanking = 0x7f0b0013;
            public const int popup_theme_receipt = 0x7f0b0014;
            public const int qrcodetransfer = 0x7f0b0015;
            public const int request_activation = 0x7f0b0016;
            public const int Rows = 0x7f0b0017;
            public const int spinner_text = 0x7f0b0018;
            public const int update_limit = 0x7f0b0019;
            public const int userSetup = 0x7f0b001a;
            public const int welcome_main = 0x7f0b001b;
        }

        public partial class Raw
        {
            public const int success = 0x7f0f0000;
        }
    }
}
