/*
 * Describes a directory import job and carries it between processes as one string. EncodeTo
 * serializes the task to BSON, encrypts it with AESCipher's default key and IV, and Base64-encodes
 * the result; DecodeFrom reverses those steps in the opposite order. GetSHA returns a SHA-256
 * fingerprint of the same BSON form. WSADImportTaskV2 adds an account-name list and repeats each
 * step for its own type.
 */
using System;
using System.Collections.Generic;

namespace WSJobService.Model.ADImport
{
    public class WSADImportTask
    {
        /// <summary>
        /// for checking sha and data 
        /// </summary>
        #region check data propertie

        public string Host { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string BaseDN { get; set; }
        public bool IsCreateMyRootCategory { get; set; }
        public bool IsBuildGroupRelation { get; set; }
        public HashSet<string> ExcludedAccounts { get; set; }

        #endregion check data propertie

        #region extra propertie

        /// <summary>
        /// the timestamp which this task created, meaning the AD was dumped
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// use to create db manager
        /// </summary>
        public string MainDBConnectionString { get; set; }

        #endregion extra propertie

        /// <summary>
        /// Every new task, including one the deserializer rebuilds, starts with an empty exclusion
        /// set and the current UTC time; decoded data then overwrites these values wherever it
        /// contains them.
        /// </summary>
        public WSADImportTask()
        {
            this.ExcludedAccounts = new HashSet<string>();
            this.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// The hash covers every serialized property, Timestamp and MainDBConnectionString
        /// included, so two tasks that are otherwise identical but were created at different
        /// moments hash differently.
        /// </summary>
        public virtual string GetSHA()
        {
            return Util.Hasher.GetSHA(this);
        }

        public virtual string EncodeTo()
        {
            var rawData = Util.AESCipher.EncodeTo(this);
            return Convert.ToBase64String(rawData);
        }

        /// <summary>
        /// Returns null for a null or empty string; malformed Base64 throws FormatException before
        /// any decryption is tried.
        /// </summary>
        public static WSADImportTask DecodeFrom(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            var rawData = Convert.FromBase64String(str);
            return Util.AESCipher.DecodeFrom<WSADImportTask>(rawData);
        }
    }

    public class WSADImportTaskV2 : WSADImportTask
    {
        public List<string> sAMAccountNameList { get; set; }

        public WSADImportTaskV2()
        {
            this.sAMAccountNameList = new List<string>();
        }

        public override string GetSHA()
        {
            return Util.Hasher.GetSHA(this);
        }

        public override string EncodeTo()
        {
            var rawData = Util.AESCipher.EncodeTo(this);
            return Convert.ToBase64String(rawData);
        }

        /// <summary>
        /// This hides the base decoder rather than overriding it, so a V2 string must be decoded
        /// through WSADImportTaskV2 to keep sAMAccountNameList.
        /// </summary>
        public static new WSADImportTaskV2 DecodeFrom(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            var rawData = Convert.FromBase64String(str);
            return Util.AESCipher.DecodeFrom<WSADImportTaskV2>(rawData);
        }
    }
}
