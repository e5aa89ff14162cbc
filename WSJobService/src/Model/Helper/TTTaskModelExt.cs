/*
 * Converts a WSJobInfo into a queued TTTask and reads it back. The whole job info is stored as a
 * keyed value, and its size and record count are copied into a TTTaskInfo.
 */
using System.Web;

namespace WSJobService.Model.Helper
{
    internal static class TTTaskModelExt
    {
        const string kKey_WSJobInfo = "kKey_WSJobInfo";

        public static TTTask ToTTTask(this WSJobInfo src, TTTaskInQueueStatus status)
        {
            TTTask task = new TTTask();
            {
                task.Token = src.Token;

                task.Status = status;

                // GetJobInfo reads back through this same constant key.
                task.SetKeyValue(kKey_WSJobInfo, src);

                TTTaskInfo info = new TTTaskInfo();
                task.TaskInfo = info;
                {
                    info.FileSize = src.FileSize;
                    // The record count comes from WCXFRecordCount, and the queue helper later sums
                    // it.
                    info.RecordCount = src.WCXFRecordCount;
                }
            }

            return task;
        }

        public static WSJobInfo GetJobInfo(this TTTask src)
        {
            WSJobInfo jobInfo = src.GetKeyValue<WSJobInfo>(kKey_WSJobInfo);
            return jobInfo;
        }
    }
}
