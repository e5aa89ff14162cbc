using System.Linq;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.RegInfo;
using Xunit;

namespace Tests.Sqlite
{
    [Collection("Database")]
    public class WCCDatabaseStartTests
    {
        /// <summary>As a program starts (SetMigration, then the first context) on an empty data folder.</summary>
        private static DataFolder StartOnEmptyFolder()
        {
            WCCDbContext.SetMigration();
            return new DataFolder().Initialize<WCCDbContext>().Initialize<WCRegModule.Model.RegDbContext>();
        }

        [Fact]
        public void EmptyDatabaseGetsTheSchemaAndTheSeed()
        {
            using (StartOnEmptyFolder())
            using (var db = new WCCDbContext())
            {
                Assert.NotNull(new AccountRepository(db).GetAdmin());
                Assert.NotNull(new AccountRepository(db).GetSharedGroup());
                ContactCategory root = new CategoryRepository(db).GetRoot();
                Assert.Equal(WCCSystemCategoryVal.RootGuid, root.Guid);
                Assert.True(db.Set<DbInfo>().Any());
                // the licence module's tables (its own migration) join the same database
                Assert.False(RegInfoChooser.SelectRegInfo().IsRegistered);
            }
        }
    }
}
