namespace WCDatabase.Repository
{
    /// <summary>
    /// 新的类别权限的实体
    /// </summary>
    public class clsPermissionDetail
    {
        /// <summary>
        /// Set when inheritance gave the user no value for this permission.
        /// </summary>
        public bool bNoValue;           //该权限是否经由继承而未赋予用户该权限
        public bool bOnlyFromGroup;     //用户是否通过用户组而获得该权限
    }
}
