/*
 * Ties a client Guid to the type and name of the device it runs on.
 */
using System;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    public class WCDeviceInfoDataModel
    {
        public Guid ClientGuid { get; set; }
        public WCDeviceType DeviceType { get; set; }
        public string DeviceName { get; set; }
    }
}
