/*
 * Enumerates import ranges; Undefined is zero, the default for an unset value.
 */
namespace TTWCXF_C1.Core
{
    public enum ImportRangeEnum
    {
        Undefined = 0,
        ReCreate = 1,
        ToCategory = 2,
    }
}
