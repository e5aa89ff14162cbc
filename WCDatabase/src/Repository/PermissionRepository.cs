/*
 * Reads and writes per-category permission rows for accounts and account groups through one shared
 * DbContext, and works out an account's effective permission and the categories it can see. An
 * admin account short-circuits to full access. Otherwise an account's own row for a category
 * overrides its groups, and without such a row the permissions of all its groups for that category
 * are OR'd together. Each setter or remover upserts or deletes a row, posts a system log entry
 * through PostToSystemLog, can strip favorite and usual category entries from accounts left with
 * no permission, and stamps the permission last-modified time. No method here calls SaveChanges
 * directly, so the caller persists the context.
 */
using LinqKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalreRix;
using WCDatabase.Models;
using WCUtilSDK;

namespace WCDatabase.Repository
{   
    /// <summary>
    /// Repository over account permission rows. Group permission, account-group relation,
    /// contact-category and category tables are reached directly through Context.Set.
    /// </summary>
    public class PermissionRepository : Repository<WCDatabase.Models.WCCAccountPermission>
    {
        // CategoryRepository
        private CategoryRepository repoCate;

        // AccountsRepository
        private AccountRepository repoAcct;

        /// <summary>
        /// Both helper repositories are built on the same context, so their lookups and any changes
        /// they track belong to the same unit of work as this repository's changes.
        /// </summary>
        public PermissionRepository(System.Data.Entity.DbContext context) : base(context)
        {
            repoCate = new CategoryRepository(context);
            repoAcct = new AccountRepository(context);
        }

        // UpdateLastModifiedTimeUTC
        private void UpdateLastModifiedTimeUTC()
        {
            // A fresh DbInfoRepository over the shared context is created on each call, and the
            // current UTC time is assigned as the permission change stamp.
            DbInfoRepository repoInfo = new DbInfoRepository(Context);
            repoInfo.LastModifiedTimeUTC_Permission = DateTime.UtcNow;
        }

        #region "Remove Fav and Usual Category Permission"
        /// <summary>
        /// Runs the per-account favorite check for every member of the group. Members who still
        /// reach the category through their own row, another group or admin status keep their
        /// favorites.
        /// </summary>
        private void CheckAndRemoveFavCateOfAccountsInGroup(Guid grpGuid, Guid cateGuid, bool bSaveChange = true)
        {

            // 檢查有沒有設定群組記住的類別 (如果沒設定就要連同記住類別一起移除)
            // 此類別裡的群組都要設定過，不然群組成員只要是admin就會顯示所有記住類別
            List<Models.Account> accts = repoAcct.GetAllAccountsByGroup(grpGuid, false).ToList();
            foreach (Models.Account acct in accts)
            {
                CheckAndRemoveFavCateOfAccount(acct.Guid, cateGuid, bSaveChange);
            }
        }
        /// <summary>
        /// Same walk over group members as the favorite variant, but clearing usual category
        /// entries instead.
        /// </summary>
        private void CheckAndRemoveUsualCateOfAccountsInGroup(Guid grpGuid, Guid cateGuid, bool bSaveChange = true)
        {
            // 檢查有沒有設定群組記住的類別 (如果沒設定就要連同記住類別一起移除)
            // 此類別裡的群組都要設定過，不然群組成員只要是admin就會顯示所有記住類別
            List<Models.Account> accts = repoAcct.GetAllAccountsByGroup(grpGuid, false).ToList();
            foreach (Models.Account acct in accts)
            {
                CheckAndRemoveUsualCateOfAccount(acct.Guid, cateGuid, bSaveChange);
            }
        }
        /// <summary>
        /// Favorites are checked first and usual categories second; the two checks are independent
        /// and share the same bSaveChange value.
        /// </summary>
        private void CheckAndRemoveFavAndUsualCateOfAccountsInGroup(Guid grpGuid, Guid cateGuid, bool bSaveChange = true)
        {
            CheckAndRemoveFavCateOfAccountsInGroup(grpGuid, cateGuid, bSaveChange);
            CheckAndRemoveUsualCateOfAccountsInGroup(grpGuid, cateGuid, bSaveChange);
        }
        private void CheckAndRemoveFavCateOfAccount(Guid acctGuid, Guid cateGuid, bool bSaveChange = true)
        {
            // The effective permission comes from GetAccountPermission: All for admins, else the
            // account's own row, else the OR of its groups. Only an exact None triggers removal,
            // so any bit at all keeps the favorite.
            WCCPermissionType perm = GetAccountPermission(acctGuid, cateGuid);

            if (perm != WCCPermissionType.None) return;

            // 拿掉本類別本帳號的星星
            using (FavoriteCategoryV11Repository repoFav = new FavoriteCategoryV11Repository(Context))
            {
                // bSaveChange is forwarded so the deletion can stay pending until the caller
                // saves.
                repoFav.DeleteByPublicCategoryGuid(acctGuid, cateGuid, bSaveChange);
            }
        }
        private void CheckAndRemoveUsualCateOfAccount(Guid acctGuid, Guid cateGuid, bool bSaveChange = true)
        {
            // 若本帳號Admin本來就看的到此類別，則跳過
            WCCPermissionType perm = GetAccountPermission(acctGuid, cateGuid);

            // Same rule as the favorite check: only an effective None removes the usual category
            // entry for this account.
            if (perm != WCCPermissionType.None) return;

            // 拿掉本類別的記住類別
            using (UsualCategoryRepository repoUsul = new UsualCategoryRepository(Context))
            {
                repoUsul.DeleteByPublicCategoryGuid(acctGuid, cateGuid, bSaveChange);
            }
        }
        /// <summary>
        /// Single-account form used by the account setters and removers; it runs both checks in the
        /// same order as the group form.
        /// </summary>
        private void CheckAndRemoveFavAndUsualCateOfAccount(Guid acctGuid, Guid cateGuid, bool bSaveChange = true)
        {
            CheckAndRemoveFavCateOfAccount(acctGuid, cateGuid, bSaveChange);
            CheckAndRemoveUsualCateOfAccount(acctGuid, cateGuid, bSaveChange);
        }
        #endregion

