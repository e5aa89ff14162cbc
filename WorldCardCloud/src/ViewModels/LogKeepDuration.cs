/*
 * Each member's number equals its day count, so d90 is 90.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum LogKeepDuration
    {
        d30 = 30,
        d60 = 60,
        d90 = 90,
        d180 = 180,
        d365 = 365
    }
}
