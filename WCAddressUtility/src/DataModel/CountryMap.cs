namespace WCAddressUtility.DataModel
{
	/// <summary>
	/// Pairs a country code with its name in the requested language.
	/// </summary>
	public class CountryMap
	{
		/// <summary>
		/// 國別代碼
		/// </summary>
		public string CountryCode { get; set; }

		/// <summary>
		/// 國別名稱
		/// </summary>
		public string CountryName { get; set; }
	}
}
