namespace WCDatabase.DataModels.DbInfo
{
    /// <summary>
    /// Timers of the client applications, kept in DbInfo "db_client_time_interval_configure".
    /// </summary>
    public class GlobalClientConfigure
    {
        /// <summary>
        /// How long a client may work offline before it must log in again (hours).
        /// </summary>
        public int AllowedOfflineHours { get; set; }

        /// <summary>
        /// How often a client uploads its changed contacts (minutes).
        /// </summary>
        public int UploadTimeInterval { get; set; }
    }
}
