// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext (.NET Framework; Mono lacks the
// assembly): the store a principal is looked up in, reached over LDAP through Mono's System.DirectoryServices.
// name is the server ("host" or "host:port"), container the base DN, userName/password the credentials.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        public ContextType ContextType { get; private set; }
        public string Name { get; private set; }
        public string Container { get; private set; }
        public string UserName { get; private set; }

        private readonly string _password;

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            ContextType = contextType;
            Name = name;
            Container = container;
            UserName = userName;
            _password = password;
        }

        internal string GetLdapUrl(string dn)
        {
            return "LDAP://" + Name + (string.IsNullOrEmpty(dn) ? string.Empty : "/" + dn);
        }

        /// <summary>
        /// The container, bound with the context's credentials. A directory takes a DN as bind name;
        /// a plain account name (as a domain accepts it) is first found by its sAMAccountName.
        /// Throws when the server cannot be reached or the credentials are refused.
        /// </summary>
        internal DirectoryEntry Bind()
        {
            string bindName = UserName;
            if (!string.IsNullOrEmpty(bindName) && bindName.IndexOf('=') < 0)
            {
                using (var anonymous = new DirectoryEntry(GetLdapUrl(Container)))
                {
                    SearchResult found = FindOne(anonymous, bindName);
                    if (found == null)
                    {
                        throw new PrincipalOperationException("The user name or password is incorrect.");
                    }
                    bindName = (string)found.Properties["distinguishedName"][0];
                }
            }
            var entry = new DirectoryEntry(GetLdapUrl(Container), bindName, _password);
            entry.RefreshCache();
            return entry;
        }

        internal static SearchResult FindOne(DirectoryEntry root, string samAccountName)
        {
            using (var searcher = new DirectorySearcher(root))
            {
                searcher.Filter = "(&(objectClass=user)(sAMAccountName=" + Escape(samAccountName) + "))";
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("userAccountControl");
                return searcher.FindOne();
            }
        }

        private static string Escape(string value)
        {
            var sb = new Text.StringBuilder();
            foreach (char ch in value)
            {
                if (ch == '\\' || ch == '*' || ch == '(' || ch == ')' || ch == '\0')
                {
                    sb.Append('\\').Append(((int)ch).ToString("x2"));
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalOperationException : Exception
    {
        public PrincipalOperationException(string message) : base(message)
        {
        }
    }
}
