namespace WCDatabase.Common
{
    // Used in the custom field. Determines the font style and dataTypes.
    public enum WCCustomFieldRecogLangType
    {
        /// <summary>
        /// Picks the font style and data types used for a custom field.
        /// </summary>
        EngAndNum = 0, //拉丁語系(包含數字)
        ChiJapKor = 1, //CJK語系

        // Names the web API (027) uses for the types above.
        Auto = EngAndNum,
        CJK = ChiJapKor
    }
}
