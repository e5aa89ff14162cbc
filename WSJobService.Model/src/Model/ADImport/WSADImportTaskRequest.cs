/*
 * Request body carrying two strings, Info and CheckCode, with no validation of its own.
 */
namespace WSJobService.Model.ADImport
{
    public class WSADImportTaskRequest
    {
        public string Info { get; set; }
        public string CheckCode { get; set; }

        public WSADImportTaskRequest()
        {
        }
    }
}
