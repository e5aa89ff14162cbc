namespace WCDatabase.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.T_Address",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        F_CountryId = c.Guid(nullable: false),
                        F_ProvinceId = c.Guid(nullable: false),
                        F_CityId = c.Guid(nullable: false),
                        F_ZoneId = c.Guid(nullable: false),
                        F_Zip = c.String(maxLength: 256),
                        F_CreateDate = c.DateTime(nullable: false),
                        F_CreateUserTransportId = c.String(maxLength: 256),
                        F_CreateUserId = c.String(maxLength: 256),
                        F_CreateUserName = c.String(maxLength: 256),
                        F_CreateUserDescription = c.String(maxLength: 256),
                        F_ModifyDate = c.DateTime(nullable: false),
                        F_ModifyUserTransportId = c.String(maxLength: 256),
                        F_ModifyUserId = c.String(maxLength: 256),
                        F_ModifyUserName = c.String(maxLength: 256),
                        F_ModifyUserDescription = c.String(maxLength: 256),
                        F_AddressLine1 = c.String(maxLength: 256),
                        F_AddressLine2 = c.String(maxLength: 256),
                        F_AddressLine3 = c.String(maxLength: 256),
                        F_AddressLine4 = c.String(),
                        F_AddressLine5 = c.String(maxLength: 256),
                        F_AddressLine6 = c.String(maxLength: 256),
                        OwnerId = c.Guid(nullable: false),
                        OwnerType = c.Int(nullable: false),
                        Version = c.Int(nullable: false),
                        Sequence = c.Int(nullable: false),
                        Code = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.F_Id)
                .Index(t => t.F_Id, unique: true);
            
            CreateTable(
                "dbo.T_Address_Version",
                c => new
                    {
                        F_VersionId = c.Long(nullable: false),
                        F_VersionAction = c.Int(nullable: false),
                        F_ArchiveVersionId = c.Long(nullable: false),
                        F_CreateDate = c.DateTime(nullable: false),
                        F_CreateUserTransportId = c.String(maxLength: 256),
                        F_CreateUserId = c.String(maxLength: 256),
                        F_CreateUserName = c.String(maxLength: 256),
                        F_CreateUserDescription = c.String(maxLength: 256),
                        F_ModifyDate = c.DateTime(nullable: false),
                        F_ModifyUserTransportId = c.String(maxLength: 256),
                        F_ModifyUserId = c.String(maxLength: 256),
                        F_ModifyUserName = c.String(maxLength: 256),
                        F_ModifyUserDescription = c.String(maxLength: 256),
                        F_Id = c.Guid(nullable: false),
                        F_CountryId = c.Guid(nullable: false),
                        F_ProvinceId = c.Guid(nullable: false),
                        F_CityId = c.Guid(nullable: false),
                        F_ZoneId = c.Guid(nullable: false),
                        F_Zip = c.String(maxLength: 256),
                        F_AddressLine1 = c.String(maxLength: 256),
                        F_AddressLine2 = c.String(maxLength: 256),
                        F_AddressLine3 = c.String(maxLength: 256),
                        F_AddressLine4 = c.String(),
                        F_AddressLine5 = c.String(maxLength: 256),
                        F_AddressLine6 = c.String(maxLength: 256),
                        OwnerId = c.Guid(nullable: false),
                        OwnerType = c.Int(nullable: false),
                        Version = c.Int(nullable: false),
                        Sequence = c.Int(nullable: false),
                        Code = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.F_VersionId);
            
            CreateTable(
                "dbo.T_Full_Text_Repository",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        RelativePath = c.String(maxLength: 256),
                        InternalOwnerId = c.Long(nullable: false),
                        OwnerType = c.String(maxLength: 256),
                        Content = c.String(),
                        Summary = c.String(),
                        ContentType = c.String(maxLength: 256),
                        Pri = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        Language = c.String(maxLength: 256),
                        HttpUrl = c.String(),
                        SnapshotDate = c.DateTime(nullable: false, storeType: "date"),
                        PdfPath = c.String(maxLength: 256),
                        CreateUserId = c.String(maxLength: 256),
                        CreateUserName = c.String(maxLength: 256),
                        CreateUserDescription = c.String(maxLength: 256),
                        CreateUserTransportId = c.String(maxLength: 256),
                        CreateDate = c.DateTime(nullable: false, precision: 0),
                        ModifyUserId = c.String(maxLength: 256),
                        ModifyUserName = c.String(maxLength: 256),
                        ModifyUserDescription = c.String(maxLength: 256),
                        ModifyUserTransportId = c.String(maxLength: 256),
                        ModifyDate = c.DateTime(nullable: false, precision: 0),
                        Code = c.String(maxLength: 256),
                        RouteUrl = c.String(),
                    })
                .PrimaryKey(t => t.F_Id)
                .Index(t => t.F_Id, unique: true)
                .Index(t => t.OwnerType);
            
            CreateTable(
                "dbo.T_Icon",
                c => new
                    {
                        F_IconId = c.Long(nullable: false, identity: true),
                        F_OwnerItemId = c.Guid(nullable: false),
                        F_Pri = c.Int(nullable: false),
                        F_Path = c.String(maxLength: 256),
                        F_CreateDate = c.DateTime(nullable: false),
                        F_CreateUserTransportId = c.String(maxLength: 256),
                        F_CreateUserId = c.String(maxLength: 256),
                        F_CreateUserName = c.String(maxLength: 256),
                        F_CreateUserDescription = c.String(maxLength: 256),
                        F_ModifyDate = c.DateTime(nullable: false),
                        F_ModifyUserTransportId = c.String(maxLength: 256),
                        F_ModifyUserId = c.String(maxLength: 256),
                        F_ModifyUserName = c.String(maxLength: 256),
                        F_ModifyUserDescription = c.String(maxLength: 256),
                        Code = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.F_IconId)
                .Index(t => t.F_IconId, unique: true);
            
            CreateTable(
                "dbo.T_IconData",
                c => new
                    {
                        F_IconId = c.Long(nullable: false),
                        F_ImageData = c.Binary(storeType: "image"),
                        F_OwnerItemId = c.Guid(nullable: false),
                        F_Pri = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.F_IconId)
                .Index(t => t.F_IconId, unique: true);
            
            CreateTable(
                "dbo.T_OrganizationCategoryMap",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        F_CategoryId = c.Guid(nullable: false),
                        F_OrganizationId = c.Guid(nullable: false),
                        F_PeopleType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.F_Id)
                .Index(t => t.F_Id, unique: true);
            
            CreateTable(
                "dbo.T_Organization_Extension",
                c => new
                    {
                        F_Id = c.Guid(nullable: false),
                        F_CreateDate = c.DateTime(nullable: false),
                        F_CreateUserTransportId = c.String(maxLength: 256),
                        F_CreateUserId = c.String(maxLength: 256),
                        F_CreateUserName = c.String(maxLength: 256),
                        F_CreateUserDescription = c.String(maxLength: 256),
                        F_ModifyDate = c.DateTime(nullable: false),
                        F_ModifyUserTransportId = c.String(maxLength: 256),
                        F_ModifyUserId = c.String(maxLength: 256),
                        F_ModifyUserName = c.String(maxLength: 256),
                        F_ModifyUserDescription = c.String(maxLength: 256),
                        F_Name = c.String(maxLength: 256),
                        F_Code = c.String(maxLength: 256),
                        F_Description = c.String(maxLength: 256),
                        F_Email = c.String(maxLength: 256),
                        F_Mobile = c.String(maxLength: 256),
                        F_Phone = c.String(maxLength: 256),
                        F_Extension = c.Int(),
                        F_Fax = c.String(maxLength: 256),
                        F_Website = c.String(maxLength: 256),
                        F_CountryId = c.Guid(nullable: false),
                        F_ProvinceId = c.Guid(nullable: false),
                        F_CityId = c.Guid(nullable: false),
                        F_ZoneId = c.Guid(nullable: false),
                        F_Zip = c.String(maxLength: 256),
                        F_AddressLine1 = c.String(maxLength: 256),
                        F_AddressLine2 = c.String(maxLength: 256),
                        F_AddressLine3 = c.String(maxLength: 256),
                        F_AddressLine4 = c.String(),
                        F_AddressLine5 = c.String(maxLength: 256),
                        F_AddressLine6 = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.F_Id);
            
            CreateTable(
                "dbo.T_Tag",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        F_Name = c.String(maxLength: 256),
                        F_Desc = c.String(),
                        F_ParentId = c.Guid(),
                        F_DisplayOrder = c.Int(nullable: false),
                        F_Type = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.F_Id)
                .Index(t => t.F_Id, unique: true);
            
            CreateTable(
                "dbo.T_TagItem",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        F_TagId = c.Guid(nullable: false),
                        F_ItemId = c.Guid(nullable: false),
                        F_ItemType = c.Int(nullable: false),
                        F_Type = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.F_Id);
            
            CreateTable(
                "dbo.T_UserResourcePower",
                c => new
                    {
                        F_Id = c.Long(nullable: false, identity: true),
                        F_AccountId = c.Guid(nullable: false),
                        F_IsMenu = c.Boolean(nullable: false),
                        F_ItemId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.F_Id)
                .Index(t => t.F_Id, unique: true);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.T_UserResourcePower", new[] { "F_Id" });
            DropIndex("dbo.T_Tag", new[] { "F_Id" });
            DropIndex("dbo.T_OrganizationCategoryMap", new[] { "F_Id" });
            DropIndex("dbo.T_IconData", new[] { "F_IconId" });
            DropIndex("dbo.T_Icon", new[] { "F_IconId" });
            DropIndex("dbo.T_Full_Text_Repository", new[] { "OwnerType" });
            DropIndex("dbo.T_Full_Text_Repository", new[] { "F_Id" });
            DropIndex("dbo.T_Address", new[] { "F_Id" });
            DropTable("dbo.T_UserResourcePower");
            DropTable("dbo.T_TagItem");
            DropTable("dbo.T_Tag");
            DropTable("dbo.T_Organization_Extension");
            DropTable("dbo.T_OrganizationCategoryMap");
            DropTable("dbo.T_IconData");
            DropTable("dbo.T_Icon");
            DropTable("dbo.T_Full_Text_Repository");
            DropTable("dbo.T_Address_Version");
            DropTable("dbo.T_Address");
        }
    }
}
