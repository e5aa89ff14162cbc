using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
namespace WCRegModule.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));

        string IMigrationMetadata.Id
        {
            get { return "201410211021403_Initial"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            CreateTable(
                "dbo.rm_reg_data",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Version = c.String(maxLength: 128),
                        Bytes = c.Binary(),
                        CreatedTimeUTC = c.DateTime(nullable: false),
                        ModifiedTimeUTC = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Version, unique: true);
            
            CreateTable(
                "dbo.rm_reg_info",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Key = c.String(maxLength: 128),
                        Bytes = c.Binary(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Key, unique: true);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.rm_reg_info", new[] { "Key" });
            DropIndex("dbo.rm_reg_data", new[] { "Version" });
            DropTable("dbo.rm_reg_info");
            DropTable("dbo.rm_reg_data");
        }
    }
}
