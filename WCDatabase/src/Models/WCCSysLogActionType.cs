using System.Linq;

namespace WCDatabase.Models
{
    /// <summary>系統Log檔的行為記錄。
    /// </summary>
    public enum WCCSysLogActionType
    {
        /// <summary>
        /// Values are grouped by hundreds per area, for example contact actions 100 to 199 and
        /// category actions from 200.
        /// </summary>
        Undefined = 0, //special case. Usefull when data from client side is not correct.

        //Special cases, the live thing "ALL" and "none"
        Normal = 1, //Three special values.
        None = 2,
        All = 3,

        /* Contact, from 100 to 199*/
        CreateCard = 100,
        DeleteCard = 101,
        UpdateCard = 102,
        MoveCard = 103,
        RestoreCard = 104,
        CompleteDeleteCard = 105,

        /* Category, start from 200*/
        CreateCategory = 200,
        DeleteCategory = 201,
        UpdateCategory = 202,
        MoveCategory = 203,
        AddCategory = 204, // a contact put into a folder

        /* Account, start from 300 */
        CreateAccount = 300,
        DeleteAccount = 301,
        UpdateAccount = 302,
        CreateAccountGroup = 303,
        DeleteAccountGroup = 304,
        UpdateAccountGroup = 305,
        AddAccountIntoGroup = 306,
        RemoveAccountFromGroup = 307,

        /* Permission, start from 400. */
        SetAccountPermission = 400,
        SetGroupPermission = 401,
        RemoveAccountPermission = 402,
        RemoveGroupPermission = 403,
        InheritPermission = 404,
        RemoveAllPermissionOfCategory = 405,

        /* Sync, start from 500. */
        Login = 500,
        Logout = 501,
    }
}
