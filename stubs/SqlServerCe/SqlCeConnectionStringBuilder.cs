// Stand-in for System.Data.SqlServerCe.SqlCeConnectionStringBuilder (SQL Server Compact, not served):
// the settings its callers give. SQLite, which stores the file here, has no encryption, so Encrypt
// and Password are kept in the string but not applied.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource { get { return Get("Data Source"); } set { this["Data Source"] = value; } }
        public string FileMode { get { return Get("File Mode"); } set { this["File Mode"] = value; } }
        public string TempFilePath { get { return Get("Temp File Directory"); } set { this["Temp File Directory"] = value; } }
        public string Password { get { return Get("Password"); } set { this["Password"] = value; } }
        public bool Encrypt { get { return Get("Encrypt") == bool.TrueString; } set { this["Encrypt"] = value.ToString(); } }
        public int FileAccessRetryTimeout { get { return int.Parse(Get("File Access Retry Timeout") ?? "0"); } set { this["File Access Retry Timeout"] = value.ToString(); } }

        private string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? (string)value : null;
        }
    }
}
