// Stand-in for System.DirectoryServices.AccountManagement.UserPrincipal (.NET Framework; Mono lacks the
// assembly): a user account of a directory, found by its sAMAccountName, Enabled from userAccountControl.
namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal
    {
        private const int kAccountDisable = 0x2;

        public string SamAccountName { get; private set; }
        public string DistinguishedName { get; private set; }

        /// <summary>
        /// Null when the account has no userAccountControl; otherwise false when its disable bit is set.
        /// </summary>
        public bool? Enabled { get; private set; }

        /// <summary>
        /// The user named identityValue (sAMAccountName), read with the context's credentials; null when
        /// there is none. Throws when the server cannot be reached or refuses the credentials.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            using (DirectoryEntry root = context.Bind())
            {
                SearchResult found = PrincipalContext.FindOne(root, identityValue);
                if (found == null)
                {
                    return null;
                }
                var user = new UserPrincipal();
                user.SamAccountName = identityValue;
                user.DistinguishedName = (string)found.Properties["distinguishedName"][0];
                var uac = found.Properties["userAccountControl"];
                if (uac.Count > 0)
                {
                    user.Enabled = (Convert.ToInt32(uac[0]) & kAccountDisable) == 0;
                }
                return user;
            }
        }
    }
}
