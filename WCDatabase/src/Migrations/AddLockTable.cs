/*
 * Creates dbo.WCLockTable, keyed by Guid, where a unique index lets each Name appear in at most
 * one row, and drops it on rollback.
 */
using System;
using System.Data.Entity.Migrations;

namespace WCDatabase.Migrations
{
    public partial class AddLockTable : DbMigration
    {
        public override void Up()
        {
            // Name is nullable, so the unique index also lets at most one row have a NULL Name.
            CreateTable(
                "dbo.WCLockTable",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        Name = c.String(maxLength: 64),
                        AcquireTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .Index(t => t.Name, unique: true);
        }
        
        public override void Down()
        {
            // Drops the index before its table, the reverse of the order Up creates them.
            DropIndex("dbo.WCLockTable", new[] { "Name" });
            DropTable("dbo.WCLockTable");
        }
    }
}
