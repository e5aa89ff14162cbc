namespace WCDatabase.Models
{
    /// <summary>與類別有關的事件。
    /// </summary>
    public enum EventCategoryType
    {
        /// <summary>
        /// 名片移動。
        /// </summary>
        MoveOutFromCategory = 0
    }
}
