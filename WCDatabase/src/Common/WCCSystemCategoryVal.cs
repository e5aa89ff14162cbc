using System;

namespace WCDatabase.Common
{
    /// <summary>
    /// The root folder of the category tree, made when the database is seeded (DbInitiator_v110).
    /// </summary>
    public static class WCCSystemCategoryVal
    {
        public static readonly Guid RootGuid = new Guid("5c7b1e3a-0000-4000-8000-000000000000");
    }
}
