using log4net;
using PPWCCSVRV100COMLib;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using WCRegModule.Misc;


namespace WCRegModule.RegInfo
{
    // WC V1.0 Reg Info
    sealed class RegInfoDefault : RegInfoBase
    {
        public const int Err_COM_Non_Installed = -100;
        public const int Err_App_Non_Registered = -101;
        public const int Success = 1;

        /// <summary>
        /// The component reports an unlimited account count as -1, so this value must not be
        /// treated as a normal numeric limit.
        /// </summary>
        private const int kNoLimit = -1; // it is called "super" in com server dll
        private string _originalString = string.Empty;

        public bool _pass_check { get; set; }

        public bool EnableAPI { get; set; }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                                                       (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns null for empty or unparsable values instead of throwing, so one bad date line
        /// does not abort loading the rest of the record.
        /// </summary>
        private DateTime? ToDateTime(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            try
            {
                return DateTime.ParseExact(value, _dateFormat, CultureInfo.InvariantCulture,
                                           DateTimeStyles.AssumeLocal);
            }
            catch (Exception ex)
            {
                log.Error("invalid date-time format", ex);
                
                // return null if the content in reg is wrong although it might happens
                return null;
            }
        }
        internal string DumpContent()
        {
            return _originalString;
        }
        /// <summary>
        /// Tried in order by ParseExact; both forms are read as local time.
        /// </summary>
        static readonly string[] _dateFormat = new string[] { "yyyyMMdd", "yyyy/MM/dd" };

        public override bool SetCurrentServerGuid(string server_identifier)
        {
            try
            {
                // The pass flag is reset on every call, and any failure in the component counts as
                // not passing.
                var wcc = new PPWccV100Com();

                int result = wcc.WCC_AW(server_identifier);

                _pass_check = (result == Success);

                // when SDK framework call WCC_AW and version info is older
                //  SDK reload reg info in this function, so when it returns, the _pass_check will be incorrect
                //  sp. call this function to re-assign current _pass_check flag
                RegInfoChooser.SetRegInfo(this);

                return result == Success;

            }
            catch (Exception ex)
            {
                _pass_check = false;
                log.Error("Failed to get the server count.", ex);
                return false;
            }
        }

        protected override bool IsNoLimit(long count)
        {
            return kNoLimit == count;
        }

        public override bool IsPassCountCheck()
        {
            return _pass_check;
        }

        public override void ReloadRegInfo()
        {
            string err = "";

            LoadRegInfo(out err);
        }

        public override bool IsEnableClientAPI()
        {
            return EnableAPI;
        }

        public override string GetVersion()
        {
            return VAR.VERSION.COM;
        }

        /// <summary>
        /// Returns Success, Err_App_Non_Registered or Err_COM_Non_Installed; any exception,
        /// including a bad number in a field, is reported as the component not being installed.
        /// </summary>
        private int LoadRegInfo(out string errorMessage)
        {
            errorMessage = string.Empty;
            
            try
            {
                log.Info("Loading component.");
               
                PPWccV100Com wcc = new PPWccV100Com();
                
                string content = wcc.WCC_GI();

                // The COM API return string in different sequence for info and uinfo
                // So in this function we must first transfer all charts to lower-case in order to satisfy the logic.
                content = content.ToLowerInvariant();

                log.Info("COM is loaded.");
                IsModuleLoaded = true;

                _originalString = content;
                StringReader reader = new StringReader(content);

                // Make sure we get the correct info (ok)
                string pass = reader.ReadLine();
                // The first line alone decides registration; a null first line throws and lands in
                // the not-installed branch.
                bool isRegistered = pass.IndexOf("ok") != -1;
                IsRegistered = isRegistered;
                if(!isRegistered)
                {
                    log.Error("REGERR");
                    errorMessage = content;
                    return Err_App_Non_Registered;
                }

                // Cleared so dates from an earlier load do not survive when the new record omits
                // them.
                ExpireTimeS = null;
                ExpireTimeE = null;

                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                        break;

                    // Lines without exactly one colon are skipped silently, so a value that
                    // contains a colon is ignored.
                    var arr = line.Split(":".ToCharArray());
                    if (arr.Count() == 2)
                    {
                        switch (arr[0])
                        {
                            case "maxacc":
                                // Convert.ToInt32 throws on non-numeric or out-of-range text,
                                // which fails the whole load.
                                Accounts = Convert.ToInt32(arr[1]);
                                break;
                            case "maxmob":
                                Devices = Convert.ToInt32(arr[1]);
                                break;
                            case "expiredate_s":
                                ExpireTimeS = ToDateTime(arr[1]);
                                break;
                            case "expiredate_e":
                                ExpireTimeE = ToDateTime(arr[1]);
                                break;
                            case "api_enabled":
                                EnableAPI = Convert.ToInt32(arr[1]) == 1;
                                break;
                            default:
                                log.Error("non-supported token: " + arr[0]);
                                break;
                        }
                    }
                }

                return Success;
            }
            catch (Exception ex)
            {
                IsModuleLoaded = false;
                errorMessage = ex.Message;
                log.Error("Failed to load COM components. ", ex);
                return Err_COM_Non_Installed;
            }
        }

    }
}
