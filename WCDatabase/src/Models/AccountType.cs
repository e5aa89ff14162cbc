using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>帳號類別。
    /// </summary>
    public enum AccountType
    {
        /// <summary>一般的使用者帳號，支援Web App與Mobile App的登入。
        /// </summary>
        Normal = 0,
        /// <summary>AD 伺服器，只支援Server to Server的資料推播。
        /// </summary>
        ADServer = 1,

        // Names the web site (018) uses for ADServer.
        AD = ADServer,
        ActiveDirectory = ADServer,
        AD_SERVER_ACCOUNT = ADServer
    }
}
