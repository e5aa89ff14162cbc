/*
 * Swaps the unique index on tt_task from the (Token, Status) pair to Token alone, and restores the
 * pair on Down.
 */
namespace TTTaskStore.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AdjustTaskTokenIndex : DbMigration
    {
        public override void Up()
        {
            // Up fails if existing rows share a Token under different statuses, because the new
            // index allows only one row per Token.
            DropIndex("dbo.tt_task", "idx_task_unique");
            CreateIndex("dbo.tt_task", "Token", true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.tt_task", new[] { "Token" });
            CreateIndex("dbo.tt_task", new[] { "Token", "Status" }, true, "idx_task_unique");
        }
    }
}
