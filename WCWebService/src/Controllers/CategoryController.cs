/*
 * Exposes category operations as Web API endpoints under api/category, and every action follows
 * the same path. It builds an empty result object, rejects bad input by marking that object
 * failed, and reads the account GUID from a new AccountSession. It then hands the account, the
 * type or operation and the result to a new WSCategoryCore, which fills the result in place. Any
 * exception thrown by the session or the core is caught and recorded on the same result, so
 * callers always get a result object back instead of an unhandled exception. The controller keeps
 * no state between requests apart from its logger and the fixed list of bulk operations.
 */
using log4net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using AttributeRouting;
using AttributeRouting.Web.Http;
using WebAPI.OutputCache;

using WCWebService.Models.Category;
using WCWebService.Sessions;
using WCWebService.Core.Category;
using WCWebService.Models;
using WCWebService.Custom;
using WCWebService.Models.Base;
using System.Collections.Generic;

namespace WCWebService.Controllers
{
    /// <summary>
    /// Authorization applies to the whole class; the attributes on each action repeat it.
    /// </summary>
    [RouteArea("api/category")]
    [RequireAuthorize]
    public class CategoryController : ApiController
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so its entries carry
        /// this controller's full type name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The GET endpoints carry CacheOutput with NoCache, because what they return depends on
        /// the calling account and on data that the POST endpoints change.
        /// </summary>
        [GET("tree")]
        [RequireAuthorize]
        [HttpGet]
        [CacheOutput(NoCache = true)]
        public WSCategoryTreeResult GetTreeResult(
            [FromUri] WSCategoryTypeEnum type)
        {
            // The result is created before any check, so the rejection path and the success path
            // return the same kind of object.
            var response = new WSCategoryTreeResult();
            // Only product categories, or NONE, can be shown as a tree; any other type is rejected
            // before the database is touched.
            if (type != WSCategoryTypeEnum.PROD_CATEGORY && type !=
                WSCategoryTypeEnum.NONE)
            {
                // The error travels inside the result, as a return code and message; the action
                // returns normally instead of throwing.
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "This type is not supported.");
                return response;
            }

