/*
 * Defines one int-backed enum of result codes: 1 for success, 0 for a plain failure, and negative
 * values for specific errors grouped by hundreds. The second half adds alias names that reuse
 * existing numbers instead of adding new ones. So an alias compared with its primary name using ==
 * is equal. Because many names share one value, ToString on a code returns only one of its names,
 * and .NET does not guarantee which.
 */
namespace WCDatabase.Repository
{
    /// <summary>
    /// Values are stored or sent as plain ints, so existing numbers must not change; add new codes
    /// with unused values. True is 1, False is 0, and every error is negative.
    /// </summary>
    public enum RetCode : int
    {
        /// <summary>
        /// Only True is positive, so success can be tested as == True or &gt; 0; a test such as
        /// &lt; 0 does not treat False (0) as an error.
        /// </summary>
        True = 1,
        False = 0,

        /// <summary>
        /// Codes are grouped by number range, not by position: the account block stops at -118 and
        /// the AD import block uses -400 to -404.
        /// </summary>
        ErrorOptimisticLocking = -100,
        /// <summary>
        /// Five alias names below, from PARAMETER_INVALID to RAW_DATA_NULL, equal this -101. A
        /// switch can therefore hold only one case label for it; adding a label that names an alias
        /// is a duplicate-case compile error.
        /// </summary>
        ErrorInvalidParameter = -101,
        ErrorDataHasBeenDeleted = -102,
        ErrorDataNotDeleted = -103,
        /// <summary>
        /// NO_OLD_DELETED_CONTACTS, DB_MODEL_NOT_FOUND and ITEM_NOT_EXIST equal this -104, which is
        /// a different number from ErrorItemNotFound (-213).
        /// </summary>
        ErrorDataNotFound = -104,

        //帳號與群組
        ErrorAccountExceedLimit = -109,
        /// <summary>
        /// No name in the enum uses -105 to -108 or -119, so those values are free for new codes in
        /// these blocks.
        /// </summary>
        ErrorAccountInvalidPassword = -110,
        ErrorAccountNotFound = -111,
        ErrorAccountDisabled = -112,
        ErrorAccountInvalidMyRoot = -113,
        ErrorAccountForceUpdate = -114,
        ErrorContactNotFound = -115,
        ErrorAccount_MyFavoriteWithNoMyRoot = -116,
        ErrorAccount_AdminNoEmail = -117,
        ErrorGuidConflict = -118,

        //AD匯入相關錯誤
        ErrorAccount_ADServerFailed = -400, //AD連線失敗
        /// <summary>
        /// ERR_AD_SERVER_INFO_EXPIRED and AD_ACCOUNT_DISABLED both equal this -401, so the two
        /// results cannot be told apart by number.
        /// </summary>
        ErrorAccount_ADAccountDisabled = -401, //AD帳號已經被disable
        ErrorAccount_ADAccountNotFound = -402, //AD找不到該帳號
        ErrorAccount_NoImportADService = -403, //AD匯入服務未啟動, 無法進行手動匯入
        ErrorAccount_LastImportTaskRunning = -404, //先前AD匯入服務尚未完成, 無法進行手動匯入

        //分類群組
        ErrorCategoryNotFound = -120,
        /// <summary>
        /// DUPLICATE_CATEGORY_UNDER_PARENT, from the web API names, resolves to this -121.
        /// </summary>
        ErrorCategoryDuplicateName = -121,
        ErrorCategoryInvalidDestGuid = -122,
        ErrorCategory_InvalidDepthValue = -123,

        /// <summary>
        /// No name uses -202, so this block runs -200, -201, then -203.
        /// </summary>
        ErrorAccountExisted = -200,
        ErrorGroupExisted = -201,
        ErrorAccountNotInGroup = -203,
        ErrorGroupNotFound = -204,
        /// <summary>
        /// This value is -130, outside the -200 group block beside it.
        /// </summary>
        ErrorGroupSystemUsed = -130,

        ErrorWrongAdmin = -205,
        ErrorWrongSourceAccount = -206,
        ErrorWrongDestinationAccount = -207,
        ErrorSubAdminNotFound = -208,
        ErrorReachLimitation = -209,
        ErrorWrongPassword = -210,
        /// <summary>
        /// This -211 and its Ajax counterpart -259 are separate values, so a comparison against one
        /// does not match the other.
        /// </summary>
        ErrorPasswordConfirmFail=-211,

        ErrorItemExisted = -212,
        /// <summary>
        /// KEY_NOT_EXIST and NONE_MODIFY both resolve to this -213.
        /// </summary>
        ErrorItemNotFound = -213,

