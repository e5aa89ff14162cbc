/*
 * Holds a contact in a form the views and the session can carry, and converts it to and from the
 * WCContact data model. ToContactViewModel appends one ContactField subclass per data-model field
 * to the lists the constructor creates, and stamps each field with the view model's IsWritable.
 * ContactViewModelToWCContact builds a fresh WCContact and drops list fields whose IsEmpty reports
 * true. ContactField declares the per-field contract (FromDataModelField, ToDataModelField,
 * IsEmpty), which the name, company, address and instant-message subclasses override. In those
 * subclasses null strings arrive as empty strings, and whitespace-only text parts leave as empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.DataModels;
using WCDatabase.Common;
using System.Threading;
using WorldCardCloud.Helpers;
using WCUtilSDK.Helpers;
using WCUtilSDK.Extensions;
using WCDatabase.Repository;

namespace WorldCardCloud.ViewModels
{
    public class ContactViewModel
    {
        public Guid OwnerGuid { get; set; }
        public Guid Guid { get; set; }
        public DateTime CreateTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        /// <summary>
        /// Copied straight through both conversions. The constructor does not set it, so a contact
        /// built from scratch carries null.
        /// </summary>
        public string RowVersion { get; set; }

        // Mode: no authority/readonly/editable
        public ContactViewModelMode Mode
        {
            get
            { return (ContactViewModelMode)ViewModelMode; }
        }
        /// <summary>
        /// Only this int has a setter, so it is the value that gets bound or deserialized. Mode
        /// just casts it, so an int outside the enum's defined values gives an undefined enum
        /// value.
        /// </summary>
        public int ViewModelMode { get; set; }
        /// <summary>
        /// ToContactViewModel reads this and copies it onto every field it creates, so set it
        /// before that call. Each field keeps its own copy, so changing this afterwards does not
        /// update fields already created.
        /// </summary>
        public bool IsWritable { get; set; }

        // Name fields
        public List<ContactNameField> Names { get; set; }
        // Company fields
        public List<ContactCompanyField> Companies { get; set; }
        // Address fields
        public List<ContactAddressField> Addresses { get; set; }
        // Phone fields: phone, fax
        public List<ContactStringField> Phones { get; set; }
        // Email fields
        public List<ContactStringField> Emails { get; set; }
        // Urls and home pages
        public List<ContactStringField> Urls { get; set; }
        // Instant Messages
        public List<ContactInstantMessageField> InstantMessages { get; set; }
        // Dates
        public List<ContactDateField> Dates { get; set; }
        // Other information
        public List<ContactStringField> Others { get; set; }
        // User name
        public string OwnerName { get; set; }
        // Birthday
        public ContactDateField Birthday { get; set; }
        // Note
        public ContactStringField Note { get; set; }
        // Custom fields
        public List<ContactCustomField> CustomFields { get; set; }
        /// <summary>
        /// The constructor leaves this null. ToContactViewModel calls SingleOrDefault on it for
        /// each custom field, so it must be assigned first whenever the contact has custom fields.
        /// Two entries with the same CustomGuid make SingleOrDefault throw.
        /// </summary>
        public List<CustomFieldNameViewModel> CustomFieldNameList { get; set; }
        // Image Data
        public List<ContactImageField> ImageInfos { get; set; }
        public IdPhotoSaveState IdPhotoState
        {
            get
            { return (IdPhotoSaveState)IdPhotoStateValue; }
        }
        /// <summary>
        /// Backing int for IdPhotoState, following the same pattern as ViewModelMode. The
        /// constructor starts it at NoSave.
        /// </summary>
        public int IdPhotoStateValue { get; set; }
        // Public Category
        public EditPublicCategoryViewModel PublicCategories { get; set; }
        
        // Contact's activity
        // This token is for looking for the authority of the activity.
        // This token will be make when the contact is shared to others.
        public Guid EventToken { get; set; }
        /// <summary>
        /// The constructor does not create this list and neither conversion touches it, so it stays
        /// null until assigned.
        /// </summary>
        public List<ContactEventFieldViewModel> Events { get; set; }

        // Source Page
        public SourcePage SrcPage
        {
            get { return (SourcePage)SrcPageValue; }
        }
        public int SrcPageValue { get; set; }

        /// <summary>
        /// Gives each new view model a fresh identifier from SequentialGuid, then runs the main
        /// constructor.
        /// </summary>
        public ContactViewModel() : this(SequentialGuid.NewGuid())
        { }

        /// <summary>
        /// Every list starts empty rather than null, so ToContactViewModel can append directly and
        /// the save loops never meet null. Birthday and Note start as non-null placeholder fields.
        /// </summary>
        public ContactViewModel(Guid guid)
        {
            Guid = guid;
            CreateTimeUTC = DateTime.UtcNow;
            ModifiedTimeUTC = DateTime.UtcNow;
            Names = new List<ContactNameField>();
            Companies = new List<ContactCompanyField>();
            Addresses = new List<ContactAddressField>();
            Phones = new List<ContactStringField>();
            Emails = new List<ContactStringField>();
            Urls = new List<ContactStringField>();
            InstantMessages = new List<ContactInstantMessageField>();
            Dates = new List<ContactDateField>();
            Others = new List<ContactStringField>();
            // ToContactViewModel replaces this object, so the label token survives only on
            // contacts built from scratch.
            Birthday = new ContactDateField() { Label = "_$<birthday>$_" };
            Note = new ContactStringField((int)FieldTypeCode.Note) { Value = string.Empty };
            CustomFields = new List<ContactCustomField>();
            ImageInfos = new List<ContactImageField>();
            IdPhotoStateValue = (int)IdPhotoSaveState.NoSave;

            PublicCategories = new EditPublicCategoryViewModel() { Categories = new List<SelectPublicCategoryViewModel>() };
        }

        /// <summary>
        /// Appends to the existing lists instead of replacing them. On a fresh instance the lists
        /// end up mirroring the contact; calling it twice lists every field twice. IsWritable, and
        /// CustomFieldNameList when custom fields exist, must be set beforehand.
        /// </summary>
        public void ToContactViewModel (WCContact contact)
        {
            Guid = contact.Guid;
            CreateTimeUTC = contact.CreatedTimeUTC;
            ModifiedTimeUTC = contact.ModifiedTimeUTC;
            RowVersion = contact.RowVersion;
            OwnerName = contact.OwnerName;
            // A null owner becomes Guid.Empty here. ContactViewModelToWCContact assigns it back as
            // Guid.Empty, not null.
            OwnerGuid = contact.OwnerGuid.HasValue ? contact.OwnerGuid.Value : Guid.Empty;
            foreach (var item in contact.Names)
            {
                Names.Add(new ContactNameField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Companies)
            {
                Companies.Add(new ContactCompanyField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Addresses)
            {
                Addresses.Add(new ContactAddressField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Phones)
            {
                Phones.Add(new ContactStringField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Emails)
            {
                Emails.Add(new ContactStringField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Urls)
            {
                Urls.Add(new ContactStringField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.InstantMessages)
            {
                InstantMessages.Add(new ContactInstantMessageField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Dates)
            {
                Dates.Add(new ContactDateField(item) { IsWritable = IsWritable });
            }
            foreach (var item in contact.Others)
            {
                Others.Add(new ContactStringField(item) { IsWritable = IsWritable });
            }
            // Birthday is replaced, not updated, so the constructor's label is discarded. Note
            // keeps its object and only its Id, Value and IsWritable change, with a null value
            // stored as empty.
            Birthday = new ContactDateField(contact.Birthday) { IsWritable = IsWritable };
            Note.Id = contact.Note.Id;
            Note.Value = contact.Note.Value ?? string.Empty;
            Note.IsWritable = IsWritable;

            foreach (var item in contact.CustomFields)
            {
                // A custom field is kept only when CustomFieldNameList has a name with the same
                // CustomGuid. Unmatched fields never enter CustomFields, so they are also absent
                // from the contact that ContactViewModelToWCContact builds later.
                var customName = CustomFieldNameList.SingleOrDefault(obj => obj.CustomGuid == item.CustomGuid);
                ContactCustomField field = new ContactCustomField(item);
                if (customName != null)
                {
                    field.FieldName = customName.FieldName;
                    field.IsWritable = IsWritable;
                    CustomFields.Add(field);
                }

            }
            foreach (var item in contact.ImageInfo)
            {
                ImageInfos.Add(new ContactImageField(item) { IsWritable = IsWritable });
                // If there is idphoto saved in db
                if (item.ImageType == WCCContactImageType.IDPhotoImage)
                {
                    IdPhotoStateValue = (int)IdPhotoSaveState.NoSave;
                }
            }
        }

        /// <summary>
        /// Builds a new WCContact from the current state. The list fields are filtered by IsEmpty,
        /// while Birthday, Note and every image are always handled.
        /// </summary>
        public WCContact ContactViewModelToWCContact ()
        {
            WCContact contact = new WCContact(Guid);
            contact.Guid = Guid;
            contact.CreatedTimeUTC = CreateTimeUTC;
            contact.ModifiedTimeUTC = ModifiedTimeUTC;
            contact.RowVersion = RowVersion;
            contact.OwnerGuid = OwnerGuid;

            // A field whose IsEmpty is true is left out entirely: for example, a name row with all
            // seven parts blank, or an address with only Country filled. Each cast matches the
            // data-model list the result goes into.
            foreach (var item in Names) { if (!item.IsEmpty()) { contact.Names.Add((WCNameField)item.ToDataModelField()); } }
            foreach (var item in Companies) { if (!item.IsEmpty()) { contact.Companies.Add((WCCompanyField)item.ToDataModelField()); } }
            foreach (var item in Addresses) { if (!item.IsEmpty()) { contact.Addresses.Add((WCAddressField)item.ToDataModelField()); } }
            foreach (var item in Phones) { if (!item.IsEmpty()) { contact.Phones.Add((WCStringField)item.ToDataModelField()); } }
            foreach (var item in Emails) { if (!item.IsEmpty()) { contact.Emails.Add((WCStringField)item.ToDataModelField()); } }
            foreach (var item in Urls) { if (!item.IsEmpty()) { contact.Urls.Add((WCStringField)item.ToDataModelField()); } }
            foreach (var item in InstantMessages) { if (!item.IsEmpty()) { contact.InstantMessages.Add((WCInstantMessageField)item.ToDataModelField()); } }
            foreach (var item in Dates) { if (!item.IsEmpty()) { contact.Dates.Add((WCDateField)item.ToDataModelField()); } }
            foreach (var item in Others) { if (!item.IsEmpty()) { contact.Others.Add((WCStringField)item.ToDataModelField()); } }
            // Birthday is sent only when its Value is non-null; otherwise the contact's Birthday
            // is null.
            contact.Birthday = Birthday.Value != null ? (WCDateField)Birthday.ToDataModelField() : null;
            contact.Note.Value = Note.Value ?? string.Empty;
            foreach (var item in CustomFields) { if (!item.IsEmpty()) {contact.CustomFields.Add((WCCustomField)item.ToDataModelField()); } }
            // Images are copied member by member without an IsEmpty check, so every entry in
            // ImageInfos reaches the contact. ImageType is cast to WCCContactImageType.
            foreach (var item in ImageInfos)
            {
                WCImageField imageField = new WCImageField((WCCContactImageType)item.ImageType);
                imageField.Guid = item.Guid;
                imageField.CreatedTimeUTC = item.CreateTimeUTC;
                imageField.ModifiedTimeUTC = item.ModifiedTimeUTC;
                imageField.RecognizeLanguage = item.RecognizeLanguage;
                imageField.RowVersion = item.RowVersion;
                contact.ImageInfo.Add(imageField);
            }

            return contact;
        }
    }

    /// <summary>
    /// Base for the editable field rows. Its defaults are Id 0, an empty Label, FieldType None and
    /// IsWritable false. Subclass constructors run after this one and set their own FieldType.
    /// </summary>
    public class ContactField
    {
        public long Id { get; set; }
        /// <summary>
        /// AllowHtml makes MVC request validation accept markup-like text in this property, such as
        /// the angle-bracket label tokens used below.
        /// </summary>
        [System.Web.Mvc.AllowHtmlAttribute]
        public string Label { get; set; }
        public int FieldType { get; set; }
        public bool IsWritable { get; set; }

        public ContactField()
        {
            Id = 0;
            Label = string.Empty;
            FieldType = (int)FieldTypeCode.None;
            IsWritable = false;
        }

        /// <summary>
        /// The base never reports empty, so ContactViewModelToWCContact always keeps a subclass
        /// that does not override this.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Null input is ignored and current values stay. The subclasses shown override this and
        /// cast the argument to their own data-model type first.
        /// </summary>
        public virtual void FromDataModelField(Field field)
        {
            if (field == null)
                return;

            Id = field.Id;
            Label = field.Label;
            FieldType = (int)field.FieldType;
        }

        public virtual Field ToDataModelField()
        {
            return null;
        }
    }

    public class ContactNameField : ContactField
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PhoneticFirstName { get; set; }
        public string PhoneticLastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }

        /// <summary>
        /// Computed on every read from the current name parts and the thread culture; with no
        /// setter, it is output only.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return MakeDisplayName();
            }
        }

        public ContactNameField()
        {
            FieldType = (int)FieldTypeCode.Name;
        }

        public ContactNameField(WCNameField field) : this()
        {
            FromDataModelField(field);
        }

        /// <summary>
        /// The cast throws for a non-null field of another type, while null passes through and is
        /// ignored. Unlike the base version, it copies neither Label nor FieldType, so the
        /// constructor's Name type stays; each null part becomes empty.
        /// </summary>
        public override void FromDataModelField(Field field)
        {
            WCNameField nameField = (WCNameField)field;
            if (nameField == null)
                return;

            Id = nameField.Id;
            FirstName = nameField.FirstName ?? string.Empty;
            MiddleName = nameField.MiddleName ?? string.Empty;
            LastName = nameField.LastName ?? string.Empty;
            PhoneticFirstName = nameField.PhoneticFirstName ?? string.Empty;
            PhoneticLastName = nameField.PhoneticLastName ?? string.Empty;
            Prefix = nameField.Prefix ?? string.Empty;
            Suffix = nameField.Suffix ?? string.Empty;
        }

        /// <summary>
        /// Whitespace-only parts become empty and other text is kept untrimmed: "  " gives "",
        /// while " Ann " stays " Ann ". Label is not copied.
        /// </summary>
        public override Field ToDataModelField()
        {
            WCNameField nameField = new WCNameField();
            nameField.Id = Id;
            nameField.FirstName = string.IsNullOrWhiteSpace(FirstName) ? string.Empty : FirstName;
            nameField.MiddleName = string.IsNullOrWhiteSpace(MiddleName) ? string.Empty : MiddleName;
            nameField.LastName = string.IsNullOrWhiteSpace(LastName) ? string.Empty : LastName;
            nameField.PhoneticFirstName = string.IsNullOrWhiteSpace(PhoneticFirstName) ? string.Empty : PhoneticFirstName;
            nameField.PhoneticLastName = string.IsNullOrWhiteSpace(PhoneticLastName) ? string.Empty : PhoneticLastName;
            nameField.Prefix = string.IsNullOrWhiteSpace(Prefix) ? string.Empty : Prefix;
            nameField.Suffix = string.IsNullOrWhiteSpace(Suffix) ? string.Empty : Suffix;
            return nameField;
        }

        /// <summary>
        /// Reports empty only when all seven parts are null or whitespace, so a row with just a
        /// Suffix still counts as filled.
        /// </summary>
        public override bool IsEmpty()
        {
            if (string.IsNullOrWhiteSpace(FirstName) &&
                string.IsNullOrWhiteSpace(MiddleName) &&
                string.IsNullOrWhiteSpace(LastName) &&
                string.IsNullOrWhiteSpace(PhoneticFirstName) &&
                string.IsNullOrWhiteSpace(PhoneticLastName) &&
                string.IsNullOrWhiteSpace(Prefix) &&
                string.IsNullOrWhiteSpace(Suffix))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The name order comes from the characters, not the culture. When IsCJKString reports true
        /// for FirstName plus LastName, the parts are joined without spaces as Last, First, Middle.
        /// Otherwise they are joined as First, optional Middle, Last with spaces: FirstName "Ann",
        /// a blank MiddleName and LastName "Lee" give "Ann Lee".
        /// </summary>
        private string MakeDisplayName()
        {
            string culture = Thread.CurrentThread.CurrentCulture.Name;
            // Only the mapped culture name is compared below, against "ja-JP".
            culture = WorldCardCloud.Helpers.CultureHelper.GetImplementedCulture(culture);
            string displayName = string.Empty;
            string defaultDisplayName = string.Empty;
            string cjkDisplayName = string.Empty;
            if (string.IsNullOrWhiteSpace(MiddleName))
            {
                defaultDisplayName = FirstName + " " + LastName;
            }
            else
            {
                defaultDisplayName = FirstName + " " + MiddleName + " " + LastName;
            }
            cjkDisplayName = LastName + FirstName + MiddleName;
            displayName = (FirstName + LastName).IsCJKString() ? cjkDisplayName : defaultDisplayName;

            // For ja-JP the phonetic parts are appended in brackets, last name first. If both are
            // blank, the joined string is a single space and the whitespace check skips it. With
            // only PhoneticLastName "Lee", it becomes "Lee ", which is trimmed to "Lee", so the
            // result gets " (Lee)" added.
            if (culture.Equals("ja-JP"))
            {
                string phoneticName = PhoneticLastName + " " + PhoneticFirstName;
                if (!string.IsNullOrWhiteSpace(phoneticName))
                {
                    phoneticName = phoneticName.Trim();
                    displayName = displayName + " " + String.Format("({0})", phoneticName);
                }
            }
            // The trim removes spaces left by missing parts: only LastName "Lee" gives " Lee",
            // which becomes "Lee".
            return displayName.Trim();
        }

    }

    public class ContactCompanyField : ContactField
    {
        public string Name { get; set; }
        public string PhoneticName { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }

        public ContactCompanyField()
        {
            FieldType = (int)FieldTypeCode.Company;
        }

        public ContactCompanyField (WCCompanyField field) : this()
        {
            FromDataModelField(field);
        }

        /// <summary>
        /// Copies the four company parts, with null as empty. Label is not read, so it stays at the
        /// base default.
        /// </summary>
        public override void FromDataModelField(Field field)
        {
            WCCompanyField companyField = (WCCompanyField)field;
            if (companyField == null)
                return;

            Id = companyField.Id;
            Name = companyField.Name ?? string.Empty;
            PhoneticName = companyField.PhoneticName ?? string.Empty;
            Department = companyField.Department ?? string.Empty;
            JobTitle = companyField.JobTitle ?? string.Empty;
        }

        public override Field ToDataModelField()
        {
            WCCompanyField companyField = new WCCompanyField();
            companyField.Id = Id;
            companyField.Name = string.IsNullOrWhiteSpace(Name) ? string.Empty : Name;
            companyField.PhoneticName = string.IsNullOrWhiteSpace(PhoneticName) ? string.Empty : PhoneticName;
            companyField.Department = string.IsNullOrWhiteSpace(Department) ? string.Empty : Department;
            companyField.JobTitle = string.IsNullOrWhiteSpace(JobTitle) ? string.Empty : JobTitle;
            return companyField;
        }

        public override bool IsEmpty()
        {
            if (string.IsNullOrWhiteSpace(Name) &&
                string.IsNullOrWhiteSpace(PhoneticName) &&
                string.IsNullOrWhiteSpace(Department) &&
                string.IsNullOrWhiteSpace(JobTitle))
                return true;
            else
                return false;
        }
    }

    public class ContactAddressField : ContactField
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GPS { get; set; }
        public int LangCode { get; set; }
        public int FormatType { get; set; }
        public string DisplayAddress { get; set; }
        /// <summary>
        /// Neither conversion reads or writes DisplayAddress or AddressFormat.
        /// </summary>
        public string[] AddressFormat { get; set; }

        /// <summary>
        /// The base constructor has already set Label to an empty string, so this check always
        /// passes and every new address starts with the placeholder label token.
        /// </summary>
        public ContactAddressField()
        {
            FieldType = (int)FieldTypeCode.Address;
            if (string.IsNullOrEmpty(Label))
                Label = "_$<work>$_";
        }

        public ContactAddressField (WCAddressField field) : this()
        {
            FromDataModelField(field);
        }

        /// <summary>
        /// Label is copied here, with null as empty, which replaces the constructor's default.
        /// LangCode and FormatType are stored as ints.
        /// </summary>
        public override void FromDataModelField(Field field)
        {
            WCAddressField addressField = (WCAddressField)field;
            if (addressField == null)
                return;
            
            Id = addressField.Id;
            Label = addressField.Label ?? string.Empty;
            Street = addressField.Street ?? string.Empty;
            City = addressField.City ?? string.Empty;
            Zip = addressField.ZIP ?? string.Empty;
            State = addressField.State ?? string.Empty;
            Country = addressField.Country ?? string.Empty;
            CountryCode = addressField.CountryCode ?? string.Empty;
            GPS = addressField.GPS ?? string.Empty;
            LangCode = (int)addressField.LangCode;
            FormatType = (int)addressField.FormatType;
        }

        /// <summary>
        /// Label keeps whitespace-only values, while the other text parts are blanked when
        /// whitespace-only. The ints are cast back to the enums with no range check.
        /// </summary>
        public override Field ToDataModelField()
        {
            WCAddressField addressField = new WCAddressField();
            addressField.Id = Id;
            addressField.Label = Label ?? string.Empty;
            addressField.Street = string.IsNullOrWhiteSpace(Street) ? string.Empty : Street;
            addressField.City = string.IsNullOrWhiteSpace(City) ? string.Empty : City;
            addressField.ZIP = string.IsNullOrWhiteSpace(Zip) ? string.Empty : Zip;
            addressField.State = string.IsNullOrWhiteSpace(State) ? string.Empty : State;
            addressField.Country = string.IsNullOrWhiteSpace(Country) ? string.Empty : Country;
            addressField.CountryCode = string.IsNullOrWhiteSpace(CountryCode) ? string.Empty : CountryCode;
            addressField.GPS = string.IsNullOrWhiteSpace(GPS) ? string.Empty : GPS;
            addressField.LangCode = (WCCLanguageCode)LangCode;
            addressField.FormatType = (WCCAddressFormatType)FormatType;

            return addressField;
        }

        /// <summary>
        /// Only Street, City, Zip and State count. An address with just Country, CountryCode or GPS
        /// filled is empty, so ContactViewModelToWCContact drops it.
        /// </summary>
        public override bool IsEmpty()
        {
            if (string.IsNullOrWhiteSpace(Street) &&
                string.IsNullOrWhiteSpace(City) &&
                string.IsNullOrWhiteSpace(Zip) &&
                string.IsNullOrWhiteSpace(State))
                return true;
            else
                return false;
        }
    }

    public class ContactInstantMessageField : ContactField
    {
        /// <summary>
        /// Service values can hold angle-bracket tokens like the default below, so request
        /// validation is relaxed for this property.
        /// </summary>
        [System.Web.Mvc.AllowHtmlAttribute]
        public string Service { get; set; }
        public string User { get; set; }

        /// <summary>
        /// Service is still null here, so every new instance starts with the placeholder service
        /// token.
        /// </summary>
        public ContactInstantMessageField()
        {
            FieldType = (int)FieldTypeCode.InstantMessage;
            if (string.IsNullOrEmpty(Service))
                Service = "_$<msn>$_";
        }

        public ContactInstantMessageField (WCInstantMessageField field) : this()
        {
            FromDataModelField(field);
        }

        /// <summary>
        /// Copies Label, Service and User with null as empty, so a stored null Service replaces the
        /// default with an empty string.
        /// </summary>
        public override void FromDataModelField(Field field)
        {
            WCInstantMessageField imField = (WCInstantMessageField)field;
            if (imField == null)
                return;

            Id = imField.Id;
            Label = imField.Label ?? string.Empty;
            Service = imField.Service ?? string.Empty;
            User = imField.User ?? string.Empty;
        }

        /// <summary>
        /// Label and Service pass through with only null mapped to empty; User alone is blanked
        /// when whitespace-only.
        /// </summary>
        public override Field ToDataModelField()
        {
            WCInstantMessageField imField = new WCInstantMessageField();
            imField.Id = Id;
            imField.Label = Label ?? string.Empty;
            imField.Service = Service ?? string.Empty;
            imField.User = string.IsNullOrWhiteSpace(User) ? string.Empty : User;
            return imField;
        }

        /// <summary>
        /// Emptiness depends only on User, so a row with just a service or label is dropped on
        /// save.
        /// </summary>
        public override bool IsEmpty()
        {
            if (string.IsNullOrWhiteSpace(User))
                return true;
            else
                return false;
        }
    }
}
