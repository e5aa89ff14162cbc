namespace TTTaskStore.Migrations
{
    using TTTaskStore.Models;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<TTTaskDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(TTTaskDbContext context)
        {
        }
    }
}
