/*
 * Records when a contact had an event in a category, with one row per contact and category pair,
 * and queries those rows by category and time range. The methods only stage changes in the set and
 * none of them saves, so the caller must call SaveChanges on the shared context.
 */
using System;
using System.Linq;
using WCDatabase.Models;
using System.Data.Entity;

namespace WCDatabase.Repository
{
    public class EventCategoryRepository : Repository<EventCategoryContacts>
    {
        public EventCategoryRepository(DbContext db) : base(db)
        {
        }

        public IQueryable<EventCategoryContacts> GetEvents(Guid categoryGuid, DateTime fromTimeUTC)
        {
            return Set.Where(obj => obj.CategoryGuid.Equals(categoryGuid)
                && obj.EventTimeUTC >= fromTimeUTC);
        }

        /// <summary>
        /// Both ends of the time range are inclusive.
        /// </summary>
        public IQueryable<EventCategoryContacts> GetEvents(Guid categoryGuid, DateTime fromTimeUTC, DateTime toTimeUTC)
        {
            return Set.Where(obj => obj.CategoryGuid.Equals(categoryGuid)
                && obj.EventTimeUTC >= fromTimeUTC && obj.EventTimeUTC <= toTimeUTC);
        }

        /// <summary>
        /// 添加/删除分类 报告
        /// </summary>
        public bool RemoveEvent(Guid contactGuid, Guid categoryGuid)
        {
            // SingleOrDefault throws if two rows exist for the same pair; InsertOrUpdateEvent
            // keeps at most one row per pair.
            EventCategoryContacts existingObj = Set.Where(obj => 
                obj.ContactGuid.Equals(contactGuid) && obj.CategoryGuid.Equals(categoryGuid))
                .SingleOrDefault();
            if (existingObj != null)
            {
                Set.Remove(existingObj);
            }
            // Returns true even when no row matched.
            return true;
        }

        /// <summary>
        /// 添加/删除分类 报告
        /// </summary>
        public bool InsertOrUpdateEvent(Guid contactGuid, Guid categoryGuid, DateTime eventTimeUTC)
        {
            EventCategoryContacts existingObj = Set.Where(obj =>
                obj.ContactGuid.Equals(contactGuid) && obj.CategoryGuid.Equals(categoryGuid))
                .SingleOrDefault();

            if (existingObj == null)
            {
                existingObj = new EventCategoryContacts();
                existingObj.CategoryGuid = categoryGuid;
                existingObj.ContactGuid = contactGuid;
                Set.Add(existingObj);
            }
            existingObj.EventTimeUTC = eventTimeUTC;
            // Every insert or update sets MoveOutFromCategory, replacing whatever type the row had
            // before.
            existingObj.EventType = EventCategoryType.MoveOutFromCategory;

            return true;
        }

    }

}
