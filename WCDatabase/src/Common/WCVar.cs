/*
 * Holds the built-in administrator account name, default password and description as compile-time
 * constants.
 */
namespace WCDatabase.Common
{
    internal static class WCVar
    {
        public const string Admin = "admin";
        public const string AdminDefaultPassword = "aaaaaa";
        public const string AdminDefaultDescription = "Administrator of WorldCard Enterprise";
    }
}
