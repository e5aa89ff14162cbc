/*
 * Replaces the composite CategoryGuid and ContactGuid primary key of dbo.WCCContactCategoryMap
 * with an identity Id key, keeping each pair unique through a named unique index; Down restores
 * the composite key.
 */
namespace WCDatabase.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddContactCategoryIndex : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.WCCContactCategoryMap", new[] { "CategoryGuid" });
            // A table holds one primary key, so the old composite key is dropped before the
            // identity Id key is added.
            DropPrimaryKey("dbo.WCCContactCategoryMap");
            AddColumn("dbo.WCCContactCategoryMap", "Id", c => c.Long(nullable: false, identity: true));
            AddPrimaryKey("dbo.WCCContactCategoryMap", "Id");
            CreateIndex("dbo.WCCContactCategoryMap", new[] { "CategoryGuid", "ContactGuid" }, unique: true, name: "idx_category_contact");
        }

        public override void Down()
        {
            DropIndex("dbo.WCCContactCategoryMap", "idx_category_contact");
            DropPrimaryKey("dbo.WCCContactCategoryMap");
            DropColumn("dbo.WCCContactCategoryMap", "Id");
            AddPrimaryKey("dbo.WCCContactCategoryMap", new[] { "CategoryGuid", "ContactGuid" });
            CreateIndex("dbo.WCCContactCategoryMap", "CategoryGuid");
        }
    }
}
