/*
 * Holds the database connection settings and the target config file path, and stores them as one
 * encoded string in the application's user settings. Load decodes that string and falls back to a
 * default instance when it is blank or decodes to null. Save encodes through SecretUtil and
 * persists the result.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TTDbConfiger
{
    class UserModel
    {
        private const string DefaultWebConfigFilePath = @"C:\inetpub\wwwroot\WorldCardEnterprise\Web.config";
        public string WebConfigFilePath { get; set; }
        public string DBServer { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string DatabasePrefix { get; set; }

        /// <summary>
        /// These defaults are all non-blank, so a fresh instance passes IsValidParameters.
        /// </summary>
        public UserModel()
        {
            WebConfigFilePath = DefaultWebConfigFilePath;
            DBServer = @".\";
            Account = "wccsql";
            Password = "wccsql";
            DatabasePrefix = "wcc";
        }

        internal string EncodeTo()
        {
            return SecretUtil.EncodeTo(this);
        }
        internal static UserModel DecodeFrom(string json)
        {
            var ret = SecretUtil.DecodeFrom<UserModel>(json);
            // A blank path after decoding is replaced with the default, so callers get a file path
            // to work with.
            if(ret != null && string.IsNullOrWhiteSpace(ret.WebConfigFilePath))
            {
                ret.WebConfigFilePath = DefaultWebConfigFilePath;
            }
            return ret;
        }

        public static UserModel Load()
        {
            string prm = Properties.Settings.Default.UserModel;
            if (string.IsNullOrWhiteSpace(prm))
            {
                return new UserModel();
            }
            var umodel = UserModel.DecodeFrom(prm);
            if (umodel == null)
            {
                return new UserModel();
            }
            return umodel;
        }
        public static void Save(UserModel model)
        {
            if(model == null)
            {
                throw new ArgumentNullException("Invalid model parameter. It SHOULD NOT be null.");
            }
            string prm = model.EncodeTo();
            Properties.Settings.Default.UserModel = prm;
            // Without this call the new value lasts only in memory for the current run.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Only the database fields are checked; WebConfigFilePath is not, and values made only of
        /// whitespace count as missing.
        /// </summary>
        public bool IsValidParameters()
        {
            bool ret =
                !string.IsNullOrWhiteSpace(this.DBServer)
                && !string.IsNullOrWhiteSpace(this.Account)
                && !string.IsNullOrWhiteSpace(this.Password)
                && !string.IsNullOrWhiteSpace(this.DatabasePrefix);
            return ret;
        }
    }
}
