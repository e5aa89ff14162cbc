/*
 * Adds an MD5 string column with no length limit to dbo.WCCContactCategory; Down drops the column
 * and any values in it.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCategoryMD5 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WCCContactCategory", "MD5", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.WCCContactCategory", "MD5");
        }
    }
}
