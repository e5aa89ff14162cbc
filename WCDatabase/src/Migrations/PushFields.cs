/*
 * Extends PushMessageDetail with four required columns: a Guid, two integers and a title of up to
 * 128 characters.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PushFields : DbMigration
    {
        public override void Up()
        {
            // The table must already exist, since each AddColumn targets PushMessageDetail.
            AddColumn("dbo.PushMessageDetail", "SendId", c => c.Guid(nullable: false));
            AddColumn("dbo.PushMessageDetail", "SendType", c => c.Int(nullable: false));
            AddColumn("dbo.PushMessageDetail", "Title", c => c.String(nullable: false, maxLength: 128));
            AddColumn("dbo.PushMessageDetail", "BusinessType", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse of the order Up added them, leaving the table as it
            // was before Up.
            DropColumn("dbo.PushMessageDetail", "BusinessType");
            DropColumn("dbo.PushMessageDetail", "Title");
            DropColumn("dbo.PushMessageDetail", "SendType");
            DropColumn("dbo.PushMessageDetail", "SendId");
        }
    }
}
