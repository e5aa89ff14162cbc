/*
 * Converts a web-service client type into the database device type through a fixed lookup table.
 */
using System.Collections.Generic;
using System.Web;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Sessions;
using WCWebService.Helpers;
using WCDatabase.Common;

namespace WCWebService.Core
{
    static class WSCommonExt
    {
        static readonly Dictionary<WSClientType, WCDeviceType> _dict = new Dictionary<WSClientType, WCDeviceType>()
        {
            { WSClientType.WPF, 
                WCDeviceType.WPF },
            { WSClientType.WebBrowser, 
                WCDeviceType.WebBrowser },
            { WSClientType.CabinetW10Mobile,
                WCDeviceType.CabinetW10Mobile}
        };

        /// <summary>
        /// Covers WPF, WebBrowser and CabinetW10Mobile. Any other WSClientType maps to
        /// WCDeviceType.Unknown instead of throwing.
        /// </summary>
        public static WCDeviceType ToWCDeviceType(this WSClientType src)
        {
            if (_dict.ContainsKey(src))
            {
                return _dict[src];
            }
            return WCDeviceType.Unknown;
        }
    }

}
