using System;
using System.Security.Cryptography;

namespace WCUtilSDK.Helpers
{
    /// <summary>
    /// Time-ordered Guids: ten random bytes followed by six bytes of the UTC time, the bytes SQL
    /// Server compares first when it sorts uniqueidentifier values, so new rows append to indexes.
    /// </summary>
    public static class SequentialGuid
    {
        private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        public static Guid NewGuid()
        {
            byte[] bytes = new byte[16];
            lock (_rng)
            {
                _rng.GetBytes(bytes);
            }

            // Ticks / 10000 counts milliseconds; its six low bytes go big-endian into bytes 10..15.
            long time = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            byte[] timeBytes = BitConverter.GetBytes(time);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(timeBytes);
            }
            Buffer.BlockCopy(timeBytes, 2, bytes, 10, 6);

            return new Guid(bytes);
        }
    }
}
