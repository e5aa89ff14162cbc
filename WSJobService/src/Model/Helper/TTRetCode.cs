/*
 * Named integer return codes, each valued either one or zero.
 */
namespace WSJobService.Model.Helper
{
    public enum TTRetCode
    {
        True = 1,
        False = 0,
        Error_TokenIsExisted = 1,
    }
}
