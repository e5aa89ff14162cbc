/*
 * Loads, saves and exports registration info. A RegInfoBase subclass is kept as one encrypted
 * rm_reg_data row keyed by its GetVersion string. QueryRegInfo and SelectRegInfo try RegInfoWebAPI
 * before RegInfoDefault; when neither row exists, SelectRegInfo creates, reloads and stores a
 * RegInfoDefault, while QueryRegInfo throws. ConvertToDbInfo and ConvertFromDbInfo carry the same
 * data as a version;base64 string encrypted with this class's own key and IV.
 */
using System;
using WCRegModule.Model;
using System.Data.Common;
using WCRegModule.Helpers;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using log4net;

namespace WCRegModule.RegInfo
{
    internal sealed class RegInfoChooser
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly byte[] AESKEY = new byte[32];
        private static readonly byte[] AESIV = new byte[16];

        /// <summary>
        /// Reads through the caller's connection and leaves it open, since GetRegInfo(dbConn)
        /// builds the context with contextOwnsConnection false.
        /// </summary>
        public static RegInfoBase QueryRegInfo(DbConnection dbConn)
        {
            /**
             * 与 Server 交互的 RegInfoBase
             */
            RegInfoBase regInfo = null;
            regInfo = GetRegInfo<RegInfoWebAPI>(dbConn);
            if (regInfo != null) return regInfo;
            /**
             * 默认的 RegInfoBase
             */
            regInfo = GetRegInfo<RegInfoDefault>(dbConn);
            if (regInfo != null) return regInfo;
            throw new Exception("Failed to find register information.");
        }

        public static RegInfoBase SelectRegInfo()
        {
            RegInfoBase regInfo = null;
            regInfo = GetRegInfo<RegInfoWebAPI>();
            if (regInfo != null) return regInfo;
            regInfo = GetRegInfo<RegInfoDefault>();
            // Null here means there is no row for either type; the new default is reloaded and
            // saved so later calls find it instead of creating another.
            if (regInfo == null)
            {
                regInfo = new RegInfoDefault();
                // 第一次使用RegInfoDefault
                (regInfo as RegInfoDefault).ReloadRegInfo();
                RegInfoChooser.SetRegInfo<RegInfoDefault>(regInfo as RegInfoDefault);
            }
            return regInfo;
        }

        /**
         * 刷新 wcc module 的数据到 Entry Service
         */
        public static void SetRegInfo<T>(T regInfo) where T : RegInfoBase
        {
            using (RegDbContext dbContext = new RegDbContext())
            {
                string regInfoVersion = regInfo.GetVersion();
                log.Info("version: " + regInfoVersion);
                // An existing row is overwritten in place, and its ModifiedTimeUTC is left at its
                // creation time.
                RegDbData regData = dbContext.RegDbDataSet.SingleOrDefault(obj => obj.Version.Equals(regInfoVersion));
                if (regData == null)
                {
                    regData = new RegDbData();
                    regData.Version = regInfoVersion;
                    dbContext.RegDbDataSet.Add(regData);
                }
                regData.SetSecureValue<T>(regInfo);
                dbContext.SaveChanges();
            }
        }
      
        /**
         * 从 Entry Service 获取数据到 wcc module
         */
        public static T GetRegInfo<T>() where T : RegInfoBase, new()
        {
            // The new instance exists only to get the version string that selects the row; the
            // returned object is a separate deserialized one.
            T regInfo = new T();
            string regInfoVersion = regInfo.GetVersion();
            using (RegDbContext dbContext = new RegDbContext())
            {
                RegDbData regData = dbContext.RegDbDataSet.SingleOrDefault(obj => obj.Version.Equals(regInfoVersion));
                // A missing row returns null, as does a row whose Bytes is empty.
                if (regData == null) return default(T);
                return regData.GetSecureValue<T>();
            }
        }

        public static T GetRegInfo<T>(DbConnection dbConn) where T : RegInfoBase, new()
        {
            T regInfo = new T();
            string regInfoVersion = regInfo.GetVersion();
            using (RegDbContext dbContext = new RegDbContext(dbConn, contextOwnsConnection: false))
            {
                RegDbData regData = dbContext.RegDbDataSet.SingleOrDefault(obj => obj.Version.Equals(regInfoVersion));
                if (regData == null) return default(T);
                return regData.GetSecureValue<T>();
            }
        }

        public static string ConvertToDbInfo<T>(T regInfo) where T : RegInfoBase, new()
        {
            string version = regInfo.GetVersion();
            byte[] encData = AESHelper.EncodeTo<T>(regInfo, AESKEY, AESIV);
            string encDataString = Convert.ToBase64String(encData);
            // Yields version;base64. Base64 text never contains ';', so the first ';' ends the
            // version as long as GetVersion returns no ';'.
            return string.Format("{0};{1}", version, encDataString);
        }

        public static RegInfoBase ConvertFromDbInfo(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            if (!str.Contains(";")) return null;
            // Only the first two segments are read; a string made by ConvertToDbInfo has exactly
            // two.
            string[] segments = str.Split(";".ToCharArray());
            string sVersion = segments[0];
            string sEncDataString = segments[1];
            // Malformed base64 throws FormatException, which is not caught here.
            byte[] encData = Convert.FromBase64String(sEncDataString);
            string sRegInfoDefaultVersion = (new RegInfoDefault().GetVersion());
            // The version prefix picks the type to deserialize into; an unknown version returns
            // null instead of throwing.
            if (string.Equals(sVersion, sRegInfoDefaultVersion))
            {
                return AESHelper.DecodeFrom<RegInfoDefault>(encData, AESKEY, AESIV);
            }
            string sRegInfoWebAPIVersion = (new RegInfoWebAPI().GetVersion());
            if (string.Equals(sVersion, sRegInfoWebAPIVersion))
            {
                return AESHelper.DecodeFrom<RegInfoWebAPI>(encData, AESKEY, AESIV);
            }
            return null;
        }
    }
}
