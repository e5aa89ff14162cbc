/*
 * Removes the EncryptedName column and its index from dbo.WCCAccount, and rollback restores both.
 */
using System;
using System.Data.Entity.Migrations;

namespace WCDatabase.Migrations
{
    public partial class RemoveAccountEncryptedName : DbMigration
    {
        public override void Up()
        {
            // The index goes first because SQL Server will not drop a column that an index still
            // uses.
            DropIndex("dbo.WCCAccount", new[] { "EncryptedName" });
            DropColumn("dbo.WCCAccount", "EncryptedName");
        }
        
        public override void Down()
        {
            AddColumn("dbo.WCCAccount", "EncryptedName", c => c.String(maxLength: 512));
            // The filter lets the many NULLs in restored rows coexist, while non-null names stay
            // unique.
            Sql("CREATE UNIQUE NONCLUSTERED INDEX [IX_EncryptedName] ON [dbo].[WCCAccount]([EncryptedName]) WHERE [EncryptedName] IS NOT NULL");
        }
    }
}
