/*
 * Serves the administrator settings screens over MVC: global client timing values, custom fields,
 * category permissions for accounts and groups, the public category tree, accounts and groups, and
 * Active Directory import. Most POST actions parse GUID strings, answer with a clsReturnParas
 * serialised as JSON whose errCode carries the outcome, and return early on bad input instead of
 * throwing. Every repository is built on one WCCDbContext, so changes made through different
 * repositories share one unit of work, and the permission subtree helpers end with a single
 * SaveChanges on it. AD import is handed to an external job service, and a task token kept in
 * DbInfo plus a session entry tie the check, start and progress actions together.
 */
namespace WorldCardCloud.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using WorldCardCloud.Custom;
    using WorldCardCloud.ViewModels;
    using WCDatabase.Repository;
    using WCDatabase.Models;
    using WCDatabase.DataModels;
    using Newtonsoft.Json;
    using WorldCardCloud.Helpers;
    using WCUtilSDK;
    using WCResources;
    using System.IO;
    using System.Net.Http;
    using StackExchange.Profiling;
    using System.Configuration;
    using WSJobClient;
    using WSJobService;
    using WSJobService.Model;
    using WSJobService.Model.ADImport;

    /// <summary>
    /// Both attributes apply to every action below; EditAccountDialog and EditAccount also test
    /// User.IsAdmin themselves before doing any work.
    /// </summary>
    [CustomAuthorize(AccountRoles.Administrator)]
    [RequireRegister]
    public class SettingsController : BaseController
    {
        #region Declaration of member variables

        /// <summary>
        /// Session key under which ImportADCheck stores a task token that is paused for account
        /// selection; ImportADAccountsProgress treats a DbInfo token equal to this session value as
        /// already settled and returns its finished default.
        /// </summary>
        private const string CompletedLastImportToken = "LastImportToken";
        /// <summary>
        /// One context shared by every repository field and by the short-lived repositories created
        /// inside actions, so their tracked changes are committed together by whichever call
        /// invokes SaveChanges.
        /// </summary>
        private WCCDbContext _dbContext;
        private AccountRepository _repoAcct;
        private CategoryRepository _repoCate;
        private PermissionRepository _repoPerm;
        private CustomFieldRepository _repoCsfd;
        private FavoriteCategoryV11Repository _repoFav;
        private UsualCategoryRepository _repoUsul;
        private DbInfoRepository _repoDbInfo;
        private ADServerRepository _repoAD;

        /// <summary>
        /// Captured from MiniProfiler.Current when the controller is built; only
        /// CheckAndRemoveFavAndUsualCateOfAccount opens steps on it.
        /// </summary>
        private MiniProfiler profiler = StackExchange.Profiling.MiniProfiler.Current;

        #endregion Declaration of member variables

        #region SettingsController Constructor

        /// <summary>
        /// The context is created first because each repository takes it in its constructor;
        /// logging is wired only after all repositories exist.
        /// </summary>
        public SettingsController()
        {
            _dbContext = new WCCDbContext();
            _repoAcct = new AccountRepository(_dbContext);
            _repoCate = new CategoryRepository(_dbContext);
            _repoPerm = new PermissionRepository(_dbContext);
            _repoCsfd = new CustomFieldRepository(_dbContext);
            _repoFav = new FavoriteCategoryV11Repository(_dbContext);
            _repoUsul = new UsualCategoryRepository(_dbContext);
            _repoDbInfo = new DbInfoRepository(_dbContext);
            _repoAD = new ADServerRepository(_dbContext);

            // Six of the eight repositories raise EventAddSystemLog into HandlePostAction;
            // _repoDbInfo and _repoAD are not subscribed, so their operations produce no entries
            // through this handler.
            _repoAcct.EventAddSystemLog += HandlePostAction;
            _repoCate.EventAddSystemLog += HandlePostAction;
            _repoPerm.EventAddSystemLog += HandlePostAction;
            _repoCsfd.EventAddSystemLog += HandlePostAction;
            _repoFav.EventAddSystemLog += HandlePostAction;
            _repoUsul.EventAddSystemLog += HandlePostAction;
        }

        /// <summary>
        /// Releases the repositories first and the shared context last, nulling each field so a
        /// later pass skips what is already released.
        /// </summary>
        ~SettingsController()
        {
            if (this._repoAcct != null)
            {
                this._repoAcct.Dispose();
                this._repoAcct = null;
            }
            if (this._repoCate != null)
            {
                this._repoCate.Dispose();
                this._repoCate = null;
            }
            if (this._repoPerm != null)
            {
                this._repoPerm.Dispose();
                this._repoPerm = null;
            }
            if (this._repoCsfd != null)
            {
                this._repoCsfd.Dispose();
                this._repoCsfd = null;
            }
            if (this._repoFav != null)
            {
                this._repoFav.Dispose();
                this._repoFav = null;
            }
            if (this._repoUsul != null)
            {
                this._repoUsul.Dispose();
                this._repoUsul = null;
            }
            if (this._repoDbInfo != null)
            {
                this._repoDbInfo.Dispose();
                this._repoDbInfo = null;
            }
            if (this._repoAD != null)
            {
                this._repoAD.Dispose();
                this._repoAD = null;
            }
            if (this._dbContext != null)
            {
                this._dbContext.Dispose();
                this._dbContext = null;
            }
        }

        #endregion SettingsController Constructor

        #region Settings / Index

        /// <summary>
        /// Shell view for the settings area; the sections below are loaded into it through the POST
        /// actions.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        #region GlobalSettings Settings

        [HttpPost]
        public ActionResult GlobalSettingsPage()
        {
            GlobalSettingsViewModel gblSettingsVM = new GlobalSettingsViewModel();

            // Stored values are shown in larger units: AllowedOfflineHours is divided by 24, so 72
            // is shown as 3, and UploadTimeInterval is divided by 60, so 120 is shown as 2.
            using (DbInfoRepository repoDbInfo = new DbInfoRepository(this._dbContext))
            {
                gblSettingsVM.AutoReloginInterval = repoDbInfo.ClientConfigure.AllowedOfflineHours / 24;
                gblSettingsVM.AutoUploadContactsInterval = repoDbInfo.ClientConfigure.UploadTimeInterval / 60;
            }

            return PartialView(gblSettingsVM);
        }

        [HttpPost]
        public ActionResult SetGlobalSettings(GlobalSettingsViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            using (DbInfoRepository repoDbInfo = new DbInfoRepository(this._dbContext))
            {
                // Converts the form values back to stored units, mirroring GlobalSettingsPage: 3
                // becomes 72 hours and 2 becomes 120. The edited object is assigned back to
                // ClientConfigure rather than only changed in place.
                var config = repoDbInfo.ClientConfigure;
                config.AllowedOfflineHours = inputViewModel.AutoReloginInterval * 24;
                config.UploadTimeInterval = inputViewModel.AutoUploadContactsInterval * 60;
                repoDbInfo.ClientConfigure = config;
            }

            // errCode keeps its initial SUCCESS; no result from the repository is read here.
            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult ResetGlobalSettings()
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            using (DbInfoRepository repoDbInfo = new DbInfoRepository(this._dbContext))
            {
                // Passes true to ResetToDefaultValues; the reply is SUCCESS whatever the
                // repository does.
                repoDbInfo.ResetToDefaultValues(true);
            }

            return Json(rtnParas);
        }

        #endregion GlobalSettings Settings

        #endregion Settings / Index

        #region Settings / Custom Fields

        public ActionResult CustomFieldPage()
        {
            return View();
        }

        [HttpPost]
        public PartialViewResult GetCustomFieldsPartial(string strCsfdGuid, bool isEditable, string strPrefix)
        {
            // Renders the editor for one custom field. The GUID string is echoed into the model in
            // every case, but the stored name and recognition settings are loaded only when it
            // parses, so an empty or malformed string yields a blank form for a new field.
            CustomFieldViewModel viewModel = new CustomFieldViewModel() { CustomFieldGuidString = strCsfdGuid };
            Guid custFieldGuid;

            // If there is a stored identity for the field guid
            if (Guid.TryParse(strCsfdGuid, out custFieldGuid))
            {
                var fieldSetting = _repoCsfd.GetByGuid(custFieldGuid);
                viewModel.CustomFieldName = fieldSetting.FieldName;
                viewModel.CustomFieldRecogString = fieldSetting.KeywordRecog;
                viewModel.CustomFieldIsRecog = fieldSetting.IsRecog;
                viewModel.CustomFieldRecogLang = fieldSetting.KeywordLang;
            }

            // ViewBag carries the editability switch and the element prefix to the partial view.
            this.ViewBag.IsEditable = isEditable;
            this.ViewBag.DivPrefix = strPrefix;

            return PartialView(viewModel);
        }

        #region Test

        [HttpPost]
        public ActionResult Test(TestViewModel model)
        {
            return Json(new
            {
                errCode = RetCode.SUCCESS
            });
        }

        #endregion Test

        [HttpPost]
        public ActionResult SetCustomField(CustomFieldViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid csfdGuid = Guid.Empty;
            WCCCustomFieldSetting csfd;

            // Chooses update or insert: a parsable GUID loads the existing field and echoes its
            // GUID back in strCsfdGuid, otherwise a new entity is created. Either way the same
            // four properties are then copied from the form.
            if (Guid.TryParse(inputViewModel.CustomFieldGuidString, out csfdGuid))
            {
                csfd = _repoCsfd.GetByGuid(csfdGuid);
                rtnParas.strCsfdGuid = inputViewModel.CustomFieldGuidString;
            }
            else
            {
                csfd = new WCCCustomFieldSetting();
            }

            csfd.FieldName = inputViewModel.CustomFieldName;
            csfd.IsRecog = inputViewModel.CustomFieldIsRecog;
            csfd.KeywordRecog = inputViewModel.CustomFieldRecogString;
            csfd.KeywordLang = inputViewModel.CustomFieldRecogLang;

            // csfdGuid is still Guid.Empty when parsing failed, so this test sends new fields to
            // AddCustomField and existing ones to UpdateCustomField with their key.
            if (!csfdGuid.Equals(Guid.Empty))
            {
                rtnParas.errCode = _repoCsfd.UpdateCustomField(csfdGuid, csfd);
            }
            else
            {
                rtnParas.errCode = _repoCsfd.AddCustomField(csfd);
            }

            // The saved field name is returned in strData next to the repository's code.
            rtnParas.strData = csfd.FieldName;

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult RemoveCustomField(string strCsfdGuid)
        {
            // The GUID string is echoed back whatever the outcome; malformed input yields
            // PARAMETER_INVALID without touching the repository.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strCsfdGuid = strCsfdGuid };

            Guid csfdGuid;
            if (!Guid.TryParse(strCsfdGuid, out csfdGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            rtnParas.errCode = _repoCsfd.RemoveCustomField(csfdGuid);
            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult GetAllCustomFieldsJSON()
        {
            // Returns the field list in the node shape (title, key) used by the tree widgets.
            return Json(GetCustomFieldDTNodes());
        }

        /// <summary>
        /// Maps each stored custom field to a tree node titled with the field name and keyed by its
        /// Guid; an empty store gives an empty list.
        /// </summary>
        private List<DynaTreeNodeViewModel> GetCustomFieldDTNodes()
        {
            List<WCCCustomFieldSetting> listCustomFields = _repoCsfd.GetAllCustomFields().ToList();

            List<DynaTreeNodeViewModel> lstDynaNodes = new List<DynaTreeNodeViewModel>();

            DynaTreeNodeViewModel newNode;

            foreach (WCCCustomFieldSetting field in listCustomFields)
            {
                newNode = new DynaTreeNodeViewModel() { title = field.FieldName, key = field.Guid };
                lstDynaNodes.Add(newNode);
            }

            return lstDynaNodes.ToList();
        }

        #endregion Settings / Custom Fields

        #region Settings / Permission Settings

        public ActionResult PermissionPage()
        {
            return View();
        }

        #region Copy Permission to Categories

        [HttpPost]
        public ActionResult CopyPermToCategories(IEnumerable<string> arrCateGuid, DynaTreeNodeType angNodeType, string strANGGuid, string strSrcCateGuid)
        {
            // Copies one account's or group's permission on a source category onto many target
            // categories.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            // A missing or empty target list is rejected before any GUID is parsed or any
            // permission read.
            if (arrCateGuid == null || arrCateGuid.Count() == 0)
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            Guid angGuid;
            Guid srcCateGuid;
            if (!Guid.TryParse(strANGGuid, out angGuid) || !Guid.TryParse(strSrcCateGuid, out srcCateGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            // The source permission is read once, using the group query for GROUP_NODE; every
            // other node type is read as an account.
            WCCPermissionType srcCatePerm;
            if (angNodeType == DynaTreeNodeType.GROUP_NODE)
            {
                srcCatePerm = _repoPerm.GetGroupPermission(angGuid, srcCateGuid);
            }
            else
            {
                srcCatePerm = _repoPerm.GetAccountPermission(angGuid, srcCateGuid);
            }

            // Targets are handled one by one: a bad id or a failed set only overwrites errCode and
            // the loop goes on, so the reply shows the last failure while earlier copies stay
            // applied. Example: for ids [valid, malformed, valid] both valid categories get the
            // permission and the result is PARAMETER_INVALID.
            foreach (string id in arrCateGuid)
            {
                Guid cateGuid;
                if (Guid.TryParse(id, out cateGuid))
                {
                    // The acting administrator's GUID is passed to each set call along with the
                    // target.
                    var accountGuid = GetCurrentLoginAccountGuid();
                    RetCode errCode = RetCode.SUCCESS;
                    if (angNodeType == DynaTreeNodeType.GROUP_NODE)
                    {
                        errCode = _repoPerm.SetGroupPermission(accountGuid, angGuid, cateGuid, srcCatePerm);
                    }
                    else
                    {
                        errCode = _repoPerm.SetAccountPermission(accountGuid, angGuid, cateGuid, srcCatePerm);
                    }

                    //  only store failed bag code, return failed we need to know what failed
                    if (errCode != RetCode.SUCCESS)
                    {
                        rtnParas.errCode = errCode;
                    }
                }
                else
                {
                    rtnParas.errCode = RetCode.PARAMETER_INVALID;
                }
            }

            return Json(rtnParas);
        }

        #endregion Copy Permission to Categories

        #region Get permission status of the account or group

        [HttpPost]
        public ActionResult GetPermStatusOfCatesByANG(string strANGGuid, DynaTreeNodeType angNodeType)
        {
            // Returns the GUIDs of the categories linked to an account or group; a malformed GUID
            // gives an empty array rather than an error code, and every type other than
            // ACCOUNT_NODE is looked up as a group.
            List<Guid> cateGuids = new List<Guid>();
            Guid angGuid;
            if (!Guid.TryParse(strANGGuid, out angGuid))
            {
                return Json(cateGuids);
            }

            if (angNodeType == DynaTreeNodeType.ACCOUNT_NODE)
            {
                cateGuids = _repoPerm.GetCategoriesOfAccount(angGuid).Select(c => c.Guid).ToList();
            }
            else
            {
                cateGuids = _repoPerm.GetCategoriesOfGroup(angGuid).Select(c => c.Guid).ToList();
            }

            return Json(cateGuids);
        }

        #endregion Get permission status of the account or group

        #region Add/remove permisson for accounts and groups [categories list]

        /// <summary>
        /// Shape of each element in the JSON arrays posted to AddAcctsNGrpsToCate and
        /// RemoveANGsPermOfCate; Json.NET fills the public fields nodeType and key by name.
        /// </summary>
        public class ANGNode
        {
            public DynaTreeNodeType nodeType;
            public Guid key;
        }

        [HttpPost]
        public ActionResult AddAcctsNGrpsToCate(string strJsonANGArray, string strCateGuid)
        {
            // Grants READ on one category to a batch of accounts and groups described by a JSON
            // array, and replies with grid rows for only those entries that were newly granted.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                // A bad category GUID returns CATEGORY_INVALID before the JSON array is parsed.
                rtnParas.errCode = RetCode.CATEGORY_INVALID;
                return Json(rtnParas);
            }

            // The whole array is read into a list before any permission is set.
            IEnumerable<ANGNode> nodes = JsonConvert.DeserializeObject<IEnumerable<ANGNode>>(strJsonANGArray);
            List<ANGNode> lstObj = nodes.ToList();

            // The acting administrator is looked up once and passed to every set call.
            Guid loginAcctGuid = GetCurrentLoginAccountGuid();
            // Every new grant starts at READ; an account or group that already holds any
            // permission on the category keeps it, gets no new grant and is left out of the reply.
            WCCPermissionType defaultCatePerm = WCCPermissionType.READ;
            List<Account> addedAccounts = new List<Account>();
            List<AccountGroup> addedGroups = new List<AccountGroup>();

            for (int i = 0; i < lstObj.Count(); i++)
            {
                var obj = lstObj[i];

                DynaTreeNodeType nodeType = obj.nodeType;
                Guid curANGGuid = obj.key;

                // Node types other than ACCOUNT_NODE and GROUP_NODE fall through both branches and
                // are skipped.
                if (nodeType == DynaTreeNodeType.ACCOUNT_NODE)
                {
                    if (!_repoPerm.DoesAcctSetAnyPermToCate(curANGGuid, cateGuid))
                    {
                        _repoPerm.SetAccountPermission(loginAcctGuid, curANGGuid, cateGuid, defaultCatePerm);
                        addedAccounts.Add(_repoAcct.GetAccountByGuid(curANGGuid));
                    }
                }
                else if (nodeType == DynaTreeNodeType.GROUP_NODE)
                {
                    if (!_repoPerm.DoesGrpSetAnyPermToCate(curANGGuid, cateGuid))
                    {
                        _repoPerm.SetGroupPermission(loginAcctGuid, curANGGuid, cateGuid, defaultCatePerm);
                        addedGroups.Add(_repoAcct.GetGroupByGuid(curANGGuid));
                    }
                }
            }

            // Groups come first, then the accounts are appended at the end of the same list, and
            // each item is turned into a jqGrid row object. Example: adding one group and two
            // accounts returns three rows, the group row first.
            var jqgLstGrp = ANG_JQG_GroupListToViewModel(addedGroups);
            jqgLstGrp.InsertRange(jqgLstGrp.Count, ANG_JQG_AccountListToViewModel(addedAccounts, false));
            List<JQRowObj> lstObj2 = new List<JQRowObj>();
            JQGridRowViewModel clsJQ = new JQGridRowViewModel();
            jqgLstGrp.ForEach(obj =>
            {
                lstObj2.Add(clsJQ.ConvertToRowObj(obj));
            }
            );

            return Json(lstObj2);
        }

        [HttpPost]
        public ActionResult RemoveANGsPermOfCate(string strJsonANGArray, string strCateGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                rtnParas.errCode = RetCode.CATEGORY_INVALID;
                return Json(rtnParas);
            }

            IEnumerable<ANGNode> nodes = JsonConvert.DeserializeObject<IEnumerable<ANGNode>>(strJsonANGArray);
            List<ANGNode> lstObj = nodes.ToList();

            // Each node goes to RemoveANGPermOfCate with its key turned back into a string; the
            // per-node result is discarded, so once the category GUID parses the reply is always
            // SUCCESS.
            foreach (ANGNode obj in lstObj)
            {
                RemoveANGPermOfCate(obj.key.ToString(), strCateGuid, obj.nodeType);
            }

            return Json(rtnParas);
        }

        /// <summary>
        /// Shared body of the single-item remove actions: parses both GUIDs, returns
        /// INVALID_INPUT_PARAM with the ANG GUID echoed if either fails, and otherwise removes the
        /// account's or group's permission on just this category. Descendants are not touched here,
        /// unlike in RemoveANGPermOfCateSubTree.
        /// </summary>
        private ActionResult RemoveANGPermOfCate(string strANGGuid, string strCateGuid,DynaTreeNodeType type)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strANGGuid = strANGGuid };

            Guid angGuid;
            Guid cateGuid;
            if (!Guid.TryParse(strANGGuid, out angGuid) || !Guid.TryParse(strCateGuid, out cateGuid))
            {
                rtnParas.errCode = RetCode.INVALID_INPUT_PARAM;
                return Json(rtnParas);
            }

            if (type == DynaTreeNodeType.ACCOUNT_NODE)
            {
                _repoPerm.RemoveAccountPermissionOfCategory(angGuid, cateGuid);
            }
            else
            {
                _repoPerm.RemoveGroupPermissionOfCategory(angGuid, cateGuid);
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult RemoveGroupPermOfCate(string strANGGuid, string strCateGuid)
        {
            // Thin entry points that fix the node type and delegate to RemoveANGPermOfCate.
            return RemoveANGPermOfCate(strANGGuid, strCateGuid, DynaTreeNodeType.GROUP_NODE);
        }

        [HttpPost]
        public ActionResult RemoveAccountPermOfCate(string strANGGuid, string strCateGuid)
        {
            return RemoveANGPermOfCate(strANGGuid, strCateGuid, DynaTreeNodeType.ACCOUNT_NODE);
        }

        #endregion Add/remove permisson for accounts and groups [categories list]

        #region Copy another account's permission

        [HttpPost]
        public ActionResult CopyPermToAccts(IEnumerable<string> arrAcctGuid, string strSrcAcctGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            if (arrAcctGuid == null || arrAcctGuid.Count() == 0)
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            Guid srcAcctGuid;
            if (!Guid.TryParse(strSrcAcctGuid, out srcAcctGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }


            foreach (string id in arrAcctGuid)
            {
                Guid acctGuid;
                if (Guid.TryParse(id, out acctGuid))
                {
                    var loginAcctGuid = GetCurrentLoginAccountGuid();

                }
                else
                {
                    rtnParas.errCode = RetCode.PARAMETER_INVALID;
                }
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult ResetAcctPerm(string strAcctGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            Guid acctGuid;
            if (!Guid.TryParse(strAcctGuid, out acctGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            var loginAcctGuid = GetCurrentLoginAccountGuid();
            // Passes the acting administrator and the target account to ResetToDefaultPermission,
            // whose code becomes the reply.
            rtnParas.errCode = _repoPerm.ResetToDefaultPermission(loginAcctGuid, acctGuid);

            return Json(rtnParas);
        }

        #endregion Copy another account's permission

        #region Permission Detail - Get Partial + Set & Save Detail

        [HttpPost]
        public PartialViewResult GetPermPartial(DynaTreeNodeType angNodeType, string strANGGuid, string strCateGuid, bool isEditable, string strHtmlPrefix)
        {
            Guid angGuid;
            Guid cateGuid;
            // If either GUID is malformed, the partial is rendered with no model.
            if (!Guid.TryParse(strANGGuid, out angGuid) || !Guid.TryParse(strCateGuid, out cateGuid))
            {
                return PartialView();
            }

            // Starts with no flags. For node types other than GROUP_NODE and ACCOUNT_NODE neither
            // query runs, so detailPermInfo stays the freshly created instance.
            WCCPermissionType cateSetPerm = 0;
            clsPermissionDetail detailPermInfo = new clsPermissionDetail();
            //  this method will set the variable detailPermInfo conditionally

            if (angNodeType == DynaTreeNodeType.GROUP_NODE)
            {
                cateSetPerm = _repoPerm.GetGroupPermission(angGuid, cateGuid, out detailPermInfo);
            }
            else if (angNodeType == DynaTreeNodeType.ACCOUNT_NODE)
            {
                cateSetPerm = _repoPerm.GetAccountPermission(angGuid, cateGuid, out detailPermInfo);
            }

            PermissionViewModel viewModel = new PermissionViewModel()
            {
                NodeGuidType = angNodeType,
                ANGGuidString = strANGGuid,
                CategoryGuidString = strCateGuid
            };

            // When a value exists, bOnlyFromGroup decides whether the check boxes show the node's
            // own setting (bSetPermValue true) or a value that reaches the account only through
            // its groups; in that case the view gets IsPermOnlyFromGroup and bSetPermValue stays
            // false.
            if (!detailPermInfo.bNoValue)
            {
                if (!detailPermInfo.bOnlyFromGroup)
                {
                    viewModel.bSetPermValue = true;
                }
                else
                {
                    ViewBag.IsPermOnlyFromGroup = true;
                }

                // HasFlag needs every bit of the tested value, so a composite flag such as
                // CATE_CARD_MNG_ALL ticks its box only when all its bits are in cateSetPerm. The
                // three tests are independent, so several boxes may be ticked at once.
                if (cateSetPerm.HasFlag(WCCPermissionType.CATE_CARD_MNG_ALL))
                {
                    viewModel.HasCateManagePerm = true;
                }

                if (cateSetPerm.HasFlag(WCCPermissionType.CATE_CARD_WRITE_ALL))
                {
                    viewModel.HasCardWritePerm = true;
                }

                if (cateSetPerm.HasFlag(WCCPermissionType.READ))
                {
                    viewModel.HasCardReadPerm = true;
                }
            }

            this.ViewBag.IsEditable = isEditable;
            this.ViewBag.HtmlPrefix = strHtmlPrefix;

            return PartialView(viewModel);
        }

        #region Reset Account's root Category

        [HttpPost]
        public ActionResult ResetRootCategory(string strAcctGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            // Replies FAILED when the GUID is malformed, the account is missing, or it has no root
            // category; the lookup inside the condition runs only after the parse succeeds,
            // because || stops at the first true test.
            Guid acctGuid;
            Account account;
            if (!Guid.TryParse(strAcctGuid, out acctGuid) ||
                (account = _repoAcct.GetAccountByGuid(acctGuid)) == null ||
                account.MyRootCategoryGuid == null)
            {
                rtnParas.errCode = RetCode.FAILED;

                return Json(rtnParas);
            }

            // Restores full management on the account's root category itself (no subtree walk),
            // then recreates its favourite entry; the first non-SUCCESS code is returned at once.
            var perm = WCCPermissionType.CATE_CARD_MNG_ALL;
            bool bIgnoreThisCateTime = true;
            rtnParas.errCode = _repoPerm.SetAccountPermission(GetCurrentLoginAccountGuid(), acctGuid, account.MyRootCategoryGuid.Value, perm, bIgnoreThisCateTime);

            if (rtnParas.errCode != RetCode.SUCCESS)
            {
                return Json(rtnParas);
            }

            using (FavoriteCategoryV11Repository repoFav = new FavoriteCategoryV11Repository(_dbContext))
            {
                Guid newFavGuid;
                if ((rtnParas.errCode = repoFav.Create(acctGuid, account.MyRootCategoryGuid.Value, out newFavGuid, bIgnoreThisCateTime)) != RetCode.SUCCESS)
                {
                    return Json(rtnParas);
                }
            }

            return Json(rtnParas);
        }

        #endregion Reset Account's root Category

        [HttpPost]
        public ActionResult SetPerm_PreCheck(PermissionViewModel inputViewModel)
        {
            // Warns before SetPerm when an account edit would remove card-write access on that
            // account's own root category. It replies SUCCESS for groups, bad GUIDs, accounts
            // without a root, edits that do not cover the root, and accounts that lack
            // CATE_CARD_WRITE_ALL on their root already; only the remaining case can yield
            // NEED_SET_PERM.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            var viewModel = inputViewModel;
            if (viewModel.NodeGuidType == DynaTreeNodeType.GROUP_NODE)
            {
                return Json(rtnParas);
            }

            Guid accountGuid, cateGuid;
            if (!Guid.TryParse(viewModel.ANGGuidString, out accountGuid) || !Guid.TryParse(viewModel.CategoryGuidString, out cateGuid))
            {
                return Json(rtnParas);
            }

            var account = _repoAcct.GetAccountByGuid(accountGuid);
            if (account == null || account.MyRootCategoryGuid == null)
            {
                return Json(rtnParas);
            }

            var cate = _repoCate.GetByGuid(cateGuid);
            // The affected set is the edited category plus all its descendants when
            // bApplyToSubCategories is set, and the check asks whether the account's root lies in
            // it. Example: editing a parent of the root covers the root only when sub-categories
            // are included.
            List<ContactCategory> cateSubTree = new List<ContactCategory>();
            if (viewModel.bApplyToSubCategories)
            {
                cateSubTree = _repoCate.GetDescendants(cate).ToList();
            }
            cateSubTree.Add(cate);          //  include itself
            // If the root category can no longer be loaded, the check passes.
            var theRootCate = _repoCate.GetByGuid(account.MyRootCategoryGuid.Value);
            if (theRootCate == null || !cateSubTree.Contains(theRootCate))
            {
                return Json(rtnParas);
            }

            var needPerm = WCCPermissionType.CATE_CARD_WRITE_ALL;
            // Only an account that now holds card-write access on its root can lose it, so every
            // other account passes.
            if (_repoPerm.CheckIfAccountHasPermission(accountGuid, account.MyRootCategoryGuid.Value, needPerm) != RetCode.SUCCESS)
            {
                return Json(rtnParas);
            }

            //  If the account has permissions set
            if (!viewModel.bSetPermValue)
            {
                //  No permissions
                rtnParas.errCode = RetCode.NEED_SET_PERM;
            }
            else
            {
                // Rebuilds the requested flags the same way SetPerm does and requires every bit of
                // CATE_CARD_WRITE_ALL. Example: with only Read ticked, subTreePerm is READ, and
                // unless READ includes all of those bits the mask test fails and NEED_SET_PERM is
                // returned.
                WCCPermissionType subTreePerm = WCCPermissionType.ALL_DENY;
                if (viewModel.HasCateManagePerm)
                {
                    subTreePerm |= WCCPermissionType.CATE_CARD_MNG_ALL;
                }
                if (viewModel.HasCardWritePerm)
                {
                    subTreePerm |= WCCPermissionType.CATE_CARD_WRITE_ALL;
                }
                if (viewModel.HasCardReadPerm)
                {
                    subTreePerm |= WCCPermissionType.READ;
                }

                if ((subTreePerm & needPerm) != needPerm)
                {
                    rtnParas.errCode = RetCode.NEED_SET_PERM;
                }
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult SetPerm(PermissionViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            var viewModel = inputViewModel;

            // ANGGuidString holds an account or a group GUID depending on NodeGuidType; the local
            // name accountGuid covers both.
            Guid accountGuid;
            Guid cateGuid;
            if (!Guid.TryParse(viewModel.ANGGuidString, out accountGuid) ||
                !Guid.TryParse(viewModel.CategoryGuidString, out cateGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            // Starts from ALL_DENY and ORs in each ticked box. Example: manage and read ticked
            // give CATE_CARD_MNG_ALL | READ, which is written to the category or, with
            // bApplyToSubCategories, to its whole subtree.
            if (viewModel.bSetPermValue)
            {
                WCCPermissionType perm = WCCPermissionType.ALL_DENY;
                if (viewModel.HasCateManagePerm)
                {
                    perm |= WCCPermissionType.CATE_CARD_MNG_ALL;
                }
                if (viewModel.HasCardWritePerm)
                {
                    perm |= WCCPermissionType.CATE_CARD_WRITE_ALL;
                }
                if (viewModel.HasCardReadPerm)
                {
                    perm |= WCCPermissionType.READ;
                }

                SetANGPermToCateSubTree(accountGuid, viewModel.NodeGuidType, cateGuid, perm, viewModel.bApplyToSubCategories);
            }
            else
            {
                // With no permission value chosen, the node's entries are removed over the same
                // range and strData is set to NoPermission for the client.
                RemoveANGPermOfCateSubTree(accountGuid, viewModel.NodeGuidType, cateGuid, viewModel.bApplyToSubCategories);
                rtnParas.strData = "NoPermission";
            }

            return Json(rtnParas);
        }

        /// <summary>
        /// Returns the start category first, then its descendants in the order GetDescendants
        /// yields them when isIncludeSubCates is set. Example: category A with children B and C
        /// gives [A, B, C]; without sub-categories just [A].
        /// </summary>
        private List<Guid> GetGuidsOfCateSubTree(Guid cateGuid, bool isIncludeSubCates)
        {
            List<Guid> lstCates = new List<Guid>();
            lstCates.Add(cateGuid);

            if (isIncludeSubCates)
            {
                var subChildren = _repoCate.GetDescendants(_repoCate.GetByGuid(cateGuid));

                var subCateGuids = subChildren.Select(obj => obj.Guid);

                lstCates.AddRange(subCateGuids);
            }

            return lstCates;
        }

        private void RemoveANGPermOfCateSubTree(Guid angGuid, DynaTreeNodeType angType, Guid cateGuid, bool isIncludeSubCates = false)
        {
            var cateGuids = GetGuidsOfCateSubTree(cateGuid, isIncludeSubCates);

            // Both flags are passed as false to every repository call, so the blocks guarded by
            // their negation always run: the controller stamps the permission modification time
            // once, prunes favourites and usual categories once, and saves once at the end rather
            // than once per category.
            bool bSaveChange = false;
            bool bChkNRmvFavNUsulCates = false;
            if (angType == DynaTreeNodeType.GROUP_NODE)
            {
                cateGuids.ForEach(cb => _repoPerm.RemoveGroupPermissionOfCategory(angGuid, cb, bSaveChange, bChkNRmvFavNUsulCates));

                //  Update the last modified time
                if (!bSaveChange)
                {
                    _repoDbInfo.LastModifiedTimeUTC_Permission = DateTime.UtcNow;
                }

                //  Remove all accounts' favorite and user cates which haven't permission to access
                if (!bChkNRmvFavNUsulCates)
                {
                    // For a group, every account returned by GetAllAccountsByGroup (second
                    // argument false) has its favourites and usual categories checked again, since
                    // a change to a group grant can affect any member's access.
                    var lstAccounts = _repoAcct.GetAllAccountsByGroup(angGuid, false).ToList();
                    lstAccounts.ForEach(cb => CheckAndRemoveFavAndUsualCateOfAccount(cb.Guid, bSaveChange: bSaveChange));
                }
            }
            else
            {
                cateGuids.ForEach(cb => _repoPerm.RemoveAccountPermissionOfCategory(angGuid, cb, bSaveChange, bChkNRmvFavNUsulCates));

                //  Update the last modified time
                if (!bSaveChange)
                {
                    _repoDbInfo.LastModifiedTimeUTC_Permission = DateTime.UtcNow;
                }

                //  Remove all accounts' favorite and user cates which haven't permission to access
                if (!bChkNRmvFavNUsulCates)
                {
                    CheckAndRemoveFavAndUsualCateOfAccount(angGuid, bSaveChange: bSaveChange);
                }
            }

            // This single SaveChanges commits the removals, the timestamp and the pruning
            // together, because all repositories share _dbContext.
            if (!bSaveChange)
            {
                _dbContext.SaveChanges();
            }
        }

        private bool SetANGPermToCateSubTree(Guid angGuid, DynaTreeNodeType angType, Guid cateGuid, WCCPermissionType perm, bool isIncludeSubCates = false)
        {
            // Always returns true; the codes from the individual set calls are not collected.
            bool bRtn = true;

            Guid loginAcctGuid = this.GetCurrentLoginAccountGuid();

            var cateGuids = GetGuidsOfCateSubTree(cateGuid, isIncludeSubCates);

            bool bSaveChange = false;
            bool bChkNRmvFavNUsulCates = false;
            if (angType == DynaTreeNodeType.GROUP_NODE)
            {
                // Mirrors RemoveANGPermOfCateSubTree: each category in the range gets perm with
                // the acting administrator recorded, followed by the same timestamp, pruning and
                // single save. Pruning also runs after granting, because perm may leave out READ
                // on categories that were readable before.
                cateGuids.ForEach(cb => _repoPerm.SetGroupPermission(loginAcctGuid, angGuid, cb, perm, bSaveChange, bChkNRmvFavNUsulCates));

                //  Update the last modified time
                if (!bSaveChange)
                {
                    _repoDbInfo.LastModifiedTimeUTC_Permission = DateTime.UtcNow;
                }

                //  Remove all accounts' favorite and user cates which haven't permission to access
                if (!bChkNRmvFavNUsulCates)
                {
                    var lstAccounts = _repoAcct.GetAllAccountsByGroup(angGuid, false).ToList();
                    lstAccounts.ForEach(cb => CheckAndRemoveFavAndUsualCateOfAccount(cb.Guid, bSaveChange: bSaveChange));
                }
            }
            else
            {
                cateGuids.ForEach(cb => _repoPerm.SetAccountPermission(loginAcctGuid, angGuid, cb, perm, bSaveChange, bChkNRmvFavNUsulCates));

                //  Update the last modified time
                if (!bSaveChange)
                {
                    _repoDbInfo.LastModifiedTimeUTC_Permission = DateTime.UtcNow;
                }

                //  Remove all accounts' favorite and user cates which haven't permission to access
                if (!bChkNRmvFavNUsulCates)
                {
                    CheckAndRemoveFavAndUsualCateOfAccount(angGuid, bSaveChange: bSaveChange);
                }
            }

            if (!bSaveChange)
            {
                _dbContext.SaveChanges();
            }

            return bRtn;
        }

        /// <summary>
        /// Deletes the account's favourite and usual category entries whose CategoryGuid is not
        /// among the categories it can read, as returned by GetCategoriesOfAccountByPermission with
        /// READ. bSaveChange is passed to each Delete. Example: favourites on X and Y with read
        /// access only to X keeps X and deletes Y. Always returns true.
        /// </summary>
        private bool CheckAndRemoveFavAndUsualCateOfAccount(Guid acctGuid, bool bSaveChange)
        {
            var qryHasPermCates = _repoPerm.GetCategoriesOfAccountByPermission(acctGuid, WCCPermissionType.READ)
                                           .Select(obj => obj.Guid);

            IQueryable<FavoriteCategoryV11> qryFavoriteCates;
            // Each pass runs inside its own MiniProfiler step so its time shows up separately, and
            // ToList gathers all matches before any Delete runs.
            using (var prof = profiler.Step("CheckAnd...: remove favorite"))
            {
                qryFavoriteCates = _repoFav.GetAll(acctGuid).Where(obj => !qryHasPermCates.Contains(obj.CategoryGuid));
                qryFavoriteCates.ToList().ForEach(fav => _repoFav.Delete(fav.Guid, bSaveChange));
            }
            IQueryable<UsualCategory> qryUsualCates;

            using (var prof = profiler.Step("CheckAnd...: remove usual"))
            {
                qryUsualCates = _repoUsul.GetAll(acctGuid).Where(obj => !qryHasPermCates.Contains(obj.CategoryGuid));
                qryUsualCates.ToList().ForEach(usual => _repoUsul.Delete(usual.Guid, bSaveChange));
            }

            return true;
        }

        #endregion Permission Detail - Get Partial + Set & Save Detail
        #endregion Settings / Permission Settings

        #region Settings / Category Settings
        public ActionResult CategoryPage()
        {
            return View();
        }

        #region Add Public Category

        [HttpPost]
        public PartialViewResult AddPubCateDialog(string strParentCateGuid)
        {
            // Only carries the parent GUID string into the dialog; it is checked later in
            // AddPubCate.
            AddPubCategoryViewModel viewModel = new AddPubCategoryViewModel()
            {
                ParentCategoryGuidString = strParentCateGuid
            };

            return PartialView(viewModel);
        }

        [HttpPost]
        public ActionResult AddPubCate(AddPubCategoryViewModel inputViewModel)
        {
            // The parent GUID string is echoed back as strCateGuid. An unparsable parent,
            // including an empty string, inserts the new category under the category returned by
            // GetRoot.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strCateGuid = inputViewModel.ParentCategoryGuidString };

            ContactCategory newCate = new ContactCategory() { CategoryName = inputViewModel.CategoryName };

            Guid parentCateGuid;
            if (!Guid.TryParse(inputViewModel.ParentCategoryGuidString, out parentCateGuid))
            {
                rtnParas.errCode = _repoCate.InsertTo(_repoCate.GetRoot(), newCate);
            }
            else
            {
                var cate = _repoCate.GetByGuid(parentCateGuid);
                rtnParas.errCode = _repoCate.InsertTo(cate, newCate);
            }

            return Json(rtnParas);
        }

        #endregion Add Public Category

        #region Edit Public Category

        [HttpPost]
        public PartialViewResult EditPubCateDialog(string strCateGuid)
        {
            // A malformed GUID returns null instead of a partial view.
            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                return null;
            }

            var cate = _repoCate.GetByGuid(cateGuid);

            EditPubCategoryViewModel viewModel = new EditPubCategoryViewModel()
            {
                CategoryName = cate.CategoryName,
                CategoryGuidString = strCateGuid
            };

            return PartialView(viewModel);
        }

        [HttpPost]
        public ActionResult EditPubCate(EditPubCategoryViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strCateName = inputViewModel.CategoryName, strCateGuid = inputViewModel.CategoryGuidString };

            Guid currCateGuid;
            if (!Guid.TryParse(inputViewModel.CategoryGuidString, out currCateGuid))
            {
                rtnParas.errCode = RetCode.INVALID_INPUT_PARAM;
                return Json(rtnParas);
            }

            // A well-formed GUID that matches no category gives CATEGORY_INVALID; otherwise only
            // the name changes and Update's code is returned.
            var cate = _repoCate.GetByGuid(currCateGuid);
            if (!(cate == null))
            {
                cate.CategoryName = inputViewModel.CategoryName;
                rtnParas.errCode = _repoCate.Update(cate);
            }
            else
            {
                rtnParas.errCode = RetCode.CATEGORY_INVALID;
            }

            return Json(rtnParas);
        }

        #endregion Edit Public Category

        #region Remove Public Category
        [HttpPost]
        public ActionResult RemoveOneCate(string strCateGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            // Only a leaf with no contacts is deleted: any child gives CATEGORY_CONTAIN_CHILD and
            // any bound contact gives HAS_CONTACT_BINDED, checked in that order.
            ContactCategory categoryToDelete = _repoCate.GetByGuid(cateGuid);

            //  check if sub-category exist
            var children = _repoCate.GetChildren(categoryToDelete);
            if (children.Count() > 0)
            {
                rtnParas.errCode = RetCode.CATEGORY_CONTAIN_CHILD;
                return Json(rtnParas);
            }

            // check if there exists contact in that category
            if (_repoCate.AnyContact(categoryToDelete.Guid))
            {
                rtnParas.errCode = RetCode.HAS_CONTACT_BINDED;
                return Json(rtnParas);
            }

            rtnParas.errCode = _repoCate.Delete(categoryToDelete);
            // strCateGuid is filled only on this path, after Delete, whatever code Delete
            // returned.
            rtnParas.strCateGuid = strCateGuid;

            return Json(rtnParas);
        }

        #endregion Remove Public Category

        #region Move Public Category
        [HttpPost]
        public ActionResult MoveCate(string strCateGuid, string strDstCateGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strCateGuid = strCateGuid, strDstCateGuid = strDstCateGuid };
            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            Guid dstCateGuid;
            ContactCategory categoryToMove = _repoCate.GetByGuid(cateGuid);

            ContactCategory dstCategory;
            // An unparsable destination moves the category under the root; the source and
            // destination strings are echoed back in every reply.
            if (!Guid.TryParse(strDstCateGuid, out dstCateGuid))
            {
                dstCategory = _repoCate.GetRoot();
            }
            else
            {
                dstCategory = _repoCate.GetByGuid(dstCateGuid);
            }

            rtnParas.errCode = _repoCate.MoveTo(dstCategory, categoryToMove);

            return Json(rtnParas);
        }
        #endregion Move Public Category

        #region Remove Multiple Categories
        [HttpPost]
        public ActionResult RemoveCategories(IEnumerable<Guid> arrCateGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            if (arrCateGuid == null)
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            // GUIDs that match no category are skipped without error; any Delete failure sets
            // CATEGORY_REMOVE_FAILED while the remaining categories are still processed.
            foreach (Guid cateGuid in arrCateGuid)
            {
                ContactCategory cate = _repoCate.GetByGuid(cateGuid);
                if (cate != null)
                {
                    RetCode errCode = _repoCate.Delete(cate);
                    if (!errCode.Equals(RetCode.SUCCESS))
                    {
                        rtnParas.errCode = RetCode.CATEGORY_REMOVE_FAILED;
                    }
                }
            }

            return Json(rtnParas);
        }

        #endregion Remove Multiple Categories

        #endregion Settings / Category Settings

        #region Settings / Account Settings

        public ActionResult AccountNGroupPage()
        {
            return View();
        }

        [HttpPost]
        public ActionResult GetRootCategoryPath(string strCateGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid cateGuid;
            if (!Guid.TryParse(strCateGuid, out cateGuid))
            {
                rtnParas.errCode = RetCode.INVALID_INPUT_PARAM;
                return Json(rtnParas);
            }

            // A deleted category is rejected like a missing one. On success the reply is an
            // anonymous object with the path string and the echoed GUID, not a clsReturnParas.
            var cate = _repoCate.GetByGuid(cateGuid);
            if (cate == null || cate.IsDeleted)
            {
                rtnParas.errCode = RetCode.CATEGORY_INVALID;
                return Json(rtnParas);
            }

            string strPathNameString = _repoCate.GetPathString(cateGuid, UInt16.MaxValue);

            return Json(new
            {
                errCode = RetCode.SUCCESS,
                strPathName = strPathNameString,
                cateGuid = strCateGuid
            });
        }


        #region Alter groups

        [HttpPost]
        public ActionResult GetAllGroups()
        {
            // Each group becomes a tree node titled with its name and keyed by its Guid.
            List<AccountGroup> listGroups = _repoAcct.GetAllGroups().ToList();

            var lstDTNodes = listGroups.Select<AccountGroup, DynaTreeNodeViewModel>(
                (AccountGroup g) =>
            {
                return new DynaTreeNodeViewModel() { title = g.GroupName, key = g.Guid };
            }).ToList();

            return Json(lstDTNodes);
        }

        #region Add New Group

        [HttpPost]
        public PartialViewResult AddGroupDialog()
        {
            return PartialView();
        }

        [HttpPost]
        public ActionResult AddGroup(AddGroupViewModel inputViewModel)
        {
            var viewModel = inputViewModel;

            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            // Name and description go straight to AddGroup, whose code is the reply.
            rtnParas.errCode = _repoAcct.AddGroup(viewModel.GroupName, viewModel.GroupDescription);

            return Json(rtnParas);
        }

        #endregion Add New Group

        #region Edit Group

        [HttpPost]
        public PartialViewResult EditGroupDialog(Guid grpGuid)
        {
            // The group GUID is kept in the model so that EditGroup can target the same group.
            var grp = _repoAcct.GetGroupByGuid(grpGuid);

            EditGroupViewModel viewModel = new EditGroupViewModel()
            {
                GroupGuid = grpGuid,
                GroupName = grp.GroupName,
                GroupDescription = grp.Description
            };

            return PartialView(viewModel);
        }

        [HttpPost]
        public ActionResult EditGroup(EditGroupViewModel inputViewModel)
        {
            var viewModel = inputViewModel;

            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            // Updates name and description by GUID; UpdateGroup's code is the reply.
            rtnParas.errCode = _repoAcct.UpdateGroup(viewModel.GroupGuid, viewModel.GroupName, viewModel.GroupDescription);

            return Json(rtnParas);
        }

        #endregion Edit Group

        #region Remove Groups

        [HttpPost]
        public ActionResult RemoveGroups(IEnumerable<Guid> arrGrpGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            // A null list gives FAILED_INVALID_INPUT_PARAM. Each group is removed on its own, and
            // any failure sets FAILED_REMOVE_GROUP without stopping the loop.
            if (arrGrpGuid == null)
            {
                rtnParas.errCode = RetCode.FAILED_INVALID_INPUT_PARAM;
                return Json(rtnParas);
            }

            foreach (Guid grpGuid in arrGrpGuid)
            {
                if (!_repoAcct.RemoveGroup(grpGuid).Equals(RetCode.SUCCESS))
                {
                    rtnParas.errCode = RetCode.FAILED_REMOVE_GROUP;
                }
            }

            return Json(rtnParas);
        }

        #endregion Remove Groups

        #endregion Alter groups

        #region Add and Edit Accounts
        // Add/Edit account in the group and not in the group
        // add account to group in the group view
        // add account to group not in the group view

        [HttpPost]
        public PartialViewResult AddAccountDialog(string strGrpGuid)
        {
            // Prefills the new-account form with favourites and forced update turned on, and
            // carries the group GUID string so that AddAccount can place the account in that
            // group.
            AddAccountViewModel viewModel = new AddAccountViewModel()
            {
                GroupGuidString = strGrpGuid,
                IsMyFavoriteEnabled = true,
                IsForceUpdateEnabled = true
            };

            return PartialView(viewModel);
        }

        [HttpPost]
        public ActionResult AddAccount(AddAccountViewModel inputViewModel)
        {
            var viewModel = inputViewModel;
            // Creates an account, then applies its root category and optional group. The checks
            // run in order (account limit, password confirmation, AddAccount, group membership),
            // and the first failing code is returned.
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strGrpGuid = viewModel.GroupGuidString };

            // Compare if the account is exceed the number which registered
            if (WCCRegHelper.Current.IsAccountExceed())
            {
                rtnParas.errCode = RetCode.ADD_ACCT_EXCEED_LIMIT;
                return Json(rtnParas);
            }

            // A password mismatch replies FAILED_PAWD_NOT_CONFIRMED; all creation work happens
            // only in the else branch.
            if (!viewModel.AccountPW.Equals(viewModel.AccountPWConfirm))
            {
                rtnParas.errCode = RetCode.FAILED_PAWD_NOT_CONFIRMED;
            }
            else
            {
                clsUpdateAccountInfo newAcctInfo = new clsUpdateAccountInfo()
                {
                    strEmail = viewModel.AccountEMail,
                    strDescription = viewModel.AccountDescription,
                    bEnableMyFavorite = viewModel.IsMyFavoriteEnabled,
                    bEnableForceUpdate = viewModel.IsForceUpdateEnabled,
                    bEnableExportContacts = viewModel.IsExportContactsEnabled,
                    bAccountDisabled = viewModel.IsAccountDisabled
                };

                // AddAccount receives the name, the form password and the profile flags; a failure
                // here stops before any root or group handling.
                rtnParas.errCode = _repoAcct.AddAccount(viewModel.AccountName, viewModel.AccountPW, newAcctInfo);

                if (rtnParas.errCode != RetCode.SUCCESS)
                {
                    return Json(rtnParas);
                }


                // The account is read back by name because AddAccount returns only a code. An
                // invalid or missing root selection gives null, and if the account has no stored
                // root either, DealWithRelatedIssuesOfChangeRootCategory changes nothing.
                var account = _repoAcct.GetAccountByName(viewModel.AccountName);
                var theRootCate = GetValidCategory(viewModel.RootCateGuidString);

                DealWithRelatedIssuesOfChangeRootCategory(account, theRootCate);

                //  group handler

                Guid grpGuid;
                // An unparsable group GUID leaves the account outside any group and the reply
                // stays SUCCESS.
                if (Guid.TryParse(viewModel.GroupGuidString, out grpGuid))
                {
                    Guid acctGuid = _repoAcct.GetAccountByName(viewModel.AccountName).Guid;
                    Guid adminGuid = GetCurrentLoginAccountGuid();
                    // Membership is added in the name of the acting administrator; if it fails,
                    // its code is returned while the account created above remains.
                    rtnParas.errCode = _repoAcct.AddAccountIntoGroup(adminGuid, acctGuid, grpGuid);
                    if (rtnParas.errCode != RetCode.SUCCESS)
                    {
                        return Json(rtnParas);
                    }
                    rtnParas.strGrpGuid = viewModel.GroupGuidString;
                }
            }

            return Json(rtnParas);
        }

        /// <summary>
        /// Writes the root category GUID, or null when cate is null. Returns true only when a
        /// category was set; it returns false for a null account (nothing written) and for a null
        /// category (root cleared).
        /// </summary>
        private bool SetRootCategoryToAccount(Account acct, ContactCategory cate)
        {
            if (acct == null)
            {
                return false;
            }

            if (cate == null)
            {
                _repoAcct.UpdateRootCategory(acct.Guid, null);
                return false;
            }

            _repoAcct.UpdateRootCategory(acct.Guid, cate.Guid);
            return true;
        }

        [HttpPost]
        public ActionResult EditAccountDialog(Guid acctGuid, string strGrpGuid=null)
        {
            if (!User.IsAdmin)
            {
                return new EmptyResult();
            }

            // Builds the edit form and sets several ViewBag warnings that the view uses alongside
            // the model.
            var acct = _repoAcct.GetAccountByGuid(acctGuid);

            EditAccountViewModel viewModel = new WorldCardCloud.ViewModels.EditAccountViewModel()
            {
                AccountGuid = acct.Guid,
                GroupGuidString = strGrpGuid,
                AccountName = acct.GetName(),
                AccountEMail = acct.Email,
                AccountDescription = acct.Description,
                IsMyFavoriteEnabled = acct.EnableFavorite,
                IsForceUpdateEnabled = acct.ForceUpdate,
                IsExportContactsEnabled = acct.EnableExport,
                IsAccountDisabled = acct.IsDisabled
            };

            ViewBag.IsLossPerm = false;

            //  Detect if the account has a root category
            if (acct.MyRootCategoryGuid != null)
            {
                Guid rootCateGuid = acct.MyRootCategoryGuid.Value;
                // The root and its path are shown only when GetValidCategory accepts the stored
                // root; otherwise those fields stay empty and IsLossPerm stays false.
                if (GetValidCategory(rootCateGuid) != null)
                {
                    viewModel.RootCateGuidString = rootCateGuid.ToString();
                    viewModel.RootCatePathString = _repoCate.GetPathString(rootCateGuid, UInt16.MaxValue);

                    //  Detect if the account has no permission to the favorite's root category
                    if (!_repoAcct.IsCateHasPermAndInFavorite(acct.Guid, rootCateGuid))
                    {
                        ViewBag.IsLossPerm = true;
                    }
                }

            }

            //  Is Abnormal
            ViewBag.IsAbnormal = false;
            // FilterAbnormalAccount works on a list, so the single account is wrapped in one, and
            // a non-empty result marks it abnormal.
            List<Account> lstAccts = new List<Account>();
            lstAccts.Add(acct);
            if (_repoAcct.FilterAbnormalAccount(lstAccts).Count() > 0)
            {
                ViewBag.IsAbnormal = true;
            }

            //  Is account from AD
            ViewBag.IsADAccount = false;
            // For AD accounts, the host of the related ADServer is shown in the form.
            if (acct.HostType == AccountType.AD_SERVER_ACCOUNT)
            {
                ViewBag.IsADAccount = true;
                viewModel.ADServerHost = acct.ADServer.Host;
            }

            ViewBag.IsADAccountDisabled = false;
            if (acct.HostType == AccountType.AD_SERVER_ACCOUNT)
            {
                // Only AD_ACCOUNT_DISABLED from CheckADAccount sets this warning; any other code
                // leaves it false.
                if (_repoAD.CheckADAccount(acct.ADServerGuid.Value, acctGuid) == RetCode.AD_ACCOUNT_DISABLED)
                {
                    ViewBag.IsADAccountDisabled = true;
                }

            }

            return PartialView(viewModel);
        }

        [HttpPost]
        public ActionResult EditAccount(EditAccountViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            if (!User.IsAdmin)
            {
                rtnParas.errCode = RetCode.FAILED;
                return Json(rtnParas);
            }

            var viewModel = inputViewModel;

            // Password fields are checked only when a reset is requested: both must be non-empty
            // (REQUIRED_PAWD_INVALID) and equal (PAWD_NOT_CONFIRMED).
            if (viewModel.IsResetPassword)
            {
                if (string.IsNullOrEmpty(viewModel.AccountPW) || string.IsNullOrEmpty(viewModel.AccountPWConfirm))
                {
                    //  should return
                    rtnParas.errCode = RetCode.REQUIRED_PAWD_INVALID;
                    return Json(rtnParas);
                }
                if (!viewModel.AccountPW.Equals(viewModel.AccountPWConfirm))
                {
                    rtnParas.errCode = RetCode.PAWD_NOT_CONFIRMED;
                    return Json(rtnParas);
                }
            }

            clsUpdateAccountInfo newAcctInfo = new clsUpdateAccountInfo()
            {
                strEmail = viewModel.AccountEMail,
                strDescription = viewModel.AccountDescription,
                bEnableMyFavorite = viewModel.IsMyFavoriteEnabled,
                bEnableForceUpdate = viewModel.IsForceUpdateEnabled,
                bEnableExportContacts = viewModel.IsExportContactsEnabled,
                bAccountDisabled = viewModel.IsAccountDisabled
            };

            // strPassword is set only when resetting, so an ordinary edit passes no new password
            // to UpdateAccountInfo.
            if (viewModel.IsResetPassword)
            {
                newAcctInfo.strPassword = viewModel.AccountPW;
            }

            // bIgnoreThisCateTime
            bool bIgnoreThisCateTime = true;
            rtnParas.errCode = _repoAcct.UpdateAccountInfo(viewModel.AccountGuid, newAcctInfo, bIgnoreThisCateTime);


            // Root-category handling runs after the update whatever code the update returned. It
            // reads the account again and passes along the choice to clear permissions on the
            // former root; the reply still carries UpdateAccountInfo's code.
            var account = _repoAcct.GetAccountByGuid(viewModel.AccountGuid);
            var theRootCate = GetValidCategory(viewModel.RootCateGuidString);

            DealWithRelatedIssuesOfChangeRootCategory(account, theRootCate, viewModel.IsClearOriRootCatePerm);

            Guid groupGuid;
            // The group GUID is echoed back only when it parses.
            if (Guid.TryParse(viewModel.GroupGuidString, out groupGuid))
            {
                rtnParas.strGrpGuid = viewModel.GroupGuidString;
            }


            return Json(rtnParas);
        }



        /// <summary>
        /// Applies a change of an account's root category. The steps run in order: optionally
        /// remove permissions on the old root's subtree, record the new root, then grant full
        /// management over the new subtree and add usual and favourite entries. Because removal
        /// comes before granting, a new root inside the old subtree keeps its fresh grant.
        /// </summary>
        private void DealWithRelatedIssuesOfChangeRootCategory(Account acct, ContactCategory rCate, bool bClearOriRootCatePerm = false)
        {
            if (acct == null) { return; }

            // && binds tighter than ||, so this returns when old and new roots are both null or
            // when the new root equals the current one. Example: choosing the same root again
            // changes nothing, even with bClearOriRootCatePerm set.
            if (rCate == null && acct.MyRootCategoryGuid == null ||
                rCate != null && rCate.Guid.Equals(acct.MyRootCategoryGuid))
            {
                return;
            }

            //  Clear the owner permission of the original root category
            if (bClearOriRootCatePerm)
            {
                //  we check if it really has the original category
                ContactCategory oriRootCate = null;
                // The old root is cleared only if it still passes GetValidCategory; the removal
                // then covers it and all its descendants for this account.
                if (acct.MyRootCategoryGuid != null)
                {
                    oriRootCate = GetValidCategory(acct.MyRootCategoryGuid.Value);
                }
                if (oriRootCate != null)
                {
                    bool bApplyToSubCategories = true;
                    RemoveANGPermOfCateSubTree(angGuid: acct.Guid, angType: DynaTreeNodeType.ACCOUNT_NODE,
                                                cateGuid: oriRootCate.Guid, isIncludeSubCates: bApplyToSubCategories);
                }
            }

            // Runs even when rCate is null, which clears the stored root and grants nothing.
            SetRootCategoryToAccount(acct, rCate);

            if (rCate != null)
            {
                WCCPermissionType rCatePerm = WCCPermissionType.CATE_CARD_MNG_ALL;
                bool bApplyToSubCategories = true;
                SetANGPermToCateSubTree(angGuid: acct.Guid, angType: DynaTreeNodeType.ACCOUNT_NODE,
                                        cateGuid: rCate.Guid, perm: rCatePerm, isIncludeSubCates: bApplyToSubCategories);

                Guid newUsualGuid;
                Guid newFavGuid;
                // Short-lived repositories on the shared context add the new root to the account's
                // usual and favourite lists, each with true as the last argument; their out GUIDs
                // and return codes are not read afterwards.
                using (UsualCategoryRepository repoUsual = new UsualCategoryRepository(this._dbContext))
                {
                    repoUsual.Add(acct.Guid, rCate.Guid, out newUsualGuid, true);
                }
                using (FavoriteCategoryV11Repository repoFavorite = new FavoriteCategoryV11Repository(this._dbContext))
                {
                    repoFavorite.Create(acct.Guid, rCate.Guid, out newFavGuid, true);
                }
            }

        }

        #endregion Add and Edit Accounts

        #region Remove Multiple Accounts

        [HttpPost]
        public ActionResult RemoveAccounts(IEnumerable<Guid> arrAcctGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };
            if (arrAcctGuid == null)
            {
                rtnParas.errCode = RetCode.FAILED_INVALID_INPUT_PARAM; // invalid input
                return Json(rtnParas);
            }

            // Each account is removed on its own; one failure sets FAILED_REMOVE_ACCOUNT while the
            // rest are still attempted.
            foreach (Guid acctGuid in arrAcctGuid)
            {
                if (!_repoAcct.RemoveAccount(acctGuid).Equals(RetCode.SUCCESS))
                {
                    rtnParas.errCode = RetCode.FAILED_REMOVE_ACCOUNT; // failed to remove one of them
                }
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult AddExistedAcctToGrp(IEnumerable<string> arrAcctGuid, string strGrpGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS, strGrpGuid = strGrpGuid };

            Guid grpGuid;
            if (!Guid.TryParse(strGrpGuid, out grpGuid) || arrAcctGuid == null)
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID; // invalid input                
                return Json(rtnParas);
            }

            Guid adminGuid = GetCurrentLoginAccountGuid();
            Guid curAcctGuid;
            foreach (string id in arrAcctGuid)
            {
                if (Guid.TryParse(id, out curAcctGuid))
                {
                    RetCode errCode = _repoAcct.AddAccountIntoGroup(adminGuid, curAcctGuid, grpGuid);
                    // FAILED_GROUP_ALREADY_CONTAINS counts as success, so adding an existing
                    // member again has no effect on the result. Other failures set
                    // FAILED_ADD_ACCT_TO_GRP and bad ids set PARAMETER_INVALID, and the loop
                    // continues in every case.
                    if (!errCode.Equals(RetCode.SUCCESS) && !errCode.Equals(RetCode.FAILED_GROUP_ALREADY_CONTAINS))
                    {
                        rtnParas.errCode = RetCode.FAILED_ADD_ACCT_TO_GRP;
                    }
                }
                else
                {
                    rtnParas.errCode = RetCode.PARAMETER_INVALID;
                }
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult RemoveAccountFromGroup(IEnumerable<string> arrAcctGuid, string strGrpGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            Guid grpGuid;
            if (!Guid.TryParse(strGrpGuid, out grpGuid))
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID;
                return Json(rtnParas);
            }

            if (arrAcctGuid == null)
            {
                rtnParas.errCode = RetCode.FAILED_INVALID_INPUT_PARAM; // invalid input
                return Json(rtnParas);
            }

            // The acting administrator is recorded for each removal. A malformed id and a failed
            // removal both report FAILED_RMV_ACCT_FROM_GRP, and the loop continues.
            Guid adminGuid = GetCurrentLoginAccountGuid();
            Guid curAcctGuid;
            foreach (string id in arrAcctGuid)
            {
                if (Guid.TryParse(id, out curAcctGuid))
                {
                    if (!_repoAcct.RemoveAccountFromGroup(adminGuid, curAcctGuid, grpGuid).Equals(RetCode.SUCCESS))
                    {
                        rtnParas.errCode = RetCode.FAILED_RMV_ACCT_FROM_GRP; // failed to remove one of them
                    }
                }
                else
                {
                    rtnParas.errCode = RetCode.FAILED_RMV_ACCT_FROM_GRP; // failed to remove one of them
                }
            }

            return Json(rtnParas);
        }
        #endregion Remove Multiple Accounts

        [HttpPost]
        public ActionResult RemoveAccountFromGroup1(IEnumerable<Guid> arrAcctGuid, Guid grpGuid)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            if (arrAcctGuid == null)
            {
                rtnParas.errCode = RetCode.PARAMETER_INVALID; // invalid input
                return Json(rtnParas);
            }

            // This variant takes GUIDs already bound by MVC and records the account returned by
            // GetAdmin rather than the logged-in account; grpGuid arrives typed, so it is not
            // parsed here.
            var admin = _repoAcct.GetAdmin();
            foreach (Guid curAcctGuid in arrAcctGuid)
            {
                if (!_repoAcct.RemoveAccountFromGroup(admin.Guid, curAcctGuid, grpGuid).Equals(RetCode.SUCCESS))
                {
                    rtnParas.errCode = RetCode.FAILED_RMV_ACCT_FROM_GRP; // failed to remove one of them
                }
            }

            return Json(rtnParas);
        }

        #region AD import important

        [HttpPost]
        public PartialViewResult ImportADAccountDialog()
        {
            // Port and the two import options are prefilled from the defaults of a new
            // ADServerInfo.
            ADServerInfo dfADInfo = new ADServerInfo();

            ImportADAccountViewModel viewModel = new ImportADAccountViewModel()
            {
                LDAP_Port = dfADInfo.Port,
                IsAutoCreateRootCategory = dfADInfo.IsCreateMyRootCategory,
                IsAutoBuildGroup = dfADInfo.IsBuildGroupRelationship
            };

            return PartialView(viewModel);
        }

        [HttpPost]
        public PartialViewResult ImportADSelectDialog(ImportADAccountViewModel inputViewModel)
        {
            // Passes the submitted settings back unchanged into the account selection dialog.
            return PartialView(inputViewModel);
        }

        #region Check and Get Accounts

        [HttpPost]
        public ActionResult ImportADCheck(ImportADAccountViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            // Checks AD settings before an import, in this order: the job service is reachable, no
            // earlier import is still queued or running, the server information is valid, and the
            // total account count stays within the limit.
            var wsADClient = new WSADClient();
            if (!wsADClient.IsAvailable())
            {
                rtnParas.errCode = RetCode.AD_IMPORT_SERVICE_UNAVAILABLE;
                return Json(rtnParas);
            }

            // 检查旧的AD导入任务
            var oldToken = _repoDbInfo.ADImportTaskToken;
            if(oldToken != null) //存在旧的AD导入任务token
            {
                // 查询此AD导入任务的当前状态
                var adImportResult = wsADClient.QueryResult(oldToken);
                if(adImportResult != null)
                {
                    var taskStatus = adImportResult.QueueStatus;
                    if(taskStatus == WSADTaskStatus.Queue || taskStatus == WSADTaskStatus.Doing)//当前AD导入任务排队中,或正在执行
                    {
                        //返回错误
                        rtnParas.errCode = RetCode.AD_IMPORT_WITH_UNCOMPLETED_TASK;
                        return Json(rtnParas);
                    }
                    if(taskStatus == WSADTaskStatus.PauseForSelect)//当前AD导入任务正在等待用户挑选账号
                    {
                        // Keeping the paused token in session makes ImportADAccountsProgress
                        // return its finished default for this token instead of the
                        // wait-for-selection status.
                        this.Session[CompletedLastImportToken] = oldToken;
                    }
                }
            }

            var viewModel = inputViewModel;
            var srv = new ADServerInfo()
            {
                Host = viewModel.ADHost,
                Account = viewModel.LoginID,
                Password = viewModel.LoginPW,
                Port = viewModel.LDAP_Port,
                BaseDN = viewModel.LDAP_BaseDN
            };
            // IgnoredAccounts is a list separated by ';' that is copied into ExcludedAccounts; a
            // null value excludes no account.
            if (viewModel.IgnoredAccounts != null)
            {
                string[] emails = viewModel.IgnoredAccounts.Split(';');
                foreach (string email in emails)
                {
                    srv.ExcludedAccounts.Add(email);
                }
            }
            if (_repoAD.IsValidServerInfo(srv))
            {
                //  compare if the actual account count more than the allowed limitation
                int newAccountCount = _repoAD.GetAccountCount(srv);
                // The count found in AD is added to the existing accounts before the limit test.
                // Example: 40 existing and 15 found in AD checks 55. Invalid server information
                // gives INVALID_INPUT_PARAM instead.
                int oriAccountCount = _repoAcct.GetAllAccounts().Count();

                if (_repoAcct.IsExceedAccountLimit(newAccountCount + oriAccountCount))
                {
                    rtnParas.errCode = RetCode.EXCEED_LIMIT;
                }
            }
            else
            {
                rtnParas.errCode = RetCode.INVALID_INPUT_PARAM; // invalid server or account information
            }

            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult ImportADGetAllAccounts(ImportADAccountViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            var viewModel = inputViewModel;
            var srv = new ADServerInfo()
            {
                Host = viewModel.ADHost,
                Account = viewModel.LoginID,
                Password = viewModel.LoginPW,
                Port = viewModel.LDAP_Port,
                BaseDN = viewModel.LDAP_BaseDN
            };
            // Lists AD accounts for the selection dialog using host, credentials, port and base
            // DN; IgnoredAccounts is not applied to this query. An empty list is reported as
            // FAILED_INVALID_INPUT_PARAM.
            List<ADAccountDetail> arrAccounts = _repoAD.GetAccountList(srv);

            if (arrAccounts.Count == 0)
            {
                rtnParas.errCode = RetCode.FAILED_INVALID_INPUT_PARAM;
                return Json(rtnParas);
            }

            // The list is serialised with Json.NET and returned as application/json content
            // instead of through the Json helper.
            string strVal = JsonConvert.SerializeObject(arrAccounts);
            return Content(strVal, "application/json");
        }

        #endregion Check and Get Accounts


        #region Import Accounts

        [HttpPost]
        public ActionResult ImportADAccounts(ImportADAccountViewModel inputViewModel)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            var viewModel = inputViewModel;
            // Queues a full import with the external job service. The main connection string comes
            // from the WCCDbContext entry, with the |DataDirectory| placeholder replaced by the
            // app domain's DataDirectory value plus '/', so the service receives a concrete path.
            var adImportTask = new WSADImportTask()
            {
                Host = viewModel.ADHost,
                Port = viewModel.LDAP_Port,
                Account = viewModel.LoginID,
                Password = viewModel.LoginPW,
                BaseDN = viewModel.LDAP_BaseDN,
                IsBuildGroupRelation = viewModel.IsAutoBuildGroup,
                IsCreateMyRootCategory = viewModel.IsAutoCreateRootCategory,
                MainDBConnectionString = ConfigurationManager.ConnectionStrings["WCCDbContext"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/")
            };

            if (viewModel.IgnoredAccounts != null)
            {
                string[] emails = viewModel.IgnoredAccounts.Split(';');
                foreach (string email in emails)
                {
                    adImportTask.ExcludedAccounts.Add(email);
                }
            }


            var wsADClient = new WSADClient();
            // The returned token replaces any earlier one in DbInfo, where ImportADCheck and
            // ImportADAccountsProgress read it; the reply is SUCCESS without examining the token.
            _repoDbInfo.ADImportTaskToken = wsADClient.AddImportTask(adImportTask);
            return Json(rtnParas);
        }

        [HttpPost]
        public ActionResult ImportADAccountsSelected(string strSrvInfo, List<string> lstImportAcctsStr)
        {
            clsReturnParas rtnParas = new clsReturnParas() { errCode = RetCode.SUCCESS };

            // strSrvInfo is the settings model as JSON, and the chosen account names are handed to
            // the V2 task as sAMAccountNameList.
            var viewModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ImportADAccountViewModel>(strSrvInfo);

            var adImportTask = new WSADImportTaskV2()
            {
                Host = viewModel.ADHost,
                Port = viewModel.LDAP_Port,
                Account = viewModel.LoginID,
                Password = viewModel.LoginPW,
                BaseDN = viewModel.LDAP_BaseDN,
                IsBuildGroupRelation = viewModel.IsAutoBuildGroup,
                IsCreateMyRootCategory = viewModel.IsAutoCreateRootCategory,
                MainDBConnectionString = ConfigurationManager.ConnectionStrings["WCCDbContext"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/"),
                sAMAccountNameList = lstImportAcctsStr
            };

            var wsADClient = new WSADClient();

            // Like ImportADAccounts, stores the new task token in DbInfo for later polling.
            _repoDbInfo.ADImportTaskToken = wsADClient.AddImportTaskV2(adImportTask);
            return Json(rtnParas);
        }

        /// <summary>
        /// Progress payload; its lowercase public fields become the JSON property names in the
        /// reply.
        /// </summary>
        class clsImportADProgress
        {
            public int current;
            public int total;
            public ADServerRepository.ImportRetCode status;
        }

        [HttpPost]
        public ActionResult ImportADAccountsProgress()
        {
            // Defaults to finished with zero counts. This value is returned when there is no
            // token, when the token matches the one ImportADCheck set aside in session, or when
            // the service has no result for it.
            var viewModel = new clsImportADProgress()
            {
                current = 0,
                total = 0,
                status = ADServerRepository.ImportRetCode.AD_IMPORT_FINISHED
            };

            string tasktoken = this._repoDbInfo.ADImportTaskToken;
            if (tasktoken == null || tasktoken.Equals((string)this.Session[CompletedLastImportToken]))
            {
                return Json(viewModel);
            }

            var adClient = new WSADClient();
            var adResult = adClient.QueryResult(tasktoken);
            if (adResult == null)
            {
                return Json(viewModel);
            }

            // A queued or running task reports Normal, with counts when the service supplies a
            // status; a task paused for selection reports AD_LAST_TASK_FINISHED_WAIT_USER_CHECK.
            if (adResult.QueueStatus == WSADTaskStatus.Queue || adResult.QueueStatus == WSADTaskStatus.Doing)
            {
                viewModel.status = ADServerRepository.ImportRetCode.Normal;
                if (adResult.Status != null)
                {
                    viewModel.current = adResult.Status.Current;
                    viewModel.total = adResult.Status.Total;
                }
            }
            else if (adResult.QueueStatus == WSADTaskStatus.PauseForSelect)
            {
                viewModel.status = ADServerRepository.ImportRetCode.AD_LAST_TASK_FINISHED_WAIT_USER_CHECK;
            }
            else if (adResult.QueueStatus == WSADTaskStatus.Completed)
            {
                // For a completed task the service status code is cast to ImportRetCode, and only
                // AD_IMPORT_TASK_COMPLETED replaces the default, so any other final code still
                // reads as AD_IMPORT_FINISHED. A missing status reports DB_SAVE_FAILED, and any
                // other queue status also keeps the default.
                if (adResult.Status != null)
                {
                    ADServerRepository.ImportRetCode finalCode = (ADServerRepository.ImportRetCode)adResult.Status.StatusCode;
                    if (finalCode == ADServerRepository.ImportRetCode.AD_IMPORT_TASK_COMPLETED)
                    {
                        viewModel.status = finalCode;
                    }
                }
                else
                {
                    viewModel.status = ADServerRepository.ImportRetCode.DB_SAVE_FAILED;
                }
            }

            return Json(viewModel);
        }

        #endregion Import Accounts

        #endregion AD import important

        #endregion Settings / Account Settings


        public ActionResult TestPage()
        {
            // Runs ClearDeletedEventRecordsAndAssociates through a repository on the shared
            // context before the page is rendered.
            using (ContactRepository repo = new ContactRepository(this._dbContext))
            {
                repo.ClearDeletedEventRecordsAndAssociates();
            }

            return View();
        }
    }
}
