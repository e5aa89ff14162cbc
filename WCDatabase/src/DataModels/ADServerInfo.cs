using System.Collections.Generic;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// An AD server to read accounts from, with the service account that reads it and the
    /// options of an import.
    /// </summary>
    public class ADServerInfo
    {
        public const int DefaultPort = 389;

        public string Host { get; set; }
        public int Port { get; set; }
        public string BaseDN { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }

        public bool IsCreateMyRootCategory { get; set; }
        public bool IsBuildGroupRelationship { get; set; }

        /// <summary>
        /// sAMAccountNames that an import leaves out.
        /// </summary>
        public List<string> ExcludedAccounts { get; set; }

        public ADServerInfo()
        {
            Port = DefaultPort;
            ExcludedAccounts = new List<string>();
        }

        /// <summary>
        /// LDAP://host:port/baseDN
        /// </summary>
        public string GetLDAPUrl()
        {
            return GetLDAPUrl(BaseDN);
        }

        /// <summary>
        /// LDAP://host:port/dn (no dn: LDAP://host:port)
        /// </summary>
        public string GetLDAPUrl(string dn)
        {
            string url = "LDAP://" + Host + ":" + (Port > 0 ? Port : DefaultPort);
            if (!string.IsNullOrEmpty(dn))
            {
                url += "/" + dn;
            }
            return url;
        }
    }
}
