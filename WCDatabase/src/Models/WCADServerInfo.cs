using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using GalreRix;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// An AD server accounts were imported from. Host plus base DN is unique; the service
    /// account's password is stored encrypted (GetPassword/SetPassword).
    /// </summary>
    [Table("WCADServerInfo")]
    public class WCADServerInfo
    {
        [Key]
        public Guid Guid { get; set; }

        [MaxLength(128)]
        [Index("idx_unique_host", IsUnique = true, Order = 0)]
        public string Host { get; set; }

        [MaxLength(128)]
        [Index("idx_unique_host", IsUnique = true, Order = 1)]
        public string BaseDN { get; set; }

        /// <summary>
        /// Domain name made from the base DN (GetAliasName), shown beside AD accounts.
        /// </summary>
        [MaxLength(WCStringLength.Normal)]
        public string Alias { get; set; }

        /// <summary>
        /// Service account used to read the directory.
        /// </summary>
        [MaxLength(WCStringLength.Normal)]
        public string Account { get; set; }

        public string EncryptedPassword { get; set; }

        public virtual ICollection<Account> AccountSet { get; set; }

        public WCADServerInfo()
        {
            Guid = SequentialGuid.NewGuid();
            AccountSet = new HashSet<Account>();
        }

        public void SetPassword(string password)
        {
            EncryptedPassword = new AESJson().EncodeTo(password);
        }

        public string GetPassword()
        {
            if (string.IsNullOrEmpty(EncryptedPassword))
            {
                return null;
            }
            return new AESJson().DecodeFrom<string>(EncryptedPassword);
        }

        public string GetLDAPUrl()
        {
            return string.Format("LDAP://{0}/{1}", Host, BaseDN);
        }

        /// <summary>
        /// DN of the "Domain Users" group, the primary group (513) of the domain's users.
        /// </summary>
        public static string GetDomainUsersDN(string baseDN)
        {
            return "CN=Domain Users,CN=Users," + GetAliasBaseDN(baseDN, string.Empty);
        }

        /// <summary>
        /// The dotted domain name of a base DN: "DC=corp,DC=example,DC=com" gives
        /// "corp.example.com". A base DN without DC parts is returned trimmed.
        /// </summary>
        public static string GetAliasName(string baseDN)
        {
            var dn = GetAliasBaseDN(baseDN, string.Empty);
            var dcs = dn.Split(',')
                        .Select(p => p.Trim())
                        .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                        .Select(p => p.Substring(3))
                        .ToArray();
            return dcs.Length > 0 ? string.Join(".", dcs) : dn;
        }

        /// <summary>
        /// The base DN with blanks around its parts removed, with prefix (an RDN such as "OU=x")
        /// put in front when given.
        /// </summary>
        public static string GetAliasBaseDN(string baseDN, string prefix)
        {
            var dn = string.Join(",", (baseDN ?? string.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0));
            if (string.IsNullOrEmpty(prefix))
            {
                return dn;
            }
            return string.IsNullOrEmpty(dn) ? prefix : prefix + "," + dn;
        }
    }
}
