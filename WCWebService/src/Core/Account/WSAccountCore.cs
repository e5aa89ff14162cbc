/*
 * Implements account login and account maintenance for the web service on top of the WCDatabase
 * repositories. A login request first passes PrevCheckParameters, covering parameters, client
 * time, encrypted timestamp and server registration. IsValidAccount then decrypts the credentials
 * with the shared AES helper, verifies them and maps the repository code to a WSRetCode.
 * ParseLoginRetCodeMessage writes the outcome and the failure log, and on success
 * WriteDataToSession registers the device and stores the account in the session. Other methods
 * report server info, update client and device records, read account flags and hash codes, change
 * the password and write system log entries; every method that touches the database opens and
 * disposes its own WCCDbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.Transactions;
using WCWebService.Models;
using WCWebService.Models.Account;
using WCWebService.Models.Base;
using WCWebService.Helpers;
using WCWebService.Sessions;

using WCDatabase;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.DataModels;
using WCDatabase.Repository;
using GalreRix;
using log4net;

namespace WCWebService.Core.Account
{
    internal partial class WSAccountCore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so one cipher instance serves every WSAccountCore and subclass instance.
        /// </summary>
        private static readonly AES256Cipher _aesHelper = new AES256Cipher();

        /// <summary>
        /// Decodes a Base64 ciphertext with the fixed key string and the IV the client sent with
        /// the request. Every encrypted field of one request is decoded with that same IV.
        /// </summary>
        protected string Decrypte(string encryptedString, byte[] iv)
        {
            string cipher = @"AES256_KEY_PLACEHOLDER";

            return _aesHelper.DecodeFromBase64String(encryptedString, cipher, iv);
        }

        /// <summary>
        /// Rejects a request whose decrypted timestamp is empty, unparsable, or outside the
        /// AllowedClientTimeMinutes window. All three cases report Failed_EncryptTimestamp, each
        /// with its own description, so callers only need the boolean.
        /// </summary>
        internal bool CheckEncryptTimestamp<T, U>(T request, U result)
            where T : IWSEncrypt
            where U : WSResult
        {
            string encryptTimestampStr = Decrypte(request.EncryptTimestamp, request.IV);

            if (string.IsNullOrEmpty(encryptTimestampStr))
            {
                result.Failed(WSRetCode.Failed_EncryptTimestamp, "Failed to decrypt EncryptTimestamp string.");
                return false;
            }
            DateTime encryptTimestamp;
            var isParsed = WSDateTimeParser.TryParse(encryptTimestampStr, out encryptTimestamp);

            if (!isParsed)
            {
                result.Failed(WSRetCode.Failed_EncryptTimestamp, "Invalid EncryptTimestamp format. Failed to convert to DateTime type.");
                return false;
            }
            bool isInTimeWindow = WSDateTimeParser.IsValidDateTime(encryptTimestamp, AllowedClientTimeMinutes);
            if (!isInTimeWindow)
            {
                result.Failed(WSRetCode.Failed_EncryptTimestamp, "Invalid EncryptTimestamp. It is expired.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The table is rebuilt on each call. Codes missing from it, including the directory-server
        /// failures, come back as WSRetCode.Unknown.
        /// </summary>
        private WSRetCode ToWSRetCode(RetCode origRetCode)
        {
            Dictionary<RetCode, WSRetCode> dict = new Dictionary<RetCode, WSRetCode>()
            {
                // Failed to get my root category.
                { RetCode.Failed_MyRootCategory, WSRetCode.Failed_MyRootCategory },

                // No account name in database.
                { RetCode.NoAccountName, WSRetCode.Failed_AccountName  },

                // Invalid password of the account.
                { RetCode.WrongPassword, WSRetCode.Failed_AccountPassword },

                // Account has been disabled.
                { RetCode.AccountDisabled, WSRetCode.Failed_AccountDisabled },

                // Invalid MyRoot category.
                { RetCode.InvalidMyRoot, WSRetCode.Failed_InvalidMyRoot },

                // Success.
                { RetCode.OK, WSRetCode.OK },

                // Need to reset password, so check this return code in login action.
                { RetCode.NeedToResetPassword, WSRetCode.NeedToResetPassword }
            };

            if (dict.ContainsKey(origRetCode))
            {
                return dict[origRetCode];
            }
            // Unknown return code
            return WSRetCode.Unknown;
        }

        /// <summary>
        /// Verification runs in a ReadCommitted transaction with a one-minute timeout. The
        /// administrator check uses the guid VerifyAccount produced and returns
        /// Failed_DisallowAdministrator before ret is mapped, so that code wins over any
        /// verification result. Otherwise only OK and NeedToResetPassword load the record and pass
        /// it to action.
        /// </summary>
        private WSRetCode IsValidAccount(string account, string password, out Guid accountGuid, Action<WCDatabase.Models.Account> action)
        {
            accountGuid = Guid.Empty;

            TransactionOptions transactionOption = new TransactionOptions()
            {
                Timeout = TimeSpan.FromMinutes(1),
                IsolationLevel = IsolationLevel.ReadCommitted
            };
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required, transactionOption))
            {
                using (WCCDbContext dbContext = new WCCDbContext())
                {
                    AccountRepository rep = new AccountRepository(dbContext);
                    RetCode ret = rep.VerifyAccount(account, password, out accountGuid);

                    bool isAdmin = rep.IsAdmin(accountGuid);
                    if (isAdmin)
                        return WSRetCode.Failed_DisallowAdministrator;

                    if (ret == RetCode.OK || ret == RetCode.NeedToResetPassword)
                    {
                        if (action != null)
                        {
                            var acc = rep.GetAccountByGuid(accountGuid);
                            action(acc);
                        }
                    }
                    return ToWSRetCode(ret);
                }
            }
        }

        /// <summary>
        /// Entry point for logins checked against the local account table. It returns true only
        /// when the code is OK or NeedToResetPassword and the session has been written; on failure,
        /// result already holds the code and description.
        /// </summary>
        public bool IsValidAccount(WSAccount_v101 request, WSServerResultV11 result)
        {
            string tempAccount = Decrypte(request.EncryptAccount, request.IV);
            string tempPassword = Decrypte(request.EncryptPassword, request.IV);
            Guid accountGuid;

            // Fills AccountGuid and, if present, MyRootCategory on result. IsValidAccount calls it
            // only after a successful or reset-required verification.
            Action<WCDatabase.Models.Account> action = (act) =>
            {
                if (act.MyRootCategoryGuid != null)
                {
                    result.MyRootCategory = new WSGuid(act.MyRootCategoryGuid.Value);
                }
                result.AccountGuid = new WSGuid(act.Guid);
            };

            WSRetCode ret = IsValidAccount(tempAccount, tempPassword, out accountGuid, action);
            if (!ParseLoginRetCodeMessage(result, tempAccount, accountGuid, ret))
                return false;
            WriteDataToSession(request, result, tempAccount, accountGuid);

            return true;
        }

        /// <summary>
        /// Sets SessionTimeout from the session and registers the client device. It writes a login
        /// log entry only when the session does not already hold this same name and guid, so a
        /// repeated login by one account in one session is not logged twice. The comparison must
        /// run before the session fields are overwritten, or it would always find a match.
        /// </summary>
        protected void WriteDataToSession(WSAccount_v101 request, WSServerResultV11 result, string name, Guid accountGuid)
        {
            AccountSession session = new AccountSession();
            result.SessionTimeout = session.TimeoutSeconds;

            AddClientInfo(accountGuid, request.ClientGuid.ToGuid(), request.ClientName, request.ClientType);

            bool isSameAccountLogined = string.Equals(session.AccountName, name) && object.Equals(session.AccountGuid, accountGuid);
            if (!isSameAccountLogined)
            {
                //Log
                Log_Login(accountGuid, name);
            }
            session.AccountName = name;
            session.AccountGuid = accountGuid;
            session.SaveChanges();
        }

        /// <summary>
        /// Turns a login code into result state and returns whether the login may proceed. Failures
        /// get "Failed to login." plus a reason and are written to the failure log with that text;
        /// for example, Failed_AccountPassword gives "Failed to login. Invalid password.". Any code
        /// without a case, such as Unknown, throws before anything is logged.
        /// </summary>
        protected bool ParseLoginRetCodeMessage(WSServerResultV11 result, string name, Guid accountGuid, WSRetCode ret)
        {
            string description = "Failed to login.";
            bool isSucceeded = false;
            switch (ret)
            {
                // Disallow adinistrator to log in with API manner.
                case WSRetCode.Failed_DisallowAdministrator:
                    description += " Disallow administrtor to login with API manner.";

                    result.Failed(ret, description);
                    break;

                // Failed to get my root category.
                case WSRetCode.Failed_MyRootCategory:
                    description += " My favorite categories failed to get my root category.";
                    result.Failed(ret, description);
                    break;

                // Account has been disabled.
                case WSRetCode.Failed_AccountDisabled:
                    description += " Account has been disabled.";
                    result.Failed(ret, description);
                    break;

                // Failed to select MyRoot RenteRaCategory from database. The global category may be deleted or 
                // database data are wrong.
                case WSRetCode.Failed_InvalidMyRoot:
                    description += " Invalid MyRoot category.";
                    result.Failed(ret, description);
                    break;

                // Password is wrong.
                case WSRetCode.Failed_AccountPassword:
                    description += " Invalid password.";
                    result.Failed(ret, description);
                    break;

                // No account is found.
                case WSRetCode.Failed_AccountName:
                    // With a null or empty name the description stays "Failed to login." with
                    // nothing appended.
                    if (string.IsNullOrEmpty(name) == false)
                        description += " No account name: " + name;
                    result.Failed(ret, description);
                    break;


                // Successfully logined.
                case WSRetCode.OK:
                    result.Done("Success");
                    isSucceeded = true;
                    break;


                // The password is valid, but need to update it since the new password does not meet the regular expression.
                case WSRetCode.NeedToResetPassword:
                    // Reported with Done, not Failed, so the client receives the
                    // NeedToResetPassword code while the login still counts as successful and a
                    // session is written.
                    result.Done(WSRetCode.NeedToResetPassword, "This account need to update his/her password.");
                    isSucceeded = true;
                    break;

                default:
                    throw new NotSupportedException("Un-expected return codes when checking account." + ret);
            }

            // Log failed attemp
            if (isSucceeded == false)
            {
                Log_LoginFailed(accountGuid, name, description);
            }

            return isSucceeded;
        }

        /// <summary>
        /// Generic so that any WSServerResult subtype can be filled. The database context is opened
        /// only to read DBServerGuid.
        /// </summary>
        public void FillServerInfo<T>(T result)
            where T:WSServerResult
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                DbInfoRepository rep = new DbInfoRepository(dbContext);

                result.ServerGuid = new WSGuid(rep.DBServerGuid);
                result.CurrentServerTimeUTC = new WSDateTime(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Runs the registration checks in a fixed order: activation, server count, expiry, then
        /// device limit. The first failing check sets its code and description and the later checks
        /// are skipped. Only when all four pass does it return true, leaving result untouched.
        /// </summary>
        public bool CheckServerStatus(Guid deviceGuid, string deviceName, WSResult result)
        {
            // Check the registration
            bool isActivated = WSRegHelper.Current.IsServerActivated();
            if (!isActivated)
            {
                result.Failed(WSRetCode.Failed_NotActivate, "Failed to log in. Due to invalid server registration.");
            }
            else
            {
                bool passCountCheck = WSRegHelper.Current.PassServerCountCheck();
                if (!passCountCheck)
                {
                    result.Failed(WSRetCode.Failed_ExceedLimitCountOfServers, "Failed to log in. Due to exceed the limit number of WCC server on IIS.");
                }
                else
                {
                    // Check expired date 
                    bool isTrialExpired = WSRegHelper.Current.IsServerExpired();
                    if (isTrialExpired)
                    {
                        result.Failed(WSRetCode.Failed_TrialExpired, "Failed to log in. Due to server registration is expired.");
                    }
                    else
                    {
                        bool isReached = WSRegHelper.Current.IsDeviceExceedLimit(deviceGuid, deviceName);
                        if (isReached)
                            result.Failed(WSRetCode.Failed_ReachTheDeviceLimit, "Failed to log in. Due to reach the device limit.");
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached only by falling out of a failing branch. The description logged, with no
            // account attached, is the one that branch just set.
            Log_LoginFailed(result.Desc);

            return false;
        }

        public void AddClientInfo(Guid accountGuid, Guid clientGuid, string clientName, WSClientType clientType)
        {
            // Only CabinetW10Mobile counts as mobile; WPF, browser and any other client type
            // register as non-mobile devices.
            bool isMobile = (clientType == WSClientType.CabinetW10Mobile);
            WSRegHelper.Current.AddDevice(clientGuid, clientName, isMobile);
        }

        /// <summary>
        /// Upserts the device record first and then the record linking the account to that client.
        /// Returns true whenever no exception is thrown.
        /// </summary>
        public bool UpdateClientInfo(Guid accountGuid, WSUpdateClientInfoRequest clientInfo)
        {
            Guid clientGuid = clientInfo.ClientGuid.ToGuid();

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                ClientInfoRepository rep = new ClientInfoRepository(dbContext);

                WCDeviceInfoDataModel deviceInfo = new WCDeviceInfoDataModel();
                deviceInfo.ClientGuid = clientGuid;
                deviceInfo.DeviceName = clientInfo.DeviceName;
                deviceInfo.DeviceType = clientInfo.ClientType.ToWCDeviceType();
                rep.InsertOrUpdateDeviceInfo(deviceInfo);

                WCClientInfoDataModel clientInfoModel = new WCClientInfoDataModel();
                clientInfoModel.AccountGuid = accountGuid;
                clientInfoModel.ClientGuid = clientGuid;
                clientInfoModel.ApplicationName = clientInfo.ApplicationName;
                clientInfoModel.UserDefinedDeviceName = clientInfo.UserDefinedDeviceName;
                rep.InsertOrUpdateAccountClientInfo(clientInfoModel);

                return true;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the guid matches no account. FavoriteHashCode is computed
        /// only when favorites are enabled and otherwise keeps its default value. The permission
        /// and usual-category hash codes are always computed.
        /// </summary>
        public void FillAccountInfo(Guid accountGuid, WSAccountInfoResult result)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                AccountRepository rep = new AccountRepository(dbContext);
                WCDatabase.Models.Account accountRecord = rep.GetAccountByGuid(accountGuid);
                if (accountRecord == null)
                    throw new ArgumentException("invalid account guid. Failed to get the account.");

                result.FavoriteEnabled = accountRecord.EnableFavorite;

                if (result.FavoriteEnabled)
                {
                    result.FavoriteHashCode = rep.ComputeFavoriteHashCode(accountGuid);
                }

                result.ExportEnabled = accountRecord.EnableExport;
                result.PermissionHashCode = rep.ComputePermissionHashCode(accountGuid);

                result.UsualCategoryHashCode = rep.ComputeUsualCategoryHashCode(accountGuid);
            }
        }

        /// <summary>
        /// The new password's format is checked before any database access, so a badly formed new
        /// password is rejected even if the original is wrong. SaveChanges is reached only after
        /// the original password matches the stored one.
        /// </summary>
        public void ResetPassword(Guid accountGuid, WSResetPassword request, WSResult result)
        {
            string origPassword = Decrypte(request.OrigEncryptedPassword, request.IV);
            string newPassword = Decrypte(request.NewEncryptedPassword, request.IV);

            bool isValid = WSRegularChecker.IsValidPassword(newPassword);
            if (!isValid)
            {
                result.Failed(WSRetCode.Failed_EncryptedDataFormat, "Invalid format about new password. Please check the format on related documents.");
                return;
            }

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                AccountRepository rep = new AccountRepository(dbContext);

                WCDatabase.Models.Account accountRecord = rep.GetAccountByGuid(accountGuid);
                if (accountRecord == null)
                {
                    result.Failed(WSRetCode.Failed_AccessDatabase, "Failed to find the account.");
                    return;
                }

                bool isEqual = accountRecord.IsPasswordEqualTo(origPassword);
                if (!isEqual)
                {
                    result.Failed(WSRetCode.Failed_AccountPassword, "The original password is wrong.");
                    return;
                }

                accountRecord.SetPassword(newPassword, true);

                result.Done("Success");
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// For failures that happen before an account is known, such as the server status checks.
        /// It records Guid.Empty with a null name and saves at once.
        /// </summary>
        internal void Log_LoginFailed(string description)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                SystemLogRepository rep = new SystemLogRepository(dbContext);
                rep.Log_LoginFailed(Guid.Empty, null, description);
                dbContext.SaveChanges();
            }
        }

        internal void Log_LoginFailed(Guid accountGuid, string accountName, string description)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                SystemLogRepository rep = new SystemLogRepository(dbContext);
                rep.Log_LoginFailed(accountGuid, accountName, description);
            }
        }

        /// <summary>
        /// Writes the login entry in its own ReadCommitted transaction with a two-minute timeout.
        /// Complete is called after the context is disposed; without it the scope would roll the
        /// entry back.
        /// </summary>
        protected void Log_Login(Guid accountGuid, string accountName)
        {
            TransactionOptions transactionOption = new TransactionOptions()
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(2)
            };
            // Write system log.
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required, transactionOption))
            {
                using (WCCDbContext dbContext = new WCCDbContext())
                {
                    SystemLogRepository rep = new SystemLogRepository(dbContext);
                    rep.Log_Login(accountGuid, accountName);
                }
                transaction.Complete();
            }
        }

        internal void Log_Logout(Guid accountGuid, string accountName)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                SystemLogRepository rep = new SystemLogRepository(dbContext);
                rep.Log_Logout(accountGuid, accountName);
            }
        }

        /// <summary>
        /// Stops at the first failing check, each of which has already written its code to result.
        /// A server-status failure also refreshes CurrentServerTimeUTC in the result.
        /// </summary>
        internal bool PrevCheckParameters<T, U>(T account, U result)
            where T : WSAccount_v101
            where U : WSServerResultV11
        {
            // Check request parameters.
            if (!CheckAccountParameters<T, U>(account, result))
                return false;

            // Check server client time.
            if (!CheckServerClientTime<T, U>(account, result))
                return false;

            // Check encrypted timestamp.
            if (!CheckEncryptTimestamp<T, U>(account, result))
                return false;

            // Check server status.
            if (!CheckServerStatus(account.ClientGuid.ToGuid(), account.ClientName, result))
            {
                result.CurrentServerTimeUTC = new WSDateTime(DateTime.UtcNow);
                return false;
            }
            return true;
        }
    }

}
