/*
 * Adds a string Creator column to dbo.WCCContactAid on upgrade and removes it again on rollback.
 */
using System;
using System.Data.Entity.Migrations;

namespace WCDatabase.Migrations
{
    public partial class AddCreator : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCContactAid", "Creator", c => c.String());
        }
        
        public override void Down()
        {
            // Rollback discards any Creator values already stored.
            DropColumn("dbo.WCCContactAid", "Creator");
        }
    }
}