        /// <summary>
        /// The Ajax codes use -250 to -259; some mirror earlier codes, such as -259 mirroring -211.
        /// </summary>
        AjaxErrSomeGroupsDeleteFail = -250,
        AjaxErrSomeAcctsDeleteFail = -251,
        AjaxErrSomeAcctsRemoveFail = -252,
        AjaxErrWrongInputParas = -253,
        AjaxErrHasChildCates = -254,
        AjaxErrSomeCatesDeleteFail = -255,
        AjaxErrHasContacts = -256,
        AjaxErrSomeAcctsAddToGrpFail = -257,
        AjaxErrListIsEmpty = -258,
        AjaxErrPasswordConfirmFail=-259,

        /// <summary>
        /// ERR_NO_DEL_PERMISSION and NO_PERMISSION both equal this -300, although the card
        /// permission codes -323 to -325 are separate numbers.
        /// </summary>
        ErrorPermissionDeny = -300,
        ErrorFavoriteCategoryNameExist = -301,
        ErrorFavoriteContactExist = -302,
        ErrorFavoriteCategoryNotFound = -303,
        ErrorFavoriteCategoryExist = -304,

        ErrorUsualCategoryExist = -310,
        ErrorUsualCategoryNotFound = -311,

        ErrorEditNameEmpty =-320,
        ErrorConflictAbort =-321,
        ErrorFavoriteContactNotFound =-322,

        ErrorCardCreatePermissionDeny =-323,
        ErrorCardModifyPermissionDeny =-324,
        ErrorCardMovePermissionDeny =-325,
        /// <summary>
        /// Err_InvalidateWfilePath resolves to this -326.
        /// </summary>
        ErrorIOException =-326,

        // Names the web site (018) uses for the codes above.
        SUCCESS = True,
        SUC = True,
        OK = True,
        S_OK = True,
        ERR_CONTACT_EXIST = True, // IsContactDeleted: the card is deleted
        ERR_ENT_USER_ROOT_NOT_SHARED = True,
        ERR_ENT_USER_PERMISSION_LIMITED = ErrorAccount_AdminNoEmail, // signs in; the main page then asks for the e-mail
        /// <summary>
        /// ERROR, FAILED, UNKNOWN, ERR_NO_DEFINE and NOP all equal 0. That is also
        /// default(RetCode), so a field that was never assigned reads as a failure.
        /// </summary>
        ERROR = False,
        FAILED = False,
        UNKNOWN = False,
        ERR_NO_DEFINE = False,
        ERR_NOT_SYNC_ROW_VERSION = ErrorOptimisticLocking,
        Err_ContactConflict = ErrorOptimisticLocking,
        PARAMETER_INVALID = ErrorInvalidParameter,
        INVALID_INPUT_PARAM = ErrorInvalidParameter,
        D_API_INVALID_REQ = ErrorInvalidParameter,
        NO_OLD_DELETED_CONTACTS = ErrorDataNotFound,
        EXCEED_LIMIT = ErrorAccountExceedLimit,
        ADD_ACCT_EXCEED_LIMIT = ErrorAccountExceedLimit,
        ERR_PASSWORD = ErrorAccountInvalidPassword,
        HANDLED_ACCT_UPDATE_WITH_PW_IS_INCORRECT = ErrorAccountInvalidPassword,
        ERR_ACCOUNT_NAME = ErrorAccountNotFound,
        ERR_ACCOUNT_ROW_VERSION = ErrorAccountDisabled,
        ERR_ENT_USER_WITHOUT_ROOT = ErrorAccountInvalidMyRoot,
        NEED_SET_PERM = ErrorAccountInvalidMyRoot,
        Err_CardNotFound = ErrorContactNotFound,
        ERR_ENT_USER_WITHOUT_PERMISSION = ErrorAccount_MyFavoriteWithNoMyRoot,
        E_ACCOUNT_NO_ADMIN = ErrorWrongAdmin,
        ERR_AD_SERVER_INFO_EXPIRED = ErrorAccount_ADAccountDisabled,
        AD_ACCOUNT_DISABLED = ErrorAccount_ADAccountDisabled,
        AD_IMPORT_SERVICE_UNAVAILABLE = ErrorAccount_NoImportADService,
        AD_IMPORT_WITH_UNCOMPLETED_TASK = ErrorAccount_LastImportTaskRunning,
        CATEGORY_INVALID = ErrorCategoryNotFound,
        Err_InvalidateCategory = ErrorCategoryNotFound,
        CONTACT_BELONGS_TO_NO_ONE = ErrorCategoryNotFound,
        /// <summary>
        /// A group already containing the account is reported with the same -200 as
        /// ErrorAccountExisted.
        /// </summary>
        FAILED_GROUP_ALREADY_CONTAINS = ErrorAccountExisted,
        REQUIRED_PAWD_INVALID = ErrorWrongPassword,
        HANDLED_ACCT_UPDATE_WITH_PW_IS_EMPTY = ErrorWrongPassword,
        PAWD_NOT_CONFIRMED = ErrorPasswordConfirmFail,
        HANDLED_ACCT_UPDATE_CONFIRM_IS_INCORRECT = ErrorPasswordConfirmFail,
        FAILED_REMOVE_GROUP = AjaxErrSomeGroupsDeleteFail,
        FAILED_REMOVE_ACCOUNT = AjaxErrSomeAcctsDeleteFail,
        FAILED_RMV_ACCT_FROM_GRP = AjaxErrSomeAcctsRemoveFail,
        FAILED_INVALID_INPUT_PARAM = AjaxErrWrongInputParas,
        CATEGORY_CONTAIN_CHILD = AjaxErrHasChildCates,
        CATEGORY_REMOVE_FAILED = AjaxErrSomeCatesDeleteFail,
        HAS_CONTACT_BINDED = AjaxErrHasContacts,
        FAILED_ADD_ACCT_TO_GRP = AjaxErrSomeAcctsAddToGrpFail,
        FAILED_PAWD_NOT_CONFIRMED = AjaxErrPasswordConfirmFail,
        ERR_NO_DEL_PERMISSION = ErrorPermissionDeny,
        Err_UserCancelEdit = ErrorConflictAbort,
        Err_CardAddPermDeny = ErrorCardCreatePermissionDeny,
        Err_CardModifyPermDeny = ErrorCardModifyPermissionDeny,
        Err_CatMovePermDeny = ErrorCardMovePermissionDeny,
        Err_InvalidateWfilePath = ErrorIOException,

