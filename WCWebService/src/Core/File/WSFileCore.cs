/*
 * Runs a chunked wcxf upload as a series of calls tied together by one random token. Begin checks
 * that the account has CategoryManage permission on its root category, creates an empty temp file
 * at the declared size, caches the import task info in the file-job session and records the task
 * in the task store. Upload writes each chunk at its offset in that file. Commit queues the job
 * and marks the stored task Pending, while Abort deletes the file and drops the token. Upload,
 * Commit and Abort read only the session entry, so they fail with InvalidFileTokenError for any
 * token whose entry is not cached. QueryStatus reads the task store instead, and can also report
 * the job queue's status.
 */
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Reflection;
using System.Net.Http;
using TTTaskStore;

using WSModel = WCWebService.Models;
using TTModel = TTTaskStore.Models;
using ApiModel = TTTaskStore.ApiModel;
using RepoModel = WCDatabase.Repository;

namespace WCWebService.Core.File
{
    /// <summary>
    /// The core funcitons for Web API.
    /// </summary>
    internal class WSFileCore
    {
        #region Private members

        /// <summary>
        /// One logger, named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Calling APIs

        /// <summary>
        /// The token is a new GUID in "N" format, which is 32 hex digits with no hyphens. Its
        /// expiry is set to three days after the current UTC time. The same string names the temp
        /// folder and keys both the session entry and the task-store record.
        /// </summary>
        WSModel.FileUpload.WSFileToken PrepareFileToken()
        {
            string strToken = Guid.NewGuid().ToString("N");
            return new WSModel.FileUpload.WSFileToken()
            {
                Token = strToken,
                ExpireTimeUTC = new WSModel.Base.WSDateTime(DateTime.UtcNow.AddDays(3)),
            };
        }

