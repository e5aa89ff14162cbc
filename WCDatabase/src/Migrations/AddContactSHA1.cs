/*
 * Adds a SHA1 string column of at most 48 characters to dbo.WCCContact; Down drops it with its
 * stored values.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddContactSHA1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCContact", "SHA1", c => c.String(maxLength: 48));
        }
        
        public override void Down()
        {
            DropColumn("dbo.WCCContact", "SHA1");
        }
    }
}
