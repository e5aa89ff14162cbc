/*
 * Base result envelope whose Failed, Done and NotImplemented methods set Success, RetCode and Desc
 * together in one call.
 */
namespace WCWebService.Models.Base
{
    #region Success or failed base structures.

    public class WSResult : IWSResult
    {
        /// <summary>
        /// Operation result. true for success, false for failed.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Description about success or failed message.
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// Error code message.
        /// </summary>
        public WSRetCode RetCode { get; set; }

        public void Failed(WSRetCode retCode, string description)
        {
            Success = false;
            RetCode = retCode;
            Desc = description;
        }

        public void Done(string description = "Success")
        {
            Success = true;
            RetCode = WSRetCode.Success;
            Desc = description;
        }

        /// <summary>
        /// Reports failure with the generic Failed code and a fixed message.
        /// </summary>
        public void NotImplemented()
        {
            this.Success = false;
            this.RetCode = WSRetCode.Failed;
            this.Desc = "目前還在施工中… 請耐心等候…";
        }
        
        public void Done(WSRetCode retCode, string description = "Success")
        {
            // Done resets RetCode to Success, so the given code has to be assigned after it;
            // Success stays true whatever code is passed.
            Done( description );
            RetCode = retCode;
        }
    }

    #endregion
}
