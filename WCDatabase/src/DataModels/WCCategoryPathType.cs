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
        Favorite = 1,

        // Other names of the same two paths.
        Normal = Public,
        PUBLIC_PATH = Public,
        Path_Relative = Public,
        Contact = Public,
        READ_PATH = Favorite,
        PathRelative = Favorite,
    }
}