        /// <summary>
        /// Begin to upload WCXF file.
        /// </summary>
        public void Begin(Guid accountGuid,
            WSModel.FileUpload.WSFileInfo fileInfo,
            WSModel.FileUpload.WSFileTokenResult result)
        {
            #region Check paramters

            // A null request, or one rejected by IsValidInputParameter, stops here before any
            // database, file or session work.
            if (fileInfo == null || !fileInfo.IsValidInputParameter())
            {
                result.Failed(WSModel.WSRetCode.InvalidWSRequestParameters,
                    "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return;
            }

            #endregion

            Guid categoryGuid = Guid.Empty;

            //Check the permission to his root category.
            using (var ctx = new WCDatabase.Models.WCCDbContext())
            {
                RepoModel.AccountRepository accountRepo = new RepoModel.AccountRepository(ctx);
                WCDatabase.Models.Account account = accountRepo.GetAccountByGuid(accountGuid);
                // Relies on GetAccountByGuid returning an account for the guid. An account whose
                // MyRootCategoryGuid is null cannot start an upload.
                if (account.MyRootCategoryGuid == null)
                {
                    result.Failed(WSModel.WSRetCode.AccountHasNoRootCategory,
                        "The account has no my root guid. Please inform the MIS for help.");
                    return;
                }
                categoryGuid = account.MyRootCategoryGuid.Value;
                RepoModel.PermissionRepository perRepo = new RepoModel.PermissionRepository(ctx);
                // Only RetCode.OK counts as permission. Any other code from the check rejects the
                // request.
                RepoModel.RetCode retCode = perRepo.CheckIfAccountHasPermission(accountGuid,
                    categoryGuid, WCDatabase.Models.WCCPermissionType.CategoryManage);
                if (retCode != RepoModel.RetCode.OK)
                {
                    result.Failed(WSModel.WSRetCode.MyRootCategoryPermissionError,
                        "The account has no CategoryManage permission to his root category.");
                    return;
                }
            }
            //Prepare token for later use.
            var fileToken = PrepareFileToken();
            string strToken = fileToken.Token;

            #region Create empty file

            // The folder argument passed to GetTempFilePath is WCC combined with the token, so two
            // uploads with the same file name get different folders.
            WCUtilSDK.Helpers.FileHelper fileHelper = new WCUtilSDK.Helpers.FileHelper();
            //Specify the extension as "wcxf".
            string strTempPath = fileHelper.GetTempFilePath(Path.Combine("WCC", strToken),
                fileInfo.FileName, "wcxf");
            string errMsg;
            // The file is created at the full declared FileSize up front because Upload writes
            // each chunk at an offset computed from its index rather than appending. If creation
            // fails, CreateFile's error text is returned to the client unchanged.
            bool bRet = fileHelper.CreateFile(strTempPath, fileInfo.FileSize, out errMsg);
            if (!bRet)
            {
                result.Failed(WSModel.WSRetCode.WebAPIInternalError, errMsg);
                return;
            }
            log.Debug($"Create empty file. {strTempPath}");

            #endregion

            #region Add file task job

            ApiModel.TAWcxfImportTaskInfo wcxfTask = new ApiModel.TAWcxfImportTaskInfo();
            wcxfTask.AccountGuid = accountGuid;
            wcxfTask.WCXFFilePath = strTempPath;
            wcxfTask.Token = strToken;
            wcxfTask.FileInfo = WSModel.FileUpload.WSFileInfoExt.ToWcxfFileInfo(fileInfo);

            // Replaces the |DataDirectory| placeholder in the WCCDbContext connection string with
            // the app domain's DataDirectory value plus a slash. The string stored with the task
            // therefore names a concrete path rather than the placeholder.
            string strConnectionString = ConfigurationManager.ConnectionStrings["WCCDbContext"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            wcxfTask.MainDBConnectionString = strConnectionString;

            //Cache the task info in the session.
            Sessions.FileJobSession session = new Sessions.FileJobSession();
            // Upload, Commit and Abort find the task only through this session entry, keyed by the
            // token.
            session.SetFileJobInfo<ApiModel.TAWcxfImportTaskInfo>(strToken, wcxfTask);

            WSJobClient.WSJobClient jobClient = new WSJobClient.WSJobClient();
            // Begin is refused if the job queue service does not answer Alive or its status cannot
            // be read. The status read here goes back to the client in ServiceStatus.
            if (!jobClient.Alive())
            {
                result.Failed(WSModel.WSRetCode.JobQueueServiceNotReady,
                    "The job queue service is not ready.");
                return;
            }
            var queueStatus = jobClient.QueryJobQueueStatus();
            if (queueStatus == null)
            {
                result.Failed(WSModel.WSRetCode.QueryJobQueueStatusFailed,
                    "Failed to get the status of job queue.");
                return;
            }
            result.ServiceStatus = WSModel.FileUpload.WSFileStatusExt.ToWSQueueserviceStatus(queueStatus);

            using (TTModel.TTTaskDbContext taskContext = new TTModel.TTTaskDbContext())
            {
                using (TTTaskInfoCoordinator tcor = new TTTaskInfoCoordinator(taskContext))
                {
                    // Records the task in the task store under the same token. This record is what
                    // QueryStatus looks up later.
                    tcor.AddWCXFTask(strToken, wcxfTask);
                }
            }

            #endregion
            // The token reaches the client only after every step above has succeeded.
            result.Token = fileToken;
            result.Done("Success");
        }

        /// <summary>
        /// Returns the cached task info for a token. Callers check IsCachedToken before calling
        /// this.
        /// </summary>
        private ApiModel.TAWcxfImportTaskInfo _GetJobInfo(Sessions.FileJobSession session, string token)
        {
            return session.GetFileJobInfo<ApiModel.TAWcxfImportTaskInfo>(token);
        }

        /// <summary>
        /// Writes one chunk of a started upload into the preallocated file. The cached task must be
        /// in Uploading status. An Aborted task gets its own error code, and any other status is
        /// reported as Begin not having been called.
        /// </summary>
        public void Upload(WSModel.FileUpload.WSChunk chunk,
            WSModel.Base.WSResult result)
        {
            Sessions.FileJobSession session = new Sessions.FileJobSession();
            string strToken = chunk.Token.Token;

            #region Check file token

            if (!session.IsCachedToken(strToken))
            {
                result.Failed(WSModel.WSRetCode.InvalidFileTokenError,
                    "Invalid file token. Failed to find it in the table.");
                return;
            }

            #endregion

            WCUtilSDK.Helpers.FileHelper fileHelper = new WCUtilSDK.Helpers.FileHelper();
            var taskInfo = _GetJobInfo(session, strToken);
            if (taskInfo.Status == ApiModel.TATaskStatus.Aborted)
            {
                result.Failed(WSModel.WSRetCode.UploadingProcessWasAborted,
                    $"The uploading process was aborted.");
                return;
            }
            if (taskInfo.Status != ApiModel.TATaskStatus.Uploading)
            {
                result.Failed(WSModel.WSRetCode.InvalidCallingSequence,
                    "Invalid call sequences. Please call api/file/begin first.");
                return;
            }

            #region Decompress chunk data

            byte[] chunkBytes = chunk.Bytes;
            bool bRet;
            // Chunks of a WCC_GZIP upload are decompressed before writing, so the size check below
            // applies to the decompressed bytes, not to the bytes received.
            if (taskInfo.FileInfo.FileType == ApiModel.TAChunkType.WCC_GZIP)
            {
                bRet = fileHelper.GZipDecompress(chunk.Bytes, ref chunkBytes);
                if (!bRet)
                {
                    result.Failed(WSModel.WSRetCode.WebAPIInternalError,
                        "Failed to decompress gzip file.");
                    return;
                }
            }

            #endregion

            #region Write data to file

            string filePath = taskInfo.WCXFFilePath;
            // The chunk's offset comes from GetPosition on the FileInfo recorded at Begin, applied
            // to the chunk index. The client's own chunk data does not set it.
            long position = taskInfo.FileInfo.GetPosition(chunk.Index);
            long chunkSize = taskInfo.FileInfo.ChunkSize;
            // A chunk may be shorter than ChunkSize but not longer. For example, with a ChunkSize
            // of 1048576, a 300000-byte last chunk passes, while a 1048577-byte chunk is rejected
            // before anything is written.
            long chunkLength = chunkBytes.LongLength;
            //check if it's out of range.
            if (chunkLength > chunkSize)
            {
                result.Failed(WSModel.WSRetCode.InvalidChunkSize,
                    "Invalid chunk size. It doesn't match the ChunkSize of `begin` request.");
                return;
            }
            string errMsg;
            // WriteFile receives both the offset and ChunkSize. Its error text is appended to the
            // failure message.
            bRet = fileHelper.WriteFile(filePath, position, chunkSize, chunkBytes, out errMsg);
            if (!bRet)
            {
                result.Failed(WSModel.WSRetCode.WebAPIInternalError,
                    $"Failed to write chunk into file. {errMsg}");
                return;
            }

            #endregion

            result.Done("Success");
        }

        /// <summary>
        /// Hands a finished upload to the job queue and marks the stored task Pending. Unlike
        /// Upload, it does not require Uploading status: only an Aborted task is refused.
        /// </summary>
        public void Commit(WSModel.FileUpload.WSFileToken token, WSModel.Base.WSResult result)
        {
            Sessions.FileJobSession session = new Sessions.FileJobSession();
            string strToken = token.Token;
            if (!session.IsCachedToken(strToken))
            {
                result.Failed(WSModel.WSRetCode.InvalidFileTokenError,
                    $"Invalid file token. Failed to find it in the table.");
                return;
            }
            var taskInfo = _GetJobInfo(session, strToken);
            if (taskInfo.Status == ApiModel.TATaskStatus.Aborted)
            {
                result.Failed(WSModel.WSRetCode.UploadingProcessWasAborted,
                    $"The uploading process was aborted.");
                return;
            }

            #region Add job into queue

            // The queue add comes before the status update, so the task store shows Pending only
            // after the queue has accepted the job. A failed add leaves the stored status
            // unchanged.
            WSJobClient.WSJobClient jobClient = new WSJobClient.WSJobClient();
            if (!jobClient.Alive())
            {
                result.Failed(WSModel.WSRetCode.JobQueueServiceNotReady,
                    "The job queue service is not ready.");
                return;
            }
            // The job request is built from the task info cached at Begin, not from anything sent
            // with the commit call.
            var jobRequest = WSModel.FileUpload.WSFileInfoExt.ToWSJobInfoRequest(taskInfo);
            var addResult = jobClient.AddTaskInQueue(jobRequest);
            if (!addResult.Success)
            {
                result.Failed(WSModel.WSRetCode.AddJobIntoQueueFailed,
                    "Failed to add job into job queue.");
                return;
            }

            #endregion

            #region Update status

            //Update task info status;
            using (TTModel.TTTaskDbContext taskContext = new TTModel.TTTaskDbContext())
            {
                using (TTTaskInfoCoordinator tcor = new TTTaskInfoCoordinator(taskContext))
                {
                    tcor.UpdateWCXFTaskStatus(strToken, TTModel.TTTaskStatus.Pending);
                }
            }

            #endregion

            result.Done("Success");
        }

        /// <summary>
        /// Cancels an upload unless the cached task already has Done status. It marks the entry
        /// Aborted, deletes the temp file, removes the task-store record and then clears the token.
        /// </summary>
        public void Abort(WSModel.FileUpload.WSFileToken token, WSModel.Base.WSResult result)
        {
            Sessions.FileJobSession session = new Sessions.FileJobSession();
            string strToken = token.Token;
            if (!session.IsCachedToken(strToken))
            {
                result.Failed(WSModel.WSRetCode.InvalidFileTokenError,
                    $"Invalid file token. Failed to find it in the table.");
                return;
            }
            var taskInfo = _GetJobInfo(session, strToken);
            if (taskInfo.Status == ApiModel.TATaskStatus.Done)
            {
                result.Failed(WSModel.WSRetCode.InvalidCallingSequence,
                    $"The task had been commited.");
                return;
            }

            #region Update status

            // Writing Aborted back to the session before the cleanup means Upload and Commit
            // refuse this token with UploadingProcessWasAborted while the entry is still cached.
            taskInfo.Status = ApiModel.TATaskStatus.Aborted;
            session.SetFileJobInfo<ApiModel.TAWcxfImportTaskInfo>(strToken, taskInfo);

            WCUtilSDK.Helpers.FileHelper fileHelper = new WCUtilSDK.Helpers.FileHelper();
            fileHelper.DeleteFile(taskInfo.WCXFFilePath);

            //Update task info status;
            using (TTModel.TTTaskDbContext taskContext = new TTModel.TTTaskDbContext())
            {
                using (TTTaskInfoCoordinator tcor = new TTTaskInfoCoordinator(taskContext))
                {
                    tcor.RemoveWCXFTask(strToken);
                }
            }

            session.ClearToken(strToken);

            #endregion

            result.Done("Success");
        }

        /// <summary>
        /// Reports on an upload from the task store rather than the session, so the token only
        /// needs to exist there. type is a flag set. WSFileQueryQueue adds the job queue status,
        /// WSFileQueryGeneral adds the import summary and WSFileQueryReport adds the per-record
        /// report. Status and execution result are filled whenever the token is known.
        /// </summary>
        public void QueryStatus(WSModel.FileUpload.WSFileQueryType type, 
            WSModel.FileUpload.WSFileToken token,
            WSModel.FileUpload.WSFileResult result)
        {
            string strToken = token.Token;

            #region Query queue status

            if (type.HasFlag(WSModel.FileUpload.WSFileQueryType.WSFileQueryQueue))
            {
                WSJobClient.WSJobClient jobClient = new WSJobClient.WSJobClient();
                // With the queue flag set, an unreachable queue service fails the whole query. A
                // null queue status only leaves QueueStatus unset.
                if (!jobClient.Alive())
                {
                    result.Failed(WSModel.WSRetCode.JobQueueServiceNotReady,
                        "The job queue service is not ready.");
                    return;
                }
                var queueStatus = jobClient.QueryJobQueueStatus();
                if (queueStatus != null)
                {
                    result.QueueStatus = WSModel.FileUpload.WSFileStatusExt.ToWSQueueserviceStatus(queueStatus);
                }
            }

            #endregion

            #region Query Status

            using (TTModel.TTTaskDbContext taskContext = new TTModel.TTTaskDbContext())
            {
                using (TTTaskInfoCoordinator tcor = new TTTaskInfoCoordinator(taskContext))
                {
                    // An unknown token fails the call, even if QueueStatus was already filled
                    // above.
                    bool bExist = tcor.IsTaskExist(strToken);
                    if (!bExist)
                    {
                        result.Failed(WSModel.WSRetCode.InvalidFileTokenError,
                            "Failed to get the task by token.");
                        return;
                    }
                    var fileStatus = tcor.QueryTaskStatus(strToken);
                    result.QueryType = type;
                    //Task status
                    result.Status = WSModel.FileUpload.WSFileStatusExt.ToWSFileStatus(fileStatus);
                    //Execution result
                    var retCode = tcor.GetExecuteResult(strToken);
                    result.ExecuteResult = WSModel.FileUpload.WSFileReportExt.ToWsFileExecuteResult(retCode);

                    if (type.HasFlag(WSModel.FileUpload.WSFileQueryType.WSFileQueryGeneral))
                    {
                        //Import report
                        TTModel.TTTaskSummary sum = null;
                        // A missing summary or report leaves the matching result field unset
                        // rather than failing the query.
                        tcor.GetWCXFSummary(strToken, out sum);
                        if (sum != null)
                        {
                            result.Info = WSModel.FileUpload.WSFileReportExt.ToWSFileReportInfo(sum);
                        }
                    }
                    if (type.HasFlag(WSModel.FileUpload.WSFileQueryType.WSFileQueryReport))
                    {
                        //Detail report
                        List<TTModel.TTTaskReport> detail;
                        tcor.GetAllWCXFRecordReport(strToken, out detail);
                        if (detail != null)
                        {
                            result.Detail = WSModel.FileUpload.WSFileReportExt.ToWSFileReportDetail(detail);
                        }
                    }
                }
            }

            result.Done("Success");

            #endregion
        }

        #endregion
    }
}
