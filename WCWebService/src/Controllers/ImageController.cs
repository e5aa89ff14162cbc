/*
 * Exposes batch operations on contact images as POST actions under api/image: get returns many
 * images in one request, while add, update and delete change images for several contacts at once.
 * Each action checks the request model first, then builds a new WSImageCore and lets it fill the
 * result object passed in; any exception becomes a failed result instead of an HTTP error. The
 * add, update and delete paths also read the calling account's GUID from AccountSession and hand
 * it to the core, while get passes only the request.
 */
using AttributeRouting;
using AttributeRouting.Web.Http;
using System;
using System.Web.Http;
using AppErrors = WCWebService.Models.WSRetCode;
using WCWebService.Sessions;
using WCWebService.Core.Contact;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using WCWebService.Models.ContactImage;

namespace WCWebService.Controllers
{
    [Custom.RequireAuthorize]
    [RouteArea("api/image")]
    public class ImageController : ApiController
    {
        /// <summary>
        /// 批量取出图片，一次请求，把所有图片拿回来。
        /// </summary>
        /// <returns>图片Name-图片 Data键值对</returns>
        [HttpPost]
        [POST("get")]
        [Custom.RequireAuthorize]
        public WSMultiImageResult GetImages([FromBody]WSMultiGetImageRequest request)
        {
            // GetImages reads no account GUID; what it returns is chosen by the request contents
            // alone.
            var result = new WSMultiImageResult();

            // A null body or a model that fails IsValidInputParameter returns at once with
            // InvalidRequestContent, before any core is created.
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Please check the request content");
                return result;
            }

            try
            {
                var core = new WSImageCore();
                core.FillMultiImageResult(request, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;

        }

        /// <summary>
        /// 添加指定联系人的图片。
        /// </summary>
        /// <param name="request">添加图片实体</param>
        /// <returns>返回key值与错误消息实体。</returns>
        [HttpPost]
        [POST("add")]
        [Custom.RequireAuthorize]
        public WSMultiEntryInfoResult AddImages([FromBody]WSMultiAddImageRequest request)
        {
            var result = new WSMultiEntryInfoResult();
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent,
                    "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                // The account GUID is passed to the core together with the request; reading it
                // inside the try means a failure in the session also comes back as a failed
                // result.
                var session = new AccountSession();
                Guid account = session.AccountGuid;

                var core = new WSImageCore();
                core.MultiAddImages(account, request, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        /// 修改联系人图片
        /// </summary>
        /// <returns>返回key值与错误消息实体。</returns>
        [HttpPost]
        [POST("update")]
        [Custom.RequireAuthorize]
        public WSMultiEntryInfoResult UpdateImages([FromBody]WSMultiUpdateImageRequest request)
        {
            var result = new WSMultiEntryInfoResult();
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent,
                    "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                var session = new AccountSession();
                Guid account = session.AccountGuid;

                var core = new WSImageCore();
                // The update path follows add step for step; only the request type and the core
                // method differ.
                core.MultiUpdateImage(account, request, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        /// 删除联联系人图片：把logo字段设置成默认值
        /// </summary>
        /// <param name="request">UniqueKey为key，ImageName必传</param>
        /// <returns>返回key值与错误消息实体。</returns>
        [HttpPost]
        [Custom.RequireAuthorize]
        [POST("delete")]
        public WSMultiGuidResult DeleteImages([FromBody]WSMultiDeleteImageRequest request)
        {
            // Delete returns a WSMultiGuidResult rather than the entry info result that add and
            // update use, so its response shape differs from theirs.
            var result = new WSMultiGuidResult();
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent,
                    "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                var session = new AccountSession();
                Guid account = session.AccountGuid;

                var core = new WSImageCore();
                core.MultiDeleteImage(account, request, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }


    }
}
