using WCRegModule.RegInfo;
using System;

using log4net;

namespace WCRegModule
{
    /// <summary>
    /// Process-wide facade that delegates every query to the currently chosen registration source.
    /// </summary>
    sealed class WCRegInfoHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                                                                       (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The first access selects a source and loads it, so later calls see loaded data rather
        /// than defaults.
        /// </summary>
        public static Lazy<WCRegInfoHelper> _lazy = new Lazy<WCRegInfoHelper>(() =>
        {
            var info = new WCRegInfoHelper();
            info.Reload();
            return info;
        });

        public static WCRegInfoHelper SharedInstance { get { return _lazy.Value; } }


        RegInfoBase _regBase;

        private WCRegInfoHelper() { }

        private RegInfoBase ChooseRegInfo()
        {
            RegInfoBase regInfo = RegInfoChooser.SelectRegInfo();
            
            return regInfo;
        }


        
        /// <summary>
        /// Selects a source lazily if Reload has not yet set one, but does not load it in that
        /// case.
        /// </summary>
        private RegInfoBase GetRegInfo()
        {
            if (_regBase == null)
            {
                _regBase = ChooseRegInfo();
            }

            return _regBase;
        }

        /// <summary>
        /// Replaces the source before loading, so a reload can switch between component and web
        /// records.
        /// </summary>
        public void Reload()
        {
            _regBase = ChooseRegInfo();
            _regBase.ReloadRegInfo();
        }


        public bool IsCOMInstalled()
        {
            RegInfoBase info = GetRegInfo();

            return info.IsModuleLoaded;
        }



        public bool IsRegistered()
        {
            RegInfoBase info = GetRegInfo();

            return info.IsRegistered;
        }
       

        public bool IsClientApiEnabled()
        {
            RegInfoBase info = GetRegInfo();

            return info.IsEnableClientAPI();
        }

        public bool SetCurrentServerGuid(string guid)
        {
            RegInfoBase info = GetRegInfo();

            return info.SetCurrentServerGuid(guid);
        }
        


        public bool IsPassCountCheck()
        {
            RegInfoBase info = GetRegInfo();

            return info.IsPassCountCheck();
        }



        public long GetAccountLimit(out bool bUnlimited)
        {
            RegInfoBase info = GetRegInfo();

            return info.GetAccountLimit(out bUnlimited);
        }

        /// <summary>
        /// Returns the raw stored value without the unlimited flag; -1 or Int64.MaxValue may mean
        /// no limit depending on the source.
        /// </summary>
        public long GetAccountLimit()
        {
            RegInfoBase info = GetRegInfo();

            return info.Accounts;
        }



        public bool IsExceedAccountLimit(long accountCount)
        {
            RegInfoBase info = GetRegInfo();

            return info.IsExceedAccountLimit(accountCount);
        }


        public bool IsExceedDeviceLimit(long deviceCount)
        {
            var info = GetRegInfo();

            return info.IsExceedDeviceLimit(deviceCount);
        }
        


        public bool IsExpired()
        {
            RegInfoBase info = GetRegInfo();

            return info.IsExpired();
        }


        public bool IsValidHardwareInfo()
        {
            var info = GetRegInfo();

            return info.IsValidHardwareInfo();
        }

        public bool IsEnabled()
        {
            var info = GetRegInfo();

            return info.IsEnabled();
        }


        /// <summary>
        /// Returns null for sources with no database form, such as the test source.
        /// </summary>
        public string GetDbInfoString()
        {
            var info = GetRegInfo();

            if (info == null)
            {
                return null;
            }

            if (info is RegInfoWebAPI)
            {
                return RegInfoChooser.ConvertToDbInfo(info as RegInfoWebAPI);
            }

            if (info is RegInfoDefault)
            {
                return RegInfoChooser.ConvertToDbInfo(info as RegInfoDefault);
            }

            return null;
        }

    }
}
