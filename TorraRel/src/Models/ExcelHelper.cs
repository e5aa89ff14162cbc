/*
 * Reads account rows from the first worksheet of an Excel workbook with ClosedXML and pushes them
 * to the database through AppUtils, and writes a sample workbook for users to fill in. ImportExcel
 * drives the import: it verifies the connection settings in WCAppSetting.Current, reads the
 * server's account quota, calls ReadExcelEntries, then hands the list to AppUtils.DoImportAccount,
 * reporting each stage as an ImportInfo through the caller's callback. The Col_ constants fix the
 * column layout shared by the header, the row encoder and the decoder, so changing one changes
 * reading and writing alike. WriteSampleFile copies an embedded workbook resource, while
 * CreateSampleByCodes builds a sheet in code instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ClosedXML.Excel;
using log4net;
using System.Reflection;
using TorraRel.Utils;

namespace TorraRel.Models
{
    /// <summary>
    /// Static class to read/write excel file
    /// </summary>
    internal static class ExcelHelper
    {
        /// <summary>
        /// Column index of name
        /// </summary>
        public const int Col_Name = 1;
        /// <summary>
        /// Column index of password
        /// </summary>
        public const int Col_Password = 2;
        /// <summary>
        /// Column index of email
        /// </summary>
        public const int Col_Email = 3;
        /// <summary>
        /// Column index of My root category path
        /// </summary>
        public const int Col_MyRootCategoryPath = 4;
        /// <summary>
        /// Column index of Groups
        /// </summary>
        public const int Col_Groups = 5;
        /// <summary>
        /// Column index of Force Update
        /// </summary>
        public const int Col_ForceUpdate = 6;
        /// <summary>
        /// The column index that marks combo list options
        /// </summary>
        public const int Col_ComboList = 10;

        /// <summary>
        /// Getting LogInstance
        /// </summary>
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// read excel to import accounts 
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static RetCode ImportExcel(string filePath, Func<ImportInfo, bool> reportProgress)
        {
            log.Info("Begin to import excel file on " + filePath);

            // A null callback is replaced by one that always returns true, so the calls below need
            // no null checks and the import is never treated as cancelled.
            if (reportProgress == null)
            {
                reportProgress = (info) =>
                {
                    return true;
                };
            }

            log.Info("Check database configurations.");
            reportProgress(ImportInfo.CreateStatus(ImportStatus.CheckDBSetting));
            //Step 1. check DB config
            string connectionStr = WCAppSetting.Current.DBConf_ConnectionString;
            string accountName = WCAppSetting.Current.DBConf_AccountName;
            string accountPassword = WCAppSetting.Current.DBConf_AccountPassword;
            // The import stops before the file is read when the connection string and account
            // credentials fail verification; the caller gets an Error report, then RetCode.Failed.
            AppUtils.RetCode ret1 = AppUtils.VerifyConnectionString(connectionStr, accountName, accountPassword);
            if (ret1 != AppUtils.RetCode.Success)
            {
                log.Error("Invalid connection string. Stop importing.");
                reportProgress(ImportInfo.Error(AppUtils.UIStr("IDS_ImportMsg_InvalidConnectionString")));
                return RetCode.Failed;
            }

            long account_count, account_limit;
            bool unlimited;
            // The account count, limit and unlimited flag only feed the quota report below; they
            // do not stop the import by themselves.
            AppUtils.GetServerConfiguration(connectionStr, out account_count, out account_limit, out unlimited);

            log.Info("Read excel file.");
            reportProgress(ImportInfo.CreateStatus(ImportStatus.ReadingExcel));

            List<Account> accountList = null;
            RetCode ret2 = ReadExcelEntries(filePath, out accountList);
            // ReadExcelEntries returns only these two errors or Success, so reaching the next line
            // means accountList has been filled.
            if (ret2 == RetCode.Error_FileNotFound || ret2 == RetCode.Error_FileLocked)
            {
                log.Error("Failed to open excel file. Stop importing.");
                reportProgress(ImportInfo.Error(AppUtils.UIStr("IDS_ImportMsg_ExcelFileNotFound")));
                return RetCode.Failed;
            }

            // This is the only place the callback's return value is honoured: returning false
            // cancels before any account is written. Later reports ignore it, so the import can't
            // be stopped once DoImportAccount starts.
            bool progressResult = reportProgress(ImportInfo.ServerInfo(account_count, account_limit, unlimited, accountList.Count()));
            if (!progressResult)
            {
                log.Info("The importing is cancelled. Stop importing.");
                reportProgress(ImportInfo.Error(AppUtils.UIStr("IDS_ImportMsg_Cancelled")));
                return RetCode.Failed;
            }

            
            log.Info("Import accounts");
            int accountCount = accountList.Count();
            // Adapts AppUtils' per-account callback into ImportInfo reports, adding the total
            // captured in accountCount so the receiver can show progress such as index 3 of 40.
            Action<Account, AppUtils.ImportAccountStatus, int, int, int> onImportAccountUpdate = (act, status, done, failed, index) =>
            {
                ImportInfo info2 = ImportInfo.ImportAccount(act.Name, status, done, failed, index, accountCount);
                reportProgress(info2);
            };

            //start import
            AppUtils.DoImportAccount(connectionStr, accountList, onImportAccountUpdate);

            log.Info("End of importing.");
            // Success is returned whatever the per-account outcomes were; those reach the caller
            // only through the progress callback.
            return RetCode.Success;
        }

        /// <summary>
        /// Read excel entries and no importing executed
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="accountList"></param>
        /// <returns></returns>
        public static RetCode ReadExcelEntries(string filePath, out List<Account> accountList)
        {
            // accountList stays null on both error returns, so callers must check the RetCode
            // before using it.
            accountList = null;
            
            bool fileExists = File.Exists(filePath);
            if (!fileExists)
            {
                return RetCode.Error_FileNotFound;
            }

            // When FileUtils.IsFileLocked reports the file as locked, Error_FileLocked is returned
            // before the FileStream below is opened.
            bool isLocked = FileUtils.IsFileLocked(filePath);
            if (isLocked)
            {
                return RetCode.Error_FileLocked;
            }

            
            accountList = new List<Account>();
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (XLWorkbook workbook = new XLWorkbook(fs))
            {
                var ws = workbook.Worksheet(1);
                // The filter skips row 1, which holds the header, and any row whose name and
                // password cells are both empty strings.
                var usedRows = ws.RowsUsed(row =>
                {
                    if (row.RowNumber() == 1)
                    {
                        return false;
                    }
                    string combStr = row.Cell(Col_Name).GetString()
                    + row.Cell(Col_Password).GetString();
                    if (string.IsNullOrEmpty(combStr))
                    {
                        return false;
                    }
                    return true;
                });
                int count = usedRows.Count();
                foreach (var row in usedRows)
                {
                    // The filter above only drops truly empty text, so this drops rows that are
                    // whitespace only; e.g. name " " and password "" passes the filter as " " but
                    // is skipped here.
                    bool b = IsEmptyRow(row);
                    if(b)
                    {
                        continue;
                    }
                    Account act = new Account();
                    // DecodeFrom's bool result is not checked; rows reaching it already have a
                    // non-blank name or password, for which it returns true.
                    act.DecodeFrom(row);
                    accountList.Add(act);
                }
            }
            return RetCode.Success;
        }


        /// <summary>
        /// Create sample file by codes
        /// </summary>
        /// <param name="filePath"></param>
        private static void CreateSampleByCodes(string filePath, Action<WriteStatus> reportProgress)
        {
            // FileMode.Create truncates any existing file at the path.
            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            using (var workbook = new ClosedXML.Excel.XLWorkbook())
            {
                log.Info("Creating excel file on " + filePath);
                var ws = workbook.Worksheets.Add("Accounts");

                SetSheetRules(ws);
                var row1 = ws.Row(1);
                SetHeader(row1);

                log.Info("Writing sample extries.");
                // Writes Col_ComboList sample accounts, i from 0 to 9, into rows 2 through 11
                // under the header.
                for (int i = 0; i < Col_ComboList; i++)
                {
                    Account act = Account.CreateSample(i);
                    var row = ws.Row(2 + i);
                    act.EncodeTo(row);
                }
                reportProgress(WriteStatus.Saving);
                workbook.SaveAs(fs);
                log.Info("Save excel file.");
            }
        }

        /// <summary>
        /// Create sample file by copying for improving file format
        /// </summary>
        /// <param name="filePath"></param>
        private static void CreateSampleByCopy(string filePath, Action<WriteStatus> reportProgress)
        {
            // The embedded resource is written byte for byte, so Saving is the only status this
            // path reports.
            reportProgress(WriteStatus.Saving);
            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                byte[] data = Properties.Resources.sample;
                fs.Write(data, 0, data.Count());
                fs.Flush();
            }
        }


        /// <summary>
        /// Import sample entries to excel
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static RetCode WriteSampleFile(string filePath, Action<WriteStatus> reportProgress)
        {
            RetCode ret = RetCode.Success;
            
            log.Info("Prepare to write out sample excel file.");
            if (reportProgress == null)
            {
                reportProgress = (status) => { }; //empty
            }
            reportProgress(WriteStatus.CreateFile);
            // A bare file name with no folder gives an empty directory, which Directory.Exists
            // reports as missing, so the result is Error_DirectoryNotFound.
            string dirPath = System.IO.Path.GetDirectoryName(filePath);
            bool dirExists = System.IO.Directory.Exists(dirPath);
            if (!dirExists)
            {
                ret = RetCode.Error_DirectoryNotFound;
            }
            else
            {
                if (System.IO.File.Exists(filePath))
                {
                    // File.Delete throws when the file is open in another program, so that case
                    // surfaces as an exception rather than a RetCode.
                    System.IO.File.Delete(filePath);
                }
                
                CreateSampleByCopy(filePath, reportProgress);

                ret = RetCode.Success;
            }
            return ret;
        }

        /// <summary>
        /// check if all account info is not eppty
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static bool IsEmptyRow(IXLRow row)
        {
            string accountName = row.Cell(Col_Name).GetString();
            string accountPwd = row.Cell(Col_Password).GetString();
            // The row counts as empty only when both cells are null, empty or whitespace; one
            // non-blank cell keeps it, matching the blank test in DecodeFrom.
            bool ret = string.IsNullOrWhiteSpace(accountName) && string.IsNullOrWhiteSpace(accountPwd);
            return ret;
        }

        private static void SetHeader(IXLRow row)
        {
            row.Cell(Col_Name).Value = "Account Name";
            row.Cell(Col_Password).Value = "Account Password";
            row.Cell(Col_Email).Value = "Email";
            row.Cell(Col_MyRootCategoryPath).Value = "Root category path";
            row.Cell(Col_Groups).Value = "Group";
            row.Cell(Col_ForceUpdate).Value = "Warning user to update password";
            // Only the six header cells, Col_Name through Col_ForceUpdate, get the orange fill and
            // white text.
            row.Cells(Col_Name, Col_ForceUpdate).Style.Fill.SetBackgroundColor(XLColor.Orange);
            row.Cells(Col_Name, Col_ForceUpdate).Style.Font.SetFontColor(XLColor.White);
        }

        /// <summary>
        /// Set column widths, validation and format of the sheet
        /// </summary>
        /// <param name="sheet"></param>
        private static void SetSheetRules(IXLWorksheet sheet)
        {

            // Rows 1 and 2 of column Col_ComboList hold TRUE and FALSE; that range becomes the
            // source of the force-update drop-down. SetHeader writes only columns 1 to 6, so these
            // cells are not overwritten.
            sheet.Cell(1, Col_ComboList).Value = true;
            sheet.Cell(2, Col_ComboList).Value = false;
            IXLRange r1 = sheet.Range(1, Col_ComboList, 2, Col_ComboList);
            sheet.Columns("1:5").Width = 20.0;
            sheet.Column(Col_ForceUpdate).Width = 30.0;         
            sheet.Column(Col_ForceUpdate).DataType = XLDataType.Boolean;
            var forceUpdateRule = sheet.Column(Col_ForceUpdate).SetDataValidation();
            // The second argument turns on the in-cell drop-down, so users pick TRUE or FALSE
            // instead of typing.
            forceUpdateRule.List(r1, true);
            // Font size, colour and left alignment apply to all six data columns, including the
            // header row.
            var formatRule = sheet.Columns("1:6").Style;
            formatRule.Font.FontSize = 12;
            formatRule.Font.FontColor = XLColor.Black;
            formatRule.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        }

        /// <summary>
        /// Encode 'Account' into 'IXLRow'
        /// </summary>
        /// <param name="src"></param>
        /// <param name="row"></param>
        public static void EncodeTo(this Account src, IXLRow row)
        {
            row.Cell(Col_Name).Value = src.Name;
            row.Cell(Col_Password).Value = src.Password;
            row.Cell(Col_Email).Value = src.Email;
            row.Cell(Col_MyRootCategoryPath).Value = src.MyRootCategoryPath;
            row.Cell(Col_Groups).Value = src.Groups;
            // SetValue stores a real boolean, which DecodeFrom's TryGetValue can read back.
            row.Cell(Col_ForceUpdate).SetValue(src.ForceUpdate);
        }

        /// <summary>
        /// Decode 'IXLRow' into 'Account'
        /// </summary>
        /// <param name="src"></param>
        /// <param name="row"></param>
        public static bool DecodeFrom(this Account dest, IXLRow row)
        {
            dest.Name = row.Cell(Col_Name).GetString();
            dest.Password = row.Cell(Col_Password).GetString();
            // Returns false when both are blank; Name and Password have already been overwritten
            // on dest, but the other fields keep their earlier values.
            if (string.IsNullOrWhiteSpace(dest.Name) && string.IsNullOrWhiteSpace(dest.Password))
            {
                return false;
            }
            dest.Email = row.Cell(Col_Email).GetString();
            dest.MyRootCategoryPath = row.Cell(Col_MyRootCategoryPath).GetString();
            dest.Groups = row.Cell(Col_Groups).GetString();
            bool forceUpdate;

            // When the cell can't be read as a bool, for example when empty, ForceUpdate keeps
            // whatever value dest already had.
            if (row.Cell(Col_ForceUpdate).TryGetValue(out forceUpdate))
            {
                dest.ForceUpdate = forceUpdate;
            }
            return true;
        }

        /// <summary>
        /// CreateFile is reported before the directory check, Saving just before data is written.
        /// </summary>
        public enum WriteStatus
        {
            CreateFile = 0, 
            Saving = 1,
        }

        /// <summary>
        /// Failed and Success are 0 and 1; specific errors are negative, file errors in the -100
        /// range and directory errors at -200.
        /// </summary>
        public enum RetCode
        {
            Failed = 0, 
            Success = 1, 
            Error_FileNotFound = -100, 
            Error_InvalidFileExtension = -101,
            Error_FileLocked = -102, 
            Error_DirectoryNotFound = -200, 
        }

        /// <summary>
        /// ImportExcel reports CheckDBSetting, then ReadingExcel, then one CheckAccountNumber value
        /// from ServerInfo, then Importing_ values per account; Error can follow the connection
        /// check, the file read or a cancellation.
        /// </summary>
        public enum ImportStatus
        {
            Begin = 0,

            CheckDBSetting = 1, 
            CheckAccountNumber_Warning = 2, 
            CheckAccountNumber_NoWarning = 3, 

            ReadingExcel = 4, 
            Importing_Account = 5, 
            Importing_Failed = 6, 
            Importing_Success = 7, 

            Message = 100, 
            Error = 101, 
        }

        /// <summary>
        /// One progress report; which fields are set depends on Status: Act_ quota fields and
        /// Import_AccountCount for the CheckAccountNumber states, all Import_ fields for the
        /// Importing_ states, Message for Error and Message.
        /// </summary>
        internal class ImportInfo
        {

            public ImportStatus Status { get; set; }

            public string Message { get; set; }

            #region For checking the quota

            public long Act_CurCount { get; set; }
            public long Act_MaxCount { get; set; }
            #endregion

            public long Import_AccountIndex { get; set; }
            public long Import_AccountCount { get; set; }
            public string Import_AccountName { get; set; }
            public long Import_Done { get; set; }
            public long Import_Failed { get; set; }
            #region Creator
            public static ImportInfo CreateStatus(ImportStatus status)
            {
                return new ImportInfo() { Status = status };
            }

            public static ImportInfo CreateMessage(string message)
            {
                return new ImportInfo() { Status = ImportStatus.Message, Message = message };
            }

            /// <summary>
            /// Maps AppUtils' per-account status onto the matching Importing_ state and copies the
            /// running done and failed totals.
            /// </summary>
            public static ImportInfo ImportAccount(string accountName, AppUtils.ImportAccountStatus status, int done, int failed, int accountIndex, int accountCount)
            {
                ImportInfo info = new ImportInfo();
                info.Import_AccountName = accountName;
                info.Import_Done = done;
                info.Import_Failed = failed;
                info.Import_AccountIndex = accountIndex;
                info.Import_AccountCount = accountCount;
                switch (status)
                {
                    case AppUtils.ImportAccountStatus.Importing:
                        info.Status = ImportStatus.Importing_Account;
                        break;
                    case AppUtils.ImportAccountStatus.ImportSuccess:
                        info.Status = ImportStatus.Importing_Success;
                        break;
                    case AppUtils.ImportAccountStatus.ImportFailed:
                        info.Status = ImportStatus.Importing_Failed;
                        break;
                    default://unreachable code
                        throw new NotSupportedException("Unhandled enum value.");
                }

                return info;
            }

            public static ImportInfo Error(string message)
            {
                return new ImportInfo() { Status = ImportStatus.Error, Message = message };
            }

            public static ImportInfo ServerInfo(long account_count, long account_limit, bool unlimited, int excel_count)
            {
                ImportInfo info = new ImportInfo();

                info.Act_CurCount = account_count;
                // An unlimited server reports int.MaxValue as its maximum.
                info.Act_MaxCount = unlimited ? int.MaxValue : account_limit;
                info.Import_AccountCount = excel_count;
                bool exceedLimit = true;
                if (unlimited)
                {
                    //unlimited, always ok
                    exceedLimit = false;
                }
                else
                {
                    // Warns when the sheet holds more accounts than the remaining room: limit 100,
                    // count 90 and 15 rows gives 15 > 10, so Warning; 10 rows gives NoWarning. If
                    // count already exceeds limit, room is negative and even an empty sheet warns.
                    exceedLimit = excel_count > (account_limit - account_count);
                }
                info.Status = exceedLimit ? ImportStatus.CheckAccountNumber_Warning : ImportStatus.CheckAccountNumber_NoWarning;
                return info;
            }
            #endregion
        }

    }
}
