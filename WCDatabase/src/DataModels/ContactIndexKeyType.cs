/*
 * Numbers six index key schemes, English as 0 through Stroke as 5.
 */
namespace WCDatabase.DataModels
{
    /// <summary>類別索引的類型。
    /// </summary>
    public enum ContactIndexKeyType
    {
        English = 0,
        Japanese = 1,
        Korea = 2,
        Zhuyin = 3,
        Pinyin = 4,
        Stroke = 5
    }
}
