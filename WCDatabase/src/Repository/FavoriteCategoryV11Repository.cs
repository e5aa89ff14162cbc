/*
 * Keeps one FavoriteCategoryV11 row per account and category pair as an account's favourite list,
 * working through the shared DbContext. Create first checks that the account exists, then the
 * category, then CardRead permission, before it reuses or adds a row. DeleteByPublicCategoryGuid
 * checks that the account and category exist before removing the row, while Delete looks the row
 * up by its own Guid. Create, Delete and DeleteByPublicCategoryGuid stamp the account's
 * FavoriteLastModifiedTimeUTC when they add or remove a row. The two tree methods keep favourites
 * whose category is not deleted and is readable, then pass them to
 * CategoryRepository.TurnToCategoryTree. Helper repositories share this Context, so with
 * save=false all changes stay staged until a later SaveChanges on it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using WCDatabase.DataModels;
using WCDatabase.Models;

namespace WCDatabase.Repository
{
    public class FavoriteCategoryV11Repository : Repository<FavoriteCategoryV11>
    {
        public FavoriteCategoryV11Repository(System.Data.Entity.DbContext db) : base(db)
        { }

        /// <summary>
        /// 获取所有有效常用群的记录
        /// </summary>
        /// <param name="accountGuid">用户的帐号的Guid</param>
        public IQueryable<FavoriteCategoryV11> GetAll(Guid accountGuid)
        {
            // Returns an unexecuted query over every favourite row of the account, with no
            // deletion or permission filter; callers compose further filters onto it.
            return Set.Where(obj => obj.AccountGuid.Equals(accountGuid));
        }

        /// <summary>
        /// 返回该用户所有的常用群记录，但更进一步，该群保证还存在且用户有查看该群的权限
        /// </summary>
        /// <param name="accountGuid">用户的帐号的Guid</param>
        public IQueryable<FavoriteCategoryV11> GetAllWithPermission(Guid accountGuid)
        {
            // The permission repository shares this Context, so its reads see the same tracked
            // state as this repository.
            PermissionRepository repo = new PermissionRepository(this.Context);

            //先得出该账户可以read的群
            List<Guid> canRead = repo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardRead)
                .Where(obj => obj.IsDeleted == false)
                .Select(obj => obj.Guid).ToList();
            // The readable Guids are loaded into memory first, so the returned query only tests
            // membership against a fixed set captured at call time.
            HashSet<Guid> readableSet = new HashSet<Guid>(canRead);
            // A row survives only if it belongs to the account, its category Guid is in the
            // readable set, and the navigated Category is not deleted.
            return Set.Where(obj => obj.AccountGuid.Equals(accountGuid) && readableSet.Contains(obj.CategoryGuid) && obj.Category.IsDeleted == false);
        }

        /// <summary>
        /// 创建一个指定帐户的常用群项目
        /// </summary>
        /// <param name="accountGuid">要创建常用群项目的帐户</param>
        /// <param name="categoryGuid">常用群的公开群guid</param>
        /// <param name="result">用于返回创建的常用群项目对象</param>
        /// <param name="save">是否直接将常用群项目保存</param>
        public RetCode Create(Guid accountGuid, Guid categoryGuid, out FavoriteCategoryV11 result, bool save = true)
        {
            // result stays null on every error return, so callers can test it as well as the
            // RetCode.
            result = null;
            AccountRepository accRepo = new AccountRepository(this.Context);
            bool isExist = accRepo.IsAccountExist(accountGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccountNotFound;
            }
            CategoryRepository cateRepo = new CategoryRepository(this.Context);
            isExist = cateRepo.IsCategoryExist(categoryGuid);
            if (isExist == false)
            {
                return RetCode.ErrorCategoryNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(this.Context);
            // Any answer other than RetCode.True, including an error code, is reported as
            // ErrorPermissionDeny.
            RetCode CheckRes = perRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CardRead);
            if (CheckRes != RetCode.True)
            {
                return RetCode.ErrorPermissionDeny;
            }

            // SingleOrDefault relies on at most one row per account/category pair; Create returns
            // the existing row instead of adding a second one.
            FavoriteCategoryV11 fav = this.Context.Set<FavoriteCategoryV11>()
                .SingleOrDefault(obj =>obj.AccountGuid.Equals(accountGuid) 
                && obj.CategoryGuid.Equals(categoryGuid));
            if (fav != null)
            {
                result = fav;
                // An existing favourite is returned without updating FavoriteLastModifiedTimeUTC,
                // because nothing in the list changed.
                if (save)
                {
                    this.Context.SaveChanges();
                }
                return RetCode.True;
            }
            fav = new FavoriteCategoryV11();
            fav.AccountGuid = accountGuid;
            fav.CategoryGuid = categoryGuid;
            this.Context.Set<FavoriteCategoryV11>().Add(fav);
            // The account was checked to exist above, so acct is dereferenced without a null test.
            Account acct = accRepo.GetAccountByGuid(accountGuid);
            acct.FavoriteLastModifiedTimeUTC = DateTime.UtcNow;   //跟新常用群的LastModified时间
            // With save=false the new row and the timestamp change stay pending in the shared
            // Context until the caller saves.
            if (save)
            {
                this.Context.SaveChanges();
            }
            result = fav;
            return RetCode.True;
        }

        /// <summary>
        /// 创建一个指定帐户的常用群项目
        /// </summary>
        /// <param name="accountGuid">要创建常用群项目的帐户</param>
        /// <param name="categoryGuid">常用群的公开群guid</param>
        /// <param name="favoriteGuid">省略之，当创建成功时，返回创建的常用群项目的Guid，失败时返回Guid.Empty</param>
        /// <param name="save">是否立即存储常用群项目</param>
        public RetCode Create(Guid accountGuid, Guid categoryGuid, out Guid favoriteGuid, bool save = true)
        {
            favoriteGuid = Guid.Empty;
            FavoriteCategoryV11 fav = null;
            // Delegates all checks to the object-returning overload; when it fails fav stays null
            // and favoriteGuid keeps Guid.Empty.
            RetCode ret = Create(accountGuid, categoryGuid, out fav, save);
            if (fav != null)
            {
                favoriteGuid = fav.Guid;
            }
            return ret;
        }

        /// <summary>
        /// 删除指定帐户的、对应公开群的 常用群项目
        /// </summary>
        /// <param name="accountGuid">要删除常用群项目的帐号的Guid</param>
        /// <param name="categoryGuid">要删除的常用群项目所对应的的公开群的Guid</param>
        /// <param name="save">是否直接保存</param>
        public RetCode DeleteByPublicCategoryGuid(Guid accountGuid, Guid categoryGuid, bool save = true)
        {
            //先根据Guid在表内找到对应的对象，验证其存在，然后删除之
            AccountRepository accRepo = new AccountRepository(this.Context);
            // Same existence checks as Create, but no permission check, so a favourite can be
            // removed after read access is lost.
            bool isExist = accRepo.IsAccountExist(accountGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccountNotFound;
            }
            CategoryRepository cateRepo = new CategoryRepository(this.Context);
            isExist = cateRepo.IsCategoryExist(categoryGuid);
            if (isExist == false)
            {
                return RetCode.ErrorCategoryNotFound;
            }

            var DbSetObj = Context.Set<FavoriteCategoryV11>();
            // Looks the row up by the account/category pair rather than by the favourite's own
            // Guid.
            FavoriteCategoryV11 obj = DbSetObj.SingleOrDefault(obj1 => obj1.AccountGuid.Equals(accountGuid) && obj1.CategoryGuid.Equals(categoryGuid));
            if (obj == null)
            {
                return RetCode.ErrorFavoriteCategoryNotFound;
            }
            DbSetObj.Remove(obj);

            //修改常用群内容的更新时间属性
            Account acct = accRepo.GetAccountByGuid(accountGuid);
            // Both the removal and the timestamp change are committed together by the following
            // SaveChanges, or left pending when save is false.
            acct.FavoriteLastModifiedTimeUTC = DateTime.UtcNow;  //更新常用群数据更新时间
            if (save)
            {
                this.Context.SaveChanges();
            }
            return RetCode.True;
        }

        /// <summary>
        /// 删除指定帐户的常用群移动
        /// </summary>
        /// <param name="favoriteGuid">要删除常用群项目的Guid</param>
        /// <param name="save">是否直接保存</param>
        public RetCode Delete(Guid favoriteGuid, bool save = true)
        {
            var FavDbSet = Context.Set<FavoriteCategoryV11>();
            // Find looks the favourite up by its own Guid, so neither the owning account nor the
            // category is validated here.
            FavoriteCategoryV11 obj = FavDbSet.Find(favoriteGuid);
            if (obj == null)
            {
                return RetCode.ErrorFavoriteCategoryNotFound;
            }
            // The owning account is reached through the navigation property and stamped before the
            // row is removed.
            Account acct = obj.Account;
            acct.FavoriteLastModifiedTimeUTC = DateTime.UtcNow;
            FavDbSet.Remove(obj);
            if (save) { this.Context.SaveChanges(); } //保存至数据库
            return RetCode.True;
        }

        /// <summary>
        /// 判断给定的群是否存在在该用户的收藏夹表中
        /// </summary>
        /// <param name="accountGuid">用户的Guid</param>
        /// <param name="favoriteGuid">群在收藏夹中的Guid</param>
        public bool IsExist(Guid accountGuid, Guid favoriteGuid)
        {
            // Matches on both account and favourite Guid, so a favourite Guid that belongs to
            // another account yields false.
            bool isExist = this.Context.Set<FavoriteCategoryV11>()
                .Any(obj => obj.AccountGuid.Equals(accountGuid) && obj.Guid.Equals(favoriteGuid));
            return isExist;
        }

        /// <summary>
        /// 判断给定的群是否存在在该用户的收藏夹内
        /// </summary>
        /// <param name="accountGuid">用户的Guid</param>
        /// <param name="categoryGuid">公开群的Guid</param>
        public bool IsExistByCategoryGuid(Guid accountGuid, Guid categoryGuid)
        {
            //验证在该帐户下，公开群存在
            bool isExist = this.Context.Set<FavoriteCategoryV11>()
                .Any(obj => obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid));
            return isExist;
        }

        /// <summary>
        /// 判断给定的群是否存在在该用户的收藏夹内，并返回其对应的收藏夹中的Guid
        /// </summary>
        /// <param name="accountGuid">账户的GUID</param>
        /// <param name="categoryGuid">公开群GUID</param>
        /// <param name="favoriteGuid">如果存在，则返回对应Guid值。否则
        /// 返回Gui.Empty</param>
        /// <returns>给定公开群是存在正确</returns>
        public bool IsExistByCategoryGuid(Guid accountGuid, Guid categoryGuid, out Guid favoriteGuid)
        {
            // Two queries run: the Any check, and then a read of the Guid only when a row exists.
            favoriteGuid = Guid.Empty;
            bool isExist = IsExistByCategoryGuid(accountGuid, categoryGuid);
            if (isExist == false)
            {
                return false;
            }
            favoriteGuid = this.Context.Set<FavoriteCategoryV11>().Where(obj =>
                obj.AccountGuid.Equals(accountGuid) && obj.CategoryGuid.Equals(categoryGuid))
                .Select(obj => obj.Guid)
                .SingleOrDefault();
            return true;
        }

        /// <summary>
        /// 以给定常用群对象为节点，得出一棵树结构，包含该节点和他的所有孩子节点
        /// 但该树底下的不包含常用群对象
        /// </summary>
        /// <param name="accountGuid">给定账户的Guid</param>
        /// <param name="categoryGuid">给定常用群对象的Guid</param>
        /// <param name="result">返回以给定常用群对象为根节点的树结构</param>
        public RetCode GetAccountFavoriteCategoryTreeByCategoryGuid(
            Guid accountGuid, Guid categoryGuid, out List<WCContactCategory> result)
        {
            // An unknown account returns ErrorAccountNotFound with result null.
            result = null;
            AccountRepository accRepo = new AccountRepository(this.Context);
            bool isExist = accRepo.IsAccountExist(accountGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccountNotFound;
            }

            //首先得出在他自己常用群里，的常用群id
            List<Guid> favCategories = this.Context.Set<FavoriteCategoryV11>()
                .Where(fc => fc.AccountGuid.Equals(accountGuid) 
                && fc.Category.IsDeleted == false)
                .Select(fc => fc.CategoryGuid)
                .ToList();
            //针对每个常用群，他的id
            PermissionRepository permRepo = new PermissionRepository(this.Context);
            // Each favourite gets its own permission call, so the cost grows with the size of the
            // favourite list.
            HashSet<Guid> validSet = new HashSet<Guid>();
            foreach (Guid cateGuid in favCategories)
            {
                RetCode ret = permRepo.CheckIfAccountHasPermission(accountGuid, cateGuid, WCCPermissionType.CardRead);
                if (ret == RetCode.True)  //如果他在群首有浏览权限，则还包括此在返回之列
                {
                    validSet.Add(cateGuid);
                }
            }
            // With no readable favourites the method returns True while result is still null,
            // before the root category is even checked.
            if (validSet.Any() == false)  //如果没有要包含的，就提前返回
            {
                return RetCode.True;
            }
            CategoryRepository cateRepo = new CategoryRepository(this.Context);
            // The root must be readable; it is not checked to be a favourite.
            RetCode rootRet = permRepo.CheckIfAccountHasPermission(accountGuid, categoryGuid, WCCPermissionType.CardRead);
            // An unreadable root fails the whole call even when readable favourites lie beneath
            // it.
            if (rootRet != RetCode.True)
            {
                return RetCode.ErrorPermissionDeny;
            }
            ContactCategory cate = cateRepo.GetByGuid(categoryGuid);
            // Descendants are ordered by db_tree_left and then reduced to readable favourites. For
            // example, descendants A(left 2), B(left 4) and C(left 6) with only A and C favourited
            // give [A, C].
            List<ContactCategory> allCates = cateRepo.GetDescendants(cate)
            .OrderBy(cate1 => cate1.db_tree_left)
            .Where(cate1 => validSet.Contains(cate1.Guid))
            .ToList();
            // The root is placed first and kept whether or not it is itself a favourite, so the
            // list above becomes [root, A, C].
            allCates.Insert(0, cate); //把根节点加进来
            result = cateRepo.TurnToCategoryTree(accountGuid, allCates);
            return RetCode.True;
        }

        /// <summary>
        /// 返回指定账户的对应收藏夹中的公开群结构
        /// </summary>
        /// <param name="accountGuid">指定账户的Guid</param>
        /// <param name="result">返回公开群树型结构</param>
        /// <returns>操作是否成功</returns>
        public RetCode GetAccountFavoriteCategoryTree(Guid accountGuid, out List<WCContactCategory> result)
        {
            result = null;
            AccountRepository accRepo = new AccountRepository(this.Context);
            bool isExist = accRepo.IsAccountExist(accountGuid);
            if (isExist == false)
            {
                return RetCode.ErrorAccountNotFound;
            }
            //首先得出在他自己常用群里，的常用群id
            List<Guid> favCategories = this.Context.Set<FavoriteCategoryV11>()
                .Where(fc => fc.AccountGuid.Equals(accountGuid) 
                && fc.Category.IsDeleted == false)
                .Select(fc => fc.CategoryGuid)
                .ToList();

            //针对每个常用群，他的id
            PermissionRepository permRepo = new PermissionRepository(this.Context);
            // Same per-favourite CardRead filtering as the subtree variant, but the whole
            // favourite list is returned instead of one subtree.
            HashSet<Guid> validSet = new HashSet<Guid>();
            foreach (Guid cateGuid in favCategories)
            {
                RetCode ret = permRepo.CheckIfAccountHasPermission(accountGuid, cateGuid, WCCPermissionType.CardRead);
                if (ret == RetCode.True)  //如果他在群首有浏览权限，则还包括此在返回之列
                {
                    validSet.Add(cateGuid);
                }
            }
            // Returns True with a null result when nothing is readable, so callers must handle
            // null as an empty tree.
            if (validSet.Any() == false)  //如果没有要包含的，就提前返回
            {
                return RetCode.True;
            }

            //得出有效群集合与category表的join，得出要返回的群数组
            var categoryList = this.Context.Set<ContactCategory>()
                .Where(cate => 
                validSet.Contains(cate.Guid))
                .ToList();

            CategoryRepository cateRepo = new CategoryRepository(this.Context);
            result = cateRepo.TurnToCategoryTree(accountGuid, categoryList);
            return RetCode.True;
        }

        /// <summary>
        /// 获取给定常用群的对应Guid
        /// </summary>
        /// <param name="accountGuid">给定账户的Guid</param>
        /// <param name="favoriteCategoryGuid">给定常用群的Guid</param>
        /// <param name="categoryGuid">返回的公开群的Guid。返回值不为True时，
        /// 返回Gui.Empty值</param>
        public RetCode GetCategoryGuid(Guid accountGuid, Guid favoriteCategoryGuid, out Guid categoryGuid)
        {
            categoryGuid = Guid.Empty;
            // The ownership check comes first, so a favourite Guid from another account returns
            // ErrorUsualCategoryNotFound, not another user's category.
            bool isExist = IsExist(accountGuid, favoriteCategoryGuid);
            if (isExist == false)
            {
                return RetCode.ErrorUsualCategoryNotFound;
            }
            categoryGuid = this.Set.Where(obj => obj.AccountGuid.Equals(accountGuid) && obj.Guid.Equals(favoriteCategoryGuid))
                 .Select(obj => obj.CategoryGuid)
                 .SingleOrDefault();
            return RetCode.True;
        }

        /// <summary>
        /// 根据群Guid批量删除常用群
        /// </summary>
        /// <param name="categoryGuid">群Guid</param>
        public RetCode DeleteAllByPublicCategoryGuid(Guid categoryGuid)
        {
            // Removes every account's favourite for the category without stamping any account's
            // FavoriteLastModifiedTimeUTC.
            var DbSet = Context.Set<FavoriteCategoryV11>();
            var ObjList = DbSet.Where(obj => obj.CategoryGuid.Equals(categoryGuid));
            // The removals are only staged; nothing reaches the database until the caller runs
            // SaveChanges on this Context.
            DbSet.RemoveRange(ObjList);
            return RetCode.True;
        }
    }
}
