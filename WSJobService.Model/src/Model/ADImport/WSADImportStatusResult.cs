/*
 * Result returned for a token: the WSResult outcome plus the queue state and the import progress.
 */
namespace WSJobService.Model.ADImport
{
    public class WSADImportStatusResult : WSResult
    {
        public string Token { get; set; }
        public WSADTaskStatus QueueStatus { get; set; }
        public WSADImportStatus Status { get; set; }

        public WSADImportStatusResult()
        {
        }
    }
}
