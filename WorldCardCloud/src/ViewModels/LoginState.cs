using WCDatabase.Repository;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// State of a finished sign-in, shown by the main page. It shares ViewBag.LoginState with the
    /// RetCode ints kept in TempData["LOGIN_STATE"], so its values are those RetCodes.
    /// </summary>
    public enum LoginState
    {
        LOGIN_SUCCESS = RetCode.True,
        LOGIN_SUCCESS_BUT_NEED_EMAIL_ON_ADMIN = RetCode.ErrorAccount_AdminNoEmail
    }
}
