using System;
using System.Threading;

namespace WorldCardCloud.Helpers
{
    /// <summary>
    /// The site is made in four cultures: zh-TW, zh-CN, en-US and ja-JP. Any other culture name
    /// is mapped to the nearest of these, and to en-US when none is near.
    /// </summary>
    public static class CultureHelper
    {
        private const string DefaultCulture = "en-US";

        /// <summary>
        /// "zh-HK" and "zh-Hant" give zh-TW, other Chinese names zh-CN, "ja" ja-JP; null, empty
        /// or anything else gives en-US.
        /// </summary>
        public static string GetImplementedCulture(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return DefaultCulture;

            // Accept-Language entries may carry a quality, e.g. "ja;q=0.8".
            string culture = name.Split(';')[0].Trim().ToLowerInvariant();

            if (culture.StartsWith("zh"))
            {
                if (culture.Contains("tw") || culture.Contains("hk") || culture.Contains("mo") || culture.Contains("hant"))
                    return "zh-TW";
                return "zh-CN";
            }
            if (culture.StartsWith("ja"))
                return "ja-JP";

            return DefaultCulture;
        }

        /// <summary>
        /// The implemented culture of the current thread.
        /// </summary>
        public static string GetCurrentCulture()
        {
            return GetImplementedCulture(Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// System language code of the address library (sysLang), as the shared SDK counts it.
        /// </summary>
        public static int GetSystemLanguageCode()
        {
            return WCUtilSDK.Helpers.CultureHelper.GetSystemLanguageCode();
        }
    }
}
