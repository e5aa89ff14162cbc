using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Drawing;
using System.Data.Entity;

using System.Transactions;
using System.IO;

using Newtonsoft.Json;

using WCUtilSDK.Helpers;
using WCUtilSDK.Extensions;
using WCAddressUtility;
using System.DirectoryServices;
using WCCoreIndex;
using WCDatabase.DataModels;

using System.DirectoryServices.AccountManagement;
using LinqKit;

namespace WCDatabase.Repository
{
    public sealed class ContactRepository : Repository<Models.Contact>
    {
        // The temp folder named "Temp" is created under this "WCCEVENT" folder.
        const string eventPoolName = "WCCEVENT";
        private const string eventImagePoolName = "Image";
        private const string eventFilePoolName = "Attachment";
        private const string eventTempPoolName = "Temp";
        /// <summary>
        /// Starting value of the description built in CreateContactActionEventArgs, so the
        /// description has a value before the switch assigns one.
        /// </summary>
        private const string kSysLogNullString = "<null>";

        /// <summary>
        /// These paths stay empty until CreateEventStoreFolder gets a rooted path. They are static,
        /// so every repository instance in the process shares them. While eventTempStorePath is
        /// empty, CheckEventFileFolderAvailable returns false, because an empty string is not a
        /// rooted path.
        /// </summary>
        static string eventStorePath = "";
        static string eventImageStorePath = "";
        static string eventFileStorePath = "";
        static string eventTempStorePath = "";

        /// <summary>
        /// Per-event caps checked by CheckEventImageReachLimit and CheckEventAttachmentReachLimit.
        /// A new item is refused once the count reaches 5, so an event holds at most 5 live or
        /// pending images, and likewise at most 5 attachments.
        /// </summary>
        static int eventImageMaxLimit = 5;
        static int eventAttachmentMaxLimit = 5;

        public static string EventStorePath { get { return eventStorePath; } }
        public static string EventTempStorePath { get { return eventTempStorePath; } }
        public static int EventAttachmentMaxLimit { get { return eventAttachmentMaxLimit; } }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns true only when the temp folder path is rooted, the folder exists, and a probe
        /// file can be created in it. The probe is removed afterwards, so a successful check leaves
        /// the folder as it was.
        /// </summary>
        public static bool CheckEventFileFolderAvailable()
        {
            if (!Path.IsPathRooted(eventTempStorePath))
                return false;
            if (!Directory.Exists(eventTempStorePath))
                return false;

            // To check if the eventTempFolder is available...
            string tempFilePath = Path.Combine(eventTempStorePath, "a.txt");
            string retErr;
            FileHelper fh = new FileHelper();
            // The FileHelper result alone decides the answer. The error text returned in retErr is
            // not used.
            bool bRet = fh.CreateFile(tempFilePath, 10000, out retErr);
            if (bRet)
            {
                // The probe is deleted only when creation succeeded, because otherwise there is
                // nothing to remove.
                File.Delete(tempFilePath);
            }

            return bRet;
        }

