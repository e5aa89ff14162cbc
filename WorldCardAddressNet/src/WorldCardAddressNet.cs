/*
 * Builds a country result, a full address string and a map-query address string from separate
 * street, city, province and postal-code fields by calling three Cdecl Unicode exports of
 * worldcard_address.dll. The public instance class only forwards to the static native wrapper.
 * That wrapper turns each empty field into null and checks that the caller's StringBuilder output
 * buffers are large enough before it calls the import. If a buffer is too small, the wrapper
 * returns -1 without calling native code. Output comes back in StringBuilders the caller
 * allocates, so their Capacity, not their Length, decides whether a call proceeds.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace WorldCardAddressNet
{
    /// <summary>
    /// Stateless facade: each method passes its arguments unchanged to the matching
    /// WorldCardAddress_Native method and returns that method's result.
    /// </summary>
    public class WorldCardAddressNet
    {
        /// <summary>
        /// Returns the native result, or -1 when ctryName's capacity is below 128 or ctryCode's
        /// capacity is below 3; ctryName and ctryCode receive the native output.
        /// </summary>
        public int AddressFormatID
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,

            ref StringBuilder ctryName,	// 256 byte

            int iFormatID,
            ref StringBuilder ctryCode,	// 3 byte

            int bcrLang,		//1 = ja, 2 = tw, 3 = en
            int sysLang			//SCO 0 En, 1 Ja, 2 TW
        )
        {
            return WorldCardAddress_Native.AddressFormatID(
                wStreet, wCity, wProvince, wPostalCode,
                ref ctryName, iFormatID, ref ctryCode, bcrLang, sysLang);
        }

        /// <summary>
        /// Returns 1 once the native call completes, or -1 when wAddress lacks room for the field
        /// lengths plus 16 characters.
        /// </summary>
        public int FullAddress
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string wCtryName,
            int FormatID,

            ref StringBuilder wAddress	// in : at least 16byte
                                        // out : Full Address
        )
        {
            return WorldCardAddress_Native.FullAddress(
                wStreet, wCity, wProvince, wPostalCode, 
                wCtryName, FormatID, ref wAddress);
        }

        /// <summary>
        /// Same contract as FullAddress, but it takes a country code and needs only 8 characters of
        /// room beyond the field lengths.
        /// </summary>
        public int GoogleMapAddress
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string CtryCode,

            ref StringBuilder wAddress		// in : at least 8byte
                                            // out : GoogleMap addr
        )
        {
            return WorldCardAddress_Native.GoogleMapAddress(
                wStreet, wCity, wProvince, wPostalCode,
                CtryCode, ref wAddress);
        }
    }

    /// <summary>
    /// The imports are private, so every native call from outside this class goes through the
    /// capacity checks in the public wrappers below.
    /// </summary>
    static class WorldCardAddress_Native
    {
        /// <summary>
        /// With CharSet.Unicode, strings are passed as UTF-16, and each StringBuilder is marshaled
        /// as a writable buffer sized by its Capacity whose contents are copied back after the
        /// call.
        /// </summary>
        [DllImport("worldcard_address.dll", EntryPoint = "AddressFormatID", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int AddressFormatID_ORG
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,

            StringBuilder ctryName,		// 256 byte

            int iFormatID,
            StringBuilder ctryCode,		// 3 byte

            int bcrLang,	            //1 = ja, 2 = tw, 3 = en
            int sysLang			        //SCO 0 En, 1 Ja, 2 TW
        );

        /// <summary>
        /// Declared void, so the wrapper has no native status to forward.
        /// </summary>
        [DllImport("worldcard_address.dll", EntryPoint = "FullAddress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void FullAddress_ORG
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string CtryName,
            int FormatID,

            StringBuilder wAddress		// in : at least 16byte
                                        // out : Full Address
        );

        [DllImport("worldcard_address.dll", EntryPoint = "GoogleMapAddress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GoogleMapAddress_ORG
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string CtryCode,

            StringBuilder wAddress		// in : at least 8byte
                                        // out : GoogleMap addr
        );


        public static int AddressFormatID
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            ref StringBuilder ctryName,	// 256 byte
            int iFormatID,
            ref StringBuilder ctryCode,	// 3 byte
            int bcrLang,		//1 = ja, 2 = tw, 3 = en
            int sysLang			//SCO 0 En, 1 Ja, 2 TW
        )
        {
            // An empty field reaches native code as null, not as an empty string; a null argument
            // throws NullReferenceException at its Length check before any native call.
            string pwStreet = null;
            string pwCity = null;
            string pwProvince = null;
            string pwPostalCode = null;
            if (wStreet.Length > 0) pwStreet = wStreet;
            if (wCity.Length > 0) pwCity = wCity;
            if (wProvince.Length > 0) pwProvince = wProvince;
            if (wPostalCode.Length > 0) pwPostalCode = wPostalCode;

            // On failure, the first character is set to '\0' when the builder holds text, and
            // Length stays unchanged; ctryCode is not checked or touched if this check fails.
            if (ctryName.Capacity < 128)
            {
                if (ctryName.Length > 0) ctryName[0] = '\0';
                return -1;
            }
            if (ctryCode.Capacity < 3)
            {
                if (ctryCode.Length > 0) ctryCode[0] = '\0';
                return -1;
            }
            return AddressFormatID_ORG(pwStreet, pwCity, pwProvince, pwPostalCode,
                ctryName, iFormatID, ctryCode, bcrLang, sysLang);
        }

        public static int FullAddress
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string wCtryName,
            int FormatID,

            ref StringBuilder wAddress	// in : at least 16byte
                                        // out : Full Address
        )
        {
            string pwStreet = null;
            string pwCity = null;
            string pwProvince = null;
            string pwPostalCode = null;
            string pwCtryName = null;
            // Sums the lengths, in UTF-16 characters, of the non-empty fields only; skipped fields
            // add nothing.
            int total_len = 0;
            if (wStreet.Length > 0)
            {
                pwStreet = wStreet;
                total_len += wStreet.Length;
            }
            if (wCity.Length > 0)
            {
                pwCity = wCity;
                total_len += wCity.Length;
            }
            if (wProvince.Length > 0)
            {
                pwProvince = wProvince;
                total_len += wProvince.Length;
            }
            if (wPostalCode.Length > 0)
            {
                pwPostalCode = wPostalCode;
                total_len += wPostalCode.Length;
            }
            if (wCtryName.Length > 0)
            {
                pwCtryName = wCtryName;
                total_len += wCtryName.Length;
            }

            // For example, street "1 Main St" (9), city "Austin" (6), no province, postal code
            // "78701" (5) and country "USA" (3) total 23, so Capacity must be at least 39.
            if (wAddress.Capacity < total_len +16)
            {
                if (wAddress.Length > 0) wAddress[0] = '\0';
                return -1;
            }

            // The caller's own builder object is passed, so the native text lands in the instance
            // the caller holds.
            FullAddress_ORG(pwStreet, pwCity, pwProvince, pwPostalCode, pwCtryName, FormatID, wAddress);
            return 1;
        }

        public static int GoogleMapAddress
        (
            string wStreet,
            string wCity,
            string wProvince,
            string wPostalCode,
            string CtryCode,

            ref StringBuilder wAddress	// in : at least 8byte
                                        // out : GoogleMap addr
        )
        {
            string pwStreet = null;
            string pwCity = null;
            string pwProvince = null;
            string pwPostalCode = null;
            string pwCtryCode = null;
            int total_len = 0;
            if (wStreet.Length > 0)
            {
                pwStreet = wStreet;
                total_len += wStreet.Length;
            }
            if (wCity.Length > 0)
            {
                pwCity = wCity;
                total_len += wCity.Length;
            }
            if (wProvince.Length > 0)
            {
                pwProvince = wProvince;
                total_len += wProvince.Length;
            }
            if (wPostalCode.Length > 0)
            {
                pwPostalCode = wPostalCode;
                total_len += wPostalCode.Length;
            }
            if (CtryCode.Length > 0)
            {
                pwCtryCode = CtryCode;
                total_len += CtryCode.Length;
            }

            // With fields totaling 20 characters, a Capacity of 27 returns -1 and a Capacity of 28
            // proceeds.
            if (wAddress.Capacity < total_len + 8)
            {
                if (wAddress.Length > 0) wAddress[0] = '\0';
                return -1;
            }

            // Returns 1 whatever the native code writes, because the import returns void.
            GoogleMapAddress_ORG(pwStreet, pwCity, pwProvince, pwPostalCode, pwCtryCode, wAddress);
            return 1;
        }
    }

}
