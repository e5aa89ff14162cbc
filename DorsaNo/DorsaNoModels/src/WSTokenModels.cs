namespace DorsaNo.Models
{
    /// <summary>
    /// Asks for an access token.
    /// </summary>
    public class WSTokenRequest
    {
        /// <summary>
        /// The API key, encrypted for ClientTimeUTC.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// The client's current time (UTC); it may differ from the server's by less than 10 minutes.
        /// </summary>
        public WSDateTime ClientTimeUTC { get; set; }

        public bool IsValidParameter()
        {
            return !string.IsNullOrEmpty(ApiKey);
        }
    }

    public class WSTokenResult : WSResult
    {
        /// <summary>
        /// The access token for the data API.
        /// </summary>
        public WSToken Token { get; set; }
    }
}
