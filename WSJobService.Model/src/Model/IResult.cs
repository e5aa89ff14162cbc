namespace WSJobService.Model
{
    /// <summary>
    /// Serivce result interface.
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// WSResult sets Success and RetCode together, so Success is true exactly when RetCode is
        /// Success.
        /// </summary>
        bool Success { get; }
        string Description { get; }
        WSJobRetCode RetCode { get; }
    }
}
