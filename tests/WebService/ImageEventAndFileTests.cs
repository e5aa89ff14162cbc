/*
 * Covers contact images, chunked event file transfer, contact events and the first step of card
 * file imports through Api, each test on a fresh database signed in as the admin. Photo builds a
 * small JPEG in memory, and NewContact reuses CategoryAndContactTests' helpers to put a contact
 * under a new top category. The event test chains its steps. The path returned by the upload's end
 * call is downloaded again and also attached as an event image. Every edit action in the event
 * session carries the begin token and one event guid before the commit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using WCWebService.Models.ContactImage;
using WCWebService.Models.FileUpload;
using Xunit;

namespace Tests.WebService
{
    [Collection("Database")]
    public class ImageEventAndFileTests
    {
        private static byte[] Photo()
        {
            // A one-colour bitmap encoded as JPEG gives a real image file; the transfer test
            // compares these exact bytes.
            using (var bitmap = new Bitmap(64, 48))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static WSGuid NewContact(Api api)
        {
            var category = CategoryAndContactTests.TopCategory(api, "Cards");
            return CategoryAndContactTests.CreateContact(api, category, "Bob").Guid;
        }

        // Job 6: an image is added to a contact, read back and deleted against its
        // row version.
        [Fact]
        public void ImageIsAddedReadAndDeleted()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                var contact = NewContact(api);
                var image = new WSContactImage { ContactGuid = contact, ImageType = WSImageType.FrontCard, RawData = Photo() };
                // add takes a list and answers once for each image, and Single asserts there is
                // exactly one answer.
                var added = api.Post<WSMultiEntryInfoResult>("api/image/add", new WSMultiAddImageRequest { Images = new[] { image } }).ResultSet.Single();
                Assert.True(added.Success, added.Desc);

                // The Large subtype is requested, and only the image type and non-empty data are
                // checked.
                var get = new WSMultiGetImageRequest { RequestSet = new[] { new WSGetImageRequest { Guid = added.Guid, ImageSubType = WSImageSubType.Large } } };
                var read = api.Post<WSMultiImageResult>("api/image/get", get).ResultSet.Single();
                Assert.True(read.Success, read.Desc);
                Assert.Equal(WSImageType.FrontCard, read.Image.ImageType);
                Assert.NotEmpty(read.Image.RawData);

                var stale = new WSMultiDeleteImageRequest { RequestSet = new[] { new WSDelImageRequest { Guid = added.Guid, RowVersion = "stale" } } };
                // Image deletes report a stale version as INVALID_ROW_VERSION, a different code
                // from the contact and category endpoints.
                Assert.Equal(WSRetCode.INVALID_ROW_VERSION, api.Post<WSMultiGuidResult>("api/image/delete", stale).ResultSet.Single().RetCode);
                var delete = new WSMultiDeleteImageRequest { RequestSet = new[] { new WSDelImageRequest { Guid = added.Guid, RowVersion = added.RowVersion } } };
                Assert.True(api.Post<WSMultiGuidResult>("api/image/delete", delete).ResultSet.Single().Success);
                // Once deleted, the same get request answers OBJECT_IS_DELETED.
                Assert.Equal(WSRetCode.OBJECT_IS_DELETED, api.Post<WSMultiImageResult>("api/image/get", get).ResultSet.Single().RetCode);
            }
        }

        // Jobs 7 and 8: an event file is uploaded in chunks, downloaded again, and an event with its
        // text and that image is edited in a session, committed and read back.
        [Fact]
        public void EventWithAnUploadedImageIsCommittedAndReadBack()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                var contact = NewContact(api);
                var bytes = Photo();

                // up_begin declares the total size and a chunk size of 1024, and the loop below
                // must send every chunk.
                var up = api.Post<WSBaseFileTokenResult>("api/event_file/up_begin", new WSFile { FileName = "note.jpg", FileSize = bytes.Length, ChunkSize = 1024 });
                Assert.True(up.Success, up.Desc);
                // For a 2500-byte file, i runs 0, 1 and 2, and the last chunk holds 452 bytes
                // because Take stops at the end.
                for (int i = 0; i * 1024 < bytes.Length; i++)
                {
                    var chunk = bytes.Skip(i * 1024).Take(1024).ToArray();
                    Assert.True(api.Post<WSResult>("api/event_file/up_file", new WSChunk { Token = up.Token, Index = i, Bytes = chunk }).Success);
                }
                // up_end returns the stored path, which is used both for the download and as the
                // event image.
                var path = api.Post<WSFileUploadEndResult>("api/event_file/up_end", up.Token).UploadedFilePath;
                // 1 << 20 is 1 MiB, larger than the photo, so the whole file comes back as chunk
                // 0.
                var down = api.Post<WSDownloadFileBeginResult>("api/event_file/down_begin", new WSDownloadFile { FilePath = path, ChunkSize = 1 << 20 });
                Assert.True(down.Success, down.Desc);
                Assert.Equal(bytes, api.Post<WSChunkResult>("api/event_file/down_file", new WSChunkInfo { Token = down.Token, Index = 0 }).Chunk.Bytes);
                Assert.True(api.Post<WSResult>("api/event_file/down_end", down.Token).Success);

                // The edit session's token comes back as RequestToken, and each action must repeat
                // it.
                var session = api.Post<WSTokenResult>("api/event/begin", new WSContactEventEditBeginRequest { ContactGuid = contact }).RequestToken;
                var eventGuid = new WSGuid(Guid.NewGuid());
                // The actions are sent in this order: Add creates the event, UpdateEvent sets its
                // text, AddImage attaches the uploaded file under a new image guid, and Complete
                // ends the edits.
                var actions = new[]
                {
                    new WSContactEventEditActionRequest { ActionType = WSContactEventActionType.Add },
                    new WSContactEventEditActionRequest { ActionType = WSContactEventActionType.UpdateEvent, UpdateEventText = "Met at the fair" },
                    new WSContactEventEditActionRequest { ActionType = WSContactEventActionType.AddImage, ContactEventImageGuid = new WSGuid(Guid.NewGuid()), UploadedEventImageFilename = path },
                    new WSContactEventEditActionRequest { ActionType = WSContactEventActionType.Complete },
                };
                foreach (var action in actions)
                {
                    // The loop fills in the token and event guid, so every action targets the same
                    // session and event.
                    action.RequestToken = session;
                    action.ContactEventGuid = eventGuid;
                    var done = api.Post<WSContactEventEditActionResult>("api/event/upload", action);
                    // The action type prefixes the message, so a failure names its step.
                    Assert.True(done.Success, action.ActionType + ": " + done.Desc);
                }
                Assert.True(api.Post<WSResult>("api/event/commit", new WSGuidRequest { Guid = session }).Success);

                // The event is read back by contact, and Single asserts that exactly one was
                // saved.
                var events = api.Post<WSMultiContactEventResult>("api/event/get_by_cnt", new WSGetEventsByContactRequest { ContactGuid = contact });
                var saved = events.ResultSet.Single();
                Assert.Equal("Met at the fair", saved.ContentText);
                Assert.Single(saved.Images);
                // Only a positive file limit is checked.
                Assert.True(api.Get<WSContactEventFileLimitResult>("api/event/get_file_limit").MaxNum > 0);

            }
        }

        [Fact]
        public void EventFileOutsideTheStoreAndUnknownTokensAreRefused()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                // A path outside the event store is refused at down_begin.
                var outside = api.Post<WSDownloadFileBeginResult>("api/event_file/down_begin", new WSDownloadFile { FilePath = "/etc/passwd", ChunkSize = 1024 });
                Assert.False(outside.Success);
                var unknown = new WSFileToken { Token = Guid.NewGuid().ToString("N") };
                // An unknown token gives InvalidFileToken, while an empty chunk gives
                // InvalidClientData.
                Assert.Equal(WSRetCode.InvalidFileToken, api.Post<WSResult>("api/event_file/up_file", new WSChunk { Token = unknown, Index = 0, Bytes = new byte[] { 1 } }).RetCode);
                Assert.Equal(WSRetCode.InvalidClientData, api.Post<WSResult>("api/event_file/up_file", new WSChunk()).RetCode);
            }
        }

        // Job 9: a card file import starts in the caller's own root category; an account without
        // one, or a request without a file, is refused before any file is made.
        [Fact]
        public void CardFileImportNeedsTheAccountsRootAndAFile()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                var info = new WSFileInfo { FileName = "cards.wcxf", FileSize = 10, ChunkSize = 10, ChunkTotal = 1, FileType = WSFileType.Wcxf, WCXFInfo = new WSWCXFInfo { CardCounts = 1 } };
                // The seeded admin has no root category, so even a well-formed wcxf request is
                // refused with AccountHasNoRootCategory.
                Assert.Equal(WSRetCode.AccountHasNoRootCategory, api.Post<WSFileTokenResult>("api/file/begin", info).RetCode);
                // An empty WSFileInfo is refused as InvalidRequestContent.
                Assert.Equal(WSRetCode.InvalidRequestContent, api.Post<WSFileTokenResult>("api/file/begin", new WSFileInfo()).RetCode);
                // A commit with an unknown token gives InvalidFileTokenError, a different code
                // from event_file's InvalidFileToken.
                Assert.Equal(WSRetCode.InvalidFileTokenError, api.Post<WSResult>("api/file/commit", new WSFileToken { Token = "unknown" }).RetCode);
            }
        }
    }
}
