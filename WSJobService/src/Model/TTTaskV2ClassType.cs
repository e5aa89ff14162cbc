/*
 * Kinds written to a queued task's TaskType; zero, Undefined, is the default.
 */
namespace WSJobService.Model
{
    public enum TTTaskV2ClassType
    {
        Undefined = 0,
        ADImport = 1,
        ADImport_WithAccountList = 2
    }
}
