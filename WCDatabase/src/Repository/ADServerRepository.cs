/*
 * Manages directory (LDAP/Active Directory) servers and their imported accounts on the shared
 * DbContext. It checks credentials against a server, lists a server's enabled person accounts, and
 * imports them as local accounts. An import runs in this order: validate the server with a bind,
 * take the shared "importing_AD_accounts" lock, list the accounts, save the server row, then add
 * each account with an optional root category and group links. Progress goes out through a
 * callback that can stop the loop. Category and account repositories are created lazily and share
 * this repository's context, so all their saves go through one unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Reflection;
using System.Threading;
using System.Data.Entity;
using log4net;
using WCDatabase.Models;
using WCDatabase.DataModels;

namespace WCDatabase.Repository
{
    public sealed class ADServerRepository : Repository<WCADServerInfo>
    {
        /// <summary>
        /// Result codes passed to the import progress callback; the callback receives (index,
        /// total, code) for each step.
        /// </summary>
        public enum ImportRetCode
        {
            Normal = 0,
            UndefinedError = 1,
            InvalidADServerInfo = 2,
            IsLocked = 3,
            NoADAccount = 4,
            ADAccountExisted = 5,
            ExceedAccountLimit = 6,

            Completed = 7,
            Canceled = 8,

            // Names the web site (018) uses in the import progress it reports; a queued or running
            // task reports Normal.
            AD_IMPORT_FINISHED = 10,
            /// <summary>
            /// This alias equals Completed (7), so the callback cannot tell the two names apart.
            /// </summary>
            AD_IMPORT_TASK_COMPLETED = Completed,
            /// <summary>
            /// This alias equals UndefinedError (1).
            /// </summary>
            DB_SAVE_FAILED = UndefinedError,
            AD_LAST_TASK_FINISHED_WAIT_USER_CHECK = 9 // the task waits for the administrator to pick accounts (WSADTaskStatus.PauseForSelect)
        }

        /// <summary>
        /// Bit flags of the directory's userAccountControl value. Example: 514 is 0x202, so the
        /// AccountDisable bit is set and the account is disabled, while 512 (0x200) is a normal
        /// enabled account.
        /// </summary>
        [Flags]
        public enum UserAccountControlStatus
        {
            AccountDisable = 0x2,
            NormalAccount = 0x200
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lock lifetime in minutes. It is renewed for each account during an import, so a long
        /// import keeps the lock while a stalled one frees it after about a minute.
        /// </summary>
        const int kLockTimeoutMinutes = 1;

        private CategoryRepository _cateRepo;
        private AccountRepository _actRepo;

        public ADServerRepository(DbContext context) : base(context)
        {
        }

        /// <summary>
        /// Created on first use with the same Context, so its changes are saved by this
        /// repository's SaveChanges calls.
        /// </summary>
        private CategoryRepository CateRepo
        {
            get
            {
                if (_cateRepo == null)
                {
                    _cateRepo = new CategoryRepository(Context);
                }
                return _cateRepo;
            }
        }

        private AccountRepository ActRepo
        {
            get
            {
                if (_actRepo == null)
                {
                    _actRepo = new AccountRepository(Context);
                }
                return _actRepo;
            }
        }

        /// <summary>
        /// Logs a directory user in. First it finds the local account bound to this server by name,
        /// then binds to the directory with the given password, and then checks that the account's
        /// local state is usable. The codes are checked in order and the first failure is returned.
        /// </summary>
        public RetCode VerifyAccount(System.Guid servGuid, string name, string password, out System.Guid accountGuid)
        {
            accountGuid = System.Guid.Empty;

            // Only accounts imported from this server match. SingleOrDefault throws if two
            // accounts share the name on one server.
            Account account = Context.Set<Account>().SingleOrDefault(obj => obj.ADServerGuid != null && obj.ADServerGuid == servGuid && obj.Name.Equals(name));
            if (account == null)
            {
                return RetCode.ErrorAccountNotFound;
            }

            // The password is checked only after a local account exists, so unknown names never
            // reach the directory.
            RetCode retCode = CheckADAccount(servGuid, name, password);
            if (retCode != RetCode.True)
            {
                return retCode;
            }

            // From here on accountGuid is set even when a later check fails, so callers get the
            // Guid with the disabled and root-category errors.
            accountGuid = account.Guid;
            if (account.IsDisabled)
            {
                return RetCode.ErrorAccountDisabled;
            }
            if (account.MyRootCategoryGuid.HasValue == false)
            {
                return RetCode.ErrorAccountInvalidMyRoot;
            }
            System.Guid myRootGuid = account.MyRootCategoryGuid.Value;
            CategoryRepository cateRepo = new CategoryRepository(Context);
            bool isExist = cateRepo.IsCategoryExist(myRootGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccountInvalidMyRoot;
            }
            // The account's own root category must also appear in its favorites; otherwise the
            // login is refused.
            FavoriteCategoryV11Repository favRepo = new FavoriteCategoryV11Repository(Context);
            isExist = favRepo.IsExistByCategoryGuid(accountGuid, myRootGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccount_MyFavoriteWithNoMyRoot;
            }
            PermissionRepository permRepo = new PermissionRepository(Context);
            // Write permission on the account's own root is required, and a missing permission is
            // reported with the same code as a missing favorite.
            const WCCPermissionType kPermType = WCCPermissionType.CardWrite;
            retCode = permRepo.CheckIfAccountHasPermission(accountGuid, myRootGuid, kPermType);
            if (retCode != RetCode.True)
            {
                return RetCode.ErrorAccount_MyFavoriteWithNoMyRoot;
            }

            return RetCode.True;
        }

        /// <summary>
        /// Binds to the server with the user's own name and password through PrincipalContext, then
        /// looks the user up to read its enabled state. Any exception, a failed bind included, is
        /// logged and reported as an invalid password.
        /// </summary>
        private RetCode CheckADAccount(System.Guid servGuid, string name, string password)
        {
            try
            {
                WCADServerInfo serverInfo = Context.Set<WCADServerInfo>().SingleOrDefault(obj => obj.Guid.Equals(servGuid));
                if (serverInfo == null)
                {
                    return RetCode.ErrorAccount_ADServerFailed;
                }

                PrincipalContext pc = new PrincipalContext(ContextType.Domain,
                                                            serverInfo.Host,
                                                            serverInfo.BaseDN,
                                                            name,
                                                            password);

                UserPrincipal discoveredUser = UserPrincipal.FindByIdentity(pc, name);
                // Enabled is nullable, so only an explicit false counts as disabled; an unknown
                // state passes.
                if (discoveredUser.Enabled == false && discoveredUser.Enabled != null)
                {
                    return RetCode.ErrorAccount_ADAccountDisabled;
                }
                return RetCode.True;

            }
            catch (Exception err)
            {
                log.Error("Failed to login into AD server.", err);
                return RetCode.ErrorAccountInvalidPassword;
            }
        }

        /// <summary>
        /// Checks that a stored account of a stored server still exists and is enabled in the
        /// directory. It binds with the server's saved service credentials, not the user's own.
        /// </summary>
        public RetCode CheckADAccount(System.Guid servGuid, System.Guid accountGuid)
        {
            WCADServerInfo serverInfo = Context.Set<WCADServerInfo>().SingleOrDefault(obj => obj.Guid.Equals(servGuid));
            if (serverInfo == null)
            {
                log.Info("Failed to get the server object.");
                return RetCode.ErrorDataNotFound;
            }
            Account wcAccount = serverInfo.AccountSet.SingleOrDefault(obj => obj.Guid.Equals(accountGuid));
            if (wcAccount == null)
            {
                log.Info("Failed to get the account of the server.");
                return RetCode.ErrorDataNotFound;
            }
            return _SearchADAccount(serverInfo.GetLDAPUrl(), serverInfo.Account, serverInfo.GetPassword(), wcAccount.Name);
        }

        /// <summary>
        /// Escapes the characters that have special meaning in an LDAP filter value as a backslash
        /// and two hex digits, so a name cannot change the filter's structure. Example: "a*b(c)"
        /// becomes "a\2ab\28c\29". Null and empty input are returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        sb.Append(@"\5c");
                        break;
                    case '*':
                        sb.Append(@"\2a");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\0':
                        sb.Append(@"\00");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Searches under the server root for a user whose cn or sAMAccountName equals the target,
        /// and loads only userAccountControl. A missing user, a disabled user and a server failure
        /// each give their own code. Both directory objects are released in finally on every path.
        /// </summary>
        private RetCode _SearchADAccount(string ldapUrl, string account, string password, string targetAccount)
        {
            DirectoryEntry root = null;
            DirectorySearcher searcher = null;
            try
            {
                root = new DirectoryEntry(ldapUrl, account, password);
                searcher = new System.DirectoryServices.DirectorySearcher(root);
                string escapedAccount = EscapeLdapFilterValue(targetAccount);
                // Example: for target "jdoe" the filter is
                // (&(objectClass=user)(|(cn=jdoe)(sAMAccountName=jdoe))), so the first entry
                // matching either attribute is used.
                searcher.Filter = "(&(objectClass=user)(|(cn=" + escapedAccount + ")(sAMAccountName=" + escapedAccount + ")))";
                searcher.PropertiesToLoad.Add("userAccountControl");
                var result = searcher.FindOne();
                if (result == null)
                {
                    log.Info("Failed to get the AD account on the server.");
                    return RetCode.ErrorAccount_ADAccountNotFound;
                }

                // Property names in search results come back lowercase, hence the lowercase key. A
                // user without the attribute throws here and is reported as a server failure.
                String userAccountControlValue = result.Properties["useraccountcontrol"][0].ToString();
                int userAccountControl = Int32.Parse(userAccountControlValue);
                if ((userAccountControl & ((int)UserAccountControlStatus.AccountDisable)) != 0)
                {
                    return RetCode.ErrorAccount_ADAccountDisabled;
                }

                return RetCode.True;
            }
            catch (Exception err)
            {
                log.Error("Failed to query AD account information.", err);
                return RetCode.ErrorAccount_ADServerFailed;
            }
            finally
            {
                if (root != null)
                {
                    root.Close();
                    root.Dispose();
                    root = null;
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                    searcher = null;
                }
            }
        }

        /// <summary>
        /// Returns true only if a bind with the given URL and credentials succeeds. Every failure
        /// is logged and gives false, with no error detail passed on.
        /// </summary>
        public bool IsValidServerInfo(ADServerInfo servInfo)
        {
            DirectoryEntry entry = null;
            try
            {
                entry = new DirectoryEntry(servInfo.GetLDAPUrl(), servInfo.Account, servInfo.Password);
                // Loading the entry's properties forces a real bind (Mono has no NativeObject), so a
                // wrong host or wrong credentials throw here.
                entry.RefreshCache();
                entry.Close();
                return true;
            }
            catch (Exception err)
            {
                log.Error("Invalid AD server information. Failed to login into the server.", err);
                return false;
            }
            finally
            {
                if (entry != null)
                {
                    entry.Dispose();
                    entry = null;
                }
            }
        }

        /// <summary>
        /// Counts the accounts an import would consider. When the listing fails, GetAccountList
        /// returns null, reading Count on it throws, and the catch turns that into 0.
        /// </summary>
        public int GetAccountCount(ADServerInfo servInfo)
        {
            try
            {
                List<ADAccountDetail> list = this.GetAccountList(servInfo);
                return list.Count;
            }
            catch (Exception err)
            {
                log.Error("Invalid AD server information. Failed to login into the server.", err);
                return 0;
            }
        }

        /// <summary>
        /// Reads every person-type user under the server root and turns each entry into an
        /// ADAccountDetail. The list keeps only accounts that are not in the server's excluded
        /// list, that have a userAccountControl value, and whose AccountDisable bit is clear.
        /// Returns null when the search fails.
        /// </summary>
        public List<ADAccountDetail> GetAccountList(ADServerInfo servInfo)
        {
            DirectoryEntry root = null;
            DirectorySearcher searcher = null;
            try
            {
                root = new DirectoryEntry(servInfo.GetLDAPUrl(), servInfo.Account, servInfo.Password);
                searcher = new System.DirectoryServices.DirectorySearcher(root);
                // A nonzero page size makes the search paged, so the result is not cut off at the
                // server's per-query size limit.
                searcher.PageSize = 1000;
                // objectCategory=person drops computer objects, which also have objectClass=user.
                searcher.Filter = "(&(objectClass=user)(objectCategory=person))";
                searcher.PropertiesToLoad.Add("samaccountname");
                searcher.PropertiesToLoad.Add("mail");
                searcher.PropertiesToLoad.Add("usergroup");
                searcher.PropertiesToLoad.Add("displayname");
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("memberOf");
                searcher.PropertiesToLoad.Add("userAccountControl");
                searcher.PropertiesToLoad.Add("primaryGroupID");                        //513: user, 512: admin
                var results = searcher.FindAll();
                if (results == null)
                {
                    return null;
                }

                // DN of the domain users group. Members whose primary group is 513 are given it
                // below.
                String users_dn = WCADServerInfo.GetDomainUsersDN(servInfo.BaseDN);
                List<ADAccountDetail> list = new List<ADAccountDetail>();
                foreach (SearchResult result in results)
                {
                    ADAccountDetail account = new ADAccountDetail();
                    foreach (String propName in result.Properties.PropertyNames)
                    {
                        var prop = result.Properties[propName];
                        if (prop.Count == 0)
                        {
                            continue;
                        }
                        // Names are lowercased so the switch matches however the server spells
                        // them.
                        String lowerCase = propName.ToLower();
                        switch (lowerCase)
                        {
                            case "samaccountname":
                                account.sAMAccountName = prop[0].ToString();
                                break;
                            case "mail":
                                account.Email = prop[0].ToString();
                                break;
                            case "displayname":
                                account.DisplayName = prop[0].ToString();
                                break;
                            case "distinguishedname":
                                account.DistinguishedName = prop[0].ToString();
                                break;
                            case "useraccountcontrol":
                                account.UserAccountControl = prop[0].ToString();
                                break;
                            // A user can belong to many groups, so every value is kept, not only
                            // the first.
                            case "memberof":
                                foreach (object o in prop)
                                {
                                    account.MemberOf.Add(o.ToString());
                                }
                                break;
                            case "primarygroupid":
                                String pg = prop[0].ToString();
                                account.PrimaryGroupID = pg;
                                // The primary group is not listed in memberOf, so for 513 the
                                // domain users DN is added by hand. That way the group link step
                                // still puts these users in that group.
                                if( string.Equals( pg, "513" ) )
                                {
                                    account.MemberOf.Add(users_dn);
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // An entry without sAMAccountName is checked against the excluded list with a
                    // null name.
                    if (!servInfo.ExcludedAccounts.Contains(account.sAMAccountName))
                    {
                        if (!String.IsNullOrEmpty(account.UserAccountControl))
                        {
                            // Example: "66048" is 0x10200; the 0x2 bit is clear, so the account is
                            // kept.
                            int userAccountControl = Int32.Parse(account.UserAccountControl);
                            if ((userAccountControl & ((int)UserAccountControlStatus.AccountDisable)) == 0)
                            {
                                list.Add(account);
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception err)
            {
                log.Error("Invalid AD server information. Failed to login into the server.", err);
                return null;
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                    searcher = null;
                }
                if (root != null)
                {
                    root.Close();
                    root.Dispose();
                    root = null;
                }
            }
        }

        /// <summary>
        /// Imports every listed account of the server. Returns false for an invalid server, a held
        /// lock, an exception or the account limit. Returns true when there are no accounts, when
        /// the user cancels, or when the import completes. The lock is released in finally on every
        /// path after it is taken.
        /// </summary>
        public bool DoImport(ADServerInfo servInfo, Func<int, int, ADServerRepository.ImportRetCode, bool> importProgress)
        {
            // A null callback is treated as "always continue".
            Func<int, int, ADServerRepository.ImportRetCode, bool> innerProgress = (index, total, errorCode) =>
            {
                return (importProgress == null || importProgress(index, total, errorCode));
            };

            bool isValid = this.IsValidServerInfo(servInfo);
            if (isValid == false)
            {
                innerProgress(0, 0, ImportRetCode.InvalidADServerInfo);
                return false;
            }

            log.Info("Verify AD server information.");

            LockRepository lockRepo = new LockRepository(Context);
            // Lock current import function since parallel scanning may result to unexpected issues.
            WCLock lockItem = null;
            // DoImportV2 uses the same lock name, so the two import kinds exclude each other as
            // well as themselves.
            bool bRet = lockRepo.TryGetLock("importing_AD_accounts", kLockTimeoutMinutes, out lockItem);
            if (bRet == false)
            {
                innerProgress(0, 0, ImportRetCode.IsLocked);
                return false;
            }

            try
            {
                List<ADAccountDetail> actList = this.GetAccountList(servInfo);
                // No accounts counts as a normal result: NoADAccount is reported and true returned
                // without touching the server row.
                if (actList == null || actList.Any() == false)
                {
                    innerProgress(0, 0, ImportRetCode.NoADAccount);
                    return true;
                }

                log.Info("Get AD account list.");

                WCADServerInfo wcServ = null;
                // The server row is saved before any account, because each new account is linked
                // to wcServ.
                this.AddOrUpdateServer(servInfo, out wcServ);

                log.Info("Prepare importing...");

                bRet = _DoImportAccounts(servInfo, innerProgress, actList, wcServ, lockItem);
                return bRet;
            }
            catch (Exception err)
            {
                log.Error("Failed to imoprt account. ", err);
                return false;
            }
            finally
            {
                lockRepo.ReleaseLock(lockItem);
            }
        }

        /// <summary>
        /// Same flow as DoImport, but only accounts whose sAMAccountName is in sAMAccounts are
        /// imported. Names the directory does not list are skipped without notice.
        /// </summary>
        public bool DoImportV2(ADServerInfo servInfo,
                                List<String> sAMAccounts,
                                Func<int, int, ADServerRepository.ImportRetCode, bool> importProgress)
        {
            Func<int, int, ADServerRepository.ImportRetCode, bool> innerProgress = (index, total, errorCode) =>
            {
                return (importProgress == null || importProgress(index, total, errorCode));
            };

            bool isValid = this.IsValidServerInfo(servInfo);
            if (isValid == false)
            {
                innerProgress(0, 0, ImportRetCode.InvalidADServerInfo);
                return false;
            }

            log.Info("Verify AD server information. (V2)");

            LockRepository lockRepo = new LockRepository(Context);
            // Lock current import function since parallel scanning may result to unexpected issues.
            WCLock lockItem = null;
            bool bRet = lockRepo.TryGetLock("importing_AD_accounts", kLockTimeoutMinutes, out lockItem);
            if (bRet == false)
            {
                innerProgress(0, 0, ImportRetCode.IsLocked);
                return false;
            }

            try
            {
                // A null list from a failed listing throws in the loop below and ends in the
                // catch, which returns false.
                List<ADAccountDetail> tmpActList = this.GetAccountList(servInfo);
                // The set removes duplicate names and makes each lookup constant time.
                HashSet<String> targetSet = new HashSet<String>(sAMAccounts);
                List<ADAccountDetail> actList = new List<ADAccountDetail>();
                foreach (ADAccountDetail accountDetail in tmpActList)
                {
                    if (targetSet.Contains(accountDetail.sAMAccountName))
                    {
                        actList.Add(accountDetail);
                    }
                }
                if (actList == null || actList.Any() == false)
                {
                    innerProgress(0, 0, ImportRetCode.NoADAccount);
                    return true;
                }

                log.Info("Get AD account list. (V2)");

                WCADServerInfo wcServ = null;
                this.AddOrUpdateServer(servInfo, out wcServ);

                log.Info("Prepare importing... (V2)");

                bRet = _DoImportAccounts(servInfo, innerProgress, actList, wcServ, lockItem);
                return bRet;
            }
            catch (Exception err)
            {
                log.Error("Failed to imoprt account. (V2) ", err);
                return false;
            }
            finally
            {
                lockRepo.ReleaseLock(lockItem);
            }
        }

        /// <summary>
        /// Adds each account in list order and reports progress after each one. An account that
        /// already exists is not an error: it still gets group links, but no new root category. The
        /// account limit stops the import with false whatever the callback says. For other add
        /// errors the callback decides whether to skip that account or stop. A callback stop after
        /// a success ends the loop but still reports Completed and returns true.
        /// </summary>
        private bool _DoImportAccounts(ADServerInfo servInfo,
                                    Func<int, int, ADServerRepository.ImportRetCode, bool> innerProgress,
                                    List<ADAccountDetail> actList,
                                    WCADServerInfo wcServ,
                                    WCLock lockItem)
        {
            CategoryRepository cateRepo = this.CateRepo;
            int total = actList.Count;
            bool bContinue = false;
            for (int i = 0; i < total; i++)
            {
                // Update clock
                lockItem.ResetExpireTimeUTC(kLockTimeoutMinutes);
                var act = actList[i];
                Account wcAccount = null;
                // On ErrorAccountExisted, wcAccount is the existing account, so the later steps
                // can still use it.
                RetCode ret = AddAccount(wcServ, act, out wcAccount);
                bool bIsExisted = false;
                if (ret != RetCode.True)
                {
                    log.Debug("Failed to add account. RetCode: " + ret);
                    if (ret == RetCode.ErrorAccountExisted)
                    {
                        bIsExisted = true;
                    }
                    else if(ret == RetCode.ErrorAccountExceedLimit)
                    {
                        // The callback's answer is ignored here; no further account can be added
                        // once the limit is hit.
                        bContinue = innerProgress(i, total, ImportRetCode.ExceedAccountLimit);
                        return false;
                    }
                    else
                    {
                        bContinue = innerProgress(i, total, ImportRetCode.UndefinedError);

                        if (bContinue)
                        {
                            // The account is skipped with no success report, and the loop goes on
                            // to the next one.
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                if (!bIsExisted && servInfo.IsCreateMyRootCategory)
                {
                    // The path is users / base DN / account name. Example: base DN
                    // "DC=corp,DC=local" and name "jdoe" give users > DC=corp,DC=local > jdoe,
                    // created if missing.
                    ContactCategory myRoot = cateRepo.CreateOrGetCategoryByPath(new[] { "users", servInfo.BaseDN, wcAccount.Name });
                    if (myRoot != null)
                    {
                        AccountRepository actRepo = this.ActRepo;
                        ret = actRepo.SetAccountMyRootCategory(wcAccount.Guid, myRoot.Guid, true);
                    }
                }

                if (servInfo.IsBuildGroupRelationship)
                {
                    this.AddGroups(servInfo, wcAccount, act);
                }

                bContinue = innerProgress(i, total, ImportRetCode.Normal);
                if (!bContinue)
                {
                    break;
                }
            }

            // Reported after a normal finish or a callback stop, with index equal to total.
            innerProgress(total, total, ImportRetCode.Completed);
            return true;
        }

        /// <summary>
        /// Reads a group's sAMAccountName and DN from its DN through a directory entry with the
        /// server's credentials. Reading Properties forces the bind, so a failure comes out as
        /// false with grpDetail null.
        /// </summary>
        private bool _GetGroupInfo(ADServerInfo servInfo, System.String memberOf, out ADGroupDetail grpDetail)
        {
            grpDetail = new ADGroupDetail();
            try
            {
                var entry = new DirectoryEntry();
                entry.Username = servInfo.Account;
                entry.Password = servInfo.Password;
                entry.Path = servInfo.GetLDAPUrl(memberOf);
                grpDetail.sAMAccountName = entry.Properties["samaccountname"].Value as String;
                grpDetail.DistinguishedName = entry.Properties["distinguishedName"].Value as String;
                return true;
            }
            catch (Exception err)
            {
                log.Error("Failed to get group information.", err);
                grpDetail = null;
                return false;
            }
        }

        /// <summary>
        /// Only servers that own at least one account are returned.
        /// </summary>
        public List<WCADServerInfo> GetServerList()
        {
            return Context.Set<WCADServerInfo>().Where(obj => obj.AccountSet.Any()).ToList();
        }

        /// <summary>
        /// Creates one local directory account, or refreshes the email of an existing one. Existing
        /// accounts are saved right away and return ErrorAccountExisted with wcAccount set. The
        /// limit is checked only for new accounts, so updates still go through at the limit.
        /// </summary>
        private RetCode AddAccount(WCADServerInfo wcServ, ADAccountDetail account, out Account wcAccount)
        {
            wcAccount = null;
            AccountRepository actRepo = this.ActRepo;
            System.Guid servGuid = wcServ.Guid;
            System.String name = account.sAMAccountName;

            wcAccount = actRepo.GetADAccountByName(name, servGuid);
            if (wcAccount != null)
            {
                wcAccount.Email = account.Email;
                Context.SaveChanges();
                return RetCode.ErrorAccountExisted;
            }

            if (actRepo.IsExceedAccountLimit())
            {
                return RetCode.ErrorAccountExceedLimit;
            }

            wcAccount = new Account();
            wcAccount.SetName(name);
            wcAccount.HostType = AccountType.ADServer;
            wcAccount.ADServerGuid = servGuid;
            clsUpdateAccountInfo accountInfo = new clsUpdateAccountInfo();
            accountInfo.strEmail = account.Email;
            actRepo.UpdateAccountInfo(wcAccount, accountInfo, false);

            wcServ.AccountSet.Add(wcAccount);
            Context.Set<Account>().Add(wcAccount);
            // The display name falls back to the login name when the directory gives none.
            wcAccount.DisplayName = account.DisplayName ?? account.sAMAccountName;

            Context.SaveChanges();

            return RetCode.True;
        }

        /// <summary>
        /// Links the account to each group by the names in memberOf, which are DNs plus the domain
        /// users DN added during listing. All links are saved once at the end. An account with no
        /// groups returns at once with nothing saved.
        /// </summary>
        private bool AddGroups(ADServerInfo servInfo, Account account, ADAccountDetail adAccount)
        {
            if (adAccount.MemberOf == null || adAccount.MemberOf.Any() == false)
            {
                return true;
            }

            AccountRepository actRepo = this.ActRepo;
            foreach (var memOf in adAccount.MemberOf)
            {
                actRepo.AddAccountIntoGroupByName(account.Guid, memOf, false);
            }
            Context.SaveChanges();

            return true;
        }

        /// <summary>
        /// Finds the server by host and alias, and adds it if missing. Credentials and alias are
        /// written every time, so a later import with new credentials updates the stored row.
        /// Returns whether a row was added.
        /// </summary>
        private bool AddOrUpdateServer(ADServerInfo servInfo, out WCADServerInfo wcServ)
        {
            bool isAdded = false;
            wcServ = this.GetServer(servInfo.Host, WCADServerInfo.GetAliasName(servInfo.BaseDN));
            if (wcServ == null)
            {
                wcServ = new WCADServerInfo();
                // A new row stores the base DN that GetAliasBaseDN derives, with an empty second
                // argument, not the raw input.
                wcServ.BaseDN = WCADServerInfo.GetAliasBaseDN(servInfo.BaseDN, string.Empty);
                wcServ.Host = servInfo.Host;
                Context.Set<WCADServerInfo>().Add(wcServ);
                isAdded = true;
            }
            wcServ.Account = servInfo.Account;
            wcServ.SetPassword(servInfo.Password);
            wcServ.Alias = WCADServerInfo.GetAliasName(servInfo.BaseDN);

            Context.SaveChanges();

            return isAdded;
        }

        private WCADServerInfo GetServer(string host, string aliasBaseDN)
        {
            // SingleOrDefault throws if two rows share host and alias, so that pair works as the
            // server's unique key.
            var wcServ = Context.Set<WCADServerInfo>().SingleOrDefault(obj => obj.Host.Equals(host) && obj.Alias.Equals(aliasBaseDN));
            return wcServ;
        }

        /// <summary>
        /// Builds a system log entry and raises it. Only CreateAccount fills in a target and
        /// description; other types are posted with just the action type and a true result.
        /// </summary>
        private void PostToSystemLog(WCCSysLogActionType type, Account acct)
        {
            var args = new PostActionEventArgs(Context);
            args.ActionType = type;
            args.ActionResult = true;
            switch (type)
            {
                case WCCSysLogActionType.CreateAccount:
                    {
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        args.Description = System.String.Format(WCResources.Resource.IDS_SystemLog_Description_AddAccount, acct.GetName());
                    }
                    break;
            }
            OnAddSystemLog(args);
        }
    }
}
