/*
 * Defines the rollback half of an Entity Framework code-first migration, together with the
 * metadata EF reads to identify it. Down takes the schema apart in three passes: first the foreign
 * key constraints, then the indexes, then the tables, so no table is dropped while another still
 * references it. The three explicit IMigrationMetadata properties give EF the migration's
 * identifier, a null source model and a target model snapshot. The snapshot is loaded from an
 * embedded resource through the shared ResourceManager field.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Initial : 
        DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Looks up resources named after the full type name WCDatabase.Migrations.Initial in this
        /// type's assembly; the Target property reads its entry named Target from here.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));
        
        /// <summary>
        /// Runs when the database is migrated back below this migration. Order matters: SQL Server
        /// refuses to drop a table that a foreign key still references. So every constraint between
        /// these tables is removed before any DropTable call, and after that the tables can be
        /// dropped in any order.
        /// </summary>
        public override void Down()
        {
            // Each call names the dependent table, its foreign key column and the principal table,
            // and EF derives the constraint name from them. For example, dbo.WCCAccountClientInfo
            // with DeviceGuid pointing at dbo.WCCSyncDeviceInfo targets
            // FK_dbo.WCCAccountClientInfo_dbo.WCCSyncDeviceInfo_DeviceGuid.
            DropForeignKey("dbo.WCCAccountClientInfo", "DeviceGuid", "dbo.WCCSyncDeviceInfo");
            DropForeignKey("dbo.WCCUsualCategory", "AccountGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCUsualCategory", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCAccountPermission", "AccountGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCAccountPermission", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCAccountGroup", "CreatorGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCAccountGroupMap", "AccountGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCGroupPermission", "GroupGuid", "dbo.WCCAccountGroup");
            DropForeignKey("dbo.WCCGroupPermission", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCAccountGroupMap", "GroupGuid", "dbo.WCCAccountGroup");
            DropForeignKey("dbo.WCCFavoriteContact", "AccountGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.FavoriteCategory_v11", "AccountGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.FavoriteCategory_v11", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCFavoriteCategory", "AccountGuid", "dbo.WCCAccount");
            // events_contacts_in_category carries three foreign keys, to accounts through
            // Account_Guid and to contacts and categories, and all three must be gone before its
            // table is dropped.
            DropForeignKey("dbo.events_contacts_in_category", "Account_Guid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCContact", "OwnerGuid", "dbo.WCCAccount");
            DropForeignKey("dbo.WCCContactImage", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCContactImageRawData", "ContactImageGuid", "dbo.WCCContactImage");
            DropForeignKey("dbo.WCCContactField", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCFavoriteContact", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteContactGuid", "dbo.WCCFavoriteContact");
            DropForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteCategoryGuid", "dbo.WCCFavoriteCategory");
            // WCCContactAidQuery and WCCContactAid reference WCCContact through their own Guid
            // column rather than through a separate ContactGuid column.
            DropForeignKey("dbo.WCCContactAidQuery", "Guid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCContactAid", "Guid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCContactIndexing", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCContactCategoryMap", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.events_contacts_in_category", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.events_contacts_in_category", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCContactCategoryMap", "CategoryGuid", "dbo.WCCContactCategory");
            DropForeignKey("dbo.WCCAccountClientInfo", "AccountGuid", "dbo.WCCAccount");
            // A string second argument drops an index by its explicit name, while a column array
            // lets EF build the default name, so new[] { "dbKey" } on dbo.WCCDbInfo targets
            // IX_dbKey.
            DropIndex("dbo.WCCSystemLog", "idx_target_fast_query");
            DropIndex("dbo.WCCSystemLog", "idx_account_fast_query");
            DropIndex("dbo.WCCDbInfo", new[] { "dbKey" });
            DropIndex("dbo.WCCCustomField", new[] { "FieldName" });
            DropIndex("dbo.WCCUsualCategory", "idx_account_category_unique");
            DropIndex("dbo.WCCAccountPermission", new[] { "CategoryGuid" });
            DropIndex("dbo.WCCAccountPermission", new[] { "AccountGuid" });
            DropIndex("dbo.WCCGroupPermission", new[] { "CategoryGuid" });
            DropIndex("dbo.WCCGroupPermission", new[] { "GroupGuid" });
            DropIndex("dbo.WCCAccountGroup", new[] { "CreatorGuid" });
            DropIndex("dbo.WCCAccountGroup", new[] { "GroupName" });
            DropIndex("dbo.WCCAccountGroupMap", new[] { "GroupGuid" });
            DropIndex("dbo.WCCAccountGroupMap", new[] { "AccountGuid" });
            DropIndex("dbo.FavoriteCategory_v11", "idx_account_favorite");
            DropIndex("dbo.WCCContactImageRawData", new[] { "ContactImageGuid" });
            DropIndex("dbo.WCCContactImage", new[] { "ContactGuid" });
            DropIndex("dbo.WCCContactField", "idx_contact");
            DropIndex("dbo.WCCFavoriteCategory", new[] { "AccountGuid" });
            DropIndex("dbo.WCCFavoriteCategoryContactMap", "idx_category_contact_unique");
            DropIndex("dbo.WCCFavoriteContact", new[] { "ContactGuid" });
            DropIndex("dbo.WCCFavoriteContact", new[] { "AccountGuid" });
            DropIndex("dbo.WCCContactAidQuery", new[] { "Guid" });
            DropIndex("dbo.WCCContactAid", new[] { "Guid" });
            DropIndex("dbo.WCCContactIndexing", "idx_contact_type_unique");
            DropIndex("dbo.events_contacts_in_category", new[] { "Account_Guid" });
            DropIndex("dbo.events_contacts_in_category", "idx_category_contact_unique");
            // db_tree_left and db_tree_right are indexed separately, so each is dropped under its
            // own default name.
            DropIndex("dbo.WCCContactCategory", new[] { "db_tree_right" });
            DropIndex("dbo.WCCContactCategory", new[] { "db_tree_left" });
            DropIndex("dbo.WCCContactCategoryMap", "idx_contact_unique_constraint");
            DropIndex("dbo.WCCContactCategoryMap", new[] { "CategoryGuid" });
            DropIndex("dbo.WCCContact", new[] { "OwnerGuid" });
            DropIndex("dbo.WCCAccount", new[] { "EncryptedName" });
            DropIndex("dbo.WCCAccountClientInfo", "idx_account_device_unique");
            // By this point no foreign key links these tables, so the drop order below does not
            // have to follow their dependencies. Dropping a table also discards the rows it holds,
            // and re-applying the migration recreates only empty tables.
            DropTable("dbo.WCCSystemLog");
            DropTable("dbo.WCCDbInfo");
            DropTable("dbo.WCCCustomField");
            DropTable("dbo.WCCSyncDeviceInfo");
            DropTable("dbo.WCCUsualCategory");
            DropTable("dbo.WCCAccountPermission");
            DropTable("dbo.WCCGroupPermission");
            DropTable("dbo.WCCAccountGroup");
            DropTable("dbo.WCCAccountGroupMap");
            DropTable("dbo.FavoriteCategory_v11");
            DropTable("dbo.WCCContactImageRawData");
            DropTable("dbo.WCCContactImage");
            DropTable("dbo.WCCContactField");
            DropTable("dbo.WCCFavoriteCategory");
            DropTable("dbo.WCCFavoriteCategoryContactMap");
            DropTable("dbo.WCCFavoriteContact");
            DropTable("dbo.WCCContactAidQuery");
            DropTable("dbo.WCCContactAid");
            DropTable("dbo.WCCContactIndexing");
            DropTable("dbo.events_contacts_in_category");
            DropTable("dbo.WCCContactCategory");
            DropTable("dbo.WCCContactCategoryMap");
            DropTable("dbo.WCCContact");
            DropTable("dbo.WCCAccount");
            DropTable("dbo.WCCAccountClientInfo");
        }
        
        /// <summary>
        /// EF records this identifier in its migrations history table and uses it to match and
        /// order migrations. Changing it makes EF treat this as a different migration that has not
        /// been applied.
        /// </summary>
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201404140614490_Initial"; }
        }
        
        /// <summary>
        /// Returns null, so this class supplies no source model snapshot.
        /// </summary>
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            // Returns the target model snapshot stored in the resource entry named Target, which
            // EF compares against the current model.
            get { return Resources.GetString("Target"); }
        }
    }
}
