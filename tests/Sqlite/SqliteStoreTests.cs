using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using WCRegModule.Model;
using Xunit;

namespace Tests.Sqlite
{
    [Collection("Database")]
    public class SqliteStoreTests
    {
        [Fact]
        public void MigratesAnEmptyFileToLatestAndStoresRows()
        {
            using (var folder = new DataFolder().Initialize<RegDbContext>())
            {
                using (var db = new RegDbContext())
                {
                    db.RegDbDataSet.Add(new RegDbData { Version = "v1", Bytes = new byte[] { 1, 2, 3 } });
                    db.SaveChanges();
                }
                using (var db = new RegDbContext())
                {
                    var row = db.RegDbDataSet.Single(r => r.Version == "v1");
                    Assert.Equal(new byte[] { 1, 2, 3 }, row.Bytes);
                    Assert.Equal("201410211021403_Initial", db.Database.SqlQuery<string>("SELECT MigrationId FROM __MigrationHistory").Single());
                }
            }
        }

        [Fact]
        public void UniqueIndexOfTheMigrationRefusesADuplicate()
        {
            using (var folder = new DataFolder().Initialize<RegDbContext>())
            using (var db = new RegDbContext())
            {
                db.RegDbInfoSet.Add(new RegDbInfo { Key = "k" });
                db.SaveChanges();
                db.RegDbInfoSet.Add(new RegDbInfo { Key = "k" });
                Assert.Throws<DbUpdateException>(() => db.SaveChanges());
            }
        }
    }
}
