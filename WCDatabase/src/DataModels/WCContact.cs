/*
 * Holds a whole contact in memory: its metadata, typed field lists, note, birthday, images and
 * events. FieldLists pairs each field collection with its WCCContactFieldType in a fixed order.
 * ReindexOrder, ToContactFieldList and ComputeSHA1 all walk that sequence, so it decides both the
 * row types and the hash input. ComputeSHA1 hashes each row's Order, so the same fields with
 * different Order values give a different hash; ReindexOrder sets Order from list position. Images
 * and events are not in FieldLists and take no part in rows or hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalreRix;
using Newtonsoft.Json;
using WCDatabase.Common;
using WCDatabase.Models;
using WCUtilSDK.Helpers;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A contact with all its fields, images and events, as the repositories hand it out and take
    /// it in. The field lists are stored as Models.ContactField rows (ToContactFieldList).
    /// </summary>
    public class WCContact : IWCCEntry
    {
        public Guid Guid { get; set; }
        public Guid CategoryGuid { get; set; }

        public DateTime CreatedTimeUTC { get; set; }
        public DateTime UploadTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public string RowVersion { get; set; }
        public string SHA1 { get; set; }
        public bool IsDeleted { get; set; }

        public string OwnerName { get; set; }
        public Guid? OwnerGuid { get; set; }

        public List<WCNameField> Names { get; set; }
        public List<WCCompanyField> Companies { get; set; }
        public List<WCStringField> Phones { get; set; }
        public List<WCStringField> Emails { get; set; }
        public List<WCStringField> Urls { get; set; }
        public List<WCAddressField> Addresses { get; set; }
        public List<WCInstantMessageField> InstantMessages { get; set; }
        public List<WCDateField> Dates { get; set; }
        public List<WCStringField> Others { get; set; }
        public List<WCCustomField> CustomFields { get; set; }
        public WCLongStringField Note { get; set; }
        public WCDateField Birthday { get; set; }

        public List<WCImageField> ImageInfo { get; set; }
        public List<WCEventField> Events { get; set; }

        /// <summary>
        /// A new contact gets a sequential Guid, passed on to the constructor below.
        /// </summary>
        public WCContact() : this(SequentialGuid.NewGuid())
        {
        }

        public WCContact(Guid guid)
        {
            Guid = guid;
            // All three times start as the same instant. Note starts as an empty Note-typed field,
            // so FieldLists skips it until it has a text. Birthday starts null and is skipped too.
            CreatedTimeUTC = UploadTimeUTC = ModifiedTimeUTC = DateTime.UtcNow;

            Names = new List<WCNameField>();
            Companies = new List<WCCompanyField>();
            Phones = new List<WCStringField>();
            Emails = new List<WCStringField>();
            Urls = new List<WCStringField>();
            Addresses = new List<WCAddressField>();
            InstantMessages = new List<WCInstantMessageField>();
            Dates = new List<WCDateField>();
            Others = new List<WCStringField>();
            CustomFields = new List<WCCustomField>();
            Note = new WCLongStringField(WCCContactFieldType.Note);

            ImageInfo = new List<WCImageField>();
            Events = new List<WCEventField>();
        }

        /// <summary>
        /// Numbers the fields of each list 0, 1, 2... in list order.
        /// </summary>
        public void ReindexOrder()
        {
            // Each list restarts at 0: two phones and one email become phones 0 and 1 and email 0.
            // Note and birthday, when present, each get 0.
            foreach (var list in FieldLists())
            {
                int order = 0;
                foreach (var field in list.Item2)
                {
                    field.Order = order++;
                }
            }
        }

        /// <summary>
        /// One row per field, typed by the list it is in. The note goes in only when it has a
        /// text and the birthday only when it is set, so clearing them removes their rows.
        /// </summary>
        public List<ContactField> ToContactFieldList()
        {
            var result = new List<ContactField>();
            foreach (var list in FieldLists())
            {
                foreach (var field in list.Item2)
                {
                    // A null entry in a list produces no row.
                    if (field != null)
                        result.Add(field.ToContactField(list.Item1));
                }
            }
            return result;
        }

        /// <summary>
        /// SHA1 (base64) of the contact's fields: their types, labels, order and values.
        /// </summary>
        public string ComputeSHA1()
        {
            // Each row becomes an array of its type, order, label, date and value slots; value11
            // and value12 are not included. Rows follow FieldLists order, so reordering fields or
            // moving one to another list changes the hash.
            var content = ToContactFieldList()
                .Select(f => new object[] { f.FieldType, f.Order, f.Label, f.DateValue, f.value1, f.value2, f.value3, f.value4, f.value5, f.value6, f.value7, f.value8, f.value9, f.value10, f.value13, f.value14, f.value15, f.value16, f.value17, f.value18 })
                .ToList();
            // The arrays are serialized to JSON with Newtonsoft.Json, and that string is what
            // SHA1Cipher hashes.
            return SHA1Cipher.HashString(JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// Each list is cast to IEnumerable&lt;Field&gt; so one sequence can carry every field
        /// type, through the covariance of IEnumerable&lt;T&gt;.
        /// </summary>
        private IEnumerable<Tuple<WCCContactFieldType, IEnumerable<Field>>> FieldLists()
        {
            yield return Tuple.Create(WCCContactFieldType.Name, (IEnumerable<Field>)Names);
            yield return Tuple.Create(WCCContactFieldType.Company, (IEnumerable<Field>)Companies);
            yield return Tuple.Create(WCCContactFieldType.Phone, (IEnumerable<Field>)Phones);
            yield return Tuple.Create(WCCContactFieldType.Email, (IEnumerable<Field>)Emails);
            yield return Tuple.Create(WCCContactFieldType.Url, (IEnumerable<Field>)Urls);
            yield return Tuple.Create(WCCContactFieldType.Address, (IEnumerable<Field>)Addresses);
            yield return Tuple.Create(WCCContactFieldType.InstantMessage, (IEnumerable<Field>)InstantMessages);
            yield return Tuple.Create(WCCContactFieldType.Date, (IEnumerable<Field>)Dates);
            yield return Tuple.Create(WCCContactFieldType.Other, (IEnumerable<Field>)Others);
            yield return Tuple.Create(WCCContactFieldType.CustomField, (IEnumerable<Field>)CustomFields);
            // A null note, or one whose Value is null or empty, is left out. Birthday only has to
            // be non-null, so a DateTime.MinValue birthday is still written.
            if (Note != null && !string.IsNullOrEmpty(Note.Value))
                yield return Tuple.Create(WCCContactFieldType.Note, (IEnumerable<Field>)new Field[] { Note });
            if (Birthday != null)
                yield return Tuple.Create(WCCContactFieldType.Birthday, (IEnumerable<Field>)new Field[] { Birthday });
        }
    }
}
