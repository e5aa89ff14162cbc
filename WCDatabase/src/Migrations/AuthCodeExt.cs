/*
 * Defines a schema migration step whose Up and Down both leave the database unchanged.
 */
namespace WCDatabase.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AuthCodeExt : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
