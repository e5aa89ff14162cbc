/*
 * Result envelope listing AD servers; the constructor creates an empty list so callers can add to
 * ResultSet without a null check.
 */
using System.Collections.Generic;

namespace WCWebService.Models.ADAccount
{
    using System.Collections.Generic;

    using WCWebService.Models.Base;

    public class WSADServerResult : WSResult
    {
        /// <summary>
        /// AD服務器结果集
        /// </summary>
        public List<ADAccount.WSADServer> ResultSet { get; set; }


        public WSADServerResult()
        {
            ResultSet = new List<ADAccount.WSADServer>();
        }
    }
}