            try
            {
                // The session is read inside the try, so a failure to resolve the account also
                // becomes a failed result.
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // The core writes into the response it is given, and the controller returns that
                // same instance.
                core.FillCategoryTree(accountGuid, type, response);
                return response;
            }
            catch (System.Exception e)
            {
                // Failed(e) records the exception on the result; what it puts into the message is
                // decided by the result type.
                response.Failed(e);
                return response;
            }
        }

        /// <summary>
        /// Returns the account's categories of the requested type as a flat list, filled by the
        /// core.
        /// </summary>
        [GET("list")]
        [RequireAuthorize]
        [HttpGet]
        [CacheOutput(NoCache = true)]
        public WSCategoryListResult GetListResult(
            [FromUri] WSCategoryTypeEnum type)
        {
            // Unlike the tree, the list passes every type on to the core with no check.
            var response = new WSCategoryListResult();
            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // An unsupported type is handled, if at all, inside the core; the controller adds
                // no check of its own.
                core.FillCategoryList(accountGuid, type, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }        

        /// <summary>
        /// Type and request go to the core unchecked, so a null body is the core's concern.
        /// </summary>
        [POST("count")]
        [HttpPost]
        [RequireAuthorize]
        public WSMultiCategoryCountResult GetCountResult(
            [FromUri] WSCategoryTypeEnum type,
            WSMultiGuidRequest request)
        {
            var response = new WSMultiCategoryCountResult();

            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // Counts are gathered for each GUID in the request and written into the
                // multi-count result.
                core.GetMultiCategoryCount(accountGuid, type, request, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }

        }     
            

        /// <summary>
        /// Add/Remove category to list
        /// </summary>
        /// <param name="op">Include/Exclude Operation with GUID list</param>
        /// <param name="request">GUID list and operation</param>
        /// <returns></returns>
        [POST("op_multi_categories")]
        [HttpPost]
        [RequireAuthorize]
        public WSMultiCategoryOpResult DoMultipleCategoryOperations(
            [FromUri] WSCategoryOperationType op,
            [FromBody] WSMultiCategoryOpRequest request)
        {
            // The checks run in a fixed order: operation type, then an empty request, then model
            // validation. Each check returns early, so only the first failure is reported.
            var response = new WSMultiCategoryOpResult();

            // Only INCLUDE and EXCLUDE can be applied in bulk; other operations must use
            // op_category one at a time.
            if (!_multiple_supported_operation.Contains(op))
            {
                response.Failed(
                    WSRetCode.INVALID_USER_REQUEST,
                    "Invalid operation type. Please call another API which process operation one-by-one instead.");
                return response;
            }

            // A null, missing or zero-length RequestSet is rejected before the per-operation
            // validation runs.
            if (request == null || request.RequestSet == null || request.RequestSet.Length == 0)
            {
                response.Failed(
                    WSRetCode.INVALID_USER_REQUEST,
                    "Invalid request parameters. RequestSet SHOULD NOT be empty or null.");
                return response;
            }

            // This runs only after RequestSet is known to be non-null and non-empty. As a result,
            // IsValidInputParameter(op) sees at least one entry.
            if (!request.IsValidInputParameter(op))
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return response;
            }

            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // The core applies the INCLUDE or EXCLUDE operation to every entry of RequestSet
                // and records the outcome in the response.
                core.DoMultiCategoryOperations(accountGuid, op, request, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }

        [POST("op_category")]
        [HttpPost]
        [RequireAuthorize]
        public WSCategoryOpResult DoSingleCategoryOperation(
            [FromUri] WSCategoryOperationType op,
            WSCategoryOpRequest request)
        {
            // No whitelist applies here, so any WSCategoryOperationType value reaches validation.
            // Whether it is accepted depends on IsValidInputParameter.
            var response = new WSCategoryOpResult();
            // Validation depends on the operation, so the same request can be valid for one op and
            // not for another.
            if (request == null || !request.IsValidInputParameter(op))
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return response;
            }

            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // This runs only when the request is non-null and valid for this operation.
                core.DoSingleCategoryOperation(accountGuid, op, request, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }

        /// <summary>
        /// Links the GUIDs in the request under the given category type. The body is checked before
        /// the type, so a bad body sent with type NONE reports the request-parameter message rather
        /// than the category-type one.
        /// </summary>
        [RequireAuthorize]
        [POST("create_link")]
        [HttpPost]
        public WSMultiCategoryInfoResult CreateCategoryLink(
            [FromUri] WSCategoryTypeEnum type,
            [FromBody] WSMultiGuidRequest request)
        {
            var response = new WSMultiCategoryInfoResult();

            // This validation overload takes no operation, because a link request has one fixed
            // meaning. It differs from the op-dependent check used by op_category.
            if (request == null || !request.IsValidInputParameter())
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return response;
            }

            // NONE is valid for the tree but rejected here, because a link needs a concrete
            // category type.
            if (type == WSCategoryTypeEnum.NONE)
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid category type. It is not supported for this routine.");
                return response;
            }

            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // The core creates the links and fills the multi-category info result with the
                // affected categories.
                core.CreateCategoryLink(accountGuid, type, request, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }

        /// <summary>
        /// Mirrors create_link step by step: the body is validated first, then NONE is rejected,
        /// then the core is called. Both endpoints return the same result type.
        /// </summary>
        [POST("remove_link")]
        [HttpPost]
        [RequireAuthorize]
        public WSMultiCategoryInfoResult RemoveCategoryLink(
            [FromUri] WSCategoryTypeEnum type,
            [FromBody] WSMultiGuidRequest request)
        {
            var response = new WSMultiCategoryInfoResult();

            if (request == null || !request.IsValidInputParameter())
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return response;
            }

            // Same rule as create_link: NONE is not a linkable type.
            if (type == WSCategoryTypeEnum.NONE)
            {
                response.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid category type. It is not supported for this routine.");
                return response;
            }

            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                var core = new WSCategoryCore();
                // The core removes the links for the given GUIDs and fills the same kind of result
                // that create_link returns.
                core.RemoveCategoryLink(accountGuid, type, request, response);
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }

        /// <summary>
        /// Read-only and shared by all requests; adding an operation here opens it to the bulk
        /// endpoint.
        /// </summary>
        private static readonly List<WSCategoryOperationType> _multiple_supported_operation
            = new List<WSCategoryOperationType>()
                {
                    WSCategoryOperationType.INCLUDE,
                    WSCategoryOperationType.EXCLUDE
                };
    }
}
