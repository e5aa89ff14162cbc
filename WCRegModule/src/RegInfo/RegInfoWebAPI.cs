using Newtonsoft.Json;
using PPWCCSVRV100COMLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Linq;
using WCRegModule.Misc;

namespace WCRegModule.RegInfo
{
    sealed class RegInfoWebAPI : RegInfoBase
    {
        public long Id { get; set; }

        public Guid Guid { get; set; }

        public string HostUrl { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public bool IsSignContract { get; set; }

        public DateTime? SignedDateTimeUTC { get; set; }

        public bool Enabled { get; set; }

        public string Note { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public DateTime ModifiedTimeUTC { get; set; }

        public HashSet<string> HardwareUniqueSet { get; set; }

        /// <summary>
        /// Web records are treated as loaded and registered as soon as they exist; whether they are
        /// usable is decided by Enabled and the hardware check.
        /// </summary>
        public RegInfoWebAPI()
            : base()
        {
            // Web WC pkg shouldn't be restricted by this variable
            Devices = Int32.MaxValue;

            IsModuleLoaded = true;
            IsRegistered = true;
            HardwareUniqueSet = new HashSet<string>();
        }

        public override string GetVersion()
        {
            return VAR.VERSION.WebAPI;
        }

        /// <summary>
        /// Only Int64.MaxValue means unlimited here, unlike the -1 marker used by the component
        /// source.
        /// </summary>
        protected override bool IsNoLimit(long count)
        {
            return count == Int64.MaxValue;
        }

        public override bool IsValidHardwareInfo()
        {
            // check local hardware ids against the registered ones
            bool check = CompareHardwareInfo();

            return check;
        }

        public override bool IsEnabled()
        {
            return this.Enabled;
        }

        /// <summary>
        /// Adds only non-empty "osid" and "nwid" values; existing entries are kept, so repeated
        /// calls accumulate ids.
        /// </summary>
        public void GenerateHardwareInfo()
        {
            var wcc = new PPWccV100Com();

            var content = wcc.WCC_GH();

            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(content);

            foreach (string key in new string[] { "osid", "nwid" })
            {
                Newtonsoft.Json.Linq.JToken jtoken = info[key];

                if (jtoken != null && !string.IsNullOrEmpty(jtoken.ToString()))
                {
                    HardwareUniqueSet.Add(jtoken.ToString());
                }
            }
        }

        /// <summary>
        /// A match on either id is enough, so changing one of the two still passes; an empty set or
        /// missing ids always fail.
        /// </summary>
        private bool CompareHardwareInfo()
        {
            var wcc = new PPWccV100Com();

            string content = wcc.WCC_GH();

            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(content);

            foreach (string key in new string[] { "osid", "nwid" })
            {
                Newtonsoft.Json.Linq.JToken jtoken = info[key];

                if (jtoken != null
                    && !string.IsNullOrEmpty(jtoken.ToString())
                    && HardwareUniqueSet.Contains(jtoken.ToString()))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
