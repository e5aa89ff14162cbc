/*
 * Converts contact fields between the web view model and the database field types. Each of the
 * three classes reads a stored field in FromDataModelField, writes a new stored field in
 * ToDataModelField, and reports through IsEmpty whether it holds a value. The typed constructors
 * run the default constructor first, which sets FieldType and, for string and date fields, a
 * placeholder label, and then let FromDataModelField overwrite Id, Label and Value. Null labels
 * and string values are turned into empty strings in both directions.
 */
using System;
using System.Web;
using WCDatabase.Common;
using WCDatabase.DataModels;

namespace WorldCardCloud.ViewModels
{
    public class ContactStringField : ContactField
    {
        public string Value { get; set; }

        public ContactStringField() : this(0)
        {
        }


        /// <summary>
        /// Sets the placeholder label token only when Label is still null or empty at this point,
        /// so a label already present is kept.
        /// </summary>
        public ContactStringField(int type)
        {
            // 預設值
            this.FieldType = type;

            if (string.IsNullOrEmpty(this.Label))
            {
                this.Label = "_$<work>$_";
            }
        }

        /// <summary>
        /// Because the chained constructor runs first, a stored null label ends up as an empty
        /// string rather than the placeholder: the placeholder is set, then FromDataModelField
        /// replaces it with field.Label ?? string.Empty.
        /// </summary>
        public ContactStringField(WCStringField field)
            : this((int)field.FieldType)
        {
            FromDataModelField(field);
        }


        /// <summary>
        /// The as-cast yields null for any other Field subtype, and the method then returns without
        /// touching this object.
        /// </summary>
        public override void FromDataModelField(Field field)
        {
            WCStringField stringField = field as WCStringField;

            if (stringField == null)
            {
                return;
            }

            this.Id = field.Id;
            this.Label = field.Label ?? string.Empty; // 後台可能會出現null label, 新建contact時的field label是null
            this.Value = stringField.Value ?? string.Empty; // 確保字串資料空值不是null
        }


        /// <summary>
        /// Builds a new WCStringField typed from FieldType. A Value of "   " is saved as an empty
        /// string, which matches IsEmpty, as that also counts whitespace-only text as empty.
        /// </summary>
        public override Field ToDataModelField()
        {
            WCStringField stringField = new WCStringField((WCCContactFieldType)(this.FieldType));

            stringField.Id = this.Id; //because SSO case has no id
            stringField.Label = this.Label ?? string.Empty; // 後台可能會出現null label
            stringField.Value = (string.IsNullOrWhiteSpace(this.Value)) ? string.Empty : this.Value; // 有可能是label and value are null. But SAVE DB will fail due to invalid string.

            return stringField;
        }


        public override bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Value);
        }
    }


    public class ContactDateField : ContactField
    {
        public DateTime? Value { get; set; }


        public ContactDateField()
        {
            // 預設值
            this.FieldType = (int)WCCContactFieldType.Date;

            if (string.IsNullOrEmpty(this.Label))
            {
                this.Label = "_$<anniversary>$_";
            }
        }


        public ContactDateField(WCDateField field)
            : this()
        {
            FromDataModelField(field);
        }


        public override void FromDataModelField(Field field)
        {
            WCDateField dateField = field as WCDateField;

            if (dateField == null)
            {
                return;
            }

            this.Id = field.Id;
            this.Label = field.Label ?? string.Empty;
            this.Value = dateField.DateTime;
        }


        public override Field ToDataModelField()
        {
            WCDateField dateField = new WCDateField();

            dateField.Id = this.Id; //because SSO case may have no id
            dateField.Label = this.Label ?? string.Empty;
            // A null Value is written as DateTime.MinValue.
            dateField.DateTime = this.Value ?? DateTime.MinValue;

            return dateField;
        }


        public override bool IsEmpty()
        {
            return (Value == null);
        }
    }


    /// <summary>
    /// Custom fields are identified by CustomGuid; neither conversion copies Label or FieldName, so
    /// FieldName stays unset by these methods.
    /// </summary>
    public class ContactCustomField : ContactField
    {
        public Guid CustomGuid { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }


        public ContactCustomField()
        {
            // 預設值
            this.FieldType = (int)WCCContactFieldType.CustomField;
        }


        public ContactCustomField(WCCustomField field)
            : this()
        {
            FromDataModelField(field);
        }


        public override void FromDataModelField(Field field)
        {
            WCCustomField customField = field as WCCustomField;

            if (customField == null)
            {
                return;
            }

            this.Id = field.Id;
            this.CustomGuid = customField.CustomGuid;
            this.Value = customField.Value ?? string.Empty;
        }


        public override Field ToDataModelField()
        {
            WCCustomField customField = new WCCustomField();

            customField.Id = this.Id; //because SSO case do not have id
            customField.CustomGuid = this.CustomGuid;
            customField.Value = (string.IsNullOrWhiteSpace(this.Value)) ? string.Empty : this.Value; // 有可能為null，因為此Model將配合外部API輸出

            return customField;
        }


        public override bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(this.Value);
        }
    }
}
