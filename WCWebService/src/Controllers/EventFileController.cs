/*
 * Exposes chunked upload and download of contact event files under api/event_file. An upload runs
 * up_begin, which returns a file token, then up_file for each chunk. It ends with either up_end,
 * which returns the whole-file guid, or up_abort, which removes the uploaded data. A download runs
 * down_begin, then down_file for each chunk, then down_end, and down_abort makes the same call as
 * down_end. Each endpoint creates a fresh WSEventFileCore, passes it the request and the result to
 * fill, and turns exceptions inside the try into a failed result.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using AttributeRouting;
using AttributeRouting.Web.Http;
using log4net;
using WCWebService;
using WCWebService.Custom;
using WCWebService.Models.FileUpload;
using WCWebService.Models.Base;
using WCWebService.Core.File;
using WCWebService.Sessions;
using WCWebService.Models;

namespace WCWebService.Controllers {
    /// <summary>
    /// API: contact event file upload operations
    /// Support multiple file upload
    /// Support resume upload
    /// </summary>
    [RouteArea("api/event_file")]
	[RequireAuthorize]
    public class EventFileController : ApiController {
        /// <summary>
        /// request to upload contact event file
        /// </summary>
        /// <param name="request">file information</param>
        /// <returns>operatin result of creation of temp file with token guid</returns>
        [HttpPost]
        [POST("up_begin")]
        public WSBaseFileTokenResult UploadBegin([FromBody]WSFile request) {
            // Only a null WSFile is refused here; IsValidInputParameter is not called, so any
            // further checks on the file description happen in the core.
            WSBaseFileTokenResult result = new WSBaseFileTokenResult();

            if (request == null) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                wefc.UploadBegin(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// handle file upload request
        /// </summary>
        /// <param name="chunk"></param>
        /// <returns></returns>
        [HttpPost]
        [POST("up_file")]
        public WSResult UploadFile([FromBody]WSChunk chunk) {
            WSBaseFileTokenResult result = new WSBaseFileTokenResult();

            if (chunk == null || !chunk.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                // Each chunk passes IsValidInputParameter before the core handles it; the
                // controller keeps nothing between chunks, so ordering and progress across calls
                // belong to the core.
                wefc.UploadFile(chunk, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// end of upload, return whole file guid
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpPost]
        [POST("up_end")]
        public WSFileUploadEndResult UploadEnd([FromBody]WSFileToken token) {
            WSFileUploadEndResult result = new WSFileUploadEndResult();

            if (token == null || !token.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                // up_end closes an upload started by up_begin, and the WSFileUploadEndResult
                // carries the guid of the whole file.
                wefc.UploadEnd(token, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// abort of upload, clean the file uploaded
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpPost]
        [POST("up_abort")]
        public WSResult UploadAbort([FromBody]WSFileToken token) {
            WSResult result = new WSResult();
            if (token == null || !token.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                // Takes the same WSFileToken as up_end, so a client finishes an upload with up_end
                // or discards it with up_abort.
                wefc.UploadAbort(token, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// Download Begin or Resume
        /// </summary>
        /// <param name="fileInfo">file to download</param>
        /// <returns>The result, Data is the DownloadFileRecord</returns>
        [HttpPost]
        [POST("down_begin")]
        public WSDownloadFileBeginResult DownloadBegin([FromBody]WSDownloadFile fileInfo) {
            WSDownloadFileBeginResult result = new WSDownloadFileBeginResult();

            // As with up_begin, only null is refused here; a begin call may start a new download
            // or resume an earlier one.
            if (fileInfo == null) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                wefc.DownloadBegin(fileInfo, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// Download Data(Begin)
        /// </summary>
        /// <param name="chunk">Download Control Record</param>
        /// <returns>Response data</returns>
        [HttpPost]
        [POST("down_file")]
        public WSChunkResult DownloadFile([FromBody]WSChunkInfo chunk) {
            WSChunkResult result = new WSChunkResult();
            if (chunk == null || !chunk.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                // Each call answers one WSChunkInfo request with the chunk data in a
                // WSChunkResult.
                wefc.DownloadFile(chunk, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }       
        }

        /// <summary>
        /// Ends a download identified by its WSFileToken; down_abort routes here as well, so both
        /// requests run the core's DownloadEnd.
        /// </summary>
        [HttpPost]
        [POST("down_end")]
        public WSResult DownloadEnd([FromBody]WSFileToken token) {
            WSResult result = new WSResult();

            if (token == null || !token.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSEventFileCore wefc = new WSEventFileCore();
                wefc.DownloadEnd(token, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// for file downloading, only abort it
        /// </summary>
        /// <returns>result</returns>
        [HttpPost]
        [POST("down_abort")]
        public WSResult DownloadAbort([FromBody]WSFileToken token) {
            // Abort reuses DownloadEnd's validation and core call, so aborting and finishing a
            // download have the same effect.
            return this.DownloadEnd(token);
        }
    }
}
