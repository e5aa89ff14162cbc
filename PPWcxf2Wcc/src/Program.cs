/*
 * Console entry point that takes a serialized job description as its first argument, validates it,
 * opens the file it names and hands that file to a database import, then exits with an integer
 * code from ProcessReturnCode. Logging is configured from log.config beside the executable before
 * anything else runs. Main calls CheckConnectionInformation first, and the import runs only when
 * the check returns zero; otherwise the check's own code becomes the exit code.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Config;
using System.IO;

namespace PPWcxf2Wcc
{
    class Program
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        static int Main(string[] args)
        {      
            string logConfigFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.config");

            FileInfo logConfigFileInfo = new FileInfo(logConfigFullPath);
            log4net.Config.XmlConfigurator.Configure(logConfigFileInfo);
            

            // Stays -1 if there are no arguments, if deserialization yields null, or if OpenFile
            // returns false.
            int returnCode = ProcessReturnCode.DEF_Error_Unknow;


            if (args.Length > 0)
            {
                string serializedParameters = (string)args.GetValue(0);
                WSJobService.Model.WSJobInfo ji = WSJobService.Model.WSJobInfo.DeserializedFrom(serializedParameters);
                // Logs only whether a token is present, never its value.
                log.Info("tokenID: " + (ji != null && !string.IsNullOrEmpty(ji.Token) ? "(provided)" : "(missing)"));

                if (ji != null)
                {
                    log.Info("檢查參數正確性:");
                    // Zero is the check's pass signal and is distinct from DEF_Success (1), which
                    // is only set after a completed import.
                    int check_result = CheckConnectionInformation(ji);
                    if (check_result == 0)
                    {

                        log.Info("OK!");

                        TTWCXF_C1.Models.TTWCXFCore_C1 cxfCore = new TTWCXF_C1.Models.TTWCXFCore_C1();

                        if (cxfCore != null && cxfCore.OpenFile(ji.WCXFFilePath))
                        {
                            // Maps the import result to an exit code: Error gives -7,
                            // UpdateSummary_Fail gives -8, and any other result gives 1.
                            var retCode = TTWCXF_C1.WCDbCore.Console_ImportWCXFToDatabase(cxfCore, ji, null);

                            if (retCode == TTWCXF_C1.WCDbCore.RetCode.Error)
                            {
                                returnCode = ProcessReturnCode.DEF_ProcessExportError;
                            }
                            else if(retCode == TTWCXF_C1.WCDbCore.RetCode.UpdateSummary_Fail)
                            {
                                returnCode = ProcessReturnCode.DEF_UpdateWCXFSummary_Fail;
                            }
                            else
                            {
                                returnCode = ProcessReturnCode.DEF_Success;
                            }
                            cxfCore.Dispose();
                        }
                    }
                    else
                    {
                        // Passes the check's negative code straight through as the exit code, for
                        // example -3 for a rejected connection string.
                        returnCode = check_result;
                        log.Info("NG!! " + returnCode.ToString());
                    }

                }
            }
            else
            {
                returnCode = ProcessReturnCode.DEF_Error_Unknow;
            }

            log.Info("Return Code:" + returnCode.ToString());
            return returnCode;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the code of the first failure, so an empty
        /// token together with a missing file yields -6, not -2. Any exception thrown during the
        /// checks yields -1.
        /// </summary>
        private static int CheckConnectionInformation(WSJobService.Model.WSJobInfo oneJI)
        {
            try
            {

                if (string.IsNullOrEmpty(oneJI.Token)) //for security concern
                {
                    return ProcessReturnCode.DEF_InvalidArgument;
                }


                if (string.IsNullOrEmpty(oneJI.WCXFFilePath))
                {
                    return ProcessReturnCode.DEF_Error_WCXFPath_NullOrEmpty;
                }

                if(File.Exists(oneJI.WCXFFilePath) == false)
                {
                    return ProcessReturnCode.DEF_Error_WCXFNotExist;
                }

                string connectionString = oneJI.MainDBConnectionString;
                bool isConnectionStringValid = TTWCXF_C1.WCDbCore.IsConnectionStringValid(connectionString);
                if (isConnectionStringValid == false)
                {
                    return ProcessReturnCode.DEF_Error_InvalidConnectionString;
                }

                //AccountGuid
                bool isMatched = TTWCXF_C1.WCDbCore.Check_AccountGUID(connectionString, oneJI.AccountGuid);
                // The account GUID lookup uses the connection string already accepted above, so it
                // is reached only for a valid string.
                if (isMatched == false)
                {
                    return ProcessReturnCode.DEF_Error_InvalidAccountGuid;
                }

            }
            catch (Exception)
            { 
                return ProcessReturnCode.DEF_Error_Unknow;
            }

            // Zero means every check passed; Main treats any other value as a failure code.
            return 0;
        }
    }

    /// <summary>
    /// Exit codes returned by Main: success is 1 and every failure is negative.
    /// </summary>
    public static class ProcessReturnCode{
         public const int DEF_Success = 1;
         public const int DEF_Error_Unknow = -1;
         public const int DEF_Error_WCXFPath_NullOrEmpty = -11;
         public const int DEF_Error_WCXFNotExist = -2;
         public const int DEF_Error_InvalidConnectionString = -3;
         public const int DEF_Error_InvalidAccountGuid = -4;
         public const int DEF_InvalidWCXFPath = -5;
         public const int DEF_InvalidArgument = -6;
         public const int DEF_ProcessExportError = -7;
         public const int DEF_UpdateWCXFSummary_Fail = -8;

    }
}
