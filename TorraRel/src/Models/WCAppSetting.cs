using log4net;
using System;
using System.Linq;
using System.Reflection;
using TorraRel.Utils;
using TorraRel.Properties;

namespace TorraRel.Models
{
    /// <summary>
    /// A Singleton instance
    /// </summary>
    internal sealed class WCAppSetting
    {
        /// <summary>
        /// global app setting
        /// </summary>
        public static WCAppSetting Current
        {
            get
            {
                return _lazy.Value;
            }
        }

        /// <summary>
        /// Folder for web config file
        /// </summary>
        public string AppConf_WebConfigDirectory { get; set; }
        /// <summary>
        /// Folder for excel file
        /// </summary>
        public string AppConf_ImportInitialDirectory { get; set; }
        /// <summary>
        /// Excel file to import
        /// </summary>
        public string AppConf_ImportExcelFilePath { get; set; }
        /// <summary>
        /// Folder for output sample excel file
        /// </summary>
        public string AppConf_OutputSampleInitialDirectory { get; set; }
        /// <summary>
        /// DB connection string
        /// </summary>
        public string DBConf_ConnectionString { get; set; }
        /// <summary>
        /// DB account name
        /// </summary>
        public string DBConf_AccountName { get; set; }
        /// <summary>
        /// DB account password
        /// </summary>
        public string DBConf_AccountPassword { get; set; }
        /// <summary>
        /// Folder for log file
        /// </summary>
        public string AppConf_LogOutputDirectory { get; set; }
        /// <summary>
        /// Update log folder
        /// </summary>
        /// <param name="logDir"></param>
        public void UpdateLogOutputDirectory(string logDir)
        {
            this.AppConf_LogOutputDirectory = logDir;
            // Publishes the folder to log4net under the global key "LogDir". Only log
            // configuration that reads this key picks it up.
            log4net.GlobalContext.Properties["LogDir"] = logDir;
            this.SaveSetting();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WCAppSetting()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            this.AppConf_WebConfigDirectory = folderPath;
            this.AppConf_ImportInitialDirectory = folderPath;
            this.AppConf_OutputSampleInitialDirectory = folderPath;
            this.AppConf_LogOutputDirectory = folderPath;
            this.DBConf_ConnectionString = "Data Source=192.168.0.110;Initial Catalog=telmevo_main_2013;User ID=sample;Password=sample;MultipleActiveResultSets=true";
            this.AppConf_ImportExcelFilePath = string.Empty;
        }
        
        /// <summary>
        /// Save single instance setting to local storage
        /// </summary>
        public void SaveSetting()
        {
            // The whole instance, DB account fields included, is stored as one encoded string in a
            // single user setting.
            string secret = SecretUtil.EncodeTo(this);
            Settings.Default.AppSetting = secret;
            Settings.Default.Save();
        }

        /// <summary>
        /// Load configurations from local storage to single instance
        /// </summary>
        public void LoadSetting()
        {
            string secret = Settings.Default.AppSetting;
            // Nothing has been saved yet, for example on first run, so the constructor defaults
            // stay.
            if (string.IsNullOrEmpty(secret))
            {
                return;
            }
            var savedSetting = SecretUtil.DecodeFrom<WCAppSetting>(secret);
            // Every public instance property with both get and set is restored. A new read/write
            // property is persisted and loaded with no further code.
            var allConfigs = typeof(WCAppSetting).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var p in allConfigs)
            {
                if(p.CanRead && p.CanWrite)
                {
                    object val = p.GetValue(savedSetting);
                    if(val is string && string.IsNullOrEmpty((string)val))
                    {
                        // A saved null or empty string falls back to the constructor default. A
                        // blank saved folder therefore reverts to the desktop instead of staying
                        // empty.
                        val = p.GetValue(WCAppSetting.Default);
                    }
                    p.SetValue(this, val);
                }
            }
        }
        

        /// <summary>
        /// Built on first read of Current: constructor defaults first, then saved values laid over
        /// them. Lazy&lt;T&gt; defaults to thread-safe creation, so this runs once. Default is read
        /// only inside LoadSetting, after all static fields are set.
        /// </summary>
        private static Lazy<WCAppSetting> _lazy = new Lazy<WCAppSetting>(() =>
            {
                WCAppSetting ret = new WCAppSetting();
                ret.LoadSetting();
                return ret;
            });

        /// <summary>
        /// Do not use. Only for default values.
        /// </summary>
        private static readonly WCAppSetting Default = new WCAppSetting();

    }
}
