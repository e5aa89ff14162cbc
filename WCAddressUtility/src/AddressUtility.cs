/*
 * Wraps one instance of an external address component and changes null string arguments to empty
 * strings before each call. AddressFormatID pads the caller's country name and country code
 * builders with NUL characters to fixed capacities of 128 and 3, passes them by reference, and
 * returns the component's integer result unchecked. FullAddress and GoogleMapAddress each pass in
 * a new builder with capacity 512. They throw when the component returns anything other than 1,
 * and otherwise return the builder's text.
 */
using System;
using System.Linq;
using System.Text;
using WorldCardAddressNet;

namespace WCAddressUtility
{
	public class AddressUtility
	{
		/// <summary>
		/// This single component instance is created with the utility and shared by all three
		/// methods.
		/// </summary>
		private WorldCardAddressNet.WorldCardAddressNet mAddressKDll = new WorldCardAddressNet.WorldCardAddressNet();

		/// <summary>
		/// 將輸入的地址文字拆解成縣市資訊
		/// </summary>
		/// <param name="wStreet">街道資訊</param>
		/// <param name="wCity">城市資訊</param>
		/// <param name="wProvince">州省資訊</param>
		/// <param name="wPostalCode">郵遞區號</param>
		/// <param name="ctryName">國家名稱</param>
		/// <param name="ctryCode">國別代號</param>
		public int AddressFormatID(string wStreet, string wCity, string wProvince, string wPostalCode, ref StringBuilder ctryName, ref StringBuilder ctryCode, int iFormatID = -1, int bcrLang = -1, int sysLang = 0)
		{
			if (wStreet == null)
			{
				wStreet = string.Empty;
			}

			if (wCity == null)
			{
				wCity = string.Empty;
			}

			if (wProvince == null)
			{
				wProvince = string.Empty;
			}

			if (wPostalCode == null)
			{
				wPostalCode = string.Empty;
			}

			if (ctryName == null)
			{
				ctryName = new StringBuilder(128);
			}
			else
			{
				// Setting Capacity below the builder's current Length throws
				// ArgumentOutOfRangeException, so an existing name longer than 128 characters
				// fails here.
				ctryName.Capacity = 128;
			}

			if (ctryCode == null)
			{
				ctryCode = new StringBuilder(3);
			}
			else
			{
				// An existing code longer than 3 characters throws here, for the same Capacity
				// rule.
				ctryCode.Capacity = 3;
			}

			// Fills the builder with NULs up to its capacity. For example, "TW" (length 2) gains
			// 126 NULs and becomes length 128, and a 3-character code gets no padding.
			for (int i = ctryName.Length; i < ctryName.Capacity; i++)
				ctryName.Append('\0');

			for (int i = ctryCode.Length; i < ctryCode.Capacity; i++)
				ctryCode.Append('\0');

			// The component takes iFormatID between the name and code builders, an order that
			// differs from this method's own parameters. Its return value goes back without the
			// check used by the other two methods.
			return mAddressKDll.AddressFormatID(wStreet, wCity, wProvince, wPostalCode, ref ctryName, iFormatID, ref ctryCode, bcrLang, sysLang);
		}

		/// <summary>
		/// 將地址資訊組合成國際格式
		/// </summary>
		/// <param name="wStreet">街道資訊</param>
		/// <param name="wCity">城市資訊</param>
		/// <param name="wProvince">州省資訊</param>
		/// <param name="wPostalCode">郵遞區號</param>
		/// <param name="wCtryName">國別資訊</param>
		public string FullAddress(string wStreet, string wCity, string wProvince, string wPostalCode, string wCtryName, int FormatID = -1)
		{
			int ret = 0;
			StringBuilder sbFullAddress = new StringBuilder(512);

			if (wStreet == null)
			{
				wStreet = string.Empty;
			}

			if (wCity == null)
			{
				wCity = string.Empty;
			}

			if (wProvince == null)
			{
				wProvince = string.Empty;
			}

			if (wPostalCode == null)
			{
				wPostalCode = string.Empty;
			}

			if (wCtryName == null)
			{
				wCtryName = string.Empty;
			}
			ret = mAddressKDll.FullAddress(wStreet, wCity, wProvince, wPostalCode, wCtryName, FormatID, ref sbFullAddress);
			// Any result other than 1 becomes a generic exception, and the builder's partial text
			// is dropped.
			if (ret != 1)
			{
				throw new Exception("元件發生錯誤");
			}

			return sbFullAddress.ToString();
		}

		/// <summary>
		/// 將地址資訊組合成 Google Maps 的查詢
		/// </summary>
		/// <param name="wStreet">街道資訊</param>
		/// <param name="wCity">城市資訊</param>
		/// <param name="wProvince">州省資訊</param>
		/// <param name="wPostalCode">郵遞區號</param>
		/// <param name="CtryCode">國別代碼</param>
		public string GoogleMapAddress(string wStreet, string wCity, string wProvince, string wPostalCode, string CtryCode)
		{
			int ret = 0;
			StringBuilder gmAddress = new StringBuilder(512);

			if (wStreet == null)
			{
				wStreet = string.Empty;
			}

			if (wCity == null)
			{
				wCity = string.Empty;
			}

			if (wProvince == null)
			{
				wProvince = string.Empty;
			}

			if (wPostalCode == null)
			{
				wPostalCode = string.Empty;
			}

			if (CtryCode == null)
			{
				CtryCode = string.Empty;
			}

			ret = mAddressKDll.GoogleMapAddress(wStreet, wCity, wProvince, wPostalCode, CtryCode, ref gmAddress);
			if (ret != 1)
			{
				throw new Exception("元件發生錯誤");
			}
			return gmAddress.ToString();
		}
	}
}
