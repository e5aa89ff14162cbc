/*
 * Creates the PushMessageDetail table and drops it on rollback. Later migrations in this namespace
 * add SendId, SendType, Title, BusinessType and PushType columns to it, so this step must be
 * applied before them.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PushMessageDetail : DbMigration
    {
        public override void Up()
        {
            // PKID is the database-generated key, while Id is a separate Guid with no index or
            // uniqueness set here. Every column except ExtraParam is NOT NULL, and Content and
            // ExtraParam have no length cap. RowVersion is a rowversion column that SQL Server
            // changes on each row update.
            CreateTable(
                "dbo.PushMessageDetail",
                c => new
                    {
                        PKID = c.Long(nullable: false, identity: true),
                        Id = c.Guid(nullable: false),
                        RegisterId = c.String(nullable: false, maxLength: 128),
                        DeviceToken = c.String(nullable: false, maxLength: 128),
                        PushChannel = c.Int(nullable: false),
                        UserId = c.Guid(nullable: false),
                        RoleId = c.Guid(nullable: false),
                        OrgId = c.Guid(nullable: false),
                        PlatformCode = c.String(nullable: false, maxLength: 20),
                        Content = c.String(nullable: false),
                        ExtraParam = c.String(),
                        Status = c.Int(nullable: false),
                        PushTime = c.DateTime(nullable: false),
                        Retry = c.Int(nullable: false),
                        ReplyTime = c.DateTime(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.PKID);
            
        }
        
        public override void Down()
        {
            // Removes the table with all of its rows.
            DropTable("dbo.PushMessageDetail");
        }
    }
}
