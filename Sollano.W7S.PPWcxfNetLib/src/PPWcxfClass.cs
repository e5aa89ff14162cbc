/*
 * Reads and writes card files through the native functions aliased as N. To read, call
 * OpenWCXFFile with mode 0, which also loads the header fields. Then call GetOneCard until it
 * returns anything other than 1, and close the handle with CloseWCXFFile. To write, open with
 * another mode, set the header fields, call WriteRootInfo once, then WriteOneCard for each card,
 * then close. The static label tables drive both directions, so reading and writing use the same
 * type keys and the same part order. Native text is read through StringBuilder buffers, and images
 * pass through unmanaged blocks that are allocated and freed within each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using N = Sollano.W7S.PPWcxfNetLib.PPWcxfNativeDll;

namespace Sollano.W7S.PPWcxfNetLib
{
    /// <summary>
    /// Managed face of PPWcxfRWHelp.dll. OpenWCXFFile opens a file for reading (mode 0), which fills
    /// the header fields below, or for writing (mode 1), where the header fields are set before
    /// WriteRootInfo. Cards are read with GetOneCard and written with WriteOneCard as
    /// PPWcxfRecord_V105.
    /// </summary>
    public class PPWcxfClass
    {
        /// <summary>
        /// Header fields of the file: filled by OpenWCXFFile when reading, read by WriteRootInfo
        /// when writing.
        /// </summary>
        public PPWcxf_Field_DateType m_FileCreateTime = new PPWcxf_Field_DateType();
        public string m_Generator = "";
        public int m_CardCount;
        public string m_FileID = "";
        public int m_FormatVersion;

        /// <summary>
        /// Only this mode loads the header. Any other mode value opens the file without touching
        /// the header fields.
        /// </summary>
        private const uint ModeRead = 0;
        /// <summary>
        /// Default buffer capacity for ReadString. The note is the one field read with a buffer
        /// sized from its own length instead.
        /// </summary>
        private const int BufSize = 4096;

        // Field types of a card and the types of the parts inside its objects.
        private static readonly string[] NameTypes = { "Full", "First", "Middle", "Last", "PhoneticFull", "PhoneticFirst", "PhoneticMiddle", "PhoneticLast", "Prefix", "Suffix" };
        private static readonly string[] AddressTypes = { "City", "Street", "State", "Country", "CountryCode", "ZIP", "GPS", "Format" };

        /// <summary>
        /// Each key is the type name passed to the native calls; each value selects the matching
        /// list on the record. Reading appends into these lists and writing walks them, so adding a
        /// type takes one new entry here.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_Phone, List<string>>> PhoneTypes = new Dictionary<string, Func<PPWcxf_Field_Phone, List<string>>>
        {
            { "Work", p => p.m_Phone_Work },
            { "Home", p => p.m_Phone_Home },
            { "Other", p => p.m_Phone_Other },
            { "WorkFax", p => p.m_Phone_WorkFax },
            { "HomeFax", p => p.m_Phone_HomeFax },
            { "OtherFax", p => p.m_Phone_OtherFax },
            { "GoogleVoice", p => p.m_Phone_GoogleVoice },
            { "iPhone", p => p.m_Phone_iPhone },
            { "Main", p => p.m_Phone_Main },
            { "Mobile", p => p.m_Phone_Mobile },
            { "Pager", p => p.m_Phone_Pager },
            { "Primary", p => p.m_Phone_Primary },
        };

        /// <summary>
        /// Same pattern as PhoneTypes for email types.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_Email, List<string>>> EmailTypes = new Dictionary<string, Func<PPWcxf_Field_Email, List<string>>>
        {
            { "Work", e => e.m_Work },
            { "Home", e => e.m_Home },
            { "Other", e => e.m_Other },
        };

        /// <summary>
        /// Same pattern for URL types.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_URL, List<string>>> URLTypes = new Dictionary<string, Func<PPWcxf_Field_URL, List<string>>>
        {
            { "Work", u => u.m_Work },
            { "Home", u => u.m_Home },
            { "Other", u => u.m_Other },
            { "Facebook", u => u.m_Facebook },
            { "Blog", u => u.m_Blog },
            { "HomePage", u => u.m_HomePage },
            { "LinkedIn", u => u.m_LinkedIn },
            { "Plurk", u => u.m_Plurk },
            { "Profile", u => u.m_Profile },
            { "Twitter", u => u.m_Twitter },
        };

        /// <summary>
        /// Address labels map to lists of structured addresses, one PPWcxf_Field_AddressL3 per
        /// address, instead of lists of text.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_Address, List<PPWcxf_Field_AddressL3>>> AddressLabels = new Dictionary<string, Func<PPWcxf_Field_Address, List<PPWcxf_Field_AddressL3>>>
        {
            { "Work", a => a.m_Work },
            { "Home", a => a.m_Home },
            { "Other", a => a.m_Other },
        };

        /// <summary>
        /// Each IM label maps to one PPWcxf_Field_IML3, which IMServices then splits into one text
        /// list per service.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_IM_104, PPWcxf_Field_IML3>> IMLabels = new Dictionary<string, Func<PPWcxf_Field_IM_104, PPWcxf_Field_IML3>>
        {
            { "Work", m => m.m_Work },
            { "Home", m => m.m_Home },
            { "Other", m => m.m_Other },
        };

        private static readonly Dictionary<string, Func<PPWcxf_Field_IML3, List<string>>> IMServices = new Dictionary<string, Func<PPWcxf_Field_IML3, List<string>>>
        {
            { "AIM", m => m.m_AIM },
            { "YahooMessenger", m => m.m_YahooMessenger },
            { "MSN", m => m.m_MSN },
            { "ICQ", m => m.m_ICQ },
            { "Jabber", m => m.m_Jabber },
            { "QQ", m => m.m_QQ },
            { "GoogleTalk", m => m.m_GoogleTalk },
        };

        /// <summary>
        /// Date labels map to lists of dates, each read and written as six numeric parts.
        /// </summary>
        private static readonly Dictionary<string, Func<PPWcxf_Field_Date, List<PPWcxf_Field_DateType>>> DateLabels = new Dictionary<string, Func<PPWcxf_Field_Date, List<PPWcxf_Field_DateType>>>
        {
            { "Anniversary", d => d.m_Anniversary },
            { "Other", d => d.m_Other },
        };

        /// <summary>
        /// Returns the file handle, or IntPtr.Zero when the file can't be opened. Opening for
        /// reading fills m_CardCount, m_FormatVersion, m_Generator, m_FileID and m_FileCreateTime.
        /// </summary>
        public IntPtr OpenWCXFFile(string fileName, uint mode)
        {
            // A zero handle means the file was not opened, and it is returned as is.
            IntPtr fileH = N.OpenWCXFFile(fileName, mode);
            // The header is queried only for an open handle in read mode, so a failed open leaves
            // the previous header values in place.
            if (fileH != IntPtr.Zero && mode == ModeRead)
            {
                m_CardCount = N.GetGlobal_kWCXF_R_CardCount(fileH);
                m_FormatVersion = N.GetGlobal_kWCXF_R_FormatVersion(fileH);
                // A failed read gives "" rather than null, so header text is never null after a
                // successful read-mode open.
                m_Generator = ReadString((sb, n) => N.GetGlobal_kWCXF_R_Generator(fileH, sb, n)) ?? "";
                m_FileID = ReadString((sb, n) => N.GetGlobal_kWCXF_R_FileID(fileH, sb, n)) ?? "";
                // The create time is a native date object, read part by part with indexes 0 to 5
                // through ReadDate.
                IntPtr timeObj = N.GetGlobal_kWCXF_R_FileCreateTimeObject(fileH);
                m_FileCreateTime = ReadDate(i => N.Get_PPDate_Data(timeObj, i));
            }
            return fileH;
        }

        public int CloseWCXFFile(IntPtr fileH)
        {
            return N.CloseWCXFFile(fileH);
        }

        /// <summary>
        /// Writes the header fields; call once, before the first card.
        /// </summary>
        public int WriteRootInfo(IntPtr fileH)
        {
            // Null header texts are written as "", and a null create time as a freshly made date
            // object, so the native setters never receive null.
            N.SetGlobal_kWCXF_R_CardCount(fileH, m_CardCount);
            N.SetGlobal_kWCXF_R_FormatVersion(fileH, m_FormatVersion);
            N.SetGlobal_kWCXF_R_Generator(fileH, m_Generator ?? "");
            N.SetGlobal_kWCXF_R_FileID(fileH, m_FileID ?? "");
            var t = m_FileCreateTime ?? new PPWcxf_Field_DateType();
            N.SetGlobal_kWCXF_R_FileCreateTime(fileH, t.m_Year, t.m_Month, t.m_Day, t.m_Hour, t.m_Minute, t.m_Second);
            // The header values must all be set before this call commits the root info.
            return N.PPWcxf_WriteRootInfo(fileH);
        }

        /// <summary>
        /// Reads the next card into rec. Returns 1 when a card was read; anything else means no
        /// more cards, and rec is left as it was.
        /// </summary>
        public int GetOneCard(IntPtr fileH, ref PPWcxfRecord_V105 rec)
        {
            // Moves the native reader to the next card. A non-1 result is returned before rec is
            // touched, which is how callers detect the end.
            int ret = N.GetOneCardData(fileH);
            if (ret != 1) return ret;
            // rec may be passed as null. An existing record is filled in place, and its lists are
            // appended to rather than cleared, so a reused record keeps the previous card's
            // entries ahead of the new ones.
            if (rec == null) rec = new PPWcxfRecord_V105();

            // Each image size is read first and then used to size the block its bytes are copied
            // into. A size of 0 or less leaves the image null.
            rec.m_ImageFlag = N.GetImageFlag(fileH);
            rec.m_RecogLang_Front = N.Get_SF_RecogLang(fileH, 0);
            rec.m_RecogLang_Back = N.Get_SF_RecogLang(fileH, 1);
            rec.m_FrontImageSize = N.GetFrontImageSize(fileH);
            rec.m_FrontImage = ReadImage(rec.m_FrontImageSize, mem => N.GetFrontImage(fileH, mem));
            rec.m_BackImageSize = N.GetBackImageSize(fileH);
            rec.m_BackImage = ReadImage(rec.m_BackImageSize, mem => N.GetBackImage(fileH, mem));
            rec.m_PhotoSize = N.GetPhotoImageSize(fileH);
            rec.m_Photo = ReadImage(rec.m_PhotoSize, mem => N.GetPhotoImage(fileH, mem));

            rec.m_UniqueID = ReadString((sb, n) => N.Get_SF_UniqueID(fileH, sb, n)) ?? "";
            // Each simple text field is a run of objects, one per entry. A failed read becomes "",
            // so the list length still matches the object count.
            rec.m_GroupList.AddRange(ReadTexts(fileH, "Group"));
            rec.m_NickNameList.AddRange(ReadTexts(fileH, "NickName"));
            rec.m_PositionList.AddRange(ReadTexts(fileH, "Position"));
            rec.m_DepartmentList.AddRange(ReadTexts(fileH, "Department"));
            rec.m_SkypeList.AddRange(ReadTexts(fileH, "Skype"));
            rec.m_OtherList.AddRange(ReadTexts(fileH, "Other"));
            rec.m_UnifiedBusinessNumberList.AddRange(ReadTexts(fileH, "UnifiedBusinessNumber"));
            rec.m_ChildrenList.AddRange(ReadTexts(fileH, "Children"));
            rec.m_SpouseList.AddRange(ReadTexts(fileH, "Spouse"));
            // A card can list several account ids, but only the last one read is kept.
            foreach (var id in ReadTexts(fileH, "PPAccountID")) rec.m_PPAccountID = id;

            // The group object is created on first use. Several GroupV2 objects on a card merge
            // into one record object.
            foreach (IntPtr o in Objects(fileH, "GroupV2"))
            {
                if (rec.m_GroupV2 == null) rec.m_GroupV2 = new PPWcxf_Field_GroupV2();
                rec.m_GroupV2.m_Default.AddRange(ReadTextList(N.GetGroupV2_L2_Object(o, "Default")));
                rec.m_GroupV2.m_Defined.AddRange(ReadTextList(N.GetGroupV2_L2_Object(o, "Defined")));
            }

            // The getter runs inside ReadString before i advances, so each call sees its own
            // index. Failed reads stay null here, unlike the text fields above.
            foreach (IntPtr o in Objects(fileH, "Name"))
            {
                var v = new string[NameTypes.Length];
                for (int i = 0; i < v.Length; i++) v[i] = ReadString((sb, n) => N.GetNameDetailField(o, NameTypes[i], sb, n));
                rec.m_Name.Add(new PPWcxf_Field_Name
                {
                    m_Name_Full = v[0], m_Name_First = v[1], m_Name_Middle = v[2], m_Name_Last = v[3],
                    m_Name_PhoneticFull = v[4], m_Name_PhoneticFirst = v[5], m_Name_PhoneticMiddle = v[6], m_Name_PhoneticLast = v[7],
                    m_Name_Prefix = v[8], m_Name_Suffix = v[9]
                });
            }

            // Only the company name and its phonetic form are read; failed reads stay null.
            foreach (IntPtr o in Objects(fileH, "Company"))
            {
                rec.m_Company.Add(new PPWcxf_Field_Company
                {
                    m_Company_Name = ReadString((sb, n) => N.GetCompanyDetailField(o, "Name", sb, n)),
                    m_Company_Phonetic = ReadString((sb, n) => N.GetCompanyDetailField(o, "Phonetic", sb, n))
                });
            }

            // Phone objects are probed per type with a count before their list object is fetched.
            // Entries from every Phone object on the card are appended to the same per-type lists.
            foreach (IntPtr o in Objects(fileH, "Phone"))
                foreach (var t in PhoneTypes)
                    if (N.GetPhoneDetailField_Count(o, t.Key) > 0)
                        t.Value(rec.m_Phone).AddRange(ReadTextList(N.GetPhoneDetailField_Object(o, t.Key)));

            // No count probe here: ReadTextList treats a zero list pointer as empty.
            foreach (IntPtr o in Objects(fileH, "Email"))
                foreach (var t in EmailTypes)
                    t.Value(rec.m_Email).AddRange(ReadTextList(N.GetEmailL2_Object(o, t.Key)));

            foreach (IntPtr o in Objects(fileH, "URL"))
                foreach (var t in URLTypes)
                    t.Value(rec.m_URL).AddRange(ReadTextList(N.GetURLL2_Object(o, t.Key)));

            // Each label yields a list object of structured addresses; a zero pointer counts as
            // none.
            foreach (IntPtr o in Objects(fileH, "Address"))
            {
                foreach (var t in AddressLabels)
                {
                    IntPtr dq = N.GetAddressL2_Object(o, t.Key);
                    int count = dq == IntPtr.Zero ? 0 : N.GetAddressL3_AdrsL3PtrDQ_Count(dq);
                    for (int k = 0; k < count; k++)
                    {
                        IntPtr l3 = N.GetAddressL3_AdrsL3PtrDQ_Object(dq, k);
                        var v = new string[AddressTypes.Length];
                        for (int i = 0; i < v.Length; i++) v[i] = ReadString((sb, n) => N.GetAddressL3_AdrsL3_Field(l3, AddressTypes[i], sb, n));
                        int format;
                        // TryParse sets format to 0 when the text is null or not a number. "2"
                        // gives 2, while "x" or a failed read gives 0.
                        int.TryParse(v[7], out format);
                        t.Value(rec.m_Address).Add(new PPWcxf_Field_AddressL3
                        {
                            m_City = v[0], m_Street = v[1], m_State = v[2], m_Country = v[3], m_CountryCode = v[4], m_ZIP = v[5], m_GPS = v[6],
                            m_Format = format
                        });
                    }
                }
            }

            // Every structured entry under one label appends its service lists into that label's
            // single IML3, so several entries merge.
            foreach (IntPtr o in Objects(fileH, "IM"))
            {
                foreach (var t in IMLabels)
                {
                    IntPtr dq = N.GetIML2_Object(o, t.Key);
                    int count = dq == IntPtr.Zero ? 0 : N.GetIML3_IML3PtrDQ_Count(dq);
                    for (int k = 0; k < count; k++)
                    {
                        IntPtr l3 = N.GetIML3_IML3PtrDQ_Object(dq, k);
                        foreach (var s in IMServices)
                            s.Value(t.Value(rec.m_IM)).AddRange(ReadTextList(N.GetIML3_IML3PtrDQ_Object_Field(l3, s.Key)));
                    }
                }
            }

            // Each date under a label is read part by part from its own native date object.
            foreach (IntPtr o in Objects(fileH, "Date"))
            {
                foreach (var t in DateLabels)
                {
                    IntPtr dq = N.GetDateL2_Object(o, t.Key);
                    int count = dq == IntPtr.Zero ? 0 : N.GetPPDatePtrDQ_Count(dq);
                    for (int k = 0; k < count; k++)
                    {
                        IntPtr pd = N.GetPPDatePtrDQ_PPDate_Idx(dq, k);
                        t.Value(rec.m_Date).Add(ReadDate(i => N.Get_PPDate_Data(pd, i)));
                    }
                }
            }

            // The note is not limited to BufSize: a reported length of 10000 gives a buffer of
            // 10001, one more than the length to leave room for the terminating character.
            int noteLength = N.Get_SF_Note_Length(fileH);
            rec.m_Note = ReadString((sb, n) => N.Get_SF_Note(fileH, sb, n), noteLength + 1) ?? "";
            rec.m_BloodType = ReadString((sb, n) => N.Get_SF_BloodType(fileH, sb, n)) ?? "";
            rec.m_Sex = ReadString((sb, n) => N.Get_SF_Sex(fileH, sb, n)) ?? "";
            rec.m_Horoscope = ReadString((sb, n) => N.Get_SF_Horoscope(fileH, sb, n)) ?? "";
            rec.m_Education = ReadString((sb, n) => N.Get_SF_Education(fileH, sb, n)) ?? "";
            // These four dates are read without any presence check, so each becomes a date object
            // with whatever parts the native getters return.
            rec.m_Birthday = ReadDate(i => N.Get_SF_Birthday(fileH, i));
            rec.m_CreateTime = ReadDate(i => N.Get_SF_CreateTime(fileH, i));
            rec.m_ModifiedTime = ReadDate(i => N.Get_SF_ModifiedTime(fileH, i));
            rec.m_RecognizedTime = ReadDate(i => N.Get_SF_RecognizedTime(fileH, i));

            // The user-defined container is created on first use. The entry count is queried again
            // on each loop pass.
            foreach (IntPtr o in Objects(fileH, "UserDefine"))
            {
                if (rec.m_UserDefine == null) rec.m_UserDefine = new PPWcxf_Field_UserDefine();
                for (int k = 0; k < N.GetUserDefine_L2_Count(o); k++)
                {
                    IntPtr l2 = N.GetUserDefine_L2_Object(o, k);
                    rec.m_UserDefine.m_UserDefine.Add(new PPWcxf_Field_UserDefineL2
                    {
                        m_Label = ReadString((sb, n) => N.GetUserDefine_L2_Field(l2, "Label", sb, n)),
                        m_Content = ReadString((sb, n) => N.GetUserDefine_L2_Field(l2, "Content", sb, n))
                    });
                }
            }

            // Tags follow the same pattern as user-defined entries, reading a name and data text
            // per entry.
            foreach (IntPtr o in Objects(fileH, "Tag"))
            {
                if (rec.m_Tag == null) rec.m_Tag = new PPWcxf_Field_Tag();
                for (int k = 0; k < N.GetTag_L2_Count(o); k++)
                {
                    IntPtr l2 = N.GetTag_L2_Object(o, k);
                    rec.m_Tag.m_Tag.Add(new PPWcxf_Field_TagL2
                    {
                        m_Name = ReadString((sb, n) => N.GetTag_L2_Field(l2, "Name", sb, n)),
                        m_Data = ReadString((sb, n) => N.GetTag_L2_Field(l2, "Data", sb, n))
                    });
                }
            }

            // 1 tells the caller a card was read, matching the native success code checked above.
            return 1;
        }

        /// <summary>
        /// Writes one card after the root info. Returns 1 when it was written.
        /// </summary>
        public int WriteOneCard(IntPtr fileH, ref PPWcxfRecord_V105 rec)
        {
            // A native record is built up and handed to the writer. The finally block frees it
            // even when a setter throws or the write fails.
            IntPtr r = N.PPWcxf_AllocWCXFRecord();
            try
            {
                // Text values are set only when not null, so a null field is left at the record's
                // native default instead of being passed to the library.
                if (rec.m_UniqueID != null) N.PPWcxfRec_Set_UniqueID(r, rec.m_UniqueID);
                // Index 0 is the front and 1 the back, the same indexes GetOneCard uses to read
                // them.
                N.PPWcxfRec_Set_RecogLang(r, 0, rec.m_RecogLang_Front);
                N.PPWcxfRec_Set_RecogLang(r, 1, rec.m_RecogLang_Back);
                // Each image is copied out bounded by its stored size; a null image is skipped.
                WriteImage(rec.m_FrontImage, rec.m_FrontImageSize, (mem, n) => N.PPWcxfRec_Set_FrontImage(r, mem, n));
                WriteImage(rec.m_BackImage, rec.m_BackImageSize, (mem, n) => N.PPWcxfRec_Set_BackImage(r, mem, n));
                WriteImage(rec.m_Photo, rec.m_PhotoSize, (mem, n) => N.PPWcxfRec_Set_PhotoImage(r, mem, n));

                // WriteTexts skips a null list and null items; the add results are not checked.
                WriteTexts(rec.m_GroupList, s => N.PPWcxfRec_Add_Group(r, s));
                WriteTexts(rec.m_NickNameList, s => N.PPWcxfRec_Add_NickName(r, s));
                WriteTexts(rec.m_PositionList, s => N.PPWcxfRec_Add_Position(r, s));
                WriteTexts(rec.m_DepartmentList, s => N.PPWcxfRec_Add_Department(r, s));
                WriteTexts(rec.m_SkypeList, s => N.PPWcxfRec_Add_Skype(r, s));
                WriteTexts(rec.m_OtherList, s => N.PPWcxfRec_Add_Other(r, s));
                WriteTexts(rec.m_UnifiedBusinessNumberList, s => N.PPWcxfRec_Add_UnifiedBusinessNumber(r, s));
                WriteTexts(rec.m_ChildrenList, s => N.PPWcxfRec_Add_Children(r, s));
                WriteTexts(rec.m_SpouseList, s => N.PPWcxfRec_Add_Spouse(r, s));
                // An empty or null account id is not written. Reading keeps only one id, so at
                // most one is written.
                if (!string.IsNullOrEmpty(rec.m_PPAccountID)) N.PPWcxfRec_Add_PPAccountID(r, rec.m_PPAccountID);

                // All group texts go into one object, created, filled and then attached, matching
                // how reading merges them.
                if (rec.m_GroupV2 != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_GroupV2();
                    WriteTexts(rec.m_GroupV2.m_Default, s => N.PPWcxfRec_SetObjData_GroupV2(r, o, "Default", s));
                    WriteTexts(rec.m_GroupV2.m_Defined, s => N.PPWcxfRec_SetObjData_GroupV2(r, o, "Defined", s));
                    N.PPWcxfRec_AddObjData_GroupV2(r, o);
                }

                // A null list is treated as empty. Name parts are written in NameTypes order, and
                // null parts are skipped.
                foreach (var name in rec.m_Name ?? new List<PPWcxf_Field_Name>())
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Name();
                    string[] v =
                    {
                        name.m_Name_Full, name.m_Name_First, name.m_Name_Middle, name.m_Name_Last,
                        name.m_Name_PhoneticFull, name.m_Name_PhoneticFirst, name.m_Name_PhoneticMiddle, name.m_Name_PhoneticLast,
                        name.m_Name_Prefix, name.m_Name_Suffix
                    };
                    for (int i = 0; i < v.Length; i++)
                        if (v[i] != null) N.PPWcxfRec_SetObj_NameValue(o, NameTypes[i], v[i]);
                    N.PPWcxfRec_Add_Name(r, o);
                }

                foreach (var company in rec.m_Company ?? new List<PPWcxf_Field_Company>())
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Company();
                    if (company.m_Company_Name != null) N.PPWcxfRec_SetObj_CompanyValue(o, "Name", company.m_Company_Name);
                    if (company.m_Company_Phonetic != null) N.PPWcxfRec_SetObj_CompanyValue(o, "Phonetic", company.m_Company_Phonetic);
                    N.PPWcxfRec_Add_Company(r, o);
                }

                // All phone types share one object, so a card read with several Phone objects is
                // written back with one.
                if (rec.m_Phone != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Phone();
                    foreach (var t in PhoneTypes) WriteTexts(t.Value(rec.m_Phone), s => N.PPWcxfRec_AddObjData_Phone(r, o, t.Key, s));
                    N.PPWcxfRec_Add_Phone(r, o);
                }

                if (rec.m_Email != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Email();
                    foreach (var t in EmailTypes) WriteTexts(t.Value(rec.m_Email), s => N.PPWcxfRec_AddObjData_Email(r, o, t.Key, s));
                    N.PPWcxfRec_Add_Email(r, o);
                }

                if (rec.m_URL != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_URL();
                    foreach (var t in URLTypes) WriteTexts(t.Value(rec.m_URL), s => N.PPWcxfRec_AddObjData_URL(r, o, t.Key, s));
                    N.PPWcxfRec_Add_URL(r, o);
                }

                // Format is an int, so its text is never null and is always written, e.g. "0".
                // Reading parses it back.
                if (rec.m_Address != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Address();
                    foreach (var t in AddressLabels)
                    {
                        foreach (var a in t.Value(rec.m_Address) ?? new List<PPWcxf_Field_AddressL3>())
                        {
                            IntPtr l3 = N.PPWcxfRec_CreateObj_AddressL3();
                            string[] v = { a.m_City, a.m_Street, a.m_State, a.m_Country, a.m_CountryCode, a.m_ZIP, a.m_GPS, a.m_Format.ToString() };
                            for (int i = 0; i < v.Length; i++)
                                if (v[i] != null) N.PPWcxfRec_SetObjData_AddressL3(l3, AddressTypes[i], v[i]);
                            N.PPWcxfRec_AddObjData_Address(r, o, l3, t.Key);
                        }
                    }
                    N.PPWcxfRec_Add_Address(r, o);
                }

                // A null label entry is skipped. Each remaining label gets exactly one structured
                // entry holding all its service lists.
                if (rec.m_IM != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_IM();
                    foreach (var t in IMLabels)
                    {
                        var im = t.Value(rec.m_IM);
                        if (im == null) continue;
                        IntPtr l3 = N.PPWcxfRec_CreateObj_IML3();
                        foreach (var s in IMServices) WriteTexts(s.Value(im), v => N.PPWcxfRec_AddObjData_IML3(r, l3, s.Key, v));
                        N.PPWcxfRec_AddObjData_IM(r, o, l3, t.Key);
                    }
                    N.PPWcxfRec_Add_IM(r, o);
                }

                // DateParts turns a null date into six zero parts, so every listed date is written
                // with parts 0 to 5.
                if (rec.m_Date != null)
                {
                    IntPtr o = N.PPWcxfRec_CreateObj_Date();
                    foreach (var t in DateLabels)
                    {
                        foreach (var d in t.Value(rec.m_Date) ?? new List<PPWcxf_Field_DateType>())
                        {
                            IntPtr pd = N.PPWcxfRec_CreateObj_PPDate();
                            int[] v = DateParts(d);
                            for (int i = 0; i < v.Length; i++) N.PPWcxfRec_SetObjData_PPDate(pd, i, v[i]);
                            N.PPWcxfRec_AddObjData_Date(r, o, pd, t.Key);
                        }
                    }
                    N.PPWcxfRec_Add_Date(r, o);
                }

                // Scalar texts follow the same rule: null is skipped, and "" is written as given.
                if (rec.m_Note != null) N.PPWcxfRec_Set_Note(r, rec.m_Note);
                if (rec.m_BloodType != null) N.PPWcxfRec_Set_BloodType(r, rec.m_BloodType);
                if (rec.m_Sex != null) N.PPWcxfRec_Set_Sex(r, rec.m_Sex);
                if (rec.m_Horoscope != null) N.PPWcxfRec_Set_Horoscope(r, rec.m_Horoscope);
                if (rec.m_Education != null) N.PPWcxfRec_Set_Education(r, rec.m_Education);
                // WriteDate skips a null date, unlike list dates, which are written as zeros.
                WriteDate(rec.m_Birthday, (y, mo, d, h, mi, s) => N.PPWcxfRec_Set_Birthday(r, y, mo, d, h, mi, s));
                WriteDate(rec.m_CreateTime, (y, mo, d, h, mi, s) => N.PPWcxfRec_Set_CreateTime(r, y, mo, d, h, mi, s));
                WriteDate(rec.m_ModifiedTime, (y, mo, d, h, mi, s) => N.PPWcxfRec_Set_ModifiedTime(r, y, mo, d, h, mi, s));
                WriteDate(rec.m_RecognizedTime, (y, mo, d, h, mi, s) => N.PPWcxfRec_Set_RecognizedTime(r, y, mo, d, h, mi, s));

                // Each user-defined pair becomes one entry in a single container; null label or
                // content is left unset.
                if (rec.m_UserDefine != null)
                {
                    IntPtr l1 = N.PPWcxfRec_CreateObj_UD1();
                    foreach (var u in rec.m_UserDefine.m_UserDefine)
                    {
                        IntPtr l2 = N.PPWcxfRec_CreateObj_UD2();
                        if (u.m_Label != null) N.PPWcxfRec_SetObjData_UD2(l2, "Label", u.m_Label);
                        if (u.m_Content != null) N.PPWcxfRec_SetObjData_UD2(l2, "Content", u.m_Content);
                        N.PPWcxfRec_AddObjData_UD2(r, l1, l2);
                    }
                    N.PPWcxfRec_Add_UD1(r, l1);
                }

                // Tags follow the same two-level pattern as user-defined entries.
                if (rec.m_Tag != null)
                {
                    IntPtr l1 = N.PPWcxfRec_CreateObj_Tag_L1();
                    foreach (var tag in rec.m_Tag.m_Tag)
                    {
                        IntPtr l2 = N.PPWcxfRec_CreateObj_Tag_L2();
                        if (tag.m_Name != null) N.PPWcxfRec_SetObjData_Tag_L2(l2, "Name", tag.m_Name);
                        if (tag.m_Data != null) N.PPWcxfRec_SetObjData_Tag_L2(l2, "Data", tag.m_Data);
                        N.PPWcxfRec_AddObjData_Tag_L2(r, l1, l2);
                    }
                    N.PPWcxfRec_Add_Tag_L1(r, l1);
                }

                // The native write result is returned as is; 1 means the card was written.
                return N.WriteOneCardData(fileH, r);
            }
            finally
            {
                // Frees the native record whether or not the write succeeded.
                N.PPWcxf_FreeWCXFRecord(r);
            }
        }

        /// <summary>
        /// Text from a getter that fills a buffer and returns 1; null when it returns anything else.
        /// </summary>
        private static string ReadString(Func<StringBuilder, int, int> get, int size = BufSize)
        {
            // The getter receives the buffer and its capacity, and the text is kept only when it
            // reports 1. Callers decide whether null becomes "" or stays null.
            var sb = new StringBuilder(size);
            return get(sb, size) == 1 ? sb.ToString() : null;
        }

        /// <summary>
        /// The card's objects of one field type, in file order.
        /// </summary>
        private static IEnumerable<IntPtr> Objects(IntPtr fileH, string fieldType)
        {
            // The count is taken when enumeration starts, and each object pointer is fetched only
            // as the caller iterates.
            int count = N.GetFieldCount(fileH, fieldType);
            for (int i = 0; i < count; i++)
                yield return N.GetFieldObject_L1(fileH, fieldType, i);
        }

        /// <summary>
        /// Yields one text per object, with "" for a failed read, so positions stay aligned with
        /// the objects.
        /// </summary>
        private static IEnumerable<string> ReadTexts(IntPtr fileH, string fieldType)
        {
            foreach (IntPtr o in Objects(fileH, fieldType))
                yield return ReadString((sb, n) => N.GetFieldPPCStringW(o, sb, n)) ?? "";
        }

        /// <summary>
        /// The texts of a list object; none for a null object.
        /// </summary>
        private static IEnumerable<string> ReadTextList(IntPtr dq)
        {
            // A zero list pointer yields nothing, so callers can pass a missing list object
            // without checking it.
            int count = dq == IntPtr.Zero ? 0 : N.GetPPCStringWDQ_Count(dq);
            for (int i = 0; i < count; i++)
                yield return ReadString((sb, n) => N.GetPPCStringWDQ_PPCString_Idx(dq, i, sb, n)) ?? "";
        }

        private static void WriteTexts(List<string> texts, Func<string, int> add)
        {
            // A null list writes nothing; null items are skipped and the other items are still
            // added.
            if (texts == null) return;
            foreach (var s in texts)
                if (s != null) add(s);
        }

        /// <summary>
        /// A date from its parts, year (0) to second (5).
        /// </summary>
        private static PPWcxf_Field_DateType ReadDate(Func<int, int> part)
        {
            // Index 0 is the year through index 5, the second, the same order DateParts and
            // WriteDate use.
            return new PPWcxf_Field_DateType
            {
                m_Year = part(0), m_Month = part(1), m_Day = part(2),
                m_Hour = part(3), m_Minute = part(4), m_Second = part(5)
            };
        }

        private static int[] DateParts(PPWcxf_Field_DateType d)
        {
            // A null date becomes six zero parts, so the native setter always gets a full date.
            return d == null ? new int[6] : new[] { d.m_Year, d.m_Month, d.m_Day, d.m_Hour, d.m_Minute, d.m_Second };
        }

        private static void WriteDate(PPWcxf_Field_DateType d, Func<int, int, int, int, int, int, int> set)
        {
            // A null date writes nothing at all.
            if (d == null) return;
            set(d.m_Year, d.m_Month, d.m_Day, d.m_Hour, d.m_Minute, d.m_Second);
        }

        /// <summary>
        /// The image bytes the native getter copies into a block of the given size; null for none.
        /// </summary>
        private static byte[] ReadImage(int size, Func<IntPtr, int> get)
        {
            // No block is allocated when the size is 0 or negative.
            if (size <= 0) return null;
            IntPtr mem = Marshal.AllocHGlobal(size);
            try
            {
                var bytes = new byte[size];
                // A getter result other than 1 gives null, and the block is still freed in
                // finally.
                if (get(mem) != 1) return null;
                // Exactly size bytes are copied, the number the size getter reported.
                Marshal.Copy(mem, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        /// <summary>
        /// Hands the native setter a copy of the image in unmanaged memory; size bounds the bytes
        /// taken, and a size of 0 takes them all.
        /// </summary>
        private static void WriteImage(byte[] bytes, int size, Func<IntPtr, int, int> set)
        {
            // A null image writes nothing, leaving the native record without that image.
            if (bytes == null) return;
            // size bounds the copy: size 100 with 80 bytes gives 80, size 60 with 80 bytes gives
            // 60, and size 0 gives all 80.
            int n = size > 0 ? Math.Min(size, bytes.Length) : bytes.Length;
            // The block is never zero-sized: an empty array still gets one byte, while the setter
            // is told n = 0.
            IntPtr mem = Marshal.AllocHGlobal(Math.Max(n, 1));
            try
            {
                // Only n bytes are copied, so the native side never reads past the array's data.
                Marshal.Copy(bytes, 0, mem, n);
                set(mem, n);
            }
            finally
            {
                // The block is freed right after the setter returns, so the setter must copy the
                // bytes if it needs them later.
                Marshal.FreeHGlobal(mem);
            }
        }
    }
}
