namespace TTTaskStore.Migrations
{
    using TTTaskStore.Models;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<TTTaskDbContext>
    {
        public Configuration()
        {
            // The migrations beside this one have no model snapshots and don't match the model:
            // none is applied, the schema is migrated automatically from the entity model.
            AutomaticMigrationsEnabled = true;
            MigrationsNamespace = typeof(Configuration).Namespace + ".FromModel";
        }

        protected override void Seed(TTTaskDbContext context)
        {
        }
    }
}
