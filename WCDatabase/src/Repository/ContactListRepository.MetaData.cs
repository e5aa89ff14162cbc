using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.DataModels;
using WCDatabase.Models;

namespace WCDatabase.Repository
{
    /// <summary>
    /// The rest of ContactListRepository: the joined contact/metadata query behind the lists, and
    /// the sync pages of event images and attachments.
    /// </summary>
    public partial class ContactListRepository
    {
        /// <summary>
        /// Filters the contacts by the query conditions, joins each to its metadata and its latest
        /// change (the contact or one of its live images), sets pageInfo.Total to the count, then
        /// orders and pages. Null when the page lies beyond the total.
        /// </summary>
        private IQueryable<ContactMetaDataTemp> GetContactMetaDataTemp(IQueryable<Contact> contacts, Guid accountGuid, WCContactQueryCondition queryConditions, WCContactSummaryOrder order, WCContactSummaryPageInfo pageInfo)
        {
            var filtered = FilterQueryCondition(contacts, accountGuid, queryConditions);

            var joined = filtered.Select(c => new ContactMetaDataTemp()
            {
                c = c,
                md = c.ContactMetadata,
                LatestModifiedTime = c.ImageSet.Any(img => img.IsDelete == false && img.ModifiedTimeUTC > c.ModifiedTimeUTC)
                    ? c.ImageSet.Where(img => img.IsDelete == false).Max(img => img.ModifiedTimeUTC)
                    : c.ModifiedTimeUTC,
            });

            if (pageInfo != null)
            {
                pageInfo.Total = joined.Count();
            }

            var ordered = OrderByProcess(joined, order);
            return MakePaging(ordered, pageInfo);
        }

        /// <summary>
        /// Event images of live contacts in the category changed within the time range, oldest
        /// first, paged like GetModifiedContactEventByCategoryGuid.
        /// </summary>
        public List<ContactEventImage> GetModifiedContactEventImageByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC, DateTime toModifiedTimeUTC, int pageNumber, int numberInPage, out int totalNumber)
        {
            totalNumber = 0;
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var originalQ = this._ContactInCategory(categoryGuid, false);

            pageNumber = Math.Max(0, pageNumber - 1);  // pageNumber started at 1.
            int skipCount = pageNumber * numberInPage;

            var queryable =
                originalQ.SelectMany(cnt => cnt.EventSet, (cnt, cntEvt) => cntEvt)
                         .SelectMany(evt => evt.ImageSet, (evt, img) => img)
                         .Where(img => img.ModifiedTimeUTC >= fromModifiedTimeUTC && img.ModifiedTimeUTC <= toModifiedTimeUTC)
                         .OrderBy(img => img.ModifiedTimeUTC);

            totalNumber = queryable.Count();
            return queryable.Skip(skipCount).Take(numberInPage).ToList();
        }

        /// <summary>
        /// Event attachments of live contacts in the category changed within the time range,
        /// oldest first, paged like GetModifiedContactEventByCategoryGuid.
        /// </summary>
        public List<ContactEventAttachment> GetModifiedContactEventAttachmentByCategoryGuid(Guid accountGuid, Guid categoryGuid, DateTime fromModifiedTimeUTC, DateTime toModifiedTimeUTC, int pageNumber, int numberInPage, out int totalNumber)
        {
            totalNumber = 0;
            if (!IsCategoryReadable(accountGuid, categoryGuid))
            {
                return null;
            }

            var originalQ = this._ContactInCategory(categoryGuid, false);

            pageNumber = Math.Max(0, pageNumber - 1);  // pageNumber started at 1.
            int skipCount = pageNumber * numberInPage;

            var queryable =
                originalQ.SelectMany(cnt => cnt.EventSet, (cnt, cntEvt) => cntEvt)
                         .SelectMany(evt => evt.AttachmentSet, (evt, att) => att)
                         .Where(att => att.ModifiedTimeUTC >= fromModifiedTimeUTC && att.ModifiedTimeUTC <= toModifiedTimeUTC)
                         .OrderBy(att => att.ModifiedTimeUTC);

            totalNumber = queryable.Count();
            return queryable.Skip(skipCount).Take(numberInPage).ToList();
        }
    }
}
