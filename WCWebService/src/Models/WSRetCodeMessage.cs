/*
 * Holds fixed message strings that go with failure results. They are grouped by area: general
 * request checks, contacts, phone contacts, phone string formats, the file upload API and its job
 * queue. Callers use the constants directly, and nothing here is computed.
 */
using System.Web;
using WCRegModule;

namespace WCWebService.Models
{
    internal static class WSRetCodeMessage
    {
        #region General
        public const string InvalidRequestParameters = "Invalid request parameters. Check IsValidInputParameter() of request model.";
        #endregion General

        #region Contact
        public const string ContactImageNotFound = "Failed to find the contact image.";
        #endregion Contact

        #region Phone Contact
        /// <summary>
        /// Used when the stored row changed after the caller read it, so the caller's row version
        /// no longer matches.
        /// </summary>
        public const string InvalidRowVersion = "Invalid row version. The data is updated by someone else.";
        #endregion Phone Contact

        #region Phone General
        public const string InvalidStringFormat_Advice = "Please check the format on related documents.";
        #endregion Phone General

        #region API File

        public const string File_InvalidToken = "Invalid file token. Failed to find it in the table.";
        public const string File_UploadAborted = "The uploading process was aborted.";
        /// <summary>
        /// Reports calls made out of order: api/file/begin must come before the other file calls
        /// for the same upload.
        /// </summary>
        public const string File_InvalidStatus = "Invalid call sequences. Please call api/file/begin first.";

        #endregion API File

        public const string File_JobQueueNotReady = "The job queue service is not ready.";
        public const string File_JobQueueAddFailed = "Failed to add job into job queue.";

    }
}
