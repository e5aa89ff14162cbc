/*
 * Converts file-upload and import-task models between the web service, the task store and the job
 * service. WSFileInfoExt turns an uploaded file's description into a task-store file info, and
 * turns a stored import task into a job-service job request. WSFileReportExt and WSFileStatusExt
 * map task summaries, execution results, task states and queue status back into web-service
 * shapes. ToWSJobInfoRequest builds on ToWSJobInfo, which copies the token, account, connection
 * string and file path, and then the size and record data from the task's FileInfo.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TTTaskStore.ApiModel;
using WCWebService.Models.FileUpload;

namespace WCWebService.Models.FileUpload
{
    internal static class WSFileInfoExt
    {
        public static TAWCXFFileInfo ToWcxfFileInfo(this WSFileInfo src)
        {
            var dest = new TAWCXFFileInfo();
            dest.ChunkCount = src.ChunkTotal;
            dest.ChunkSize = src.ChunkSize;
            dest.FileSize = src.FileSize;
            // src.WCXFInfo is read directly here, so it must be non-null whatever the file type
            // is.
            dest.WCXFRecordCount = src.WCXFInfo.CardCounts;
            dest.ByWCXFCategory = src.WCXFInfo.ByWCXFCategory;

            // convert the src.FileType
            ToTAChunkType(src, dest);
            return dest;
        }

        private static void ToTAChunkType(WSFileInfo src, TAWCXFFileInfo dest)
        {
            // Only Vcf and Wcxf are mapped; any other file type leaves dest.FileType at its
            // initial value.
            switch (src.FileType)
            {
                case WSFileType.Vcf:
                    dest.FileType = TAChunkType.Vcf;
                    break;
                case WSFileType.Wcxf:
                    dest.FileType = TAChunkType.Wcxf;
                    break;
                default:
                    break;
            }
        }

        public static WSJobService.Model.WSJobInfo ToWSJobInfo(this TAWcxfImportTaskInfo src)
        {
            var dest = new WSJobService.Model.WSJobInfo();
            dest.Token = src.Token;
            dest.AccountGuid = src.AccountGuid;
            dest.MainDBConnectionString = src.MainDBConnectionString;
            dest.WCXFFilePath = src.WCXFFilePath;

            // Only FileSize, ByWCXFCategory and WCXFRecordCount are carried over from FileInfo;
            // the chunk count, chunk size and file type do not reach the job.
            ConfigureWSJobInfo(src.FileInfo, dest);
            return dest;
        }

        private static void ConfigureWSJobInfo(TAWCXFFileInfo src, WSJobService.Model.WSJobInfo dest)
        {
            dest.FileSize = src.FileSize;
            dest.ByWCXFCategory = src.ByWCXFCategory;
            dest.WCXFRecordCount = src.WCXFRecordCount;
        }

        public static WSJobService.Model.WSJobInfoRequest ToWSJobInfoRequest(this TAWcxfImportTaskInfo src)
        {
            // The token is sent twice: wrapped in WSToken on the request, and inside JobInfo as
            // ToWSJobInfo copies it.
            return new WSJobService.Model.WSJobInfoRequest 
            { 
                Token = new WSJobService.Model.WSToken(src.Token), 
                JobInfo = src.ToWSJobInfo()
            };
        }
    }
}

namespace WCWebService.Models.FileUpload
{
    internal static class WSFileReportExt
    {
        public static WSFileReportInfo ToWSFileReportInfo(this TTTaskStore.Models.TTTaskSummary src)
        {
            // The task store's SuccessCount is reported as Done and AllCount as Total.
            return new WSFileReportInfo
            {
                Failed = src.FailedCount,
                Done = src.SuccessCount,
                Total = src.AllCount,
            };
        }


        public static WSFileReportDetail ToWSFileReportDetail(this List<TTTaskStore.Models.TTTaskReport> src)
        {
            return null;
        }

        public static WSFileExecuteResult ToWsFileExecuteResult(this TTTaskStore.Models.TTTaskExecuteResult src)
        {
            // A missing execution result gives a null result instead of an exception.
            if (src == null) return null; 
            return new WSFileExecuteResult 
            {
                ErrorMessage = src.ErrorMessage, 
                ExitCode = src.ExitCode, 
                Success = src.Success
            };
        }

    }
}




namespace WCWebService.Models.FileUpload
{
    internal static class WSFileStatusExt
    {
        public static WSFileStatus ToWSFileStatus(this TTTaskStore.Models.TTTaskStatus src)
        {
            // The status names differ between the layers: WaitToAssignWork is reported as
            // UploadComplete, Assigned as Queued, and WaitToJoinQueue as PendingUpload. Any status
            // not listed throws ArgumentOutOfRangeException.
            switch(src)
            {
                case TTTaskStore.Models.TTTaskStatus.WaitToAssignWork: return WSFileStatus.UploadComplete;
                case TTTaskStore.Models.TTTaskStatus.Assigned: return WSFileStatus.Queued;  
                case TTTaskStore.Models.TTTaskStatus.Done: return WSFileStatus.Done;
                case TTTaskStore.Models.TTTaskStatus.DoneWithError: return WSFileStatus.DoneWithError;
                case TTTaskStore.Models.TTTaskStatus.Failed: return WSFileStatus.Failed;
                case TTTaskStore.Models.TTTaskStatus.WaitToJoinQueue: return WSFileStatus.PendingUpload;
                default: throw new ArgumentOutOfRangeException("Invalid task status.");
            }
        }

        public static WSQueueServiceStatus ToWSQueueserviceStatus(this WSJobService.Model.WSQueueStatusResult src)
        {
            // InQueueTask becomes JobInQueue, and AllRecordCount becomes AllWCXFRecord.
            return new WSQueueServiceStatus 
            {
                JobInQueue = src.InQueueTask, 
                AllFileSize = src.AllFileSize, 
                AllWCXFRecord = src.AllRecordCount
            };
        }
            
    }
}
