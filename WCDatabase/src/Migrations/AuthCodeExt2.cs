/*
 * Adds a required PushId string column of at most 128 characters to the AuthCodeExt table.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AuthCodeExt2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AuthCodeExt", "PushId", c => c.String(nullable: false, maxLength: 128));
        }
        
        public override void Down()
        {
            // Undoes Up by removing the column together with its stored values.
            DropColumn("dbo.AuthCodeExt", "PushId");
        }
    }
}
