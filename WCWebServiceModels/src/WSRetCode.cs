/*
 * One shared set of return codes, grouped by hundreds: 0–2 general, 10–19 request, 100s account
 * and licence, 200s database, 300s category, 400s contact, image and event, 500s file handling.
 * Some codes carry more than one name; since such names share one value, they compare equal, and
 * Enum.ToString on that value may give any of them.
 */
namespace WCWebService.Models
{
    /// <summary>
    /// Return codes of the web service. Names that differ only in spelling stand for one code.
    /// </summary>
    public enum WSRetCode
    {
        Success = 0,
        /// <summary>
        /// OK is the same value as Success (0). A switch cannot list both as case labels, because
        /// C# rejects duplicate case values.
        /// </summary>
        OK = Success,

        /// <summary>
        /// FAIL, FAILED and Failed are all 1. Likewise UNKNOWN, UNKNOWN_ERR and Unknown are all 2.
        /// </summary>
        Failed = 1,
        FAIL = Failed,
        FAILED = Failed,
        Unknown = 2,
        UNKNOWN = Unknown,
        UNKNOWN_ERR = Unknown,

        #region Request
        /// <summary>
        /// The request codes are distinct values even where the names look alike. For example,
        /// InvalidInputParameter is 13, INVALID_REQUEST_PARAM is 14 and
        /// CLIENT_ERR_INVALID_INPUT_PARAM is 15, so a check for one does not match the others.
        /// </summary>
        INVALID_USER_REQUEST = 10,
        InvalidClientData = 11,
        InvalidRequestContent = 12,
        InvalidInputParameter = 13,
        INVALID_REQUEST_PARAM = 14,
        CLIENT_ERR_INVALID_INPUT_PARAM = 15,
        InvalidWSRequestParameters = 16,
        GENERIC_INVALID_GUID_STRING = 17,
        GENERIC_RUNTIME_EXCEPTION = 18,
        /// <summary>
        /// InvalidFileTokenError (503) and InvalidFileToken (504) are separate codes, not aliases.
        /// A caller testing for a bad file token has to accept both.
        /// </summary>
        CONTACT_UPLOAD_FAILED_ON_ROW_VERSION_NOT_EQUAL = 19,
        #endregion

        #region Account and licence
        Failed_EncryptTimestamp = 100,
        Failed_MyRootCategory = 101,
        Failed_AccountName = 102,
        Failed_AccountPassword = 103,
        Failed_AccountDisabled = 104,
        Failed_InvalidMyRoot = 105,
        NeedToResetPassword = 106,
        Failed_DisallowAdministrator = 107,
        Failed_NotActivate = 108,
        Failed_ExceedLimitCountOfServers = 109,
        Failed_TrialExpired = 110,
        Failed_ReachTheDeviceLimit = 111,
        Failed_AccessDatabase = 112,
        Failed_EncryptedDataFormat = 113,
        Failed_ADServerFindAccount = 114,
        Failed_ADServerAccessDenied = 115,
        INVALID_PASSWORD_FORMAT = 116,
        CORE_LOGIN_ACCOUNT_LOST = 117,
        AccountHasNoRootCategory = 118,
        MyRootCategoryPermissionError = 119,
        #endregion

        #region Database
        DB_CATEGORY_NOT_FOUND = 200,
        DB_CONTACT_NOT_FOUND = 201,
        DB_CONTACT_FROM_CATEGORY_NOT_FOUND = 202,
        DB_CONTACT_TO_CATEGORY_NOT_FOUND = 203,
        DB_MODEL_IS_DELETED = 204,
        DB_MODEL_ROW_VERSION_INVALID = 205,
        /// <summary>
        /// Although they sit in the database block, these two are the 206 and 207 codes for a
        /// missing permission and a bad token. They are different from NO_WRITE_PERMISSION (409)
        /// and NoWritePermissionToCategory (315).
        /// </summary>
        CLIENT_ERR_NO_PERMISSION = 206,
        CLIENT_ERR_INVALID_TOKEN = 207,
        #endregion

        #region Category
        CATEGORY_NAME_INVALID_FORMAT = 300,
        CATEGORY_CREATE_FAIL_NO_PARENT = 301,
        CATEGORY_CREATE_FAIL_NO_RIGHT = 302,
        CATEGORY_DUPLICATE = 303,
        DEPTH_LIMIT_EXCEED = 304,
        FAIL_GET_CATEGORY_BY_GUID = 305,
        CATEGORY_NOT_EXIST = 306,
        CATEGORY_MD5_INVALID = 307,
        CATEGORY_ROW_VERSION_INVALID = 308,
        CATEGORY_NOT_EMPTY_QUERY = 309,
        CATEGORY_HAS_CHILDREN = 310,
        FAVORITE_CATEGORY_NOT_EXIST = 311,
        USUAL_CATEGORY_NOT_EXIST = 312,
        CATEGORY_QUERY_FAIL = 313,
        CategoryNotFoundByGuid = 314,
        NoWritePermissionToCategory = 315,
        #endregion

        #region Contact, image and event
        ContactGuidExisted = 400,
        InvalidContactGuid = 401,
        ContactNotUploadedYet = 402,
        InvalidRequestToken = 403,
        FailedToCallFunction = 404,
        INVALID_IMAGE_GUID = 405,
        NO_OBJECT = 406,
        OBJECT_IS_DELETED = 407,
        INVALID_CONTACT_GUID = 408,
        NO_WRITE_PERMISSION = 409,
        INVALID_ROW_VERSION = 410,
        NUMBER_FULL = 411,
        NO_EVENT_MODIFIED = 412,
        #endregion

        #region File
        WebAPIInternalError = 500,
        JobQueueServiceNotReady = 501,
        QueryJobQueueStatusFailed = 502,
        InvalidFileTokenError = 503,
        InvalidFileToken = 504,
        UploadingProcessWasAborted = 505,
        InvalidCallingSequence = 506,
        InvalidChunkSize = 507,
        AddJobIntoQueueFailed = 508,
        FailedToCreateFileInfo = 509,
        #endregion
    }
}
