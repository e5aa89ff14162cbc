namespace WCWebService.Models.Account
{
    using WCWebService.Models.Base;

    /// <summary>
    /// Login answer: the server's identity and clock, filled before the account is checked.
    /// </summary>
    public class WSServerResult : WSResult
    {
        public WSGuid ServerGuid { get; set; }

        public WSDateTime CurrentServerTimeUTC { get; set; }

        /// <summary>
        /// Marks a login through an API version the server no longer accepts.
        /// </summary>
        public void Failed_InvalidVersion()
        {
            Failed(WSRetCode.Failed, "The API version is not supported. Please use v1.2/login.");
        }
    }

    public class WSServerResultV11 : WSServerResult
    {
        public WSGuid AccountGuid { get; set; }

        public WSGuid MyRootCategory { get; set; }

        /// <summary>
        /// Session timeout in seconds.
        /// </summary>
        public double SessionTimeout { get; set; }
    }

    public class WSAccountInfoResult : WSResult
    {
        public bool FavoriteEnabled { get; set; }

        public string FavoriteHashCode { get; set; }

        public bool ExportEnabled { get; set; }

        public string PermissionHashCode { get; set; }

        public string UsualCategoryHashCode { get; set; }
    }
}
