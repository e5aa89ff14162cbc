using System;
using System.ComponentModel.DataAnnotations;
using WCRegModule.Misc;

namespace WCRegModule.RegInfo
{
    /// <summary>
    /// special reg info for testing and debuging
    /// note that this class must set the reg info directly
    /// </summary>
    sealed class RegInfoTest : RegInfoBase
    {
        /// <summary>
        /// Fixed values: 20 accounts and a window from one month before today to one month after,
        /// so it is never expired at construction.
        /// </summary>
        public RegInfoTest() : base()
        {
            Accounts = 20;
            IsRegistered = IsModuleLoaded = true;
            var today = DateTime.Now.Date;
            ExpireTimeS = today.AddMonths(-1);
            ExpireTimeE = today.AddMonths(1);
        }

        public override bool SetCurrentServerGuid(string serverGuid)
        {
            return true;
        }

        public override string GetVersion()
        {
            return VAR.VERSION.TEST;
        }

        /// <summary>
        /// The device limit is never exceeded for this source.
        /// </summary>
        public override bool IsExceedDeviceLimit(long count)
        {
            return false;
        }
    }
}
