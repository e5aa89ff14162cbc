/*
 * Entity Framework 6 context with one DbSet per table for accounts, groups, contacts, contact
 * events, permissions, devices, client info, locks, AD servers and system logs. Model building
 * adds fluent configuration classes on top of the attribute mappings in the entity types.
 * OnCreatingTables and ResetDatabase both end by running DbInitiator_v110 against this same
 * context. The static SetInitializer and SetMigration choose the database initializer for the
 * whole process, so they are meant to be called before any context is used.
 * SaveChanges(IsolationLevel) and ResetDatabase both commit through the ordinary SaveChanges.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using System.Collections.Concurrent;
using WCDatabase.Models.DbInitiator;
using TTEntityFramework.Extensions;
using System.Transactions;

namespace WCDatabase.Models
{
    public class WCCDbContext : DbContext
    {
        #region Single DBInfo Management

        /// <summary>
        /// Get or update dburi in dbInfo
        /// </summary>
        public DbSet<DbInfo> DbInfoSet { get; set; }

        #endregion

        #region Accounts management

        public DbSet<Account> AccountSet { get; set; }
        public DbSet<AccountGroup> AccountGroupSet { get; set; }
        public DbSet<AccountGroupRelation> AccountGroupMapSet { get; set; }

        #endregion

        #region Contact managements
        public DbSet<Contact> ContactSet { get; set; }
        public DbSet<ContactCategory> ContactCategorySet { get; set; }
        public DbSet<ContactField> ContactFieldSet { get; set; }
        public DbSet<ContactAid> ContactMetadataSet { get; set; }
        public DbSet<ContactAidQuery> ContactQueryAidSet { get; set; }
        public DbSet<ContactIndexing> ContactIndexingSet { get; set; }
        public DbSet<ContactImage> ContactImageSet { get; set; }
        public DbSet<ContactImageRawData> ContactImageRawDataSet { get; set; }
        public DbSet<ContactCategoryMap> ContactCategoryMapSet { get; set; }
        public DbSet<WCCCustomFieldSetting> CustomFieldSet { get; set; }
        public DbSet<UsualCategory> UsualCategorySet { get; set; }
        public DbSet<FavoriteCategoryV11> FavoriteCategoryV11Set { get; set; }
        public DbSet<EventCategoryContacts> EventCategoryContactsSet { get; set; }
        #endregion

        #region AD
        public DbSet<WCADServerInfo> ADServerSet { get; set; }
        #endregion

        #region Lock Table
        public DbSet<WCLock> WCLockSet { get; set; }
        #endregion

        #region ContactEvent
        public DbSet<ContactEvent> ContactEventSet { get; set; }
        public DbSet<ContactEventImage> ContactEventImageSet { get; set; }
        public DbSet<ContactEventAttachment> ContactEventAttachmentSet { get; set; }
        public DbSet<ContactEventAction> ContactEventActionSet { get; set; }
        #endregion

        #region Device Permission
        public DbSet<WCCSyncDevice> SyncDeviceInfoSet { get; set; }
        #endregion

        #region Permission
        public DbSet<WCCAccountPermission> WCCAccountPermissionSet { get; set; }
        public DbSet<WCCGroupPermission> WCCGroupPermissionSet { get; set; }
        #endregion

        #region Client Info
        public DbSet<WCCAccountClientInfo> AccountClientInfoSet { get; set; }
        #endregion

        #region System Log
        public DbSet<WCCSystemLog> SystemLogSet { get; set; }
        #endregion

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base call runs first, then the fluent configurations are added; they carry
            // relationships such as the device-to-client-info cascade in DbConfSyncDevice.
            base.OnModelCreating(modelBuilder);
            // Add entity configurations.
            modelBuilder.Configurations.Add(new DbConfAccount());
            modelBuilder.Configurations.Add(new DbConfAccountGroup());
            modelBuilder.Configurations.Add(new DbConfContact());
            modelBuilder.Configurations.Add(new DbConfContactCategory());
            modelBuilder.Configurations.Add(new DbConfSyncDevice());
        }
        /// <summary>
        /// Runs one SaveChanges inside a Required TransactionScope with a two-minute timeout. If
        /// SaveChanges throws, Complete is skipped and disposing the scope rolls the batch back.
        /// Inside an existing ambient scope this call joins it, and System.Transactions rejects an
        /// isolation level that differs from the ambient one.
        /// </summary>
        public virtual void SaveChanges(IsolationLevel isolationLevel)
        {
            var transactionOptions = new TransactionOptions();
            transactionOptions.IsolationLevel = isolationLevel;
            transactionOptions.Timeout = new TimeSpan(0, 2, 0);
            using (var transaction = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                SaveChanges();
                transaction.Complete();
            }
        }

        /// <summary>
        /// Builds the custom indexes first, then lets the v110 initiator apply its configuration to
        /// this context.
        /// </summary>
        public void OnCreatingTables()
        {
            this.CreateCustomIndexes();
            IDbInitiator initiator = new DbInitiator_v110();
            initiator.Configure(this);
        }

        /// <summary>
        /// With no argument, EF6 finds the connection by convention from the context type name.
        /// </summary>
        public WCCDbContext()
        {
        }
        /// <summary>
        /// 指定SqlServer的连接串
        /// <remarks>可复用</remarks>
        /// </summary>
        /// <param name="connectionString"> connectionString </param>
        public WCCDbContext(string connectionString)
            : base(connectionString)
        {
        }
        /// <summary>
        /// 指定DbConnection
        /// <remarks>可复用</remarks>
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="contextOwnsConnection"></param>
        public WCCDbContext(DbConnection connection, bool contextOwnsConnection = true)
            : base(connection, contextOwnsConnection)
        {
        }
        #region Database set methods.
        /// <summary>
        /// Applies to every WCCDbContext created in the process; EF runs the initializer when a
        /// context is first used, so this call must come before that.
        /// </summary>
        public static void SetInitializer(IDatabaseInitializer<WCCDbContext> initializer)
        {
            Database.SetInitializer(initializer);
        }

        /// <summary>
        /// The chosen initializer upgrades the schema to the newest migration known to
        /// Migrations.Configuration when a context is first used.
        /// </summary>
        public static void SetMigration()
        {
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<WCCDbContext, Migrations.Configuration>());
        }

        /// <summary>
        /// Marks the rows of these sets for deletion, saves once, then reapplies the v110
        /// initiator's configuration. DbInfoSet, ADServerSet and WCLockSet are not cleared and keep
        /// their rows. Each Clear loads its whole table into the context, so memory use grows with
        /// the amount of data.
        /// </summary>
        public void ResetDatabase()
        {
            UsualCategorySet.Clear();
            FavoriteCategoryV11Set.Clear();
            WCCAccountPermissionSet.Clear();
            WCCGroupPermissionSet.Clear();
            AccountClientInfoSet.Clear();
            AccountGroupMapSet.Clear();
            AccountGroupSet.Clear();
            CustomFieldSet.Clear();
            ContactCategoryMapSet.Clear();
            ContactMetadataSet.Clear();
            ContactQueryAidSet.Clear();
            ContactIndexingSet.Clear();
            ContactImageRawDataSet.Clear();
            ContactImageSet.Clear();
            ContactFieldSet.Clear();
            ContactEventActionSet.Clear();
            ContactEventImageSet.Clear();
            ContactEventAttachmentSet.Clear();
            ContactEventSet.Clear();
            EventCategoryContactsSet.Clear();
            ContactSet.Clear();
            ContactCategorySet.Clear();
            AccountSet.Clear();
            SystemLogSet.Clear();
            SyncDeviceInfoSet.Clear();
            // All the deletes collected above are sent in this single SaveChanges; before this
            // line nothing has left the database.
            this.SaveChanges();
            var initiator110 = new DbInitiator_v110();
            initiator110.Configure(this);
        }
        #endregion
    }

    static class WCCDbContextEntension
    {
        /// <summary>
        /// Enumerating the set queries the whole table and tracks each row, and RemoveRange then
        /// marks every row Deleted. An empty table does nothing, and rows are removed only when the
        /// caller saves.
        /// </summary>
        public static void Clear<T>(this DbSet<T> dbSet) where T : class
        {
            dbSet.RemoveRange(dbSet);
        }
    }
}
