/*
 * Creates the schema for servers with their key/value items, and for tasks with their items and a
 * per-task priority row. Down reverses Up: it removes the foreign keys first, then the indexes,
 * then the tables, so no table is dropped while another still references it.
 */
namespace WSJobService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            // Each item row belongs to one server. Deleting the server deletes its items, and the
            // unique index allows a given Key only once per server. IdetifierRow is a rowversion
            // that the database rewrites on every update; it is separate from the nullable
            // TimeStamp binary column.
            CreateTable(
                "dbo.tt_server_info_item",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ServerId = c.Long(nullable: false),
                        Key = c.String(maxLength: 128),
                        TimeStamp = c.Binary(maxLength: 4000),
                        IdetifierRow = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        Val = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_server_info", t => t.ServerId, cascadeDelete: true)
                .Index(t => new { t.ServerId, t.Key }, name: "idx_server_item", unique: true);
            
            // ServerGuid, up to 128 characters, may appear in only one row because of the unique
            // index.
            CreateTable(
                "dbo.tt_server_info",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ServerGuid = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ServerGuid, unique: true);
            
            // Id is not an identity column: it takes the Id of its tt_task row, making this a
            // one-to-one extension of a task. The key has no cascade delete, so this row must be
            // removed before its task.
            CreateTable(
                "dbo.tt_task_info",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        PriorityHigh = c.Long(nullable: false),
                        PriorityLow = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.Id)
                .Index(t => t.Id);
            
            // The unique index covers Token together with Status. For example, token "a" may exist
            // once with status 0 and once with status 1, but not twice with status 0.
            // ProcessedAtTimestampUTC is the only nullable date.
            CreateTable(
                "dbo.tt_task",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Token = c.String(maxLength: 128),
                        Status = c.Int(nullable: false),
                        AssignedAtTimestampUTC = c.DateTime(nullable: false),
                        ProcessedAtTimestampUTC = c.DateTime(),
                        CreatedTimestampUTC = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.Token, t.Status }, name: "idx_token_status", unique: true);
            
            // Same shape as the server items: Key may be up to 256 characters and is unique per
            // task, and rows are deleted along with their task.
            CreateTable(
                "dbo.tt_task_item",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TaskId = c.Long(nullable: false),
                        Key = c.String(maxLength: 256),
                        TimeStamp = c.Binary(maxLength: 4000),
                        IdetifierRow = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.tt_task", t => t.TaskId, cascadeDelete: true)
                .Index(t => new { t.TaskId, t.Key }, name: "idx_task_item_unique", unique: true);
            
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first, so the indexes and tables below no longer depend on
            // one another.
            DropForeignKey("dbo.tt_task_info", "Id", "dbo.tt_task");
            DropForeignKey("dbo.tt_task_item", "TaskId", "dbo.tt_task");
            DropForeignKey("dbo.tt_server_info_item", "ServerId", "dbo.tt_server_info");
            DropIndex("dbo.tt_task_item", "idx_task_item_unique");
            DropIndex("dbo.tt_task", "idx_token_status");
            DropIndex("dbo.tt_task_info", new[] { "Id" });
            DropIndex("dbo.tt_server_info", new[] { "ServerGuid" });
            DropIndex("dbo.tt_server_info_item", "idx_server_item");
            // Tables are dropped only after all their constraints and indexes are gone.
            DropTable("dbo.tt_task_item");
            DropTable("dbo.tt_task");
            DropTable("dbo.tt_task_info");
            DropTable("dbo.tt_server_info");
            DropTable("dbo.tt_server_info_item");
        }
    }
}
