namespace WCDatabase.Models
{
    /// <summary>
    /// CopyTo writes this object's values into dest, which must be a compatible object.
    /// </summary>
    public interface IWCCloneEntry
    {
        /// <summary>
        /// 這個方式會當作 . 搞的 Clone
        /// </summary>
        void CopyTo(object dest);
    }

}
