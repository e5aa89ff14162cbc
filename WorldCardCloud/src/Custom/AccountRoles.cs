/*
 * Bit-flag account roles that combine: Normal plus Administrator gives 65537.
 */
using System;
using System.Security.Principal;

namespace WorldCardCloud.Custom
{
    [Flags]
    public enum AccountRoles
    {
        Undefined = 0,
        Normal = 1,
        ADAccount = 2,
        Administrator = 65536
    }
}
