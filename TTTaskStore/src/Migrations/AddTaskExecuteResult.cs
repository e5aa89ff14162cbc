/*
 * Schema step that adds a per-task execution result table and removes the CommitNumber column from
 * tt_task; Down undoes both steps in reverse order.
 */
namespace TTTaskStore.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTaskExecuteResult : DbMigration
    {
        public override void Up()
        {
            // The row's Id is both its primary key and a foreign key to tt_task, so each task has
            // at most one result row.
            CreateTable(
                "dbo.tt_task_exe_result",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        Success = c.Boolean(nullable: false),
                        ErrorMessage = c.String(),
                        ExitCode = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.Id)
                .Index(t => t.Id);
            
            DropColumn("dbo.tt_task", "CommitNumber");
        }
        
        public override void Down()
        {
            AddColumn("dbo.tt_task", "CommitNumber", c => c.Long(nullable: false));
            // The foreign key and the index are dropped before the table they belong to.
            DropForeignKey("dbo.tt_task_exe_result", "Id", "dbo.tt_task");
            DropIndex("dbo.tt_task_exe_result", new[] { "Id" });
            DropTable("dbo.tt_task_exe_result");
        }
    }
}
