using System.Collections.Generic;
using System.Linq;
using WCDatabase.Common;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// One field of a contact. Stored as one Models.ContactField row: each field class says which
    /// value columns hold its parts. Id 0 marks a field that is not stored yet.
    /// </summary>
    public abstract class Field
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public WCCContactFieldType FieldType { get; set; }

        /// <summary>
        /// Position among the fields of the same type (WCContact.ReindexOrder numbers them).
        /// </summary>
        public int Order { get; set; }

        protected Field()
        {
        }

        protected Field(WCCContactFieldType fieldType)
        {
            FieldType = fieldType;
        }

        protected Field(Models.ContactField field)
        {
            Id = field.Id;
            Label = field.Label;
            FieldType = field.FieldType;
            Order = field.Order;
        }

        /// <summary>
        /// The searchable text of the field: its non-empty parts separated by spaces, ended by ';'
        /// so that the texts of several fields can be appended.
        /// </summary>
        public string GetQueryString()
        {
            var parts = QueryValues().Where(s => !string.IsNullOrEmpty(s));
            return string.Join(" ", parts) + ";";
        }

        protected abstract IEnumerable<string> QueryValues();

        /// <summary>
        /// Writes the parts into the value columns of a row.
        /// </summary>
        protected abstract void FillContactField(Models.ContactField field);

        internal Models.ContactField ToContactField(WCCContactFieldType fieldType)
        {
            FieldType = fieldType;
            var field = new Models.ContactField()
            {
                Id = Id,
                FieldType = fieldType,
                Order = Order,
                Label = Label,
            };
            FillContactField(field);
            return field;
        }
    }
}