        // Names the web API (027) uses for the codes above.
        NOP = False,
        /// <summary>
        /// The web API names reuse the same primary values as the site names where they overlap.
        /// For example, NOT_EXIST_ACCOUNT and ERR_ACCOUNT_NAME are both -111.
        /// </summary>
        NoAccountName = ErrorAccountNotFound,
        NOT_EXIST_ACCOUNT = ErrorAccountNotFound,
        WrongPassword = ErrorAccountInvalidPassword,
        AccountDisabled = ErrorAccountDisabled,
        InvalidMyRoot = ErrorAccountInvalidMyRoot,
        NeedToResetPassword = ErrorAccountForceUpdate,
        Failed_MyRootCategory = ErrorAccount_MyFavoriteWithNoMyRoot,
        Failed_AD_FindAccount = ErrorAccount_ADAccountNotFound,
        /// <summary>
        /// An AD access-denied result is reported with the server-failure value -400, not with a
        /// permission code.
        /// </summary>
        Failed_AD_AccessDenied = ErrorAccount_ADServerFailed,
        NOT_EXIST_CATEGORY = ErrorCategoryNotFound,
        DUPLICATE_CATEGORY_UNDER_PARENT = ErrorCategoryDuplicateName,
        DEPTH_LIMIT_EXCEED = ErrorCategory_InvalidDepthValue,
        NO_PERMISSION = ErrorPermissionDeny,
        FAVORITE_CATEGORY_NOT_EXIST = ErrorFavoriteCategoryNotFound,
        FAVORITE_CATEGORY_DELETE_FAIL_NOT_EXIST = ErrorFavoriteCategoryNotFound,
        USUAL_CATEGORY_NOT_EXIST = ErrorUsualCategoryNotFound,
        USUAL_CATEGORY_DELETE_FAIL_NOT_EXIST = ErrorUsualCategoryNotFound,
        DB_MODEL_NOT_FOUND = ErrorDataNotFound,
        ITEM_NOT_EXIST = ErrorDataNotFound,
        DB_MODEL_IS_DELETED = ErrorDataHasBeenDeleted,
        ITEM_DELETED = ErrorDataHasBeenDeleted,
        KEY_NOT_EXIST = ErrorItemNotFound,
        NONE_MODIFY = ErrorItemNotFound,
        ROW_VER = ErrorOptimisticLocking,
        RAW_DATA_NULL = ErrorInvalidParameter,
        /// <summary>
        /// Enum.Parse of "FULL" yields -209, which compares equal to ErrorReachLimitation.
        /// </summary>
        FULL = ErrorReachLimitation,

    }
}
