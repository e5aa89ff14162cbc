using WCDatabase.Repository;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// Codes sent to the page script with a failed request; the values are the RetCodes of the same
    /// meaning.
    /// </summary>
    public enum ReturnCodeGeneral
    {
        GE_PERMISSION_DENY = RetCode.ErrorPermissionDeny
    }
}