        #region "Group Permission"
        /// <summary>
        /// Upserts one group's permission on one category. acctAdm is the acting account, not the
        /// target, and a non-admin gets ErrorWrongAdmin before anything is read or changed.
        /// </summary>
        public RetCode SetGroupPermission(Guid acctAdm, Guid grpGuid, Guid cateGuid, WCCPermissionType inPerm, bool bSaveChange = true, bool bChkNRmvFavNUsulCates = true)
        {
            // 檢查是不是管理者
            if (!repoAcct.IsAdmin(acctAdm)) return RetCode.ErrorWrongAdmin;

            // 撈出群組類別
            Models.WCCGroupPermission groupPerm = Context.Set<Models.WCCGroupPermission>()
                .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid));

            // 決定Add或Modify
            if (groupPerm != null)
            {
                // The stored value is replaced, not merged: setting B over an existing A leaves
                // only B.
                groupPerm.Permission = inPerm;
            }
            else
            {
                groupPerm = new Models.WCCGroupPermission();
                groupPerm.GroupGuid = grpGuid;
                groupPerm.CategoryGuid = cateGuid;
                groupPerm.Permission = inPerm;
                // A new row is added only when the lookup found none. This keeps at most one row
                // per group and category pair, which every SingleOrDefault lookup in this class
                // relies on.
                Context.Set<Models.WCCGroupPermission>().Add(groupPerm);
            }

            // The group and category entities fetched here supply the names for the log
            // description, and the entry is queued before the favorite cleanup.
            PostToSystemLog(WCCSysLogActionType.SetGroupPermission, null, 
                repoAcct.GetGroupByGuid(grpGuid), repoCate.GetByGuid(cateGuid), null);

            if (bChkNRmvFavNUsulCates)
            {
                // false is passed so the favorite and usual deletions stay pending and are saved
                // together with the permission change.
                CheckAndRemoveFavAndUsualCateOfAccountsInGroup(grpGuid, cateGuid, false);
            }

            if (bSaveChange)
            {
                // bSaveChange only decides whether the timestamp is stamped, so a caller setting
                // many rows can pass false and stamp once at the end.
                UpdateLastModifiedTimeUTC();
            }

