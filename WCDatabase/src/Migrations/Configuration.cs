using System.Data.Entity.Migrations;
using WCDatabase.Models;

namespace WCDatabase.Migrations
{
    /// <summary>
    /// Migrations of WCCDbContext (WCCDbContext.SetMigration, and EF's database creation).
    /// The migration classes beside this one do not describe the entity model and have no model
    /// snapshots, so none of them is applied: MigrationsNamespace names a namespace without
    /// migrations, and the schema is migrated automatically from the entity model.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<WCCDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsNamespace = typeof(Configuration).Namespace + ".FromModel";
        }

        protected override void Seed(WCCDbContext context)
        {
            context.OnCreatingTables();
        }
    }
}
