/*
 * Keeps shared string length limits in one place as consts; ContactTextField and DbInfoKey equal
 * Normal (256) but have their own names so each can change alone.
 */
using System;

namespace WCDatabase.Models
{
    /// <summary>WorldCard系統內會使用到的字串長度。
    /// </summary>
    internal static class WCStringLength
    {
        public const int SHA1 = 48;
        public const int Normal = 256;
        public const int Large = 4096;
        public const int ContactTextField = 256;
        public const int Index = 20;
        public const int DbInfoKey = 256;
        public const int DbInfoValue = 1024;
        public const int SystemLogDescription = 1024;
    }
}
