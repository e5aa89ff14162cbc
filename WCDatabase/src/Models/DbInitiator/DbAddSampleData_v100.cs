/*
 * Seeds a database with demonstration data through one Configure call: eight account groups with
 * 75 accounts, three custom field settings, a folder tree under the system root holding 45
 * generated contacts with random images, and fixed folder permissions and favorites for twelve
 * named accounts. Configure runs four steps in a set order on a single context. The permission
 * step looks up accounts and folders by name, so it must come after the steps that create them.
 * Each step saves its own changes. All random choices come from one shared Random, so contact
 * images differ from run to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.Repository;
using WCUtilSDK.Helpers;
using WCDatabase.Models;
using WCDatabase.Properties;
using System.Drawing;
using WCDatabase.DataModels;

namespace WCDatabase.Models.DbInitiator
{
    class DbAddSampleData_v100 : IDbInitiator
    {
        /// <summary>
        /// Contacts generated for each of the three subfolders, so 3 × 15 = 45 contacts in total;
        /// the folder 測試Sub_Root itself gets none.
        /// </summary>
        private const int _kSampleContactCountPerCategory = 15;

        /// <summary>
        /// Groups and accounts come first and folders third because
        /// AddSampleAccountPermissionAndFavoriteCategories resolves both by name and dereferences
        /// the results without null checks. Custom fields depend on no other step. Each step
        /// already saves, so the final SaveChanges only flushes whatever is still pending.
        /// </summary>
        public void Configure(WCCDbContext context)
        {
            AddSampleGroupAndAccount(context);
            AddSampleCustomDefinedFields(context);
            AddSampleCategoryAndContacts(context);
            AddSampleAccountPermissionAndFavoriteCategories(context);
            context.SaveChanges();
        }

        /// <summary>
        /// Returns one of seven bundled images for an ID photo; rnd.Next(1, 8) excludes its upper
        /// bound, so part runs from 1 to 7, each mapped to img_001 through img_007 with equal
        /// chance.
        /// </summary>
        private static Image PickRandomImage()
        {
            int part = rnd.Next(1, 8);
            switch (part)
            {
                case 1: return Resources.img_001;
                case 2: return Resources.img_002;
                case 3: return Resources.img_003;
                case 4: return Resources.img_004;
                case 5: return Resources.img_005;
                case 6: return Resources.img_006;
                case 7: return Resources.img_007;
                default:
                    break;
            }

            return Resources.img_001;
        }

        /// <summary>
        /// Returns an image for a front or rear card; rnd.Next(1, 12) gives 1 to 11, where 1 to 7
        /// map to card_01 through card_07 and 8 to 11 reuse img_001 through img_004, so about 4
        /// picks in 11 are photo images.
        /// </summary>
        private static Image PickRandomCard()
        {
            int part = rnd.Next(1, 12);
            switch (part)
            {
                case 1: return Resources.card_01;
                case 2: return Resources.card_02;
                case 3: return Resources.card_03;
                case 4: return Resources.card_04;
                case 5: return Resources.card_05;
                case 6: return Resources.card_06;
                case 7: return Resources.card_07;
                case 8: return Resources.img_001;
                case 9: return Resources.img_002;
                case 10: return Resources.img_003;
                case 11: return Resources.img_004;
                default:
                    break;
            }
            return Resources.card_01;
        }

        /// <summary>
        /// Attaches a random set of images to a contact that has been added but not yet saved. One
        /// of five image-type sets is chosen with equal chance; for example index 3 creates an ID
        /// photo from PickRandomImage plus front and rear cards from PickRandomCard, while index 0
        /// adds nothing.
        /// </summary>
        private static void CreateImageSample(System.Data.Entity.DbContext db, WCContact cnt)
        {
            List<WCCContactImageType[]> arr = new List<WCCContactImageType[]>
            {
                null,
                new WCCContactImageType[1],
                new WCCContactImageType[2] { WCCContactImageType.IDPhoto, WCCContactImageType.FrontCard },
                new WCCContactImageType[3] { WCCContactImageType.IDPhoto, WCCContactImageType.FrontCard, WCCContactImageType.RearCard },
                new WCCContactImageType[1] { WCCContactImageType.FrontCard }
            };
            // rnd.Next(0, arr.Count) yields 0 to 4, so every entry, including the null one, can be
            // chosen.
            int index = rnd.Next(0, arr.Count);
            WCCContactImageType[] result = arr[index];
            if (result == null)
                return;
            // The repository wraps the context passed in by the caller, which saves after all
            // contacts of a folder are added.
            ContactRepository cntRepo = new ContactRepository(db);
            foreach (WCCContactImageType it in result)
            {
                // Only these three types produce an image: an ID photo draws from the seven
                // photos, and either card side draws from PickRandomCard.
                if (it == WCCContactImageType.IDPhoto)
                    cntRepo.CreateImage(cnt, it, PickRandomImage());
                else if (it == WCCContactImageType.FrontCard || it == WCCContactImageType.RearCard)
                    cntRepo.CreateImage(cnt, it, PickRandomCard());
            }
        }

        /// <summary>
        ///  Here configure an account with "user39", "user42", "user38", "user41", "user48", "user49", "user54", "user37", "user46", "user47", 
        ///  "user21", "user53", these accounts permissions which configure in here will be fixed.
        /// </summary>
        /// <param name="context"></param>
        private void AddSampleAccountPermissionAndFavoriteCategories(WCCDbContext context)
        {
            // Each name must resolve to an existing account, because the result of
            // GetAccountByName is used without a null check.
            List<string> testAccounts = new List<string>{
                "user39", "user42", "user38", "user41",
                "user48", "user49", "user54", "user37",
                "user46", "user47", "user21", "user53",
            };
            // Keys are folder names; each is resolved by name below, so the names must
            // match those created in AddSampleCategoryAndContacts.
            Dictionary<string, WCCPermissionType> categoryNameAndPermission = new Dictionary<string, WCCPermissionType>{
                { "測試Sub_Root", WCCPermissionType.CategoryManage },
                { "子目錄_01", WCCPermissionType.CategoryManage },
                { "子目錄_02", WCCPermissionType.CategoryManage },
            };
            AccountRepository actRepo = new AccountRepository(context);
            PermissionRepository permRepo = new PermissionRepository(context);
            CategoryRepository catRepo = new CategoryRepository(context);
            FavoriteCategoryV11Repository repoFav = new FavoriteCategoryV11Repository(context);

            // The admin account is passed as the first argument of every SetAccountPermission call
            // below.
            var admin = actRepo.GetAdmin();
            // Every test account gets this folder as MyRootCategoryGuid; it must already exist,
            // since its Guid is read without a null check.
            var test1Cat = context.ContactCategorySet.FirstOrDefault(c => c.CategoryName.Equals("測試Sub_Root"));
            // Twelve accounts times three folders gives 36 SetAccountPermission calls and 36
            // repoFav.Create calls.
            foreach (string act in testAccounts)
            {
                var account = actRepo.GetAccountByName(act);
                // Plain assignment replaces any earlier AccountPermission value instead of adding
                // a flag to it.
                account.AccountPermission = AccountPermissionEnum.FavoriteEnabled;
                Guid accountGuid = account.Guid;
                foreach (var pair in categoryNameAndPermission)
                {
                    // The same three names are looked up for every account, so every test account
                    // gets permissions and favorites on the same three folders.
                    var cat = context.ContactCategorySet.FirstOrDefault(c => c.CategoryName.Equals(pair.Key));
                    permRepo.SetAccountPermission(admin.Guid, accountGuid, cat.Guid, pair.Value, true, true);
                    Guid favGuid;
                    repoFav.Create(accountGuid, cat.Guid, out favGuid, true);
                }
                account.MyRootCategoryGuid = test1Cat.Guid;
            }
            context.SaveChanges();
        }

        /// <summary>
        ///  Here configure 8 groups, 7 extra accounts, several accounts and its group.
        /// </summary>
        /// <param name="context"></param>
        private void AddSampleGroupAndAccount(WCCDbContext context)
        {
            // Maps the fixed group index 1 to 8 to the Guid of the group created for it, so the
            // account tables below can name groups by index.
            var grpIndexToGuid = new Dictionary<int, Guid>();
            // This maps an account GUID to a group index; since it is a
            // dictionary, the relation loop below visits accounts in no guaranteed order.
            var accountGuidToGrpIndex = new Dictionary<Guid, int>();

            // These indexes are the keys the account tables refer to; a grpIndex outside 1 to 8
            // would make grpIndexToGuid throw KeyNotFoundException.
            var groups = new[]
            {
                new { index = 1, name = "全球支援服務部"},
                new { index = 2, name = "核心技術部"},
                new { index = 3, name = "資源整合部"},
                new { index = 4, name = "創新工程部"},
                new { index = 5, name = "數位開發部"},
                new { index = 6, name = "軟體測試部"},
                new { index = 7, name = "未來計畫部"},
                new { index = 8, name = "總經理室"},
            };

            // Facke group names
            foreach (var grp in groups)
            {
                var grpEntity = new AccountGroup();
                grpEntity.GroupName = grp.name;
                context.AccountGroupSet.Add(grpEntity);

                // The Guid is read before SaveChanges, so this relies on the group having its key
                // set when it is constructed rather than by the database.
                grpIndexToGuid[grp.index] = grpEntity.Guid;
            }
            // Saves the groups before any relation row points at them.
            context.SaveChanges();

            // Fake random account
            {
                // 68 accounts: 18 in group 1, 11 in group 2, 6 in group 3, 12 in group 4, 9 in
                // group 5, 6 in group 6, 2 in group 7 and 4 in group 8.
                var accounts = new[]
                {
                    new { grpIndex = 1, account = "User01", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User02", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User03", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User04", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User05", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User06", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User07", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User08", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User09", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User10", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User11", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User12", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User13", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User14", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User15", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User16", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User17", pwd = "aaaa" },
                    new { grpIndex = 1, account = "User18", pwd = "aaaa" },

                    new { grpIndex = 2, account = "User19", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User20", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User21", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User22", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User23", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User24", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User25", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User26", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User27", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User28", pwd = "aaaa" },
                    new { grpIndex = 2, account = "User29", pwd = "aaaa" },

                    new { grpIndex = 3, account = "User30", pwd = "aaaa" },
                    new { grpIndex = 3, account = "User31", pwd = "aaaa" },
                    new { grpIndex = 3, account = "User32", pwd = "aaaa" },
                    new { grpIndex = 3, account = "User33", pwd = "aaaa" },
                    new { grpIndex = 3, account = "User34", pwd = "aaaa" },
                    new { grpIndex = 3, account = "User35", pwd = "aaaa" },

                    new { grpIndex = 4, account = "User36", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User37", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User38", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User39", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User40", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User41", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User42", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User43", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User44", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User45", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User46", pwd = "aaaa" },
                    new { grpIndex = 4, account = "User47", pwd = "aaaa" },

                    new { grpIndex = 5, account = "User48", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User49", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User50", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User51", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User52", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User53", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User54", pwd = "aaaa" },
                    new { grpIndex = 5, account = "User55", pwd = "aaaa" },

                    new { grpIndex = 5, account = "User56", pwd = "aaaa" },

                    new { grpIndex = 6, account = "User57", pwd = "aaaa" },
                    new { grpIndex = 6, account = "User58", pwd = "aaaa" },
                    new { grpIndex = 6, account = "user59", pwd = "aaaa" },
                    new { grpIndex = 6, account = "User60", pwd = "aaaa" },
                    new { grpIndex = 6, account = "User61", pwd = "aaaa" },
                    new { grpIndex = 6, account = "User62", pwd = "aaaa" },

                    new { grpIndex = 7, account = "User63", pwd = "aaaa" },
                    new { grpIndex = 7, account = "User64", pwd = "aaaa" },

                    new { grpIndex = 8, account = "User65", pwd = "aaaa" },
                    new { grpIndex = 8, account = "User66", pwd = "aaaa" },
                    new { grpIndex = 8, account = "User67", pwd = "aaaa" },
                    new { grpIndex = 8, account = "User68", pwd = "aaaa" },
                };

                foreach (var act in accounts)
                {
                    var accEntity = new Account();
                    accEntity.SetName(act.account);
                    accEntity.SetPassword(act.pwd, false);
                    // Only these 68 accounts get an email, formed from the account name followed
                    // by a fixed example domain.
                    accEntity.Email = act.account + "@example.com";
                    context.AccountSet.Add(accEntity);
                    // As with the groups, the Guid is taken before saving and becomes the key that
                    // links the account to its group index.
                    accountGuidToGrpIndex[accEntity.Guid] = act.grpIndex;
                }
                // Accounts are saved before the relation rows that reference them.
                context.SaveChanges();

                // Each account gets two relation rows, one to its own group and one to the system
                // Shared group, so this loop adds 136 rows; each row depends only on its own key,
                // so visiting order does not change the result.
                foreach (var actGuid in accountGuidToGrpIndex.Keys)
                {
                    int grpIndex = accountGuidToGrpIndex[actGuid];
                    Guid grpGuid = grpIndexToGuid[grpIndex];

                    var rel = new AccountGroupRelation();
                    rel.AccountGuid = actGuid;
                    rel.GroupGuid = grpGuid;
                    context.AccountGroupMapSet.Add(rel);

                    // These accounts are added straight to AccountSet rather than through a
                    // repository, so Shared-group membership is written explicitly here.
                    var shared = new AccountGroupRelation();
                    shared.AccountGuid = actGuid;
                    shared.GroupGuid = WCCSystemGroupVal.SharedGuid;
                    context.AccountGroupMapSet.Add(shared);
                }
            }

            // Fake extra "random" account
            {
                // Seven further accounts; Extra05 belongs to groups 5 and 6, so grpIndex is an
                // array and the loop below adds one relation per entry, 8 rows in all. Unlike the
                // first set, these get no email and no Shared-group row.
                var accounts = new[]
                {
                    new { grpIndex = new int[]{1 }, account = "Extra01", pwd = "aaaa" },
                    new { grpIndex = new int[]{2 }, account = "Extra02", pwd = "aaaa" },
                    new { grpIndex = new int[]{3 }, account = "Extra03", pwd = "aaaa" },
                    new { grpIndex = new int[]{4 }, account = "Extra04", pwd = "aaaa" },
                    new { grpIndex = new int[]{5, 6 }, account = "Extra05", pwd = "aaaa" },
                    new { grpIndex = new int[]{7 }, account = "Extra06", pwd = "aaaa" },
                    new { grpIndex = new int[]{8 }, account = "Extra07", pwd = "aaaa" },
                };

                foreach (var act in accounts)
                {
                    var accEntity = new Account();
                    accEntity.SetName(act.account);
                    accEntity.SetPassword(act.pwd, false);
                    context.AccountSet.Add(accEntity);

                    foreach (int grp in act.grpIndex)
                    {
                        var rel = new AccountGroupRelation();
                        rel.AccountGuid = accEntity.Guid;
                        Guid grpGuid = grpIndexToGuid[grp];
                        rel.GroupGuid = grpGuid;
                        context.AccountGroupMapSet.Add(rel);
                    }
                }
                // One save covers both these accounts and their relations, which carry the account
                // Guid read from the unsaved entity.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Builds a folder tree under the system root and fills its three subfolders with generated
        /// contacts. Contacts are saved before they are linked to a folder by Guid, and each
        /// folder's links are saved before the next folder starts.
        /// </summary>
        private void AddSampleCategoryAndContacts(WCCDbContext context)
        {
            CategoryRepository catRepo = new CategoryRepository(context);

            var catOfTest_1 = new ContactCategory("測試Sub_Root");
            var catOfTest_2 = new ContactCategory("子目錄_01");
            var catOfTest_3 = new ContactCategory("子目錄_02");
            var catOfTest_4 = new ContactCategory("子目錄_03");
            var root = catRepo.GetRoot();
            catRepo.InsertTo(root, catOfTest_1);
            catRepo.InsertTo(catOfTest_1, catOfTest_2); // 測試Sub_Root/子目錄_01
            catRepo.InsertTo(catOfTest_1, catOfTest_3); // 測試Sub_Root/子目錄_02
            catRepo.InsertTo(catOfTest_2, catOfTest_4); // 測試Sub_Root/子目錄_01/子目錄_03

            // Only the subfolders get contacts; 測試Sub_Root holds nothing but its child folders.
            var cats = new[]{
                catOfTest_2,
                catOfTest_3,
                catOfTest_4,
            };

            ContactRepository cntRepo = new ContactRepository(context);
            foreach (var cat in cats)
            {
                // Facke some contact
                var guids = new List<Guid>();
                // Each first name is the folder name plus the loop index, e.g. 子目錄_02_0 to
                // 子目錄_02_14, which keeps names distinct across all 45 contacts.
                for (int j = 0; j < _kSampleContactCountPerCategory; j++)
                {
                    WCContact cntEntity = _helper.MakeFakeContact(cat.CategoryName + "_" + j);
                    cntRepo.Add(cntEntity, null);

                    // Images are created while the contact is still unsaved.
                    CreateImageSample(context, cntEntity);

                    guids.Add(cntEntity.Guid);
                }
                // Saves the batch of 15 contacts so the Guid values collected in guids refer to
                // stored rows before AddContactToCategory uses them.
                cntRepo.SaveChanges();

                foreach (Guid cntGuid in guids)
                {
                    catRepo.AddContactToCategory(cat, cntGuid);
                }
                // Persists this folder's 15 links before moving to the next folder.
                catRepo.SaveChanges();
            }
        }

        /// <summary>
        /// Adds three custom field settings; FieldName has a unique index, so the three names must
        /// differ and a second run against the same database would hit that index. KeywordLang is
        /// set to 0 and IsRecog keeps its default of false.
        /// </summary>
        private void AddSampleCustomDefinedFields(WCCDbContext context)
        {
            var customFields = new[]{
                new {n = "身份證", key = "ID"},
                new {n = "鄉民", key = "ptt"},
                new {n = "garlania", key = "sollano"},
            };

            foreach (var tt in customFields)
            {
                var field = new WCCCustomFieldSetting();
                field.FieldName = tt.n;
                field.KeywordRecog = tt.key;
                field.KeywordLang = 0;
                context.CustomFieldSet.Add(field);
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Builds one in-memory contact with fixed-pattern fields; nothing is saved here, since the
        /// caller adds the contact through ContactRepository.
        /// </summary>
        private class TTWCCContactHelper
        {
            /// <summary>
            /// Every contact gets two names, two companies, three each of phones, emails, URLs,
            /// dates, instant-message entries and addresses, and one extra field. Both names share
            /// firstName and differ only in the index suffix, e.g. middle_0 and middle_1.
            /// </summary>
            public WCContact MakeFakeContact(string firstName)
            {
                WCContact entity = new WCContact();

                for (int i = 0; i < 2; i++)
                {
                    // Name
                    var aName = new WCNameField();
                    aName.FirstName = firstName;
                    aName.MiddleName = "middle_" + i;
                    aName.LastName = "last_" + i;
                    aName.PhoneticFirstName = "phoneticFirstName_" + i;
                    aName.PhoneticLastName = "phoneticLastName_" + i;
                    aName.Prefix = "prefix_" + i;
                    aName.Suffix = "suffix_" + i;
                    entity.Names.Add(aName);
                }

                for (int i = 0; i < 2; i++)
                {
                    var aCompany = new WCCompanyField();
                    aCompany.Name = "company name_" + i;
                    aCompany.PhoneticName = "phonetic company name_" + i;
                    aCompany.Department = "department_" + i;
                    aCompany.JobTitle = "jobtitle_" + i;
                    entity.Companies.Add(aCompany);
                }

                // The loop below reads labels[i] for i = 0, 1, 2, so its bound of 3 must not
                // exceed this array's length.
                string[] labels = {
                    "_$<home>$_",
                    "_$<work>$_",
                    "_$<other>$_",
                };
                for (int i = 0; i < 3; i++)
                {
                    var aPhone = new WCStringField();
                    aPhone.Value = _rand.RandomPhoneNumber();
                    aPhone.Label = labels[i];
                    entity.Phones.Add(aPhone);

                    var aEmail = new WCStringField();
                    // Email and URL values follow the same pattern: firstName, an at sign, three
                    // random characters and .com, each with its own random part.
                    aEmail.Value = firstName + "@" + _rand.RandomString(3) + ".com";
                    aEmail.Label = labels[i];
                    entity.Emails.Add(aEmail);

                    var anUrl = new WCStringField();
                    anUrl.Value = firstName + "@" + _rand.RandomString(3) + ".com";
                    anUrl.Label = labels[i];
                    entity.Urls.Add(anUrl);

                    var aDate = new WCDateField();
                    // All three dates hold the UTC time at creation and share the same label.
                    aDate.DateTime = DateTime.UtcNow;
                    aDate.Label = "_$<anniversary>$_";
                    entity.Dates.Add(aDate);

                    var anIM = new WCInstantMessageField();
                    anIM.User = firstName;
                    anIM.Service = "_$<aim>$_";
                    entity.InstantMessages.Add(anIM);

                    var anAddr = new WCAddressField();
                    anAddr.Label = labels[i];
                    anAddr.Street = "street";
                    anAddr.City = "city";
                    anAddr.ZIP = "zip";
                    anAddr.Country = "country";
                    entity.Addresses.Add(anAddr);
                }

                var oUniformNumber = new WCStringField();
                oUniformNumber.Label = "_$<unified_business_number>$_";
                // One more string field under Others, holding nine characters from
                // RandomNumberString.
                oUniformNumber.Value = _rand.RandomNumberString(9);
                entity.Others.Add(oUniformNumber);

                return entity;
            }

            /// <summary>
            /// Being static, this generator is shared by every helper instance.
            /// </summary>
            private static readonly RandomDataHelper _rand = new RandomDataHelper();
        }

        private TTWCCContactHelper _helper = new TTWCCContactHelper();

        /// <summary>
        /// One Random is shared by the static image pickers, so successive calls continue a single
        /// sequence rather than each creating a new generator.
        /// </summary>
        private static Random rnd = new Random();
    }
}
