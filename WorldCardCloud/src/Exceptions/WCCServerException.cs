using System;
using System.Collections.Generic;
using WCException;

namespace WorldCardCloud.Exceptions
{
    /// <summary>
    /// Thrown when the server's registration (licence) check fails; the code tells which check.
    /// </summary>
    [Serializable]
    public class WCCServerException : WCServerException
    {
        public enum ErrorCode
        {
            Undefined = 0,
            NoRegInfo,
            ComNotLoaded,
            NonRegistered,
            NotEnabled,
            InvalidHardwareInfo,
            Expired,
            ExceedServerCount
        }

        /// <summary>
        /// Resource names of the messages, read in the culture of the request that throws.
        /// </summary>
        static readonly Dictionary<ErrorCode, string> _msg = new Dictionary<ErrorCode, string>()
        {
            { ErrorCode.Undefined, "IDS_Server_Exception_Undefined" },
            { ErrorCode.NoRegInfo, "IDS_Server_Exception_NotFoundRegistration" },
            { ErrorCode.ComNotLoaded, "IDS_Server_Exception_COM_NotLoaded" },
            { ErrorCode.NonRegistered, "IDS_Server_Exception_NotRegistered" },
            { ErrorCode.NotEnabled, "IDS_Server_Exception_NotEnabled" },
            { ErrorCode.InvalidHardwareInfo, "IDS_Server_Exception_InvalidHardwareInfo" },
            { ErrorCode.Expired, "IDS_Server_Exception_Expired" },
            { ErrorCode.ExceedServerCount, "IDS_Server_Exception_ExceedServerLimit" }
        };

        public ErrorCode Code { get; private set; }

        public WCCServerException(ErrorCode code)
            : base(WCResources.Resource.ResourceManager.GetString(_msg[code], WCResources.Resource.Culture))
        {
            Code = code;
        }
    }
}
