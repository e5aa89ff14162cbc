/*
 * Adds a non-nullable UTC timestamp column for favorite modifications to dbo.WCCAccount and
 * removes its rowversion column; Down reverses both, losing the stored timestamps.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AccountAddFavoriteLastModifiedTime : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCAccount", "FavoriteLastModifiedTimeUTC", c => c.DateTime(nullable: false));
            DropColumn("dbo.WCCAccount", "db_row_version");
        }
        
        public override void Down()
        {
            // SQL Server fills rowversion values itself, so the column can be re-added as
            // non-nullable without a default.
            AddColumn("dbo.WCCAccount", "db_row_version", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            DropColumn("dbo.WCCAccount", "FavoriteLastModifiedTimeUTC");
        }
    }
}
