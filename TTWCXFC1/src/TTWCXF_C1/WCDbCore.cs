/*
 * Imports business-card records from a WCXF file into the contact database through Entity
 * Framework contexts, and offers account, connection and category checks around those imports.
 * Console_ImportWCXFToDatabase serves a job-service run: it files cards under the job account's
 * root or under a path taken from each card's group, then sends a success/failure summary back.
 * The async ImportWCXFToSelCategory, ImportWCXFWithCateName and ImportWCXFResume open the file,
 * validate the connection and run a per-card loop on a pool thread, recording the import setting
 * and per-card start/end marks in a FileAdapter file log so a later resume can reuse them. Each
 * loop pulls cards one at a time through ReadOneRecord callbacks, opens a fresh context per card,
 * and stops writing once the progress callback returns false.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Sollano.W7S.PPWcxfNetLib;
using BrasaNor.Adapter;
using BrasaNor.Models;
using TTWCXF_C1.Models;
using TTWCXF_C1.Extensions;
using TTWCXF_C1.Core;
using System.Threading.Tasks;
using WCDatabase;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCUtilSDK.Helpers;
using WCWebService.Helpers;
using WSJobClient;
using WSJobService.Model;

namespace TTWCXF_C1
{
    /// <summary>
    /// Holds only ImportSetting as instance state; every database helper is static and builds its
    /// own connection, so the singleton matters only for callers that read the setting of the last
    /// started import.
    /// </summary>
    internal sealed class WCDbCore
    {
        /// <summary>
        /// The logger is named after the declaring type, WCDbCore, found by reflection at type
        /// initialisation.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor is thread-safe, so concurrent first reads of
        /// Current all receive the same single instance.
        /// </summary>
        private static readonly Lazy<WCDbCore> _lazy = new Lazy<WCDbCore>(() => new WCDbCore());
        public static WCDbCore Current => _lazy.Value;

        /// <summary>
        /// Assigned by ImportWCXFToSelCategory and ImportWCXFWithCateName just before their worker
        /// starts; ImportWCXFResume leaves it unchanged, so after a resume it still holds whatever
        /// an earlier import in this process stored, or null.
        /// </summary>
        public WCImportSetting ImportSetting { get; private set; }

        /// <summary>
        /// Failure codes are negative and grouped by hundreds: -100 to -103 for input, account and
        /// cancel problems, -200 and -201 for category problems; 0 is a plain failure and 1
        /// success.
        /// </summary>
        public enum RetCode
        {
            Failed_NoCategory = -1 * 200 - 1,
            Failed_InvalidResumeNotFoundCategory = -1 * 200,
            Failed_ProcessCancelled = -1 * 100 - 3,
            Failed_InvalidAccount = -1 * 100 - 2,
            Failed_InvalidConnectionString = -1 * 100 - 1,
            Failed_InvalidWCXFPath = -1 * 100,
            Failed = 0,
            Success = 1,

            // Names PPWcxf2Wcc (015) maps to its exit codes: a failed import, and a summary that
            // could not be sent to the job service.
            Error = Failed,
            /// <summary>
            /// Because this alias equals Failed_ProcessCancelled (-103), a caller comparing numbers
            /// cannot tell a cancelled import from one whose summary upload failed.
            /// </summary>
            UpdateSummary_Fail = Failed_ProcessCancelled
        }

        /// <summary>
        /// Logged when IsConnectionStringValid rejects the string given to a public import method.
        /// </summary>
        private const string kError_InvalidConnectionString = "Failed to ImportWCXF due to invalid connection string.";
        private const string kError_InvalidWCXFPath = "Failed to ImportWCXF due to unable to open the WCXF file.";

        /// <summary>
        /// Proves a connection string by actually opening a connection, so it is true only when the
        /// server is reachable and the login is accepted. A null or empty string returns false
        /// without touching the network; every other failure is logged at Info level and also gives
        /// false.
        /// </summary>
        public static bool IsConnectionStringValid(string connStr)
        {
            if (string.IsNullOrEmpty(connStr))
            {
                return false;
            }

            DbConnection conn = null;
            try
            {
                // Assigning a malformed string to ConnectionString throws here, which the catch
                // below turns into false.
                DbConnectionStringBuilder cntStrBuilder = new DbConnectionStringBuilder { ConnectionString = connStr };
                cntStrBuilder["MultipleActiveResultSets"] = true;
                // GetDbConnection sets MultipleActiveResultSets again and adds the 60-second
                // connect timeout, so a dead server can hold this check for up to a minute.
                conn = GetDbConnection(cntStrBuilder.ToString());
                conn.Open();
                return true;
            }
            catch (Exception ex)
            {
                log.Info("Invalid connection string to open db, ", ex);
                return false;
            }
            finally
            {
                // Runs whether Open succeeded or threw, so no connection stays open after the
                // check; it stays null only when the builder or factory threw first.
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// True only when all three checks pass in order: the account name exists, the password
        /// matches, and the account is an admin. There is no catch, so a connection or query
        /// failure reaches the caller as an exception rather than false.
        /// </summary>
        public static bool CheckAdmin(string connStr, string account, string password)
        {
            using (var db = GetDbContext(connStr))
            {
                var accRepo = new AccountRepository(db);
                var acc = accRepo.GetAccountByName(account);
                if (acc == null)
                {
                    return false;
                }

                var pass = acc.IsPasswordEqualTo(password);
                if (!pass)
                {
                    return false;
                }

                var isAdmin = accRepo.IsAdmin(acc.Guid);
                if (!isAdmin)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Opposite in sense to CheckAdmin's last step: true only for an existing account that is
        /// not an admin. A missing account, an admin account or any exception, including a bad
        /// connection string, gives false.
        /// </summary>
        public static bool Check_AccountGUID(string connStr, Guid accountGuid)
        {
            try
            {
                using (var db = GetDbContext(connStr))
                {
                    var accRepo = new AccountRepository(db);
                    var acc = accRepo.GetAccountByGuid(accountGuid);
                    if (acc == null)
                    {
                        return false;
                    }
                    var isAdmin = accRepo.IsAdmin(acc.Guid);
                    if (isAdmin)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }



        //工作管理的入口地方
        public static RetCode Console_ImportWCXFToDatabase(TTWCXFCore_C1 wcxf,WSJobInfo oneJI, Func<int, int, bool> progress)
        {
            // Starts as Failed and becomes Success only after the card loop finishes without an
            // exception and without cancellation; the summary step below may then turn it into
            // UpdateSummary_Fail.
            RetCode retCode = RetCode.Failed;
            if (oneJI == null)
            {
                return RetCode.Failed;
            }

            if (wcxf == null)
            {
                return RetCode.Failed;
            }

            // The header's card count bounds the loop and is also sent as TotalCount, even when
            // reading stops early, so TotalCount can exceed SuccessCount plus FailedCount.
            int rcdCount = wcxf.Header.CardCount;
            // Shared between the loop and the per-card callback: the callback sets it to 1 after a
            // successful write, and the loop reads it after ReadOneRecord returns to count the
            // card as succeeded or failed.
            int iOKFlag = 0;

            int iSuccessCount = 0;
            int iFailedCount = 0;
            //大家都 逐一讀取每一個名片的 ………………

            try
            {
                string connStr = oneJI.MainDBConnectionString;
                // Set from the progress callback's result; once false, each later callback returns
                // at once, and after the loop the method returns Failed_ProcessCancelled without
                // sending a summary.
                bool go = true;

                log.Info("Wcxf資料共: " + rcdCount + " 筆");
                //có bao nhieu du lieu
                Action<TTWCXFRecord_C1> myAct = null;
                for (int idx = 0; idx < rcdCount; idx++)
                {
                    // Reset for every card so a card whose callback never wrote anything is
                    // counted as failed.
                    iOKFlag = 0;

                    log.Info("正處理第: " + (idx + 1) + " 筆");

                    // The callback is rebuilt on each pass, and it reads idx directly, so progress
                    // reports the number of the card being read (idx + 1, counting from 1).
                    myAct = (rcd) =>
                    {
                        if (!go)
                        {
                            return;
                        }

                        // This path keeps no file log, so each card always gets a freshly
                        // generated guid; running the same job twice gives the cards different
                        // guids.
                        Guid newGuid = SequentialGuid.NewGuid();

                        WCContact myNewContact = rcd.ToWCContact(newGuid);

                        // A new connection and context per card keep one card's tracked entities
                        // and failures out of the next card's SaveChanges.
                        using (var db = GetDbContext(connStr))
                        {
                            var cntRepo = new ContactRepository(db);
                            var cateRepo = new CategoryRepository(db);
                            var accRepo = new AccountRepository(db);
                            var favCateRepo = new FavoriteCategoryV11Repository(db);

                            WCDatabase.Models.ContactCategory retCate_New = new ContactCategory();
                            Guid toCateGuid = Guid.Empty;
                            // Three states decide the target: -1 means no target (account not
                            // found, empty root guid, or the group path could not be made), 0
                            // means the account's root category, 1 means the category built from
                            // the card's group path. With -1, neither branch in the loop below
                            // writes, so all ten passes run with their 500 ms waits and the card
                            // is counted as failed.
                            int createGroupResult = -1;

                            var myAccount = accRepo.GetAccountByGuid(oneJI.AccountGuid);
                            if (myAccount != null)
                            {
                                toCateGuid = myAccount.MyRootCategoryGuid.Value;
                                if (!toCateGuid.Equals(Guid.Empty))
                                {
                                    createGroupResult = 0;
                                    // With ByWCXFCategory off, or on but with a card that has no
                                    // group, createGroupResult stays 0 and the card goes into the
                                    // account's root category.
                                    if (oneJI.ByWCXFCategory)
                                    {
                                        var mainGroup = GetWcxfMainGroup(rcd.OriginWcxf);
                                        if (mainGroup != null && mainGroup.Length > 0)
                                        {
                                            Console.WriteLine($"\t建立相關類別");
                                            log.Info("Create category");
                                            // The path segments are created or found under the
                                            // root; a group "Clients/Taipei" becomes ["Clients",
                                            // "Taipei"], and retCate_New receives the "Taipei"
                                            // leaf whose guid is used in branch 1.
                                            if (Console_OpCategory_CreateByRelativePath(db, toCateGuid, myAccount.Guid, mainGroup, ref retCate_New))
                                            {
                                                createGroupResult = 1;
                                            }
                                            else
                                            {
                                                createGroupResult = -1;
                                            }
                                        }
                                    }
                                }
                            }

                            // Up to ten attempts, 500 ms apart, leaving as soon as one attempt
                            // sets iOKFlag; all attempts reuse the same context and repositories.
                            var retryCount = 0;
                            while (retryCount < 10)
                            {
                                try
                                {
                                    if (createGroupResult == 0)
                                    {
                                        Console.WriteLine($"\t新增資料");
                                        cntRepo.AddOrUpdate(myNewContact, oneJI.AccountGuid);
                                        cateRepo.AddContact(toCateGuid, newGuid);

                                        cntRepo.SaveChanges();
                                        // Images are written after the contact's SaveChanges so
                                        // they attach to a stored contact; if image writing still
                                        // fails after its own retries, the exception lands in the
                                        // catch below and the whole card is attempted again.
                                        ImportWCXFImagesToWCContact(rcd, cntRepo, newGuid);
                                        iOKFlag = 1;
                                    }
                                    else if (createGroupResult == 1)
                                    {
                                        Console.WriteLine($"\t新增資料");
                                        cntRepo.AddOrUpdate(myNewContact, oneJI.AccountGuid);
                                        cateRepo.AddContact(retCate_New.Guid, newGuid);

                                        cntRepo.SaveChanges();
                                        ImportWCXFImagesToWCContact(rcd, cntRepo, newGuid);
                                        iOKFlag = 1;
                                    }
                                }
                                catch (Exception e)
                                {
                                    iOKFlag = 0;
                                    log.Error("Failed to write database. ", e);
                                }

                                if (iOKFlag != 0)
                                {
                                    break;
                                }
                                retryCount++;
                                Thread.Sleep(500);
                            }
                        }

                        // Progress is reported once per card whether or not its write succeeded; a
                        // null callback means the import cannot be cancelled.
                        if (progress != null)
                        {
                            go = progress(idx + 1, rcdCount);
                        }
                    };

                    // A false return ends the loop early, yet the run can still end as Success;
                    // the summary then counts only the cards that were read.
                    if (!wcxf.ReadOneRecord(myAct))
                    {
                        break;
                    }

                    if (iOKFlag == 0)
                    {
                        iFailedCount++;
                    }
                    else
                    {
                        iSuccessCount++;
                    }
                }

                if (!go)
                {
                    return RetCode.Failed_ProcessCancelled;
                }

                retCode = RetCode.Success;
            }
            catch (Exception e)
            {
                log.Error("Failed ...", e);
            }

            // The summary goes out only for a finished, uncancelled run; a false return or an
            // exception from the job client turns the result into UpdateSummary_Fail.
            if (retCode == RetCode.Success)
            {
                try
                {
                    var connStr = oneJI.MainDBConnectionString;
                    var cli = new WSJobClient.WSJobClient();

                    if (cli != null)
                    {
                        var newSummary = new WSJobSummary();

                        if (newSummary != null)
                        {
                            newSummary.Token = oneJI.Token;
                            newSummary.SuccessCount = iSuccessCount;
                            newSummary.FailedCount = iFailedCount;
                            newSummary.TotalCount = rcdCount;

                            if (!cli.AddTaskSummary(newSummary))
                            {
                                log.Error("寫入處理結果失敗-AddTaskSummary fail ");
                                retCode = RetCode.UpdateSummary_Fail;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("寫入處理結果失敗 exception", e);
                    retCode = RetCode.UpdateSummary_Fail;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Picks one group for a card, in this order: the first V2 default group, else the first V2
        /// defined group, else the first plain group-list entry, and returns it as path segments.
        /// It returns null when there is no group at all or when the record itself is null.
        /// </summary>
        static string[] GetWcxfMainGroup(PPWcxfRecord_V105 oneWcxf)
        {
            string[] groupStringsInfo = null;
            string mainGroup = "";

            if (oneWcxf != null)
            {
                if (oneWcxf.m_GroupV2 != null)
                {
                    if (oneWcxf.m_GroupV2.m_Default.Count > 0)
                    {
                        mainGroup = oneWcxf.m_GroupV2.m_Default[0];
                        groupStringsInfo = GetPureWcxfGroupString(mainGroup);
                    }
                    else if (oneWcxf.m_GroupV2.m_Defined.Count > 0)
                    {
                        mainGroup = oneWcxf.m_GroupV2.m_Defined[0];
                        groupStringsInfo = GetPureWcxfGroupString(mainGroup);
                    }
                    else if (oneWcxf.m_GroupList != null && oneWcxf.m_GroupList.Count > 0)
                    {
                        mainGroup = oneWcxf.m_GroupList[0];
                        groupStringsInfo = GetPureWcxfGroupString(mainGroup);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (oneWcxf.m_GroupList != null)
                {
                    if (oneWcxf.m_GroupList.Count > 0)
                    {
                        mainGroup = oneWcxf.m_GroupList[0];
                        groupStringsInfo = GetPureWcxfGroupString(mainGroup);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null; //無任何的 IDCard物建 null
                }
            }

            return groupStringsInfo;
        }


        /// <summary>
        /// Normalises a group string into path segments: forward slashes become backslashes,
        /// doubled backslashes are reduced, backslashes, spaces and line breaks are trimmed from
        /// both ends, and the result is split on backslash. Example: " /Sales//North/ " becomes "
        /// \Sales\\North\ ", then " \Sales\North\ ", then "Sales\North", giving ["Sales", "North"].
        /// </summary>
        static string[] GetPureWcxfGroupString(string inStr)
        {
            string[] groupStringsInfo = null;

            char[] trimChars = {'\\', ' ', '\r', '\n'};

            inStr = inStr.Replace('/', '\\');
            // Replace makes a single pass, so three slashes in a row leave two backslashes and the
            // split then yields an empty segment.
            inStr = inStr.Replace("\\\\", "\\");
            inStr = inStr.Trim(trimChars);
            groupStringsInfo = inStr.Split('\\');

            return groupStringsInfo;
        }

        /// <summary>
        /// Creates or finds the path of categories below parentGuid for accountGuid. It returns
        /// true only when the repository reports RetCode.True, after saving. Every segment is
        /// checked before the database is touched, and the parent must already exist; the
        /// repository is given a permission check and a step that marks each category it creates as
        /// a favourite of the account.
        /// </summary>
        static bool Console_OpCategory_CreateByRelativePath(WCCDbContext db, Guid parentGuid,Guid accountGuid ,string[] RelativePath, ref WCDatabase.Models.ContactCategory retCate)
        {
            bool ret = false;

            Guid parent = parentGuid;
            // Early returns leave retCate null; past them, retCate is always set to whatever the
            // repository handed back.
            retCate = null;
            // Invalid input
            foreach (var oneStr in RelativePath)
            {
                if (!WSRegularChecker.IsValidCategoryName(oneStr))
                {
                    return ret;
                }
            }

            var categoryRepository = new CategoryRepository(db);
            
            if (!categoryRepository.IsCategoryExist(parent))
            {
                return false;
            }

            var perRepo = new PermissionRepository(db);
            // Passed to the repository, which asks whether the account may manage a given
            // category; only RetCode.True counts as allowed.
            Func<Guid, bool> chkFunc = (chkGuid) =>
            {
                var r = perRepo.CheckIfAccountHasPermission(accountGuid, chkGuid,
                    WCCPermissionType.CategoryManage);
                return r == WCDatabase.Repository.RetCode.True;
            };

            var favRepo = new FavoriteCategoryV11Repository(db);
            Action<ContactCategory> postProcFunc = (curCate) =>
            {
                // Each category the repository reports as created is also added to the account's
                // favourites; the new favourite id is discarded.
                favRepo.Create(accountGuid, curCate.Guid, out Guid _, true);
            };

            // Create category path as necessary.
            ContactCategory createdCate = null;
            var ret2 = categoryRepository.CreateOrGetCategoryByPath(parent, RelativePath, chkFunc,
                postProcFunc, true, out createdCate);
            switch (ret2)
            {
                // A duplicate name gives false, so Console_ImportWCXFToDatabase treats the card as
                // having no target, even though retCate may hold the category found.
                case WCDatabase.Repository.RetCode.ErrorCategoryDuplicateName:
                    ret = false;
                    retCate = createdCate;
                    break;
                case WCDatabase.Repository.RetCode.True:
                    // Saving here commits the created path and favourites before the caller adds
                    // the contact, so the caller's branch 1 can link to a stored category.
                    db.SaveChanges();
                    ret = true;
                    retCate = createdCate;
                    break;
                default:
                    break;
            }

            retCate = createdCate;

            return ret;
        }



        /// <summary>
        /// Each call opens a separate connection and context; the callers dispose the context with
        /// using, and no context is shared between calls.
        /// </summary>
        private static WCCDbContext GetDbContext(string connStr)
        {
            var conn = GetDbConnection(connStr);
            var db = new WCCDbContext(conn, true);

            return db;
        }

        /// <summary>
        /// Forces MultipleActiveResultSets on and a 60-second connect timeout, replacing any values
        /// already in the string; for example "Server=a;Database=b" gains both keys.
        /// </summary>
        private static DbConnection GetDbConnection(string connStr)
        {
            DbConnectionStringBuilder cntStrBuilder = new DbConnectionStringBuilder { ConnectionString = connStr };
            cntStrBuilder["MultipleActiveResultSets"] = true;
            cntStrBuilder["Connect Timeout"] = 60;

            // The configured connection factory gives the provider (SqlClient unless the config names another).
            // EF reads the configured setup when it first meets a context type, so that comes first.
            System.Data.Entity.DbConfiguration.LoadConfiguration(typeof(WCCDbContext));
            var conn = System.Data.Entity.Database.DefaultConnectionFactory.CreateConnection(cntStrBuilder.ToString());

            return conn;
        }

        /// <summary>
        /// Depth-first recursion that fills root.Children with each child sorted by name, then
        /// descends into that child, so it issues one query per category and recurses as deep as
        /// the tree goes.
        /// </summary>
        private static void GetCategoryTree(CategoryRepository cateRepo, TTWCXF_C1.Core.WCCategory root)
        {
            var children = cateRepo.GetChildren(root.Guid).OrderBy(c => c.CategoryName).ToList();
            TTWCXF_C1.Core.WCCategory newNode;
            foreach (var child in children)
            {
                newNode = new TTWCXF_C1.Core.WCCategory(child.Guid, child.CategoryName, root);
                root.Children.Add(newNode);

                GetCategoryTree(cateRepo, newNode);
            }
        }

        /// <summary>
        /// True when at least one top-level category exists, meaning the children of a null parent.
        /// </summary>
        public static bool IsCategoryExist(string connStr)
        {
            using (var db = GetDbContext(connStr))
            {
                var cateRepo = new CategoryRepository(db);
                var bret = cateRepo.GetChildren(null).Any();
                return bret;
            }
        }

        public static bool IsCategoryExist(string connStr, Guid categoryGuid)
        {
            using (var db = GetDbContext(connStr))
            {
                var cateRepo = new CategoryRepository(db);
                var bret = cateRepo.IsCategoryExist(categoryGuid);
                return bret;
            }
        }

        /// <summary>
        /// Loads every top-level category sorted by name, then expands each into its full subtree
        /// while the context is still open, so the returned trees need no database access
        /// afterwards; the top-level nodes have a null Parent.
        /// </summary>
        public static List<TTWCXF_C1.Core.WCCategory> GetCategoryList(string connStr)
        {
            using (var db = GetDbContext(connStr))
            {
                var cateRepo = new CategoryRepository(db);
                var categories = cateRepo.GetChildren(null).OrderBy(c => c.CategoryName).ToList();

                var roots = categories.Select(c => new TTWCXF_C1.Core.WCCategory()
                {
                    Guid = c.Guid,
                    Name = c.CategoryName,
                    Parent = null
                }).ToList();

                roots.ForEach(c =>
                {
                    GetCategoryTree(cateRepo, c);
                });

                return roots;
            }
        }

        /// <summary>
        /// Checks, on a pool thread, that a saved import can be resumed. It looks up the file log
        /// by connection, path and header MD5 and reads the stored setting: ReCreate always passes,
        /// ToCategory passes only while the target category still exists. A missing setting or
        /// unknown option throws, and the exception reaches the caller through the await.
        /// </summary>
        public async Task<RetCode> CheckResumeSetting(string connStr, string wcxfPath)
        {
            var ret = await Task.Run(() =>
            {
                TTWCXFCore_C1 wcxf = new TTWCXFCore_C1();
                FileAdapter fileAdp = new FileAdapter();
                try
                {
                    // Make sure file is opened.
                    wcxf.OpenFile(wcxfPath);

                    string fileMD5 = wcxf.ComputeHeaderMD5();
                    fileAdp.Open();
                    var fileLog = fileAdp.OpenFile(connStr, wcxfPath, fileMD5);
                    var setting = fileLog.GetSetting<WCImportSetting>();
                    if (setting == null)
                    {
                        throw new ArgumentNullException("Failed to load setting.");
                    }

                    if (setting.Option == ImportRangeEnum.ReCreate)
                    {
                        return RetCode.Success;
                    }
                    else if (setting.Option == ImportRangeEnum.ToCategory)
                    {
                        var bret = IsCategoryExist(connStr, setting.ToCategoryGuid);
                        if (!bret)
                        {
                            return RetCode.Failed_InvalidResumeNotFoundCategory;
                        }
                        return RetCode.Success;
                    }

                    throw new NotSupportedException("Invalid import range option.");
                }
                finally
                {
                    // Runs even when the lookup throws, so both the WCXF reader and the file
                    // adapter are released on every path.
                    wcxf.Dispose();
                    fileAdp.Close();
                }
            });
            return ret;
        }

        /// <summary>
        /// Resume is needed when a file log exists for this path and header MD5. GetFileID returns
        /// FileAdapter.InvalidID when there is none.
        /// </summary>
        public bool IsNeedResume(string connStr, string wcxfPath)
        {
            // The MD5 covers only the file header, so the same path with a different header finds
            // no log and needs no resume.
            using (var wcxf = new TTWCXFCore_C1())
            {
                // Make sure file is opened.
                var succ = wcxf.OpenFile(wcxfPath);

                if (!succ)
                {
                    throw new ArgumentException("Failed to open the file.");
                }

                // Get file md5.
                string fileMD5 = wcxf.ComputeHeaderMD5();

                var fileId = FileAdapter.GetFileID(connStr, wcxfPath, fileMD5);

                // Check if it is need resume or not.
                return fileId != FileAdapter.InvalidID;
            }
        }

        /// <summary>
        /// Runs a fresh import of every card into one chosen category. It fails fast with a
        /// distinct code if the connection cannot be opened or the file cannot be read. The reader
        /// is disposed in finally only after the awaited worker has finished, so it stays open for
        /// the whole run.
        /// </summary>
        public async Task<RetCode> ImportWCXFToSelCategory(string connStr, string wcxfPath, Guid toCategoryGuid, Func<int, int, bool> progress)
        {
            var ret = RetCode.Failed;

            var isConnStrValid = IsConnectionStringValid(connStr);
            if (!isConnStrValid)
            {
                log.Error(kError_InvalidConnectionString);
                return RetCode.Failed_InvalidConnectionString;
            }

            TTWCXFCore_C1 wcxf = new TTWCXFCore_C1();
            try
            {
                var isOpen = wcxf.OpenFile(wcxfPath);
                if (!isOpen)
                {
                    log.Error(kError_InvalidWCXFPath);
                    return RetCode.Failed_InvalidWCXFPath;
                }

                var oneSetting = new WCImportSetting();
                oneSetting.ConnectionString = connStr;
                oneSetting.FilePath = wcxfPath;
                oneSetting.MD5 = wcxf.ComputeHeaderMD5();
                // Recording ToCategory with its guid lets a later resume send the remaining cards
                // to the same category.
                oneSetting.Option = ImportRangeEnum.ToCategory;
                oneSetting.ToCategoryGuid = toCategoryGuid;

                this.ImportSetting = oneSetting;

                ret = await Task.Run(() =>
                {
                    return ImportWCXFToDatabase(wcxf, oneSetting, toCategoryGuid, progress);
                });
            }
            finally
            {
                wcxf.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Worker for a fresh import into one category. It creates or reopens the file log, stores
        /// the setting, marks the start and clears earlier record marks, so every card is imported
        /// anew. Each card is then written with its log-record guid, and the end mark is written
        /// only when the loop finishes without cancellation.
        /// </summary>
        private static RetCode ImportWCXFToDatabase(TTWCXFCore_C1 wcxf, WCImportSetting setting, Guid toCateGuid, Func<int, int, bool> progress)
        {
            RetCode ret = RetCode.Failed;

            FileAdapter fileAdp = new FileAdapter();
            try
            {
                fileAdp.Open();

                var connStr = setting.ConnectionString;
                var fileLog = fileAdp.CreateOrOpenFile(connStr, setting.FilePath, setting.MD5);

                //儲存  輸入範圍設定
                fileLog.SetSetting<WCImportSetting>(setting);

                fileAdp.WriteStart(fileLog);

                // Clearing the record marks after the start mark makes this run ignore any cards
                // done by an earlier import of the same file.
                fileAdp.CleanRecords(fileLog);

                bool go = true;
                int rcdCount = wcxf.Header.CardCount;
                Action<TTWCXFRecord_C1> myAct = null;
                for (int idx = 0; idx < rcdCount; idx++)
                {
                    myAct = (rcd) =>
                    {
                        if (!go)
                        {
                            return;
                        }

                        using (var db = GetDbContext(connStr))
                        {
                            var cntRepo = new ContactRepository(db);
                            var cateRepo = new CategoryRepository(db);

                            string uniqueID = rcd.UniqueID;
                            // The contact's guid comes from the log record, so the log and the
                            // contact row share one key.
                            var record = fileAdp.CreateOrGetRecord(fileLog, uniqueID);
                            fileAdp.StartImportRecord(record);
                            Guid recordGuid = record.NewRecordGuid;

                            WCContact myNewContact = rcd.ToWCContact(recordGuid);

                            cntRepo.AddOrUpdate(myNewContact);
                            cateRepo.AddContact(toCateGuid, recordGuid);

                            cntRepo.SaveChanges();
                            ImportWCXFImagesToWCContact(rcd, cntRepo, recordGuid);

                            // Reached only after the contact, the category link and the images are
                            // saved; an exception earlier on leaves this record without the call.
                            fileAdp.EndImportRecord(record);
                        }

                        // Unlike the console path, progress is called without a null check, so
                        // these workers need a non-null callback.
                        go = progress(idx + 1, rcdCount);

                        // The 10 ms pause adds about 10 seconds per 1,000 cards.
                        Thread.Sleep(10);
                    };

                    // The return value is ignored here, so the loop always makes CardCount calls,
                    // even when the reader stops yielding records.
                    wcxf.ReadOneRecord(myAct);
                }

                // Cancelling returns before WriteEnd, so the log keeps a start without an end; the
                // finally still closes the adapter.
                if (!go)
                {
                    return RetCode.Failed_ProcessCancelled;
                }

                fileAdp.WriteEnd(fileLog);

                ret = RetCode.Success;
            }
            finally
            {
                fileAdp.Close();
            }

            return ret;
        } 

        /// <summary>
        /// Stores the card's ID photo, front and rear images in that order, skipping any that are
        /// null. Each image gets up to 20 attempts 500 ms apart, about 10 seconds at most, before
        /// the last exception is thrown to the caller.
        /// </summary>
        private static void ImportWCXFImagesToWCContact(TTWCXFRecord_C1 rcd, ContactRepository cntRepo, Guid cntGuid)
        {
            Exception latestEx = null;

            var imageTypeAndFields = new Tuple<TTImageField, WCCContactImageType>[]
            {
                Tuple.Create(rcd.IDPhoto, WCCContactImageType.IDPhoto),
                Tuple.Create(rcd.FrontCard, WCCContactImageType.FrontCard),
                Tuple.Create(rcd.RearCard, WCCContactImageType.RearCard)
            };

            TTImageField img;
            int i;
            foreach (var item in imageTypeAndFields)
            {
                if (item.Item1 == null) continue;

                img = item.Item1;

                i = 0;
                while (i < 20)
                {
                    try
                    {
                        // Every attempt saves one image with its recognition language id through
                        // the caller's context.
                        cntRepo.CreateImage(cntGuid, item.Item2, img.RecognLangID, img.RawBytes);
                        cntRepo.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        i++;
                        Thread.Sleep(500);
                        latestEx = ex;
                        continue;
                    }

                    break;
                }

                // i reaches 20 only after twenty failed attempts; success on the third attempt
                // leaves i at 2 and breaks without throwing.
                if (i >= 20 && latestEx != null) {
                    throw latestEx;
                }
            }
        }

        /// <summary>
        /// Resumes an import whose setting is already in the file log: it checks the connection,
        /// opens the file and runs ImportWCXF_Resume on a pool thread, disposing the reader after
        /// that work ends.
        /// </summary>
        public async Task<RetCode> ImportWCXFResume(string connStr, string wcxfPath, Func<int, int, bool> reportProgress)
        {
            var ret = RetCode.Failed;

            Func<RetCode> myFun = null;

            var isConnStrValid = IsConnectionStringValid(connStr);
            if (!isConnStrValid)
            {
                log.Info(kError_InvalidConnectionString);
                return RetCode.Failed_InvalidConnectionString;
            }

            TTWCXFCore_C1 wcxf = new TTWCXFCore_C1();
            try
            {
                var isOpen = wcxf.OpenFile(wcxfPath);
                if (!isOpen)
                {
                    log.Error(kError_InvalidWCXFPath);
                    return RetCode.Failed_InvalidWCXFPath;
                }
                if (myFun == null)
                {
                    myFun = () => { return ImportWCXF_Resume(wcxf, connStr,reportProgress); };
                }
                ret = await Task.Run(myFun);
            }
            finally
            {
                wcxf.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Worker for a resume. It reopens the existing file log instead of creating one, and it
        /// does not clear the record marks, so cards that IsSkipRecord reports are passed over. The
        /// target category follows the stored option, and the end mark is written only when every
        /// card has been handled without cancellation.
        /// </summary>
        private static RetCode ImportWCXF_Resume(TTWCXFCore_C1 wcxf, string connStr, Func<int, int, bool> progress)
        {
            RetCode ret = RetCode.Failed;

            FileAdapter fileAdp = new FileAdapter();
            try
            {
                fileAdp.Open();

                // The log is looked up by the reader's path and the header MD5, the same key the
                // first import stored it under.
                string fileMD5 = wcxf.ComputeHeaderMD5();
                var fileLog = fileAdp.OpenFile(connStr, wcxf.WCXFPath, fileMD5);
                // The setting is used without a null check; CheckResumeSetting performs the same
                // lookup and rejects a missing setting, so calling it first catches that case
                // before any card is processed.
                var setting = fileLog.GetSetting<WCImportSetting>();

                fileAdp.WriteStart(fileLog);

                // Evaluated per card. ReCreate derives a category from that card's groups,
                // ToCategory reuses the stored guid, and any other option throws inside the card
                // callback.
                Func<TTWCXFRecord_C1, CategoryRepository, Guid> getCateGuid = (rcd, cateRepo) =>
                {
                    Guid toCateGuid = Guid.Empty;
                    switch (setting.Option)
                    {
                        case ImportRangeEnum.ReCreate:
                            toCateGuid = DecideToCategory(rcd, cateRepo);
                            break;
                        case ImportRangeEnum.ToCategory:
                            toCateGuid = setting.ToCategoryGuid;
                            break;
                        default:
                            throw new NotSupportedException("invaild importing range option.");
                    }
                    return toCateGuid;
                };

                bool go = true;
                int rcdCount = wcxf.Header.CardCount;
                Action<TTWCXFRecord_C1> myAct = null;
                for (int idx = 0; idx < rcdCount; idx++)
                {
                    myAct = (rcd) =>
                    {
                        if (!go)
                        {
                            return;
                        }

                        using (var db = GetDbContext(connStr))
                        {
                            var cntRepo = new ContactRepository(db);
                            var cateRepo = new CategoryRepository(db);

                            string uniqueID = rcd.UniqueID;
                            bool isSkip = fileAdp.IsSkipRecord(fileLog, uniqueID);
                            if (isSkip)
                            {
                                // A skipped card still advances progress, so the callback receives
                                // the full count, but it skips the 10 ms pause.
                                go = progress(idx + 1, rcdCount);
                                return;
                            }

                            var record = fileAdp.CreateOrGetRecord(fileLog, uniqueID);
                            fileAdp.StartImportRecord(record);
                            // A resumed card reuses the guid in its record log, so a contact saved
                            // before the interruption is updated rather than created again.
                            Guid newGuid = record.NewRecordGuid;

                            WCContact myNewContact = rcd.ToWCContact(newGuid);

                            cntRepo.AddOrUpdate(myNewContact);

                            Guid toCateGuid = getCateGuid(rcd, cateRepo);
                            cateRepo.AddContact(toCateGuid, newGuid);

                            cntRepo.SaveChanges();
                            ImportWCXFImagesToWCContact(rcd, cntRepo, newGuid);

                            fileAdp.EndImportRecord(record);
                        }

                        go = progress(idx + 1, rcdCount);

                        Thread.Sleep(10);
                    };

                    wcxf.ReadOneRecord(myAct); //Big time eater
                }

                if (!go)
                {
                    return RetCode.Failed_ProcessCancelled;
                }

                fileAdp.WriteEnd(fileLog);

                ret = RetCode.Success;
            }
            finally
            {
                fileAdp.Close();
            }

            return ret;
        }

        /// <summary>
        /// Imports every card into a category derived from its own group (the ReCreate option),
        /// storing Guid.Empty as the target because none is fixed in advance.
        /// </summary>
        public async Task<RetCode> ImportWCXFWithCateName(string connStr, string wcxfPath, Func<int, int, bool> reportProgress)
        {
            var ret = RetCode.Failed;

            var isConnStrValid = IsConnectionStringValid(connStr);
            if (!isConnStrValid)
            {
                log.Info(kError_InvalidConnectionString);
                return RetCode.Failed_InvalidConnectionString;
            }

            //匯入更新資料庫還是有新增時附加類別名來分群…匯入WCXF時以這個方式
            var wcxf = new TTWCXFCore_C1();
            var isOpen = wcxf.OpenFile(wcxfPath);
            if (!isOpen)
            {
                log.Error(kError_InvalidWCXFPath);
                return RetCode.Failed_InvalidWCXFPath;
            }

            var oneSetting = new WCImportSetting();
            oneSetting.ConnectionString = connStr;
            oneSetting.FilePath = wcxfPath;
            oneSetting.MD5 = wcxf.ComputeHeaderMD5();
            oneSetting.Option = ImportRangeEnum.ReCreate;
            oneSetting.ToCategoryGuid = Guid.Empty;

            this.ImportSetting = oneSetting;

            ret = await Task.Run(() =>
            {
                return ImportWCXFToDatabase_v2(wcxf, oneSetting, reportProgress);
            });

            return ret;
        }

        /// <summary>
        /// Same flow as ImportWCXFToDatabase (store setting, start mark, clear record marks,
        /// per-card write, end mark), except that each card's category comes from DecideToCategory.
        /// </summary>
        private static RetCode ImportWCXFToDatabase_v2(TTWCXFCore_C1 wcxf, WCImportSetting setting, Func<int, int, bool> progress)
        {
            RetCode ret = RetCode.Failed;

            FileAdapter fileAdp = new FileAdapter();
            try
            {
                fileAdp.Open();

                var connStr = setting.ConnectionString;
                var fileLog = fileAdp.CreateOrOpenFile(connStr, setting.FilePath, setting.MD5);

                fileLog.SetSetting<WCImportSetting>(setting);

                fileAdp.WriteStart(fileLog);

                fileAdp.CleanRecords(fileLog);

                bool go = true;
                int rcdCount = wcxf.Header.CardCount;
                Action<TTWCXFRecord_C1> myAct = null;

                for (int idx = 0; idx < rcdCount; idx++)
                {
                    myAct = (rcd) =>
                    {
                        if (!go)
                        {
                            return;
                        }

                        using (var db = GetDbContext(connStr))
                        {
                            var cntRepo = new ContactRepository(db);
                            var cateRepo = new CategoryRepository(db);

                            string uniqueID = rcd.UniqueID;
                            var record = fileAdp.CreateOrGetRecord(fileLog, uniqueID);
                            fileAdp.StartImportRecord(record);
                            Guid newGuid = record.NewRecordGuid;

                            WCContact myNewContact = rcd.ToWCContact(newGuid);

                            cntRepo.AddOrUpdate(myNewContact);

                            // The category is resolved on the same context as the contact, before
                            // SaveChanges, so it may create new categories as cards arrive.
                            Guid toCateGuid = DecideToCategory(rcd, cateRepo);
                            cateRepo.AddContact(toCateGuid, newGuid);

                            cntRepo.SaveChanges();
                            ImportWCXFImagesToWCContact(rcd, cntRepo, newGuid);

                            fileAdp.EndImportRecord(record);
                        }

                        go = progress(idx + 1, rcdCount);

                        Thread.Sleep(10);
                    };

                    wcxf.ReadOneRecord(myAct); 
                }

                if (!go)
                {
                    return RetCode.Failed_ProcessCancelled;
                }

                fileAdp.WriteEnd(fileLog);

                ret = RetCode.Success;
            }
            finally
            {
                fileAdp.Close();
            }

            return ret;
        }

        /// <summary>
        /// Group names treated as "unfiled"; they are compared after lowercasing, so "UNFILED"
        /// matches too.
        /// </summary>
        private static HashSet<string>
            _reserved_categories = new HashSet<string>() { "未分類", "unfiled", "未分类" };

        /// <summary>
        /// Null or empty names also count as unfiled, sending such cards to the dated default
        /// category.
        /// </summary>
        private static bool IsUnfiledCategoryName(string categoryName)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                return true;
            }

            categoryName = categoryName.ToLowerInvariant();
            var ret = _reserved_categories.Contains(categoryName);
            return ret;
        }

        /// <summary>
        /// Only the card's first group counts. If that group is missing or named as unfiled, the
        /// card goes to "Unfiled_" followed by today's UTC date in year_month_day form. Because the
        /// date is UTC, cards imported close to local midnight may land under a neighbouring day's
        /// name.
        /// </summary>
        private static Guid DecideToCategory(TTWCXFRecord_C1 wcxf, CategoryRepository cateRepo)
        {
            var unfiledCatePath = "Unfiled_" + DateTime.UtcNow.Date.ToString("yyyy_MM_dd");
            string groupStr = unfiledCatePath;
            if (wcxf.Groups != null && wcxf.Groups.Any())
            {
                var firstOne = wcxf.Groups.FirstOrDefault();
                var isUnfiled = IsUnfiledCategoryName(firstOne);
                if (!isUnfiled)
                {
                    groupStr = firstOne;
                }
            }

            // Splits on both kinds of slash and drops empty parts, so "Sales//North/" gives
            // ["Sales", "North"]; the dated default has no slash and stays a single segment.
            var paths = groupStr.Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            var retCate = cateRepo.CreateOrGetCategoryByPath(paths);
            return retCate.Guid;
        }

        public async Task<RetCode> CleanAllFavoriteContacts(string connStr,Func<int, int, bool> reportProgress)
        {
            var ret = await Task.Run(() =>
            {
                return RetCode.Success;
            });

            return ret;
        }

        // Due to original master data can't support nasty current V2.5 category structure, 
        // we must clean all nodes under root before calling import method.
        // This function is used by 特殊情況移行語法.
        public async Task<RetCode> CleanOriginalCategoriesAndContacts(string connStr, Func<int, int, bool> reportProgress)
        {
            // Deletes the root's direct child categories one by one, reporting (0, total) first
            // and then after each deletion. A false from the callback stops further deletions, but
            // SaveChanges still commits those already queued, and the result is then
            // Failed_ProcessCancelled. Example: with five categories and a false after the third,
            // three deletions are saved.
            var ret = await Task.Run(() =>
            {
                var retCode = RetCode.Success;

                using (var db = GetDbContext(connStr))
                {
                    var cateRepo = new CategoryRepository(db);
                    var rootCate = cateRepo.GetRoot();
                    var categories = cateRepo.GetChildren(rootCate).ToList();

                    // We have nothing to clean so return.
                    int total = categories.Count;
                    // With no children, the method returns Success without calling the progress
                    // callback.
                    if (total == 0)
                    {
                        return retCode;
                    }

                    bool go = true;
                    int idx = 0;
                    go = reportProgress(0, total);
                    while (idx < total && go != false)
                    {
                        var oneCate = categories[idx];
                        cateRepo.Delete(oneCate);
                        idx++;
                        go = reportProgress(idx, total);
                    }

                    db.SaveChanges();


                    if (!go)
                    {
                        retCode = RetCode.Failed_ProcessCancelled;
                    }
                }

                return retCode;
            });

            return ret;
        }

        public static bool ExportWCXF()
        {
            throw new NotImplementedException("Undefined on spec.");
        }
    }
}
