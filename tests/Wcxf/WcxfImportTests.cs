/*
 * Tests the card file import in three ways: running the importer executable directly, checking its
 * error exit codes, and going from an API upload through the job service's worker. The job service
 * fixture is created once and shared by all tests in the class. Run starts the executable under
 * mono with a serialized job and returns its exit code. Job points the importer at the test's
 * SQLite file. AddAccount gives a new account its own root category, WriteSample writes a two-card
 * file with a JPEG image, and AssertImported checks the categories, cards and image that should
 * result from that file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PPWcxf2Wcc;
using Tests.Data;
using Tests.Jobs;
using Tests.Native;
using Tests.WebService;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WSResult = WCWebService.Models.Base.WSResult;
using WCWebService.Models.FileUpload;
using WSJobService.Model;
using Xunit;

namespace Tests.Wcxf
{
    /// <summary>
    /// The card file import: 015's PPWcxf2Wcc.exe, as 019 starts it for 007's WCXF worker, reads a
    /// file written through 012's façade through 021 into an account's own root category and sends
    /// the summary to the running job service; and the whole chain from 027's api/file.
    /// </summary>
    [Collection("Database")]
    public class WcxfImportTests : IClassFixture<JobServiceFixture>
    {
        private readonly JobServiceFixture _f;

        public WcxfImportTests(JobServiceFixture fixture)
        {
            _f = fixture;
        }

        private static int Run(WSJobInfo job)
        {
            string exe = Path.Combine(JobServiceFixture.Here, "PPWcxf2Wcc.exe");
            // The job is serialized onto the command line, and the path to the executable is
            // quoted.
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + job.SerializeTo()) { UseShellExecute = false }))
            {
                p.WaitForExit();
                // The exit code is reinterpreted as a signed byte, so an exit status of 255
                // becomes -1 before it is compared with the return codes.
                return (sbyte)p.ExitCode;
            }
        }

        /// <summary>
        /// BinaryGUID=False makes System.Data.SQLite read and write GUIDs as text in the same
        /// wcc.db the test uses. ByWCXFCategory asks for the file's category path, which
        /// AssertImported checks as Clients/Taipei.
        /// </summary>
        private static WSJobInfo Job(WccDb w, Guid account, string path) => new WSJobInfo
        {
            Token = Guid.NewGuid().ToString("N"),
            AccountGuid = account,
            MainDBConnectionString = "Data Source=" + Path.Combine(w.Folder, "wcc.db") + ";BinaryGUID=False",
            WCXFFilePath = path,
            ByWCXFCategory = true
        };

        /// <summary>A non-admin account whose own root is a new top category.</summary>
        private static Account AddAccount(WCCDbContext db, ContactCategory root)
        {
            var categories = new CategoryRepository(db);
            // The new category is inserted under the global root before the account is saved and
            // linked to it.
            Assert.Equal(RetCode.True, categories.InsertTo(categories.GetRoot(), root));
            var account = new Account("bob", "bob-pass1");
            db.Set<Account>().Add(account);
            db.SaveChanges();
            // The account is saved first, and only then is the new category made its own root.
            Assert.Equal(RetCode.True, new AccountRepository(db).SetAccountMyRootCategory(account.Guid, root.Guid));
            return account;
        }

        private static void WriteSample(string path)
        {
            // A blank 64×40 bitmap saved as JPEG gives the sample real image bytes for its first
            // card.
            using (var bmp = new Bitmap(64, 40))
            using (var jpeg = new MemoryStream())
            {
                bmp.Save(jpeg, ImageFormat.Jpeg);
                WcxfFacadeTests.WriteSample(path, jpeg.ToArray());
            }
        }

        /// <summary>The first card with its image under the file's path Clients\Taipei, the second in the root.</summary>
        private static void AssertImported(WCCDbContext db, Guid root)
        {
            var categories = new CategoryRepository(db);
            // Single requires exactly one child under the account's root and exactly one under
            // that child.
            var clients = categories.GetChildren(root).Single();
            var taipei = categories.GetChildren(clients.Guid).Single();
            Assert.Equal("Clients/Taipei", clients.CategoryName + "/" + taipei.CategoryName);
            // Exactly one card is mapped to Taipei; that card has the image.
            Guid first = db.Set<ContactCategoryMap>().Single(m => m.CategoryGuid == taipei.Guid).ContactGuid;
            Assert.Equal("王", new ContactRepository(db).GetByGuid(first).Names.Single().LastName);
            Assert.Equal(WCCContactImageType.FrontCard, db.Set<ContactImage>().Single(i => i.ContactGuid == first).ImageType);
            // The second card is the only one mapped directly to the root.
            Assert.Single(db.Set<ContactCategoryMap>().Where(m => m.CategoryGuid == root));
        }

        [Fact]
        public void CardsWithTheirCategoryAndImageAreImportedIntoTheAccount()
        {
            // Jobs from earlier tests are cleared so the summary read at the end belongs to this
            // job.
            _f.Host.ClearJobs();
            using (var w = new WccDb())
            {
                var root = new ContactCategory("Bob");
                var bob = AddAccount(w.Db, root);
                string path = Path.Combine(w.Folder, "cards.wcxf");
                WriteSample(path);
                var job = Job(w, bob.Guid, path);
                // The main task is registered with the host and the job is queued before the
                // importer runs, so the importer's summary has a task to land in.
                _f.Host.AddMainTask(job.MainDBConnectionString, job.Token, path, false);
                new WSJobClient.WSJobClient().AddTaskInQueue(new WSJobInfoRequest { Token = new WSToken(job.Token), JobInfo = job });

                Assert.Equal(ProcessReturnCode.DEF_Success, Run(job));

                // The importer moved the root's nested-set bounds in its own process.
                w.Db.Entry(root).Reload();
                AssertImported(w.Db, root.Guid);
                // The summary ends in 2 done, 0 failed and 2 in total, the same counts that the
                // API test reads from the status.
                Assert.EndsWith("|2/0/2|", _f.Host.MainTask(job.MainDBConnectionString, job.Token));
            }
        }

        [Fact]
        public void MissingFileAndBadAccountGiveTheirExitCodes()
        {
            using (var w = new WccDb())
            {
                // Both the file and the account are bad here; the missing file is the error that
                // gets reported.
                Assert.Equal(ProcessReturnCode.DEF_Error_WCXFNotExist, Run(Job(w, Guid.NewGuid(), Path.Combine(w.Folder, "missing.wcxf"))));

                string path = Path.Combine(w.Folder, "cards.wcxf");
                WriteSample(path);
                // The administrator is no account to import into.
                Assert.Equal(ProcessReturnCode.DEF_Error_InvalidAccountGuid, Run(Job(w, w.Admin, path)));
                // The rejected run mapped no card to any category.
                Assert.Empty(w.Db.Set<ContactCategoryMap>());
            }
        }

        [Fact]
        public void CardFileUploadedThroughTheApiIsImportedByTheJobServiceAndReported()
        {
            _f.Host.ClearJobs();
            // The shell folder is created beside the fixture's files and removed in finally
            // whether or not the test passes.
            string shell = Path.Combine(JobServiceFixture.Here, "shell");
            Directory.CreateDirectory(shell);
            try
            {
                // What the build places in shell/ beside the service: 019, 015 and all they load.
                foreach (string file in Directory.GetFiles(JobServiceFixture.Here).Where(f => !f.EndsWith(".pdb")))
                {
                    File.Copy(file, Path.Combine(shell, Path.GetFileName(file)), true);
                }
                using (Api.Database())
                {
                    var root = new ContactCategory("Bob");
                    Account bob;
                    using (var db = new WCCDbContext())
                    {
                        db.Database.Connection.Open();
                        bob = AddAccount(db, root);
                    }
                    // The upload file is written into the fixture's data folder and sent as one
                    // chunk.
                    string path = Path.Combine(_f.DataDir, "upload.wcxf");
                    WriteSample(path);
                    byte[] bytes = File.ReadAllBytes(path);

                    var api = Api.SignedIn(bob.Guid, bob.Name);
                    // One chunk covers the whole file; the info declares two cards and import by
                    // the file's categories.
                    var info = new WSFileInfo { FileName = "cards.wcxf", FileSize = bytes.Length, ChunkSize = bytes.Length, ChunkTotal = 1, FileType = WSFileType.Wcxf, WCXFInfo = new WSWCXFInfo { CardCounts = 2, ByWCXFCategory = true } };
                    // begin returns the token that the upload, the commit and the status query all
                    // use.
                    var begin = api.Post<WSFileTokenResult>("api/file/begin", info);
                    Assert.True(begin.Success, begin.Desc);
                    var upload = api.Post<WSResult>("api/file/upload", new WSChunk { Token = begin.Token, Index = 0, Bytes = bytes });
                    Assert.True(upload.Success, upload.Desc);
                    var commit = api.Post<WSResult>("api/file/commit", begin.Token);
                    Assert.True(commit.Success, commit.Desc);

                    // The worker is run before the status is queried, and the status must already
                    // report Done.
                    _f.Host.RunWcxfWorker();

                    var status = api.Post<WSFileResult>("api/file/status?type=" + (int)WSFileQueryType.WSFileQueryGeneral, begin.Token);
                    Assert.Equal(WSFileStatus.Done, status.Status);
                    // Done, failed and total match the two cards in the sample.
                    Assert.Equal(new long[] { 2, 0, 2 }, new[] { status.Info.Done, status.Info.Failed, status.Info.Total });
                    using (var db = new WCCDbContext())
                    {
                        AssertImported(db, root.Guid);
                    }
                }
            }
            finally
            {
                Directory.Delete(shell, true);
            }
        }
    }
}
