/*
 * SettingsViewModel carries no data, and GlobalSettingsViewModel holds two integer intervals, one
 * for automatic relogin and one for automatic contact upload.
 */
using System.Web;
using WCDatabase.Common;

//databse model
using WCDatabase.DataModels;
using System.ComponentModel.DataAnnotations;
using WCResources;
using WCUtilSDK.Helpers;

namespace WorldCardCloud.ViewModels
{
    public class SettingsViewModel
    {
        public SettingsViewModel()
        {
        }
    }
    public class GlobalSettingsViewModel
    {
        public int AutoReloginInterval { get; set; }
        public int AutoUploadContactsInterval { get; set; }
        public GlobalSettingsViewModel()
        { }
    }
}
