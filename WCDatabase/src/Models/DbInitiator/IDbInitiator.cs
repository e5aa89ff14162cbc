/*
 * Contract for a step that prepares a WCCDbContext through Configure.
 */
namespace WCDatabase.Models.DbInitiator
{
    internal interface IDbInitiator
    {
        void Configure(WCCDbContext context);
    }
}
