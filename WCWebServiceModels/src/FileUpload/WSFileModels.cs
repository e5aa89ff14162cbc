/*
 * Data shapes for moving files through the web service in chunks, in both directions. For an
 * upload, WSFileInfo announces the file and a WSFileTokenResult returns the token. Each WSChunk
 * carries that token, a chunk index and the bytes. WSFileResult reports the task status and queue
 * figures. For a download, WSDownloadFile names the file, WSDownloadFileBeginResult gives the
 * token, chunk count and size, and WSChunkInfo asks for one chunk, which WSChunkResult returns.
 * Request types implement IWSParameterCheck, whose IsValidInputParameter only checks shape:
 * non-blank strings, positive sizes and non-negative indexes.
 */
using System;

namespace WCWebService.Models.FileUpload
{
    using WCWebService.Models.Base;

    /// <summary>
    /// What a status query adds to the plain task status.
    /// </summary>
    [Flags]
    public enum WSFileQueryType
    {
        /// <summary>
        /// Status is 0, so as a flag it adds nothing, and HasFlag(WSFileQueryStatus) is true for
        /// every value. The other values are single bits that combine; for example, Queue | Report
        /// is 5.
        /// </summary>
        WSFileQueryStatus = 0,
        WSFileQueryQueue = 1,
        WSFileQueryGeneral = 2,
        WSFileQueryReport = 4,
    }

    public enum WSFileStatus
    {
        PendingUpload = 0,
        UploadComplete = 1,
        Queued = 2,
        Done = 3,
        DoneWithError = 4,
        Failed = 5,
    }

    public enum WSFileType
    {
        Vcf = 0,
        Wcxf = 1,
    }

    /// <summary>
    /// How chunk bytes travel: as they are, or gzip-compressed.
    /// </summary>
    public enum WSFileProcessType
    {
        None = 0,
        GZip = 1,
    }

    public class WSFileToken : IWSParameterCheck
    {
        public string Token { get; set; }
        public WSDateTime ExpireTimeUTC { get; set; }

        public bool IsValidInputParameter()
        {
            // A token of only whitespace counts as missing. ExpireTimeUTC is not looked at here.
            return !string.IsNullOrWhiteSpace(Token);
        }
    }

    public class WSWCXFInfo
    {
        public long CardCounts { get; set; }
        public bool ByWCXFCategory { get; set; }
    }

    /// <summary>
    /// A file to import, announced before its chunks.
    /// </summary>
    public class WSFileInfo : IWSParameterCheck
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public long ChunkSize { get; set; }
        public long ChunkTotal { get; set; }
        public WSFileType FileType { get; set; }
        public WSWCXFInfo WCXFInfo { get; set; }

        public bool IsValidInputParameter()
        {
            // Each value is checked on its own: ChunkTotal is not compared with FileSize /
            // ChunkSize. WCXFInfo is required whatever FileType is, so a Vcf upload must still
            // send one.
            return !string.IsNullOrWhiteSpace(FileName) && FileSize > 0 && ChunkSize > 0 && ChunkTotal > 0 && WCXFInfo != null;
        }
    }

    public class WSChunk : IWSParameterCheck
    {
        public WSFileToken Token { get; set; }
        public long Index { get; set; }
        public byte[] Bytes { get; set; }

        public bool IsValidInputParameter()
        {
            // The token's own check is applied too, so a token holding only whitespace fails. An
            // empty Bytes array fails, so a chunk cannot be zero-length. Index 0 passes, and the
            // index has no upper bound here.
            return Token != null && Token.IsValidInputParameter() && Index >= 0 && Bytes != null && Bytes.Length > 0;
        }
    }

    public class WSChunkInfo : IWSParameterCheck
    {
        public WSFileToken Token { get; set; }
        public long Index { get; set; }

        public bool IsValidInputParameter()
        {
            // This is the WSChunk check without the bytes. It names a chunk by token and index
            // alone.
            return Token != null && Token.IsValidInputParameter() && Index >= 0;
        }
    }

    public class WSQueueServiceStatus
    {
        public int JobInQueue { get; set; }
        public long AllFileSize { get; set; }
        public long AllWCXFRecord { get; set; }
    }

    public class WSFileTokenResult : WSResult
    {
        public WSFileToken Token { get; set; }
        public WSQueueServiceStatus ServiceStatus { get; set; }
    }

    public class WSFileReportInfo
    {
        public long Failed { get; set; }
        public long Done { get; set; }
        public long Total { get; set; }
    }

    public class WSFileReportDetail
    {
    }

    public class WSFileExecuteResult
    {
        public string ErrorMessage { get; set; }
        public int ExitCode { get; set; }
        public bool Success { get; set; }
    }

    public class WSFileResult : WSResult
    {
        public WSFileQueryType QueryType { get; set; }
        public WSFileStatus Status { get; set; }
        public WSQueueServiceStatus QueueStatus { get; set; }
        public WSFileExecuteResult ExecuteResult { get; set; }
        public WSFileReportInfo Info { get; set; }
        public WSFileReportDetail Detail { get; set; }
    }

    /// <summary>
    /// An event file to upload in chunks.
    /// </summary>
    public class WSFile
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public long ChunkSize { get; set; }
        public WSFileProcessType ProcessType { get; set; }
    }

    public class WSBaseFileTokenResult : WSResult
    {
        public WSFileToken Token { get; set; }
    }

    public class WSFileUploadEndResult : WSResult
    {
        public string UploadedFilePath { get; set; }
    }

    public class WSDownloadFile : IWSParameterCheck
    {
        public string FilePath { get; set; }
        public long ChunkSize { get; set; }
        public WSFileProcessType ProcessType { get; set; }

        public bool IsValidInputParameter()
        {
            // ProcessType is not checked. Left unset it is None (0), so the bytes travel as they
            // are.
            return !string.IsNullOrWhiteSpace(FilePath) && ChunkSize > 0;
        }
    }

    public class WSDownloadFileBeginResult : WSResult
    {
        public WSFileToken Token { get; set; }
        public long ChunkTotal { get; set; }
        public long FileSize { get; set; }
    }

    public class WSChunkResult : WSResult
    {
        public WSChunk Chunk { get; set; }
    }
}
