/*
 * Copies the client identity and the encrypted credentials from a WSAccount into a caller-supplied
 * WSAccount_v101, leaving the target's other fields unchanged.
 */
namespace WCWebService.Models.Account
{
    static class WSAccountExtension
    {
        public static void ConvertTo_v101(this WSAccount src, WSAccount_v101 dest)
        {
            dest.ClientGuid = src.ClientGuid;
            dest.ClientName = src.ClientName;
            dest.EncryptAccount = src.EncryptAccount;
            dest.EncryptPassword = src.EncryptPassword;
            dest.IV = src.IV;
        }
    }
}
