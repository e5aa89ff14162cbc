namespace WCDatabase.Repository
{
    /// <summary>
    /// Values are stored or sent as plain ints, so existing numbers must not change; add new codes
    /// with unused values. True is 1, False is 0, and every error is negative.
    /// </summary>
    public enum RetCode : int
    {
        True = 1,
        False = 0,

        /// <summary>
        /// Codes are grouped by number range, not by position: the account block stops at -118 and
        /// the AD import block uses -400 to -404.
        /// </summary>
        ErrorOptimisticLocking = -100,
        ErrorInvalidParameter = -101,
        ErrorDataHasBeenDeleted = -102,
        ErrorDataNotDeleted = -103,
        ErrorDataNotFound = -104,

        //帳號與群組
        ErrorAccountExceedLimit = -109,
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
        ErrorAccount_ADAccountDisabled = -401, //AD帳號已經被disable
        ErrorAccount_ADAccountNotFound = -402, //AD找不到該帳號
        ErrorAccount_NoImportADService = -403, //AD匯入服務未啟動, 無法進行手動匯入
        ErrorAccount_LastImportTaskRunning = -404, //先前AD匯入服務尚未完成, 無法進行手動匯入

        //分類群組
        ErrorCategoryNotFound = -120,
        ErrorCategoryDuplicateName = -121,
        ErrorCategoryInvalidDestGuid = -122,
        ErrorCategory_InvalidDepthValue = -123,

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
        ErrorPasswordConfirmFail=-211,

        ErrorItemExisted = -212,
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
        ErrorIOException =-326

    }
}
