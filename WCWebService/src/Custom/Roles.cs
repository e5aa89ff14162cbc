/*
 * Bit flags for account roles, so one value can combine Normal, SubAdmin and Admin.
 */
using System;
using System.Web;

namespace WCWebService.Custom
{
    [Flags]
    public enum Roles
    {
        Invalid = 0,
        Normal = 1,
        SubAdmin = 2,
        Admin = 4,
    }
}
