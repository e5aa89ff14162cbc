/*
 * Handles logins checked against a directory server chosen by guid, and lists the configured
 * directory servers. LoginV15 first fills server info and runs the base class's shared request
 * checks. IsValidADAccount then decrypts the credentials and verifies them through
 * ADServerRepository inside a transaction. It maps the repository code with this class's own table
 * and hands the result to the inherited ParseLoginRetCodeMessage and WriteDataToSession. Outcomes
 * travel only through the result objects passed in, and ModelExt converts server records to their
 * web-service shape.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;
using System.Transactions;

using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Account;
using WCWebService.Models.ADAccount;
using WCWebService.Helpers;
using WCWebService.Sessions;
using WCWebService.Core.Account;

using WCDatabase;
using WCDatabase.Models;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Repository;
using log4net;

namespace WCWebService.Core.ADAccount
{
    internal class WSADAccountCore : WSAccountCore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Appends one WSADServer per record, in the order GetServerList returns them. With no
        /// servers the result is still marked Success, with an empty ResultSet.
        /// </summary>
        public void FillADServerList(WSADServerResult result)
        {
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                ADServerRepository rep = new ADServerRepository(dbContext);

                var serverList = rep.GetServerList();

                foreach (var server in serverList)
                {
                    var wsServer = server.ToWSADServer();
                    result.ResultSet.Add(wsServer);
                }
                result.Done("Success");
            }
        }

        /// <summary>
        /// FillServerInfo runs first, so ServerGuid and the server time are set even when the
        /// prechecks fail and the method returns early. The credential check reports only through
        /// result, and CurrentServerTimeUTC is stamped again once verification is finished.
        /// </summary>
        public void LoginV15(WSADAccount account, WSServerResultV11 result)
        {
            FillServerInfo<WSServerResultV11>(result);

            if (!PrevCheckParameters<WSADAccount, WSServerResultV11>(account, result))
                return;

            IsValidADAccount(account, result);

            result.CurrentServerTimeUTC = new WCWebService.Models.Base.WSDateTime(DateTime.UtcNow);
        }

        private void IsValidADAccount(WSADAccount request, WSServerResultV11 result)
        {
            // Account and password are decoded with the request's single IV. Only the account name
            // is trimmed, so leading or trailing spaces never reach verification or the log, while
            // the password is used exactly as decrypted.
            string tempAccount = Decrypte(request.EncryptAccount, request.IV);

            tempAccount = tempAccount.Trim();
            string tempPassword = Decrypte(request.EncryptPassword, request.IV);
            Guid accountGuid;
            // Runs only after a successful or reset-required verification. It copies the account's
            // guid into the result and, when the account has one, its root category guid.
            Action<WCDatabase.Models.Account> action = (act) =>
            {
                if (act.MyRootCategoryGuid != null)
                {
                    result.MyRootCategory = new WSGuid(act.MyRootCategoryGuid.Value);
                }

                result.AccountGuid = new WSGuid(act.Guid);
            };

            WSRetCode ret = IsValidAccount(tempAccount, tempPassword, request.ADServerGuid.ToGuid(), out accountGuid, action);

            // A false return means the failure is already written to result and logged, so no
            // session is created.
            if (!ParseLoginRetCodeMessage(result, tempAccount, accountGuid, ret))
                return;

            WriteDataToSession(request, result, tempAccount, accountGuid);
        }

        #region account validation

        /// <summary>
        /// Same mapping as the base class, plus the two directory-server failures. Codes absent
        /// from the table become WSRetCode.Unknown, which ParseLoginRetCodeMessage has no case for
        /// and turns into a NotSupportedException.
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

                // AD server failed to find account.
                { RetCode.Failed_AD_FindAccount, WSRetCode.Failed_ADServerFindAccount },

                // AD server can not access.
                { RetCode.Failed_AD_AccessDenied, WSRetCode.Failed_ADServerAccessDenied },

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
        /// accountGuid is set to Guid.Empty first so the out parameter has a value on every path.
        /// Verification runs in a ReadCommitted transaction with a one-minute timeout. Only OK and
        /// NeedToResetPassword load the account record and pass it to action, so a failed login
        /// never fills the result's account fields.
        /// </summary>
        private WSRetCode IsValidAccount(string account, string password, Guid serverGuid, out Guid accountGuid, Action<WCDatabase.Models.Account> action)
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
                    ADServerRepository rep = new ADServerRepository(dbContext);
                    AccountRepository accountRep = new AccountRepository(dbContext);

                    RetCode ret = rep.VerifyAccount(
                        serverGuid,
                        account,
                        password,
                        out accountGuid);

                    if (ret == RetCode.OK || ret == RetCode.NeedToResetPassword)
                    {
                        if (action != null)
                        {
                            var acc = accountRep.GetAccountByGuid(accountGuid);
                            action(acc); 
                        }
                    }
                    return ToWSRetCode(ret);
                }
            }
        }
        #endregion
    }

    static class ModelExt
    {
        /// <summary>
        /// Copies the record's guid and its alias, exposed as AliasName, into a new WSADServer.
        /// </summary>
        public static WSADServer ToWSADServer(this WCADServerInfo src)
        {
            return new WSADServer()
            {
                Guid = new WSGuid(src.Guid),
                AliasName = src.Alias
            };
        }
    }
}
