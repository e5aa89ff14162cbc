using System;
using System.Security.Principal;
using Newtonsoft.Json;

namespace WorldCardCloud.Custom
{
    /// <summary>
    /// The signed-in account of a request, rebuilt from the forms ticket on every request
    /// (Global.asax). IsInRole takes AccountRoles names, e.g. "Administrator".
    /// </summary>
    public class CustomPrincipal : ICustomPrincipal
    {
        public IIdentity Identity { get; private set; }
        public Guid AccountGuid { get; private set; }
        public string AccountName { get; private set; }
        public AccountRoles Roles { get; private set; }
        public bool IsAuthorized { get; private set; }

        public bool IsAdmin
        {
            get { return Roles.HasFlag(AccountRoles.Administrator); }
        }

        public CustomPrincipal(CustomPrincipalSerializeModel model)
        {
            Identity = new GenericIdentity(model.AccountName ?? string.Empty);
            AccountGuid = model.AccountGuid;
            AccountName = model.AccountName;
            Roles = model.Roles;
            IsAuthorized = model.AccountGuid != Guid.Empty;
        }

        public bool IsInRole(string role)
        {
            AccountRoles r;
            return Enum.TryParse(role, out r) && r != AccountRoles.Undefined && Roles.HasFlag(r);
        }
    }

    /// <summary>
    /// The account data kept as JSON in the user data of the forms authentication ticket.
    /// </summary>
    public class CustomPrincipalSerializeModel
    {
        public Guid AccountGuid { get; set; }
        public string AccountName { get; set; }
        public AccountRoles Roles { get; set; }

        public string SerializedTo()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static CustomPrincipalSerializeModel DeserializeFrom(string userData)
        {
            return JsonConvert.DeserializeObject<CustomPrincipalSerializeModel>(userData);
        }
    }
}
