using System;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// What a client application of an account reports when it logs in.
    /// </summary>
    public class WCClientInfoDataModel
    {
        public Guid AccountGuid { get; set; }
        public Guid ClientGuid { get; set; }
        public string ApplicationName { get; set; }
        public int WillUploadCount { get; set; }
        public string UserDefinedDeviceName { get; set; }
    }
}
