namespace WorldCardCloud.Areas.HelpPage
{
    /// <summary>
    /// Indicates whether the sample is used for request or response
    /// </summary>
    public enum SampleDirection
    {
        /// <summary>
        /// Chooses whether a help-page sample describes the request body or the response body.
        /// </summary>
        Request,
        Response,
    }
}
