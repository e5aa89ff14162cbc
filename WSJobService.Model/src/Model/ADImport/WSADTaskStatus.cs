namespace WSJobService.Model.ADImport
{
   
    /// <summary>
    /// Values are stored as integers. Alias names share a value, so Enum.ToString may print either
    /// name for 0, 1 or 2.
    /// </summary>
    public enum WSADTaskStatus
    {
        /// <summary>
        /// 等待中
        /// </summary>
        InQueue = 0,

        /// <summary>
        /// 處理中
        /// </summary>
        Processing = 1,

        /// <summary>
        /// 完成
        /// </summary>
        Completed = 2,

        /// <summary>
        /// 未知Token
        /// </summary>
        NotFound = 3,

        /// <summary>
        /// 分析中有錯誤產生
        /// </summary>
        Error = 4,

        // Names the job service (Finished) and the web site (Queue, Doing) use for the states above.
        Finished = Completed,
        Queue = InQueue,
        Doing = Processing,

        /// <summary>
        /// 等待挑選帳號 (the web site checks for it; the job service never sets it)
        /// </summary>
        PauseForSelect = 5
    }

    /// <summary>
    /// Progress counters with no range checks. Total may be zero, so compute any ratio only after
    /// checking it.
    /// </summary>
    public class WSADImportStatus
    {
        public int Current { get; set; }
        public int Total { get; set; }

        public int StatusCode { get; set; }

        public WSADImportStatus()
        {
        }
    }
}
