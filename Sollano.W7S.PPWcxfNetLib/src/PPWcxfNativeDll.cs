/*
 * Declares the managed entry points into the native PPWcxfRWHelp.dll so that other code in this
 * assembly can call its exports through platform invoke. By signature the functions form two
 * groups. Readers take an IntPtr of the kind OpenWCXFFile returns, or an object pointer obtained
 * from it, and hand back ints, pointers, or text in caller-supplied buffers. Writers named
 * PPWcxfRec create native objects, fill them with type/value strings and ints, and attach them to
 * a record pointer that WriteOneCardData takes. All native state sits behind opaque IntPtr values,
 * and this class keeps none of it, so callers must carry every pointer between calls and make any
 * close or free calls themselves.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Sollano.W7S.PPWcxfNetLib
{
    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. It is static with no fields, so
    /// every member is only a binding that the runtime resolves on its first call. A missing DLL
    /// throws DllNotFoundException and a missing export throws EntryPointNotFoundException, and
    /// both happen at that call, not when the assembly loads.
    /// </summary>
    static class PPWcxfNativeDll
    {
        /// <summary>
        /// CharSet.Unicode sends fileName as a null-terminated UTF-16 string. The result is a bare
        /// IntPtr, not a SafeHandle, so the runtime never releases it. mode is forwarded unchanged
        /// as an unsigned 32-bit value. Every fileH parameter below has this same type.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenWCXFFile(String fileName, uint mode);

        /// <summary>
        /// Returns a plain int straight from the native call, with no buffer involved. A caller
        /// cannot tell a count from a status code except by what the native side returns.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetGlobal_kWCXF_R_CardCount(IntPtr fileH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetGlobal_kWCXF_R_FormatVersion(IntPtr fileH);

        /// <summary>
        /// The StringBuilder is marshalled as a wide-character buffer sized from its Capacity.
        /// Native code writes into it, and the runtime copies the text back up to the first null.
        /// iBufSize is a separate int that the marshaller never compares with Capacity. A caller
        /// should therefore build the StringBuilder with at least that capacity, for example new
        /// StringBuilder(256) with iBufSize 256, so the native side is never told it has more room
        /// than exists.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetGlobal_kWCXF_R_Generator(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetGlobal_kWCXF_R_FileID(IntPtr fileH, StringBuilder retString, int iBufSize);

        /// <summary>
        /// Unlike the neighbouring global getters, this returns an IntPtr rather than a value or
        /// text. Its result means nothing on the managed side until it is passed to another native
        /// function.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetGlobal_kWCXF_R_FileCreateTimeObject(IntPtr fileH);

        /// <summary>
        /// IntPtr is a value type, so the caller's variable keeps its old value after this call.
        /// Code that reuses the variable should reset it to IntPtr.Zero itself.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int CloseWCXFFile(IntPtr fileH);

        /// <summary>
        /// Takes no index, so which card it loads depends only on native state behind fileH. The
        /// Get_SF_, image and flag functions that take only fileH can draw their results only from
        /// that same native state.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetOneCardData(IntPtr fileH);

        /// <summary>
        /// The count and the indexed getter below take the same fileH and fieldType arguments, so a
        /// loop over entries should pass an identical key to both. idx is not range-checked on the
        /// managed side.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetFieldCount(IntPtr fileH, String fieldType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetFieldObject_L1(IntPtr fileH, String fieldType, int idx);

        /// <summary>
        /// Reads text from an object pointer rather than from the file pointer, and follows the
        /// same buffer rule as the other StringBuilder functions.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetFieldPPCStringW(IntPtr objPtr, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_UniqueID(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetImageFlag(IntPtr fileH);

        /// <summary>
        /// iFB is forwarded as a raw int. The same parameter name appears on
        /// PPWcxfRec_Set_RecogLang, which adds a separate iValue.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_RecogLang(IntPtr fileH, int iFB);

        /// <summary>
        /// The wType string chooses which part of the object is copied into the buffer. Name and
        /// company objects take the key directly, with no count or index step.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetNameDetailField(IntPtr objPtr, String wType, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCompanyDetailField(IntPtr objPtr, String wType, StringBuilder retString, int iBufSize);

        /// <summary>
        /// The phone count and the phone object getter both take only objPtr and wType. The object
        /// getter has no index, so the count alone does not say which entry it returns.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPhoneDetailField_Count(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetPhoneDetailField_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPPCStringWDQ_Count(IntPtr objPtr);

        /// <summary>
        /// Pairs with GetPPCStringWDQ_Count on the same objPtr. Each call copies one indexed string
        /// into the caller's buffer.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPPCStringWDQ_PPCString_Idx(IntPtr objPtr, int idx, StringBuilder retString, int iBufSize);

        /// <summary>
        /// Address reads descend in three steps: an L2 object chosen by wType, then a count and an
        /// indexed L3 object, then a text field chosen by wType from that L3 object.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetAddressL2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetAddressL3_AdrsL3PtrDQ_Count(IntPtr objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetAddressL3_AdrsL3PtrDQ_Object(IntPtr objPtr, int idx);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetAddressL3_AdrsL3_Field(IntPtr objPtr, String wType, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetEmailL2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetURLL2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetIML2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetIML3_IML3PtrDQ_Count(IntPtr objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetIML3_IML3PtrDQ_Object(IntPtr objPtr, int idx);

        /// <summary>
        /// Ends the IM chain like the address chain, but returns an IntPtr rather than filling a
        /// StringBuilder. No buffer size is involved, and the caller receives only a native
        /// pointer.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetIML3_IML3PtrDQ_Object_Field(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetDateL2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPPDatePtrDQ_Count(IntPtr objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetPPDatePtrDQ_PPDate_Idx(IntPtr objPtr, int idx);

        /// <summary>
        /// Each call returns one int, selected by iType, from a date object. Reading several parts
        /// of a date therefore takes one call per iType value.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_PPDate_Data(IntPtr objPtr, int iType);

        /// <summary>
        /// Lets a caller size the StringBuilder for Get_SF_Note from the actual note instead of
        /// relying on a fixed capacity.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Note_Length(IntPtr fileH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Note(IntPtr fileH, StringBuilder retString, int iBufSize);

        /// <summary>
        /// The birthday and the three time getters below return one int per call, chosen by iType,
        /// rather than a structure.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Birthday(IntPtr fileH, int iType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_BloodType(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Sex(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Horoscope(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_Education(IntPtr fileH, StringBuilder retString, int iBufSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_CreateTime(IntPtr fileH, int iType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_ModifiedTime(IntPtr fileH, int iType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int Get_SF_RecognizedTime(IntPtr fileH, int iType);

        /// <summary>
        /// Each size getter pairs by name with an image getter that takes memH.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetFrontImageSize(IntPtr fileH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetBackImageSize(IntPtr fileH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPhotoImageSize(IntPtr fileH);

        /// <summary>
        /// memH is a raw pointer passed unchanged, with no marshalling or pinning. The caller must
        /// supply memory that stays fixed and valid for the whole call, such as a
        /// Marshal.AllocHGlobal block or a pinned array, sized from the matching size getter.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetFrontImage(IntPtr fileH, IntPtr memH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetBackImage(IntPtr fileH, IntPtr memH);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPhotoImage(IntPtr fileH, IntPtr memH);

        /// <summary>
        /// The user-defined and tag readers below follow the same count, indexed object, and keyed
        /// text field pattern as addresses, using retBufferW and iSize as the buffer and its size.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetGroupV2_L2_Object(IntPtr objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetUserDefine_L2_Count(IntPtr objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetUserDefine_L2_Object(IntPtr objPtr, int idx);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetUserDefine_L2_Field(IntPtr objPtr, String wType, StringBuilder retBufferW, int iSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetTag_L2_Count(IntPtr objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetTag_L2_Object(IntPtr objPtr, int idx);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int GetTag_L2_Field(IntPtr objPtr, String wType, StringBuilder retBufferW, int iSize);

        /// <summary>
        /// These setters only pass values inward. PPWcxf_WriteRootInfo takes nothing but fileH, so
        /// anything it writes can come only from state these setters left behind that pointer,
        /// which means the setters must run before it.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int SetGlobal_kWCXF_R_CardCount(IntPtr fileH, int iCount);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int SetGlobal_kWCXF_R_FormatVersion(IntPtr fileH, int iVersion);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int SetGlobal_kWCXF_R_Generator(IntPtr fileH, String strData);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int SetGlobal_kWCXF_R_FileID(IntPtr fileH, String strData);

        /// <summary>
        /// Takes six separate ints instead of a DateTime. A DateTime d is passed as d.Year,
        /// d.Month, d.Day, d.Hour, d.Minute and d.Second, and no range checking happens on this
        /// side.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int SetGlobal_kWCXF_R_FileCreateTime(IntPtr fileH, int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxf_WriteRootInfo(IntPtr fileH);

        /// <summary>
        /// Takes a record pointer distinct from fileH. The record is built through the PPWcxfRec
        /// functions before this call, so its contents are whatever those calls stored.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int WriteOneCardData(IntPtr fileH, IntPtr inRecPtr);

        /// <summary>
        /// The returned pointer is invisible to the garbage collector, and nothing on the managed
        /// side releases it. PPWcxf_FreeWCXFRecord is the declaration that takes it back.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxf_AllocWCXFRecord();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxf_FreeWCXFRecord(IntPtr inRec);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Group(IntPtr inRec, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_UniqueID(IntPtr inRec, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_RecogLang(IntPtr inRec, int iFB, int iValue);

        /// <summary>
        /// Name and company objects are built in three steps: create the object, set one or more
        /// type/value pairs on it, then add it to the record.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Name();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObj_NameValue(IntPtr nameObjPtr, String wType, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Name(IntPtr inRec, IntPtr nameObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_NickName(IntPtr inRec, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Position(IntPtr inRec, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Department(IntPtr inRec, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Company();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObj_CompanyValue(IntPtr companyObjPtr, String wType, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Company(IntPtr inRec, IntPtr companyObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Phone();

        /// <summary>
        /// Unlike SetObj_NameValue, this takes the record pointer as well as the phone object. The
        /// record is needed while the object is still being filled, not only at the final
        /// Add_Phone.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_Phone(IntPtr inRec, IntPtr phoneObjPtr, String wType, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Phone(IntPtr inRec, IntPtr phoneObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Skype(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Address();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_AddressL3();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObjData_AddressL3(IntPtr l3objPtr, String wType, String wValue);

        /// <summary>
        /// Addresses need two objects. An L3 object is filled by PPWcxfRec_SetObjData_AddressL3,
        /// then attached under wType to the outer object through this call, and the outer object is
        /// finally passed to PPWcxfRec_Add_Address.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_Address(IntPtr inRecPtr, IntPtr l1objPtr, IntPtr l3objPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Address(IntPtr inRecPtr, IntPtr adsObjPt);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Email();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_Email(IntPtr inRec, IntPtr inEmailObjPtr, String wType, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Email(IntPtr inRecPtr, IntPtr emailObjPt);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_URL();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_URL(IntPtr inRec, IntPtr inURLObjPtr, String wType, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_URL(IntPtr inRecPtr, IntPtr urlObjPt);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_IM();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_IML3();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_IML3(IntPtr inRec, IntPtr inIML3ObjPtr, String wType, String wValue);

        /// <summary>
        /// IM entries mirror the address build. The IML3 object is filled with type/value pairs,
        /// attached to the IM object under wType, and then the IM object is added to the record.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_IM(IntPtr inRec, IntPtr inIML1ObjPtr, IntPtr inIML3ObjPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_IM(IntPtr inRec, IntPtr inIML1ObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Date();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_PPDate();

        /// <summary>
        /// Dates take int values keyed by iType rather than strings. One PPDate object is attached
        /// to a date object under wType by PPWcxfRec_AddObjData_Date.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObjData_PPDate(IntPtr inPPDateObjPtr, int iType, int iValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_Date(IntPtr inRec, IntPtr inDateL1ObjPtr, IntPtr inPPDateObjPtr, String wType);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Date(IntPtr inRec, IntPtr inDateObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Other(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_Note(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_UnifiedBusinessNumber(IntPtr inRec, String wValue);

        /// <summary>
        /// Like the global create time, each of these record timestamps takes six separate ints
        /// with no validation on the managed side.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_Birthday(IntPtr inRec, int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Children(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Spouse(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_BloodType(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_Sex(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_Horoscope(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_Education(IntPtr inRec, String wValue);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_CreateTime(IntPtr inRec, int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_ModifiedTime(IntPtr inRec, int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_RecognizedTime(IntPtr inRec, int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond);

        /// <summary>
        /// memPtr and iSize go through unchanged, and the runtime does not copy or pin the block.
        /// The caller keeps the memory valid for at least the duration of the call.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_FrontImage(IntPtr inRec, IntPtr memPtr, int iSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_BackImage(IntPtr inRec, IntPtr memPtr, int iSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Set_PhotoImage(IntPtr inRec, IntPtr memPtr, int iSize);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_GroupV2();

        /// <summary>
        /// The group setter takes the record, the object, a type and a value. Its AddObjData call
        /// has no separate Add step after it, unlike names or phones.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObjData_GroupV2(IntPtr inRecPtr, IntPtr objPtr, String wType, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_GroupV2(IntPtr inRecPtr, IntPtr l1objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_UD1();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_UD2();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObjData_UD2(IntPtr objPtr, String wType, String inBufferW);

        /// <summary>
        /// User-defined data attaches an L2 object to an L1 object with the record supplied, and
        /// PPWcxfRec_Add_UD1 then adds the L1 object. Tags below follow the same shape.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_UD2(IntPtr inRecPtr, IntPtr l1objPtr, IntPtr l2objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_UD1(IntPtr inRecPtr, IntPtr tObjPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Tag_L1();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PPWcxfRec_CreateObj_Tag_L2();

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_SetObjData_Tag_L2(IntPtr objPtr, String wType, String inBufferW);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_AddObjData_Tag_L2(IntPtr inRecPtr, IntPtr l1objPtr, IntPtr l2objPtr);

        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_Tag_L1(IntPtr inRecPtr, IntPtr tObjPtr);

        /// <summary>
        /// A single string goes straight onto the record, with no intermediate object.
        /// </summary>
        [DllImport("PPWcxfRWHelp.dll", CharSet = CharSet.Unicode)]
        public static extern int PPWcxfRec_Add_PPAccountID(IntPtr inRecPtr, String inBufferW);

    }
}
