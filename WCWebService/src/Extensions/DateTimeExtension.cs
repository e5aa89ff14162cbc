/*
 * True when two times differ by strictly less than allowdMinutes, in either direction. With 15, a
 * gap of exactly 15 minutes fails.
 */
using log4net;
using System;
using System.Web;

namespace WCWebService.Extensions
{
    internal static class DateTimeExtension
    {
        public static bool IsValidDateTime(this DateTime server, DateTime client, double allowdMinutes)
        {
            var diff = server - client;
            var diffMins = Math.Abs(diff.TotalMinutes);
            return diffMins < allowdMinutes;
        }
    }
}
