/*
 * Exposes the chunked file upload protocol as POST actions under api/file, each behind the custom
 * authorization and binding attributes. A client calls begin with the file info and gets a token
 * back, sends each chunk to upload with that token, then calls commit to finish or abort to
 * cancel, and can ask for status at any point. Every action builds a fresh WSFileCore and lets it
 * fill a result object passed in, so the controller keeps no state between requests and links the
 * calls only through the token. Invalid request models and any exception both come back as a
 * failed result rather than an HTTP error.
 */
using AttributeRouting;
using AttributeRouting.Web.Http;
using System;
using System.Web.Http;
using AppErrors = WCWebService.Models.WSRetCode;
using WCWebService.Sessions;
using WCWebService.Core.File;
using WCWebService.Models.Base;
using WCWebService.Models.FileUpload;

namespace WCWebService.Controllers
{
    /// <summary>
    ///     文件上传/下载等相关操作
    /// </summary>
    [Custom.RequireAuthorize]
    [HttpBindRequired]
    [RouteArea("api/file")]
    public class FileController : ApiController
    {
        /// <summary>
        ///     File Upload 的第一个请求，客户端传送要上传的文件名和chunk数目，服务器响应一个文件 Token
        /// </summary>
        /// <param name="request">WSFileInfo</param>
        /// <returns>文件Token</returns>
        [HttpPost]
        [POST("begin")]
        public WSFileTokenResult BeginUpload([FromBody] WSFileInfo request)
        {
            // The result is created before validation so that the early return, the exception path
            // and the normal path all hand back this one object, which the core fills in place.
            var result = new WSFileTokenResult();

            // 首先确认传进来的request对象是否符合模型的规范，如果不符合，直接返回错误数据
            if (request == null || !request.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            // Exceptions from the session, the core or the file handling are caught and recorded
            // through Failed(ex), so the client receives a failed result body instead of an
            // unhandled error.
            try
            {
                // The account GUID is read only here; in this controller the later chunk, commit,
                // abort and status calls carry no account and identify the upload by its token
                // alone.
                var session = new AccountSession();
                var core = new WSFileCore();
                // Begin writes the new file token into result, and the client sends that token
                // with every following upload, commit, abort or status request.
                core.Begin(session.AccountGuid, request, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        ///     发送文件，服务器响应一个ret对象
        /// </summary>
        /// <param name="chunk">WSChunk：包含转化为文本的文件内容</param>
        /// <returns>WSRet</returns>
        /// <remarks>
        ///     POST /api/file/upload
        ///     Request: { 'token': '6f38e3f0-86f7-11e4-8f96-0800200c9a66', chunk: '...' }
        ///     Response: { 'result': 0 }
        /// </remarks>	
        [POST("upload")]
        [HttpPost]
        public WSResult UploadFile([FromBody] WSChunk chunk)
        {
            var result = new WSResult();

            // 首先确认传进来的request对象是否符合模型的规范，如果不符合，直接返回错误数据
            if (chunk == null || !chunk.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                // A new core per request means nothing about an upload in progress is held in the
                // controller between one chunk and the next.
                var core = new WSFileCore();
                core.Upload(chunk, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        ///     提交文件
        /// </summary>
        /// <param name="token">文件Token</param>
        /// <returns>WSRet</returns>
        /// <remarks>
        ///     POST /api/file/commit
        ///     Request: { 'token': '6f38e3f0-86f7-11e4-8f96-0800200c9a66' }
        ///     Response: { 'result': 0 }
        /// </remarks>
        [HttpPost]
        [POST("commit")]
        public WSResult Commit([FromBody] WSFileToken token)
        {
            var result = new WSResult();

            // 首先确认传进来的request对象是否符合模型的规范，如果不符合，直接返回错误数据
            if (token == null || !token.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                var core = new WSFileCore();
                core.Commit(token, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        ///     撤消文件上传请求
        /// </summary>
        /// <param name="token">文件Token</param>
        /// <returns>WSRet</returns>
        /// <remarks>
        ///     POST /api/file/abort
        ///     Request: { 'token': '6f38e3f0-86f7-11e4-8f96-0800200c9a66' }
        ///     Response: { 'result': 0 }
        /// </remarks>
        [HttpPost]
        [POST("abort")]
        public WSResult Abort([FromBody] WSFileToken token)
        {
            var result = new WSResult();
            // Abort passes the token to the core as bound, without the null and
            // IsValidInputParameter check that the other actions run first, so a null token
            // reaches Abort unchanged.
            try
            {
                var core = new WSFileCore();
                core.Abort(token, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        ///     查询文件状态
        /// </summary>
        /// <param name="type">查询类型：状态码还是完整路径</param>
        /// <param name="token">文件Token</param>
        /// <returns>状态消息</returns>
        /// <remarks>
        ///     POST /api/file/status?type=0
        ///     Request: { 'token': '6f38e3f0-86f7-11e4-8f96-0800200c9a66' }
        ///     Response: { 'result': 0, 'status': WSFileStatusType, 'path': 'Android/area.csv' }
        /// </remarks>		
        [HttpPost]
        [POST("status")]
        public WSFileResult QueryStatus([FromUri] WSFileQueryType type, [FromBody] WSFileToken token)
        {
            // The query type comes from the URL query string and the token from the body, so a
            // call such as status?type=0 with a token body selects what the result reports.
            var result = new WSFileResult();

            // 首先确认传进来的request对象是否符合模型的规范，如果不符合，直接返回错误数据
            if (token == null || !token.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                var core = new WSFileCore();
                // QueryStatus fills result with either the status code or the full path, chosen by
                // type.
                core.QueryStatus(type, token, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

    }
}
