/*
 * Lists the supported languages as integer codes. Apart from Undefined (0) and CHINESE_AUTO (4),
 * every value lies between 1025 and 2074. Chinese has three entries: automatic, simplified (2052)
 * and traditional (1028).
 */
namespace WCDatabase.Common
{
    /// <summary>WCC系統所支援的語系編碼列表。</summary>
    public enum WCCLanguageCode
    {
        /// <summary>
        /// Zero is the default of an unset enum field, so it reads as no language chosen.
        /// </summary>
        Undefined = 0,

        AFRIKAANS = 1078,
        ALBANIAN = 1052,
        ARABIC = 1025,
        ARMENIAN = 1067,
        AZERI = 1068,
        BASQUE = 1069,
        BELARUSIAN = 1059,
        BULGARIAN = 1026,
        CATALAN = 1027,
        CHINESE_AUTO = 4, // not valid for LANGIDFROMLCID
        CHINESE_SC = 2052,
        CHINESE_TC = 1028,
        CROATIAN = 1050,
        CZECH = 1029,
        DANISH = 1030,
        DUTCH = 1043,
        ENGLISH = 1033,
        ESTONIAN = 1061,
        FAEROESE = 1080,
        FARSI = 1065,
        FINNISH = 1035,
        FRENCH = 1036,
        GEORGIAN = 1079,
        GERMAN = 1031,
        GREECE = 1032,
        HEBREW = 1037,
        HINDI = 1081,
        HUNGARIAN = 1038,
        ICELANDIC = 1039,
        INDONESIAN = 1057,
        ITALIAN = 1040,
        JAPANESE = 1041,
        KAZAKH = 1087,
        KONKANI = 1111,
        KOREAN = 1042,
        LATVIAN = 1062,
        LITHUANIAN = 1063,
        MACEDONIAN = 1071,
        MALAY = 1086,
        MARATHI = 1102,
        NORWEGIAN = 1044,
        POLISH = 1045,
        /// <summary>
        /// Portuguese has two separate codes, 2070 and 1046 for the Brazilian variant, so they
        /// never compare equal.
        /// </summary>
        PORTUGUESE = 2070,
        PORTUGUESE_BZ = 1046,
        ROMANIAN = 1048,
        RUSSIAN = 1049,
        SANSKRIT = 1103,
        SERBIAN = 2074,
        SLOVAK = 1051,
        SLOVENIAN = 1060,
        SPANISH = 1034,
        SWAHILI = 1089,
        SWEDISH = 1053,
        TAMIL = 1097,
        TATAR = 1092,
        THAI = 1054,
        TURKISH = 1055,
        UKRAINIAN = 1058,
        URDU = 1056,
        UZBEK = 1091,
        VIETNAMESE = 1066
    }
}
