/*
 * Each member's number equals its month count, so m6 is 6.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum CleanOldCardsBeforeMonths
    {
        m1 = 1,
        m3 = 3,
        m6 = 6,
        m9 = 9,
        m12 = 12
    }
}
