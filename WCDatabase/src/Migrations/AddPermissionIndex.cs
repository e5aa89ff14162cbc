/*
 * Gives dbo.WCCGroupPermission and dbo.WCCAccountPermission each an identity Id primary key in
 * place of a composite key, and enforces one row per owner and category with a named unique index;
 * Down works in reverse to restore the composite keys and single-column indexes.
 */
namespace WCDatabase.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPermissionIndex : DbMigration
    {
        public override void Up()
        {
            // The single-column indexes and old primary keys are removed first, because each new
            // Id key can be added only once its table has no primary key.
            DropIndex("dbo.WCCGroupPermission", new[] { "GroupGuid" });
            DropIndex("dbo.WCCGroupPermission", new[] { "CategoryGuid" });
            DropIndex("dbo.WCCAccountPermission", new[] { "AccountGuid" });
            DropIndex("dbo.WCCAccountPermission", new[] { "CategoryGuid" });
            DropPrimaryKey("dbo.WCCGroupPermission");
            DropPrimaryKey("dbo.WCCAccountPermission");
            AddColumn("dbo.WCCGroupPermission", "Id", c => c.Long(nullable: false, identity: true));
            AddColumn("dbo.WCCAccountPermission", "Id", c => c.Long(nullable: false, identity: true));
            AddPrimaryKey("dbo.WCCGroupPermission", "Id");
            AddPrimaryKey("dbo.WCCAccountPermission", "Id");
            // These unique indexes take over the uniqueness the composite keys gave, so a group
            // still holds at most one permission row per category.
            CreateIndex("dbo.WCCGroupPermission", new[] { "GroupGuid", "CategoryGuid" }, unique: true, name: "idx_grp_permission");
            CreateIndex("dbo.WCCAccountPermission", new[] { "AccountGuid", "CategoryGuid" }, unique: true, name: "idx_act_permission");
        }
        
        public override void Down()
        {
            DropIndex("dbo.WCCAccountPermission", "idx_act_permission");
            DropIndex("dbo.WCCGroupPermission", "idx_grp_permission");
            DropPrimaryKey("dbo.WCCAccountPermission");
            DropPrimaryKey("dbo.WCCGroupPermission");
            DropColumn("dbo.WCCAccountPermission", "Id");
            DropColumn("dbo.WCCGroupPermission", "Id");
            // The composite keys come back only after the Id columns and their keys are gone.
            AddPrimaryKey("dbo.WCCAccountPermission", new[] { "AccountGuid", "CategoryGuid" });
            AddPrimaryKey("dbo.WCCGroupPermission", new[] { "GroupGuid", "CategoryGuid" });
            CreateIndex("dbo.WCCAccountPermission", "CategoryGuid");
            CreateIndex("dbo.WCCAccountPermission", "AccountGuid");
            CreateIndex("dbo.WCCGroupPermission", "CategoryGuid");
            CreateIndex("dbo.WCCGroupPermission", "GroupGuid");
        }
    }
}
