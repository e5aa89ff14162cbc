/*
 * Shared status values: progress stages, and result codes where Failed is 0, Success is 1 and
 * errors are negative.
 */
using System.Security.Cryptography.X509Certificates;


namespace TTDbConfiger
{
    public enum ProgressCode
    {
        Start = 0,
        PrepareConnecting,
        CreateTable,
        Inserting,
        Clearing,
        EndTestConnection,
        /// <summary>
        /// Later stages continue from 20, so BackupConfig is 21 and EndUpdateConfig is 24.
        /// </summary>
        StartApply = 20,
        BackupConfig,
        OpenConfig,
        UpdateConfig,
        EndUpdateConfig,
        End = 255,
    }
    public enum RetCode
    {
        Failed = 0,
        Success = 1,
        Error_FileNotFound = -100,
        Error_InvalidParameters = -101,
        Error_InvalidConnectionString = -102,
        Error_FailedToBackupFile = -103,
    }
}
