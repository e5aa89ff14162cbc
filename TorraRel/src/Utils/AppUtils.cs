using log4net;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using WCDatabase.Models;
using WCDatabase.Repository;

namespace TorraRel.Utils
{
    /// <summary>
    /// UI strings, dialogs and the work on the WCC database (through WCDatabase's repositories).
    /// </summary>
    internal static class AppUtils
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum RetCode
        {
            Success,
            Error_InvalidConnectionString,
            Error_InvalidAccountPassword,
        }

        public enum ImportAccountStatus
        {
            Importing,
            ImportSuccess,
            ImportFailed,
        }

        /// <summary>
        /// The string of that id in Properties.Resources; an unknown id is shown as itself.
        /// </summary>
        public static string UIStr(string strID)
        {
            return Properties.Resources.ResourceManager.GetString(strID, Properties.Resources.Culture) ?? strID;
        }

        /// <summary>
        /// Opens the database and checks that the account is its administrator with that password.
        /// </summary>
        public static RetCode VerifyConnectionString(string conn, string adminAccount, string adminPassword)
        {
            try
            {
                using (var db = new WCCDbContext(conn))
                {
                    // A database that isn't there is not reached (nor made here).
                    if (!db.Database.Exists())
                    {
                        log.Info("No database at " + conn);
                        return RetCode.Error_InvalidConnectionString;
                    }
                    var repo = new AccountRepository(db);
                    Guid accountGuid;
                    var ret = repo.VerifyAccount(adminAccount, adminPassword, out accountGuid);
                    if (ret == WCDatabase.Repository.RetCode.True && repo.IsAdmin(accountGuid))
                    {
                        return RetCode.Success;
                    }
                    log.Info("Not an administrator login: " + ret);
                    return RetCode.Error_InvalidAccountPassword;
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to open the database.", ex);
                return RetCode.Error_InvalidConnectionString;
            }
        }

        /// <summary>
        /// The number of accounts (admin not counted) and the licence's account limit.
        /// </summary>
        public static void GetServerConfiguration(string conn, out long accountCount, out long accountLimit, out bool unlimited)
        {
            using (var db = new WCCDbContext(conn))
            {
                var repo = new AccountRepository(db);
                accountCount = repo.GetAllAccounts().Count();
                accountLimit = repo.GetAccountLimit(out unlimited);
            }
        }

        /// <summary>
        /// Adds each account with its e-mail and force-update flag, its root category (created
        /// along the path) and its groups (separated by ';'), reporting before and after each one.
        /// An account that is refused (bad name, password or e-mail, existing, over the licence
        /// limit) counts as failed and the next one is tried.
        /// </summary>
        public static void DoImportAccount(string conn, List<Models.Account> accounts, Action<Models.Account, ImportAccountStatus, int, int, int> progress)
        {
            int done = 0;
            int failed = 0;
            for (int i = 0; i < accounts.Count; i++)
            {
                var act = accounts[i];
                progress(act, ImportAccountStatus.Importing, done, failed, i);
                bool ok = false;
                try
                {
                    using (var db = new WCCDbContext(conn))
                    {
                        var repo = new AccountRepository(db);
                        bool valid = repo.IsValidAccountName(act.Name) && repo.IsValidPassword(act.Password)
                            && (string.IsNullOrWhiteSpace(act.Email) || repo.IsValidEmail(act.Email));
                        var info = new clsUpdateAccountInfo() { strEmail = act.Email, bEnableForceUpdate = act.ForceUpdate };
                        WCDatabase.Models.Account wcAccount = null;
                        var ret = WCDatabase.Repository.RetCode.False;
                        if (valid)
                        {
                            ret = repo.AddAccount(act.Name.Trim(), act.Password.Trim(), info, out wcAccount);
                        }
                        if (ret == WCDatabase.Repository.RetCode.True)
                        {
                            var path = act.MyRootCategoryPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                            if (path.Length > 0)
                            {
                                var myRoot = new CategoryRepository(db).CreateOrGetCategoryByPath(path);
                                if (myRoot != null)
                                {
                                    repo.SetAccountMyRootCategory(wcAccount.Guid, myRoot.Guid);
                                }
                            }
                            foreach (var group in act.Groups.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()).Where(g => g.Length > 0))
                            {
                                repo.AddAccountIntoGroupByName(wcAccount.Guid, group);
                            }
                            ok = true;
                        }
                        else
                        {
                            log.Info("Account " + act.Name + " not added: " + ret);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to import account " + act.Name, ex);
                }

                if (ok) done++; else failed++;
                progress(act, ok ? ImportAccountStatus.ImportSuccess : ImportAccountStatus.ImportFailed, done, failed, i);
            }
        }

        /// <summary>
        /// The connection string of that name in a .config file, or null. |DataDirectory| is the
        /// site's App_Data folder, beside the file.
        /// </summary>
        public static string GetConnectionString(string configFile, string name)
        {
            try
            {
                var add = XDocument.Load(configFile).Descendants("connectionStrings").Elements("add")
                    .FirstOrDefault(e => (string)e.Attribute("name") == name);
                string dataDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(configFile)), "App_Data");
                return add == null ? null : ((string)add.Attribute("connectionString")).Replace("|DataDirectory|", dataDirectory + "/");
            }
            catch (Exception ex)
            {
                log.Error("Failed to read " + configFile, ex);
                return null;
            }
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string message, MessageBoxImage icon)
        {
            return Xceed.Wpf.Toolkit.MessageBox.Show(owner, message, "", MessageBoxButton.OK, icon);
        }

        public static bool GetFolderDialog(Window owner, string initialDir, out string dir)
        {
            var dlg = new VistaFolderBrowserDialog() { SelectedPath = initialDir };
            bool ret = dlg.ShowDialog(owner) ?? false;
            dir = ret ? dlg.SelectedPath : initialDir;
            return ret;
        }
    }
}
