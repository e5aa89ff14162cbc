using System.Linq;

using WCWebService.Models.Base;

namespace WCWebService.Models.Account
{
    /// <summary>
    /// Account Name: Account which released and used by client.
    ///              The Account Name is encrypted by (Key, IV) which created the account. 
    /// </summary>
    public class WSAccount
    {
        /// <summary>
        /// MDP encrypt(UserAccount_3, EncrpytKey1, EncryptIV) == Account? UserAccount_3 = MDP_Decrypt(Account, EncrpytKey1, EncryptIV)
        /// EncryptAccount = Xor (UserAccount_3, HDP (EncrpytKey1)
        /// </summary>
        public string EncryptAccount { get; set; }

        /// <summary>
        /// the passwrod to login storage service to lock/unlock document files.
        /// BDP encrypt(UserAccount_3, EncrpytKey1, EncryptIV) == Account? UserAccount_3 = BDP_Decrypt(Account, EncrpytKey1, EncryptIV)
        /// EncryptPassword = Xor (UserPassword_3, HDP(EncryptKey1, Account, EncryptKey1)
        /// </summary>
        public string EncryptPassword { get; set; }

        /// <summary>
        /// EncryptIV is provided by client side.
        /// </summary>
        public byte[] IV { get; set; }

        /// <summary>
        /// 提供此欄位以幫助相容於一開始登入時無法知道 client guid 的作法 。 client guid 造訪時依然需要檢查一次 client guid。
        /// 3.0 以後的版本行此欄位將不再需要。
        /// </summary>
        public WSGuid ClientGuid { get; set; }
        
        /// <summary>
        /// 提供此欄位以幫助相容於一開始登入時無法知道 client name 的作法 。 
        /// 3.0 以後的版本行此欄位將不再需要。
        /// </summary>
        public string ClientName { get; set; }
    }

    /// <summary>
    /// Version 1.01 login request. It adds the client time, the encrypted timestamp and the client
    /// type to the base account fields, and it is the first version that checks its own inputs.
    /// </summary>
    public class WSAccount_v101 : WSAccount, IWSParameterCheck, IWSEncrypt
    {
        /// <summary>
        /// MDP encrypt(ClientTime_3, EncrpytKey1, EncryptIV) == EncryptTimestamp? ClientTime_3 = MDP_Decrypt(EncryptTimestamp, EncrpytKey1, EncryptIV)
        /// </summary>
        public WSDateTime ClientTimeUTC { get; set; }

        /// <summary>
        /// 版本1.01 起需要保證 client guid 填入的並不為空。
        /// </summary>
        public WSClientType ClientType { get; set; }

        #region IWSEncrypt Members

        /// <summary>
        /// Holds the client time encrypted with the same key and IV as the account, so the server
        /// can compare it with ClientTimeUTC.
        /// </summary>
        public string EncryptTimestamp { get; set; }

        #endregion

        /// <summary>
        /// Virtual so that WSADAccount can add its directory-server check on top of this one.
        /// </summary>
        public virtual bool IsValidInputParameter()
        {
            // Every encrypted field must hold non-whitespace text, and IV must be a non-empty
            // array. The null test on IV comes first so that Any() is never called on null. Since
            // version 1.01 ClientGuid and ClientName are required too, even though the base class
            // treats them as optional.
            bool bRet = ((null != ClientTimeUTC) &&
                        (false == string.IsNullOrWhiteSpace(EncryptAccount)) &&
                        (false == string.IsNullOrWhiteSpace(EncryptPassword)) &&
                        (false == string.IsNullOrWhiteSpace(EncryptTimestamp)) &&
                        (null != IV) &&
                        (IV.Any()) &&
                        (!WSGuid.IsNullOrEmpty(ClientGuid)) &&
                        (false == string.IsNullOrWhiteSpace(ClientName)));

            return bRet;
        }
    }


    /// <summary>
    /// Reset account password.
    /// </summary>
    public class WSResetPassword : IWSParameterCheck, IWSEncrypt
    {
        /// <summary>
        /// null for any client to release.
        /// client release this GUID to provide data for validation.
        /// Each key pair is only available for a short time(desired in one hour).
        /// </summary>
        public byte[] IV { get; set; }

        /// <summary>
        /// MDP encrypt(ClientTime_3, EncrpytKey1, EncryptIV) == EncryptTimestamp? ClientTime_3 = MDP_Decrypt(EncryptTimestamp, EncrpytKey1, EncryptIV)
        /// </summary>
        public string EncryptTimestamp { get; set; }

        /// <summary>
        /// EncryptPassword = Xor (Password_3, BDP(EncryptKey1, IV, EncryptKey1)
        /// </summary>
        public string OrigEncryptedPassword { get; set; }

        /// <summary>
        /// EncryptPassword = Xor (Password_3, BDP(EncryptKey1, IV, EncryptKey1)
        /// </summary>
        public string NewEncryptedPassword { get; set; }

        /// <summary>
        /// True when either password is null or empty. Whitespace counts as a password here, unlike
        /// the whitespace checks in IsValidInputParameter.
        /// </summary>
        public bool IsEmptyPassword()
        {
            bool bRet = (string.IsNullOrEmpty(OrigEncryptedPassword) ||
                        string.IsNullOrEmpty(NewEncryptedPassword));

            return bRet;
        }

        /// <summary>
        /// Checks only the timestamp and IV. The two passwords are tested apart through
        /// IsEmptyPassword, so a request can pass this check with no passwords at all.
        /// </summary>
        public bool IsValidInputParameter()
        {
            bool bRet = ((false == string.IsNullOrWhiteSpace(EncryptTimestamp)) &&
                        (null != IV) &&
                        (IV.Any()));

            return bRet;
        }
    }

    /// <summary>
    /// Plain device-info request. It has no input check of its own.
    /// </summary>
    public class WSUpdateClientInfoRequest
    {
        /// <summary>
        /// 識別用戶端裝置參數
        /// </summary>
        public WSGuid ClientGuid { get; set; }
        /// <summary>
        /// 裝置名稱，參考用，似iPhone4，HTC Desire
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 客戶端裝置類型
        /// </summary>
        public WSClientType ClientType { get; set; }
        /// <summary>
        /// 用戶自設裝置名稱
        /// </summary>
        public string UserDefinedDeviceName { get; set; }
        /// <summary>
        /// 客戶端應用程式名稱版本，tag檔名，似DzSync1.8
        /// </summary>
        public string ApplicationName { get; set; }
        /// <summary>
        /// 預計要同步處理名片上傳筆數，用於服務端評估用戶端行為
        /// </summary>
        public int WillUploadCount { get; set; }
    }
}
