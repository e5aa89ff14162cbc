/*
 * Carries the root info of a WCXF file. A new header has FormatVersion 105 and, only when
 * newFileID is true, a FileID from CreateFileID: 8 bytes from a Random seeded with the low 32 bits
 * of the current UTC ticks, written as 16 uppercase hex digits, e.g. byte 10 as 0A.
 */
using System;
using System.Linq;
using System.Text;

namespace TTWCXF_C1.Models
{
    internal class TTWCXFHeader_C1
    {
        public DateTime FileCreatedTime { get; set; }
        public string Generator { get; set; }
        public string FileID { get; set; }
        public int FormatVersion { get; set; }
        public int CardCount { get; set; }

        public TTWCXFHeader_C1(bool newFileID = false)
        {
            FormatVersion = 105;

            if (newFileID) FileID = CreateFileID();
        }

        public static string CreateFileID()
        {
            DateTime now = DateTime.UtcNow;
            int seed = (int)now.Ticks;
            Random r = new Random(seed);

            byte[] source = new byte[8];
            r.NextBytes(source);

            var sb = new StringBuilder();
            foreach (var b in source)
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
