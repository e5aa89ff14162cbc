/*
 * Creates the dbo.WCCUserRole and dbo.WCCSystemQueryType tables, each keyed by an identity column,
 * with an index on role Name; Down removes the index and then both tables.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            // Roles are keyed by an identity Id but also carry non-nullable Guid and ParentGuid
            // columns; neither has a foreign key or a uniqueness rule here, and Name is indexed
            // but not unique.
            CreateTable(
                "dbo.WCCUserRole",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ParentGuid = c.Guid(nullable: false),
                        Name = c.String(maxLength: 256),
                        RoleLevel = c.Int(nullable: false),
                        Guid = c.Guid(nullable: false),
                        Version = c.Int(nullable: false),
                        LastModifiedTime = c.DateTime(nullable: false),
                        Title = c.String(maxLength: 256),
                        Description = c.String(maxLength: 256),
                        IsRemoved = c.Boolean(nullable: false),
                        CustomField = c.String(maxLength: 1024),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name);
            
            // The key column here is named ID, unlike Id on the role table.
            CreateTable(
                "dbo.WCCSystemQueryType",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.ID);
            
        }

        public override void Down()
        {
            DropIndex("dbo.WCCUserRole", new[] { "Name" });
            DropTable("dbo.WCCSystemQueryType");
            DropTable("dbo.WCCUserRole");
        }
    }
}
