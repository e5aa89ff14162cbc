namespace WSJobService.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using WSJobService.Model;

    internal sealed class Configuration : DbMigrationsConfiguration<TTTaskDbContext>
    {
        public Configuration()
        {
            // The migration classes beside this one have no model snapshots, so none of them is
            // applied: MigrationsNamespace names a namespace without migrations, and the schema is
            // migrated automatically from the entity model.
            AutomaticMigrationsEnabled = true;
            MigrationsNamespace = typeof(Configuration).Namespace + ".FromModel";
        }

        protected override void Seed(TTTaskDbContext context)
        {
        }
    }
}
