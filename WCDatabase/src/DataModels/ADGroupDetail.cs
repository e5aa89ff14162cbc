/*
 * A directory group, named by its account name and distinguished name.
 */
namespace WCDatabase.DataModels
{
    public class ADGroupDetail
    {
        public string sAMAccountName { get; set; }
        public string DistinguishedName { get; set; }
    }
}
