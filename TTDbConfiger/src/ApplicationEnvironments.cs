/*
 * Holds the folder where the config-file browser opens. It is persisted as an encrypted string in
 * the user settings and restored with defaults whenever nothing usable is stored.
 */
using System;

namespace TTDbConfiger
{
    class ApplicationEnvironments
    {
        public string InitialDirectory { get; set; }

        public ApplicationEnvironments()
        {
            var windowDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Keeps the drive root of the Windows folder, e.g. C:\Windows becomes C:\.
            InitialDirectory = windowDir.Substring(0, 3);
        }

        public static ApplicationEnvironments Load()
        {
            string setting = Properties.Settings.Default.AppSetting;
            if (string.IsNullOrWhiteSpace(setting))
            {
                return new ApplicationEnvironments();
            }
            var tmpStruct = SecretUtil.DecodeFrom<ApplicationEnvironments>(setting);
            if (tmpStruct == null)
            {
                return new ApplicationEnvironments();
            }

            return tmpStruct;
        }

        public static void Save(ApplicationEnvironments setting)
        {
            // EncodeTo yields null on failure; Load then treats the empty setting as absent and
            // uses defaults.
            string secret = SecretUtil.EncodeTo(setting);
            Properties.Settings.Default.AppSetting = secret;
            Properties.Settings.Default.Save();
        }
    }
}
