/*
 * Adds a required integer PushType column to PushMessageDetail.
 */
namespace WCDatabase.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class PushTableFieldadd : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PushMessageDetail", "PushType", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Rollback deletes the column along with any values stored in it.
            DropColumn("dbo.PushMessageDetail", "PushType");
        }
    }
}
