/*
 * Adds a string Creator column to dbo.WCCContactAidQuery on upgrade and removes it on rollback.
 */
using System;
using System.Data.Entity.Migrations;

namespace WCDatabase.Migrations
{
    public partial class AddCreatorV2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCContactAidQuery", "Creator", c => c.String());
        }
        
        public override void Down()
        {
            // Rollback discards any stored Creator values.
            DropColumn("dbo.WCCContactAidQuery", "Creator");
        }
    }
}
