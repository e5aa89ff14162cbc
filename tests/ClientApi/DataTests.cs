/*
 * Exercises the client API's data endpoints end to end. Each test opens a scoped test database
 * with Client.Database(), calls Client.Register(true), obtains a token and posts requests through
 * Client.Post. Cards and images are written straight through the repositories by the Card and
 * Image helpers, so the endpoints are checked against data saved outside the API. Jpeg and Width
 * make test pictures of a chosen size and measure them. Results come back in the order of the
 * GUIDs asked for, and unknown or malformed GUIDs get their own per-entry return codes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DorsaNo.Models;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using Xunit;

namespace Tests.ClientApi
{
    /// <summary>The data endpoints (job 2) with a token, the registration enabling the client API.</summary>
    [Collection("Database")]
    public class DataTests
    {
        /// <summary>A card in the public category "Clients", saved as the web API saves one.</summary>
        private static Guid Card(string firstName, Action<WCContact> fill = null)
        {
            using (var db = new WCCDbContext())
            {
                db.Database.Connection.Open();
                var categories = new CategoryRepository(db);
                // Looks up the "Clients" category by name and creates it under the root only when
                // it is absent, so several cards made in one test share one category.
                var clients = db.ContactCategorySet.FirstOrDefault(c => c.CategoryName == "Clients");
                if (clients == null)
                {
                    clients = new ContactCategory("Clients");
                    categories.InsertTo(categories.GetRoot(), clients);
                }
                var contact = new WCContact();
                contact.Names.Add(new WCNameField { FirstName = firstName, LastName = "Lee" });
                if (fill != null)
                    fill(contact);
                // The contact is added with the admin account's GUID as the acting account, before
                // the category link that needs contact.Guid.
                new ContactRepository(db).AddOrUpdate(contact, new AccountRepository(db).GetAdmin().Guid);
                // The link to "Clients" is what the vCard's CATEGORIES line is later checked
                // against. SaveChanges then commits whatever the repository calls left pending in
                // this context.
                categories.AddContact(clients.Guid, contact.Guid);
                db.SaveChanges();
                return contact.Guid;
            }
        }

        /// <summary>
        /// Encodes a blank bitmap of the given size as JPEG. Only the dimensions matter to the
        /// tests, which compare widths read back by Width.
        /// </summary>
        private static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Attaches an image of the given type to a card through the repository and returns the
        /// image's own GUID, which the tests match against endpoint results.
        /// </summary>
        private static Guid Image(Guid card, WCCContactImageType type, byte[] jpeg)
        {
            using (var db = new WCCDbContext())
            {
                var image = new ContactRepository(db).CreateImage(card, type, jpeg);
                db.SaveChanges();
                return image.Guid;
            }
        }

        /// <summary>
        /// Builds a contact request for the given GUIDs in order. The endpoints answer one result
        /// per GUID at the same index, as ResultSet[1] in the contact test shows.
        /// </summary>
        private static WSContactRequest Request(WSToken token, params Guid[] guids)
        {
            return new WSContactRequest { Token = token, ClientTimeUTC = new WSDateTime(DateTime.UtcNow), GuidList = guids.Select(g => new WSGuid(g)).ToList() };
        }

        [Fact]
        public void InfoListPagesContactsAndImagesByModifiedTime()
        {
            // The using scope bounds the test database, so every step and assertion must run
            // inside it.
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();
                var token = client.Obtain();
                var first = Card("Ann");
                var second = Card("Bob");
                var image = Image(second, WCCContactImageType.FrontCard, Jpeg(64, 48));

                // Count = 1 limits the first page to one entry, which must be Ann, saved before
                // Bob.
                var request = new WSInfoListRequest { Type = WSInfoType.ContactInfoCollection, Token = token, ClientTimeUTC = new WSDateTime(DateTime.UtcNow), Count = 1 };
                var page = client.Post<WSInfoListResult>("api/v1/data/info_list", request);
                Assert.True(page.Success, page.Desc);
                Assert.Equal(1, page.ResultSetCount);
                // Entries carry the contact's GUID as a WSGuid, turned back into a Guid with
                // ToGuid for comparison.
                Assert.Equal(first, page.ResultSet[0].Contact.Guid.ToGuid());

                // from the last modified time seen on: that contact again, then the newer ones
                request.FromModifiedTimeUTC = page.ResultSet[0].Contact.ModifiedTimeUTC;
                // With the start time set to Ann's own modified time, the page holds Ann again and
                // then Bob. The bound is therefore inclusive, and a client paging this way sees
                // the boundary entry twice.
                request.Count = 10;
                var next = client.Post<WSInfoListResult>("api/v1/data/info_list", request).ResultSet.Select(r => r.Contact).ToList();
                Assert.Equal(new[] { first, second }, next.Select(c => c.Guid.ToGuid()));
                // Contact entries carry their image info: Bob's single front-card image appears
                // under his entry, the second one.
                Assert.Equal(image, next[1].ImageInfo.Single().Guid.ToGuid());

                // Switching the type lists images rather than contacts, and clearing the start
                // time lists them from the beginning.
                request.Type = WSInfoType.ContactImageInfoCollection;
                request.FromModifiedTimeUTC = null;
                var images = client.Post<WSInfoListResult>("api/v1/data/info_list", request);
                Assert.Equal(WSInfoType.ContactImageInfoCollection, images.Type);
                Assert.Equal(second, images.ResultSet.Single().Image.ContactGuid.ToGuid());
                // A FrontCard image saved through the repository is reported to the client as
                // PhotoImage.
                Assert.Equal(WSContactImageType.PhotoImage, images.ResultSet[0].Image.ImageType);
            }
        }

        [Fact]
        public void ContactGivesTheFieldsOfEachGuidAndNoResultForAnUnknownOne()
        {
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();
                // The label is stored as this marker string and must come back unchanged in the
                // contact result.
                var card = Card("Ann", c => c.Emails.Add(new WCStringField(WCCContactFieldType.Email) { Value = "ann@example.com", Label = "_$<work>$_" }));

                // A random GUID is asked for after the card, giving a second result slot that must
                // carry NoResult.
                var result = client.Post<WSContactListResult>("api/v1/data/contact", Request(client.Obtain(), card, Guid.NewGuid()));

                Assert.True(result.Success);
                var contact = result.ResultSet[0].Contact;
                Assert.Equal("Ann", contact.Names.Single().FirstName);
                Assert.Equal("ann@example.com", contact.Emails.Single().StrValue);
                Assert.Equal("_$<work>$_", contact.Emails[0].Label);
                Assert.False(contact.IsDeleted);
                Assert.Equal(WSRetCode.NoResult, result.ResultSet[1].RetCode);
            }
        }

        [Fact]
        public void VCardHoldsTheFieldsOfTheCard()
        {
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();
                // The card gets one field of each kind so that every vCard property below has a
                // value to check.
                var card = Card("Ann", c =>
                {
                    c.Companies.Add(new WCCompanyField { Name = "Sollano", Department = "Sales", JobTitle = "Manager" });
                    c.Phones.Add(new WCStringField(WCCContactFieldType.Phone) { Value = "0912345678", Label = "_$<mobile>$_" });
                    c.Phones.Add(new WCStringField(WCCContactFieldType.Phone) { Value = "021234567", Label = "_$<workfax>$_" });
                    c.Emails.Add(new WCStringField(WCCContactFieldType.Email) { Value = "ann@example.com", Label = "_$<work>$_" });
                    c.Urls.Add(new WCStringField(WCCContactFieldType.Url) { Value = "http://example.com", Label = "_$<home>$_" });
                    c.Addresses.Add(new WCAddressField { Street = "1 Main St", City = "Taipei", ZIP = "100", Country = "Taiwan", Label = "_$<work>$_" });
                    c.Note.Value = "met at the fair;\r\nbooth 5";
                });
                // An IDPhoto is attached so that the vCard includes a PHOTO line.
                Image(card, WCCContactImageType.IDPhoto, Jpeg(32, 32));

                var result = client.Post<WSContactVCardListResult>("api/v1/data/contact_vcard", Request(client.Obtain(), card));

                var vCard = result.ResultSet.Single().vCard;
                Assert.Equal(card, vCard.Guid.ToGuid());
                // vCardRawData is base64 of UTF-8 text. Splitting on CRLF gives one vCard property
                // per element.
                var lines = Encoding.UTF8.GetString(Convert.FromBase64String(vCard.vCardRawData)).Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Equal(new[] { "BEGIN:VCARD", "VERSION:2.1", "N;CHARSET=utf-8:Lee;Ann;;;" }, lines.Take(3));
                Assert.Contains("ORG;CHARSET=utf-8:Sollano;Sales", lines);
                Assert.Contains("TITLE;CHARSET=utf-8:Manager", lines);
                Assert.Contains("ADR;TYPE=WORK;CHARSET=utf-8:;;1 Main St;Taipei;;100;Taiwan", lines);
                Assert.Contains("TEL;TYPE=CELL;CHARSET=utf-8:0912345678", lines);
                Assert.Contains("TEL;TYPE=FAX;CHARSET=utf-8:021234567", lines);
                Assert.Contains("EMAIL;TYPE=WORK;CHARSET=utf-8:ann@example.com", lines);
                Assert.Contains("URL;TYPE=HOME;CHARSET=utf-8:http://example.com", lines);
                // The note's semicolon is escaped as \; and its CRLF becomes the two characters
                // \n, so the two-line note stays on one property line.
                Assert.Contains("NOTE;CHARSET=utf-8:met at the fair\\;\\nbooth 5", lines);
                // FN is matched loosely, by its prefix and the first name only.
                Assert.Contains(lines, l => l.StartsWith("FN;CHARSET=utf-8:") && l.Contains("Ann"));
                Assert.Contains(lines, l => l.StartsWith("PHOTO;TYPE=JPEG;ENCODING=BASE64:/9j/"));
                Assert.Contains("CATEGORIES;CHARSET=utf-8:Clients", lines);
                // The text ends with END:VCARD followed by two CRLFs, which the split turns into
                // two trailing empty strings.
                Assert.Equal(new[] { "END:VCARD", "", "" }, lines.Skip(lines.Length - 3));
            }
        }

        [Fact]
        public void ImageGivesTheBytesOfTheAskedSizeAndTheAvatarAlwaysWhole()
        {
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();
                var card = Card("Ann");
                // The front card is large, so its thumbnail must come out narrower than the
                // original.
                var front = Image(card, WCCContactImageType.FrontCard, Jpeg(1600, 1000));
                var avatar = Image(card, WCCContactImageType.IDPhoto, Jpeg(600, 600));
                var token = client.Obtain();

                // Four GUIDs cover four cases: a resizable front image, an avatar, an unknown GUID
                // and a value that is not a GUID at all.
                var request = new WSContactImageRequest { Token = token, ClientTimeUTC = new WSDateTime(DateTime.UtcNow), Size = WSContactImageSizeType.Thumb, GuidList = new[] { new WSGuid(front), new WSGuid(avatar), new WSGuid(Guid.NewGuid()), new WSGuid { Value = "no guid" } }.ToList() };
                var thumbs = client.Post<WSContactImageListResult>("api/v1/data/image", request);
                // The same request object is reused with only the size changed, so both answers
                // cover the same four entries in the same order.
                request.Size = WSContactImageSizeType.Origin;
                var origins = client.Post<WSContactImageListResult>("api/v1/data/image", request);

                Assert.True(thumbs.Success);
                Assert.True(Width(thumbs.ResultSet[0].ContactImage.RawBytes) < Width(origins.ResultSet[0].ContactImage.RawBytes));
                // The IDPhoto comes back byte for byte the same at both sizes and is reported as
                // AvatarImage.
                Assert.Equal(origins.ResultSet[1].ContactImage.RawBytes, thumbs.ResultSet[1].ContactImage.RawBytes);
                Assert.Equal(WSContactImageType.AvatarImage, thumbs.ResultSet[1].ContactImage.ImageType);
                Assert.Equal(WSRetCode.NoResult, thumbs.ResultSet[2].RetCode);
                // The malformed GUID fails its own entry and not the whole call, since
                // thumbs.Success was true.
                Assert.False(thumbs.ResultSet[3].Success);
            }
        }

        /// <summary>
        /// Decodes a JPEG to read its pixel width.
        /// </summary>
        private static int Width(byte[] jpeg)
        {
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(jpeg)))
            {
                return image.Width;
            }
        }
    }
}
