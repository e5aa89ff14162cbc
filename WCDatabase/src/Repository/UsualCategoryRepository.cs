/*
 * Manages each account's usual categories, which are rows linking an account to a public
 * ContactCategory, on top of the generic Repository. Adds check CardRead permission before
 * inserting. Reads turn each row into a WCUsualCategory with the category name, a path string and
 * a contact count that stays 0 without CardRead. Helper repositories for permissions, categories
 * and accounts are all given this same Context. Several methods only stage inserts or removals and
 * need a later SaveChanges, which this class overrides to run inside a ReadCommitted transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using log4net;

using WCDatabase.Models;
using WCDatabase.DataModels;
using WCDatabase.Common;

namespace WCDatabase.Repository
{
    public class UsualCategoryRepository : Repository<UsualCategory>
    {
        /// <summary>
        /// The same context is passed on to every helper repository this class creates.
        /// </summary>
        public UsualCategoryRepository(System.Data.Entity.DbContext context) :
            base(context)
        {
        }


        /// <summary>
        /// Returns a deferred query, so callers can add filters or paging before anything is read;
        /// no permission check is made here.
        /// </summary>
        public IQueryable<UsualCategory> GetAll(Guid accountGuid)
        {
            return this.Set
                .Where(obj => obj.AccountGuid.Equals(accountGuid));
        }


        /// <summary>
        /// The checks run in a fixed order: permission, then category existence, then duplicate. An
        /// existing link for the pair is returned as success with its Guid instead of a second row
        /// being added.
        /// </summary>
        public RetCode Add(Guid accountGuid, Guid categoryGuid, out Guid usualCategoryGuid, bool save = true)
        {
            // Guid.Empty stays in the out value on every failure path.
            usualCategoryGuid = Guid.Empty;

            #region Check if the permission is enough.

            PermissionRepository permissionRepository = new PermissionRepository(this.Context);
            RetCode retcode = permissionRepository.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CardRead);
            // Any result other than True, including another error code, is reported as
            // ErrorPermissionDeny.
            if (retcode != RetCode.True)
                return RetCode.ErrorPermissionDeny;

            #endregion


            #region Check if the category exist.

            CategoryRepository categoryRepository = new CategoryRepository(this.Context);
            bool isExist = categoryRepository.IsCategoryExist(categoryGuid);
            if (isExist == false)
                return RetCode.ErrorCategoryNotFound;

            #endregion


            #region If the data is already exist, retrun it.

            // SingleOrDefault throws if two links exist for the same account and category, so that
            // pair is expected to be unique.
            UsualCategory uCategory = this.Set
                .SingleOrDefault(obj => obj.AccountGuid.Equals(accountGuid)
                    && obj.CategoryGuid.Equals(categoryGuid));

            if (uCategory != null)
            {
                usualCategoryGuid = uCategory.Guid;
                return RetCode.True;
            }

            #endregion


            // All checks ok, insert a new favorite category data.
            uCategory = new UsualCategory();
            uCategory.AccountGuid = accountGuid;
            uCategory.CategoryGuid = categoryGuid;
            this.Set.Add(uCategory);
            // With save false, the new row is only staged in the context and the caller must save
            // later.
            if (save)
                this.Context.SaveChanges();
            usualCategoryGuid = uCategory.Guid;

            return RetCode.True;
        }


        /// <summary>
        /// Unlike the other overload, this keeps the caller's Guid and creation time and skips the
        /// category existence check. It reports a duplicate as ErrorUsualCategoryExist and never
        /// saves, so the caller commits.
        /// </summary>
        public RetCode Add(WCUsualCategory uCategory)
        {

            if (uCategory == null)
                return RetCode.ErrorInvalidParameter;


            using (PermissionRepository permissionRepository = new PermissionRepository(this.Context))
            {

                #region Check if the permission is enough.

                RetCode retcode = permissionRepository.CheckIfAccountHasPermission(uCategory.AccountGuid, uCategory.CategoryGuid, WCCPermissionType.CardRead);
                if (retcode != RetCode.True)
                    return RetCode.ErrorPermissionDeny;

                #endregion
            }

            #region If the data is already exist, retrun it.

            // Any on the set queries the database, so a link that is staged but not yet saved in
            // this context is not seen as a duplicate.
            if (this.Context.Set<UsualCategory>().Any(cate => cate.AccountGuid == uCategory.AccountGuid && cate.CategoryGuid == uCategory.CategoryGuid))
                return RetCode.ErrorUsualCategoryExist;

            #endregion


            this.Context.Set<UsualCategory>().Add(new UsualCategory()
            {
                Guid = uCategory.Guid,
                AccountGuid = uCategory.AccountGuid,
                CategoryGuid = uCategory.CategoryGuid,
                CreatedTimeUTC = uCategory.CreateTimeUTC
            });

            return RetCode.True;
        }



        /// <summary>
        /// Returns null when the row is null or its ContactCategory row is missing; a category
        /// flagged deleted still converts.
        /// </summary>
        private WCUsualCategory UsualCategoryToWCUsualCategory(UsualCategory uCategory)
        {

            if (uCategory == null)
                return null;

            #region Convert Repositories

            var categoryRepository = new CategoryRepository(this.Context);
            var permissionRepository = new PermissionRepository(this.Context);

            #endregion

            #region Check if the category exists

            var contactCategory = this.Context.Set<ContactCategory>()
                .SingleOrDefault(obj => obj.Guid.Equals(uCategory.CategoryGuid));
            if (contactCategory == null)
                return null;

            #endregion Check if the category exists

            #region Calculate contact count

            long count = 0;

            #endregion Calculate contact count

            #region Get publicCategoryPath

            var publicCategoryPath = string.Empty;
            publicCategoryPath = categoryRepository.GetPathString(contactCategory.Guid, 3);

            #endregion Get publicCategoryPath

            #region Get account's permission

            var accountPermission = permissionRepository.GetAccountPermission(uCategory.AccountGuid, uCategory.CategoryGuid);
            // The count is filled only when the account's permission has the CardRead bit (256).
            // For example, CardWrite is 7936, which includes 256, so its contacts are counted,
            // while None gives 0.
            count = accountPermission.HasFlag(WCCPermissionType.CardRead) ? categoryRepository.ContactCount(contactCategory.Guid) : 0;

            #endregion Get account's permission

            #region Release resources

            if (categoryRepository != null)
            {
                categoryRepository.Dispose();
                categoryRepository = null;
            }

            if (permissionRepository != null)
            {
                permissionRepository.Dispose();
                permissionRepository = null;
            }

            #endregion Release resources

            return new WCUsualCategory()
            {
                Guid = uCategory.Guid,
                AccountGuid = uCategory.AccountGuid,
                CategoryGuid = uCategory.CategoryGuid,
                Name = contactCategory.CategoryName,
                CreateTimeUTC = uCategory.CreatedTimeUTC,
                Count = count,
                PublicCategoryPath = publicCategoryPath
            };

        }


        /// <summary>
        /// Includes links to categories flagged deleted and drops only rows whose category row is
        /// gone; the result is sorted by name.
        /// </summary>
        public IEnumerable<WCUsualCategory> GetList(Guid accountGuid)
        {
            // ToList loads the rows before the loop, so the per-row queries in the converter do
            // not run while this query's reader is still open.
            var UsualCategories = this.Set
                .Where(obj => obj.AccountGuid.Equals(accountGuid))
                .ToList();

            List<WCUsualCategory> list = new List<WCUsualCategory>();

            foreach (var obj in UsualCategories)
            {
                var item = UsualCategoryToWCUsualCategory(obj);
                if (item != null)
                    list.Add(item);
            }

            return list
                .OrderBy(obj => obj.Name);
        }


        /// <summary>
        /// Differs from GetList by joining to ContactCategory and keeping only links whose category
        /// has IsDeleted false.
        /// </summary>
        public IEnumerable<WCUsualCategory> GetAvailableList(Guid accountGuid)
        {

            var UsualCategories = this.Set
                .Join(this.Context.Set<ContactCategory>(),
                    u => u.CategoryGuid,
                    c => c.Guid,
                    (u, c) => new { u, c })
                .Where(h => h.u.AccountGuid.Equals(accountGuid) && h.c.IsDeleted == false)
                .Select(h => h.u)
                .ToList();

            List<WCUsualCategory> list = new List<WCUsualCategory>();

            foreach (var obj in UsualCategories)
                list.Add(UsualCategoryToWCUsualCategory(obj));

            return list
                .OrderBy(obj => obj.Name);
        }


        /// <summary>
        /// Returns null when the account has no link to that category, or when the category row is
        /// missing.
        /// </summary>
        public WCUsualCategory Get(Guid accountGuid, Guid categoryGuid)
        {
            var uCategory = this.Set
                .SingleOrDefault(obj => obj.AccountGuid.Equals(accountGuid)
                    && obj.CategoryGuid.Equals(categoryGuid));

            return UsualCategoryToWCUsualCategory(uCategory);
        }


        /// <summary>
        /// Because the account is matched as well, a usual-category Guid owned by another account
        /// gives null.
        /// </summary>
        public WCUsualCategory GetByUsualCategoryGuid(Guid accountGuid, Guid uCategoryGuid)
        {
            var uCategory = this.Set
                .SingleOrDefault(obj => obj.Guid.Equals(uCategoryGuid)
                    && obj.AccountGuid.Equals(accountGuid));

            return UsualCategoryToWCUsualCategory(uCategory);
        }

        /// <summary>
        /// Matches by Guid only, not by account, and only stages the removal; nothing is saved
        /// here.
        /// </summary>
        public RetCode Delete(WCUsualCategory uCategory)
        {

            if (uCategory == null)
                return RetCode.ErrorInvalidParameter;

            var dbUCategory = this.Set
                .SingleOrDefault(obj => obj.Guid.Equals(uCategory.Guid));

            if (dbUCategory == null)
                return RetCode.ErrorDataNotFound;

            this.Set.Remove(dbUCategory);

            return RetCode.True;
        }


        /// <summary>
        /// The checks run in the order account, category, link, so a missing account is reported
        /// even when the category is also absent. A missing link returns
        /// ErrorFavoriteCategoryNotFound.
        /// </summary>
        public RetCode DeleteByPublicCategoryGuid(Guid accountGuid, Guid categoryGuid, bool save=true)
        {
            #region Check if the account is exist.

            AccountRepository accountRepository = new AccountRepository(this.Context);
            bool isExist = accountRepository.IsAccountExist(accountGuid);
            if (isExist == false)
                return RetCode.ErrorAccountNotFound;

            #endregion


            #region Check if the category is exist.

            CategoryRepository categoryRepository = new CategoryRepository(this.Context);
            isExist = categoryRepository.IsCategoryExist(categoryGuid);
            if (isExist == false)
                return RetCode.ErrorCategoryNotFound;

            #endregion


            #region Check if the account has the usual category.

            var set = this.Context.Set<UsualCategory>();
            var dbObj = set.SingleOrDefault(obj =>
                obj.AccountGuid.Equals(accountGuid)
                && obj.CategoryGuid.Equals(categoryGuid));
            if (dbObj == null)
                return RetCode.ErrorFavoriteCategoryNotFound;

            #endregion


            set.Remove(dbObj);
            if (save)
                this.Context.SaveChanges();

            return RetCode.True;
        }


        public RetCode Delete(Guid usualCategoryGuid, bool save=true)
        {
            // Find looks up the primary key among the context's tracked entities before querying
            // the database, so a row added earlier in this context can be found even before it is
            // saved.
            UsualCategory uCategory = this.Set.Find(usualCategoryGuid);
            if (uCategory == null)
                return RetCode.ErrorDataNotFound;

            this.Set.Remove(uCategory);
            if (save)
                this.Context.SaveChanges();
            return RetCode.True;
        }


        /// <summary>
        /// Removes every account's link to the category, not just one account's. Zero matches still
        /// returns True, and the caller must save.
        /// </summary>
        public RetCode DeleteAllByPublicCategoryGuid(Guid categoryGuid)
        {

            var set = this.Context.Set<UsualCategory>();

            var dbObjs = set.Where(obj => obj.CategoryGuid.Equals(categoryGuid));

            set.RemoveRange(dbObjs);

            return RetCode.True;
        }



        /// <summary>檢查使用者的經常類別是否已存在。（僅檢查資料庫，不查有沒有權限）</summary>
        public bool IsExist(Guid accountGuid, Guid usualCategoryGuid)
        {
            bool isExist = this.Set
                .Any(obj => obj.AccountGuid.Equals(accountGuid)
                    && obj.Guid.Equals(usualCategoryGuid));

            return isExist;
        }



        /// <summary>檢查使用者的經常類別是否已存在。（僅檢查資料庫，不查有沒有權限）</summary>
        public bool IsExistByCategoryGuid(Guid accountGuid, Guid categoryGuid)
        {
            bool isExist = this.Set
                .Any(obj => obj.AccountGuid.Equals(accountGuid)
                    && obj.CategoryGuid.Equals(categoryGuid));

            return isExist;
        }


        /// <summary>檢查使用者的經常類別是否已存在。（僅檢查資料庫，不查有沒有權限）</summary>
        public bool IsExistByCategoryGuid(Guid accountGuid, Guid categoryGuid, out Guid usualCategoryGuid)
        {
            // Guid.Empty stays in the out value when no link exists.
            usualCategoryGuid = Guid.Empty;

            bool isExist = this.IsExistByCategoryGuid(accountGuid, categoryGuid);
            if (!isExist)
                return false;

            usualCategoryGuid = this.Set
                .Where(obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid))
                .Select(obj => obj.Guid)
                .SingleOrDefault();

            return true;
        }


        /// <summary>使用經常類別的Guid，來取得公共類別的Guid（僅檢查資料庫，不查有沒有權限）</summary>
        public RetCode GetCategoryGuid(Guid accountGuid, Guid usualCategoryGuid, out Guid categoryGuid)
        {
            categoryGuid = Guid.Empty;


            #region Check if the data is exist.

            // Existence is checked first so that a missing row returns ErrorUsualCategoryNotFound
            // rather than True with Guid.Empty from SingleOrDefault.
            bool isExist = this.IsExist(accountGuid, usualCategoryGuid);
            if (!isExist)
                return RetCode.ErrorUsualCategoryNotFound;

            #endregion


            #region 取回categoryGuid

            categoryGuid = this.Set
                .Where(obj => obj.AccountGuid.Equals(accountGuid) && obj.Guid.Equals(usualCategoryGuid))
                .Select(obj => obj.CategoryGuid)
                .SingleOrDefault();

            #endregion
            return RetCode.True;
        }

        #region SaveChanges

        /// <summary>Call SaveChanges with Transcation.
        /// </summary>
        public override int SaveChanges()
        {
            // The Add and Delete methods that take a save flag call Context.SaveChanges themselves
            // rather than this override.
            try
            {
                System.Transactions.TransactionOptions transcationOption;

                transcationOption = new System.Transactions.TransactionOptions();
                transcationOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                // Uses ReadCommitted with a one-minute timeout; Required joins an ambient
                // transaction if the caller already has one.
                transcationOption.Timeout = new TimeSpan(0, 1, 0);

                using (System.Transactions.TransactionScope transactionScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, transcationOption))
                {
                    int returnValue = base.SaveChanges();

                    // Complete marks the scope to commit on dispose. If base.SaveChanges throws,
                    // Complete is skipped and the scope rolls back.
                    transactionScope.Complete();

                    return returnValue;
                }

            }
            catch (Exception exception)
            {
                // Will handle this exception at corresponding thread.
                log.Error("SaveChanges failed.", exception);
                // The original exception is only logged. Callers get an HTTP 501 response with a
                // generic message, which Web API sends as the reply.
                throw new System.Web.Http.HttpResponseException(
                    new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.NotImplemented)
                    {
                        Content = new System.Net.Http.StringContent("An error occurred while saving changes.")
                    }
                    );
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// In a static field initializer the current method is the type's static constructor, so
        /// the logger is named after UsualCategoryRepository.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Log

    }
}
