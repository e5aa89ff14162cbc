/*
 * Defines a contact record type that carries every field of PPWcxfRecord_V104 plus a two-list
 * group field, an account identifier, user-defined label/content pairs and name/data tags. It also
 * defines the small holder classes for those additions, each a plain public-field class whose list
 * starts empty. On the record itself the three new object fields start null, unlike most other
 * fields, which start as empty instances. Readers must check them before use, and writers must
 * create them first.
 */
using System.Collections.Generic;

namespace Sollano.W7S.PPWcxfNetLib
{
    /// <summary>
    /// A single tag entry. m_Name and m_Data start null, not empty, because no initializer sets
    /// them.
    /// </summary>
    public class PPWcxf_Field_TagL2
    {
        public string m_Name;
        public string m_Data;
        public PPWcxf_Field_TagL2()
        {
        }
    }

    public class PPWcxf_Field_Tag
    {
        public List<PPWcxf_Field_TagL2> m_Tag = new List<PPWcxf_Field_TagL2>();
        public PPWcxf_Field_Tag()
        {
        }
    }

    /// <summary>
    /// A single user-defined entry. m_Label and m_Content start null, like the tag strings.
    /// </summary>
    public class PPWcxf_Field_UserDefineL2
    {
        public string m_Label;
        public string m_Content;
        public PPWcxf_Field_UserDefineL2()
        {
        }
    }

    public class PPWcxf_Field_UserDefine
    {
        public List<PPWcxf_Field_UserDefineL2> m_UserDefine = new List<PPWcxf_Field_UserDefineL2>();
        public PPWcxf_Field_UserDefine()
        {
        }
    }

    /// <summary>
    /// Keeps group names in two lists, m_Default and m_Defined, both created empty.
    /// </summary>
    public class PPWcxf_Field_GroupV2
    {
        public List<string> m_Default = new List<string>();
        public List<string> m_Defined = new List<string>();
        public PPWcxf_Field_GroupV2()
        {
        }
    }

    public class PPWcxfRecord_V105
    {
        public int m_ImageFlag;
        public int m_RecogLang_Front;
        public int m_RecogLang_Back;
        public int m_FrontImageSize;
        public byte[] m_FrontImage;
        public int m_BackImageSize;
        public byte[] m_BackImage;
        public int m_PhotoSize;
        public byte[] m_Photo;
		public List<string> m_GroupList = new List<string>();
		/// <summary>
		/// Null by default, unlike m_GroupList beside it. A null holder and an empty one are
		/// separate states that any reader must handle.
		/// </summary>
		public PPWcxf_Field_GroupV2 m_GroupV2 = null;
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
        public string m_PPAccountID = "";

        /// <summary>
        /// Create a PPWcxf_Field_UserDefine before adding entries. m_Tag below needs the same.
        /// </summary>
        public PPWcxf_Field_UserDefine m_UserDefine = null;
        public PPWcxf_Field_Tag m_Tag = null;
    }
}
