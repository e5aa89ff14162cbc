namespace WSJobService.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using WSJobService.Model;

    internal sealed class Configuration : DbMigrationsConfiguration<TTTaskDbContext>
    {
        public Configuration()
        {
            // Schema changes only take effect through explicit migration classes such as
            // AddRegisterTime and AddTaskV2.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(TTTaskDbContext context)
        {
        }
    }
}
