/*
 * Replaces the favourite-contact tables with accounts that can be linked to directory servers. Up
 * applies this change and Down reverses it. Up removes the favourite tables' foreign keys and
 * indexes, creates the server table, extends the account table and links it to that table, then
 * drops the favourite tables. Down recreates the favourite tables with no keys, removes the server
 * link, columns and table, and only then restores indexes and foreign keys. Favourite rows removed
 * by Up are not restored, so Down leaves those tables empty.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddADServerInfo : DbMigration
    {
        public override void Up()
        {
            // Foreign keys and indexes come off first so that the tables dropped at the end of Up
            // are no longer referenced.
            this.DropForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteCategoryGuid", "dbo.WCCFavoriteCategory");
            this.DropForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteContactGuid", "dbo.WCCFavoriteContact");
            this.DropForeignKey("dbo.WCCFavoriteContact", "ContactGuid", "dbo.WCCContact");
            this.DropForeignKey("dbo.WCCFavoriteCategory", "AccountGuid", "dbo.WCCAccount");
            this.DropForeignKey("dbo.WCCFavoriteContact", "AccountGuid", "dbo.WCCAccount");
            this.DropIndex("dbo.WCCFavoriteContact", new[] { "AccountGuid" });
            this.DropIndex("dbo.WCCFavoriteContact", new[] { "ContactGuid" });
            // This index has an explicit name, so it is dropped by that name instead of by its
            // column list.
            this.DropIndex("dbo.WCCFavoriteCategoryContactMap", "idx_category_contact_unique");
            this.DropIndex("dbo.WCCFavoriteCategory", new[] { "AccountGuid" });
            // Host and BaseDN must be unique as a pair. A SQL Server unique index treats NULLs as
            // equal, so only one server row may leave both unset. UserIDColumn and StatusColumn
            // have no maxLength and become unbounded strings.
            this.CreateTable(
                "dbo.WCADServerInfo",
                c => new
                {
                    Guid = c.Guid(nullable: false),
                    Host = c.String(maxLength: 128),
                    BaseDN = c.String(maxLength: 128),
                    DisplayName = c.String(maxLength: 256),
                    Port = c.Int(nullable: false),
                    UserIDColumn = c.String(),
                    StatusColumn = c.String(),
                })
                .PrimaryKey(t => t.Guid)
                .Index(t => new { t.Host, t.BaseDN }, unique: true, name: "idx_unique_host");
            
            // Name is added as nullable and filled from DisplayName for existing accounts before
            // the unique index is built; an account whose DisplayName is null keeps a null Name.
            this.AddColumn("dbo.WCCAccount", "Name", c => c.String(maxLength: 256));
            Sql("UPDATE dbo.WCCAccount SET Name=DisplayName WHERE Name is NULL");
            this.AddColumn("dbo.WCCAccount", "HostType", c => c.Int(nullable: false));
            this.AddColumn("dbo.WCCAccount", "ADServerGuid", c => c.Guid());
            // Two accounts with the same Name and HostType and a null ADServerGuid count as
            // duplicates here, so creating the index fails and the migration stops.
            this.CreateIndex("dbo.WCCAccount", new[] { "Name", "HostType", "ADServerGuid" }, unique: true, name: "idx_unique_account");
            // ADServerGuid is nullable, so accounts with no server remain valid. The key can only
            // be added once both the column and the target table exist.
            this.AddForeignKey("dbo.WCCAccount", "ADServerGuid", "dbo.WCADServerInfo", "Guid");
            // All foreign keys on these tables were removed above, so the order of these drops
            // does not matter.
            this.DropTable("dbo.WCCFavoriteContact");
            this.DropTable("dbo.WCCFavoriteCategoryContactMap");
            this.DropTable("dbo.WCCFavoriteCategory");
        }
        
        public override void Down()
        {
            // Only primary keys are created here. The map table references the other two, so its
            // indexes and keys wait until all three tables exist.
            this.CreateTable(
                "dbo.WCCFavoriteCategory",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 256),
                        CreationTime = c.DateTime(nullable: false),
                        LastUpdateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid);
            
            this.CreateTable(
                "dbo.WCCFavoriteCategoryContactMap",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        FavoriteCategoryGuid = c.Guid(nullable: false),
                        FavoriteContactGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            this.CreateTable(
                "dbo.WCCFavoriteContact",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        CreationTime = c.DateTime(nullable: false),
                        LastUpdateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid);
            
            // This key references both the column dropped at 117 and the table dropped at 120, so
            // it must go before either of them.
            this.DropForeignKey("dbo.WCCAccount", "ADServerGuid", "dbo.WCADServerInfo");
            this.DropIndex("dbo.WCADServerInfo", "idx_unique_host");
            // The index covers all three new columns, so it is removed before any of them.
            this.DropIndex("dbo.WCCAccount", "idx_unique_account");
            this.DropColumn("dbo.WCCAccount", "ADServerGuid");
            this.DropColumn("dbo.WCCAccount", "HostType");
            this.DropColumn("dbo.WCCAccount", "Name");
            this.DropTable("dbo.WCADServerInfo");
            this.CreateIndex("dbo.WCCFavoriteCategory", "AccountGuid");
            this.CreateIndex("dbo.WCCFavoriteCategoryContactMap", new[] { "FavoriteCategoryGuid", "FavoriteContactGuid" }, unique: true, name: "idx_category_contact_unique");
            this.CreateIndex("dbo.WCCFavoriteContact", "ContactGuid");
            this.CreateIndex("dbo.WCCFavoriteContact", "AccountGuid");
            // Deleting an account cascades to its favourite contacts and categories. Deleting a
            // contact removes the favourite contacts that point to it, and through them their map
            // rows.
            this.AddForeignKey("dbo.WCCFavoriteContact", "AccountGuid", "dbo.WCCAccount", "Guid", cascadeDelete: true);
            this.AddForeignKey("dbo.WCCFavoriteCategory", "AccountGuid", "dbo.WCCAccount", "Guid", cascadeDelete: true);
            this.AddForeignKey("dbo.WCCFavoriteContact", "ContactGuid", "dbo.WCCContact", "Guid", cascadeDelete: true);
            this.AddForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteContactGuid", "dbo.WCCFavoriteContact", "Guid", cascadeDelete: true);
            // This key has no cascade, so the database rejects deleting a favourite category that
            // still has map rows.
            this.AddForeignKey("dbo.WCCFavoriteCategoryContactMap", "FavoriteCategoryGuid", "dbo.WCCFavoriteCategory", "Guid");
        }
    }
}
