/*
 * Enumerates regional address layouts as fixed integers; None (0) marks no format chosen.
 */
namespace WCDatabase.Common
{
    public enum WCCAddressFormatType
    {
        None = 0,

        ChinaHongKong = 1,

        English = 2,

        Europe = 3,

        Japan = 4,

        TaiwanKorea = 5,

        Singapore = 6,

        India = 7,

        Canada = 8,

        Russia = 9,

        Hungary = 10,
    }
}
