/*
 * Adds a required RegisterTimeUTC date column to dbo.tt_server_info on Up, and Down drops it
 * again.
 */
namespace WSJobService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRegisterTime : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.tt_server_info", "RegisterTimeUTC", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.tt_server_info", "RegisterTimeUTC");
        }
    }
}
