/*
 * Wraps one language-table component to give country names in a chosen language. GetCountryName
 * turns null arguments into empty strings, looks up one code, and returns the builder's text.
 * GetCountryList fetches the supported codes and their names as two separate lists and pairs them
 * by position into CountryMap objects. Either method throws when a component call returns anything
 * other than 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PPLangCSVNet;
using WCAddressUtility.DataModel;

namespace WCAddressUtility
{
	public class CountryUtility
	{
		private PPLangCSVDll mLangCSVDll = new PPLangCSVDll();

		/// <summary>
		/// 將輸入的國別代碼和系統語系轉換為各國語系國別
		/// </summary>
		/// <param name="countryCode">國別代碼</param>
		/// <param name="languageCode">系統語系</param>
		public string GetCountryName(string countryCode, string languageCode)
		{
			int ret = 0;
			StringBuilder sbContryName = new StringBuilder(1024);

			if (countryCode == null)
			{
				countryCode = string.Empty;
			}

			if (languageCode == null)
			{
				languageCode = string.Empty;
			}
			// The builder is created with capacity 1024, but 512 is what is passed as the
			// component's last argument.
			ret = mLangCSVDll.GetLangString(countryCode, languageCode, ref sbContryName, 512);
			if (ret != 1)
			{
				throw new Exception("元件發生錯誤");
			}

			return sbContryName.ToString();
		}

		/// <summary>
		/// 取得系統支援的國別列表
		/// </summary>
		/// <param name="languageCode">系統語系</param>
		public IEnumerable<CountryMap> GetCountryList(string languageCode)
		{
			int ret1 = 0;
			int ret2 = 0;
			List<string> lCountryCode = new List<string>();
			List<string> lCountryName = new List<string>();
			List<CountryMap> lCountryMap = new List<CountryMap>();

			if (languageCode == null)
			{
				languageCode = string.Empty;
			}

			ret1 = mLangCSVDll.GetLanguageIDList(ref lCountryCode);
			ret2 = mLangCSVDll.GetLanguageList(languageCode, ref lCountryName);
			// Both lookups run before either result is checked, so one failure is enough to
			// discard both lists.
			if (ret1 != 1 || ret2 != 1)
			{
				throw new Exception("元件發生錯誤");
			}

			// Pairing by index depends on the two lists having matching lengths, so unequal counts
			// throw. Only the count is checked, not that the orders match: with 3 codes and 3
			// names, entry i joins code i with name i.
			if (lCountryCode.Count != lCountryName.Count)
			{
				throw new Exception("元件發生錯誤");
			}

			for (int i = 0; i < lCountryCode.Count; i++)
			{
				lCountryMap.Add(new CountryMap { CountryCode = lCountryCode[i], CountryName = lCountryName[i] });
			}

			// The list is fully built before it is returned; it is not produced lazily.
			return lCountryMap;
		}
	}
}
