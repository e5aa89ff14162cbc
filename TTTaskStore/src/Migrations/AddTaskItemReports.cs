/*
 * Renames the task table to tt_task and replaces its Content column with child tables for items,
 * reports and a per-task summary. Up renames first, so every later step addresses dbo.tt_task.
 * Down drops foreign keys and indexes before the tables and columns they cover, and renames back
 * last.
 */
namespace TTTaskStore.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTaskItemReports : DbMigration
    {
        public override void Up()
        {
            RenameTable("dbo.TTTask", "tt_task");
            // The unique index on Token alone is replaced at the end of Up by one on Token and
            // Status, so a token may then recur once per status.
            DropIndex("dbo.tt_task", new[] { "Token" });
            // Items are deleted with their task, and each Key may appear at most once per task.
            CreateTable(
                "dbo.tt_task_item",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Key = c.String(maxLength: 256),
                        Content = c.String(),
                        RowVersion = c.Binary(),
                        TaskId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.TaskId, cascadeDelete: true)
                .Index(t => new { t.TaskId, t.Key }, unique: true, name: "idx_task_and_task_item");
            
            // A task has at most one report per EntryIndex, and its reports are deleted with it.
            CreateTable(
                "dbo.tt_task_report",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TaskId = c.Long(nullable: false),
                        Success = c.Boolean(nullable: false),
                        ReportCode = c.Int(nullable: false),
                        ReportMessage = c.String(),
                        EntryIndex = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.TaskId, cascadeDelete: true)
                .Index(t => new { t.TaskId, t.EntryIndex }, unique: true, name: "idx_task_entry_index");
            
            // Id is both primary key and foreign key to tt_task, so a task has at most one summary
            // row; with no cascade, that row must go before its task can be deleted.
            CreateTable(
                "dbo.tt_task_summary",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        ItemCount = c.Long(nullable: false),
                        ReportCount = c.Long(nullable: false),
                        MaxEntryIndex = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.Id)
                .Index(t => t.Id);
            
            AddColumn("dbo.tt_task", "CommitNumber", c => c.Long(nullable: false));
            AddColumn("dbo.tt_task", "RecordCount", c => c.Long(nullable: false));
            // SQL Server fills rowversion values itself, so existing rows get one despite the
            // non-null column.
            AddColumn("dbo.tt_task", "_db_row_version", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            CreateIndex("dbo.tt_task", new[] { "Token", "Status" }, unique: true, name: "idx_task_unique");
            DropColumn("dbo.tt_task", "Content");
        }
        
        public override void Down()
        {
            // Content comes back empty, because the values dropped by Up are not restored.
            AddColumn("dbo.tt_task", "Content", c => c.String());
            DropForeignKey("dbo.tt_task_item", "TaskId", "dbo.tt_task");
            DropForeignKey("dbo.tt_task_summary", "Id", "dbo.tt_task");
            DropForeignKey("dbo.tt_task_report", "TaskId", "dbo.tt_task");
            DropIndex("dbo.tt_task_summary", new[] { "Id" });
            DropIndex("dbo.tt_task_report", "idx_task_entry_index");
            DropIndex("dbo.tt_task", "idx_task_unique");
            DropIndex("dbo.tt_task_item", "idx_task_and_task_item");
            DropColumn("dbo.tt_task", "_db_row_version");
            DropColumn("dbo.tt_task", "RecordCount");
            DropColumn("dbo.tt_task", "CommitNumber");
            DropTable("dbo.tt_task_summary");
            DropTable("dbo.tt_task_report");
            DropTable("dbo.tt_task_item");
            // This fails if rows share a token across statuses.
            CreateIndex("dbo.tt_task", "Token", unique: true);
            RenameTable("dbo.tt_task", "TTTask");
        }
    }
}
