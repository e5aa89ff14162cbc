namespace WCDatabase.DataModels
{
    /// <summary>
    /// 類別路徑的類型
    /// </summary>
    public enum WCCategoryPathType
    {
        /// <summary>
        /// Public means the shared category tree, Favorite the personal one.
        /// </summary>
        Public = 0,
        Favorite = 1
    }
}
