/*
 * Builds the initial database schema as Entity Framework 6 migration operations: Up issues one
 * CreateTable call per table, and each call chains the primary key, foreign keys and indexes for
 * that table. The migrator collects these operations and turns them into SQL when the migration is
 * applied. Accounts, contacts and contact categories are the central tables, and many others point
 * at them through Guid foreign keys. Unique indexes and composite primary keys enforce the
 * one-per-pair rules that the data relies on. No foreign key here cascades on delete, because
 * cascadeDelete defaults to false in this builder and is never set to true. As a result, child
 * rows must be removed before the row they reference.
 */
namespace WCDatabase.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Called by the migrations runner when this migration is applied. It only records
        /// operations and touches no data. Strings without maxLength become nvarchar(max), and
        /// strings with maxLength become nvarchar of that size. Every Binary column marked
        /// timestamp with store type rowversion is filled by SQL Server itself on every insert and
        /// update, so the application can read it but never write it.
        /// </summary>
        public override void Up()
        {
            // Links an account to a sync device. The unique index on the pair (AccountGuid,
            // DeviceGuid) allows one row per account and device. For example, account A on devices
            // D1 and D2 gives two valid rows, but a second A/D1 row fails. Both columns are
            // non-nullable foreign keys, so the account and the device row must already exist when
            // a row is inserted.
            CreateTable(
                "dbo.WCCAccountClientInfo",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        DeviceGuid = c.Guid(nullable: false),
                        UserID = c.String(maxLength: 256),
                        SecretKey = c.String(maxLength: 256),
                        Platform = c.Int(nullable: false),
                        Uuid = c.String(maxLength: 1024),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .ForeignKey("dbo.WCCSyncDeviceInfo", t => t.DeviceGuid)
                .Index(t => new { t.AccountGuid, t.DeviceGuid }, unique: true, name: "idx_account_device_unique");
            
            // EncryptedName has a unique index but is nullable. SQL Server treats NULL as a value
            // in unique indexes, so at most one account may have a NULL EncryptedName.
            // EncryptedName is capped at 512 characters, while EncryptedInfo and Description are
            // unbounded and so cannot be indexed. ID is a nullable Guid that is separate from the
            // Guid primary key.
            CreateTable(
                "dbo.WCCAccount",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        EncryptedName = c.String(maxLength: 512),
                        EncryptedInfo = c.String(),
                        CreatorGuid = c.String(maxLength: 256),
                        IsDeleted = c.Boolean(nullable: false),
                        CloudId = c.Int(nullable: false),
                        Description = c.String(),
                        BlobText = c.String(maxLength: 512),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ID = c.Guid(),
                        OtherDeviceAllow = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .Index(t => t.EncryptedName, unique: true);
            
            // A contact optionally belongs to an account through OwnerGuid. Because OwnerGuid is
            // nullable, a contact may exist with no owner at all. Deleting an account is refused
            // while any contact still points to it. CreateTime, EditTime and SyncTime are all
            // required, so every insert must supply all three.
            CreateTable(
                "dbo.WCCContact",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        EditTime = c.DateTime(nullable: false),
                        SyncTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        OwnerGuid = c.Guid(),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCAccount", t => t.OwnerGuid, cascadeDelete: false)
                .Index(t => t.OwnerGuid);
            
            // Joins categories and contacts, with the pair as its composite primary key. The extra
            // unique index on ContactGuid alone is stricter than that key: each contact can appear
            // in at most one row, and so in at most one category through this table. For example,
            // inserting (C1, X) and then (C2, X) fails on the second row even though the pairs
            // differ.
            CreateTable(
                "dbo.WCCContactCategoryMap",
                c => new
                    {
                        CategoryGuid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.CategoryGuid, t.ContactGuid })
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .Index(t => t.CategoryGuid)
                .Index(t => t.ContactGuid, unique: true, name: "idx_contact_unique_constraint");
            
            // The integer columns db_tree_left and db_tree_right each carry their own unique
            // index. No two categories may share a left value, and no two may share a right value.
            // Any code that shifts these numbers for many rows must do so without ever producing a
            // duplicate part-way through. DeleteTime is non-nullable, so a value is required even
            // for rows whose IsDeleted flag is false.
            CreateTable(
                "dbo.WCCContactCategory",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        Name = c.String(maxLength: 256),
                        db_tree_left = c.Int(nullable: false),
                        db_tree_right = c.Int(nullable: false),
                        db_tree_depth = c.Int(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        EditTime = c.DateTime(nullable: false),
                        SyncTime = c.DateTime(nullable: false),
                        DeleteTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        CategoryInfo = c.String(),
                        Remark = c.String(),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid)
                .Index(t => t.db_tree_left, unique: true)
                .Index(t => t.db_tree_right, unique: true);
            
            // Id is a bigint identity assigned by the server. The unique named index allows each
            // category and contact pair only once, but unlike WCCContactCategoryMap a contact may
            // appear under several categories. Account_Guid is a nullable foreign key to
            // WCCAccount with its own index.
            CreateTable(
                "dbo.events_contacts_in_category",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CategoryGuid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        IndexType = c.Int(nullable: false),
                        Account_Guid = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .ForeignKey("dbo.WCCAccount", t => t.Account_Guid, cascadeDelete: false)
                .Index(t => new { t.CategoryGuid, t.ContactGuid }, unique: true, name: "idx_category_contact_unique")
                .Index(t => t.Account_Guid);
            
            // The unique index on (ContactGuid, IndexType) keeps one row per contact for each
            // IndexType value. A contact with IndexType values 1 and 2 has two rows, and a second
            // row for type 1 is rejected. Every FieldN column holds at most 20 characters, so
            // longer values fail on insert.
            CreateTable(
                "dbo.WCCContactIndexing",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ContactGuid = c.Guid(nullable: false),
                        IndexType = c.Int(nullable: false),
                        Field2 = c.String(maxLength: 20),
                        Field3 = c.String(maxLength: 20),
                        Field4 = c.String(maxLength: 20),
                        Field5 = c.String(maxLength: 20),
                        Field6 = c.String(maxLength: 20),
                        Field7 = c.String(maxLength: 20),
                        Field8 = c.String(maxLength: 20),
                        Field9 = c.String(maxLength: 20),
                        Field10 = c.String(maxLength: 20),
                        Field11 = c.String(maxLength: 20),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .Index(t => new { t.ContactGuid, t.IndexType }, unique: true, name: "idx_contact_type_unique");
            
            // Guid is both the primary key and a foreign key to WCCContact.Guid. Each row
            // therefore shares its key with exactly one existing contact, and a contact has at
            // most one row here. The descriptive name and job columns are unbounded nvarchar(max).
            // CropIcon is the only required column besides the key.
            CreateTable(
                "dbo.WCCContactAid",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        DisplayName = c.String(),
                        FamilyName = c.String(),
                        GivenName = c.String(),
                        CropIcon = c.Boolean(nullable: false),
                        Name_Phonetic_First = c.String(),
                        Name_Phonetic_Middle = c.String(),
                        Name_Phonetic_Last = c.String(),
                        Nick_Name = c.String(),
                        Birthday = c.String(),
                        Gender = c.String(),
                        Department = c.String(),
                        Title = c.String(),
                        Job_Description = c.String(),
                        Company = c.String(),
                        Name_Prefix = c.String(),
                        Name_Suffix = c.String(),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContact", t => t.Guid, cascadeDelete: false)
                .Index(t => t.Guid);
            
            // Uses the same shared-key pattern as WCCContactAid: Guid is the primary key and a
            // foreign key to WCCContact. This gives at most one row per contact, and the contact
            // must exist first. All phone columns are nullable nvarchar(max) with no index.
            CreateTable(
                "dbo.WCCContactAidQuery",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        MobilePhone = c.String(),
                        OfficePhone = c.String(),
                        HomePhone = c.String(),
                        OtherPhone = c.String(),
                        MobilePhone1 = c.String(),
                        OfficePhone1 = c.String(),
                        HomePhone1 = c.String(),
                        OtherPhone1 = c.String(),
                        MobilePhone2 = c.String(),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContact", t => t.Guid, cascadeDelete: false)
                .Index(t => t.Guid);
            
            // Each row references both an account and a contact through required foreign keys, and
            // each of these has its own non-unique index. Nothing in this table stops the same
            // account and contact pair from appearing in more than one row.
            CreateTable(
                "dbo.WCCFavoriteContact",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        UpdateTime = c.DateTime(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => t.AccountGuid)
                .Index(t => t.ContactGuid);
            
            // Maps favorite categories to favorite contacts, with a server-assigned bigint Id as
            // its key. The named unique index limits each category and contact pair to a single
            // row. The index name is also used on events_contacts_in_category, which is possible
            // because SQL Server scopes index names to their table.
            CreateTable(
                "dbo.WCCFavoriteCategoryContactMap",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        FavoriteCategoryGuid = c.Guid(nullable: false),
                        FavoriteContactGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.WCCFavoriteCategory", t => t.FavoriteCategoryGuid, cascadeDelete: false)
                .ForeignKey("dbo.WCCFavoriteContact", t => t.FavoriteContactGuid)
                .Index(t => new { t.FavoriteCategoryGuid, t.FavoriteContactGuid }, unique: true, name: "idx_category_contact_unique");
            
            // Name is the one string column in this schema that is both required and
            // length-limited, at 256 characters. Inserting a favorite category without a name
            // fails at the database. Each category belongs to an existing account through
            // AccountGuid.
            CreateTable(
                "dbo.WCCFavoriteCategory",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 256),
                        UpdateTime = c.DateTime(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => t.AccountGuid);
            
            // The index on (ContactGuid, FieldType) is not unique. A contact may hold many rows of
            // the same FieldType, which GroupID and Label can tell apart. value1 to value10 are
            // limited to 256 characters and value13 is unbounded. value14 to value18 are required
            // integers, so every insert must supply them. UpdateTime is the only nullable time
            // column here.
            CreateTable(
                "dbo.WCCContactField",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ContactGuid = c.Guid(nullable: false),
                        FieldType = c.Int(nullable: false),
                        GroupID = c.Int(nullable: false),
                        Label = c.String(maxLength: 256),
                        UpdateTime = c.DateTime(),
                        value1 = c.String(maxLength: 256),
                        value2 = c.String(maxLength: 256),
                        value3 = c.String(maxLength: 256),
                        value4 = c.String(maxLength: 256),
                        value5 = c.String(maxLength: 256),
                        value6 = c.String(maxLength: 256),
                        value7 = c.String(maxLength: 256),
                        value8 = c.String(maxLength: 256),
                        value9 = c.String(maxLength: 256),
                        value10 = c.String(maxLength: 256),
                        value13 = c.String(),
                        value14 = c.Int(nullable: false),
                        value15 = c.Int(nullable: false),
                        value16 = c.Int(nullable: false),
                        value17 = c.Int(nullable: false),
                        value18 = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .Index(t => new { t.ContactGuid, t.FieldType }, name: "idx_contact");
            
            // Each image row belongs to one contact, and the index on ContactGuid is non-unique,
            // so a contact can have several image rows. ContactPhotoOffset and ContactPhotoLength
            // are required integers and are stored alongside the raw bytes kept in
            // WCCContactImageRawData.
            CreateTable(
                "dbo.WCCContactImage",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        ContactGuid = c.Guid(nullable: false),
                        ContactPhotoOffset = c.Int(nullable: false),
                        ContactPhotoLength = c.Int(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        UpdateTime = c.DateTime(nullable: false),
                        SyncTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContact", t => t.ContactGuid)
                .Index(t => t.ContactGuid);
            
            // Image uses the SQL Server image store type and cannot be null. The index on
            // ContactImageGuid is not unique, so one WCCContactImage may own several raw-data
            // rows. A WCCContactImage row cannot be deleted while raw-data rows still reference
            // it.
            CreateTable(
                "dbo.WCCContactImageRawData",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Image = c.Binary(nullable: false, storeType: "image"),
                        ContactImageGuid = c.Guid(nullable: false),
                        ImgLength = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.WCCContactImage", t => t.ContactImageGuid)
                .Index(t => t.ContactImageGuid);
            
            // The unique named index on (AccountGuid, CategoryGuid) lets each account mark a given
            // contact category only once. Its column order puts AccountGuid first, so the index
            // serves lookups by account alone as well as by the pair.
            CreateTable(
                "dbo.FavoriteCategory_v11",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        CategoryGuid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => new { t.AccountGuid, t.CategoryGuid }, unique: true, name: "idx_account_favorite");
            
            // The composite key (AccountGuid, GroupGuid) allows one membership row per account and
            // group. The separate GroupGuid index supports lookups by group, which the key cannot
            // serve efficiently because its leading column is AccountGuid. IsSelected is a
            // required integer rather than a bit.
            CreateTable(
                "dbo.WCCAccountGroupMap",
                c => new
                    {
                        AccountGuid = c.Guid(nullable: false),
                        GroupGuid = c.Guid(nullable: false),
                        IsSelected = c.Int(nullable: false),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.AccountGuid, t.GroupGuid })
                .ForeignKey("dbo.WCCAccountGroup", t => t.GroupGuid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => t.AccountGuid)
                .Index(t => t.GroupGuid);
            
            // GroupName is unique and nullable, so only one group may have a NULL name.
            // CreatorGuid is a nullable foreign key to WCCAccount, so an account that created
            // groups cannot be deleted while those groups reference it. Owner is a nullable Guid
            // with no foreign key.
            CreateTable(
                "dbo.WCCAccountGroup",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        GroupName = c.String(maxLength: 256),
                        CreatorGuid = c.Guid(),
                        ResourceCount = c.String(),
                        State = c.Int(nullable: false),
                        BlobBinary = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        Owner = c.Guid(),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCAccount", t => t.CreatorGuid, cascadeDelete: false)
                .Index(t => t.GroupName, unique: true)
                .Index(t => t.CreatorGuid);
            
            // Holds one Operators bigint per group and category pair, enforced by the composite
            // primary key. Granting a second value for the same pair must be done as an update,
            // because a second insert is rejected.
            CreateTable(
                "dbo.WCCGroupPermission",
                c => new
                    {
                        GroupGuid = c.Guid(nullable: false),
                        CategoryGuid = c.Guid(nullable: false),
                        Operators = c.Long(nullable: false),
                    })
                .PrimaryKey(t => new { t.GroupGuid, t.CategoryGuid })
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCAccountGroup", t => t.GroupGuid)
                .Index(t => t.GroupGuid)
                .Index(t => t.CategoryGuid);
            
            // Has the same shape as WCCGroupPermission, but keyed by account instead of group.
            // Each account and category pair has exactly one Operators value, and both sides must
            // already exist.
            CreateTable(
                "dbo.WCCAccountPermission",
                c => new
                    {
                        AccountGuid = c.Guid(nullable: false),
                        CategoryGuid = c.Guid(nullable: false),
                        Operators = c.Long(nullable: false),
                    })
                .PrimaryKey(t => new { t.AccountGuid, t.CategoryGuid })
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => t.AccountGuid)
                .Index(t => t.CategoryGuid);
            
            // The unique named index on (AccountGuid, CategoryGuid) stops an account from listing
            // the same category twice. The row still has its own Guid key, so that key, not the
            // pair, identifies the row.
            CreateTable(
                "dbo.WCCUsualCategory",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        CategoryGuid = c.Guid(nullable: false),
                        AccountGuid = c.Guid(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .ForeignKey("dbo.WCCContactCategory", t => t.CategoryGuid)
                .ForeignKey("dbo.WCCAccount", t => t.AccountGuid)
                .Index(t => new { t.AccountGuid, t.CategoryGuid }, unique: true, name: "idx_account_category_unique");
            
            // Has no foreign keys of its own but is referenced by WCCAccountClientInfo.DeviceGuid.
            // A device row therefore cannot be deleted while any client-info row still points at
            // it. SyncMillionSecond is stored as a required datetime.
            CreateTable(
                "dbo.WCCSyncDeviceInfo",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        DeviceName = c.String(maxLength: 256),
                        Platform = c.Int(nullable: false),
                        SyncMillionSecond = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Guid);
            
            // FieldName is unique among custom fields. Being nullable, it allows at most one row
            // without a name. inner_order is a required integer that is not indexed, so ordering
            // by it scans the table.
            CreateTable(
                "dbo.WCCCustomField",
                c => new
                    {
                        Guid = c.Guid(nullable: false),
                        FieldName = c.String(maxLength: 256),
                        IncludeGroup = c.Boolean(nullable: false),
                        TypeName = c.String(),
                        inner_order = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Guid)
                .Index(t => t.FieldName, unique: true);
            
            // A key and value store with a server-assigned bigint Id. The unique index on dbKey
            // means writing an existing key must update the existing row, not insert a new one.
            // dbValue is unbounded.
            CreateTable(
                "dbo.WCCDbInfo",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        dbKey = c.String(maxLength: 256),
                        dbValue = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.dbKey, unique: true);
            
            // Declares no foreign keys. Log rows can therefore name accounts, devices or targets
            // that no longer exist, and deleting those never touches the log. Both indexes are
            // non-unique, so duplicate entries are allowed. OriginDataJson is capped at 1024
            // characters, and longer text fails on insert.
            CreateTable(
                "dbo.WCCSystemLog",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        AccountGuid = c.Guid(nullable: false),
                        AccountName = c.String(maxLength: 256),
                        Platform = c.Int(nullable: false),
                        DeviceGuid = c.Guid(nullable: false),
                        ActionType = c.Int(nullable: false),
                        LogTime = c.DateTime(nullable: false),
                        TargetGuid = c.String(maxLength: 256),
                        TargetGuidType = c.String(maxLength: 256),
                        IsSuccess = c.Boolean(nullable: false),
                        OriginDataJson = c.String(maxLength: 1024),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.AccountGuid, t.AccountName }, name: "idx_account_fast_query")
                .Index(t => new { t.TargetGuid, t.TargetGuidType }, name: "idx_target_fast_query");
            
        }
    }
}
