/*
 * Exposes the shared registration information through a process-wide singleton and combines it
 * with the device table to answer licensing questions. The first read of Current builds the
 * instance and reloads the registration data; later reads reuse it without reloading. The
 * activation, user-count and expiry checks delegate to the shared registration object. The device
 * methods each open and dispose their own database context.
 */
using System;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.Models;
using WCRegModule;

namespace WCWebService.Helpers
{
    internal sealed class WSRegHelper
    {
        /// <summary>
        /// Lazy in its default thread-safe mode runs this factory once, even under concurrent
        /// access. If Reload throws, that exception is cached and rethrown on every later access to
        /// Current.
        /// </summary>
        private readonly static Lazy<WSRegHelper> _lazy =
            new Lazy<WSRegHelper>(() =>
            {
                var helper = new WSRegHelper();
                helper.Reload();
                return helper;
            });
        public static WSRegHelper Current
        {
            get
            {
                return _lazy.Value;
            }
        }
        private WSRegHelper()
        {
        }

        private static WCRegInfoHelper GetRegInfo()
        {
            return WCRegInfoHelper.SharedInstance;
        }

        /// <summary>
        /// 重新加载注册相关信息
        /// </summary>
        private void Reload()
        {
            var reg = GetRegInfo();
            reg.Reload();
        }

        /// <summary>
        /// 服务器是否已经激活
        /// </summary>
        /// <returns></returns>
        public bool IsServerActivated()
        {
            var reg = GetRegInfo();
            // The checks short-circuit, so after the first failing one the rest are not evaluated.
            var bActivated = reg.IsCOMInstalled()
                && reg.IsRegistered()
                && reg.IsEnabled()
                && reg.IsValidHardwareInfo();
            return bActivated;
        }

        /// <summary>
        /// 服务器用户数是否正常
        /// </summary>
        /// <returns></returns>
        public bool PassServerCountCheck()
        {
            var reg = GetRegInfo();
            return reg.IsPassCountCheck();
        }

        /// <summary>
        /// 服务器是否已过期
        /// </summary>
        /// <returns></returns>
        public bool IsServerExpired()
        {
            var reg = GetRegInfo();
            return reg.IsExpired();
        }


        /// <summary>
        /// 相应的设备是否超过了许可数
        /// </summary>
        /// <param name="deviceGuid"></param>
        /// <param name="deviceName"></param>
        public bool IsDeviceExceedLimit(Guid deviceGuid, string deviceName)
        {
            using (var dbContext = new WCCDbContext())
            {
                // A device already recorded never counts as exceeding the limit. A known device is
                // therefore accepted without consulting the license.
                var deviceFound = dbContext.SyncDeviceInfoSet.Any(obj => obj.Guid.Equals(deviceGuid));
                if (deviceFound)
                {
                    return false;
                }

                // Only rows typed Mobile are counted, whatever kind of device is asking. That
                // count is passed to the registration object, which compares it with its limit.
                var mobileDeviceCount = dbContext.SyncDeviceInfoSet.Where(obj => obj.DeviceType == WCDeviceType.Mobile).Count();
                var reg = GetRegInfo();
                var ret = reg.IsExceedDeviceLimit(mobileDeviceCount);
                return ret;
            }
        }

        /// <summary>
        /// 添加新的设备（或更新已有设备）
        /// </summary>
        /// <param name="deviceGuid"></param>
        /// <param name="deviceName"></param>
        public void AddDevice(Guid deviceGuid, string deviceName, bool isMobile)
        {
            using (var dbContext = new WCCDbContext())
            {
                // SingleOrDefault throws if more than one row shares this Guid. When no row
                // exists, a new one is added; either way the name and type are overwritten and
                // saved with a single SaveChanges call.
                var dev = dbContext.SyncDeviceInfoSet.SingleOrDefault(obj => obj.Guid.Equals(deviceGuid));
                if (dev == null)
                {
                    dev = new WCCSyncDevice();
                    dev.Guid = deviceGuid;
                    dbContext.SyncDeviceInfoSet.Add(dev);
                }
                dev.DeviceName = deviceName;
                dev.DeviceType = (isMobile ? WCDeviceType.Mobile : WCDeviceType.PC);
                dbContext.SaveChanges();
            }
        }
    }
}
