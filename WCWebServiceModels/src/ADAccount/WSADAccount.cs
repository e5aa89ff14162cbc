/*
 * Request models for accounts tied to an AD domain server and for describing such a server; each
 * exposes IsValidInputParameter so a caller can reject incomplete input before using it.
 */
using System;

namespace WCWebService.Models.ADAccount
{
    using WCWebService.Models.Base;
    using WCWebService.Models.Account;

    public class WSADAccount : WSAccount_v101
    {
        /// <summary>
        /// 對應ADService域服務器識別Guid
        /// </summary>
        public WSGuid ADServerGuid { get; set; }


        public override bool IsValidInputParameter()
        {
            // The server GUID is required on top of the base account checks, which run first and
            // short-circuit on failure.
            var bRet = (base.IsValidInputParameter() && !WSGuid.IsNullOrEmpty(this.ADServerGuid));

            return bRet;
        }
    }

    public class WSADServer : IWSParameterCheck
    {
        /// <summary>
        /// AD服務器Guid
        /// </summary>
        public WSGuid Guid { get; set; }
        
        /// <summary>
        /// 供人識別用域服務器别名
        /// </summary>
        public string AliasName { get; set; }

        public bool IsValidInputParameter()
        {
            // A server needs both a non-empty GUID and a non-empty alias.
            var bRet = (!WSGuid.IsNullOrEmpty(this.Guid) && !string.IsNullOrEmpty(this.AliasName));

            return bRet;
        }
    }
}
