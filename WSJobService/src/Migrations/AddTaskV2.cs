/*
 * Creates the dbo.tt_task_v2 table, keyed by Guid and with a unique index on Token. Down undoes
 * this in reverse order: first the index, then the table.
 */
namespace WSJobService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTaskV2 : DbMigration
    {
        public override void Up()
        {
            // Token may be null and holds at most 128 characters. Status and RetryCount are
            // required, LeftTime and ExecuteTimeUTC may be null, and Canceled and Failed hold up
            // to 4000 bytes.
            CreateTable(
                "dbo.tt_task_v2",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        Token = c.String(maxLength: 128),
                        Status = c.Int(nullable: false),
                        RetryCount = c.Int(nullable: false),
                        CreatedTimeUTC = c.DateTime(nullable: false),
                        LeftTime = c.DateTime(),
                        ExecuteTimeUTC = c.DateTime(),
                        Canceled = c.Binary(maxLength: 4000),
                        Failed = c.Binary(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Guid)
                .Index(t => t.Token, unique: true);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.tt_task_v2", new[] { "Token" });
            DropTable("dbo.tt_task_v2");
        }
    }
}
