using System;

namespace TTWCXF_C1.Models
{
    #region Plain Text Fields

    /// <summary>
    /// Plain Text Field of Name
    /// </summary>
    public class TTNameField
    {
        /// <summary>
        /// use for cjk lang or first + middle + last
        /// </summary>
        public string Full { get; set; }
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        public string PhoneticFull { get; set; }
        public string PhoneticFirst { get; set; }
        public string PhoneticMiddle { get; set; }
        public string PhoneticLast { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }

        public TTNameField()
        {
            // Every part starts as an empty string, not null, so converted names are empty when a
            // part is unset.
            Full = First = Middle = Last = PhoneticFull = PhoneticFirst = PhoneticLast = PhoneticMiddle = Prefix = Suffix = string.Empty;
        }
    }
    /// <summary>
    /// Plain Text Field of Company Name
    /// </summary>
    public class TTCompanyField
    {
        public string Name { get; set; }
        public string PhoneticName { get; set; }

        public TTCompanyField()
        {
            // Empty, not null, which lets a missing company in the conversion still yield empty
            // strings.
            Name = PhoneticName = string.Empty;
        }
    }
    /// <summary>
    /// Plain Text Field of String Type
    /// </summary>
    public class TTStringField
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public TTStringField()
        {
            // Empty defaults. An empty label is not in _labelMap and converts to other.
            Label = this.Value = string.Empty;
        }
    }
    /// <summary>
    /// Plain Text Field of Address
    /// </summary>
    public class TTAddressField
    {
        public string Label { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIP { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GPS { get; set; }
        public AddressFormatEnum Format { get; set; }

        public TTAddressField()
        {
            // Format defaults to None, which the converter maps to the contact None format.
            Format = AddressFormatEnum.None;
            Label = Street = City = State = ZIP = Country = CountryCode = GPS = string.Empty;
        }
    }
    /// <summary>
    /// Plain Text Field for Instant Message
    /// </summary>
    public class TTIMField
    {
        public string Label { get; set; }
        public string Service { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Constructure of TTIMField
        /// </summary>
        public TTIMField()
        {
            this.Label = Service = Value = String.Empty;
        }
        /// <summary>
        /// Constructure of TTIMField (Initial Label , Service , Value)
        /// </summary>
        /// <param name="label"></param>
        /// <param name="service"></param>
        /// <param name="value"></param>
        public TTIMField(string label, string service, string value)
        {
            // Unlike the default constructor, this one stores nulls as given.
            this.Label = label;
            this.Service = service;
            this.Value = value;
        }
    }
    /// <summary>
    /// Plain Text Field for Date Time
    /// </summary>
    public class TTDateField
    {
        public string Label { get; set; }
        public DateTime Value { get; set; }
        /// <summary>
        /// DateTime.MinValue stands for "no date" when no value is supplied.
        /// </summary>
        public TTDateField() : this(string.Empty, DateTime.MinValue) { }
        public TTDateField(string label, DateTime dt)
        {
            this.Label = label;
            this.Value = dt;
        }
    }
    #endregion
    #region Image Fields

    /// <summary>
    /// Image Field for Images
    /// </summary>
    public class TTImageField
    {
        /// <summary>
        /// Size of Image
        /// </summary>
        public int Size { get; set; }
        /// <summary>
        /// Byte Datas of Image
        /// </summary>
        public byte[] RawBytes { get; set; }
        /// <summary>
        /// Recognize Language ID of Image
        /// </summary>
        public int RecognLangID { get; set; }

        public TTImageField()
        {
            // RawBytes stays null until image data is assigned. Size is set on its own and is not
            // tied to the array length.
            Size = 0;
            RawBytes = null;
            RecognLangID = 0;
        }
    }
    #endregion
}
