namespace WSJobService.Model
{
    public enum TTTaskInQueueStatus
    {
        InQueue = 0,
        Processing = 1,
        Error = 2,
        Finished = 3
    }
}
