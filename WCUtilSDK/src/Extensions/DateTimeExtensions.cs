using System;

namespace WCUtilSDK.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>The first moment of the day (00:00:00), Kind kept.</summary>
        public static DateTime DayMin(this DateTime dt)
        {
            return dt.Date;
        }

        /// <summary>The last moment of the day (23:59:59.9999999), Kind kept.</summary>
        public static DateTime DayMax(this DateTime dt)
        {
            return dt.Date.AddDays(1).AddTicks(-1);
        }
    }
}
