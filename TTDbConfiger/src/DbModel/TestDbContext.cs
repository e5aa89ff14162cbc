/*
 * Defines a one-table Entity Framework model that the connection test uses to prove a connection
 * can create a database and write a row.
 */
using System.Data.Entity;

namespace TTDbConfiger.DbModel
{
    public class Test
    {
        public long Id { get; set; }
        public string Field { get; set; }
    }

    public class TestDbContext : DbContext
    {
        public DbSet<Test> TestSet { get; set; }

        public TestDbContext() { }

        /// <summary>
        /// Passing true lets the context own and dispose the given connection.
        /// </summary>
        public TestDbContext(System.Data.Common.DbConnection conn)
            : base(conn, true)
        { }

        public TestDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        { }
    }
}
