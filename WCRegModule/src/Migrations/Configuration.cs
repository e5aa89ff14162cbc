/*
 * Sets up Entity Framework migrations for RegDbContext with automatic migrations off, so the
 * schema changes only through explicit migration classes, and seeds no data.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;
using WCRegModule.Model;

namespace WCRegModule.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<WCRegModule.Model.RegDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(RegDbContext context)
        {
        }
    }
}
