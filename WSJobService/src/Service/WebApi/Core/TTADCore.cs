/*
 * Implements the AD endpoints over the TaskV2Set table of the task database. Adding a task decodes
 * and checks the request, then stores a new row with a fresh Guid, the decoded info, an empty
 * WSADImportStatus and queue status InQueue, and returns the row's Token. Querying and updating
 * look a row up by Token and read its stored status back as WSADImportStatus; query also maps the
 * queue status to the web-facing enum. Each call opens and disposes its own database context and
 * reports through the result object it is given.
 */
using System;
using System.Linq;
using WSJobService.Model;
using WSJobService.Model.ADImport;
using log4net;
using System.Collections.Generic;

namespace WSJobService.Service.WebApi.Core
{
    internal sealed class TTADCore
    {
        public enum ADTaskType
        {
            ADServer = 0,
            ADServer_AccountList = 1,
        }

        /// <summary>
        /// Rejects the request when the SHA of the decoded info differs from CheckCode; the check
        /// is skipped if decoding yields null.
        /// </summary>
        public void AddTask(WSADImportTaskRequest request, WSTokenResult result, ADTaskType taskType)
        {
            WSADImportTask info2 = null;
            if (taskType == ADTaskType.ADServer)
            {
                info2 = WSADImportTask.DecodeFrom(request.Info);
            }
            else if (taskType == ADTaskType.ADServer_AccountList)
            {
                info2 = WSADImportTaskV2.DecodeFrom(request.Info);
            }
            else
            {
                throw new ArgumentException("Notsupported ADTaskType. " + taskType.ToString());
            }

            if(info2 != null && !string.Equals(info2.GetSHA(), request.CheckCode))
            {
                result.Failed(WSJobRetCode.Error, "Invalid SHA information.");
                return;
            }

            using (var tmp = new TTTaskDbContext())
            {
                Guid taskGuid = Guid.NewGuid();
                // The Guid was just generated, so this lookup finds no row in practice and a new
                // TTTaskV2 is added.
                var task = tmp.TaskV2Set.SingleOrDefault(obj => obj.Guid.Equals(taskGuid));
                if (task == null)
                {
                    task = new TTTaskV2();
                    task.Guid = taskGuid;
                    tmp.TaskV2Set.Add(task);
                }

                task.SetGuid(taskGuid);
                if (taskType == ADTaskType.ADServer)
                {
                    task.TaskType = TTTaskV2ClassType.ADImport;
                    task.SetTaskInfo(info2);
                }
                else if (taskType == ADTaskType.ADServer_AccountList)
                {
                    task.TaskType = TTTaskV2ClassType.ADImport_WithAccountList;
                    // The cast depends on info2 having come from WSADImportTaskV2.DecodeFrom
                    // earlier for the same task type.
                    task.SetTaskInfo((WSADImportTaskV2)info2);
                }
                else
                {
                    throw new ArgumentException("Notsupported ADTaskType. " + taskType.ToString());
                }

                task.SetTaskStatus(new WSADImportStatus());
                task.Status = TTTaskInQueueStatus.InQueue;
                tmp.SaveChanges();

                // Token is read from the entity after SaveChanges and handed back for later query
                // and update calls.
                result.Token = task.Token;
                result.Done("");
            }
        }

        public void QueryResult(WSToken request, WSADImportStatusResult result)
        {
            using (var db = new TTTaskDbContext())
            {
                // SingleOrDefault throws if two rows share the token; the controller turns that
                // into a failed result.
                var task = db.TaskV2Set.SingleOrDefault(obj => obj.Token.Equals(request.Token));
                if(task == null)
                {
                    result.Failed(WSJobRetCode.Error, "No info found.");
                    result.QueueStatus = WSADTaskStatus.NotFound;

                    return;
                }

                var taskStatus = task.GetTaskStatus<WSADImportStatus>();
                if(taskStatus == null)
                {
                    result.Failed(WSJobRetCode.Error, "Failed to turn status back.");

                    return;
                }

                // Done and Failed alias Finished and Error, so the four keys cover every named
                // queue state; any other stored number reports Error.
                if (_statusMap.ContainsKey(task.Status))
                {
                    result.QueueStatus = _statusMap[task.Status];
                }
                else
                {
                    result.QueueStatus = WSADTaskStatus.Error;
                    result.Failed(WSJobRetCode.Error, "The queue status is not mapped.");

                    return;
                }

                result.Status = taskStatus;
                
                result.Done("");
            }
        }

        public void UpdateStatus(WSADImportUpdateStatusRequest request, WSResult result)
        {
            using (var db = new TTTaskDbContext())
            {
                var task = db.TaskV2Set.SingleOrDefault(obj => obj.Token.Equals(request.Token));
                if (task == null)
                {
                    result.Failed(WSJobRetCode.Error, "No info found.");

                    return;
                }

                var taskStatus = task.GetTaskStatus<WSADImportStatus>();
                if (taskStatus == null)
                {
                    result.Failed(WSJobRetCode.Error, "Failed to turn status back.");

                    return;
                }

                // The old status is read only to confirm the row holds a readable
                // WSADImportStatus; request.Status then replaces it whole.
                task.SetTaskStatus(request.Status);
                db.SaveChanges();
                result.Done("");
            }
        }

        private static readonly Dictionary<TTTaskInQueueStatus, WSADTaskStatus> _statusMap = new Dictionary<TTTaskInQueueStatus, WSADTaskStatus>
        {
            { TTTaskInQueueStatus.InQueue, WSADTaskStatus.InQueue },
            { TTTaskInQueueStatus.Processing, WSADTaskStatus.Processing },
            { TTTaskInQueueStatus.Finished, WSADTaskStatus.Finished },
            { TTTaskInQueueStatus.Error, WSADTaskStatus.Error }
        };
    }
}
