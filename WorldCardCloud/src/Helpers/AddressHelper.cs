/*
 * Fills in a contact address's country, country code and display text using the address utility.
 * MakeAddressInfo asks the utility for an output format ID from street, city, state, zip and the
 * system language. It writes back the country name and code that the utility returns through the
 * StringBuilder arguments, then formats DisplayAddress with that ID. GetAddressFormat runs
 * MakeAddressInfo first, looks the country up again, fills ten placeholder templates and reformats
 * DisplayAddress with the field's own FormatType.
 */
using System.Text;
using WCAddressUtility;
using WorldCardCloud.ViewModels;
using WCUtilSDK.Helpers;

namespace WorldCardCloud.Helpers
{
    public class AddressHelper
    {
        /// <summary>
        /// Shorthand overload that passes an empty lang; the field is changed in place and the same
        /// instance is returned.
        /// </summary>
        public static ContactAddressField MakeAddressInfo(ContactAddressField field)
        {
            if(field == null)
            {
                throw new System.NullReferenceException();
            }
            MakeAddressInfo(field, "");
            return field;
        }

        public static ContactAddressField MakeAddressInfo(ContactAddressField field, string lang)
        {
            if (field == null)
            {
                throw new System.NullReferenceException();
            }

            // full address and full country are set at this method
            AddressUtility addrUtil = new AddressUtility();

            // The utility may rewrite these buffers, so they are seeded from the current values
            // and copied back to the field after the call.
            StringBuilder countryName = new StringBuilder(field.Country);
            StringBuilder countryCode = new StringBuilder(field.CountryCode);
            int language = CultureHelper.GetSystemLanguageCode();

            // 先取出輸出格式代碼
            int exportFormatID = addrUtil.AddressFormatID(
                    field.Street, field.City, field.State, field.Zip,
                    ref countryName,  // out string
                    ref countryCode,                        // out string
                    -1, -1, language);                      // format_id, default_id, language


            // assign 
            field.Country = countryName.ToString();
            field.CountryCode = countryCode.ToString();

            field.DisplayAddress = addrUtil.FullAddress(field.Street, field.City, field.State, field.Zip,
                field.Country, exportFormatID);

            return field;
        }

        public static ContactAddressField GetAddressFormat(ContactAddressField field)
        {
            if (field == null)
            {
                throw new System.NullReferenceException();
            }

            // Runs detection once so Country and CountryCode already hold the utility's values
            // before the lookup below.
            MakeAddressInfo(field); 

            AddressUtility addrUtil = new AddressUtility();

            StringBuilder countryName = new StringBuilder(field.Country);
            StringBuilder countryCode = new StringBuilder(field.CountryCode);
            int language = CultureHelper.GetSystemLanguageCode();
            addrUtil.AddressFormatID(
                    field.Street, field.City, field.State, field.Zip,
                    ref countryName,  // out string
                    ref countryCode,                        // out string
                    -1, -1, language);                      // format_id, default_id, language


            // assign 
            field.Country = countryName.ToString();
            field.CountryCode = countryCode.ToString();

            // Templates for format IDs 1 through 10, built from bracketed placeholders, so
            // AddressFormat[0] is format 1 and AddressFormat[9] is format 10.
            field.AddressFormat = new string[10];
            for(int i=0; i<10; i++)
            {
                field.AddressFormat[i] = addrUtil.FullAddress("[STREET]", "[CITY]", "[STATE]", "[ZIP]",
                "[COUNTRY]", i + 1);
            }

            // Overwrites the DisplayAddress set by MakeAddressInfo; here the field's FormatType
            // picks the layout, not the detected ID.
            field.DisplayAddress = addrUtil.FullAddress(field.Street, field.City, field.State, field.Zip,
                field.Country, field.FormatType);

            return field;
        }
    }
}
