/*
 * An Entity Framework 6 code-first migration that adds storage for contact events. Up creates an
 * event table keyed by Guid and tied to contacts, two child tables holding an event's attachments
 * and images, and a standalone action log table, then adds an Event column to the aid query table.
 * Down undoes these steps, removing constraints and indexes before the tables that carry them.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddContactEvent : DbMigration
    {
        public override void Up()
        {
            // With cascadeDelete, deleting a contact row deletes its events, and through the child
            // foreign keys below, each event's attachments and images too.
            CreateTable(
                "dbo.WCCContactEvent",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        IsViewed = c.Boolean(nullable: false),
                        CreatedTime = c.DateTime(nullable: false),
                        ModifiedTime = c.DateTime(nullable: false),
                        TxSite = c.String(),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid, cascadeDelete: true)
                .Index(t => t.ContactGuid);
            
            // This table must be created after WCCContactEvent because its foreign key references
            // that table. Attachments keep only a Name and FilePath, not the file content.
            CreateTable(
                "dbo.WCCContactEventAttachment",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        IsDone = c.Boolean(nullable: false),
                        Time = c.DateTime(nullable: false),
                        Name = c.String(),
                        FilePath = c.String(),
                        ContactEventGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContactEvent", t => t.ContactEventGuid, cascadeDelete: true)
                .Index(t => t.ContactEventGuid);
            
            // Unlike attachments, image content is stored in the row itself as a non-nullable
            // binary column with the "image" store type.
            CreateTable(
                "dbo.WCCContactEventImage",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        IsDone = c.Boolean(nullable: false),
                        Time = c.DateTime(nullable: false),
                        Bitmap = c.Binary(nullable: false, storeType: "image"),
                        Name = c.String(),
                        MimeType = c.String(),
                        ContactEventGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContactEvent", t => t.ContactEventGuid, cascadeDelete: true)
                .Index(t => t.ContactEventGuid);
            
            // This table has no foreign keys or indexes, so its ContactGuid and AidGuid values are
            // not checked, and rows stay after the contact is deleted. The database assigns ID as
            // an identity value.
            CreateTable(
                "dbo.WCCContactEventAction",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        Action = c.Int(nullable: false),
                        AidGuid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        Time = c.DateTime(nullable: false),
                        TxSite = c.String(),                        
                    })
                .PrimaryKey(t => t.ID);
            
            // The new column is a nullable string, so existing query rows get null for Event.
            AddColumn("dbo.WCCContactAidQuery", "Event", c => c.String());
        }
        
        public override void Down()
        {
            // Foreign keys are removed before any table is dropped, because a table cannot be
            // dropped while a constraint references it.
            DropForeignKey("dbo.WCCContactEventImage", "ContactEventGuid", "dbo.WCCContactEvent");
            DropForeignKey("dbo.WCCContactEvent", "ContactGuid", "dbo.WCCContact");
            DropForeignKey("dbo.WCCContactEventAttachment", "ContactEventGuid", "dbo.WCCContactEvent");
            DropIndex("dbo.WCCContactEventImage", new[] { "ContactEventGuid" });
            DropIndex("dbo.WCCContactEventAttachment", new[] { "ContactEventGuid" });
            DropIndex("dbo.WCCContactEvent", new[] { "ContactGuid" });
            DropColumn("dbo.WCCContactAidQuery", "Event");
            // The two child tables are dropped before WCCContactEvent, the parent they referenced.
            DropTable("dbo.WCCContactEventAction");
            DropTable("dbo.WCCContactEventImage");
            DropTable("dbo.WCCContactEventAttachment");
            DropTable("dbo.WCCContactEvent");
        }
    }
}
