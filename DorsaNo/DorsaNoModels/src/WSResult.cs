using System;

namespace DorsaNo.Models
{
    /// <summary>
    /// Return codes of the client API.
    /// </summary>
    public enum WSRetCode
    {
        Success = 0,
        Failed,
        InvalidParameter,
        InvalidClientTime,
        InvalidApiKey,
        InvalidToken,
        NoResult
    }

    /// <summary>
    /// Success or failure of an operation; every answer of the client API carries one.
    /// </summary>
    public class WSResult
    {
        /// <summary>
        /// true for success, false for failure.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Return code.
        /// </summary>
        public WSRetCode RetCode { get; set; }

        /// <summary>
        /// Description of the success or failure.
        /// </summary>
        public string Desc { get; set; }

        public void Fail(WSRetCode retCode, string description)
        {
            Success = false;
            RetCode = retCode;
            Desc = description;
        }

        public void Fail(Exception ex)
        {
            Fail(WSRetCode.Failed, ex.Message);
        }

        public void OK(string description)
        {
            Success = true;
            RetCode = WSRetCode.Success;
            Desc = description;
        }
    }
}
