/*
 * Adds a SHA1 string column of at most 48 characters to dbo.WCCContactImage; Down drops it with
 * its stored values.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddImageSHA1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCContactImage", "SHA1", c => c.String(maxLength: 48));
        }
        
        public override void Down()
        {
            DropColumn("dbo.WCCContactImage", "SHA1");
        }
    }
}
