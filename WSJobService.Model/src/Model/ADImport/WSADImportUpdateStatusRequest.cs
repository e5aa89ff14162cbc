/*
 * Request body pairing a Token with a WSADImportStatus progress value, which holds Current, Total
 * and StatusCode.
 */
namespace WSJobService.Model.ADImport
{
    public class WSADImportUpdateStatusRequest
    {
        public string Token { get; set; }
        public WSADImportStatus Status { get; set; }

        public WSADImportUpdateStatusRequest()
        {
        }
    }
}
