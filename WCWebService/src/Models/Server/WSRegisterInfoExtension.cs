/*
 * Copies server registration data in both directions between WSServerRegisteration and
 * RegInfoWebAPI, pairing fields whose names differ, such as IsEnabled with Enabled, AccountLimit
 * with Accounts, and ServerBeginTimeUTC/ServerEndTimeUTC with ExpireTimeS/ExpireTimeE. Both
 * extension methods overwrite the destination object in place and return nothing.
 */
using System;
using System.Linq;
using System.Web;
using WCRegModule.RegInfo;
using WSRegisterModel;

namespace WCWebService.Models.Server
{
    static class WSRegisterInfoExtension
    {
        public static void FillWithWSServerRegisteration(this RegInfoWebAPI dest, WSServerRegisteration src)
        {
            dest.Id = src.Id;
            dest.Guid = src.Guid;
            dest.HostUrl = src.HostUrl;
            dest.Name = src.Name;
            dest.Email = src.Email;
            dest.IsSignContract = src.IsSignContract;
            dest.SignedDateTimeUTC = src.SignedDateTimeUTC;

            dest.Enabled = src.IsEnabled;
            dest.Accounts = src.AccountLimit;
            dest.ExpireTimeS = src.ServerBeginTimeUTC;
            dest.ExpireTimeE = src.ServerEndTimeUTC;
            dest.Note = src.Note;

            dest.CreatedTimeUTC = src.CreatedTimeUTC;
            dest.ModifiedTimeUTC = src.ModifiedTimeUTC;

            // Devices has no source field, so it is set to int.MaxValue, and the module is marked
            // loaded and registered every time this fill runs.
            dest.Devices = int.MaxValue;
            dest.IsModuleLoaded = true;
            dest.IsRegistered = true;

            // Hardware strings are added to dest's existing HardwareUniqueSet rather than
            // replacing it, so entries already there are kept; a null or empty source set adds
            // nothing.
            if (src.HardwareUniqueStrSet != null && src.HardwareUniqueStrSet.Any())
            {
                var lst = src.HardwareUniqueStrSet.ToList();
                lst.ForEach(o => dest.HardwareUniqueSet.Add(o));
            }
        }

        public static void FillWithRegInfoWebAPI(this WSServerRegisteration dest, RegInfoWebAPI src)
        {
            dest.Id = src.Id;
            dest.Guid = src.Guid;
            dest.HostUrl = src.HostUrl;
            dest.Name = src.Name;
            dest.Email = src.Email;
            dest.IsSignContract = src.IsSignContract;
            dest.SignedDateTimeUTC = src.SignedDateTimeUTC;

            dest.IsEnabled = src.Enabled;
            dest.AccountLimit = src.Accounts;
            dest.ServerBeginTimeUTC = src.ExpireTimeS;
            dest.ServerEndTimeUTC = src.ExpireTimeE;
            dest.Note = src.Note;

            dest.CreatedTimeUTC = src.CreatedTimeUTC;
            dest.ModifiedTimeUTC = src.ModifiedTimeUTC;

            // This direction assigns the set directly instead of adding items one by one. Devices,
            // IsModuleLoaded and IsRegistered have no counterpart here and are not carried back.
            dest.HardwareUniqueStrSet = src.HardwareUniqueSet;
        }
    }
}
