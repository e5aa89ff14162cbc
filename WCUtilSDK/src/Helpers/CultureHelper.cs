using System.Globalization;

namespace WCUtilSDK.Helpers
{
    public static class CultureHelper
    {
        /// <summary>
        /// The system language as the address library counts it: 0 English, 1 Japanese,
        /// 2 Traditional Chinese, taken from the current UI culture (other languages give 0).
        /// </summary>
        public static int GetSystemLanguageCode()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            switch (culture.TwoLetterISOLanguageName)
            {
                case "ja":
                    return 1;
                case "zh":
                    string name = culture.Name;
                    if (name == "zh-TW" || name == "zh-HK" || name == "zh-MO" || name.StartsWith("zh-Hant"))
                        return 2;
                    return 0;
                default:
                    return 0;
            }
        }
    }
}
