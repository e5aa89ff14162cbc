/*
 * Extends IPrincipal so that a principal also exposes an account GUID, an account name, combined
 * role flags and an authorization state.
 */
using System;
using System.Security.Principal;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using WorldCardCloud.Custom;

namespace WorldCardCloud.Custom
{
    interface ICustomPrincipal : IPrincipal
    {
        Guid AccountGuid { get; }
        String AccountName { get; }
        AccountRoles Roles { get;}
        bool IsAuthorized { get; }
    }
}