        /// <summary>
        /// A null, empty or relative path returns at once and leaves all four static paths
        /// unchanged. Otherwise it builds path\WCCEVENT and its Image, Attachment and Temp
        /// subfolders; for example "D:\data" gives "D:\data\WCCEVENT\Temp". Each static path is
        /// assigned before its folder is created. An exception part way through is logged and not
        /// rethrown, which leaves the earlier paths set and the later ones at their previous
        /// values.
        /// </summary>
        public static void CreateEventStoreFolder(string path)
        {
            if ( string.IsNullOrEmpty(path) )
                return;
            if (!Path.IsPathRooted(path))
                return;

            try
            {
                eventStorePath = Path.Combine(path, eventPoolName);
                if (!Directory.Exists(eventStorePath))
                {
                    Directory.CreateDirectory(eventStorePath);
                }
                eventImageStorePath = Path.Combine(eventStorePath, eventImagePoolName);
                if (!Directory.Exists(eventImageStorePath))
                {
                    Directory.CreateDirectory(eventImageStorePath);
                }
                eventFileStorePath = Path.Combine(eventStorePath, eventFilePoolName);
                if (!Directory.Exists(eventFileStorePath))
                {
                    Directory.CreateDirectory(eventFileStorePath);
                }
                eventTempStorePath = Path.Combine(eventStorePath, eventTempPoolName);
                if (!Directory.Exists(eventTempStorePath))
                {
                    Directory.CreateDirectory(eventTempStorePath);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Set and Context, used throughout this class, come from the base
        /// Repository&lt;Models.Contact&gt; that this constructor initialises with the given
        /// context.
        /// </summary>
        public ContactRepository(System.Data.Entity.DbContext context) : base(context)
        {
        }

        /// <summary>
        /// Gives three outcomes instead of a bool: ErrorDataNotFound for an unknown Guid, True for
        /// a soft-deleted contact and False for a live one. Find looks at entities already tracked
        /// by the context before it queries the database.
        /// </summary>
        public RetCode IsContactDeleted(Guid contactGuid)
        {
            Models.Contact cnt = Set.Find(contactGuid);
            if (cnt == null)
                return RetCode.ErrorDataNotFound;
            if (cnt.IsDelete)
                return RetCode.True;
            else
                return RetCode.False;
        }

        /// <summary>
        /// Counts only live contacts, so a soft-deleted contact reports false here.
        /// </summary>
        public bool IsContactExistByGuid(Guid contactGuid)
        {
            bool bRet = Set.Any(obj => obj.Guid.Equals(contactGuid) && obj.IsDelete == false);
            return bRet;
        }

        /// <summary>
        /// With includeDeleted set, soft-deleted rows count as existing as well.
        /// CheckGuidConflict_Contact relies on this so that a new contact cannot reuse the Guid of
        /// a deleted one.
        /// </summary>
        public bool IsContactExistByGuid(Guid contactGuid, bool includeDeleted)
        {
            if (!includeDeleted)
            {
                return IsContactExistByGuid(contactGuid);
            }

            bool bRet = Set.Any(obj => obj.Guid.Equals(contactGuid));
            return bRet;
        }

        public Models.ContactAid GetContactAidByGuid(Guid contactGuid)
        {
            // ContactAid rows are keyed by the contact Guid, because BuildAidData gives each
            // ContactAid the Guid of its contact.
            return Context.Set<Models.ContactAid>().Find(contactGuid);
        }

        public Models.Contact GetByGuidForContact(Guid contactGuid)
        {
            // Returns the raw entity whatever its IsDelete flag. Callers that need live contacts
            // only must check IsDelete themselves.
            return Set.Find(contactGuid);
        }

        /// <summary>
        /// 用于需要处理事件的需求中，Web端/接触点详情用到
        /// </summary>
        /// <param name="contactGuid"></param>
        /// <returns></returns>
        public DataModels.WCContact GetByGuid(Guid contactGuid)
        {
            // Returns null only when no row exists; a soft-deleted contact is still returned, with
            // IsDeleted set. Reading through here is not free of side effects:
            // GetContactImageInfos, called further down, marks older duplicate images as deleted
            // on tracked entities, and the next save persists that.
            Models.Contact cnt = Set.Find(contactGuid);
            if (cnt == null)
                return null;

            var wcCnt = new DataModels.WCContact(cnt.Guid);
            wcCnt.CategoryGuid = GetCategoryGuid(contactGuid);

            wcCnt.CreatedTimeUTC = cnt.CreatedTimeUTC;
            wcCnt.UploadTimeUTC = cnt.UploadTimeUTC;
            wcCnt.ModifiedTimeUTC = cnt.ModifiedTimeUTC;
            wcCnt.RowVersion = cnt.RowVersion;
            wcCnt.SHA1 = cnt.GetSHA1();
            wcCnt.IsDeleted = cnt.IsDelete;
            // When the aid row has no Creator, the owner shows as "admin", the same fallback that
            // GetCreator uses.
            wcCnt.OwnerName = cnt.ContactMetadata.Creator ?? "admin";
            wcCnt.OwnerGuid = cnt.OwnerGuid;

            //get and group the field set all together.
            var fieldList = cnt.FieldSet.OrderBy(obj => obj.FieldType).ToList();
            // OrderBy is a stable sort, so fields of the same type keep their stored order. Only
            // the FieldType grouping changes the sequence in which fields are visited.
            foreach (var field in fieldList)
            {
                switch (field.FieldType)
                {
                    case Common.WCCContactFieldType.Name:
                        wcCnt.Names.Add(new DataModels.WCNameField(field));
                        break;
                    case Common.WCCContactFieldType.Company:
                        wcCnt.Companies.Add(new DataModels.WCCompanyField(field));
                        break;
                    case Common.WCCContactFieldType.Phone:
                        wcCnt.Phones.Add(new DataModels.WCStringField(field));
                        break;
                    case Common.WCCContactFieldType.Email:
                        wcCnt.Emails.Add(new DataModels.WCStringField(field));
                        break;
                    case Common.WCCContactFieldType.Url:
                        wcCnt.Urls.Add(new DataModels.WCStringField(field));
                        break;
                    case Common.WCCContactFieldType.Address:
                        wcCnt.Addresses.Add(new DataModels.WCAddressField(field));
                        break;
                    case Common.WCCContactFieldType.InstantMessage:
                        wcCnt.InstantMessages.Add(new DataModels.WCInstantMessageField(field));
                        break;
                    case Common.WCCContactFieldType.Date:
                        wcCnt.Dates.Add(new DataModels.WCDateField(field));
                        break;
                    case Common.WCCContactFieldType.Other:
                        wcCnt.Others.Add(new DataModels.WCStringField(field));
                        break;
                    case Common.WCCContactFieldType.Note:
                        // Note and Birthday hold a single value each. If several fields of that
                        // type exist, the last one visited overwrites the others.
                        wcCnt.Note = new DataModels.WCLongStringField(field);
                        break;
                    case Common.WCCContactFieldType.CustomField:
                        wcCnt.CustomFields.Add(new DataModels.WCCustomField(field));
                        break;
                    case Common.WCCContactFieldType.Birthday:
                        wcCnt.Birthday = new DataModels.WCDateField(field);
                        break;
                    // Undefined fields are dropped without error. Any FieldType value not listed
                    // in this switch throws NotImplementedException and aborts the whole read.
                    case Common.WCCContactFieldType.Undefined:
                        break;
                    default:
                        throw new NotImplementedException("un-implemented field type.");
                }
            }


            {
                //sort fields by the "order" field in DataModels.Field
                Comparison<DataModels.Field> orderComparison = new Comparison<DataModels.Field>(
                (p1, p2) =>
                {
                return p1.Order.CompareTo(p2.Order);
                });
                // Each multi-valued list is sorted by the Order property of its fields. List.Sort
                // is not stable, so two fields with equal Order may come out in either sequence.
                // Note and Birthday are single values and need no sort.
                wcCnt.Names.Sort(orderComparison);
                wcCnt.Companies.Sort(orderComparison);
                wcCnt.Phones.Sort(orderComparison);
                wcCnt.Emails.Sort(orderComparison);
                wcCnt.Urls.Sort(orderComparison);
                wcCnt.Addresses.Sort(orderComparison);
                wcCnt.InstantMessages.Sort(orderComparison);
                wcCnt.Dates.Sort(orderComparison);
                wcCnt.Others.Sort(orderComparison);
                wcCnt.CustomFields.Sort(orderComparison);
            }


            {
                //The ImageInfo should be sorted by the image type and then image created time.
                var imageInfoList = GetContactImageInfos(cnt);
                // The images come back one per image type, the newest live image of each. They are
                // appended in the order GetContactImageInfos returns them.
                foreach (var imageInfo in imageInfoList)
                {
                    wcCnt.ImageInfo.Add(imageInfo);
                }

                // 添加获取和返回所有事件的方法..
                var bIncludeDelete = false;
                // Only live events are included because bIncludeDelete is false. Soft-deleted
                // events stay out of the view model.
                GetEventFields(cnt, bIncludeDelete).ToList().ForEach(ev => { wcCnt.Events.Add(ev); });

                return wcCnt;
            }
        }


        /// <summary>
        /// Formats an address field into one string with AddressUtility.FullAddress, passing
        /// FormatType as an integer id. It returns null for a null field. FieldTrimSpecialChars
        /// runs first and changes the caller's field object in place, so the trimmed values stay on
        /// that object after the call.
        /// </summary>
        private string GetAddressMetaData(DataModels.WCAddressField addrField)
        {
            if (addrField == null)
            {
                return null;
            }

            addrField.FieldTrimSpecialChars();

            var addressUtil = new WCAddressUtility.AddressUtility();
            var country = new StringBuilder(addrField.Country);
            var countryCode = new StringBuilder(addrField.CountryCode);

            var formatId = (int)addrField.FormatType;

            addrField.Country = country.ToString();
            addrField.CountryCode = countryCode.ToString();

            string addressString = addressUtil.FullAddress(addrField.Street, addrField.City, addrField.State, addrField.ZIP, addrField.Country, formatId);

            return addressString;
        }

        /// <summary>
        /// NameFL joins the name parts with spaces, while NameLF concatenates them as last, first,
        /// middle with no separator; both are trimmed. For example, First "Ann", empty Middle and
        /// Last "Lee" give NameFL "Ann Lee" and NameLF "LeeAnn". Null parts concatenate as empty
        /// strings, so a null FirstName with Last "Lee" gives NameFL "Lee". Name takes NameLF when
        /// IsCJKString reports true for first plus last name, and NameFL otherwise.
        /// </summary>
        public void BuildFullName(DataModels.WCNameField nf, Models.ContactAid cm)
        {
            // A whitespace-only middle name is left out of NameFL, but it is still appended to
            // NameLF on the concatenation below.
            if (string.IsNullOrWhiteSpace(nf.MiddleName))
            {
                cm.NameFL = nf.FirstName + " " + nf.LastName;
            }
            else
            {
                cm.NameFL = nf.FirstName + " " + nf.MiddleName + " " + nf.LastName;
            }

            cm.NameFL = cm.NameFL.Trim();
            cm.NameLF = nf.LastName + nf.FirstName + nf.MiddleName;
            cm.NameLF = cm.NameLF.Trim();

            cm.IsCJKName = (nf.FirstName + nf.LastName).IsCJKString();
            cm.Name = cm.IsCJKName ? cm.NameLF : cm.NameFL;
        }

        /// <summary>
        /// Finds or creates the ContactAid row that shares the contact's Guid, clears it, and fills
        /// it from the first entry of each field list in list order. Phones are the exception: they
        /// are matched by label. The lookup uses a database query rather than Find.
        /// </summary>
        private void BuildAidData(DataModels.WCContact contact)
        {
            var cm = Context.Set<Models.ContactAid>().SingleOrDefault(e => e.Guid == contact.Guid);

            if (cm == null)
            {
                cm = new Models.ContactAid();
                cm.Guid = contact.Guid;
                Context.Set<Models.ContactAid>().Add(cm);
            }

            // Clear cached fields value before building
            // in case contact update
            cm.ResetToEmpty();


            // Only the first name entry feeds the aid row. When a contact has no name, the name
            // columns stay as ResetToEmpty left them.
            var nameField = contact.Names.FirstOrDefault();

            if (nameField != null)
            {
                cm.FirstName = nameField.FirstName;
                cm.LastName = nameField.LastName;
                cm.MiddleName = nameField.MiddleName;

                BuildFullName(nameField, cm);
            }

            var companyField = contact.Companies.FirstOrDefault();

            if (companyField != null)
            {
                cm.Company = companyField.Name;
                cm.Department = companyField.Department;
                cm.Job = companyField.JobTitle;
            }

            string phoneLabel;

            var hasPhone = false;
            var hasCellPhone = false;
            var hasFax = false;
            // Each label is compared exactly against a fixed token, and the first phone with each
            // token wins. For example, phones labelled mobile A, work B and mobile C give
            // CellPhone A and Phone B; Fax keeps its reset value. The loop stops early once all
            // three have been found.
            foreach (var phoneField in contact.Phones)
            {
                phoneLabel = phoneField.Label;
                if ( !hasPhone && phoneLabel.Equals("_$<work>$_"))
                {
                    cm.Phone = phoneField.Value;
                    hasPhone = true;
                }

                if ( !hasCellPhone && phoneLabel.Equals("_$<mobile>$_"))
                {
                    cm.CellPhone = phoneField.Value;
                    hasCellPhone = true;
                }
                
                if ( !hasFax && phoneLabel.Equals("_$<workfax>$_"))
                {
                    cm.Fax = phoneField.Value;
                    hasFax = true;
                }


                if (hasPhone && hasCellPhone && hasFax)
                    break;
            }

            var emailField = contact.Emails.FirstOrDefault();

            if (emailField != null)
            {
                cm.Email = emailField.Value;
            }

            var addressField = contact.Addresses.FirstOrDefault();

            if (addressField != null)
            {
                // Address is stored as the single formatted line that GetAddressMetaData builds,
                // not as separate address parts.
                cm.Address = GetAddressMetaData(addressField);
            }

            var urlField = contact.Urls.FirstOrDefault();

            if (urlField != null)
            {
                cm.Url = urlField.Value;
            }

            // Creator is looked up only when it is still empty after the reset, which keeps the
            // account query off the common path.
            if (string.IsNullOrEmpty(cm.Creator))
            {
                string creatorName = GetCreator(contact);
                cm.Creator = creatorName;
            }

        }

        /// <summary>
        /// Writes the FirstName, LastName and CompanyName index rows from the first name and
        /// company entries. When an entry is missing, the matching index row is rewritten with an
        /// index built from an empty string. An older row therefore keeps no stale value.
        /// </summary>
        private void BuildIndexData(DataModels.WCContact contact)
        {

            System.Guid contactGuid = contact.Guid;

            // This local delegate has the same name as the private MakeContactIndex method, so
            // this.MakeContactIndex inside it calls the method. It turns the text into an index
            // model and then upserts one row for the contact and index type.
            Action<Guid, Models.ContactIndexingType, string> MakeContactIndex = (contactGuid_, type, value) =>
            {
                var index = this.MakeContactIndex(value);
                this.UpdateContactIndex(contactGuid_, type, index);
            };

            var nameField = contact.Names.FirstOrDefault();

            if (nameField != null)
            {
                MakeContactIndex(contactGuid, Models.ContactIndexingType.FirstName, nameField.FirstName);
                MakeContactIndex(contactGuid, Models.ContactIndexingType.LastName, nameField.LastName);
            }
            else//should delete the exist indexes
            {
                MakeContactIndex(contactGuid, Models.ContactIndexingType.FirstName, string.Empty);
                MakeContactIndex(contactGuid, Models.ContactIndexingType.LastName, string.Empty);
            }

            var companyField = contact.Companies.FirstOrDefault();

            if (companyField != null)
            {
                MakeContactIndex(contactGuid, Models.ContactIndexingType.CompanyName, companyField.Name);
            }
            else
            {
                MakeContactIndex(contactGuid, Models.ContactIndexingType.CompanyName, string.Empty);
            }
        }

        /// <summary>
        /// Assumed that contact entry and its navigation properties has been loaded.
        /// </summary>
        /// <param name="contact"></param>
        private void BuildCreator(Models.Contact contact)
        {
            string creatorName = "admin";
            Guid? ownerGuid = contact.OwnerGuid;
            if (ownerGuid.HasValue)
            {
                // The cast inside the expression runs only on this branch, where ownerGuid is
                // known to hold a value.
                creatorName = Context.Set<Models.Account>().Where(obj => obj.Guid == (Guid)ownerGuid).Select(obj => obj.DisplayName ).DefaultIfEmpty("admin").SingleOrDefault();
            }

            var cm = Context.Set<Models.ContactAid>().SingleOrDefault(e => e.Guid == contact.Guid);
            if (cm != null)
            {
                contact.ContactMetadata = cm;
                contact.ContactMetadata.Creator = creatorName;
            }

            var cq = Context.Set<Models.ContactAidQuery>().SingleOrDefault(e => e.Guid == contact.Guid);
            if (cq != null)
            {
                contact.ContactQueryAid = cq;
                contact.ContactQueryAid.Creator = creatorName;
            }


        }

        /// <summary>
        /// Performs the same owner lookup as BuildCreator but only returns the name, without
        /// touching any aid row. BuildAidData and BuildAidQueryData use it to fill an empty
        /// Creator.
        /// </summary>
        private string GetCreator(DataModels.WCContact contact)
        {
            string creatorName = "admin";
            Guid? ownerGuid = contact.OwnerGuid;
            if (ownerGuid.HasValue)
            {
                creatorName = Context.Set<Models.Account>().Where(obj => obj.Guid == (Guid)ownerGuid).Select(obj => obj.DisplayName).DefaultIfEmpty("admin").SingleOrDefault();
            }

            return creatorName;
        }

        /// <summary>
        /// Builds the event search text by joining, for each live event, its text and then the
        /// original file name of each attachment, each followed by ";". For example, an event "Met"
        /// with attachment "a.pdf" gives "Met;a.pdf;". A null contact or an unknown contact Guid
        /// gives an empty string.
        /// </summary>
        private string GetEventFields(DataModels.WCContact contact)
        {
            if (contact == null)
            {
                return string.Empty;
            }

            string eventAidString = string.Empty;
            var aidString = new StringBuilder();

            var evList = GetEventFields(contact.Guid);
            if (null != evList)
            {
                foreach (var ev in evList)
                {
                    aidString.AppendFormat("{0};", ev.TextContent);
                    foreach (var attach in ev.Attachments)
                    {
                        aidString.AppendFormat("{0};", attach.OriginFilename);
                    }
                }

                eventAidString = aidString.ToString();
            }

            return eventAidString;
        }

        /// <summary>
        /// Copies an index produced by IndexHelper into the view model. Hiragana fills Japanese and
        /// HangulJamo fills Korea.
        /// </summary>
        private void FillToContactIndex(WWIndex src, DataModels.WCContactIndexDataModel dest)
        {

            dest.English = src.English;
            dest.Stroke = src.Stroke;
            dest.Zuyin = src.Zuyin;
            dest.Hanpin = src.Hanpin;

            //added: J/K
            dest.Japanese = src.Hiragana;
            dest.Korea = src.HangulJamo;
        }

        /// <summary>
        /// Copies the view model into the stored row. The property names differ: Zuyin goes to
        /// Zhuyin and Hanpin goes to Pinyin.
        /// </summary>
        private void FillToContactIndex(DataModels.WCContactIndexDataModel src, Models.ContactIndexing dest)
        {

            dest.English = src.English;
            dest.Stroke = src.Stroke;
            dest.Zhuyin = src.Zuyin;
            dest.Pinyin = src.Hanpin;

            //added: J/K
            dest.Japanese = src.Japanese;
            dest.Korea = src.Korea;
        }

        /// <summary>
        /// assumed that the wcCnt is composed.
        /// Process new contact along with event
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="isProcessEvent"> 传入是否要处理事件表的数据</param>
        private void BuildAidQueryData(DataModels.WCContact contact, bool isProcessEvent = false)
        {
            // Find also returns a row added earlier in this same unsaved context. Repeated calls
            // for a new contact before saving therefore reuse that row instead of adding another.
            var cq = Context.Set<Models.ContactAidQuery>().Find(contact.Guid);
            if (cq == null)
            {
                cq = new Models.ContactAidQuery();
                cq.Guid = contact.Guid;
                Context.Set<Models.ContactAidQuery>().Add(cq);
            }

            if (!isProcessEvent)
            {
                // this step should not process event data..
                cq.ResetToEmpty();

                // Clear cached fields value before building
                // in case contact update

                Func<IEnumerable<DataModels.Field>, string> buildField = fields =>
                {
                    // Concatenates each field's query string with no separator; an empty list
                    // yields an empty string.
                    var sb = new StringBuilder();
                    foreach (var field in fields)
                    {
                        var text = field.GetQueryString();
                        sb.Append(text);
                    }

                    return sb.ToString();
                };

                cq.Name = buildField(contact.Names);
                cq.Company = buildField(contact.Companies);
                cq.Phone = buildField(contact.Phones);
                cq.Email = buildField(contact.Emails);
                cq.Url = buildField(contact.Urls);
                cq.Address = buildField(contact.Addresses);
                cq.InstantMessage = buildField(contact.InstantMessages);
                cq.CustomField = buildField(contact.CustomFields);

                // process creator..
                if (string.IsNullOrEmpty(cq.Creator))
                {
                    string creatorName = GetCreator(contact);
                    cq.Creator = creatorName;
                }
                

                // process the note of contact..
                if (contact.Note != null)
                {
                    // Note is copied only when the contact has one. Otherwise the column keeps
                    // whatever ResetToEmpty left.
                    cq.Note = contact.Note.Value;
                }
                
            }
            else
            {
                cq.ResetEventToEmpty();
                // Event text is read back through GetEventFields, so it reflects events already
                // written to the context and database. EventAction_CloseSession therefore calls
                // this mode only after replaying its actions.
                cq.Event = GetEventFields(contact);

            }
        }

        /// <summary>
        /// assumed that the wcCnt is composed.
        /// </summary>
        /// <param name="contactGuid"></param>
        /// <param name="isProcessEvent"> 传入是否要处理事件表的数据</param>
        private void BuildAidQueryData(Guid contactGuid, bool isProcessEvent = false)
        {
            // Loads the full view model of the contact, including events and images, before
            // building. An unknown contact Guid throws NullReferenceException rather than
            // returning a code.
            var wcCnt = this.GetByGuid(contactGuid);
            if (wcCnt == null)
            {
                throw new NullReferenceException();
            }

            BuildAidQueryData(wcCnt, isProcessEvent);
        }

        /// <summary>
        /// Rebuilds all three derived stores from the contact's current stored state, in aid, query
        /// and index order. The contact must already be findable by Find, because GetByGuid returns
        /// null otherwise and BuildAidData would then fail on it.
        /// </summary>
        internal void RebuildAidDataByGuid(Models.Contact contact)
        {
            var wcCnt = GetByGuid(contact.Guid);

            this.BuildAidData(wcCnt);
            this.BuildAidQueryData(wcCnt, false);
            this.BuildIndexData(wcCnt);
        }

        /// <summary>
        /// The existence check has no IsDelete filter, so a soft-deleted contact takes the update
        /// path. There it is revived, because forceAlive is passed as true. Unlike Update, this
        /// path compares no RowVersion.
        /// </summary>
        public void AddOrUpdate(DataModels.WCContact contact, Guid? ownerGuid = null)
        {
            bool isCntExist = Set.Any(cc => cc.Guid.Equals(contact.Guid));
            if (!isCntExist)
            {
                this.Add(contact, ownerGuid);
            }
            else
            {
                contact.ReindexOrder();

                Models.Contact entry = Set.Find(contact.Guid);
                privateUpdateContact(contact, true, entry, ownerGuid);
            }
        }

        //add only:
        public void Add(DataModels.WCContact contact, Guid? ownerGuid = null)
        {
            // ReindexOrder runs before ToContactFieldList, so the converted fields carry the order
            // it sets.
            contact.ReindexOrder();

            //ContactGuid is read only. Set it: Within ctor or C<->M transform methods.
            Models.Contact cnt = new Models.Contact();

            //Step 1: StoredProcedure entry
            {
                cnt.Guid = contact.Guid;
                cnt.CreatedTimeUTC = contact.CreatedTimeUTC;
                cnt.UploadTimeUTC = DateTime.UtcNow;
                cnt.ModifiedTimeUTC = DateTime.UtcNow;
                cnt.OwnerGuid = ownerGuid;

                Context.Set<Models.Contact>().Add(cnt);
            }

            //Step 2: Transform field
            {
                //ContactGuid is read only.
                List<Models.ContactField> cntFieldList = contact.ToContactFieldList();
                // Each field is added both to the contact's FieldSet and to the ContactField set,
                // with its ContactGuid assigned explicitly.
                cntFieldList.ForEach(obj =>
                {
                    obj.ContactGuid = cnt.Guid;
                    cnt.FieldSet.Add(obj);
                    Context.Set<Models.ContactField>().Add(obj);
                });
            }

            //Step 3: rebuild the aid entry. processing the contact.
            //First should reset data to empty.
            this.BuildMetaData(contact, cnt);
        }

        /// <summary>
        /// OwnerGuid is copied from the entity onto the view model first, because GetCreator reads
        /// the owner from the view model while the aid rows are built. The SHA1 is computed from
        /// the view model last and stored on both objects, so the two always carry the same value.
        /// </summary>
        private void BuildMetaData(DataModels.WCContact contact, Models.Contact cnt)
        {
            contact.OwnerGuid = cnt.OwnerGuid;

            this.BuildAidData(contact);
            this.BuildAidQueryData(contact);
            this.BuildIndexData(contact);

            string strSHA1 = contact.ComputeSHA1();
            contact.SHA1 = strSHA1;
            cnt.SHA1 = strSHA1;
        }

        /// <summary>
        /// Delete flag MUST NOT been notify to app by update.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public RetCode Update(DataModels.WCContact contact, bool forceAlive = true, Guid? ownerGuid = null)
        {
            //Step1: Retrieve the stored procedure entry. (Table->Contact). Attach it to the entity context.
            Models.Contact entry = Set.Find(contact.Guid);
            if (entry == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            //MUST use this manner to refresh the entry.
            Context.Entry(entry).Reload();

            // Reload refreshes the entry from the database, so this comparison uses the stored
            // RowVersion rather than a cached one. Reload also discards pending changes on that
            // entry. A mismatch returns ErrorOptimisticLocking before anything is changed.
            if (!entry.RowVersion.Equals(contact.RowVersion))
            {
                return RetCode.ErrorOptimisticLocking;
            }

            contact.ReindexOrder();

            //Step 2: Transform all of fields. Filter the prev set.
            privateUpdateContact(contact, forceAlive, entry, ownerGuid);

            return RetCode.True;
        }

        /// <summary>
        /// Stamps the contact's category with the current time in ContactModifiedTimeUTC. It can
        /// also update the global public-category timestamp held by DbInfoRepository.
        /// SingleOrDefault throws if the contact maps to more than one category, so at most one
        /// mapping per contact is expected. A contact with no category only gets the global update,
        /// and only when that update is requested.
        /// </summary>
        private void __UpdateCategoryContactModifiedTime(System.Guid contactGuid, bool updateGlobalCategoryTimestamp = true)
        {
            var cat = (
                from cntRel in Context.Set<Models.ContactCategoryMap>()
                where cntRel.ContactGuid.Equals(contactGuid)
                select cntRel.Category ).SingleOrDefault();

            if (cat != null)
            {
                ////It will be tracked as modified status ONLY IF we called Entry(obj).Reload().
                Context.Entry(cat).Reload();

                // The category was reloaded just before, so this assignment is recorded as a
                // change and the next save writes it.
                cat.ContactModifiedTimeUTC = DateTime.UtcNow;
            }

            if (updateGlobalCategoryTimestamp)
            {
                // The global timestamp is requested only by Delete, Restore and
                // CompleteDeleteContact. Field and image edits pass false and only stamp the
                // category.
                DbInfoRepository metaDataRepo = new DbInfoRepository(Context);
                metaDataRepo.LastModifiedTimeUTC_PublicCategory = DateTime.UtcNow;
            }
        }

        public RetCode Delete(DataModels.WCContact contact)
        {
            // Passes the view model's RowVersion. The locking check in Delete(Guid, string) is
            // skipped only when that RowVersion is null.
            return Delete(contact.Guid, contact.RowVersion);
        }

        /// <summary>
        /// Performs a soft delete and returns ErrorDataHasBeenDeleted if the contact was already
        /// deleted. A null rowVersion skips the optimistic locking check. Fields and aid rows stay
        /// in place, so Restore can bring the contact back unchanged.
        /// </summary>
        public RetCode Delete(Guid contactGuid, string rowVersion = null)
        {
            var cnt = Set.SingleOrDefault( obj => obj.Guid.Equals(contactGuid) );
            if (cnt == null)
                return RetCode.ErrorDataNotFound;

            if (cnt.IsDelete)
                return RetCode.ErrorDataHasBeenDeleted;

            if (rowVersion != null && !cnt.RowVersion.Equals(rowVersion))
            {
                return RetCode.ErrorOptimisticLocking;
            }

            var now = DateTime.UtcNow;
            cnt.IsDelete = true;
            cnt.ModifiedTimeUTC = now;

            // All images are flagged with the same timestamp as the contact, so images deleted
            // together here share one ModifiedTimeUTC.
            var imgList = cnt.ImageSet.ToList();
            foreach (var img in imgList)
            {
                img.IsDelete = true;
                img.ModifiedTimeUTC = now;
            }

            __UpdateCategoryContactModifiedTime(contactGuid, true);

            // Added a SysLog even for action.
            var actEv = CreateContactActionEventArgs(cnt, Models.WCCSysLogActionType.DeleteCard);
            // The log arguments read the contact name from ContactMetadata. When no aid row is
            // loaded, the description ends with an empty name.
            OnAddSystemLog(actEv);

            return RetCode.True;
        }


        /// <summary>
        /// Revives a soft-deleted contact and returns ErrorDataNotDeleted for a contact that is
        /// live. A null rowVersion skips the locking check. For each image type it keeps exactly
        /// one image live, the one with the latest ModifiedTimeUTC; for example, Front images
        /// modified at 9:00 and 10:00 leave only the 10:00 one live, with a new timestamp.
        /// </summary>
        public RetCode Restore(Guid contactGuid, string rowVersion = null)
        {
            var cnt = Set.SingleOrDefault(cc => cc.Guid.Equals(contactGuid));
            if (cnt == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (!cnt.IsDelete)
            {
                return RetCode.ErrorDataNotDeleted;
            }

            if (rowVersion != null && !cnt.RowVersion.Equals(rowVersion))
            {
                return RetCode.ErrorOptimisticLocking;
            }

            DateTime modifiedTimeUTC = DateTime.UtcNow;
            cnt.IsDelete = false;
            cnt.ModifiedTimeUTC = modifiedTimeUTC;

            __UpdateCategoryContactModifiedTime(contactGuid, true);

            // restore the newest image of each type
            var groupByType = from img in cnt.ImageSet group img by img.ImageType into imgType select new { imgType.Key, imgs = imgType };

            // This grouping includes images already deleted, unlike GetContactImageInfos, so an
            // image deleted before the contact itself can still be chosen if it is the newest of
            // its type.
            foreach (var g in groupByType)
            {
                // 用时间最近的一个，恢复..
                var imgList = g.imgs.OrderByDescending(cc => cc.ModifiedTimeUTC).ToList();

                // Each group has at least one image, so theImg is never null. When several images
                // share the newest timestamp, as happens after Delete stamps them all alike, the
                // stable sort keeps the one that comes first in ImageSet.
                var theImg = imgList.FirstOrDefault();

                imgList.ForEach(cc => { cc.IsDelete = true; });

                theImg.IsDelete = false;
                theImg.ModifiedTimeUTC = modifiedTimeUTC;

            }

            // Added a SysLog even for action.
            var actEv = CreateContactActionEventArgs(cnt, Models.WCCSysLogActionType.RestoreCard);
            OnAddSystemLog(actEv);

            return RetCode.True;
        }

        /// <summary>
        /// Hard-deletes the contact together with its aid rows and category mapping. A RowVersion
        /// mismatch returns ErrorDataNotDeleted. The category timestamps are touched only for a
        /// live contact, because a soft-deleted one already had them touched by Delete.
        /// </summary>
        public RetCode CompleteDeleteContact(Guid contactGuid, string rowVersion = null)
        {
            var cnt = Set.SingleOrDefault(cc => cc.Guid.Equals(contactGuid));
            if (cnt == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (rowVersion != null && !cnt.RowVersion.Equals(rowVersion))
            {
                return RetCode.ErrorDataNotDeleted;
            }

            if (!cnt.IsDelete)
            {
                __UpdateCategoryContactModifiedTime(contactGuid, true);
            }
            // Added a SysLog even for action.
            var actEv = CreateContactActionEventArgs(cnt, Models.WCCSysLogActionType.CompleteDeleteCard);
            // The log arguments are built before the aid rows are removed, so
            // CreateContactActionEventArgs can still read the contact name from ContactMetadata.
            OnAddSystemLog(actEv);

            //Aid table should also be deleted.
            var cma = Context.Set<Models.ContactAid>().Find(contactGuid);
            // Both aid rows are found with Find by the contact Guid and removed only when present.
            if (cma != null)
            {
                Context.Set<Models.ContactAid>().Remove(cma);
            }

            var cmaq = Context.Set<Models.ContactAidQuery>().Find(contactGuid);
            if (cmaq != null)
            {
                Context.Set<Models.ContactAidQuery>().Remove(cmaq);
            }

            //Remove ContactCategoryMap.
            var cmap = Context.Set<Models.ContactCategoryMap>().SingleOrDefault(obj => obj.ContactGuid == contactGuid);
            // At most one mapping is expected, because SingleOrDefault throws if there are
            // several.
            if (cmap != null)
            {
                Context.Set<Models.ContactCategoryMap>().Remove(cmap);
            }

            //Now remove cnt.
            Set.Remove(cnt);
            return RetCode.True;

        }

        public string GetRowVersion(Guid contactGuid)
        {
            // Returns an empty string for an unknown contact, so callers cannot tell a missing
            // contact from an empty version by the value alone.
            var entry = this.__GetContactByGuid(contactGuid);
            if (entry == null)
            {
                return string.Empty;
            }

            return entry.RowVersion;
        }

        public System.Guid GetCategoryGuid(System.Guid contactGuid)
        {
            // Returns Guid.Empty for an unmapped contact. FirstOrDefault takes the first mapping
            // found instead of throwing when several exist.
            var cntCatRel = Context.Set<Models.ContactCategoryMap>().FirstOrDefault(obj => obj.ContactGuid.Equals(contactGuid));
            if (null == cntCatRel)
            {
                return System.Guid.Empty;
            }

            return cntCatRel.CategoryGuid;
        }

        /// <summary>
        /// Copies a live contact into a new contact in another category and returns
        /// ErrorContactNotFound for a missing or deleted source. The first save persists the copy,
        /// and then the aid, query and index rows are rebuilt from it. The contact is linked to the
        /// destination category, its three timestamps are set to now, and a CreateCard log entry is
        /// added before the second save. destCntGuid stays Guid.Empty on failure.
        /// </summary>
        public RetCode CopyContactToCategory(System.Guid srcContactGuid, System.Guid destCategoryGuid, System.Guid? ownerGuid, out System.Guid destCntGuid)
        {
            destCntGuid = System.Guid.Empty;

            var cnt = Set.Find(srcContactGuid);

            if (cnt == null || cnt.IsDelete)
            {
                return RetCode.ErrorContactNotFound;
            }

            var newCnt = new Models.Contact();
            cnt.CopyTo(newCnt, false);

            Context.Set<Models.Contact>().Add(newCnt);
            if (ownerGuid != null)
                newCnt.OwnerGuid = ownerGuid;

            // These saves go straight to the context's SaveChanges, not to this class's
            // transactional override, so the two saves commit separately.
            Context.SaveChanges();

            // rebuild aid entry first
            RebuildAidDataByGuid(newCnt);

            var catRepo = new CategoryRepository(Context);
            catRepo.AddContact(destCategoryGuid, newCnt.Guid);


            // The copy gets one fresh timestamp for creation, upload and modification, so it looks
            // newly created rather than inheriting the source's times.
            newCnt.CreatedTimeUTC = newCnt.ModifiedTimeUTC = newCnt.UploadTimeUTC = DateTime.UtcNow;

            var actEv = new PostActionEventArgs(Context)
            {
                ActionResult = true,
                ActionType = Models.WCCSysLogActionType.CreateCard,
                TargetType = Models.WCCSysLogTargetType.Contact,
                TargetGuid = newCnt.Guid,
                CategorySource = null,
                CategoryDestination = destCategoryGuid.ToString("N"),
                Description = "Copy contact to category."
            };

            OnAddSystemLog(actEv);

            Context.SaveChanges();

            destCntGuid = newCnt.Guid;

            return RetCode.True;
        }

        public void UpdateContactIndex(Guid contactGuid, Models.ContactIndexingType type, DataModels.WCContactIndexDataModel index)
        {
            // Tracked rows are searched first, because rows added earlier in the same unsaved
            // context do not show up in a database query. Without this step, a second call for the
            // same contact and type before saving would add a duplicate. The result is one row per
            // contact and index type.
            var local = Context.Set<Models.ContactIndexing>().Local.SingleOrDefault(obj => obj.IndexType == type && obj.ContactGuid.Equals(contactGuid));
            if (local == null)
            {
                local = Context.Set<Models.ContactIndexing>().SingleOrDefault(obj => obj.ContactGuid.Equals(contactGuid) && obj.IndexType == type);
            }
            
            if ( local == null )
            {
                local = new Models.ContactIndexing();
                local.ContactGuid = contactGuid;
                local.IndexType = type;

                Context.Set<Models.ContactIndexing>().Add(local);
            }

            FillToContactIndex(index, local);
        }

        private DataModels.WCContactIndexDataModel MakeContactIndex(string input)
        {
            // IndexHelper.MakeIndex computes the index forms for the text, which are then copied
            // into a fresh view model.
            var result = new DataModels.WCContactIndexDataModel();
            var index = IndexHelper.MakeIndex(input);
            FillToContactIndex(index, result);

            return result;
        }

        /// <summary>
        /// Builds a successful contact action log entry whose description is the action text
        /// followed by the contact name; for example, deleting "Ann Lee" gives "Delete card. Ann
        /// Lee". The name is empty when no aid row or name is loaded. Action types not listed get a
        /// fixed description.
        /// </summary>
        private PostActionEventArgs CreateContactActionEventArgs(Models.Contact cnt, Models.WCCSysLogActionType actionType)
        {
            PostActionEventArgs actEv = new PostActionEventArgs(this.Context)
            {
                ActionType = actionType,
                ActionResult = true,
                TargetGuid = cnt.Guid,
                TargetType = Models.WCCSysLogTargetType.Contact,
            };

            string cntName = string.Empty;
            if( cnt.ContactMetadata != null && cnt.ContactMetadata.Name != null )
                cntName = cnt.ContactMetadata.Name;

            // Ensure the desc must not be null..
            string desc = kSysLogNullString;

            switch (actionType)
            {
                case Models.WCCSysLogActionType.CreateCard:
                    desc = string.Format("Create card. {0}", cntName);
                    break;
                case Models.WCCSysLogActionType.DeleteCard:
                    desc = string.Format("Delete card. {0}", cntName);
                    break;
                case Models.WCCSysLogActionType.UpdateCard:
                    desc = string.Format("Update card. {0}", cntName);
                    break;
                case Models.WCCSysLogActionType.RestoreCard:
                    desc = string.Format("Restore card. {0}", cntName);
                    break;
                case Models.WCCSysLogActionType.CompleteDeleteCard:
                    desc = string.Format("Complete Delete card. {0}", cntName);
                    break;
                default:
                    desc = "Undefined action type for Contact processing.";
                    break;
            }

            actEv.Description = desc;

            return actEv;
        }

        /// <summary>
        /// Merges the converted fields into the stored set by Id. Id 0 means a new row to insert, a
        /// known Id means an update, and stored Ids left over are removed. For example, stored Ids
        /// 1, 2 and 3 with incoming fields Id 1 and a new one update 1, insert the new field, and
        /// delete 2 and 3. It then stamps the modified time, optionally revives the contact,
        /// rebuilds the derived data, logs an update and stamps the category without the global
        /// timestamp.
        /// </summary>
        private void privateUpdateContact(DataModels.WCContact contact, bool forceAlive, Models.Contact cnt, Guid? ownerGuid = null)
        {
            //Step 1: Convert contact into a serials of contact fields.
            List<Models.ContactField> fieldList = contact.ToContactFieldList();


            //Step 2: Filter for PREV DB existing records.
            Dictionary<long, Models.ContactField> prevFieldMap = cnt.FieldSet.ToDictionary(c => c.Id, c => c);

            //Filter to find whether the old field exists.
            foreach (Models.ContactField obj in fieldList)
            {
                //Insert a new field
                if (obj.Id == 0)
                {
                    //ContactGuid is read only.
                    obj.ContactGuid = cnt.Guid;
                    // New rows get the contact's Guid here, because the converted field does not
                    // carry it.
                    cnt.FieldSet.Add(obj);
                    Context.Set<Models.ContactField>().Add(obj);
                }
                //Found old field in stored procedure table.
                //Try to attach it.
                else
                {
                    //Local cache CANNOT be associated with "Attached" contacts.
                    //ContactGuid is read only.
                    obj.ContactGuid = contact.Guid;
                    // The context may already track an entity with this Id, for example one loaded
                    // through cnt.FieldSet. Attaching a second instance with the same key makes
                    // Entity Framework throw, so values are copied onto the tracked one instead.
                    var local = Context.Set<Models.ContactField>().Local.SingleOrDefault(c => c.Id == obj.Id);
                    if (local != null)
                    {
                        Context.Entry(local).CurrentValues.SetValues(obj);
                    }
                    else
                    {
                        // An untracked Id is attached and marked Modified, so the whole row is
                        // written on save.
                        Context.Set<Models.ContactField>().Attach(obj);
                        Context.Entry(obj).State = EntityState.Modified;
                    }

                    prevFieldMap.Remove(obj.Id);
                }
            }

            //Cached fields must be resized before the DB state should be saved.
            foreach (var kvp in prevFieldMap)
            {
                // Removing the field from the entity set deletes the row, and removing it from
                // FieldSet keeps the loaded collection consistent with what will be saved.
                var prevField = kvp.Value;
                cnt.FieldSet.Remove(prevField);
                Context.Set<Models.ContactField>().Remove(prevField);
            }


            cnt.ModifiedTimeUTC = DateTime.UtcNow;

            // With forceAlive, which is the default for Update and is always used by AddOrUpdate,
            // editing a soft-deleted contact also undeletes it.
            if (forceAlive)
            {
                cnt.IsDelete = false;
            }

            this.BuildMetaData(contact, cnt);
            

            {
                //Added a SysLog even for action.
                var actEv = CreateContactActionEventArgs(cnt, Models.WCCSysLogActionType.UpdateCard);
                OnAddSystemLog(actEv);

                __UpdateCategoryContactModifiedTime(contact.Guid, false);
            }
        }

        public IEnumerable<DataModels.WCImageField> GetContactImageInfos(Models.Contact contact)
        {
            var imgInfoLs = new List<DataModels.WCImageField>();

            // Groups the live images by type, newest first. Grouping keeps the source order, so
            // the first image in each group is the newest of its type, and the groups come out in
            // order of each type's newest image.
            var groupByType = from img in contact.ImageSet
                              where !img.IsDelete
                              orderby img.ModifiedTimeUTC descending
                              group img by img.ImageType into imgGrp
                              select new { imgGrp.Key, imgs = imgGrp };

            foreach (var imgGrp in groupByType)
            {
                var img = imgGrp.imgs.First();
                imgInfoLs.Add(new DataModels.WCImageField(img));

                if (imgGrp.imgs.Count() > 1)
                {
                    // CleanUp: De-duplicate the old records where its ImageType is same with the newest one.
                    var olderImgs = imgGrp.imgs.Skip(1).ToList();
                    // Every older live image of the same type is flagged deleted with the current
                    // time. For example, Front images from 10:00 and 9:00 return the 10:00 one and
                    // mark the 9:00 one deleted. This changes tracked entities during a read, and
                    // the next save persists it.
                    olderImgs.ForEach(cc => { cc.IsDelete = true; cc.ModifiedTimeUTC = DateTime.UtcNow; });
                }
            }

            return imgInfoLs;
        }

        public IEnumerable<DataModels.WCImageField> GetContactImageInfos(Guid contactGuid )
        {
            // Returns null for an unknown contact, as opposed to an empty sequence for a contact
            // without images.
            var entry = GetByGuidForContact(contactGuid);
            if (entry == null)
            {
                return null;
            }

            return GetContactImageInfos(entry);
        }

        public string GetImageRowVersion(Guid imageGuid)
        {
            // Returns an empty string when no image has this Guid, deleted or not.
            var entry = GetContactImageByGuid(imageGuid);
            if (entry == null)
            {
                return string.Empty;
            }

            return entry.RowVersion;
        }

        public RetCode IsImageDeleted(Guid imageGuid)
        {
            // Uses the same three outcomes as IsContactDeleted: ErrorDataNotFound, True for a
            // soft-deleted image and False for a live one.
            var entry = GetContactImageByGuid(imageGuid);
            if (entry == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (entry.IsDelete)
                return RetCode.True;
            else
                return RetCode.False;
        }

        public bool IsImageExist(Guid imageGuid, bool includeDeleted)
        {
            // includeDeleted is captured in the expression, so a single query serves both cases.
            System.Linq.Expressions.Expression<Func<Models.ContactImage, bool>> predicate = obj => includeDeleted ? obj.Guid.Equals(imageGuid) : obj.Guid.Equals(imageGuid) && obj.IsDelete == false;

            bool bRet = Context.Set<Models.ContactImage>().Any(predicate);
            return bRet;
        }

        public Image LoadImage(DataModels.WCImageField imageInfo, Common.WCCContactImageSubType subType)
        {
            return LoadImage(imageInfo.Guid, subType);
        }

        public Image LoadImage(Guid imageGuid, Common.WCCContactImageSubType subType)
        {
            // Returns null for an unknown image. Deleted images still load, because no IsDelete
            // filter is applied.
            var img = GetContactImageByGuid(imageGuid);
            if (img == null)
            {
                return null;
            }

            return img.LoadImage(subType);
        }

        public byte[] LoadImageData(Guid imageGuid, Common.WCCContactImageSubType subType)
        {
            // Same lookup as LoadImage, but returns the stored bytes for the requested subtype
            // instead of an Image.
            var img = GetContactImageByGuid(imageGuid);
            if (img == null)
            {
                return null;
            }

            return img.LoadImageData(subType);
        }

        public Models.ContactImage GetContactImageByGuid(Guid imageGuid)
        {
            // Find returns deleted images as well, so callers that care about IsDelete check it
            // themselves.
            return Context.Set<Models.ContactImage>().Find(imageGuid);
        }

        //For image & event:
        private Models.Contact __GetContactByGuid(Guid contactGuid)
        {
            // Same lookup as GetByGuidForContact, also returning soft-deleted contacts.
            return Set.Find(contactGuid);
        }

        private Models.ContactEvent __GetContactEventByGuid(Guid eventGuid)
        {
            return Context.Set<Models.ContactEvent>().Find(eventGuid);
        }

        /// <summary>
        /// Replaces the picture data of an existing image record and returns ErrorDataNotFound for
        /// an unknown Guid. Without forceLive, the RowVersion must match and the deletion state is
        /// left alone. With forceLive the version check is skipped and this image becomes the only
        /// live image of its type. RecognizeLanguage is copied from imageInfo in both cases.
        /// </summary>
        public RetCode SaveImage(
            DataModels.WCImageField imageInfo,
            Image image,
            bool forceLive = false
            )
        {
            var img = GetContactImageByGuid(imageInfo.Guid);
            if (img == null)
            {
                return RetCode.ErrorDataNotFound;
            }
                        
            if ( !forceLive && !img.RowVersion.Equals(imageInfo.RowVersion) )
            {
                return RetCode.ErrorOptimisticLocking;
            }


            // Recovering a deleted contact gets no action from web,
            // so set the RecognizeLanguage from imageInfo to img
            img.RecognizeLanguage = imageInfo.RecognizeLanguage;

            // This query returns the tracked entity for img too, so img is first flagged deleted
            // with the others and takes the shared timestamp, then gets undeleted on the next
            // line.
            if (forceLive)
            {
                DateTime now = DateTime.UtcNow;

                List<Models.ContactImage> imgList = Context.Set<Models.ContactImage>().Where(
                     obj => obj.ContactGuid == img.ContactGuid && obj.ImageType == img.ImageType).ToList();
                imgList.ForEach(obj => { obj.IsDelete = true; obj.ModifiedTimeUTC = now; });
                
                img.IsDelete = false;
            }

            img.SaveImage(image);

            // Only the category timestamp is touched, not the global one.
            __UpdateCategoryContactModifiedTime(img.ContactGuid, false);

            return RetCode.True;
        }

        /// <summary>
        /// Soft-deletes one image after the locking check. Unlike DeleteImage(Guid, string), the
        /// view model's RowVersion is always compared. Other images of the same type are left as
        /// they are.
        /// </summary>
        public RetCode DeleteImage(DataModels.WCImageField imageInfo)
        {
            var entry = GetContactImageByGuid(imageInfo.Guid);
            if (entry == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (entry.IsDelete)
            {
                return RetCode.ErrorDataHasBeenDeleted;
            }

            if( ! entry.RowVersion.Equals(imageInfo.RowVersion) )
            {
                return RetCode.ErrorOptimisticLocking;
            }

            entry.IsDelete = true;
            entry.ModifiedTimeUTC = DateTime.UtcNow;

            __UpdateCategoryContactModifiedTime(entry.ContactGuid, false);

            return RetCode.True;
        }

        /// <summary>
        /// Empty Guids or an unknown image throw ArgumentException, and an image owned by another
        /// contact returns ErrorInvalidParameter. Every image of that type is flagged deleted: the
        /// others get now minus 100 milliseconds and the target gets now. The target therefore has
        /// the latest timestamp of its type, which is the one Restore picks.
        /// </summary>
        public RetCode ForceDeleteImage(Guid contactGuid, Guid imageGuid)
        {
            if (contactGuid.Equals(Guid.Empty) || imageGuid.Equals(Guid.Empty))
            {
                throw new ArgumentException("Invalid contact guid or Image guid.");
            }

            DateTime now = DateTime.UtcNow.AddMilliseconds(-100);
            var img = GetContactImageByGuid(imageGuid);
            if (img == null)
            {
                throw new ArgumentException("The imageGuid is invalid. No image could be found by this imageGuid.");
            }

            if (!img.ContactGuid.Equals(contactGuid))
            {
                return RetCode.ErrorInvalidParameter;
            }

            List<Models.ContactImage> imgList = Context.Set<Models.ContactImage>().Where(
                cc => cc.ContactGuid.Equals(contactGuid) && cc.ImageType == img.ImageType).ToList();
            // For example, at 12:00:00.000 the other images get 11:59:59.900, and the target is
            // reassigned to a fresh UtcNow at or after 12:00:00.000.
            imgList.ForEach(obj => { obj.IsDelete = true; obj.ModifiedTimeUTC = now; if (obj.Guid.Equals(imageGuid)) obj.ModifiedTimeUTC = DateTime.UtcNow; });

            __UpdateCategoryContactModifiedTime(contactGuid, false);

            return RetCode.True;
        }

        /// <summary>
        /// Delete related to API. Change Image type won't invoke this method ...
        /// </summary>
        /// <param name="imageGuid"></param>
        /// <param name="rowVersion"></param>
        /// <returns></returns>
        public RetCode DeleteImage(Guid imageGuid, string rowVersion = null)
        {
            var entry = GetContactImageByGuid(imageGuid);
            if (entry == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (entry.IsDelete)
            {
                return RetCode.ErrorDataHasBeenDeleted;
            }

            if (rowVersion != null && !entry.RowVersion.Equals(rowVersion))
            {
                return RetCode.ErrorOptimisticLocking;
            }

            entry.IsDelete = true;
            entry.ModifiedTimeUTC = DateTime.UtcNow;

            __UpdateCategoryContactModifiedTime(entry.ContactGuid, false);

            return RetCode.True;
        }


        /// <summary>
        /// Returns null for an unknown contact. The contact entity creates the image, the category
        /// is stamped, and both are saved together. The new field is then inserted at the front of
        /// contact.ImageInfo, ahead of older entries.
        /// </summary>
        public DataModels.WCImageField CreateImage(DataModels.WCContact contact, Common.WCCContactImageType imageType, Image image)
        {
            var cntEntry = __GetContactByGuid(contact.Guid);
            if (cntEntry == null)
            {
                return null;
            }

            var img = cntEntry.SaveImage(image, imageType);
            
            // add proper way update modified time of category of type wccPublic...
            __UpdateCategoryContactModifiedTime(contact.Guid, false);

            Context.SaveChanges();

            var imgField = new DataModels.WCImageField(img);
            contact.ImageInfo.Insert(0, imgField);

            return imgField;
        }

        public DataModels.WCImageField CreateImage(Guid contactGuid, Common.WCCContactImageType imageType, Image image)
        {
            // Same flow as the overload above, but it has no view model to update, so it only
            // returns the new field.
            var cntEntry = __GetContactByGuid(contactGuid);
            if (cntEntry == null)
            {
                return null;
            }

            var img = cntEntry.SaveImage(image, imageType);

            // add proper way update modified time of category of type wccPublic...
            __UpdateCategoryContactModifiedTime(contactGuid, false);

            Context.SaveChanges();

            var imgField = new DataModels.WCImageField(img);

            return imgField;
        }

        public Models.ContactImage CreateImage(Guid contactGuid, Common.WCCContactImageType imageType, byte[] rawBytes)
        {
            // Passes 0 as the recognition language, which the four-argument overload stores as
            // RecognizeLanguage.
            return CreateImage(contactGuid, imageType, 0, rawBytes);
        }

        /// <summary>
        /// Note that only Jpeg is supported for image creation by ContactRepo.
        /// </summary>
        public Models.ContactImage CreateImage(Guid contactGuid, Common.WCCContactImageType imageType, int recongLang, byte[] rawBytes)
        {
            // Null or empty bytes and unknown contacts both return null, with nothing staged.
            if (rawBytes == null || !rawBytes.Any())
            {
                return null;
            }

            var cntEntry = __GetContactByGuid(contactGuid);
            if (cntEntry == null)
            {
                return null;
            }

            //The app can receive this new image through "Contact Query" API.
            __UpdateCategoryContactModifiedTime(contactGuid, false );

            // This save runs before the image is created below, so the returned image and its
            // RecognizeLanguage are still unsaved. The caller has to save them.
            Context.SaveChanges();

            //Models.ContactImage is from database storage.
            var ms = new MemoryStream(rawBytes);
            // The bytes are handed to the contact entity as a stream, and it creates the image row
            // of the given type.
            var cntImg = cntEntry.SaveImage(ms, imageType);
            cntImg.RecognizeLanguage = recongLang;

            return cntImg;
        }

        //It won't rebuild images' image type.
        public RetCode UpdateImage(Guid imageGuid, int recongLang, byte[] rawBytes, out Models.ContactImage cntImg, string rowVersion = null )
        {
            cntImg = null;
            if (rawBytes == null || !rawBytes.Any())
            {
                return RetCode.ErrorInvalidParameter;
            }

            //Load
            cntImg = GetContactImageByGuid(imageGuid);
            if (cntImg == null)
            {
                return RetCode.ErrorDataNotFound;
            }

            if (!string.IsNullOrEmpty(rowVersion) && !string.Equals(cntImg.RowVersion, rowVersion))
            {
                return RetCode.ErrorOptimisticLocking;
            }
            //The app can receive this new image through "Contact Query" API.
            __UpdateCategoryContactModifiedTime(cntImg.ContactGuid, false);

            //Delete all other images of the same type.
            var cntEntry = GetByGuidForContact(cntImg.ContactGuid);
            // Once the other images of this type are deleted, the updated image can be the only
            // live image of its type.
            cntEntry.DeleteImage(cntImg.ImageType, cntImg.Guid);

            //Insert
            cntImg.IsDelete = false;
            // The image is also undeleted, so updating a deleted image revives it.
            cntImg.RecognizeLanguage = recongLang;
            cntImg.ModifiedTimeUTC = DateTime.UtcNow;
            cntImg.SaveImage(rawBytes);

            return RetCode.True;
        }

        /// <summary>
        /// Wraps the base save in an ambient TransactionScope with ReadCommitted isolation and a
        /// one-minute timeout. Complete runs only after the base save succeeds; an exception
        /// disposes the scope uncompleted and rolls the transaction back. Only calls through this
        /// override get the scope, while Context.SaveChanges calls elsewhere in this class go
        /// straight to the context.
        /// </summary>
        public override int SaveChanges()
        {
            var option = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = new TimeSpan(0, 1, 0)
            };

            using (var txScope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                var result = base.SaveChanges();
                txScope.Complete();

                return result;
            }
        }

        // 通过修改数据，用于更新之前有更新了登录用户名，creator信息，无法同步更改的数据，目前仅供本地数据使用
        internal void RebuildCreatorInformation()
        {
            // This rebuild uses the account Name, while GetCreator and BuildCreator use
            // DisplayName.
            var accountNameDic = Context.Set<Models.Account>().ToDictionary(act => act.Guid, act => act.Name);

            // 更新creator信息部分
            var contactList = this.Context.Set<Models.Contact>().Include(cnt => cnt.ContactMetadata).Include(cnt => cnt.ContactQueryAid).ToList();
            // Every contact is loaded with both aid rows included. A contact that lacks either aid
            // row makes the assignments below throw, so the rebuild expects both rows to exist. A
            // contact with no owner, or with an owner that has no account, gets "admin".
            foreach (var cnt in contactList)
            {
                var ownerGuid = cnt.OwnerGuid;
                var creatorName = "admin";

                if (ownerGuid != null)
                {
                    //创建人的的owner，没有账户的概念
                    if (accountNameDic.ContainsKey(cnt.OwnerGuid.Value))
                    {
                        creatorName = accountNameDic[cnt.OwnerGuid.Value];
                    }


                }

                cnt.ContactMetadata.Creator = creatorName;
                cnt.ContactQueryAid.Creator = creatorName;
            }

            this.Context.SaveChanges();
        }

        /// <summary>
        /// Returns null for an unknown contact. The event gets the given Guid, and actionTimeUTC,
        /// when given, replaces both of the constructor's timestamps, so a replayed event keeps the
        /// time the action was recorded. The event is saved at once.
        /// </summary>
        private Models.ContactEvent CreateEvent(Guid contactGuid, Guid? eventGuid = null, DateTime? actionTimeUTC = null)
        {
            var cont = Set.Find(contactGuid);
            if (null == cont)
            {
                return null;
            }

            var ev = new Models.ContactEvent(eventGuid);
            ev.ContactGuid = contactGuid;

            ev.CreatedTimeUTC = actionTimeUTC ?? ev.CreatedTimeUTC;
            ev.ModifiedTimeUTC = actionTimeUTC ?? ev.ModifiedTimeUTC;
                        
            // Add to context..
            var entry = Context.Set<Models.ContactEvent>().Add(ev);

            Context.SaveChanges();

            return entry;

        }

        private DataModels.WCEventField GetEventField(Models.ContactEvent evt, bool bIncludeDelete)
        {
            // Converts a stored event into the view model, passing bIncludeDelete on to the
            // conversion.
            return new DataModels.WCEventField(evt, bIncludeDelete);
        }

        public DataModels.WCEventField GetEventField(Guid eventGuid, bool bIncludeDelete = false)
        {
            // Returns null both for an unknown Guid and for a deleted event when bIncludeDelete is
            // false.
            var ev = GetEvent(eventGuid, bIncludeDelete);
            if (ev != null)
            {
                return GetEventField(ev, bIncludeDelete);
            }

            return null;

        }

        public Models.ContactEvent GetEvent(Guid eventGuid, bool bIncludeDelete = false)
        {
            var ev = Context.Set<Models.ContactEvent>().Find(eventGuid);

            if (null == ev)
            {
                return null;
            }

            // A deleted event is hidden unless the caller asks for deleted ones.
            if (ev.IsDelete && !bIncludeDelete)
            {
                return null;
            }

            return ev;
        }

        /// <summary>
        /// Returns a list, empty when the contact has no matching events. It never returns null.
        /// </summary>
        public IEnumerable<DataModels.WCEventField> GetEventFields(Models.Contact contact, bool bIncludeDelete)
        {

            var cntEv = new List<DataModels.WCEventField>();
            foreach (var ev in contact.EventSet)
            {
                if (ev.IsDelete && !bIncludeDelete)
                {
                    continue;
                }

                var commonEv = new DataModels.WCEventField(ev, bIncludeDelete);
                cntEv.Add(commonEv);
            }

            return cntEv;
        }

        public IEnumerable<DataModels.WCEventField> GetEventFields(Guid contactGuid, bool bIncludeDelete = false)
        {
            // A null result means an unknown contact, which callers such as
            // GetEventFields(WCContact) tell apart from an empty list.
            var contact = GetByGuidForContact(contactGuid);
            if (contact == null)
            {
                return null;
            }

            return GetEventFields(contact, bIncludeDelete);
        }

        /// <summary>
        /// With no threshold every event passes. Otherwise the event passes when it, or any of its
        /// images or attachments, was modified at or after the threshold; deleted children count
        /// too. For example, an event changed at 9:00 with an image changed at 10:30 passes a 10:00
        /// threshold.
        /// </summary>
        private bool CheckEventByTime(Models.ContactEvent evt, DateTime? dt)
        { 
            if(!dt.HasValue)
                return true;
            if( evt.ModifiedTimeUTC >= dt )
                return true;

            foreach(var img in evt.ImageSet)
            { 
                if(img.ModifiedTimeUTC >= dt)
                    return true;
            }

            foreach(var att in evt.AttachmentSet)
            { 
                if(att.ModifiedTimeUTC >= dt)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns raw events for incremental sync: deleted ones only on request, and only those
        /// changed since fromTime when it is given. Returns null for an unknown contact.
        /// </summary>
        public IEnumerable<Models.ContactEvent> GetEvents(Guid contactGuid, bool bIncludeDelete = false, DateTime? fromTime = null)
        {
            var contact = GetByGuidForContact(contactGuid);
            if (contact == null)
            {
                return null;
            }

            var cntEv = new List<Models.ContactEvent>();
            foreach (var ev in contact.EventSet)
            {
                if (ev.IsDelete && !bIncludeDelete)
                {
                    continue;
                }

                if(fromTime.HasValue && !CheckEventByTime(ev, fromTime))
                    continue;

                cntEv.Add(ev);
            }

            return cntEv;
        }

        #region Event action...

        /// <summary>
        /// Returns false for an unknown event and does not check IsDelete. Without actionTimeUTC
        /// the modified time becomes now, unlike the delete helpers, which keep the old time. Saves
        /// at once.
        /// </summary>
        private bool UpdateEventText(Guid eventGuid, string text, DateTime? actionTimeUTC = null)
        {
            var ev = Context.Set<Models.ContactEvent>().Find(eventGuid);
            if (null == ev)
            {
                return false;
            }

            ev.LongText = text;
            ev.ModifiedTimeUTC = actionTimeUTC ?? DateTime.UtcNow;

            Context.SaveChanges();

            return true;
        }

        /// <summary>
        /// Moves the uploaded file into a per-day subfolder named yyyyMMdd from the local clock,
        /// under a new random name ending in ".wcevf". destFileName is combined from destStorePath,
        /// so it is absolute when the store path is rooted. It returns false when the source is
        /// missing or the move throws; an error while creating the day folder propagates to the
        /// caller instead.
        /// </summary>
        private bool MoveEventFileToDestFolder(string sourceEventFileName, string destStorePath, out string destFileName)
        {
            destFileName = "";
            if (!File.Exists(sourceEventFileName))
                return false;

            string dir = Path.Combine(destStorePath, string.Format("{0:yyyyMMdd}", DateTime.Now));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            destFileName = Path.Combine(dir, Guid.NewGuid().ToString()+".wcevf");
            try
            {
                File.Move(sourceEventFileName, destFileName);
            }
            catch (System.Exception)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns null when the event is unknown or the uploaded file cannot be moved, and then
        /// adds no row. The image keeps the Guid, original name and thumbnail data from the action
        /// parameter. Saves at once.
        /// </summary>
        private Models.ContactEventImage AddEventImage(Guid eventGuid, Models.EvActPara_AddImage addImagePara, DateTime? actionTimeUTC = null)
        {
            var ev = Context.Set<Models.ContactEvent>().Find(eventGuid);
            if (null == ev)
            {
                return null;
            }

            string destFile;
            if (!MoveEventFileToDestFolder(addImagePara.UploadedFilePath, eventImageStorePath, out destFile))
            {
                return null;
            }

            var img = new Models.ContactEventImage(addImagePara.EventImageGuid)
            {
                ContactEventGuid = ev.Guid,
                RelativePath = destFile,
                OriginFilename = addImagePara.OriginFilename,
                RawData = addImagePara.ThumbImageRawData,
            };

            img.ModifiedTimeUTC = actionTimeUTC ?? img.ModifiedTimeUTC;

            ev.ImageSet.Add(img);

            Context.SaveChanges();

            return img;
        }

        public Models.ContactEventImage GetEventImage(Guid eventImageGuid)
        {
            return Context.Set<Models.ContactEventImage>().Find(eventImageGuid);
        }

        private bool DeleteEventImage(Guid eventImageGuid, DateTime? actionTimeUTC = null)
        {
            var img = Context.Set<Models.ContactEventImage>().Find(eventImageGuid);
            // An unknown image counts as success, so replaying a delete twice is harmless.
            if (null == img)
            {
                return true;
            }

            img.IsDelete = true;
            // Without actionTimeUTC the old modified time is kept, so the delete is not seen by a
            // time-based sync filter such as CheckEventByTime.
            img.ModifiedTimeUTC = actionTimeUTC ?? img.ModifiedTimeUTC;

            Context.SaveChanges();

            return true;
        }

        /// <summary>
        /// Mirrors AddEventImage for attachments: it returns null for an unknown event or a failed
        /// file move, keeps the given attachment Guid and original name, and saves at once.
        /// </summary>
        private Models.ContactEventAttachment AddEventAttachment(Guid eventGuid, string uploadedAttachedFilePath, string attachmentOriginFilename, Guid? eventAttachmentGuid, DateTime? actionTimeUTC = null)
        {
            var ev = Context.Set<Models.ContactEvent>().Find(eventGuid);
            if (null == ev)
            {
                return null;
            }

            string destFile;
            if (!MoveEventFileToDestFolder(uploadedAttachedFilePath, eventFileStorePath, out destFile))
            {
                return null;
            }

            var att = new Models.ContactEventAttachment(eventAttachmentGuid)
            {
                ContactEventGuid = ev.Guid,
                OriginFilename = attachmentOriginFilename,
                RelativePath = destFile,
            };

            att.ModifiedTimeUTC = actionTimeUTC ?? att.ModifiedTimeUTC;

            ev.AttachmentSet.Add(att);

            Context.SaveChanges();

            return att;
        }

        public Models.ContactEventAttachment GetEventAttachment(Guid eventAttachmentGuid)
        {
            return Context.Set<Models.ContactEventAttachment>().Find(eventAttachmentGuid);
        }

        private bool DeleteEventAttachment(Guid eventAttachmentGuid, DateTime? actionTimeUTC = null)
        {
            // An unknown attachment counts as success, so repeated deletes are harmless.
            var att = Context.Set<Models.ContactEventAttachment>().Find(eventAttachmentGuid);
            if (null == att)
            {
                return true;
            }

            att.IsDelete = true;
            att.ModifiedTimeUTC = actionTimeUTC ?? att.ModifiedTimeUTC;

            Context.SaveChanges();

            return true;
        }

        private bool DeleteEvent(Guid eventGuid, DateTime? actionTimeUTC = null)
        {
            // An unknown event counts as success. The event is only flagged deleted; its images
            // and attachments stay until ClearDeletedEventRecordsAndAssociates runs.
            var ev = Context.Set<Models.ContactEvent>().Find(eventGuid);
            if (null == ev)
            {
                return true;
            }

            ev.IsDelete = true;
            ev.ModifiedTimeUTC = actionTimeUTC ?? ev.ModifiedTimeUTC;

            Context.SaveChanges();

            return true;
        }
        #endregion

        public string GetEventTempStorePath()
        {
            // Returns the same shared static path as EventTempStorePath.
            return eventTempStorePath;
        }

        public void ClearDeletedEventRecordsAndAssociates()
        {
            // Get the events which are deleted..
            var evList = Context.Set<Models.ContactEvent>().Where(ev => ev.IsDelete).ToList();

            // Every deleted event is removed together with all of its images and attachments,
            // whatever their own flags, and their files are deleted from disk. The children use
            // bSave false so that one save below commits them all.
            foreach (var ev in evList)
            {
                var imgList = ev.ImageSet.ToList();
                imgList.ForEach(img => EventTable_DeleteImage(img, false));

                var attList = ev.AttachmentSet.ToList();
                attList.ForEach(att => EventTable_DeleteAttachment(att, false));

                Context.Set<Models.ContactEvent>().Remove(ev);
            }

            // This save comes before the next two queries, which read the database. Children
            // already removed above would otherwise be returned and removed a second time.
            Context.SaveChanges();

            // Get the images which are deleted, no max age limit required.. the parent record will be deleted..
            var imgList2 = Context.Set<Models.ContactEventImage>().Where(img => img.IsDelete).ToList();
            // The remaining deleted images and attachments belong to live events, and they are
            // purged in the same way with one final save.
            imgList2.ForEach(img => EventTable_DeleteImage(img, false));

            // Get attachments which are deleted..
            var attList2 = Context.Set<Models.ContactEventAttachment>().Where(att => att.IsDelete).ToList();
            attList2.ForEach(att => EventTable_DeleteAttachment(att, false));

            Context.SaveChanges();
        }

        
        /// <summary>
        /// Deletes the stored file, and its day folder once the folder has no files left, then
        /// removes the row. bSave false lets the caller batch several removals into one save.
        /// </summary>
        private void EventTable_DeleteImage(Models.ContactEventImage img, bool bSave = true)
        {
            bool bCheckAndDeleteFolder = true;
            TryDeleteFile(img.RelativePath, bCheckAndDeleteFolder);

            Context.Set<Models.ContactEventImage>().Remove(img);

            if (bSave)
            {
                Context.SaveChanges();
            }
        }

        private void EventTable_DeleteAttachment(Models.ContactEventAttachment attach, bool bSave = true)
        {
            bool bCheckAndDeleteFolder = true;
            TryDeleteFile(attach.RelativePath, bCheckAndDeleteFolder);

            Context.Set<Models.ContactEventAttachment>().Remove(attach);

            if (bSave)
            {
                Context.SaveChanges();
            }
        }

        #region Event action caching...
        public RetCode EventAction_CreateSession(Guid contactGuid, out Guid sessionGuid)
        {
            // Any contact Guid is accepted here. The contact only has to exist when
            // EventAction_CloseSession replays the session.
            var createSession = new Models.EvActPara_CreateSession(contactGuid);

            var newAction = new Models.ContactEventAction(
                Models.ContactEventActionType.CreateSession, createSession);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            // The action is saved before SessionID is read, and that SessionID becomes the session
            // Guid under which all later actions of this session are recorded.
            Context.SaveChanges();

            sessionGuid = newAction.SessionID;

            return RetCode.True;
        }



        public RetCode EventAction_CreateEvent(Guid sessionGuid, out Guid retEventGuid)
        {
            // SequentialGuid supplies the event Guid when the caller does not pick one.
            var eventGuid = SequentialGuid.NewGuid();
            return EventAction_CreateEvent(sessionGuid, eventGuid, out retEventGuid);
        }

        /// <summary>
        /// Records a CreateEvent action for the session. A Guid already used by a stored event,
        /// including a deleted one, or by a pending CreateEvent action is replaced with a fresh
        /// one. The action is still recorded, and ErrorGuidConflict tells the caller to use
        /// retEventGuid rather than the Guid it passed.
        /// </summary>
        public RetCode EventAction_CreateEvent(Guid sessionGuid, Guid eventGuid, out Guid retEventGuid)
        {
            var retVal = RetCode.True;

            var entryEvSession = new Models.ContactEventAction(Models.ContactEventActionType.CreateEvent,
            sessionGuid, eventGuid, null);

            Guid newEventGuid;
            var bIsGuidFree = CheckGuidConflict_ContactEvent(entryEvSession.EventGuid, out newEventGuid);

            if (!bIsGuidFree)
            {
                retVal = RetCode.ErrorGuidConflict;
                entryEvSession.EventGuid = newEventGuid;
            }


            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(entryEvSession);

            Context.SaveChanges();

            retEventGuid = entryEvSession.EventGuid;

            return retVal;


        }




        public RetCode EventAction_AddImage(Guid sessionGuid, Guid eventGuid, string uploadedFilePath, out Guid retEventImageGuid, string originFilename = null)
        {
            var eventImageGuid = SequentialGuid.NewGuid();
            return EventAction_AddImage(sessionGuid, eventGuid, eventImageGuid, uploadedFilePath, out retEventImageGuid, originFilename);
        }

        /// <summary>
        /// Records an AddEventImage action. retEventImageGuid starts as a random Guid, so on
        /// ErrorReachLimitation it refers to no record. The limit check runs first, then the
        /// parameter is prepared and its image Guid is checked for conflicts. A replaced Guid
        /// returns ErrorGuidConflict together with the new value.
        /// </summary>
        public RetCode EventAction_AddImage(Guid sessionGuid, Guid eventGuid, Guid eventImageGuid, string uploadedFilePath, out Guid retEventImageGuid, string originFilename = null)
        {
            retEventImageGuid = System.Guid.NewGuid();

            var limit = CheckEventImageReachLimit(eventGuid);
            if (limit == true)
            {
                return RetCode.ErrorReachLimitation;
            }

            var retVal = RetCode.True;
            var addImgPara = new Models.EvActPara_AddImage(eventImageGuid, uploadedFilePath, originFilename);
            // 保存图片数据
            addImgPara.SaveThumbImageRawData();

            // check the event guid required here though not used..
            Guid newImgGuid;
            
            // Only the image Guid is checked; the event Guid is used as given.
            var bIsGuidFree = CheckGuidConflict_ContactEventImage(addImgPara.EventImageGuid, out newImgGuid);
            if (!bIsGuidFree)
            {
                retVal = RetCode.ErrorGuidConflict;
                addImgPara.EventImageGuid = newImgGuid;
            }

            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.AddEventImage,
            sessionGuid, eventGuid, addImgPara);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            retEventImageGuid = addImgPara.EventImageGuid;

            return retVal;
        }

        public RetCode EventAction_AddAttachment(Guid sessionGuid, Guid eventGuid, string uploadedFilePath, out Guid retEventAttachmentGuid, string originFilename = null)
        {
            var eventAttachmentGuid = SequentialGuid.NewGuid();
            return EventAction_AddAttachment(sessionGuid, eventGuid, eventAttachmentGuid, uploadedFilePath, out retEventAttachmentGuid, originFilename);
        }

        /// <summary>
        /// Mirrors the image overload: limit check first, then a conflict check on the attachment
        /// Guid, which is replaced and reported through ErrorGuidConflict when already taken.
        /// </summary>
        public RetCode EventAction_AddAttachment(Guid sessionGuid, Guid eventGuid, Guid eventAttachmentGuid, string uploadedFilePath, out Guid retEventAttachmentGuid, string originFilename = null)
        {
            retEventAttachmentGuid = System.Guid.NewGuid();
            var limit = CheckEventAttachmentReachLimit(eventGuid);
            if (limit == true)
            {
                return RetCode.ErrorReachLimitation;
            }

            var retVal = RetCode.True;
            var addAttachmentPara = new Models.EvActPara_AddAttachment(eventAttachmentGuid, uploadedFilePath, originFilename);

            // check the event guid required here though not used..
            Guid newEventAttachmentGuid;

            var bIsGuidFree = CheckGuidConflict_ContactEventAttachment(addAttachmentPara.EventAttachmentGuid, out newEventAttachmentGuid);
            if (!bIsGuidFree)
            {
                retVal = RetCode.ErrorGuidConflict;
                addAttachmentPara.EventAttachmentGuid = newEventAttachmentGuid;
            }

            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.AddEventAttachment,
            sessionGuid, eventGuid, addAttachmentPara);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            retEventAttachmentGuid = addAttachmentPara.EventAttachmentGuid;

            return retVal;
        }


        public RetCode EventAction_DeleteImage(Guid sessionGuid, Guid eventGuid, Guid eventImageGuid)
        {
            // Only the action is recorded. Whether the image exists is not checked until replay,
            // where an unknown image is treated as success.
            var delImgPara = new Models.EvActPara_DeleteImage(eventImageGuid);

            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.DeleteEventImage,
            sessionGuid, eventGuid, delImgPara);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_DeleteAttachment(Guid sessionGuid, Guid eventGuid, Guid eventAttachmentGuid)
        {
            // Only the action is recorded; DeleteEventAttachment treats an unknown attachment as
            // success when the session is replayed.
            var delAttachmentPara = new Models.EvActPara_DeleteAttachment(eventAttachmentGuid);

            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.DeleteEventAttachment,
            sessionGuid, eventGuid, delAttachmentPara);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_UpdateText(Guid sessionGuid, Guid eventGuid, string eventText)
        {
            // Every UpdateText action is stored, but when the session is replayed or previewed
            // only the latest one per event takes effect.
            var updateTextPara = new Models.EvActPara_UpdateText(eventText);

            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.UpdateText,
            sessionGuid, eventGuid, updateTextPara);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_CompleteOneEventEdit(Guid sessionGuid, Guid eventGuid)
        {
            // This action marks the point that EventAction_CancelEventEdit will not undo past.
            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.CompleteOneEventEdit,
            sessionGuid, eventGuid, null);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_DeleteEvent(Guid sessionGuid, Guid eventGuid)
        {
            // In EventAction_CloseSession, a DeleteEvent action suppresses every earlier action on
            // the same event within the session.
            var newAction = new Models.ContactEventAction(Models.ContactEventActionType.DeleteEvent,
            sessionGuid, eventGuid, null);

            // add to the event-action table..
            Context.Set<Models.ContactEventAction>().Add(newAction);

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_CancelEventEdit(Guid sessionGuid, Guid eventGuid)
        {
            // Walks the session's actions newest first and removes this event's actions until it
            // reaches any CompleteOneEventEdit in the session. For example, CreateEvent, AddImage,
            // CompleteOneEventEdit, UpdateText, AddImage on one event removes only the last two.
            // Actions of other events are skipped but do not stop the walk.
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(ea => ea.SessionID == sessionGuid).OrderByDescending(
                ea => ea.ActionTime).ToList();
            foreach (var eventAction in eventActionList)
            {
                if (eventAction.ActionType == Models.ContactEventActionType.CompleteOneEventEdit)
                {
                    // Finished, deeper action shall not be cancelled..
                    break;
                }

                // remove the operations..
                if (eventAction.EventGuid.Equals(eventGuid))
                {
                    Context.Set<Models.ContactEventAction>().Remove(eventAction);
                }
            }

            Context.SaveChanges();

            return RetCode.True;
        }



        public RetCode EventAction_CancelSession(Guid sessionGuid)
        {
            // Removes every action of the session, CreateSession included, so a later close of
            // this session returns ErrorItemNotFound.
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(ea => ea.SessionID == sessionGuid).ToList();
            eventActionList.ForEach(e => Context.Set<Models.ContactEventAction>().Remove(e));

            Context.SaveChanges();

            return RetCode.True;
        }

        public RetCode EventAction_CloseSession(Guid sessionGuid)
        {
            // Retrieve the operations of the session..
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(ea => ea.SessionID == sessionGuid).OrderBy(
                ea => ea.ActionTime).ToList();

            // Atleast the session should be created, so..
            var evActCount = eventActionList.Count;
            // No actions at all returns ErrorItemNotFound. A session without its CreateSession
            // action, or with unreadable JSON, returns ErrorDataNotFound. SingleOrDefault throws
            // if two CreateSession actions exist.
            if (0 == evActCount)
            {
                return RetCode.ErrorItemNotFound;
            }

            // Retrieve session info..
            var sessionAction = eventActionList.SingleOrDefault(a => a.ActionType == Models.ContactEventActionType.CreateSession);
            if (null == sessionAction)
            {
                return RetCode.ErrorDataNotFound;
            }

            var json = JsonConvert.DeserializeObject<Models.EvActPara_CreateSession>(sessionAction.JsonActionCotent);
            if (null == json)
            {
                return RetCode.ErrorDataNotFound;
            }

            Guid contGuid = json.ContactGuid;

            // then process the operations which happened in this session.
            for (int i = 0; i < evActCount; i++)
            {
                //筛选 对于一个操作类型，没有删除动作的action
                var evAct = eventActionList[i];
                // Actions are replayed in time order, but an action is skipped when the same event
                // has a strictly later DeleteEvent in this session. For example, CreateEvent
                // followed by DeleteEvent on a new event creates nothing and only runs the delete,
                // which treats the unknown event as success. The DeleteEvent itself always runs,
                // because no later delete follows it.
                if (!eventActionList.Any(e => e.EventGuid.Equals(evAct.EventGuid) && e.ActionType == Models.ContactEventActionType.DeleteEvent && e.ActionTime > evAct.ActionTime))
                {
                    switch (evAct.ActionType)
                    {
                        //如果没有在eventActionList中找到删除事件操作等同一个guid下时间因为这个操作时间新的操作的话就执行，

                        case Models.ContactEventActionType.CreateEvent:
                            // Every replay helper saves by itself and its result is not checked.
                            // An action that fails, such as an image whose upload file is gone, is
                            // passed over, and the session still closes.
                            CreateEvent(contGuid, evAct.EventGuid, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.DeleteEvent:
                            DeleteEvent(evAct.EventGuid, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.AddEventImage:
                            var addImgParaText = evAct.JsonActionCotent;
                            var addImg = JsonConvert.DeserializeObject<Models.EvActPara_AddImage>(addImgParaText);
                            AddEventImage(evAct.EventGuid, addImg, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.DeleteEventImage:
                            var delImgParaText = evAct.JsonActionCotent;
                            var delImg = JsonConvert.DeserializeObject<Models.EvActPara_DeleteImage>(delImgParaText);
                            DeleteEventImage(delImg.EventImageGuid, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.AddEventAttachment:
                            var addAttachmentParaText = evAct.JsonActionCotent;
                            var addAttachment = JsonConvert.DeserializeObject<Models.EvActPara_AddAttachment>(addAttachmentParaText);
                            AddEventAttachment(evAct.EventGuid, addAttachment.UploadedFilePath, addAttachment.OriginFilename, addAttachment.EventAttachmentGuid, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.DeleteEventAttachment:
                            var delAttachmentParaText = evAct.JsonActionCotent;
                            var delAttachment = JsonConvert.DeserializeObject<Models.EvActPara_DeleteAttachment>(delAttachmentParaText);
                            DeleteEventAttachment(delAttachment.EventAttachmentGuid, evAct.ActionTime);
                            break;
                        case Models.ContactEventActionType.UpdateText:
                            //处理，在eventActionList中筛选掉会被覆盖的操作
                            if (!eventActionList.Any(e => e.EventGuid.Equals(evAct.EventGuid) && e.ActionType == Models.ContactEventActionType.UpdateText && e.ActionTime > evAct.ActionTime))
                            {
                                // Only the last UpdateText per event is applied, so earlier texts
                                // in the session never reach the database.
                                var updateText = evAct.JsonActionCotent;
                                var textContent = JsonConvert.DeserializeObject<Models.EvActPara_UpdateText>(updateText);
                                UpdateEventText(evAct.EventGuid, textContent.Text, evAct.ActionTime);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // after the session action is dealt, then should rebuild the new aid data.
            bool bProcessedTheEvent = true;
            // The event search text is rebuilt only after all replays, because it reads the saved
            // events back. This goes through GetByGuid and throws if the contact no longer exists.
            this.BuildAidQueryData(contGuid, bProcessedTheEvent);
            __UpdateCategoryContactModifiedTime(contGuid, false);

            // clean the event session tables..
            eventActionList.ForEach(e => Context.Set<Models.ContactEventAction>().Remove(e));
            // The session's actions, CreateSession included, are removed in the same final save as
            // the aid text and category timestamp.
            Context.SaveChanges();

            return RetCode.True;
        }






        /// <summary>
        /// 这个方法实现类似“undo”机制..
        /// </summary>
        /// <param name="sessionGuid"></param>
        /// <param name="eventGuid"></param>
        /// <returns></returns>
        public DataModels.WCEventField EventAction_GetRefreshedEvent(Guid sessionGuid, Guid eventGuid)
        {
            // Previews an event as it would look after this session closes, without writing
            // anything. It starts from the stored live event, or from a new view model when none
            // is stored, and applies this session's actions for the event in time order. It
            // returns null when nothing is stored and no actions exist, or when any DeleteEvent
            // action is present.
            bool bIncludeDelete = false;

            // 获取当前已经保存的事件..
            var fieldEv = GetEventField(eventGuid, bIncludeDelete);

            // Only actions of this session and this event are read, so edits pending in other
            // sessions do not appear in the preview.
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(
                ea => ea.SessionID.Equals(sessionGuid) && ea.EventGuid.Equals(eventGuid)
            ).OrderBy(ea => ea.ActionTime).ToList();

            // 检查是否有过操作..
            var evActCount = eventActionList.Count;

            // 没有记录，且没有指定操作，则说明这个事件没有内容..
            if (null == fieldEv && evActCount == 0)
            {
                return null;
            }

            // 创建新事件..
            if (null == fieldEv)
            {
                // A deleted stored event is treated like a missing one, because GetEventField
                // excluded it above.
                fieldEv = new DataModels.WCEventField();
                fieldEv.Guid = eventGuid;

                // 根据操作记录获取创建时间..
                var createAct = eventActionList.FirstOrDefault(e => e.ActionType == Models.ContactEventActionType.CreateEvent);
                // Without a stored event, the preview expects a CreateEvent action among the
                // actions and uses its time as the creation time.
                fieldEv.CreatedTimeUTC = createAct.ActionTime;

            }

            // 用步骤里最后的修改时间（每个步骤都应该是修改过事件的~~~）更新事件的修改时间..
            if (evActCount > 0)
            {
                // The latest action time becomes the preview's modified time, because the list is
                // sorted ascending.
                var modifyAct = eventActionList.Last();
                fieldEv.ModifiedTimeUTC = modifyAct.ActionTime;
            }

            for (int i = 0; i < evActCount; i++)
            {
                var ea = eventActionList[i];

                switch (ea.ActionType)
                {
                    // Any DeleteEvent hides the event, whatever position it has in the list.
                    case Models.ContactEventActionType.DeleteEvent:
                        // 如果有删除事件，则显示为没有这个事件..
                        return null;

                    case Models.ContactEventActionType.AddEventImage:
                        var addImgParaText = ea.JsonActionCotent;
                        var addImg = JsonConvert.DeserializeObject<Models.EvActPara_AddImage>(addImgParaText);

                        var fieldEvImg = new DataModels.WCEventImage(addImg);
                        fieldEv.Images.Add(fieldEvImg);

                        break;
                    case Models.ContactEventActionType.DeleteEventImage:
                        var delImgParaText = ea.JsonActionCotent;
                        var delImg = JsonConvert.DeserializeObject<Models.EvActPara_DeleteImage>(delImgParaText);

                        // The image is removed by Guid from the preview list, whether it came from
                        // the stored event or from an earlier AddEventImage action in the list.
                        var evImg = fieldEv.Images.SingleOrDefault(obj => obj.Guid.Equals(delImg.EventImageGuid));
                        fieldEv.Images.Remove(evImg);
                        break;
                    case Models.ContactEventActionType.AddEventAttachment:
                        var addAttachmentParaText = ea.JsonActionCotent;
                        var addAttachment = JsonConvert.DeserializeObject<Models.EvActPara_AddAttachment>(addAttachmentParaText);

                        var fieldEvAtt = new DataModels.WCEventAttachment(addAttachment);
                        fieldEv.Attachments.Add(fieldEvAtt);

                        break;
                    case Models.ContactEventActionType.DeleteEventAttachment:
                        var delAttachmentParaText = ea.JsonActionCotent;
                        var delAttachment = JsonConvert.DeserializeObject<Models.EvActPara_DeleteAttachment>(delAttachmentParaText);

                        var evAtt = fieldEv.Attachments.SingleOrDefault(obj => obj.Guid.Equals(delAttachment.EventAttachmentGuid));
                        fieldEv.Attachments.Remove(evAtt);
                        break;
                    case Models.ContactEventActionType.UpdateText:
                        //处理，在eventActionList中筛选掉会被覆盖的操作
                        if (!eventActionList.Any(e => e.EventGuid.Equals(ea.EventGuid) && e.ActionType == Models.ContactEventActionType.UpdateText && e.ActionTime > ea.ActionTime))
                        {
                            // As in EventAction_CloseSession, only the latest UpdateText sets the
                            // preview text.
                            var updateText = ea.JsonActionCotent;
                            var textContent = JsonConvert.DeserializeObject<Models.EvActPara_UpdateText>(updateText);
                            fieldEv.TextContent = textContent.Text;
                        }
                        break;
                    default:
                        break;
                }
            }

            return fieldEv;
        }

        public void ClearEventActionTable()
        {
            // Actions recorded more than three hours ago are removed; for example, at 15:00 UTC
            // the cutoff is 12:00. A session that spans the cutoff loses only its older actions.
            // If that includes CreateSession, a later EventAction_CloseSession returns
            // ErrorDataNotFound.
            DateTime temp = DateTime.UtcNow.AddHours(-3);
            List<Models.ContactEventAction> actList = Context.Set<Models.ContactEventAction>().Where(ea => ea.ActionTime < temp).ToList();

            foreach (var act in actList)
            {
                if (act.ActionType == Models.ContactEventActionType.AddEventImage)
                {
                    // Uploaded files of expired add actions are deleted from disk, because their
                    // actions can no longer be replayed to move them.
                    var obj = JsonConvert.DeserializeObject<Models.EvActPara_AddImage>(act.JsonActionCotent);
                    // No folder check and delete needed yet, all process..
                    TryDeleteFile(obj.UploadedFilePath);
                }

                if (act.ActionType == Models.ContactEventActionType.AddEventAttachment)
                {
                    var obj = JsonConvert.DeserializeObject<Models.EvActPara_AddAttachment>(act.JsonActionCotent);
                    // No folder check and delete needed yet, all process..
                    TryDeleteFile(obj.UploadedFilePath);
                }

                // Every expired action is removed, whatever its type, and one save at the end
                // commits them all.
                Context.Set<Models.ContactEventAction>().Remove(act);
            }

            Context.SaveChanges();

        }

        /// <summary>
        /// Returns true when the Guid is free. On a conflict it draws a new SequentialGuid and
        /// recurses until a free one is found, leaves it in retEventGuid and returns false. Both
        /// stored events, including deleted ones, and pending CreateEvent actions count as taken.
        /// </summary>
        private bool CheckGuidConflict_ContactEvent(Guid eventGuid, out Guid retEventGuid)
        {
            retEventGuid = eventGuid;

            // if contact guid has not confict, return true;

            //是否有信变更请求
            if (null != GetEventField(eventGuid, true))//已经存在这个guid，表示有
            {
                // The recursive call writes the final free Guid into retEventGuid. Its own return
                // value is not needed, because this level already knows a replacement happened.
                CheckGuidConflict_ContactEvent(SequentialGuid.NewGuid(), out retEventGuid);
                return false;
            }

            //是否有新建请求
            if (Context.Set<Models.ContactEventAction>().Any(ac => ac.ActionType == Models.ContactEventActionType.CreateEvent && ac.EventGuid.Equals(eventGuid)))
            {

                // Pending CreateEvent actions count as taken, so two open sessions cannot claim
                // the same new event Guid.
                CheckGuidConflict_ContactEvent(SequentialGuid.NewGuid(), out retEventGuid);
                return false;
            }

            return true;
        }

        private bool CheckGuidConflict_ContactEventImage(Guid eventImageGuid, out Guid retEventImageGuid)
        {
            retEventImageGuid = eventImageGuid;

            // if contact guid has not confict, return true;

            if (null != GetEventImage(eventImageGuid))
            {
                // Stored event images count as taken, and the recursion draws new Guids until one
                // is free.
                CheckGuidConflict_ContactEventImage(SequentialGuid.NewGuid(), out retEventImageGuid);

                return false;
            }

            // Get all event action of this type..
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(ac => ac.ActionType == Models.ContactEventActionType.AddEventImage).ToList();
            // Pending image Guids live only inside the JSON parameters, so every AddEventImage
            // action is deserialized and compared. The cost grows with the number of pending
            // actions.
            foreach (var eventAction in eventActionList)
            {
                var para = JsonConvert.DeserializeObject<Models.EvActPara_AddImage>(eventAction.JsonActionCotent);
                if (para.EventImageGuid.Equals(eventImageGuid))
                {
                    CheckGuidConflict_ContactEventImage(SequentialGuid.NewGuid(), out retEventImageGuid);
                    return false;
                }
            }

           return true;
        }

        private bool CheckGuidConflict_ContactEventAttachment(Guid eventAttachmentGuid, out Guid retEventAttachmentGuid)
        {
            retEventAttachmentGuid = eventAttachmentGuid;

            // if contact guid has not confict, return true;

            if (null != GetEventAttachment(eventAttachmentGuid))
            {
                // Same recursion as for images, applied to stored event attachments.
                CheckGuidConflict_ContactEventAttachment(SequentialGuid.NewGuid(), out retEventAttachmentGuid);

                return false;
            }

            // Get all event action of this type..
            var eventActionList = Context.Set<Models.ContactEventAction>().Where(ac => ac.ActionType == Models.ContactEventActionType.AddEventAttachment).ToList();
            // Pending attachment Guids are read from the JSON of every AddEventAttachment action.
            foreach (var eventAction in eventActionList)
            {
                var para = JsonConvert.DeserializeObject<Models.EvActPara_AddAttachment>(eventAction.JsonActionCotent);
                if (para.EventAttachmentGuid.Equals(eventAttachmentGuid))
                {
                    CheckGuidConflict_ContactEventAttachment(SequentialGuid.NewGuid(), out retEventAttachmentGuid);
                    return false;
                }
            }

            return true;
        }

        private bool CheckEventImageReachLimit(Guid eventGuid)
        {
            int imgCount = 0;
            //检查表中现有事件
            var evTable = GetEvent(eventGuid);
            // The count is the event's live stored images plus pending AddEventImage actions minus
            // pending DeleteEventImage actions, across all sessions. For example, 3 stored, 3 adds
            // and 1 delete give 5, which reaches the limit. A deleted or unknown stored event
            // contributes 0.
            if (evTable != null)
            {
                imgCount += evTable.ImageSet.Where(img => !img.IsDelete).ToList().Count;
            }

            //事件检查日志表
            var evActList = Context.Set<Models.ContactEventAction>().Where(ea => ea.EventGuid == eventGuid && ea.ActionType == Models.ContactEventActionType.AddEventImage)
                .ToList();
            // Actions of every session are counted, not only the caller's.
            imgCount += evActList.Count;

            // Each pending delete subtracts one, even if it targets an image that is already
            // deleted.
            evActList = Context.Set<Models.ContactEventAction>().Where(ea => ea.EventGuid == eventGuid && ea.ActionType == Models.ContactEventActionType.DeleteEventImage)
                .ToList();
            imgCount -= evActList.Count;

            if (imgCount >= eventImageMaxLimit)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same counting as CheckEventImageReachLimit, applied to attachments and their
        /// add and delete actions, and compared with eventAttachmentMaxLimit.
        /// </summary>
        private bool CheckEventAttachmentReachLimit(Guid eventGuid)
        {
            int count = 0;
            //检查表中现有事件
            var evTable = GetEvent(eventGuid);
            if (evTable != null)
            {
                count += evTable.AttachmentSet.Where(att => !att.IsDelete).ToList().Count;
            }

            //事件检查日志表
            var evActList = Context.Set<Models.ContactEventAction>().Where(ea => ea.EventGuid == eventGuid && ea.ActionType == Models.ContactEventActionType.AddEventAttachment)
                .ToList();
            count += evActList.Count;

            evActList = Context.Set<Models.ContactEventAction>().Where(ea => ea.EventGuid == eventGuid && ea.ActionType == Models.ContactEventActionType.DeleteEventAttachment)
                .ToList();
            count -= evActList.Count;

            if (count >= eventAttachmentMaxLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing file returns silently. With bCheckAndDeleteFolder, the containing folder is
        /// removed once it holds no files, for example an emptied day folder made by
        /// MoveEventFileToDestFolder. Any failure, including a folder that still has subfolders, is
        /// logged and not rethrown.
        /// </summary>
        private void TryDeleteFile(string path, bool bCheckAndDeleteFolder = false)
        {
            bool bFileExists = File.Exists(path);
            if (!bFileExists)
            {
                return;
            }

            try
            {
                File.Delete(path);

                if (bCheckAndDeleteFolder)
                {
                    string folder = Path.GetDirectoryName(path);
                    var dirInfo = new DirectoryInfo(folder);

                    // Only files are counted, so a folder that still has subfolders passes this
                    // check and then fails in Directory.Delete, which is caught and logged.
                    if (dirInfo.GetFiles().Count() == 0)
                    {
                        Directory.Delete(folder);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to delete file.", ex);
            }
        }


        #endregion

        /// <summary>
        /// Check whether the guid is conflict. If conflicted, give a new guid and return false.
        /// </summary>
        /// <param name="contactGuid"></param>
        /// <param name="retContactGuid">contact guid</param>
        /// <returns></returns>
        public bool CheckGuidConflict_Contact(Guid contactGuid, out Guid retContactGuid)
        {
            retContactGuid = contactGuid;

            // if contact guid has not confict, return true;

            bool bInculdeDeleted = true;
            // Soft-deleted contacts count as taken, so a new contact never reuses a deleted
            // contact's Guid.
            if (this.IsContactExistByGuid(contactGuid, bInculdeDeleted))
            {
                // The recursion keeps drawing SequentialGuid values until one is free, and returns
                // it through retContactGuid.
                CheckGuidConflict_Contact(SequentialGuid.NewGuid(), out retContactGuid);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Check whether the guid is conflict. If conflicted, give a new guid and return false.
        /// </summary>
        /// <param name="contactImageGuid"></param>
        /// <returns></returns>
        public bool CheckGuidConflict_ContactImage(Guid contactImageGuid, out Guid retContactImageGuid)
        {
            retContactImageGuid = contactImageGuid;

            // if contact guid has not confict, return true;
            if (Context.Set<Models.ContactImage>().Any(obj => obj.Guid.Equals(contactImageGuid)))
            {
                // Any stored image, deleted or not, makes the Guid count as taken. The recursion
                // draws new Guids until one is free.
                CheckGuidConflict_ContactImage(SequentialGuid.NewGuid(), out retContactImageGuid);
                return false;
            }

            return true;
        }

    }
}
