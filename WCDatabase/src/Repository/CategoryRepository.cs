/*
 * Stores contact categories as a nested-set tree, where each row carries left and right bounds and
 * a depth, and a node's subtree is every row whose bounds fall strictly inside its own. Read
 * methods fetch an account's categories through PermissionRepository and sort them by left bound
 * so each node's descendants follow it contiguously, then build either flat lists or nested
 * WCContactCategory trees labelled with the account's strongest permission. Write methods (insert,
 * move, update, soft delete) shift bounds with bulk TTUpdate statements inside TransactionScopes
 * and reload tracked entities afterwards. They also write system-log entries and, in most paths,
 * stamp DbInfo's public-category modified time. The contact methods keep a contact mapped to a
 * single category and record events for the categories it leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Transactions;
using log4net;
using Newtonsoft.Json.Serialization;
using TTEntityFramework.Extensions;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCResources;

namespace WCDatabase.Repository
{
    /// <summary>
    /// Context, Set, SaveChanges and OnAddSystemLog used throughout come from the
    /// Repository&lt;ContactCategory&gt; base; every helper repository created here shares the same
    /// Context, so their tracked changes go out with this repository's SaveChanges calls.
    /// </summary>
    public sealed class CategoryRepository : Repository<ContactCategory>
    {
        /// <summary>
        /// Written to system-log entries in place of a parent name when a category has no parent,
        /// as for the root in InsertTo or a parentless node in MoveTo.
        /// </summary>
        const string kNullCategoryName = @"<null>";
        /// <summary>
        /// Deepest depth a node may reach: InsertTo rejects a new node whose depth would exceed it,
        /// and MoveTo rejects a move that would push any node of the subtree past it. The root has
        /// depth 0, so at most 21 levels exist.
        /// </summary>
        const int kMaxNodeDepth = 20;
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public CategoryRepository(System.Data.Entity.DbContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Sets the public-category modified time through a DbInfoRepository sharing this context.
        /// Delete, Update, InsertTo for non-root nodes and both contact-adding methods call it
        /// after their own saves.
        /// </summary>
        private void UpdateDbInfoLastModifiedTimeUTC()
        {
            DbInfoRepository repo = new DbInfoRepository(Context);
            repo.LastModifiedTimeUTC_PublicCategory = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns a flat, pre-ordered list (sorted by left bound) of the account's categories that
        /// it can read, each labelled with its strongest permission. An unknown account gives
        /// ErrorAccountNotFound; an account with no categories gives RetCode.True with listResult
        /// left null, so callers must accept a null list on success.
        /// </summary>
        public RetCode GetCategoryListByAccount(Guid accountGuid, out List<WCContactCategory> listResult)
        {
            listResult = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            PermissionRepository accPerRepo = new PermissionRepository(this.Context);
            List<ContactCategory> _list = accPerRepo.GetCategoriesOfAccount(accountGuid)
                .OrderBy(o => o.db_tree_left)
                .ToList();
            if (_list == null || _list.Any() == false)
            {
                return RetCode.True;
            }
            listResult = TurnToList(accountGuid, _list);
            return RetCode.True;
        }

        /// <summary>
        /// Same contract as GetCategoryListByAccount, but the input is the categories referenced by
        /// the account's FavoriteCategoryV11 rows, still ordered by tree position and still
        /// filtered by CardRead in TurnToList.
        /// </summary>
        public RetCode GetCategoryListFavoriteByAccount(Guid accountGuid, out List<WCContactCategory> listResult)
        {
            listResult = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            List<ContactCategory> _list = Context.Set<FavoriteCategoryV11>()
                .Where(obj => obj.AccountGuid.Equals(accountGuid))
                .OrderBy(obj => obj.Category.db_tree_left)
                .Select(obj => obj.Category)
                .ToList();
            if (_list == null || _list.Any() == false)
            {
                return RetCode.True;
            }
            listResult = TurnToList(accountGuid, _list);
            return RetCode.True;
        }

        /// <summary>
        /// Same contract again, with the account's UsualCategory rows as the source; TurnToList
        /// drops any usual category the account can no longer read.
        /// </summary>
        public RetCode GetCategoryListUsualByAccount(Guid accountGuid, out List<WCContactCategory> listResult)
        {
            listResult = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            List<ContactCategory> _list = Context.Set<UsualCategory>()
                .Where(obj => obj.AccountGuid.Equals(accountGuid))
                .OrderBy(obj => obj.Category.db_tree_left)
                .Select(obj => obj.Category)
                .ToList();
            if (_list == null || _list.Any() == false)
            {
                return RetCode.True;
            }
            listResult = TurnToList(accountGuid, _list);
            return RetCode.True;
        }

        /// <summary>
        /// Builds three guid sets once, for CategoryManage, CardWrite and CardRead, so that
        /// calcPerm can label each category without further queries. It then keeps the input order
        /// and only the categories that pass the CardRead check.
        /// </summary>
        private List<WCContactCategory> TurnToList(Guid accountGuid, List<ContactCategory> list)
        {
            PermissionRepository accPerRepo = new PermissionRepository(Context);
            HashSet<Guid> categoryManageTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CategoryManage).Select(obj => obj.Guid).ToList());
            HashSet<Guid> writeTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardWrite).Select(obj => obj.Guid).ToList());
            HashSet<Guid> readTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardRead).Select(obj => obj.Guid).ToList());
            // Precedence is CategoryManage, then CardWrite, then CardRead, then None. For example,
            // a category present in both the write and read sets is labelled CardWrite.
            Func<Guid, WCCPermissionType> calcPerm = (Guid cateGuid) =>
            {
                return categoryManageTable.Contains(cateGuid) ? WCCPermissionType.CategoryManage :
                   writeTable.Contains(cateGuid) ? WCCPermissionType.CardWrite :
                   readTable.Contains(cateGuid) ? WCCPermissionType.CardRead :
                       WCCPermissionType.None;
            };
            List<WCContactCategory> listRetCate = new List<WCContactCategory>();
            foreach (ContactCategory cate in list)
            {
                // The CardRead check is separate from calcPerm: a category is returned only when
                // CheckIfAccountHasPermission yields RetCode.True, whatever label calcPerm would
                // give it.
                RetCode ret = accPerRepo.CheckIfAccountHasPermission(accountGuid, cate.Guid, WCCPermissionType.CardRead);
                if (ret == RetCode.True)
                {
                    WCContactCategory wcCate = new WCContactCategory();
                    wcCate.FromContactCategory(cate, calcPerm);
                    listRetCate.Add(wcCate);
                }
            }
            return listRetCate;
        }
        
        /// <summary>
        /// Turns a set of categories into nested WCContactCategory trees. Null or empty input
        /// returns null rather than an empty list. The input is sorted by left bound, so each
        /// dequeued node is followed by its whole subtree. Each node taken from the outer queue
        /// becomes a top-level entry, and the nodes after it whose right bound is not larger are
        /// handed to GetCategoryChildren as its descendants. Example: Root(1,10), A(2,5), A1(3,4),
        /// B(6,9) yields one top-level Root holding everything; without Root, A (with A1) and B
        /// become two top-level entries.
        /// </summary>
        public List<WCContactCategory> TurnToCategoryTree(Guid accountGuid, IEnumerable<ContactCategory> inputList)
        {
            if (inputList == null || inputList.Any() == false)
            {
                return null;
            }
            PermissionRepository accPerRepo = new PermissionRepository(Context);
            // These permission sets are built in the same way as in TurnToList, so both paths
            // label a category identically.
            HashSet<Guid> categoryManageTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CategoryManage).Select(obj => obj.Guid).ToList());
            HashSet<Guid> writeTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardWrite).Select(obj => obj.Guid).ToList());
            HashSet<Guid> readTable = new HashSet<Guid>(accPerRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardRead).Select(obj => obj.Guid).ToList());
            Func<Guid, WCCPermissionType> calcPerm = (Guid cateGuid) =>
            {
                return categoryManageTable.Contains(cateGuid) ? WCCPermissionType.CategoryManage :
                    writeTable.Contains(cateGuid) ? WCCPermissionType.CardWrite :
                    readTable.Contains(cateGuid) ? WCCPermissionType.CardRead :
                        WCCPermissionType.None;
            };
            Queue<ContactCategory> queue = new Queue<ContactCategory>(inputList.OrderBy(obj => obj.db_tree_left));
            List<WCContactCategory> result = new List<WCContactCategory>();
            while (queue.Any())
            {
                ContactCategory curRoot = queue.Dequeue();
                WCContactCategory wcCurRoot = new WCContactCategory();
                // The root gets an empty relative path so its children's paths start with "/Name".
                // Any other top-level node starts its own path at "/Name".
                if (IsRoot(curRoot) == false)
                {
                    wcCurRoot.RelativePath = "/" + curRoot.CategoryName;
                }
                else
                {
                    wcCurRoot.RelativePath = "";
                }
                wcCurRoot.FromContactCategory(curRoot, calcPerm);
                result.Add(wcCurRoot);
                Queue<ContactCategory> descendants = new Queue<ContactCategory>();
                while (queue.Any())
                {
                    ContactCategory peek = queue.Peek();
                    // Because nodes are in left-bound order, the first node whose right bound
                    // exceeds the current one lies outside its subtree, and so does everything
                    // after it. Example: with current A(2,5), A1(3,4) is taken and B(6,9) stops
                    // the loop and becomes the next top-level node.
                    if (peek.db_tree_right > curRoot.db_tree_right)
                    {
                        break;
                    }
                    peek = queue.Dequeue();
                    descendants.Enqueue(peek);
                }
                GetCategoryChildren(result, wcCurRoot, curRoot, descendants, calcPerm);
            }
            // Top-level entries, including those GetCategoryChildren promoted, are reordered with
            // WCContactCategory's own comparison, so the final order need not follow left bounds.
            result.Sort();
            return result;
        }

        /// <summary>
        /// Returns a flat pre-order list of the root category and its non-deleted descendants,
        /// keeping only nodes the account holds. A node the account lacks hides its whole subtree,
        /// even descendants the account does hold. An account with no categories returns True with
        /// a null result before the root is checked at all.
        /// </summary>
        public RetCode GetCategoryListByAccountAndCategory(Guid accountGuid, Guid rootCategoryGuid, out List<WCContactCategory> result)
        {
            result = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(Context);
            List<ContactCategory> acctCategories = perRepo.GetCategoriesOfAccount(accountGuid);
            if (acctCategories == null || acctCategories.Any() == false)
            {
                return RetCode.True;
            }
            // The root must itself be one of the account's categories, otherwise
            // ErrorCategoryNotFound.
            if (acctCategories.Any(obj => obj.Guid.Equals(rootCategoryGuid)) == false)
            {
                return RetCode.ErrorCategoryNotFound;
            }

            // Unlike the tree builders, permission here is looked up per category through
            // GetAccountPermission instead of prebuilt guid sets.
            Func<Guid, WCCPermissionType> calcPerm = (Guid cateGuid) =>
            {
                return perRepo.GetAccountPermission(accountGuid, cateGuid);
            };
            ContactCategory curRoot = this.GetByGuid(rootCategoryGuid);
            // The bounds test is inclusive, so the root itself is in the table when the account
            // holds it and it is not deleted.
            List<Guid> relativeCategories = acctCategories
                .Where(obj => obj.db_tree_left >= curRoot.db_tree_left && obj.db_tree_right <= curRoot.db_tree_right && !obj.IsDeleted)
                .OrderBy(obj => obj.db_tree_left)
                .Select(obj => obj.Guid)
                .ToList();
            HashSet<Guid> relativeCategoryTable = new HashSet<Guid>(relativeCategories);
            // GetDescendants excludes the node itself and sorts by left bound, so inserting the
            // root at index 0 gives the whole subtree in pre-order.
            List<ContactCategory> descendants = GetDescendants(curRoot).ToList();
            descendants.Insert(0, curRoot);
            List<WCContactCategory> resultList = new List<WCContactCategory>();
            for (int curIdx = 0, total = descendants.Count(); curIdx < total; curIdx++)
            {
                var curCate = descendants[curIdx];
                if (relativeCategoryTable.Contains(curCate.Guid))
                {
                    var wcCate = new WCContactCategory();
                    wcCate.FromContactCategory(curCate, calcPerm);
                    resultList.Add(wcCate);
                }
                else
                {
                    // Skips the current node's subtree by advancing curIdx while the next node's
                    // right bound is within the current one's; the for loop's increment then lands
                    // on the first node outside it. Example: [R(1,12), A(2,7), A1(3,4), A2(5,6),
                    // B(8,11)] with A missing skips A1 and A2 and resumes at B.
                    bool isBreak = false;
                    while (isBreak == false
                        && (curIdx + 1) < total)
                    {
                        var nextCate = descendants[curIdx + 1];
                        isBreak = (nextCate.db_tree_right > curCate.db_tree_right);
                        if (false == isBreak)
                        {
                            curIdx++;
                        }
                    }
                }
            }
            result = resultList;
            return RetCode.True;
        }

        /// <summary>
        /// Builds the account's category tree restricted to one root's subtree and returns it as a
        /// single-element list holding that root. Unknown account, missing root, or a root the
        /// account does not hold give the listed error codes. An account with no categories gives
        /// True with a null result.
        /// </summary>
        public RetCode GetCategoryTreeByAccountAndCategory(Guid accountGuid, Guid rootCategoryGuid, out List<WCContactCategory> result)
        {
            result = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(Context);
            List<ContactCategory> _list = perRepo.GetCategoriesOfAccount(accountGuid);
            if (_list == null || _list.Any() == false)
            {
                return RetCode.True;
            }
            ContactCategory curRoot = this.GetByGuid(rootCategoryGuid);
            if (curRoot == null)
            {
                return RetCode.ErrorCategoryNotFound;
            }
            if (_list.Any(obj => obj.Guid.Equals(curRoot.Guid)) == false)
            {
                return RetCode.ErrorCategoryNotFound;
            }
            // Inclusive bounds keep the root itself; deleted nodes are left out before tree
            // building.
            List<ContactCategory> relativeCategories = _list
                .Where(cate => cate.db_tree_left >= curRoot.db_tree_left && cate.db_tree_right <= curRoot.db_tree_right && !cate.IsDeleted)
                .ToList();
            List<WCContactCategory> categoryTree = TurnToCategoryTree(accountGuid, relativeCategories);
            // The root has the smallest left bound of the filtered set, so TurnToCategoryTree
            // dequeues it first and makes it a top-level entry. Entries that were promoted to the
            // top level because an intermediate category was missing are dropped here, since only
            // the root entry is returned.
            WCContactCategory retRoot = categoryTree.SingleOrDefault(obj => obj.Guid.Equals(curRoot.Guid));
            // When the root entry is absent, for example because the root row is marked deleted,
            // the method still reports True with a null result.
            if (retRoot == null)
            {
                return RetCode.True;
            }
            result = new List<WCContactCategory>();
            result.Add(retRoot);
            return RetCode.True;
        }

        /// <summary>
        /// Full tree of every category the account holds. An unknown account gives
        /// ErrorAccountNotFound; no categories gives True with a null result.
        /// </summary>
        public RetCode GetCategoryTreeByAccount(Guid accountGuid, out List<WCContactCategory> result)
        {
            result = null;
            AccountRepository accRepo = new AccountRepository(Context);
            bool exist = accRepo.IsAccountExist(accountGuid);
            if (false == exist)
            {
                return RetCode.ErrorAccountNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(Context);
            List<ContactCategory> _list = perRepo.GetCategoriesOfAccount(accountGuid);
            if (_list == null || _list.Any() == false)
            {
                return RetCode.True;
            }
            result = TurnToCategoryTree(accountGuid, _list);
            return RetCode.True;
        }

        /// <summary>
        /// Tree of the categories the account holds with the given permission. Unlike the other
        /// tree methods, it returns an empty list rather than null when there are none, and it
        /// reports no error for an unknown account.
        /// </summary>
        public List<WCContactCategory> GetCategoryTreeByAccount(Guid accountGuid, WCCPermissionType permission)
        {
            PermissionRepository perRepo = new PermissionRepository(Context);
            var list = perRepo.GetCategoriesOfAccountByPermission(accountGuid, permission).OrderBy(o => o.db_tree_left);
            if (list == null || list.Any() == false)
            {
                return new List<WCContactCategory>();
            }
            return TurnToCategoryTree(accountGuid, list);
        }

        /// <summary>
        /// Recursively places each node of curRoot's subtree, which arrives in left-bound order. A
        /// node exactly one level below curRoot is inserted into wcCurRoot's children with
        /// ParentGuid and an extended path. A node deeper than that had its real parent absent from
        /// the input, so it is added to result as a top-level entry with path "/Name". The node's
        /// own subtree is then peeled off the queue, using the same right-bound test as
        /// TurnToCategoryTree, and placed by a recursive call with the node as the new curRoot.
        /// </summary>
        private void GetCategoryChildren(List<WCContactCategory> result, WCContactCategory wcCurRoot, ContactCategory curRoot, Queue<ContactCategory> descendants, Func<Guid, WCCPermissionType> calcPerm)
        {
            while (descendants.Any())
            {
                ContactCategory child = descendants.Dequeue();
                WCContactCategory wcChild = new WCContactCategory();
                wcChild.FromContactCategory(child, calcPerm);
                int expectTierNumber = curRoot.db_tree_depth + 1;
                if (child.db_tree_depth == expectTierNumber)
                {
                    //! the first-tier
                    wcChild.ParentGuid = wcCurRoot.Guid;
                    // Paths accumulate down the tree. Example: under a root with path "" a child
                    // gets "/Sales", and its child gets "/Sales/East".
                    wcChild.RelativePath = wcCurRoot.RelativePath + "/" + wcChild.Name;
                    // Children are kept in the order defined by WCContactCategory.InsertSort
                    // rather than by tree position.
                    WCContactCategory.InsertSort(wcCurRoot.Children, wcChild);
                }
                else if (child.db_tree_depth > expectTierNumber)
                {
                    //! the root child
                    wcChild.RelativePath = "/" + wcChild.Name;
                    result.Add(wcChild);
                }
                else
                {
                    // Every node in the queue lies inside curRoot's bounds, so consistent
                    // nested-set data always gives it a larger depth; a shallower or equal depth
                    // means the bounds and depths disagree.
                    throw new ArgumentException(@"Critical Errors. This algorithm MUST NOT encounter this case.");
                }
                Queue<ContactCategory> queue = new Queue<ContactCategory>();
                while (descendants.Any())
                {
                    ContactCategory peek = descendants.Peek();
                    if (peek.db_tree_right > child.db_tree_right)
                    {
                        break;
                    }
                    peek = descendants.Dequeue();
                    queue.Enqueue(peek);
                }
                GetCategoryChildren(result, wcChild, child, queue, calcPerm);
            }
        }

        /// <summary>
        /// For each requested category, fills a WCCategoryPathInfo with its name, the path type,
        /// the account's permission on it, and a relative path. The path is built from the category
        /// upward and stops at the first ancestor that fails checkReadable, so it is the longest
        /// readable chain ending at the category. Example: Root/Sales/East where the account reads
        /// East and Sales but not Root gives "/Sales/East". If East itself is unreadable, the path
        /// is empty.
        /// </summary>
        public void GetCategoryPathInfo(Guid accountGuid, HashSet<Guid> categoryGuids, WCCategoryPathType pathType, out Dictionary<Guid, WCCategoryPathInfo> result)
        {
            result = new Dictionary<Guid, WCCategoryPathInfo>();
            PermissionRepository perRepo = new PermissionRepository(Context);
            FavoriteCategoryV11Repository favRepo = new FavoriteCategoryV11Repository(Context);
            // Readability is judged only by CardRead membership, while pathInfo.Permission comes
            // from a separate GetAccountPermission call.
            List<ContactCategory> cateInAccount = perRepo.GetCategoriesOfAccountByPermission(accountGuid, WCCPermissionType.CardRead).ToList();
            HashSet<Guid> readTable = new HashSet<Guid>();
            cateInAccount.ForEach(cate => readTable.Add(cate.Guid));
            HashSet<Guid> favTable = null;
            // The favorite set is built only for the Favorite path type; for Normal it stays null
            // and checkReadable never touches it.
            if (pathType == WCCategoryPathType.Favorite)
            {
                var favList = favRepo.GetAll(accountGuid).ToList();
                favTable = new HashSet<Guid>();
                favList.ForEach(fav => favTable.Add(fav.CategoryGuid));
            }
            // In Favorite mode every node on the path must be both readable and a favorite of the
            // account. Any other path type throws, but only when the first path step is checked.
            Func<Guid, bool> checkReadable = (Guid Guid) =>
            {
                if (pathType == WCCategoryPathType.Normal)
                {
                    return readTable.Contains(Guid);
                }
                else if (pathType == WCCategoryPathType.Favorite)
                {
                    return readTable.Contains(Guid) && favTable.Contains(Guid);
                }
                else
                {
                    throw new ArgumentException("Invalid category path type.");
                }
            };
            CategoryRepository cateRepo = new CategoryRepository(Context);
            foreach (var guid in categoryGuids)
            {
                ContactCategory cate = cateRepo.GetByGuid(guid);
                // GetAncestors sorts outermost first. Appending the category and reversing gives
                // category, parent, grandparent and so on up to the root, which is the order the
                // prepending loop below needs.
                List<ContactCategory> list = cateRepo.GetAncestors(cate).ToList();
                list.Add(cate);
                list.Reverse();

                WCCategoryPathInfo pathInfo = new WCCategoryPathInfo();
                pathInfo.Guid = guid;
                pathInfo.Name = cate.CategoryName;
                pathInfo.PathType = pathType;
                //! Permission
                WCCPermissionType permission = perRepo.GetAccountPermission(accountGuid, cate.Guid);
                pathInfo.Permission = permission;
                //! Relative path
                string relativePath = @"";
                foreach (var item in list)
                {
                    if (checkReadable(item.Guid) == false)
                    {
                        break;
                    }
                    // Each readable name is prepended, so walking upward still produces a
                    // root-to-leaf string.
                    relativePath = @"/" + item.CategoryName + relativePath;
                }
                pathInfo.RelativePath = relativePath;
                // categoryGuids is a HashSet, so no key is added twice and Dictionary.Add cannot
                // throw for a duplicate here.
                result.Add(guid, pathInfo);
            }
        }

        /// <summary>
        /// Includes soft-deleted rows; callers add their own IsDeleted filters where needed.
        /// </summary>
        public IQueryable<ContactCategory> GetAll()
        {
            return this.Set.AsQueryable();
        }

        public bool IsCategoryExist(Guid categoryGuid)
        {
            return this.Set.Any(obj => obj.Guid.Equals(categoryGuid) && obj.IsDeleted == false);
        }

        /// <summary>
        /// A null node returns every non-deleted category. Otherwise the strict bounds exclude the
        /// node itself, and results are sorted by left bound, which puts them in pre-order as the
        /// tree-building loops require.
        /// </summary>
        public IQueryable<ContactCategory> GetDescendants(ContactCategory node)
        {
            if (node == null)
            {
                return GetAll()
                    .Where(c => c.IsDeleted == false)
                    .OrderBy(c => c.db_tree_left);
            }
            return GetAll()
                .Where(obj => obj.IsDeleted == false && obj.db_tree_left > node.db_tree_left && obj.db_tree_right < node.db_tree_right)
                .OrderBy(obj => obj.db_tree_left);
        }

        /// <summary>
        /// Returns null for a null node or for the root (left bound 1). Otherwise it returns the
        /// unique node that strictly encloses this one at exactly one level shallower. Deleted rows
        /// are not filtered, so a soft-deleted parent is still returned.
        /// </summary>
        public ContactCategory GetParent(ContactCategory node)
        {
            if (node == null)
            {
                return null;
            }
            if (node.db_tree_left == 1)
            {
                return null;
            }
            ContactCategory retCate =
                GetAll()
                    .Where(o => o.db_tree_left < node.db_tree_left
                        && o.db_tree_right > node.db_tree_right
                        && o.db_tree_depth == node.db_tree_depth - 1)
                    .SingleOrDefault();
            return retCate;
        }

        /// <summary>
        /// A null node yields the root's direct children (depth 1), unsorted. Otherwise it yields
        /// the non-deleted direct children sorted by left bound.
        /// </summary>
        public IQueryable<ContactCategory> GetChildren(ContactCategory node)
        {
            if (node == null)
            {
                return GetAll().Where(obj => obj.db_tree_depth == 1 && obj.IsDeleted == false);
            }
            return GetAll()
                .Where(obj =>
                    obj.db_tree_depth == node.db_tree_depth + 1
                    && obj.IsDeleted == false
                    && obj.db_tree_left > node.db_tree_left
                    && obj.db_tree_right < node.db_tree_right)
                .OrderBy(obj => obj.db_tree_left);
        }

        /// <summary>
        /// Returns null rather than an empty query when the guid is unknown; the lookup itself does
        /// not skip deleted rows.
        /// </summary>
        public IQueryable<ContactCategory> GetChildren(Guid nodeGuid)
        {
            ContactCategory cate = GetAll().SingleOrDefault(cc => cc.Guid.Equals(nodeGuid));
            if (cate == null)
            {
                return null;
            }
            return GetChildren(cate);
        }

        /// <summary>
        /// Builds a backslash path limited to the depth levels nearest the category and prefixed
        /// with "..." when the path was cut. Example: for Root&gt;A&gt;B&gt;C and C with depth 2,
        /// the list becomes [C,B,A], two names are taken and the result is "...\B\C". For a
        /// top-level category A with the default depth of 1, the result is "\A". For the root
        /// itself, it is empty.
        /// </summary>
        public string GetPathString(Guid categoryGuid, int depth = 1)
        {
            ContactCategory cate = Set.Find(categoryGuid);
            if (cate == null)
            {
                return string.Empty;
            }
            //! get ancestors
            var ancestors = GetAncestors(cate);
            var list = new List<ContactCategory>();
            if (ancestors != null && ancestors.Any())
            {
                ancestors.ToList().ForEach(o => list.Add(o));
                // Ancestors are sorted by left bound, so index 0 is the outermost non-deleted
                // ancestor, normally the root, which never appears in the path.
                list.RemoveAt(0);
            }
            list.Add(cate);
            list.Reverse();
            //! generate path string
            int listCount = list.Count;
            int take = Math.Min(depth, listCount);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < take; i++)
            {
                ContactCategory curCate = list[i];
                if (IsRoot(curCate) == false)
                {
                    // Inserting at position 0 while walking from the category upward leaves the
                    // nearest names at the right-hand end.
                    sb.Insert(0, "\\" + curCate.CategoryName);
                }
            }
            // The path is marked as cut whenever fewer levels were taken than exist below the
            // root.
            var notComplete = (listCount != take);
            if (notComplete)
            {
                sb.Insert(0, "...");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the non-deleted nodes that strictly enclose the given one, outermost first. A
        /// null node returns null, not an empty query.
        /// </summary>
        public IQueryable<ContactCategory> GetAncestors(ContactCategory node)
        {
            if (node == null)
            {
                return null;
            }
            return GetAll()
                .Where(obj => obj.IsDeleted == false && obj.db_tree_left < node.db_tree_left && obj.db_tree_right > node.db_tree_right)
                .OrderBy(obj => obj.db_tree_left);
        }

        /// <summary>
        /// Pure in-memory bound comparison with no database access; the node must be strictly
        /// inside parent, so a node is not its own descendant.
        /// </summary>
        public bool IsDescendant(ContactCategory parent, ContactCategory descendant)
        {
            return parent.db_tree_left < descendant.db_tree_left &&
                parent.db_tree_right > descendant.db_tree_right &&
                parent.db_tree_depth < descendant.db_tree_depth;
        }

        /// <summary>
        /// Same strict containment test as IsDescendant, with the depth required to be exactly one
        /// more than parent's.
        /// </summary>
        public bool IsChild(ContactCategory parent, ContactCategory child)
        {
            return parent.db_tree_left < child.db_tree_left
                && parent.db_tree_right > child.db_tree_right
                && ((parent.db_tree_depth + 1) == child.db_tree_depth);
        }

        /// <summary>
        /// A true IsLeaf flag is trusted without a query. Otherwise the node counts as a leaf when
        /// it has no non-deleted direct child, so a node whose children are all soft-deleted is a
        /// leaf.
        /// </summary>
        public bool IsLeaf(ContactCategory node)
        {
            bool isLeaf = node.IsLeaf;
            if (isLeaf)
            {
                return true;
            }
            isLeaf = !this.Set.Any(obj =>
                obj.db_tree_left > node.db_tree_left
                && obj.db_tree_right < node.db_tree_right
                && obj.db_tree_depth == node.db_tree_depth + 1
                && obj.IsDeleted == false);
            return isLeaf;
        }

        /// <summary>
        /// DbSet.Find checks tracked entities before querying by key and does not filter
        /// soft-deleted rows.
        /// </summary>
        public ContactCategory GetByGuid(Guid guid)
        {
            return Set.Find(guid);
        }

        /// <summary>
        /// An unparsable string returns null instead of throwing.
        /// </summary>
        public ContactCategory GetByGuidString(string strGuid)
        {
            Guid cateGuid;
            if (false == Guid.TryParse(strGuid, out cateGuid))
            {
                return null;
            }
            return GetByGuid(cateGuid);
        }

        /// <summary>
        /// When ignoreDelete is false, the row is returned even if soft-deleted. When it is true,
        /// only a non-deleted row is returned, otherwise null.
        /// </summary>
        public ContactCategory GetByGuid(Guid guid, bool ignoreDelete)
        {
            if (false == ignoreDelete)
            {
                return GetByGuid(guid);
            }
            ContactCategory cate = Set.SingleOrDefault(obj => obj.Guid.Equals(guid) && obj.IsDeleted == false);
            return cate;
        }

        /// <summary>
        /// The root is the only node with left bound 1; SingleOrDefault throws if more than one row
        /// has it.
        /// </summary>
        public ContactCategory GetRoot()
        {
            return GetAll().Where(obj => obj.db_tree_left == 1).SingleOrDefault();
        }

        public bool IsRoot(ContactCategory node)
        {
            return node.db_tree_left == 1;
        }

        /// <summary>
        /// An unknown guid gives a null category, which the overload rejects as
        /// ErrorInvalidParameter.
        /// </summary>
        public RetCode Delete(Guid categoryGuid)
        {
            ContactCategory cate = GetByGuid(categoryGuid);
            return Delete(cate);
        }

        public RetCode Delete(ContactCategory category)
        {
            return Delete(category, DateTime.UtcNow);
        }

        /// <summary>
        /// Soft-deletes the category and its whole non-deleted subtree under ReadCommitted with a
        /// five-minute timeout. Every node, each contact mapped to it, and each image of those
        /// contacts is flagged deleted with the same timestamp, and usual and favorite rows
        /// referencing the nodes are removed. Tree bounds are left unchanged, so deleted nodes keep
        /// their positions. A null category or the root gives ErrorInvalidParameter.
        /// </summary>
        public RetCode Delete(ContactCategory category, DateTime modifiedTimeUTC)
        {
            if (category == null)
            {
                return RetCode.ErrorInvalidParameter;
            }
            //! root canot be deleted
            if (category.db_tree_left == 1)
            {
                return RetCode.ErrorInvalidParameter;
            }
            TransactionOptions txOpt = new TransactionOptions();
            txOpt.IsolationLevel = IsolationLevel.ReadCommitted;
            txOpt.Timeout = new TimeSpan(0, 5, 0);
            using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Required, txOpt))
            {
                // The row is re-read inside the transaction so the row-version comparison below
                // uses its current state.
                ContactCategory cateInDb = Set.SingleOrDefault(obj => obj.Guid.Equals(category.Guid));
                if (cateInDb == null)
                {
                    return RetCode.ErrorDataNotFound;
                }
                // Optimistic locking: the caller's copy must carry the same row version as the
                // stored row, otherwise nothing is changed and ErrorOptimisticLocking is returned.
                if (cateInDb.RowVersion.Equals(category.RowVersion) == false)
                {
                    return RetCode.ErrorOptimisticLocking;
                }

                cateInDb.IsDeleted = true;
                cateInDb.ModifiedTimeUTC = modifiedTimeUTC;

                // Shared by the category and each descendant, so contacts and their images all
                // receive the category's deletion timestamp.
                Action<List<Contact>> setContactRelevant = (cnts) =>
                {
                    var cntImgSet = this.Context.Set<ContactImage>();
                    cnts.ForEach(c =>
                    {
                        c.IsDelete = true;
                        c.ModifiedTimeUTC = modifiedTimeUTC;
                        var cimgs = cntImgSet.Where(cimg => cimg.ContactGuid.Equals(c.Guid)).ToList();
                        cimgs.ForEach(cimg =>
                            {
                                cimg.IsDelete = true;
                                cimg.ModifiedTimeUTC = modifiedTimeUTC;
                            });
                    });
                };

                List<Contact> cnts = cateInDb.ContactSet
                    .Select(rel => rel.Contact)
                    .ToList();
                setContactRelevant(cnts);
                // This query is enumerated twice, here and for the cleanup loop below. Both runs
                // happen before SaveChanges, so the database still shows these rows as not deleted
                // and both passes see the same descendants.
                var descendants = GetDescendants(cateInDb);
                foreach (ContactCategory temp in descendants)
                {
                    temp.IsDeleted = true;
                    temp.ModifiedTimeUTC = modifiedTimeUTC;
                    var cnts2 = temp.ContactSet
                        .Select(rel => rel.Contact)
                        .ToList();
                    setContactRelevant(cnts2);
                }
                // Usual and favorite rows referencing a category are removed through TTDelete
                // statements rather than tracked entities.
                Action<ContactCategory> categoryPostAction = (cate) =>
                {
                    Context.TTDelete(typeof(UsualCategory), @"where CategoryGuid = {0}", cate.Guid);
                    Context.TTDelete(typeof(FavoriteCategoryV11), @"where CategoryGuid = {0}", cate.Guid);
                };
                //! Remove usual categories and favorite categories from the itself.
                categoryPostAction(category);
                //! Remove usual categories and favorite categories from the descendants.
                foreach (ContactCategory temp in descendants)
                {
                    categoryPostAction(temp);
                }
                OnAddSystemLog(new PostActionEventArgs(this.Context)
                {
                    ActionResult = true,
                    ActionType = WCCSysLogActionType.DeleteCategory,
                    Description = string.Format("{0} has been deleted.", category.CategoryName),
                    TargetGuid = category.Guid,
                    TargetType = WCCSysLogTargetType.ContactCategory,
                });
                // Early returns inside the scope leave without calling Complete, so disposing the
                // scope rolls back any work; only this path commits.
                SaveChanges();
                txScope.Complete();
            }

            UpdateDbInfoLastModifiedTimeUTC();
            return RetCode.True;
        }

        public RetCode Update(ContactCategory category)
        {
            return Update(category, DateTime.UtcNow);
        }

        /// <summary>
        /// Saves a category's editable fields under a Serializable scope. Renaming into a name
        /// already used by a non-deleted sibling fails with ErrorCategoryDuplicateName. Tree
        /// bounds, depth and row version are never written, so Update cannot move a node. With
        /// ignoreNullField set, a null or empty Description leaves the stored description
        /// untouched.
        /// </summary>
        public RetCode Update(ContactCategory category, DateTime modifiedTimeUTC, bool ignoreNullField = false)
        {
            TransactionOptions txOpt = new TransactionOptions();
            txOpt.IsolationLevel = IsolationLevel.Serializable;
            txOpt.Timeout = new TimeSpan(0, 5, 0);
            using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Required, txOpt))
            {
                //! Check the duplicated name in current tier. 
                ContactCategory parent = Set
                    .SingleOrDefault(obj =>
                        obj.db_tree_left < category.db_tree_left &&
                        obj.db_tree_right > category.db_tree_right &&
                        obj.db_tree_depth == category.db_tree_depth - 1);
                if (parent != null)
                {
                    // The sibling test excludes the category itself by its left bound. The second,
                    // in-memory comparison uses .NET string equality, so a match from the
                    // database's own comparison counts only when the names are exactly equal.
                    bool exist = Set
                        .Where(o =>
                            o.db_tree_left > parent.db_tree_left &&
                            o.db_tree_right < parent.db_tree_right &&
                            o.db_tree_depth == parent.db_tree_depth + 1 &&
                            o.IsDeleted == false &&
                            o.db_tree_left != category.db_tree_left &&
                            o.CategoryName == category.CategoryName)
                        .AsEnumerable()
                        .Where(o => o.CategoryName == category.CategoryName)
                        .Any();
                    if (exist)
                    {
                        return RetCode.ErrorCategoryDuplicateName;
                    }
                }

                category.ComputeMD5();
                // Only entities already tracked are searched. Copying values into a tracked
                // instance avoids attaching a second instance with the same key, which Entity
                // Framework refuses.
                var cateInDb = Set.Local.SingleOrDefault(obj => obj.Guid.Equals(category.Guid));
                System.Data.Entity.Infrastructure.DbEntityEntry<ContactCategory> modify = null;
                if (cateInDb != null)
                {
                    modify = Context.Entry(cateInDb);
                    modify.CurrentValues.SetValues(category);
                }
                else
                {
                    Set.Attach(category);
                    modify = Context.Entry(category);
                    modify.State = System.Data.Entity.EntityState.Modified;
                }
                // These columns are excluded from the update after the entry is marked modified,
                // so the SQL UPDATE never overwrites tree structure or the row version.
                modify.Property(obj => obj.db_tree_depth).IsModified = false;
                modify.Property(obj => obj.db_tree_left).IsModified = false;
                modify.Property(obj => obj.db_tree_right).IsModified = false;
                modify.Property(obj => obj.db_row_version).IsModified = false;
                if (ignoreNullField && string.IsNullOrEmpty(category.Description))
                {
                    modify.Property(obj => obj.Description).IsModified = false;
                }
                modify.Entity.ModifiedTimeUTC = modifiedTimeUTC;

                OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.UpdateCategory, TargetGuid = category.Guid, TargetType = WCCSysLogTargetType.ContactCategory, Description = string.Format(@"{0} has been modified.", category.CategoryName) });
                SaveChanges();
                txScope.Complete();
            }
            UpdateDbInfoLastModifiedTimeUTC();
            return RetCode.True;
        }

        /// <summary>
        /// Moves subRoot and its subtree to become the last child of toParent, then resets every
        /// moved non-deleted node's permissions to those inherited from toParent. A null argument,
        /// or a target inside the subtree or equal to subRoot, gives ErrorInvalidParameter. A bulk
        /// update that touches no rows gives False; returning before Complete rolls back the whole
        /// move.
        /// </summary>
        public RetCode MoveTo(ContactCategory toParent, ContactCategory subRoot)
        {
            if (toParent == null
                || subRoot == null)
            {
                return RetCode.ErrorInvalidParameter;
            }
            if (toParent.db_tree_left >= subRoot.db_tree_left && toParent.db_tree_right <= subRoot.db_tree_right)
            {
                return RetCode.ErrorInvalidParameter;
            }
            //! Check depth value
            IQueryable<ContactCategory> _descendants = GetDescendants(subRoot).Where(obj => obj.IsDeleted == false);
            // The depth check uses the deepest non-deleted node of the subtree. Example: toParent
            // at depth 3 and a subtree from depth 2 down to depth 5 gives 3 + (5 - 2 + 1) = 7 as
            // the new deepest level, which must not exceed kMaxNodeDepth.
            int maxDepth = _descendants.Any() ?
                _descendants.Max(obj => obj.db_tree_depth) :
                subRoot.db_tree_depth;
            int newMaxDepth = toParent.db_tree_depth + (maxDepth - subRoot.db_tree_depth + 1);
            if (newMaxDepth > kMaxNodeDepth)
            {
                return RetCode.ErrorCategory_InvalidDepthValue;
            }

            ContactCategory parentCategory = GetParent(subRoot);
            // The old parent's name is captured before the move for the log entry.
            string srcCategoryName = parentCategory != null ? parentCategory.CategoryName : kNullCategoryName;
            TransactionOptions txOpt = new TransactionOptions();
            txOpt.IsolationLevel = IsolationLevel.Serializable;
            txOpt.Timeout = new TimeSpan(0, 1, 0);
            using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Required, txOpt))
            {
                // Both nodes are reloaded inside the transaction so the bound arithmetic below
                // uses the stored values, not possibly stale copies.
                Context.Entry<ContactCategory>(toParent).Reload();
                Context.Entry<ContactCategory>(subRoot).Reload();
                int subTreeLeftRightDist = subRoot.db_tree_right - subRoot.db_tree_left + 1;
                int subTreeOldRight = subRoot.db_tree_right;
                int count = 0;
                // Adding tier to every depth in the subtree puts subRoot at toParent's depth plus
                // one and keeps relative depths intact.
                int tier = toParent.db_tree_depth - subRoot.db_tree_depth + 1;
                // Negating the subtree's bounds parks it outside the positive range, so the
                // following gap-opening and gap-closing updates cannot touch it. Example for
                // moving A1(3,4) under B(6,9) in Root(1,10), A(2,5), B1(7,8): A1 becomes (-3,-4)
                // and tier is 0.
                count = Context.TTUpdate(typeof(ContactCategory),
                        "set db_tree_left = -db_tree_left, db_tree_right = -db_tree_right, db_tree_depth = db_tree_depth + {2} where db_tree_left >= {0} and db_tree_right <= {1}",
                        subRoot.db_tree_left, subRoot.db_tree_right, tier);
                if (count == 0)
                {
                    return RetCode.False;
                }
                int toTreeLeft = toParent.db_tree_right;
                // Opens a gap the width of the subtree at toParent's right bound. In the example,
                // every bound of 9 or more grows by 2: B's right becomes 11 and Root's becomes 12.
                count = Context.TTUpdate(typeof(ContactCategory), "set db_tree_left = db_tree_left+{0} where db_tree_left >= {1}", subTreeLeftRightDist, toTreeLeft);
                count += Context.TTUpdate(typeof(ContactCategory), "set db_tree_right = db_tree_right+{0} where db_tree_right >= {1}", subTreeLeftRightDist, toTreeLeft);
                if (count == 0)
                {
                    return RetCode.False;
                }
                // Closes the hole the subtree left behind. In the example, bounds above 4 shrink
                // by 2, giving Root(1,10), A(2,3), B(4,9), B1(5,6) with 7 and 8 free.
                count = Context.TTUpdate(typeof(ContactCategory), "set db_tree_left = db_tree_left-{0} where db_tree_left > {1}", subTreeLeftRightDist, subTreeOldRight);
                count += Context.TTUpdate(typeof(ContactCategory), "set db_tree_right = db_tree_right-{0} where db_tree_right > {1}", subTreeLeftRightDist, subTreeOldRight);
                if (count == 0)
                {
                    return RetCode.False;
                }
                Context.Entry<ContactCategory>(toParent).Reload();
                Context.Entry<ContactCategory>(subRoot).Reload();
                // After the reload, toParent's right bound minus the width is the start of the
                // gap, and depLeft is subRoot's negated left bound. Each parked bound v becomes
                // newLeft + depLeft - v, which restores the subtree's original spacing at the new
                // position.
                int newLeft = toParent.db_tree_right - subTreeLeftRightDist;
                int depLeft = subRoot.db_tree_left;
                // Only the negated rows meet the condition, because positive bounds can never be
                // at most a negative left. In the example, newLeft is 7 and depLeft is -3, so A1
                // gets 7 + (-3) - (-3) = 7 and 7 + (-3) - (-4) = 8.
                count = Context.TTUpdate(typeof(ContactCategory), "set db_tree_left = {0} + {1} - db_tree_left, db_tree_right = {0} + {1} - db_tree_right where db_tree_left <= {2} and db_tree_right >= {3}", newLeft, depLeft, subRoot.db_tree_left, subRoot.db_tree_right);
                if (count == 0)
                {
                    return RetCode.False;
                }
                //! Refresh
                var contextCateList = Context.Set<ContactCategory>().Local.ToList();
                contextCateList.ForEach(obj =>
                {
                    Context.Entry<ContactCategory>(obj).Reload();
                });
                OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.MoveCategory, TargetGuid = subRoot.Guid, TargetType = WCCSysLogTargetType.ContactCategory, CategorySource = srcCategoryName, CategoryDestination = toParent.CategoryName, Description = string.Format(@"move {0} from {1} to {2}.", subRoot.CategoryName, srcCategoryName, toParent.CategoryName) });
                Context.SaveChanges();

                //! Inherit parent category's permission.
                List<ContactCategory> descendants = GetDescendants(subRoot).ToList();
                descendants.Add(subRoot);
                var perRepo = new PermissionRepository(Context);
                // Permissions are cleared and re-inherited for subRoot and every non-deleted
                // descendant, each from toParent directly; only successful steps are logged.
                foreach (var category in descendants)
                {
                    //! clean up all the permissions of category, including account permission، department permission and group permission.
                    var ret = perRepo.RemoveAllPermissionOfCategory(category.Guid);
                    if (ret == RetCode.True)
                    {
                        OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.RemoveAllPermissionOfCategory, TargetGuid = category.Guid, TargetType = WCCSysLogTargetType.ContactCategory, CategoryDestination = category.CategoryName, Description = string.Format(Resource.IDS_SystemLog_Description_RemoveAllPermissionOfCategory) });
                    }
                    //! try to inherit all the permission from the new parent.
                    ret = perRepo.InheritPermissionsFromParentCategory(category.Guid, toParent.Guid);
                    if (ret == RetCode.True)
                    {
                        OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.InheritPermission, TargetGuid = category.Guid, TargetType = WCCSysLogTargetType.ContactCategory, CategoryDestination = category.CategoryName, Description = string.Format(Resource.IDS_SystemLog_Description_InheritPermission + @"({0})", toParent.CategoryName) });
                    }
                }

                Context.SaveChanges();
                txScope.Complete();
                return RetCode.True;
            }
        }

        /// <summary>
        /// Resolves or creates a path starting at the root, with no permission check, no post
        /// action and no renaming; any failure returns null instead of an error code.
        /// </summary>
        public ContactCategory CreateOrGetCategoryByPath(IEnumerable<string> categoryPath)
        {
            ContactCategory root = GetRoot();
            ContactCategory category = null;
            RetCode ret = CreateOrGetCategoryByPath(root.Guid, categoryPath, null, null, false, out category);
            if (ret == RetCode.True)
            {
                return category;
            }
            return null;
        }

        /// <summary>
        /// Walks categoryPath one segment at a time from rootGuid. Each segment is trimmed, blank
        /// segments are skipped, and each resolved segment becomes the parent for the next. Missing
        /// segments are created through InsertTo, which also inherits permissions. postAction runs
        /// for every resolved segment. The result is the last segment, or the start category itself
        /// when the path has no non-blank segment.
        /// </summary>
        public RetCode CreateOrGetCategoryByPath(Guid rootGuid, IEnumerable<string> categoryPath, Func<Guid, bool> checkPermission, Action<ContactCategory> postAction, bool autoAvoidNameConfliction, out ContactCategory result)
        {
            result = null;
            ContactCategory root = GetByGuid(rootGuid);
            if (root == null)
            {
                return RetCode.ErrorCategoryNotFound;
            }
            if (checkPermission != null && checkPermission(root.Guid) == false)
            {
                return RetCode.ErrorPermissionDeny;
            }
            foreach (string temp in categoryPath)
            {
                string cateName = temp.Trim();
                if (false == string.IsNullOrWhiteSpace(cateName))
                {
                    // The lookup filters by name in the query and again in memory, so only an
                    // exact .NET string match counts as the existing child.
                    ContactCategory curCate = GetChildren(root)
                        .Where(c => c.CategoryName == cateName && c.IsDeleted == false)
                        .AsEnumerable()
                        .FirstOrDefault(c => c.CategoryName == cateName);
                    if (curCate == null)
                    {
                        curCate = new ContactCategory(cateName);
                        RetCode insertRet = InsertTo(root, curCate);
                        // A failed insert, such as one exceeding kMaxNodeDepth, stops the walk and
                        // returns InsertTo's code with a null result.
                        if (insertRet != RetCode.True)
                        {
                            return insertRet;
                        }
                    }
                    else
                    {
                        bool hasPermission = false;
                        if (checkPermission == null)
                        {
                            //! Don't check permission.
                            hasPermission = true;
                        }
                        else
                        {
                            hasPermission = checkPermission(curCate.Guid);
                        }
                        // An existing child the caller may not use either fails the call or, with
                        // autoAvoidNameConfliction, is replaced by a numbered sibling.
                        if (hasPermission == false)
                        {
                            //! Search the contact category with the same name in the current tier.
                            if (autoAvoidNameConfliction == false)
                            {
                                //! Failed.
                                return RetCode.ErrorPermissionDeny;
                            }
                            int idx = 1;
                            bool catched = false;
                            while (catched == false)
                            {
                                // Tries names "Name(1)", "Name(2)" and so on until it finds a
                                // missing name, which is then created, or an existing permitted
                                // one. Example: "Sales" denied, "Sales(1)" exists and is denied,
                                // "Sales(2)" absent, so "Sales(2)" is created.
                                string newName = string.Format(@"{0}({1})", cateName, idx);
                                var cate = GetChildren(root)
                                    .Where(c => c.CategoryName == newName && c.IsDeleted == false)
                                    .AsEnumerable()
                                    .FirstOrDefault(c => c.CategoryName == newName);
                                if (cate == null || checkPermission(cate.Guid) == true)
                                {
                                    catched = true;
                                    if (cate == null)
                                    {
                                        cate = new ContactCategory(newName);
                                        InsertTo(root, cate);
                                    }
                                    curCate = cate;
                                }
                                else
                                {
                                    idx++;
                                }
                            }
                        }
                    }
                    root = curCate;
                    if (postAction != null)
                    {
                        postAction(curCate);
                    }
                }
            }
            result = root;
            return RetCode.True;
        }

        /// <summary>
        /// Without checking permission.
        /// </summary>
        public RetCode InsertTo(ContactCategory parent, ContactCategory node)
        {
            node.ComputeMD5();
            if (parent == null)
            {
                //! create root category
                TransactionOptions txOpt = new TransactionOptions();
                txOpt.IsolationLevel = IsolationLevel.Serializable;
                txOpt.Timeout = new TimeSpan(0, 1, 0);
                using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Required, txOpt))
                {
                    bool exist = GetAll().Any();
                    if (exist)
                    {
                        //! Root canot be created.
                        return RetCode.ErrorInvalidParameter;
                    }
                    node.db_tree_left = 1;
                    node.db_tree_right = 2;
                    node.db_tree_depth = 0;
                    Context.Set<ContactCategory>().Add(node);
                    Context.SaveChanges();
                    txScope.Complete();
                }
            }
            else
            {
                //! Check depth value
                int newDepth = parent.db_tree_depth + 1;
                if (newDepth > kMaxNodeDepth)
                {
                    return RetCode.ErrorCategory_InvalidDepthValue;
                }
                TransactionOptions txOpt = new TransactionOptions();
                txOpt.IsolationLevel = IsolationLevel.Serializable;
                txOpt.Timeout = new TimeSpan(0, 1, 0);
                using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Required, txOpt))
                {
                    // The parent is reloaded inside the Serializable transaction so its right
                    // bound is current when the gap is computed.
                    Context.Entry<ContactCategory>(parent).Reload();
                    bool exist = Context.Set<ContactCategory>()
                        .Where(o => o.db_tree_left > parent.db_tree_left && o.db_tree_right < parent.db_tree_right && o.db_tree_depth == parent.db_tree_depth + 1 && o.IsDeleted == false && o.CategoryName == node.CategoryName)
                        .AsEnumerable()
                        .Where(o => o.CategoryName == node.CategoryName)
                        .Any();
                    if (exist)
                    {
                        return RetCode.ErrorCategoryDuplicateName;
                    }

                    // Every bound above parent's right minus one shifts by 2, which includes
                    // parent's own right bound. Example: parent B(4,9) gives tree_index 8; B
                    // becomes (4,11) and the new node takes (9,10) at B's depth plus one.
                    int tree_index = parent.db_tree_right - 1;
                    Context.TTUpdate(typeof(ContactCategory), "set db_tree_left = db_tree_left + 2 where db_tree_left > {0}", tree_index);
                    Context.TTUpdate(typeof(ContactCategory), "set db_tree_right = db_tree_right + 2 where db_tree_right > {0}", tree_index);

                    node.db_tree_left = tree_index + 1;
                    node.db_tree_right = tree_index + 2;
                    node.db_tree_depth = parent.db_tree_depth + 1;
                    var cateSet = Context.Set<ContactCategory>();
                    cateSet.Add(node);
                    Context.SaveChanges();
                    UpdateDbInfoLastModifiedTimeUTC();
                    //! refresh 
                    var catelog = cateSet.Local
                        .Where(o =>
                                o.db_tree_left >= tree_index
                                || o.db_tree_right >= tree_index)
                        .ToList();
                    catelog.ForEach((obj) =>
                    {
                        Context.Entry<ContactCategory>(obj).Reload();
                    });
                    txScope.Complete();
                }
            }

            string description = parent != null ? parent.CategoryName : kNullCategoryName;
            OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.CreateCategory, CategoryDestination = description, TargetGuid = node.Guid, TargetType = WCCSysLogTargetType.ContactCategory, Description = string.Format(@"{0} has been inserted to {1}", node.CategoryName, description) });
            Context.SaveChanges();
            //! Inherit parent category's permission.
            if (parent != null)
            {
                PermissionRepository perRepo = new PermissionRepository(Context);
                RetCode ret = perRepo.InheritPermissionsFromParentCategory(node.Guid, parent.Guid);
                if (ret == RetCode.True)
                {
                    OnAddSystemLog(new PostActionEventArgs(Context) { ActionResult = true, ActionType = WCCSysLogActionType.InheritPermission, TargetGuid = node.Guid, TargetType = WCCSysLogTargetType.ContactCategory, CategoryDestination = node.CategoryName, Description = string.Format(Resource.IDS_SystemLog_Description_InheritPermission + @"({0})", parent.CategoryName) });
                }
                Context.SaveChanges();
            }
            return RetCode.True;
        }

        /// <summary>
        /// Makes categoryGuid the contact's only category. Maps to other categories are removed,
        /// each of those categories gets a contact-modified stamp, and an event is recorded for
        /// each. A new map removes any event recorded for the target. An unknown category throws
        /// before this method's SaveChanges; otherwise the result is always true.
        /// </summary>
        public bool AddContact(Guid categoryGuid, Guid contactGuid)
        {
            EventCategoryRepository eventRepo = new EventCategoryRepository(Context);
            DateTime utcNow = DateTime.UtcNow;
            var relSet = Context.Set<ContactCategoryMap>();
            // Maps are looked up by contact across all categories, so a contact ends with at most
            // one map, the one for categoryGuid.
            var duplicateRelList = relSet.Where(obj => obj.ContactGuid.Equals(contactGuid) && obj.CategoryGuid.Equals(categoryGuid) == false);
            if (duplicateRelList != null && duplicateRelList.Any())
            {
                //! delete the contact in other categories.
                duplicateRelList.ToList().ForEach(dup =>
                {
                    dup.Category.ContactModifiedTimeUTC = utcNow;
                    relSet.Remove(dup);
                    eventRepo.InsertOrUpdateEvent(dup.ContactGuid, dup.CategoryGuid, utcNow);
                });
            }
            bool exist = relSet.Any(obj =>
                obj.CategoryGuid.Equals(categoryGuid) && obj.ContactGuid.Equals(contactGuid));
            if (exist == false)
            {
                var rel = new ContactCategoryMap()
                {
                    CategoryGuid = categoryGuid,
                    ContactGuid = contactGuid,
                };
                relSet.Add(rel);
                eventRepo.RemoveEvent(contactGuid, categoryGuid);
            }
            // Find does not filter soft-deleted categories, so adding to a deleted category does
            // not throw.
            ContactCategory catgory = Context.Set<ContactCategory>().Find(categoryGuid);
            if (catgory == null)
            {
                throw new ArgumentException("Failed to find category by guid.");
            }
            Contact contact = Context.Set<Contact>()
                .SingleOrDefault(obj => obj.Guid.Equals(contactGuid) && obj.IsDelete == false);
            // Only a non-deleted contact gets its modified time refreshed; the mapping is changed
            // either way.
            if (contact != null)
            {
                contact.ModifiedTimeUTC = utcNow;
            }

            {
                string categoryName = catgory.CategoryName;
                OnAddSystemLog(new PostActionEventArgs(Context)
                {
                    ActionResult = true,
                    ActionType = WCCSysLogActionType.UpdateCard,
                    TargetType = WCCSysLogTargetType.Contact,
                    TargetGuid = contactGuid,
                    CategoryDestination = categoryName,
                    Description = string.Format(@"{0}", @"Add contact to category."),
                });
                this.Context.SaveChanges();

                // The category is reloaded after the first save, so the second save writes the
                // contact-modified stamp on top of its current stored values.
                Context.Entry<ContactCategory>(catgory).Reload();
                catgory.ContactModifiedTimeUTC = System.DateTime.UtcNow;
                Context.SaveChanges();
                this.UpdateDbInfoLastModifiedTimeUTC();
            }
            return true;
        }

        /// <summary>
        /// Behaves like AddContact for an already loaded category, but the log entry says whether
        /// the contact was moved from another category or newly added. The event for the target is
        /// removed even when the map already existed.
        /// </summary>
        public RetCode AddContactToCategory(ContactCategory category, Guid contactGuid)
        {
            var mapSet = Context.Set<ContactCategoryMap>();
            bool isMove = false;
            string srcCate = string.Empty;
            DateTime utcNow = DateTime.UtcNow;
            EventCategoryRepository eventRepo = new EventCategoryRepository(Context);
            var duplicateRelList = mapSet.Where(obj => obj.ContactGuid.Equals(contactGuid) && obj.CategoryGuid.Equals(category.Guid) == false);
            if (duplicateRelList != null && duplicateRelList.Any())
            {
                //! delete the contact id in other categories.
                duplicateRelList.ToList().ForEach(dup =>
                {
                    isMove = true;
                    // When the contact was mapped to several other categories, the log's source
                    // name is that of the last one removed.
                    srcCate = dup.Category.CategoryName;
                    dup.Category.ContactModifiedTimeUTC = utcNow;
                    eventRepo.InsertOrUpdateEvent(dup.ContactGuid, dup.CategoryGuid, utcNow);
                    mapSet.Remove(dup);
                });
            }
            bool exist = mapSet.Any(obj =>
                obj.CategoryGuid.Equals(category.Guid) && obj.ContactGuid.Equals(contactGuid));
            if (exist == false)
            {
                var rel = new ContactCategoryMap()
                {
                    CategoryGuid = category.Guid,
                    ContactGuid = contactGuid,
                };
                mapSet.Add(rel);
            }
            Contact contact = Context.Set<Contact>()
                .SingleOrDefault(obj => obj.Guid.Equals(contactGuid) && obj.IsDelete == false);
            if (contact != null)
            {
                contact.ModifiedTimeUTC = utcNow;
            }
            eventRepo.RemoveEvent(contactGuid, category.Guid);
            OnAddSystemLog(new PostActionEventArgs(Context)
            {
                ActionResult = true,
                ActionType = isMove ? WCCSysLogActionType.MoveCategory : WCCSysLogActionType.AddCategory,
                TargetType = WCCSysLogTargetType.Contact,
                TargetGuid = contactGuid,
                CategorySource = srcCate,
                CategoryDestination = category.CategoryName,
                Description = isMove ? @"Move contact to category." : @"Add contact to category.",
            });
            this.Context.SaveChanges();
            // Reloading after the first save and then stamping ContactModifiedTimeUTC mirrors
            // AddContact; this stamp uses the same utcNow as the rest of the call.
            Context.Entry<ContactCategory>(category).Reload();
            category.ContactModifiedTimeUTC = utcNow;
            Context.SaveChanges();
            UpdateDbInfoLastModifiedTimeUTC();
            return RetCode.True;
        }

        /// <summary>
        /// Counts only maps whose contact is not soft-deleted, so a category holding only deleted
        /// contacts reports none.
        /// </summary>
        public bool AnyContact(Guid categoryGuid)
        {
            bool exist = Context.Set<ContactCategoryMap>()
                   .Where(cc => cc.Contact.IsDelete == false && cc.CategoryGuid.Equals(categoryGuid))
                   .Any();
            return exist;
        }

        /// <summary>
        /// Checks the whole subtree, not just direct children, and ignores deleted descendants.
        /// </summary>
        public bool AnyChildren(Guid categoryGuid)
        {
            ContactCategory curCate = GetByGuid(categoryGuid);
            bool exist = Context.Set<ContactCategory>()
                .Where(cc =>
                    cc.db_tree_left > curCate.db_tree_left
                    && cc.db_tree_right < curCate.db_tree_right
                    && cc.IsDeleted == false)
                .Any();
            return exist;
        }

        /// <summary>
        /// Same filter as AnyContact; only maps to non-deleted contacts are counted.
        /// </summary>
        public int ContactCount(Guid categoryGuid)
        {
            int count = Context.Set<ContactCategoryMap>()
                   .Where(cc => cc.Contact.IsDelete == false && cc.CategoryGuid.Equals(categoryGuid))
                   .Count();
            return count;
        }

        /// <summary>
        /// favoriteGuid is the favorite row's own Guid, not the category's. count stays -1 unless
        /// the row belongs to the account and the account can read the category.
        /// </summary>
        public RetCode ContactCountByFavoriteCategory(Guid accountGuid, Guid favoriteGuid, out int count)
        {
            count = -1;
            FavoriteCategoryV11 fav = Context.Set<FavoriteCategoryV11>()
                .Where(obj => obj.AccountGuid.Equals(accountGuid) && obj.Guid.Equals(favoriteGuid))
                .SingleOrDefault();
            if (fav == null)
            {
                return RetCode.ErrorDataNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(Context);
            var ret = perRepo.CheckIfAccountHasPermission(accountGuid, fav.CategoryGuid, WCCPermissionType.CardRead);
            if (ret != RetCode.True)
            {
                return RetCode.ErrorPermissionDeny;
            }
            count = ContactCount(fav.CategoryGuid);
            return RetCode.True;
        }

        /// <summary>
        /// Same contract as the favorite version. FirstOrDefault here means a repeated usual row
        /// does not throw.
        /// </summary>
        public RetCode ContactCountByUsualCategory(Guid accountGuid, Guid usualCategoryGuid, out int count)
        {
            count = -1;
            UsualCategory usual = Context.Set<UsualCategory>()
                .Where(obj => obj.AccountGuid.Equals(accountGuid) && obj.Guid.Equals(usualCategoryGuid))
                .FirstOrDefault();
            if (usual == null)
            {
                return RetCode.ErrorDataNotFound;
            }
            PermissionRepository perRepo = new PermissionRepository(Context);
            var ret = perRepo.CheckIfAccountHasPermission(accountGuid, usual.CategoryGuid, WCCPermissionType.CardRead);
            if (ret != RetCode.True)
            {
                return RetCode.ErrorPermissionDeny;
            }
            count = ContactCount(usual.CategoryGuid);
            return RetCode.True;
        }

        /// <summary>
        /// Returns a deferred query of the category's non-deleted contacts, joined through their
        /// maps; nothing runs until the caller enumerates it.
        /// </summary>
        public IQueryable<Contact> GetContactList(Guid categoryGuid)
        {
            var result = Context.Set<Contact>().Join(
                            Context.Set<ContactCategoryMap>(),
                            cnt => cnt.Guid,// Outer key
                            map => map.ContactGuid,// Inner key
                            (cnt, map) => new { cnt, map })
                            .Where(h => h.map.CategoryGuid.Equals(categoryGuid) && h.cnt.IsDelete == false)
                            .Select(h => h.cnt);
            return result;
        }
    }
}
