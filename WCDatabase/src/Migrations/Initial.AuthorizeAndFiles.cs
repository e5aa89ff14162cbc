namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));
        
        string IMigrationMetadata.Id
        {
            get { return "201902261927267_Initial"; }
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
                "dbo.AuthCodeExt",
                c => new
                    {
                        PKID = c.Long(nullable: false, identity: true),
                        UserId = c.Guid(nullable: false),
                        AgentId = c.Guid(nullable: false),
                        DeviceId = c.String(nullable: false, maxLength: 20),
                        AppKey = c.String(nullable: false, maxLength: 20),
                        Platform = c.String(nullable: false, maxLength: 20),
                        IEMI = c.String(nullable: false, maxLength: 20),
                        IMSI = c.String(nullable: false, maxLength: 20),
                        ICCID = c.String(nullable: false, maxLength: 20),
                        OSVersion = c.String(nullable: false, maxLength: 20),
                        Phone = c.String(nullable: false, maxLength: 20),
                        Mac = c.String(nullable: false, maxLength: 20),
                        ResolutionX = c.String(nullable: false, maxLength: 20),
                        ResolutionY = c.String(nullable: false, maxLength: 20),
                        Time = c.String(nullable: false, maxLength: 20),
                    })
                .PrimaryKey(t => t.PKID);
            
            CreateTable(
                "dbo.Authorize",
                c => new
                    {
                        PKID = c.Long(nullable: false, identity: true),
                        ObjectId = c.Guid(nullable: false),
                        Access_Token = c.String(nullable: false, maxLength: 65),
                        Express_Time = c.DateTime(nullable: false),
                        Create_Time = c.DateTime(nullable: false),
                        Update_Time = c.DateTime(nullable: false),
                        Flag = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.PKID);
            
            CreateTable(
                "dbo.FileServer",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Addr = c.String(),
                        Storage = c.String(),
                        IP = c.String(),
                        UpdateTime = c.DateTime(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        Flag = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.UserAttachFile",
                c => new
                    {
                        PKID = c.Long(nullable: false, identity: true),
                        Id = c.Guid(nullable: false),
                        Key1 = c.Guid(nullable: false),
                        Key2 = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.PKID);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.UserAttachFile");
            DropTable("dbo.FileServer");
            DropTable("dbo.Authorize");
            DropTable("dbo.AuthCodeExt");
        }
    }
}
