using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>WorldCard Enterprise Supernatant permissions.
    /// </summary>
    /// <remarks>
    /// <para>Not controlled by AccountGroup permission assignments.</para>
    /// </remarks>
    public enum AccountPermissionEnum
    {
        /// <summary>No specified supernatant permissions.
        /// </summary>
        None = 0,

        /// <summary>
        /// Set AccountGroup's Permission role
        /// </summary>
        GroupCreator = 1,
        /// <summary>
        /// These are single bits meant to be combined, although the enum has no Flags attribute.
        /// For example, FavoriteEnabled | ExportEnabled is 6, and Administrator is 1024.
        /// </summary>
        FavoriteEnabled = 1 << 1,
        ExportEnabled = 1 << 2,

        /// <summary>WorldCard Enterprise administrator
        /// </summary>
        Administrator = 1 << 10
    }
}
