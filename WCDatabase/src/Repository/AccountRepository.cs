/*
 * Manages accounts, account groups and group memberships over an Entity Framework DbContext, and
 * derives login checks and change-detection hashes from that data. Most mutating methods stage
 * entity changes on the shared Context, call PostToSystemLog, and then call SaveChanges. Some take
 * a save flag and leave committing to the caller. VerifyAccount and FilterAbnormalAccount apply
 * overlapping checks to a normal account's state and root category. Helper repositories are built
 * on the same Context. The three Compute...HashCode methods write sorted rows as text into a
 * stream and hash it with 64-bit xxHash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using GalreRix;
using WCCoreIndex;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCRegModule.RegInfo;

namespace WCDatabase.Repository {
    /// <summary>
    /// Every method works against the Context given to the constructor. The admin account is found
    /// by the fixed name "admin", not by a stored flag.
    /// </summary>
    public sealed class AccountRepository : Repository<Account> {
        /// <summary>
        /// Permission that VerifyAccount requires on an account's root category.
        /// FilterAbnormalAccount and IsCateHasPermAndInFavorite test the same CardWrite value
        /// directly.
        /// </summary>
        internal const WCCPermissionType kAccountLoginRequiredPermission = WCCPermissionType.CardWrite;

        public AccountRepository(System.Data.Entity.DbContext context)
            : base(context) { }

        /// <summary>
        /// Returns a deferred query over every account except the one GetAdmin finds. Counts taken
        /// from it, as in IsExceedAccountLimit(), therefore leave admin out.
        /// </summary>
        public IQueryable<Account> GetAllAccounts() {
            var acctAdm = GetAdmin();
            var lst = Set.Where(a => !a.Guid.Equals(acctAdm.Guid));
            return lst;
        }

        /// <summary>
        /// Inner-joins accounts to their group relations, so only accounts with a relation row for
        /// grpGuid are returned. The query runs when it is enumerated.
        /// </summary>
        public IQueryable<Account> GetAllAccountsByGroup(Guid grpGuid, bool bIncludeSubAdmin = false) {
            var lstAccounts = from a in Context.Set<Account>()
                              join agr in Context.Set<AccountGroupRelation>() on a.Guid equals agr.AccountGuid
                              where agr.GroupGuid == grpGuid
                              select a;

            return lstAccounts;
        }

        /// <summary>
        /// Returns the first failing check as a RetCode, and RetCode.True only when every check
        /// passes. The order of the checks below decides which code a caller sees when several
        /// apply.
        /// </summary>
        public RetCode VerifyAccount(string name, string password, out Guid accountGuid) {
            accountGuid = Guid.Empty;

            Account a = GetAccountByName(name);
            if (a == null) {
                return RetCode.ErrorAccountNotFound;
            }

            // The guid is set before the password check, so callers receive it with
            // ErrorAccountInvalidPassword and with every later failure.
            accountGuid = a.Guid;

            if (!a.IsPasswordEqualTo(password)) {
                return RetCode.ErrorAccountInvalidPassword;
            }

            //針對Admin進行檢查
            if (IsAdmin(a.Guid)) {
                // Admin is accepted once the password matches and an email is stored. The
                // disabled, root-category and force-update checks below never apply to it.
                if (!string.IsNullOrEmpty(a.Email)) {
                    return RetCode.True;
                } else {
                    return RetCode.ErrorAccount_AdminNoEmail;
                }
            }

            //針對一般帳號檢查: 帳號狀態
            if (a.IsDisabled) {
                return RetCode.ErrorAccountDisabled;
            }

            //針對一般帳號檢查: 根目錄
            if (!a.MyRootCategoryGuid.HasValue) {
                // An account with no root category cannot log in. The same code is returned when
                // the stored root category no longer exists.
                return RetCode.ErrorAccountInvalidMyRoot;
            } else {
                Guid cateGuid = a.MyRootCategoryGuid.Value;
                CategoryRepository repoCate = new CategoryRepository(Context);
                if (!repoCate.IsCategoryExist(cateGuid)) {
                    return RetCode.ErrorAccountInvalidMyRoot;
                }

                // The root must also be among the account's favorites and grant
                // kAccountLoginRequiredPermission. Both failures report
                // ErrorAccount_MyFavoriteWithNoMyRoot.
                FavoriteCategoryV11Repository repoFav = new FavoriteCategoryV11Repository(Context);
                if (!repoFav.IsExistByCategoryGuid(accountGuid, cateGuid)) {
                    return RetCode.ErrorAccount_MyFavoriteWithNoMyRoot;
                }

                PermissionRepository repoPerm = new PermissionRepository(Context);
                RetCode retCode = repoPerm.CheckIfAccountHasPermission(accountGuid, cateGuid, kAccountLoginRequiredPermission);
                if (retCode != RetCode.True) {
                    return RetCode.ErrorAccount_MyFavoriteWithNoMyRoot;
                }
            }

            //針對一般帳號檢查: 強制更新
            if (a.ForceUpdate) {
                // ForceUpdate is tested last, so this code means every other check passed and only
                // the pending update blocks login.
                return RetCode.ErrorAccountForceUpdate;
            }

            return RetCode.True;
        }

        /// <summary>
        /// Matches the exact name among Normal accounts only, so AD accounts with the same name are
        /// ignored. SingleOrDefault throws if two Normal accounts share the name.
        /// </summary>
        public Account GetAccountByName(string acctName) {
            return Context.Set<Account>().SingleOrDefault(obj => obj.Name.Equals(acctName) && obj.HostType == AccountType.Normal);
        }

        /// <summary>
        /// AD accounts are looked up per server. With no server guid the result is null and no
        /// query runs.
        /// </summary>
        public Account GetADAccountByName(string acctName, Guid? adServGuid) {
            if (!adServGuid.HasValue) {
                return null;
            }
            return Context.Set<Account>().SingleOrDefault(obj => obj.Name.Equals(acctName) && obj.HostType == AccountType.ADServer && obj.ADServerGuid == adServGuid);
        }

        /// <summary>
        /// Find returns an entity the Context already tracks, including one added but not yet
        /// saved, before it queries the database.
        /// </summary>
        public Account GetAccountByGuid(Guid acctGuid) {
            return Set.Find(acctGuid);
        }

        /// <summary>
        /// A null guid maps to the literal "admin". A guid with no account, or an account whose
        /// DisplayName is null, yields an empty string.
        /// </summary>
        public string GetDisplayNameByGuid(Guid? acctGuid) {
            if (!acctGuid.HasValue) {
                return "admin";
            }
            var guid = acctGuid.Value;
            var ret = (from act in Set where act.Guid.Equals(guid) select act.DisplayName).SingleOrDefault();
            if (ret == null) {
                return string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Parses the stored registration string through RegInfoChooser. When no info can be built,
        /// the limit counts as exceeded, so AddAccount refuses new accounts in that state.
        /// </summary>
        public bool IsExceedAccountLimit(int accountCount) {
            DbInfoRepository repoInfo = new DbInfoRepository(Context);
            string dbinfo = repoInfo.RegDbInfoString;

            RegInfoBase info = RegInfoChooser.ConvertFromDbInfo(dbinfo);
            if (info == null) {
                return true;
            }
            return info.IsExceedAccountLimit(accountCount);
        }

        /// <summary>
        /// unlimit stays false unless the parsed registration info sets it. Without registration
        /// info the limit reported is 1.
        /// </summary>
        public long GetAccountLimit(out bool unlimit) {
            unlimit = false;
            DbInfoRepository repoInfo = new DbInfoRepository(Context);
            string dbinfo = repoInfo.RegDbInfoString;

            RegInfoBase info = RegInfoChooser.ConvertFromDbInfo(dbinfo);
            if (info != null) {
                return info.GetAccountLimit(out unlimit);
            }

            // 都取不到，代表尚未登錄過
            return 1;
        }

        /// <summary>
        /// Counts non-admin accounts through GetAllAccounts. AddAccount calls this before
        /// inserting, so the count does not include the account being added.
        /// </summary>
        public bool IsExceedAccountLimit() {
            int currentAcctCount = GetAllAccounts().Count();
            return IsExceedAccountLimit(currentAcctCount);
        }

        /// <summary>
        /// Each compiled regex is built on first use through Lazy, whose default mode builds it
        /// once even under concurrent access. Names accept letters, digits, underscore, hyphen and
        /// dot.
        /// </summary>
        private static readonly Lazy<Regex> _lazy_reg_name = new Lazy<Regex>(() => {
            // 大小寫，數字，橫線，底線，長度 1~100
            var reg = new Regex(@"^[a-zA-Z0-9_\-\.]{1,100}$",
                                RegexOptions.Compiled | RegexOptions.CultureInvariant);
            return reg;
        });

        /// <summary>
        /// The anchors make the whole trimmed string count toward the length range. For example,
        /// "abc12" (5 characters) fails and "abc123" (6) passes.
        /// </summary>
        private static readonly Lazy<Regex> _lazy_reg_pw = new Lazy<Regex>(() => {
            // 大小寫，數字，橫線，底線，長度 6~32
            var reg = new Regex(@"^[a-zA-Z0-9\\_\\-]{6,32}$",
                                RegexOptions.Compiled | RegexOptions.CultureInvariant);
            return reg;
        });

        private static readonly Lazy<Regex> _lazy_reg_email = new Lazy<Regex>(() => {
            var reg = new Regex(@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                                RegexOptions.Compiled | RegexOptions.CultureInvariant);
            return reg;
        });

        private static Regex _reg_name {
            get { return _lazy_reg_name.Value; }
        }

        private static Regex _reg_password {
            get { return _lazy_reg_pw.Value; }
        }

        private static Regex _reg_email {
            get { return _lazy_reg_email.Value; }
        }

        /// <summary>
        /// Trims before matching, so surrounding spaces are accepted. A null argument throws from
        /// Trim instead of returning false.
        /// </summary>
        public bool IsValidAccountName(string acctName) {
            var name = acctName.Trim();
            if (string.IsNullOrEmpty(name)) {
                return false;
            }
            bool ret = _reg_name.IsMatch(name);
            return ret;
        }

        /// <summary>
        /// The pattern sees the trimmed text, so "  abc123  " passes as "abc123". A null argument
        /// throws from Trim.
        /// </summary>
        public bool IsValidPassword(string acctPassword) {
            var pw = acctPassword.Trim();
            if (string.IsNullOrEmpty(acctPassword)) {
                return false;
            }
            bool ret = _reg_password.IsMatch(pw);
            return ret;
        }

        /// <summary>
        /// Matches on the trimmed address. A null argument throws from Trim.
        /// </summary>
        public bool IsValidEmail(string acctEmail) {
            var email = acctEmail.Trim();
            if (string.IsNullOrEmpty(acctEmail)) {
                return false;
            }
            bool ret = _reg_email.IsMatch(email);
            return ret;
        }

        /// <summary>
        /// Wraps the Account overload and exposes only the new guid. On any error the account stays
        /// null, so the guid stays Guid.Empty.
        /// </summary>
        public RetCode AddAccount(string acctName, string acctPW, clsUpdateAccountInfo acctInfo, out Guid acctGuid) {
            Account act;
            RetCode retCode = AddAccount(acctName, acctPW, acctInfo, out act);
            acctGuid = Guid.Empty;
            if (act != null) {
                acctGuid = act.Guid;
            }
            return retCode;
        }

        /// <summary>
        /// Overload for callers that need only the result code.
        /// </summary>
        public RetCode AddAccount(string acctName, string acctPW, clsUpdateAccountInfo acctInfo) {
            Account act = null;
            return AddAccount(acctName, acctPW, acctInfo, out act);
        }

        /// <summary>
        /// Checks for a duplicate name first, then the account limit. Only after both pass is the
        /// account built, staged, joined to the Shared group and saved in one SaveChanges. This
        /// method does not call IsValidAccountName or IsValidPassword.
        /// </summary>
        public RetCode AddAccount(string acctName, string acctPW, clsUpdateAccountInfo acctInfo, out Account account) {
            account = null;
            {
                //驗證名稱重複
                Account existed = GetAccountByName(acctName);
                if (existed != null) {
                    return RetCode.ErrorAccountExisted;
                }
            }

            //驗證名稱數量
            if (IsExceedAccountLimit()) {
                return RetCode.ErrorAccountExceedLimit;
            }

            {
                //準備
                var acct = new Account(acctName, acctPW);
                // Passing bSave as false stops UpdateAccountInfo from logging or saving. The
                // SaveChanges below commits its changes together with the insert.
                UpdateAccountInfo(acct, acctInfo, false);

                //新增至資料庫
                var context = this.Context;
                context.Set<Account>().Add(acct);

                //新增至預設群組Shared
                var grpAll = GetSharedGroup();
                // The membership row is skipped when the Shared group is missing, but the account
                // is still created.
                if (grpAll != null) {
                    var actGrp = new AccountGroupRelation();
                    actGrp.AccountGuid = acct.Guid;
                    actGrp.GroupGuid = grpAll.Guid;
                    context.Set<AccountGroupRelation>().Add(actGrp);
                }
                account = acct;

                // The log call runs before SaveChanges, so it has already happened if the save
                // throws.
                PostToSystemLog(WCCSysLogActionType.CreateAccount, acct, null);

                //儲存
                context.SaveChanges();
            }

            return RetCode.True;
        }

        /// <summary>
        /// Clears the owner and creator references that contacts and groups hold to this account,
        /// so those rows survive with null values. The removal and the cleared references commit in
        /// one SaveChanges.
        /// </summary>
        public RetCode RemoveAccount(Guid acctGuid) {
            Account act = Set.Find(acctGuid);
            if (act == null) {
                return RetCode.ErrorAccountNotFound;
            }

            //更新Contact紀錄的OwnerGuid
            var lst = Context.Set<Contact>().Where(obj => obj.OwnerGuid != null && obj.OwnerGuid == acctGuid).ToList();
            lst.ForEach(obj => { obj.OwnerGuid = null; });

            //更新ContactGroup紀錄的CreatorGuid
            var lst2 = Context.Set<AccountGroup>().Where(obj => obj.CreatorGuid != null && obj.CreatorGuid == acctGuid).ToList();
            lst2.ForEach(obj => { obj.CreatorGuid = null; });

            //刪除Account
            Set.Remove(act);

            PostToSystemLog(WCCSysLogActionType.DeleteAccount, act, null);

            //儲存異動
            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// UpdateAccountInfo with only strPassword set also writes an empty email and description,
        /// because it stores null strings as empty.
        /// </summary>
        [Obsolete("應該可以都用UpdateAccountInfo取代掉")]
        public RetCode UpdateAccountPassword(Guid acctGuid, string strPW) {
            Account acct = Set.Find(acctGuid);
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }

            acct.SetPassword(strPW, true);

            PostToSystemLog(WCCSysLogActionType.UpdateAccount, acct, null);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Writes strEmail as given, including null, then logs and saves immediately.
        /// </summary>
        [Obsolete("應該可以都用UpdateAccountInfo取代掉")]
        public RetCode UpdateAccountEmail(Guid acctGuid, string strEmail) {
            Account acct = Set.Find(acctGuid);
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }

            acct.Email = strEmail;

            PostToSystemLog(WCCSysLogActionType.UpdateAccount, acct, null);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Looks the account up by guid and delegates. bSave defaults to false, so unless the
        /// caller sets it nothing is logged or written.
        /// </summary>
        public RetCode UpdateAccountInfo(Guid acctGuid, clsUpdateAccountInfo acctInfo, bool bSave = false) {
            Account acct = Set.Find(acctGuid);
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }

            return UpdateAccountInfo(acct, acctInfo, bSave);
        }

        public RetCode UpdateAccountInfo(Account acct, clsUpdateAccountInfo acctInfo, bool bSave = false) {
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }
            if (acctInfo.strPassword != null) {
                acct.SetPassword(acctInfo.strPassword, true);
            }
            if (acctInfo.strEmail != null) {
                acct.Email = acctInfo.strEmail;
            } else {
                acct.Email = "";
            }
            if (acctInfo.strDescription != null) {
                acct.Description = acctInfo.strDescription;
            } else {
                acct.Description = "";
            }
            if (acctInfo.bEnableMyFavorite.HasValue) {
                acct.EnableFavorite = acctInfo.bEnableMyFavorite.Value;
            }
            if (acctInfo.bEnableForceUpdate.HasValue) {
                acct.ForceUpdate = acctInfo.bEnableForceUpdate.Value;
            }
            if (acctInfo.bEnableExportContacts.HasValue) {
                acct.EnableExport = acctInfo.bEnableExportContacts.Value;
            }
            if (acctInfo.bAccountDisabled.HasValue) {
                acct.IsDisabled = acctInfo.bAccountDisabled.Value;
            }

            // Only a saving call logs. Callers that pass false must call SaveChanges themselves,
            // as AddAccount does.
            if (bSave) {
                PostToSystemLog(WCCSysLogActionType.UpdateAccount, acct, null);
                Context.SaveChanges();
            }
            return RetCode.True;
        }

        /// <summary>
        /// Sets or clears the root category without checking existence, favorites or permissions.
        /// SetAccountMyRootCategory does that extra work.
        /// </summary>
        public RetCode UpdateRootCategory(Guid acctGuid, Guid? cateGuid) {
            Account acct = Set.Find(acctGuid);
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }

            acct.MyRootCategoryGuid = cateGuid;

            PostToSystemLog(WCCSysLogActionType.UpdateAccount, acct, null);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Admin status comes from the account's GetName() equalling "admin" exactly (ordinal,
        /// case-sensitive). An unknown guid is not admin.
        /// </summary>
        public bool IsAdmin(Guid acctGuid) {
            Account acct = Set.Find(acctGuid);
            if (acct == null) {
                return false;
            } else {
                return acct.GetName().Equals("admin");
            }
        }

        /// <summary>
        /// Only a Normal account named "admin" qualifies. Returns null if there is none.
        /// </summary>
        public Account GetAdmin() {
            return GetAccountByName("admin");
        }

        /// <summary>
        /// Deferred query over every group except the Shared system group.
        /// </summary>
        public IQueryable<AccountGroup> GetAllGroups() {
            var grpGuidEveryOne = WCCSystemGroupVal.SharedGuid;
            return Context.Set<AccountGroup>().Where(obj => (!obj.Guid.Equals(grpGuidEveryOne)));
        }

        /// <summary>
        /// SingleOrDefault throws if two groups share the name, and returns null when none has it.
        /// </summary>
        public AccountGroup GetGroupByName(string grpName) {
            return Context.Set<AccountGroup>().SingleOrDefault(obj => obj.GroupName.Equals(grpName));
        }

        public AccountGroup GetGroupByGuid(Guid grpGuid) {
            return Context.Set<AccountGroup>().Find(grpGuid);
        }

        /// <summary>
        /// The Shared group is the row whose guid is WCCSystemGroupVal.SharedGuid. Returns null if
        /// that row is missing.
        /// </summary>
        public AccountGroup GetSharedGroup() {
            var groupGuid = WCCSystemGroupVal.SharedGuid;
            return GetGroupByGuid(groupGuid);
        }

        /// <summary>
        /// Object.Equals boxes both Guids and compares them by value.
        /// </summary>
        public bool IsSharedGroup(Guid groupGuid) {
            return Object.Equals(groupGuid, WCCSystemGroupVal.SharedGuid);
        }

        /// <summary>
        /// Creates the named group if it does not exist, then adds the membership only if it is
        /// absent, so repeating a call adds nothing. With save false, both inserts stay staged for
        /// a later SaveChanges.
        /// </summary>
        public RetCode AddAccountIntoGroupByName(Guid accountGuid, string grpName, bool save = true) {
            var grp = GetGroupByName(grpName);
            if (grp == null) {
                grp = new AccountGroup();
                grp.GroupName = grpName;

                Context.Set<AccountGroup>().Add(grp);

                PostToSystemLog(WCCSysLogActionType.CreateAccountGroup, null, grp);
            }

            // 一個帳號在一個GROUP的關聯值只能有一個
            var actGrp = Context.Set<AccountGroupRelation>().SingleOrDefault(obj => obj.AccountGuid.Equals(accountGuid) && obj.GroupGuid.Equals(grp.Guid));
            if (actGrp == null) {
                actGrp = new AccountGroupRelation();
                actGrp.AccountGuid = accountGuid;
                actGrp.GroupGuid = grp.Guid;
                Context.Set<AccountGroupRelation>().Add(actGrp);

                // Find also searches entities the Context tracks, so a group added above but not
                // yet saved can be found here for the log.
                PostToSystemLog(WCCSysLogActionType.AddAccountIntoGroup, GetAccountByGuid(accountGuid), GetGroupByGuid(grp.Guid));
            }

            if (save) {
                Context.SaveChanges();
            }

            return RetCode.True;
        }

        /// <summary>
        /// On a name clash, the existing group's guid is returned through grpGuid along with
        /// ErrorGroupExisted.
        /// </summary>
        public RetCode AddGroup(string grpName, string description, out Guid grpGuid) {
            grpGuid = Guid.Empty;

            var grp = GetGroupByName(grpName);
            if (grp != null) {
                grpGuid = grp.Guid;
                return RetCode.ErrorGroupExisted;
            }

            grp = new AccountGroup();
            grpGuid = grp.Guid;
            grp.GroupName = grpName;
            grp.Description = description;

            Context.Set<AccountGroup>().Add(grp);

            PostToSystemLog(WCCSysLogActionType.CreateAccountGroup, null, grp);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Convenience overload that discards the new guid.
        /// </summary>
        public RetCode AddGroup(string grpName, string description = null) {
            Guid groupGuid;
            return AddGroup(grpName, description, out groupGuid);
        }

        /// <summary>
        /// System groups are refused. Any other group is removed, logged and saved in one
        /// SaveChanges.
        /// </summary>
        public RetCode RemoveGroup(Guid grpGuid) {
            var grp = Context.Set<AccountGroup>().Find(grpGuid);
            if (grp == null) {
                return RetCode.ErrorGroupNotFound;
            }

            if (grp.GroupType == AccountGroupType.System) {
                return RetCode.ErrorGroupSystemUsed;
            }

            Context.Set<AccountGroup>().Remove(grp);

            PostToSystemLog(WCCSysLogActionType.DeleteAccountGroup, null, grp);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Renaming a group to its own current name passes the clash check, because the match has
        /// the same guid. The description is always overwritten and becomes null when omitted.
        /// </summary>
        public RetCode UpdateGroup(Guid grpGuid, string strGrpName, string description = null) {
            var grp = Context.Set<AccountGroup>().Find(grpGuid);
            if (grp == null) {
                return RetCode.ErrorGroupNotFound;
            }

            if (grp.GroupType == AccountGroupType.System) {
                return RetCode.ErrorGroupSystemUsed;
            }

            var existed = GetGroupByName(strGrpName);
            if (existed != null && !existed.Guid.Equals(grpGuid)) {
                return RetCode.ErrorGroupExisted;
            }

            grp.GroupName = strGrpName;
            grp.Description = description;

            PostToSystemLog(WCCSysLogActionType.UpdateAccountGroup, null, grp);

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// acctAdm must be the admin's guid. The pair is inserted only if no relation exists;
        /// otherwise the method returns ErrorAccountExisted.
        /// </summary>
        public RetCode AddAccountIntoGroup(Guid acctAdm, Guid acctGuid, Guid grpGuid) {
            //檢查是否為admin
            if (!IsAdmin(acctAdm)) {
                return RetCode.ErrorWrongAdmin;
            }
            //檢查群組/帳號關聯是否存在
            var actGrp = Context.Set<AccountGroupRelation>().SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.GroupGuid.Equals(grpGuid));
            if (actGrp != null) {
                return RetCode.ErrorAccountExisted;
            }
            //產生群組/帳號關聯
            var grpact = new AccountGroupRelation();
            grpact.AccountGuid = acctGuid;
            grpact.GroupGuid = grpGuid;

            // The log call runs before the relation is staged and saved.
            PostToSystemLog(WCCSysLogActionType.AddAccountIntoGroup, GetAccountByGuid(acctGuid), GetGroupByGuid(grpGuid));

            //儲存
            Context.Set<AccountGroupRelation>().Add(grpact);
            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Checks run in the order admin, Shared group, relation existence, then self-removal, and
        /// the first failure decides the code. So a missing relation reports ErrorAccountNotInGroup
        /// before the self check runs.
        /// </summary>
        public RetCode RemoveAccountFromGroup(Guid acctAdm, Guid acctGuid, Guid grpGuid) {
            //檢查是否為admin
            if (!IsAdmin(acctAdm)) {
                return RetCode.ErrorWrongAdmin;
            }
            //檢查是否為預設群組
            if (IsSharedGroup(grpGuid)) {
                return RetCode.ErrorGroupSystemUsed;
            }
            //檢查群組/帳號關聯是否存在
            var actGrp = Context.Set<AccountGroupRelation>().SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.GroupGuid.Equals(grpGuid));
            if (actGrp == null) {
                return RetCode.ErrorAccountNotInGroup;
            }
            //不可將admin從admin群組移除
            if (acctAdm.Equals(acctGuid)) {
                // The code refuses any request where acctAdm equals acctGuid, whatever the group.
                return RetCode.ErrorInvalidParameter;
            }
            //刪除關聯
            Context.Set<AccountGroupRelation>().Remove(actGrp);

            PostToSystemLog(WCCSysLogActionType.RemoveAccountFromGroup, GetAccountByGuid(acctGuid), GetGroupByGuid(grpGuid));

            Context.SaveChanges();
            return RetCode.True;
        }

        /// <summary>
        /// Any covers every account type, AD included, unlike GetAccountByName.
        /// </summary>
        public bool IsAccountExist(Guid acctGuid) {
            var existed = Context.Set<Account>().Any(obj => obj.Guid.Equals(acctGuid));
            return existed;
        }

        /// <summary>
        /// True only when the category is in the account's favorites and grants CardWrite, the same
        /// pair VerifyAccount requires of the root.
        /// </summary>
        public bool IsCateHasPermAndInFavorite(Guid acctGuid, Guid cateGuid) {
            using (var repoPerm = new PermissionRepository(Context)) {
                using (var repoFav = new FavoriteCategoryV11Repository(Context)) {
                    if (repoFav.IsExistByCategoryGuid(acctGuid, cateGuid) && repoPerm.CheckIfAccountHasPermission(acctGuid, cateGuid, WCCPermissionType.CardWrite) == RetCode.True) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the accounts that fail a check, not the healthy ones. Each account stops at its
        /// first failure, in the order: disabled, no root, root not valid, root not in favorites,
        /// no CardWrite on root. The lambda runs inside ToList, while both repositories are still
        /// undisposed.
        /// </summary>
        public List<Account> FilterAbnormalAccount(List<Account> lstAcct) {
            List<Account> lstRet = new List<Account>();
            using (var repoFav = new FavoriteCategoryV11Repository(Context)) {
                using (var repoPerm = new PermissionRepository(Context)) {
                    lstRet = lstAcct.Where(ac => {
                        // 帳號本身是否為Disable
                        if (ac.IsDisabled == true) {
                            return true;
                        }

                        // 根目錄沒有指定?
                        if (ac.MyRootCategoryGuid == null) {
                            return true;
                        }

                        // 根目錄失效
                        if (GetValidCategory(ac.MyRootCategoryGuid.Value) == null) {
                            return true;
                        }

                        // 不在收藏中
                        if (repoFav.IsExistByCategoryGuid(ac.Guid, ac.MyRootCategoryGuid.Value) == false) {
                            return true;
                        }

                        // 沒有CardWrite的權限
                        if (repoPerm.CheckIfAccountHasPermission(ac.Guid, ac.MyRootCategoryGuid.Value, WCCPermissionType.CardWrite) != RetCode.True) {
                            return true;
                        }

                        return false;

                    }).ToList();
                }
            }
            return lstRet;
        }

        /// <summary>
        /// Admin is never abnormal, and a guid with no account is abnormal. Any other account goes
        /// alone through FilterAbnormalAccount, and any result marks it abnormal.
        /// </summary>
        public bool IsAccountAbnormal(Guid acctGuid) {
            // admin 不做檢查
            if (IsAdmin(acctGuid) == true)
                return false;

            Account acct = GetAccountByGuid(acctGuid);
            // 帳號不存在
            if (acct == null) {
                return true;
            }

            var lstAcct = new List<Account>();
            lstAcct.Add(acct);
            if (FilterAbnormalAccount(lstAcct).Count() > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls GetByGuid with checkValid true. A null result means the category is missing or
        /// fails that validity check.
        /// </summary>
        private ContactCategory GetValidCategory(Guid cateGuid) {
            using (var repoCate = new CategoryRepository(Context)) {
                bool checkValid = true;
                return repoCate.GetByGuid(cateGuid, checkValid);
            }
        }

        /// <summary>
        /// Reads the FavoriteEnabled bit of AccountPermission, not the EnableFavorite field that
        /// UpdateAccountInfo writes. A missing account yields false.
        /// </summary>
        public bool IsFavoriteEnabled(Guid accountGuid) {
            var existed = Context.Set<Account>()
                .Any(obj => obj.Guid.Equals(accountGuid) && obj.AccountPermission.HasFlag(AccountPermissionEnum.FavoriteEnabled));
            return existed;
        }

        /// <summary>
        /// Serializes the account's direct and group-derived permissions into text and hashes it,
        /// so the hash changes whenever any of those rows changes. Each row contributes its
        /// category guid as 32 hex digits without hyphens, followed by the permission as a decimal
        /// integer. Direct rows come before group rows, and each list is sorted by category guid so
        /// the same data always hashes alike. An account with no rows hashes an empty stream.
        /// </summary>
        public string ComputePermissionHashCode(Guid accountGuid) {
            var retValue = string.Empty;

            var lstAuthority =
                Context.Set<WCCAccountPermission>()
                       .Where(actPerm => actPerm.AccountGuid.Equals(accountGuid))
                       .OrderBy(actPerm => actPerm.CategoryGuid)
                       .Select(actPerm => new {
                           Guid = actPerm.CategoryGuid,
                           Permission = actPerm.Permission
                       })
                       .ToList();

            // SelectMany plus the Where forms an inner join between the account's group relations
            // and those groups' permissions. A category granted through two groups therefore
            // appears twice.
            var lstAuthorityFromGroup =
                Context.Set<AccountGroupRelation>()
                       .SelectMany(actGrp => Context.Set<WCCGroupPermission>(),
                                   (actGrp, grpPerm) => new {
                                       actGrp = actGrp,
                                       grpPerm = grpPerm
                                   })
                       .Where(h => h.grpPerm.GroupGuid.Equals(h.actGrp.GroupGuid) &&
                                   h.actGrp.AccountGuid.Equals(accountGuid))
                       .OrderBy(h => h.grpPerm.CategoryGuid)
                       .Select(h => new {
                           Guid = h.grpPerm.CategoryGuid,
                           Permission = h.grpPerm.Permission
                       })
                       .ToList();

            // StreamWriter(Stream) writes UTF-8 without a byte-order mark. Flush moves buffered
            // text into the MemoryStream, and the rewind lets HashFromStream read from the first
            // byte. Without Flush, the hash would cover a partial or empty stream.
            using (MemoryStream msRet = new MemoryStream()) {
                using (StreamWriter sw = new StreamWriter(msRet)) {
                    foreach (var authority in lstAuthority) {
                        sw.Write(authority.Guid.ToString("N"));
                        sw.Write((int)authority.Permission);
                    }

                    foreach (var authority in lstAuthorityFromGroup) {
                        sw.Write(authority.Guid.ToString("N"));
                        sw.Write((int)authority.Permission);
                    }

                    sw.Flush();
                    msRet.Position = 0;

                    var hashMaker = new HashMaker(HashMaker.HashMethod.xxHash_64);
                    retValue = hashMaker.HashFromStream(msRet);

                    // Close also closes msRet, so the enclosing using blocks then dispose objects
                    // that are already closed.
                    sw.Close();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Hashes the account's favorite timestamp, then each favorite category from
        /// GetAllWithPermission as guid, contact modification time and MD5, sorted by category
        /// guid. The account is expected to exist, because its timestamp is read directly.
        /// </summary>
        public string ComputeFavoriteHashCode(Guid accountGuid) {
            var retValue = string.Empty;

            var repoFav = new FavoriteCategoryV11Repository(Context);
            var lstFavorite =
                repoFav.GetAllWithPermission(accountGuid)
                       .OrderBy(fav => fav.CategoryGuid)
                       .Select(fav => new {
                           Guid = fav.CategoryGuid,
                           DateTime = fav.Category.ContactModifiedTimeUTC,
                           MD5 = fav.Category.MD5
                       })
                       .ToList();

            // A second repository on the same Context, so its Find sees the same tracked entities
            // as this instance.
            var repoAct = new AccountRepository(Context);
            var account = repoAct.GetAccountByGuid(accountGuid);
            var favoriteTime = account.FavoriteLastModifiedTimeUTC;

            using (MemoryStream msRet = new MemoryStream()) {
                using (StreamWriter sw = new StreamWriter(msRet)) {
                    //FavoriteLastModifiedTimeUTC
                    sw.Write(favoriteTime.ToFileTimeUtc());

                    foreach (var favorite in lstFavorite) {
                        sw.Write(favorite.Guid.ToString("N"));
                        // ToFileTimeUtc gives the count of 100-nanosecond intervals since 1601,
                        // written as decimal text.
                        sw.Write(favorite.DateTime.ToFileTimeUtc());
                        sw.Write(favorite.MD5);
                    }

                    sw.Flush();
                    msRet.Position = 0;

                    var hashMaker = new HashMaker(HashMaker.HashMethod.xxHash_64);
                    retValue = hashMaker.HashFromStream(msRet);

                    sw.Close();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Uses the same scheme as ComputeFavoriteHashCode without the leading account timestamp.
        /// Usual categories are read straight from their table, with no permission filter.
        /// </summary>
        public string ComputeUsualCategoryHashCode(Guid accountGuid) {
            var retValue = string.Empty;

            var lstUsualCategory =
                Context.Set<UsualCategory>()
                       .Where(usCate => usCate.AccountGuid.Equals(accountGuid))
                       .OrderBy(usCate => usCate.CategoryGuid)
                       .Select(usCate => new {
                           Guid = usCate.CategoryGuid,
                           DateTime = usCate.Category.ContactModifiedTimeUTC,
                           MD5 = usCate.Category.MD5
                       })
                       .ToList();

            using (MemoryStream msRet = new MemoryStream()) {
                using (StreamWriter sw = new StreamWriter(msRet)) {
                    foreach (var usCate in lstUsualCategory) {
                        sw.Write(usCate.Guid.ToString("N"));
                        sw.Write(usCate.DateTime.ToFileTimeUtc());
                        sw.Write(usCate.MD5);
                    }

                    sw.Flush();
                    msRet.Position = 0;

                    var hashMaker = new HashMaker(HashMaker.HashMethod.xxHash_64);
                    retValue = hashMaker.HashFromStream(msRet);

                    sw.Close();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Builds an event for a successful action and passes it to OnAddSystemLog. Account actions
        /// and membership changes target the account; group create, delete and update target the
        /// group. Each case dereferences the object its description needs, so callers must pass
        /// that object non-null. Types outside the switch are posted with only ActionType and
        /// ActionResult set.
        /// </summary>
        private void PostToSystemLog(WCCSysLogActionType type, Account acct, AccountGroup grp) {
            var args = new PostActionEventArgs(Context) {
                ActionType = type,
                ActionResult = true
            };
            switch (type) {
                case WCCSysLogActionType.CreateAccount: {
                        // 說明: 建立帳號:%s
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_AddAccount, acct.GetName());
                    }
                    break;
                case WCCSysLogActionType.DeleteAccount: {
                        // 說明: 刪除帳號:%s
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_DeleteAccount, acct.GetName());
                    }
                    break;
                case WCCSysLogActionType.AddAccountIntoGroup: {
                        // 說明: 將帳號:%s 加入 群組:%s
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        // Membership entries need both objects, because the description names the
                        // account and the group.
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_AddAccountIntoGroup, acct.GetName(), grp.GroupName);
                    }
                    break;
                case WCCSysLogActionType.CreateAccountGroup: {
                        // 說明: 加入群組:%s
                        args.TargetGuid = grp.Guid;
                        args.TargetType = WCCSysLogTargetType.AccountGroup;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_AddGroup, grp.GroupName);
                    }
                    break;
                case WCCSysLogActionType.RemoveAccountFromGroup: {
                        // 說明: 將帳號:%s 從 群組:%s 中移除
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_RemoveAccountFromGroup, acct.GetName(), grp.GroupName);

                    }
                    break;
                case WCCSysLogActionType.DeleteAccountGroup: {
                        // 說明: 刪除群組:%s
                        args.TargetGuid = grp.Guid;
                        args.TargetType = WCCSysLogTargetType.AccountGroup;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_DeleteGroup, grp.GroupName);
                    }
                    break;
                case WCCSysLogActionType.UpdateAccount: {
                        // 說明: 修改帳號:%s
                        args.TargetGuid = acct.Guid;
                        args.TargetType = WCCSysLogTargetType.Account;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_UpdateAccount, acct.GetName());
                    }
                    break;
                case WCCSysLogActionType.UpdateAccountGroup: {
                        // 說明: 修改群組:%s
                        args.TargetGuid = grp.Guid;
                        args.TargetType = WCCSysLogTargetType.AccountGroup;
                        args.Description = string.Format(WCResources.Resource.IDS_SystemLog_Description_UpdateGroup, grp.GroupName);
                    }
                    break;
            }
            OnAddSystemLog(args);
        }

        /// <summary>
        /// Inverse of IsAccountAbnormal, so a missing account is invalid and admin is always valid.
        /// </summary>
        public bool IsValidAccountByGuid(Guid accountGuid) {
            var abnormal = IsAccountAbnormal(accountGuid);
            if (abnormal) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the same Normal-only query as GetAccountByName, but returns Guid.Empty instead of
        /// null when nothing matches.
        /// </summary>
        public Guid GetAccountGuid(string name)
        {
            var acct = Context.Set<Account>().SingleOrDefault(obj => obj.Name.Equals(name) && obj.HostType == AccountType.Normal);
            if (acct == null)
            {
                return Guid.Empty;
            }
            return acct.Guid;
        }

        #region AccountJsonField

        /// <summary>
        /// Returns null for an unknown account. Otherwise returns whatever
        /// WCAccountJsonField.DeserializedFrom builds from the stored Json text.
        /// </summary>
        public WCAccountJsonField GetAccountJsonField(Guid accountGuid)
        {
            var acct = GetAccountByGuid(accountGuid);
            if (acct == null)
            {
                return null;
            }
            var jsonField = WCAccountJsonField.DeserializedFrom(acct.Json);
            return jsonField;
        }

        /// <summary>
        /// Stages the serialized field on the tracked account without saving or logging, so the
        /// caller must call SaveChanges. A null field is stored as the serialization of
        /// WCAccountJsonField.Empty.
        /// </summary>
        public RetCode UpdateAccountJsonField(Guid accountGuid, WCAccountJsonField jsonField)
        {
            var acct = GetAccountByGuid(accountGuid);
            if (acct == null)
            {
                return RetCode.ErrorAccountNotFound;
            }

            if (jsonField == null)
            {
                jsonField = WCAccountJsonField.Empty;
            }

            var json = jsonField.SerializedTo();

            acct.Json = json;

            return RetCode.True;
        }

        #endregion

        /// <summary>
        /// Moves an account's root category and updates permissions and favorites to match. It
        /// optionally strips permissions on the old root subtree, then grants CategoryManage on the
        /// new root and each descendant, and saves. It then adds those categories to favorites and
        /// drops favorite and usual entries for old categories that fail the CardRead check.
        /// Example: old root A with child B, new root C with child D; permissions on A and B are
        /// removed, and C and D get CategoryManage and become favorites.
        /// </summary>
        public RetCode SetAccountMyRootCategory(Guid accountGuid, Guid categoryGuid, bool removeOldPermission = true) {
            var repoCate = new CategoryRepository(Context);
            var acct = GetAccountByGuid(accountGuid);
            if (acct == null) {
                return RetCode.ErrorAccountNotFound;
            }

            var contactCategory = repoCate.GetByGuid(categoryGuid);
            // A soft-deleted category is refused the same way as a missing one.
            if (contactCategory == null || contactCategory.IsDeleted) {
                return RetCode.ErrorCategoryNotFound;
            }

            var oldCateGuid = acct.MyRootCategoryGuid;

            var repoPerm = new PermissionRepository(Context);
            var chkCateList = new List<Guid>();
            // chkCateList stays empty when removeOldPermission is false or there was no old root.
            // That also makes the cleanup loop at the end do nothing.
            if (removeOldPermission && oldCateGuid.HasValue) {
                var oldCategory = repoCate.GetByGuid(oldCateGuid.Value);
                var lstdescendant = repoCate.GetDescendants(oldCategory).Select(obj => obj.Guid).ToList();

                chkCateList.Add(oldCateGuid.Value);
                lstdescendant.ForEach(g => chkCateList.Add(g));

                foreach (var cateGuid in chkCateList) {
                    repoPerm.RemoveAccountPermissionOfCategory(accountGuid, cateGuid, bSaveChange: false);
                }
            }

            // The admin account found here supplies the first guid for every SetAccountPermission
            // call below.
            var admin = GetAdmin();
            var repoFav = new FavoriteCategoryV11Repository(Context);
            acct.MyRootCategoryGuid = contactCategory.Guid;
            var lstdescendants = repoCate.GetDescendants(contactCategory).Select(obj => obj.Guid).ToList();
            // The root goes first, so it is granted and favorited before its descendants.
            lstdescendants.Insert(0, contactCategory.Guid);
            foreach (var cateGuid in lstdescendants) {
                repoPerm.SetAccountPermission(admin.Guid, accountGuid, cateGuid, WCCPermissionType.CategoryManage, bSaveChange: false);
            }

            // Commits the removals and grants before the favorites are created and the CardRead
            // checks run. The final SaveChanges commits the rest.
            Context.SaveChanges();

            foreach (var cateGuid in lstdescendants) {
                // The created favorite guid is discarded, and save false leaves each insert staged
                // for the final SaveChanges.
                repoFav.Create(accountGuid, cateGuid, out Guid _, save: false);
            }

            // 移除原本在UsualCategory及Favorite中，但已無讀取權限的分類
            var repoUsual = new UsualCategoryRepository(Context);
            foreach (var cateGuid in chkCateList) {
                // Only old categories that fail the CardRead check lose their favorite and usual
                // entries; readable ones keep them.
                var retCode = repoPerm.CheckIfAccountHasPermission(accountGuid, cateGuid, WCCPermissionType.CardRead);
                if (retCode != RetCode.True) {
                    repoFav.DeleteByPublicCategoryGuid(accountGuid, cateGuid, save: false);
                    repoUsual.DeleteByPublicCategoryGuid(accountGuid, cateGuid, save: false);
                }
            }

            Context.SaveChanges();
            return RetCode.True;
        }
    }
}
