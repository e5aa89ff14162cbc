/*
 * Entity Framework migration that creates the dbo.TTTask table in Up and removes it in Down.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity.Migrations.Infrastructure;

namespace TTTaskStore.Migrations
{
    public partial class Task : DbMigration, IMigrationMetadata
    {
        
        
        public override void Up()
        {
            // Id is an identity primary key. Token is capped at 256 characters and has a unique
            // index, so no two rows share a token. Content has no length limit.
            this.CreateTable(
                "dbo.TTTask",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Token = c.String(maxLength: 256),
                        CreationDate = c.DateTime(nullable: false),
                        ModificationDate = c.DateTime(nullable: false),
                        Content = c.String(),
                        TimeOut = c.Int(nullable: false),
                        RemainTime = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Token, unique: true);
        }
        
        public override void Down()
        {
            // The Token index is dropped before the table, undoing Up's steps in reverse order.
            this.DropIndex("dbo.TTTask", new[] { "Token" });
            this.DropTable("dbo.TTTask");
        }
    }
}
