using System;
using WCWebService.Extensions;
using WCWebService.Models;
using WCWebService.Models.Account;

namespace WCWebService.Core.Account
{
    /// <summary>
    /// The request checks that run before the encrypted timestamp and the server status at login.
    /// </summary>
    internal partial class WSAccountCore
    {
        /// <summary>
        /// Minutes the client clock may differ from the server clock.
        /// </summary>
        private const double AllowedClientTimeMinutes = 60;

        internal bool CheckAccountParameters<T, U>(T account, U result)
            where T : WSAccount_v101
            where U : WSServerResultV11
        {
            if (account == null || !account.IsValidInputParameter())
            {
                result.Failed(WSRetCode.InvalidInputParameter, WSRetCodeMessage.InvalidRequestParameters);
                return false;
            }
            return true;
        }

        internal bool CheckServerClientTime<T, U>(T account, U result)
            where T : WSAccount_v101
            where U : WSServerResultV11
        {
            if (!DateTime.UtcNow.IsValidDateTime(account.ClientTimeUTC.ToDateTime(), AllowedClientTimeMinutes))
            {
                result.Failed(WSRetCode.Failed_EncryptTimestamp, "Invalid ClientTimeUTC. The client time differs too much from the server time.");
                return false;
            }
            return true;
        }
    }
}
