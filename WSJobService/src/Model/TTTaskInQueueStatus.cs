namespace WSJobService.Model
{
    /// <summary>
    /// Only four distinct values exist; Done and Failed compare equal to Finished and Error.
    /// </summary>
    public enum TTTaskInQueueStatus
    {
        InQueue = 0,
        Processing = 1,
        Error = 2,
        Finished = 3,

        // Names the AD worker uses for the states above.
        Done = Finished,
        Failed = Error
    }
}
