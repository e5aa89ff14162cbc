/*
 * Serves server-level values from the main database: last-modified times, the admin email,
 * database usage, client settings, custom field definitions and the server GUID. Each method opens
 * its own WCCDbContext and disposes it before returning. It also handles registration. DoRegister
 * decodes the registration and check code sent by the client, verifies them against this server's
 * GUID and the clock, and stores the registration through RegInfoChooser. It then answers the way
 * QueryRegisterInfo does, which encodes the stored registration back together with a fresh SHA
 * check code.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using WCWebService.Models.Server;

using WCDbModel = WCDatabase.Models;

using WSModel = WCWebService.Models.Server;

namespace WCWebService.Core.Server
{
    using WCDatabase = WCDatabase.Repository;

    internal sealed class WSServerCore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copies three last-modified UTC timestamps from DbInfoRepository into the result:
        /// permission, public category and custom field.
        /// </summary>
        public void FillModifiedTimeResult(Guid accountGuid, WSModel.WSModifiedTimeResult result)
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.DbInfoRepository dbInfoRepo = new WCDatabase.DbInfoRepository(ctx);
                result.Permission = new Models.Base.WSDateTime(dbInfoRepo.LastModifiedTimeUTC_Permission);
                result.PublicCategory = new Models.Base.WSDateTime(dbInfoRepo.LastModifiedTimeUTC_PublicCategory);
                result.CustomField = new Models.Base.WSDateTime(dbInfoRepo.LastModifiedTimeUTC_CustomField);

                result.Done("Success");
            }
        }
        /// <summary>
        /// Value is assigned before the check, so it holds whatever the admin account stores on
        /// both branches. A null, empty or whitespace-only email takes the Failed branch.
        /// </summary>
        public void GetAdminEmail(Models.Base.WSStringResult result)
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.AccountRepository accountRepo = new WCDatabase.AccountRepository(ctx);
                WCDbModel.Account adminAccount = accountRepo.GetAdmin();
                string email = adminAccount.Email;
                result.Value = email;
                if (string.IsNullOrWhiteSpace(email))
                {
                    result.Failed(Models.WSRetCode.Success, "The admin email is null or empty.");
                }
                else
                {
                    result.Value = email;
                    result.Done("Success");
                }
            }
        }

        /// <summary>
        /// Returns the repository's usage text directly instead of filling a result object.
        /// </summary>
        public string GetDatabaseUsage()
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.DbInfoRepository dbInfoRepo = new WCDatabase.DbInfoRepository(ctx);
                return dbInfoRepo.QueryDatabaseUsage();
            }
        }

        /// <summary>
        /// Copies the allowed offline hours and the upload interval from the client configuration
        /// stored in DbInfoRepository.
        /// </summary>
        public void FillGlobalSetting(WSModel.WSGlobalSettingResult result)
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.DbInfoRepository dbInfoRepo = new WCDatabase.DbInfoRepository(ctx);
                var globalSetting = dbInfoRepo.ClientConfigure;
                result.AllowedOfflineModeHours = globalSetting.AllowedOfflineHours;
                result.UploadTimeInterval = globalSetting.UploadTimeInterval;
                result.Done("Success");
            }
        }

        /// <summary>
        /// The query is enumerated inside the using block while the context is still open. Each row
        /// is copied into a WS model with FillWith. An empty table yields an empty array, not null.
        /// </summary>
        public void FillCustomFieldSetting(WSModel.WSCustomFieldSettingResult result)
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.CustomFieldRepository repo = new WCDatabase.CustomFieldRepository(ctx);
                IQueryable<WCDbModel.WCCCustomFieldSetting> obj =
                repo.GetAllCustomFields();
                List<WSModel.WSCustomFieldSetting> customFieldList = new List<WSModel.WSCustomFieldSetting>();
                foreach (var item in obj)
                {
                    var obj1 = new WSModel.WSCustomFieldSetting();
                    obj1.FillWith(item);
                    customFieldList.Add(obj1);
                }
                result.CustomFields = customFieldList.ToArray();
            }
            result.Done("Success");
        }

        /// <summary>
        /// Reads the same two client settings as FillGlobalSetting into the same result type.
        /// </summary>
        public void FillDbInfoSettings_v101(WSModel.WSGlobalSettingResult result)
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.DbInfoRepository dbInfoRepo = new WCDatabase.DbInfoRepository(ctx);
                var globalSetting = dbInfoRepo.ClientConfigure;
                result.UploadTimeInterval = globalSetting.UploadTimeInterval;
                result.AllowedOfflineModeHours = globalSetting.AllowedOfflineHours;
            }
        }

        public void FillServerId(Models.Base.WSGuidResult result)
        {
            Guid guidServer = GetServerGuid();
            result.Guid = new Models.Base.WSGuid(guidServer);
            result.Done("Success");
        }

        /// <summary>
        /// Opens its own context for each call. FillServerId returns this value and DoRegister
        /// compares against it.
        /// </summary>
        private Guid GetServerGuid()
        {
            using (var ctx = new WCDbModel.WCCDbContext())
            {
                WCDatabase.DbInfoRepository dbInfoRepo = new WCDatabase.DbInfoRepository(ctx);
                return dbInfoRepo.DBServerGuid;
            }
        }

        /// <summary>
        /// Checks run in this order. The SHA of the decoded registration must equal the SHA in the
        /// check code. The check code must not have Query set. The registration's Guid must equal
        /// this server's GUID. The check code's timestamp must lie within 15 minutes of now, in
        /// either direction. For example, a timestamp 16 minutes behind gives TotalMinutes of -16,
        /// whose absolute value 16 exceeds 15, so it is rejected. Exactly 15 minutes passes.
        /// </summary>
        public void DoRegister(WSModel.WSRegister request, WSModel.WSRegisterResult result)
        {

            var serverReg = WSRegisterModel.AESHelper.DecodeFrom<WSRegisterModel.WSServerRegisteration>(request.Info);
            var regCheckCode = WSRegisterModel.AESHelper.DecodeFrom<WSRegisterModel.WSCheckCode>(request.CheckCode);
            string sha = WSRegisterModel.AESHelper.GetSHA<WSRegisterModel.WSServerRegisteration>(serverReg);
            if (!string.Equals(sha, regCheckCode.SHA))
            {
                result.Failed(Models.WSRetCode.Success,
                    "Failed to pass SHA checking.");
                return;
            }
            // QueryRegisterInfo sets Query to true by default, so sending back a plain query
            // answer cannot register the server.
            if (regCheckCode.Query)
            {
                result.Failed(Models.WSRetCode.Success,
                    "Invalid CheckCode.");
                return;
            }
            Guid guidServer = GetServerGuid();
            if (serverReg.Guid != guidServer)
            {
                result.Failed(Models.WSRetCode.Success,
                    "Invalid server guid.");
                return;
            }
            var diff = regCheckCode.Timestamp.ToUniversalTime() - DateTime.UtcNow;
            if (Math.Abs(diff.TotalMinutes) > 15) //15min
            {
                result.Failed(Models.WSRetCode.Success,
                    "Invalid timestamp.");
                return;
            }

            #region Commit all information to Register system.

            // An existing RegInfoWebAPI is updated in place, or a new one is created if none
            // exists. Hardware info is regenerated before SetRegInfo stores it.
            var regInfo = WCRegModule.RegInfo.RegInfoChooser.GetRegInfo<WCRegModule.RegInfo.RegInfoWebAPI>();
            if (regInfo == null)
                regInfo = new WCRegModule.RegInfo.RegInfoWebAPI();
            regInfo.FillWithWSServerRegisteration(serverReg);
            regInfo.GenerateHardwareInfo();
            WCRegModule.RegInfo.RegInfoChooser.SetRegInfo(regInfo);

            #endregion

            // The reply reuses QueryRegisterInfo with query set to false, so the check code
            // returned after a registration is not marked as a query.
            QueryRegisterInfo(result, false);
        }

        /// <summary>
        /// Fails the result and returns false when no registration is stored. Otherwise it rebuilds
        /// a WSServerRegisteration from the stored data, computes its SHA, and encodes both the
        /// registration and the check code into result.RegInfo.
        /// </summary>
        public bool QueryRegisterInfo(WSModel.WSRegisterResult result, bool query = true)
        {
            var regInfo = WCRegModule.RegInfo.RegInfoChooser.GetRegInfo<WCRegModule.RegInfo.RegInfoWebAPI>();
            if (regInfo == null)
            {
                result.Failed(Models.WSRetCode.Success,
                    "Failed to get register information.");
                return false;
            }
            var srInfo = new WSRegisterModel.WSServerRegisteration();
            var codeInfo = new WSRegisterModel.WSCheckCode();
            srInfo.FillWithRegInfoWebAPI(regInfo);
            codeInfo.SHA = WSRegisterModel.AESHelper.GetSHA<WSRegisterModel.WSServerRegisteration>(srInfo);
            codeInfo.Query = query;
            result.RegInfo = new Models.Server.WSRegister();
            result.RegInfo.Info = WSRegisterModel.AESHelper.EncodeTo<WSRegisterModel.WSServerRegisteration>(srInfo);
            result.RegInfo.CheckCode = WSRegisterModel.AESHelper.EncodeTo<WSRegisterModel.WSCheckCode>(codeInfo);
            result.Done("Success");
            return true;
        }
    }
}
