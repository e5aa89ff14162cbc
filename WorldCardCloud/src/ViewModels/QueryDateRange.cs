/*
 * Date range choices; All aliases NoLimit at 0, so both compare equal.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum QueryDateRange
    {
        NoLimit = 0,
        All = NoLimit,
        Today = 1,
        PastWeek = 2,
        PastMonth = 3
    }
}
