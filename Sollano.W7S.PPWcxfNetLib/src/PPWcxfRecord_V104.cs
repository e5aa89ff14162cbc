/*
 * Holds one contact record as plain public data with no behavior: image flags and recognition
 * values, raw image bytes, and lists or field objects for names, companies, phones, addresses and
 * personal details. Collection, string and field-object members start as empty instances, so code
 * that fills a record can append without null checks. The three byte arrays start null.
 */
using System.Collections.Generic;

namespace Sollano.W7S.PPWcxfNetLib
{
    /// <summary>
    /// Sorts IML3 entries into three separate lists. Each list is created empty at construction, so
    /// callers can add entries without allocating one first.
    /// </summary>
    public class PPWcxf_Field_IM
    {
        public List<PPWcxf_Field_IML3> m_Work = new List<PPWcxf_Field_IML3>();
        public List<PPWcxf_Field_IML3> m_Home = new List<PPWcxf_Field_IML3>();
        public List<PPWcxf_Field_IML3> m_Other = new List<PPWcxf_Field_IML3>();
        public PPWcxf_Field_IM()
        {
        }
    }

    public class PPWcxfRecord_V104
    {
        public int m_ImageFlag;
        public int m_RecogLang_Front;
        public int m_RecogLang_Back;
        /// <summary>
        /// The size is stored as its own int, and nothing here keeps it equal to the length of
        /// m_FrontImage. The array stays null until it is assigned, and the back image and photo
        /// pairs work the same way.
        /// </summary>
        public int m_FrontImageSize;
        public byte[] m_FrontImage;
        public int m_BackImageSize;
        public byte[] m_BackImage;
        public int m_PhotoSize;
        public byte[] m_Photo;

	public List<string> m_GroupList = new List<string>();
	public string m_UniqueID = "";
        public List<PPWcxf_Field_Name> m_Name = new List<PPWcxf_Field_Name>();
	public List<string> m_NickNameList = new List<string>();
        public List<string> m_PositionList = new List<string>();
        public List<string> m_DepartmentList = new List<string>();
        public List<PPWcxf_Field_Company> m_Company = new List<PPWcxf_Field_Company>();
	public PPWcxf_Field_Phone m_Phone = new PPWcxf_Field_Phone();
	public List<string> m_SkypeList = new List<string>();
	public PPWcxf_Field_Address m_Address = new PPWcxf_Field_Address();
	public PPWcxf_Field_Email m_Email = new PPWcxf_Field_Email();
	public PPWcxf_Field_URL m_URL = new PPWcxf_Field_URL();
	public PPWcxf_Field_IM_104 m_IM = new PPWcxf_Field_IM_104();
	public PPWcxf_Field_Date m_Date = new PPWcxf_Field_Date();
	public List<string> m_OtherList = new List<string>();
	/// <summary>
	/// Single-valued text fields like this one start as empty strings rather than null.
	/// </summary>
	public string m_Note = "";
	public List<string> m_UnifiedBusinessNumberList = new List<string>();
	public PPWcxf_Field_DateType m_Birthday = new PPWcxf_Field_DateType();
	public List<string> m_ChildrenList = new List<string>();
	public List<string> m_SpouseList = new List<string>();
	public string m_BloodType = "";
	public string m_Sex = "";
	public string m_Horoscope = "";
	public string m_Education = "";
	public PPWcxf_Field_DateType m_CreateTime = new PPWcxf_Field_DateType();
	public PPWcxf_Field_DateType m_ModifiedTime = new PPWcxf_Field_DateType();
	public PPWcxf_Field_DateType m_RecognizedTime = new PPWcxf_Field_DateType();
    }

}
