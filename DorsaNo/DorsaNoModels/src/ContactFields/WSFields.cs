/*
 * Data shapes for the individual fields of a contact. Each class extends WSField, so every name,
 * company, address, message account, text, date or custom field carries its own Label beside its
 * values. WSContact holds lists of these. No class here checks or converts its values; text stays
 * as given.
 */
namespace DorsaNo.Models.ContactFields
{
    /// <summary>
    /// Base of every contact field; the Label is the only member shared by all of them.
    /// </summary>
    public class WSField
    {
        public string Label { get; set; }
    }

    /// <summary>
    /// One name of a contact, split into its parts, including phonetic forms of the first and last
    /// name.
    /// </summary>
    public class WSName : WSField
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PhoneticFirstName { get; set; }
        public string PhoneticLastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }

    public class WSCompany : WSField
    {
        public string Name { get; set; }
        public string PhoneticName { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
    }

    /// <summary>
    /// One postal address split into parts. GPS and CountryCode are kept as plain text like the
    /// rest.
    /// </summary>
    public class WSAddress : WSField
    {
        public string Street { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GPS { get; set; }
    }

    public class WSInstantMessage : WSField
    {
        public string User { get; set; }
        public string Service { get; set; }
    }

    public class WSStringField : WSField
    {
        public string StrValue { get; set; }
    }

    /// <summary>
    /// The date is held as WSDateTime text, not as a DateTime, so it is only parsed when ToDateTime
    /// is called.
    /// </summary>
    public class WSDateField : WSField
    {
        public WSDateTime DateValue { get; set; }
    }

    /// <summary>
    /// A free pair of field name and value, for data that fits no other field class.
    /// </summary>
    public class WSCustomField : WSField
    {
        public string Field { get; set; }
        public string Value { get; set; }
    }
}
