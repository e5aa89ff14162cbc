using System;

namespace WCDatabase.Common
{
    /// <summary>
    /// The system group every account joins when it is added (AccountRepository.AddAccount).
    /// </summary>
    public static class WCCSystemGroupVal
    {
        public static readonly Guid SharedGuid = new Guid("5c7b1e3a-0000-4000-8000-000000000001");
    }
}
