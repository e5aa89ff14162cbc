/*
 * Holds the settings and progress of one import task: its token, the database connection string,
 * the file path, the account, an abort flag, a status and the file's chunk details.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Spatial;
using System.ComponentModel.DataAnnotations.Schema;

namespace TTTaskStore.ApiModel
{
    public class TAWcxfImportTaskInfo
    {
        /// <summary>
        /// Every new task starts in Prepare with its own empty FileInfo, so FileInfo is not null
        /// until a caller sets it.
        /// </summary>
        public TAWcxfImportTaskInfo()
        {
            this.FileInfo = new TAWCXFFileInfo();
            this.Status = TATaskStatus.Prepare;
        }
        public string Token { get; set; }
        public string MainDBConnectionString { set; get; }
        public string WCXFFilePath { set; get; }
        public Guid AccountGuid { set; get; }

        public bool Aborted { set; get; }
        public TATaskStatus Status { set; get; }
        public TAWCXFFileInfo FileInfo { set; get; }
    }
}