            return RetCode.True;
        }
        /// <summary>
        /// Returns the stored value, or None when there is no row. An explicit None row and a
        /// missing row therefore look the same; the out overload tells them apart.
        /// </summary>
        public WCCPermissionType GetGroupPermission(Guid grpGuid, Guid cateGuid)
        {
            Models.WCCGroupPermission groupPerm = Context.Set<Models.WCCGroupPermission>()
                .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (groupPerm != null)
            {
                return groupPerm.Permission;
            }

            return WCCPermissionType.None;
        }
        /// <summary>
        /// detail.bNoValue becomes true only when no row exists. bOnlyFromGroup stays false in
        /// every path of this overload.
        /// </summary>
        public WCCPermissionType GetGroupPermission(Guid grpGuid, Guid cateGuid, out clsPermissionDetail detail)
        {
            detail = new clsPermissionDetail();
            detail.bNoValue = false;
            detail.bOnlyFromGroup = false;

            WCCPermissionType perm = WCCPermissionType.None;

            Models.WCCGroupPermission groupPerm = Context.Set<Models.WCCGroupPermission>()
                .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (groupPerm == null)
            {
                detail.bNoValue = true;
            }
            else
            {
                perm = groupPerm.Permission;
            }

            return perm;
        }
        #endregion

        #region "Account Permission"
        /// <summary>
        /// Same flow as SetGroupPermission but for one account. Once the row exists, it alone
        /// decides the account's permission for the category in GetAccountPermission, whatever its
        /// groups grant.
        /// </summary>
        public RetCode SetAccountPermission(Guid acctAdm, Guid acctGuid, Guid cateGuid, WCCPermissionType inPerm, bool bSaveChange = true, bool bChkNRmvFavNUsulCates = true)
        {
            bool bIsAdmin = false;
            if (repoAcct.IsAdmin(acctAdm)) bIsAdmin = true;

            // A non-admin caller gets ErrorWrongAdmin before any row is read or changed.
            if (!bIsAdmin) return RetCode.ErrorWrongAdmin;

            // 撈出帳號類別
            Models.WCCAccountPermission actPerm = Context.Set<Models.WCCAccountPermission>()
                .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            // 決定Add或Modify
            if (actPerm != null)
            {
                // Replaces the whole stored value; an account row holding A that is set to B ends
                // with only B.
                actPerm.Permission = inPerm;
            }
            else
            {
                actPerm = new Models.WCCAccountPermission();
                actPerm.AccountGuid = acctGuid;
                actPerm.CategoryGuid = cateGuid;
                actPerm.Permission = inPerm;
                Context.Set<Models.WCCAccountPermission>().Add(actPerm);
            }

            PostToSystemLog(WCCSysLogActionType.SetAccountPermission, repoAcct.GetAccountByGuid(acctGuid), 
                null, repoCate.GetByGuid(cateGuid), null);

            if (bChkNRmvFavNUsulCates)
            {
                // The cleanup targets just this account, with false so its deletions stay pending
                // like the permission change.
                CheckAndRemoveFavAndUsualCateOfAccount(acctGuid, cateGuid, false);
            }

            if (bSaveChange)
            {
                UpdateLastModifiedTimeUTC();
            }

            return RetCode.True;
        }
        /// <summary>
        /// The bit test runs inside the query: (Permission &amp; inPerm) == inPerm holds only when
        /// every requested bit is set. For example, a row with A|B passes for A and fails for A|C.
        /// A missing row gives False.
        /// </summary>
        public RetCode CheckIfGroupHasPermission(Guid grpGuid, Guid cateGuid, WCCPermissionType inPerm)
        {
            Models.WCCGroupPermission groupPerm = Context.Set<Models.WCCGroupPermission>()
               .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid) && ((obj.Permission & inPerm) == inPerm));

            if (groupPerm != null)
            {
                return RetCode.True;
            }

            return RetCode.False;
        }
        /// <summary>
        /// Resolves in three tiers: admin gives True, an own row decides alone, otherwise the group
        /// rows are checked.
        /// </summary>
        public RetCode CheckIfAccountHasPermission(Guid acctGuid, Guid cateGuid, WCCPermissionType inPerm)
        {
            // 修正取得人員具有檢視或編輯此群組權限的檢查
            if (repoAcct.IsAdmin(acctGuid)) return RetCode.True;

            // If an own row exists, group rows are ignored. With an own row of A and a group of
            // A|B, asking for B returns False.
            Models.WCCAccountPermission acctPerm = Context.Set<Models.WCCAccountPermission>()
               .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (acctPerm != null)
            {
                if ((acctPerm.Permission & inPerm) == inPerm)
                {
                    return RetCode.True;
                }
                else return RetCode.False;
            }

            // SelectMany over relations and group permissions, filtered on matching GroupGuid,
            // acts as a join. Any is true only when a single group row holds every requested bit
            // by itself. With A in one group, B in another and a request for A|B, the result is
            // False, while GetAccountPermission would report A|B.
            var agr = Context.Set<Models.AccountGroupRelation>().SelectMany(
                rel => Context.Set<Models.WCCGroupPermission>(),
                (rel, gp) => new { a = rel, gp = gp }
                )
                    .Where(h => h.a.AccountGuid.Equals(acctGuid) && h.gp.GroupGuid.Equals(h.a.GroupGuid) 
                    && h.gp.CategoryGuid.Equals(cateGuid))
                    .Select(h => h.gp.Permission)
                    .Any(gpp => (gpp & inPerm) == inPerm);

            if (!agr)
                return RetCode.False;

            return RetCode.True;
        }
        /// <summary>
        /// Effective permission of one account on one category, using the same precedence as
        /// CheckIfAccountHasPermission but returning the value instead of a yes or no.
        /// </summary>
        public WCCPermissionType GetAccountPermission(Guid acctGuid, Guid cateGuid)
        {
            if (repoAcct.IsAdmin(acctGuid)) return WCCPermissionType.All;

            Models.WCCAccountPermission acctPerm = Context.Set<Models.WCCAccountPermission>()
               .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (acctPerm != null)
            {
                return acctPerm.Permission;
            }
            else
            {
                // Collects the permission of each group the account belongs to for this category.
                // ToList makes the OR fold below run in memory.
                var agr = Context.Set<Models.AccountGroupRelation>().SelectMany(
                    rel => Context.Set<Models.WCCGroupPermission>(),
                    (rel, gp) => new { a = rel, gp = gp }
                    ).Where(h => h.a.AccountGuid.Equals(acctGuid) && h.gp.GroupGuid.Equals(h.a.GroupGuid) 
                    && h.gp.CategoryGuid.Equals(cateGuid)).Select(h => h.gp.Permission).ToList();

                // Starts from None and ORs in each group's value. Groups holding A and B give A|B;
                // no groups gives None.
                WCCPermissionType per = WCCPermissionType.None;

                foreach (WCCPermissionType item in agr)
                {
                    per |= item;
                }

                return per;
            }
        }
        /// <summary>
        /// Same resolution as the plain overload, with detail flags added. The admin and own-row
        /// paths leave both flags false.
        /// </summary>
        public WCCPermissionType GetAccountPermission(Guid acctGuid, Guid cateGuid, out clsPermissionDetail detail)
        {
            detail = new clsPermissionDetail();
            detail.bNoValue = false;
            detail.bOnlyFromGroup = false;

            if (repoAcct.IsAdmin(acctGuid)) return WCCPermissionType.All;

            Models.WCCAccountPermission acctPerm = Context.Set<Models.WCCAccountPermission>()
               .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (acctPerm != null)
            {
                return acctPerm.Permission;
            }
            else
            {
                var agr = Context.Set<Models.AccountGroupRelation>().SelectMany(
                    rel => Context.Set<Models.WCCGroupPermission>(),
                    (rel, gp) => new { a = rel, gp = gp }
                    ).Where(h => h.a.AccountGuid.Equals(acctGuid) && h.gp.GroupGuid.Equals(h.a.GroupGuid) && h.gp.CategoryGuid.Equals(cateGuid))
                    .Select(h => h.gp.Permission).ToList();

                // No own row and no group row: bNoValue marks that None came from the absence of
                // any setting.
                if (agr.Count == 0)
                {
                    detail.bNoValue = true;

                    return WCCPermissionType.None;
                }

                // Reached only when at least one group row exists, so bOnlyFromGroup means the
                // value came from groups alone.
                detail.bOnlyFromGroup = true;

                WCCPermissionType per = WCCPermissionType.None;

                foreach (WCCPermissionType item in agr)
                {
                    per |= item;
                }

                return per;
            }
        }

        #region GetAccountPermissionByContact
        /// <summary>
        /// HasFlag is true when every bit of type is set in the effective permission; asking for
        /// None is always true.
        /// </summary>
        public bool CheckIfAccountHasPermissionByContact(Guid acctGuid, Guid contactGuid, WCCPermissionType type)
        {
            WCCPermissionType perm = GetAccountPermissionByContact(acctGuid, contactGuid);

            return perm.HasFlag(type);
        }
        public WCCPermissionType GetAccountPermissionByContact(Guid acctGuid, Guid contactGuid)
        {
            // Looks up the contact's category. DefaultIfEmpty yields Guid.Empty when the contact
            // has no mapping, and SingleOrDefault throws if it is mapped to more than one
            // category, so one category per contact is assumed.
            Guid cateGuid = Context.Set<Models.ContactCategoryMap>()
                                   .Where(obj => obj.ContactGuid.Equals(contactGuid))
                                   .Select(obj => obj.CategoryGuid)
                                   .DefaultIfEmpty(Guid.Empty)
                                   .SingleOrDefault();

            // An unmapped contact returns None before the admin check in GetAccountPermission
            // runs, so even admins get None here.
            if (cateGuid == Guid.Empty)
                return WCCPermissionType.None;

            return GetAccountPermission(acctGuid, cateGuid);
        }
        #endregion
        #endregion

        /// <summary>
        /// Categories in which a non-admin account holds every requested bit. Own rows take
        /// priority: with an own row of A on category X and a group granting A|B on X, asking for B
        /// leaves X out.
        /// </summary>
        private IQueryable<ContactCategory> GetCategoriesOfNormalAcct(Guid accountGuid, WCCPermissionType permission)
        {
            // Categories whose own row has all requested bits; the query stays deferred and is
            // composed into the union below.
            IQueryable<Guid> actCate = Context.Set<Models.WCCAccountPermission>()
                .Where(per => per.AccountGuid.Equals(accountGuid) && (per.Permission & permission) == permission)
                .Select(per => per.CategoryGuid);

            // 檢查其他類別的權限是不是直接為WCCPermissionType.All，有的話不能算在裡面
            // 這邊是帳號自己本身所有類別的權限，合起來檢查
            IQueryable<Guid> allActCate = Context.Set<Models.WCCAccountPermission>()
                .Where(per => per.AccountGuid.Equals(accountGuid))
                .Select(per => per.CategoryGuid);

            // Group grants joined through the account's group relations. allActCate drops any
            // category the account has its own row for, whatever that row's value.
            var gpcate = Context.Set<Models.AccountGroupRelation>().SelectMany(
                rel => Context.Set<Models.WCCGroupPermission>(),
                (rel, per) => new { rel = rel, per = per }
                )
                .Where(h => h.rel.AccountGuid.Equals(accountGuid) && (h.per.Permission & permission) == permission 
                           && h.rel.GroupGuid.Equals(h.per.GroupGuid)
                           && !allActCate.Contains(h.per.CategoryGuid))
                .Select(h => h.per.CategoryGuid);

            // Several groups granting the same category collapse to one guid.
            IQueryable<Guid> result = actCate.Union(gpcate).Distinct();

            // The result stays a deferred IQueryable and runs only when the caller enumerates it.
            IQueryable<Models.ContactCategory> res = Context.Set<Models.ContactCategory>().Where(c => result.Contains(c.Guid));

            return res;
        }
        /// <summary>
        /// Admins ignore inputPerm and get every non-deleted category except those with
        /// db_tree_left equal to 1; everyone else goes through GetCategoriesOfNormalAcct.
        /// </summary>
        public IQueryable<Models.ContactCategory> GetCategoriesOfAccountByPermission(Guid acctGuid, WCCPermissionType inputPerm)
        {
            // 檢查IsAdmin
            if (repoAcct.IsAdmin(acctGuid))
            {
                // 2017-09-08 修改階層式為不顯示群組On_Duty
                return repoCate.GetAll().Where(obj => obj.IsDeleted == false && obj.db_tree_left != 1);
            }

            IQueryable<Models.ContactCategory> ret = GetCategoriesOfNormalAcct(acctGuid, inputPerm);

            return ret;
        }
        public IQueryable<Guid> GetCategoryGuidsOfAccount(Guid acctGuid, WCCPermissionType inputPerm)
        {
            // Guid projection of the category query, still deferred.
            return GetCategoriesOfAccountByPermission(acctGuid, inputPerm).Select(obj => obj.Guid);
        }
        /// <summary>
        /// The &gt;= CardRead test compares the enum's numeric value rather than testing a bit, so
        /// which values pass depends on how WCCPermissionType is numbered. Deleted categories are
        /// excluded.
        /// </summary>
        public IQueryable<ContactCategory> GetCategoriesOfGroup(Guid grpGuid)
        {
            IQueryable<ContactCategory> cates = Context.Set<Models.WCCGroupPermission>()
                .Where(grpPerm => grpPerm.GroupGuid.Equals(grpGuid) && grpPerm.Permission >= WCCPermissionType.CardRead && grpPerm.Category.IsDeleted == false)
                .Select(grpPerm => grpPerm.Category);

            return cates;
        }
        /// <summary>
        /// Unlike GetCategoriesOfNormalAcct, group and own grants are simply unioned here. An own
        /// row below CardRead does not hide a category that one of the account's groups grants.
        /// </summary>
        public List<ContactCategory> GetCategoriesOfAccount(Guid accountGuid)
        {
            if (repoAcct.IsAdmin(accountGuid))
            {
                // 2017.11.15 修改修復群組號碼簿無限遞迴
                // 2017-09-08 修改階層式為不顯示群組On_Duty
                IQueryable<ContactCategory> allCates = Context.Set<ContactCategory>().Where(obj => obj.IsDeleted != true && obj.db_tree_left != 1);

                // Admin results are materialized and sorted by db_tree_left ascending, the same
                // order used for non-admins below.
                return allCates.OrderBy(obj => obj.db_tree_left).ToList();
            }

            // 取得User所屬群組
            IQueryable<Guid> actGroups = Context.Set<AccountGroupRelation>().Where(actRel => actRel.AccountGuid.Equals(accountGuid))
                                                                            .Select(actRel => actRel.GroupGuid).Distinct();

            // 取得群組的預設權限並成IQueryable
            IQueryable<ContactCategory> cates = Context.Set<Models.WCCGroupPermission>()
                .Where(grpPerm => grpPerm.Permission >= WCCPermissionType.CardRead && actGroups.Contains(grpPerm.GroupGuid) && grpPerm.Category.IsDeleted == false)
                .Select(grpPerm => grpPerm.Category);

            // 取得User自訂的權限並成IQueryable
            IQueryable<ContactCategory> cates2 = Context.Set<Models.WCCAccountPermission>()
                .Where(actPerm => actPerm.Permission >= WCCPermissionType.CardRead && actPerm.AccountGuid.Equals(accountGuid) && actPerm.Category.IsDeleted == false)
                .Select(actPerm => actPerm.Category);

            // 合併兩種結果並去除重複，to list
            IQueryable<ContactCategory> result = cates.Union(cates2).Distinct();

            // 2017.11.15 修改修復群組號碼簿無限遞迴
            return result.OrderBy(obj => obj.db_tree_left).ToList();
        }
        /// <summary>
        /// The cross join filtered on AccountGuid returns accounts with an explicit row for the
        /// category of any value, None included. Access through groups or admin status is not
        /// counted.
        /// </summary>
        public IQueryable<Account> GetAccountsOfCategory(Guid cateGuid)
        {
            var accts = Context.Set<Models.Account>().SelectMany(
                a => Context.Set<Models.WCCAccountPermission>(),
                (a, per) => new { a = a, per = per }
                    ).Where(h => h.a.Guid.Equals(h.per.AccountGuid) && h.per.CategoryGuid.Equals(cateGuid)).Select(h => h.a);

            return accts;
        }
        /// <summary>
        /// Same as GetAccountsOfCategory but for group rows: any group with a row for the category,
        /// whatever its value.
        /// </summary>
        public IQueryable<AccountGroup> GetGroupsOfCategory(Guid cateGuid)
        {
            var grps = Context.Set<Models.AccountGroup>().SelectMany(
                g => Context.Set<Models.WCCGroupPermission>(),
                (g, per) => new { g = g, per = per }
                    ).Where(h => h.g.Guid.Equals(h.per.GroupGuid) && h.per.CategoryGuid.Equals(cateGuid)).Select(h => h.g);

            return grps;
        }
        /// <summary>
        /// Admins get CategoryManage; every other account gets None.
        /// </summary>
        public WCCPermissionType GetConferredPermission(Guid acctAdm)
        {
            WCCPermissionType per = WCCPermissionType.None;

            // Check if the folder is accessible to account.
            if (repoAcct.IsAdmin(acctAdm))
            {
                per |= WCCPermissionType.CategoryManage;
            }

            return per;
        }

        [Obsolete("應該用不到了")]
        public RetCode ResetToDefaultPermission(Guid acctAdm, Guid acctGuid)
        {
            // 先撈出要重置的所有Account Category設定
            IQueryable<WCCAccountPermission> actPerms = Context.Set<WCCAccountPermission>().Where(obj => obj.AccountGuid.Equals(acctGuid));

            // 刪掉設定
            foreach (WCCAccountPermission item in actPerms.ToList())
            {
                Context.Set<WCCAccountPermission>().Remove(item);
            }

            UpdateLastModifiedTimeUTC();

            return RetCode.True;
        }
        
        /// <summary>
        /// Deletes all group and account rows of the category, then removes it from every account's
        /// favorites and usual categories without any permission check. It then logs and always
        /// stamps the timestamp.
        /// </summary>
        public RetCode RemoveAllPermissionOfCategory(Guid cateGuid)
        {
            // 先撈出要重置的所有Account Category設定
            IQueryable<Models.WCCGroupPermission> grpPerms = Context.Set<Models.WCCGroupPermission>().Where(obj => obj.CategoryGuid.Equals(cateGuid));

            // 刪掉設定
            foreach (Models.WCCGroupPermission item in grpPerms.ToList())
            {
                // Rows are materialized with ToList first, so the query is fully read before the
                // set is changed.
                Context.Set<Models.WCCGroupPermission>().Remove(item);
            }

            IQueryable<Models.WCCAccountPermission> actPerms = Context.Set<Models.WCCAccountPermission>().Where(obj => obj.CategoryGuid.Equals(cateGuid));

            // 刪掉設定
            foreach (Models.WCCAccountPermission item in actPerms.ToList())
            {
                Context.Set<Models.WCCAccountPermission>().Remove(item);
            }

            // 移除記住類別中所有帳號有記住此CateGuid的
            using (FavoriteCategoryV11Repository repoFavCate = new FavoriteCategoryV11Repository(Context))
            {
                // Removes the category from every account's favorites, not only from accounts that
                // lost access.
                repoFavCate.DeleteAllByPublicCategoryGuid(cateGuid);
            }

            using (UsualCategoryRepository repoUsual = new UsualCategoryRepository(Context))
            {
                repoUsual.DeleteAllByPublicCategoryGuid(cateGuid);
            }

            // The category is looked up by guid for the log, so the category row itself must still
            // exist at this point.
            PostToSystemLog(WCCSysLogActionType.RemoveAllPermissionOfCategory, null,
                null, repoCate.GetByGuid(cateGuid), null);

            // 這個方法因有大量刪除，刪完需要更新時間戳

            UpdateLastModifiedTimeUTC();

            return RetCode.True;
        }
        /// <summary>
        /// Returns False with no log entry when the group has no row for the category. Otherwise it
        /// removes the row, logs, and can clean up each member's favorites.
        /// </summary>
        public RetCode RemoveGroupPermissionOfCategory(Guid grpGuid, Guid cateGuid, bool bSaveChange = true, bool bChkNRmvFavNUsulCates = true)
        {
            Models.WCCGroupPermission groupPerm = Context.Set<Models.WCCGroupPermission>()
                .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (groupPerm == null) return RetCode.False;

            Context.Set<Models.WCCGroupPermission>().Remove(groupPerm);

            PostToSystemLog(WCCSysLogActionType.RemoveGroupPermission, null,
                repoAcct.GetGroupByGuid(grpGuid), repoCate.GetByGuid(cateGuid), null);

            if (bChkNRmvFavNUsulCates)
            {
                // Members keep their favorites if they still reach the category through their own
                // row, another group or admin status.
                CheckAndRemoveFavAndUsualCateOfAccountsInGroup(grpGuid, cateGuid, false);
            }

            if (bSaveChange)
            {
                UpdateLastModifiedTimeUTC();
            }

            return RetCode.True;
        }
        /// <summary>
        /// Account counterpart of RemoveGroupPermissionOfCategory. After removal the account falls
        /// back to its groups' permissions for this category.
        /// </summary>
        public RetCode RemoveAccountPermissionOfCategory(Guid acctGuid, Guid cateGuid, bool bSaveChange = true, bool bChkNRmvFavNUsulCates = true)
        {
            Models.WCCAccountPermission acctPerm = Context.Set<Models.WCCAccountPermission>()
                .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (acctPerm == null) return RetCode.False;

            Context.Set<Models.WCCAccountPermission>().Remove(acctPerm);

            PostToSystemLog(WCCSysLogActionType.RemoveAccountPermission, repoAcct.GetAccountByGuid(acctGuid),
                null, repoCate.GetByGuid(cateGuid), null);

            if (bChkNRmvFavNUsulCates)
            {
                CheckAndRemoveFavAndUsualCateOfAccount(acctGuid, cateGuid, false);
            }

            if (bSaveChange)
            {
                UpdateLastModifiedTimeUTC();
            }

            return RetCode.True;
        }
        /// <summary>
        /// Copies every group and account row of the parent onto cateGuid with the same value.
        /// Nothing checks for rows already on cateGuid, so the child is expected to have none;
        /// otherwise a pair would have two rows and the SingleOrDefault lookups would throw.
        /// </summary>
        public RetCode InheritPermissionsFromParentCategory(Guid cateGuid, Guid parentCateGuid)
        {
            // The parent's rows are read into a list before any new rows are added to the same
            // set.
            IList<Models.WCCGroupPermission> mapsAR = Context.Set<Models.WCCGroupPermission>().Where(obj => obj.CategoryGuid.Equals(parentCateGuid)).ToList();

            Models.WCCGroupPermission mapAR;

            foreach (Models.WCCGroupPermission mapA in mapsAR)
            {
                mapAR = new Models.WCCGroupPermission();

                mapAR.CategoryGuid = cateGuid;
                mapAR.GroupGuid = mapA.GroupGuid;
                mapAR.Permission = mapA.Permission;

                Context.Set<Models.WCCGroupPermission>().Add(mapAR);
            }

            IList<Models.WCCAccountPermission> mapsMR = Context.Set<Models.WCCAccountPermission>().Where(obj => obj.CategoryGuid.Equals(parentCateGuid)).ToList();

            Models.WCCAccountPermission mapMR;

            foreach (Models.WCCAccountPermission mapM in mapsMR)
            {
                mapMR = new Models.WCCAccountPermission();

                mapMR.CategoryGuid = cateGuid;
                mapMR.AccountGuid = mapM.AccountGuid;
                mapMR.Permission = mapM.Permission;

                Context.Set<Models.WCCAccountPermission>().Add(mapMR);
            }

            // Inheritance is logged once for the child category, not once per copied row, and the
            // timestamp is then always stamped.
            PostToSystemLog(WCCSysLogActionType.InheritPermission, null, null, repoCate.GetByGuid(cateGuid), null);

            UpdateLastModifiedTimeUTC();

            return RetCode.True;
        }

        /// <summary>
        /// True whenever an own row exists, whatever its value (None included); group rows are not
        /// considered.
        /// </summary>
        public bool DoesAcctSetAnyPermToCate(Guid acctGuid, Guid cateGuid)
        {
            Models.WCCAccountPermission acctPerm = Context.Set<Models.WCCAccountPermission>()
                .SingleOrDefault(obj => obj.AccountGuid.Equals(acctGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (acctPerm != null) return true;
            else return false;
        }
        /// <summary>
        /// True whenever the group has a row for the category, whatever its value.
        /// </summary>
        public bool DoesGrpSetAnyPermToCate(Guid grpGuid, Guid cateGuid)
        {
            Models.WCCGroupPermission grpPerm = Context.Set<Models.WCCGroupPermission>()
                .SingleOrDefault(obj => obj.GroupGuid.Equals(grpGuid) && obj.CategoryGuid.Equals(cateGuid));

            if (grpPerm != null) return true;
            else return false;
        }

        /// <summary>
        /// Fills PostActionEventArgs according to the action type and hands it to the base
        /// Repository's OnAddSystemLog. Account actions read acct and cate, group actions read grp
        /// and cate, and category actions read only cate, so the other arguments may be null.
        /// ActionResult is always true, and action types with no case leave the target fields
        /// unset.
        /// </summary>
        private void PostToSystemLog(WCCSysLogActionType type, Models.Account acct, Models.AccountGroup grp, Models.ContactCategory cate, Models.Account acctFrom = null)
        {
            PostActionEventArgs arg = new PostActionEventArgs(Context);
            arg.ActionType = type;
            arg.ActionResult = true;

            switch (type)
            {
                case WCCSysLogActionType.SetAccountPermission:
                    arg.TargetGuid = acct.Guid;
                    arg.TargetType = WCCSysLogTargetType.Account;
                    arg.CategoryDestination = cate.CategoryName;
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_SetAccountPermission, acct.GetName(), cate.CategoryName);
                    break;
                case WCCSysLogActionType.SetGroupPermission:
                    arg.TargetGuid = grp.Guid;
                    arg.TargetType = WCCSysLogTargetType.AccountGroup;
                    arg.CategoryDestination = cate.CategoryName;
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_SetGroupPermission, grp.GroupName, cate.CategoryName);
                    break;
                case WCCSysLogActionType.RemoveAccountPermission:
                    arg.TargetGuid = acct.Guid;
                    arg.TargetType = WCCSysLogTargetType.Account;
                    arg.CategoryDestination = cate.CategoryName;
                    // For removals the category name is the first format argument, the reverse of
                    // the set cases.
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_RemoveAccountPermission, cate.CategoryName, acct.GetName());
                    break;
                case WCCSysLogActionType.RemoveGroupPermission:
                    arg.TargetGuid = grp.Guid;
                    arg.TargetType = WCCSysLogTargetType.AccountGroup;
                    arg.CategoryDestination = cate.CategoryName;
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_RemoveGroupPermission, cate.CategoryName, grp.GroupName);
                    break;
                case WCCSysLogActionType.InheritPermission:
                    arg.TargetGuid = cate.Guid;
                    arg.TargetType = WCCSysLogTargetType.ContactCategory;
                    arg.CategoryDestination = cate.CategoryName;
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_InheritPermission);
                    break;
                case WCCSysLogActionType.RemoveAllPermissionOfCategory:
                    arg.TargetGuid = cate.Guid;
                    arg.TargetType = WCCSysLogTargetType.ContactCategory;
                    arg.CategoryDestination = cate.CategoryName;
                    arg.Description = String.Format(WCResources.Resource.IDS_SystemLog_Description_RemoveAllPermissionOfCategory);
                    break;
            }

            // Raised once per call, after the switch has filled the target, type and description.
            OnAddSystemLog(arg);
        }
    }
}
