/*
 * Writes and opens card files through PPWcxfClass. The public static WriteSample opens a file for
 * writing, fills and writes the root info, writes two card records and closes the file. The test
 * shows that opening a foreign or missing file fails.
 */
using System;
using System.IO;
using Sollano.W7S.PPWcxfNetLib;
using Xunit;

namespace Tests.Native
{
    // 012's PPWcxfClass over the native stand-in libPPWcxfRWHelp.so.
    public class WcxfFacadeTests
    {
        /// <summary>
        /// Writes a WCXF file of two cards through the façade: one with a name, phone, address,
        /// front image and the category path "Clients\Taipei", one with a name only.
        /// </summary>
        public static void WriteSample(string path, byte[] image)
        {
            var wcxf = new PPWcxfClass();
            // Every later call takes this handle, so a zero handle stops the write here.
            IntPtr fileH = wcxf.OpenWCXFFile(path, 1);
            Assert.NotEqual(IntPtr.Zero, fileH);
            // Root fields are set on the object before WriteRootInfo, and the card count of 2
            // matches the two WriteOneCard calls below.
            wcxf.m_CardCount = 2;
            wcxf.m_FormatVersion = 105;
            wcxf.m_Generator = "Tests";
            wcxf.m_FileID = "0123456789ABCDEF";
            wcxf.m_FileCreateTime = new PPWcxf_Field_DateType { m_Year = 2024, m_Month = 5, m_Day = 6, m_Hour = 7, m_Minute = 8, m_Second = 9 };
            // Write calls report success as 1.
            Assert.Equal(1, wcxf.WriteRootInfo(fileH));

            // m_FrontImageSize is set from the length of the image array.
            var first = new PPWcxfRecord_V105 { m_UniqueID = "card-1", m_FrontImage = image, m_FrontImageSize = image.Length, m_RecogLang_Front = 2 };
            first.m_Name.Add(new PPWcxf_Field_Name { m_Name_First = "美玲", m_Name_Last = "王" });
            first.m_Phone.m_Phone_Mobile.Add("0912-345-678");
            first.m_Address.m_Work.Add(new PPWcxf_Field_AddressL3 { m_City = "台北市", m_Street = "信義路 1 號", m_CountryCode = "tw", m_Format = 5 });
            // m_GroupV2 is created here before use, while m_Name, m_Phone, m_Address and m_Date
            // are used as the record provides them.
            first.m_GroupV2 = new PPWcxf_Field_GroupV2();
            // The backslash separates category levels: Clients, then Taipei.
            first.m_GroupV2.m_Default.Add("Clients\\Taipei");
            first.m_Date.m_Anniversary.Add(new PPWcxf_Field_DateType { m_Year = 2020, m_Month = 1, m_Day = 2 });
            Assert.Equal(1, wcxf.WriteOneCard(fileH, ref first));

            var second = new PPWcxfRecord_V105 { m_UniqueID = "card-2" };
            second.m_Name.Add(new PPWcxf_Field_Name { m_Name_Full = "John Smith" });
            Assert.Equal(1, wcxf.WriteOneCard(fileH, ref second));
            // The handle is closed once, after both cards are written.
            wcxf.CloseWCXFFile(fileH);
        }

        [Fact]
        public void OpeningAMissingOrForeignFileFails()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not a card file");
                var wcxf = new PPWcxfClass();
                // Text that is not a card file gives IntPtr.Zero, as does a path that doesn't
                // exist.
                Assert.Equal(IntPtr.Zero, wcxf.OpenWCXFFile(path, 0));
                Assert.Equal(IntPtr.Zero, wcxf.OpenWCXFFile(path + ".missing", 0));
            }
            finally
            {
                // The temp file is deleted even if an assert fails.
                File.Delete(path);
            }
        }
    }
}
