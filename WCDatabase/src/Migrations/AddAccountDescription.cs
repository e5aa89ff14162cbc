/*
 * Adds a Description string column with no length limit to dbo.WCCAccount; Down drops it together
 * with any stored descriptions.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAccountDescription : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCAccount", "Description", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.WCCAccount", "Description");
        }
    }
}
