/*
 * Loads a language table from a UTF-8 JSON file, makes one language in it active, and looks up
 * display strings in that language by program ID. InitLanguageFile must run first: it stores the
 * parsed table in m_LanguageObjs and picks the entry matching the current culture's LCID. The two
 * SetActiveLanguage methods later switch m_nowLangItem, falling back to the first language in the
 * file when no entry matches. GetStringByID reads only m_nowLangItem and returns the trimmed ID
 * itself when no string is found, so callers always get text back.
 */
using Newtonsoft.Json;

namespace Sollano.PPMLangJson
{
    //JSON語系檔解譯與顯示主要類別
    public class PPMLangJson
    {
        /// <summary>
        /// Parsed file contents; null until a file loads, and every public method checks it before
        /// doing anything else.
        /// </summary>
        private PPMLangJson_Object m_LanguageObjs = null;
        /// <summary>
        /// Language used by GetStringByID; null when nothing is loaded or the file lists no
        /// languages.
        /// </summary>
        private PPMLangJson_LanguageItem m_nowLangItem = null;
        //程式啟動時初始語系檔
        public bool InitLanguageFile(string fileName)
        {
            // A failed read stores null here, so later SetActiveLanguage calls return false.
            m_LanguageObjs = ReadJsonToClass(fileName);
            if (m_LanguageObjs != null)
            {
                m_nowLangItem = null;
                int iLCID = System.Globalization.CultureInfo.CurrentCulture.LCID;
                // True whenever the file parsed, even if no language matched the current culture.
                return SetActiveLanguage_By_LCID(iLCID);
            }
            return false;
        }
        //依LCID設定目前顯示語系
        public bool SetActiveLanguage_By_LCID(int iLCID)
        {
            if (m_LanguageObjs != null)
            {
                m_nowLangItem = null;
                int iLCID_Idx = GetLCID_Idx(iLCID);
                if (iLCID_Idx >= 0)
                {
                    m_nowLangItem = m_LanguageObjs.m_AllLanguageList[iLCID_Idx];
                }
                else
                {
                    //若指定的LCID在語系檔沒有,則使用語系檔的第1個語系
                    if (m_LanguageObjs.m_AllLanguageList.Count > 0)
                    {
                        m_nowLangItem = m_LanguageObjs.m_AllLanguageList[0];
                    }
                    else
                    {
                        m_nowLangItem = null;
                    }
                }
                // Returns true even when the list is empty and no language is active; false only
                // means no file is loaded.
                return true;
            }
            return false;
        }
        //依文化語系關鍵字設定目前顯示語系
        public bool SetActiveLanguage_By_CultureName(string cultureName)
        {
            if (m_LanguageObjs != null)
            {
                m_nowLangItem = null;
                // An unknown culture name yields -1, which matches no entry unless one has LCID
                // -1, so the first language in the file is selected.
                int iLCID = GetLCID_By_CultureName(cultureName);
                return SetActiveLanguage_By_LCID(iLCID);
            }
            return false;
        }
        //依程式編號取得目前顯示語系的字串
        public string GetStringByID(string strID)
        {
            if (m_nowLangItem != null)
            {
                // Matching ignores surrounding spaces and letter case of the requested ID, e.g. "
                // Btn_OK " matches an entry "btn_ok"; the first matching entry wins.
                strID = strID.Trim();
                for (int i = 0; i < m_nowLangItem.m_StringList.Count; i++)
                {
                    if (m_nowLangItem.m_StringList[i].m_ProgramID.ToLower().CompareTo(strID.ToLower()) == 0)
                    {
                        return m_nowLangItem.m_StringList[i].m_String;
                    }
                }
            }
            // The ID doubles as visible text when the active language has no entry for it.
            return strID;
        }
        //依LCID取得此語系在語系清單中的Index
        private int GetLCID_Idx(int iLCID)
        {
            if (m_LanguageObjs != null)
            {
                for (int i = 0; i < m_LanguageObjs.m_AllLanguageList.Count; i++)
                {
                    PPMLangJson_LanguageItem langItem = m_LanguageObjs.m_AllLanguageList[i];
                    // Null list elements, which JSON null values produce, are skipped; the first
                    // entry with the LCID wins.
                    if (langItem != null)
                    {
                        if (langItem.m_LCID == iLCID)
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }
        //依文化特徵字串,回傳該語系的LCID
        private int GetLCID_By_CultureName(string cName)
        {
            if (m_LanguageObjs != null)
            {
                for (int i = 0; i < m_LanguageObjs.m_AllLanguageList.Count; i++)
                {
                    PPMLangJson_LanguageItem langItem = m_LanguageObjs.m_AllLanguageList[i];
                    if (langItem != null)
                    {
                        // Case-insensitive, so "zh-tw" finds an entry stored as "zh-TW"; the first
                        // match wins.
                        if (langItem.m_CultureName.ToLower().CompareTo(cName.ToLower()) == 0)
                        {
                            return langItem.m_LCID;
                        }
                    }
                }
            }
            return -1;
        }
        //取得目前系統語系LCID在語系清單中的Index
        private int GetCurretLCID_Idx()
        {
            if (m_LanguageObjs != null)
            {
                int iCurrentLCID = System.Globalization.CultureInfo.CurrentCulture.LCID;
                return GetLCID_Idx(iCurrentLCID);
            }
            return -1;
        }
        //讀取JSON檔
        private PPMLangJson_Object ReadJsonToClass(string fileName)
        {
            PPMLangJson_Object langItems = null;
            try
            {
                // Any exception from opening, reading or parsing is swallowed below, so a missing
                // file and invalid JSON both return null.
                using (System.IO.StreamReader fileReader = new System.IO.StreamReader(fileName, System.Text.Encoding.UTF8))
                {
                    string fileJson = fileReader.ReadToEnd();
                    langItems = JsonConvert.DeserializeObject<PPMLangJson_Object>(fileJson);
                }
            }
            catch (System.Exception)
            {
            }
            return langItems;
        }
    }
    //JSON語系最上層物件
    public class PPMLangJson_Object
    {
        /// <summary>
        /// Newtonsoft.Json maps JSON keys onto these public fields by name, so the file's keys must
        /// be m_AllLanguageList, m_LCID, m_CultureName and so on; keys absent from the file keep
        /// these initial values.
        /// </summary>
        public System.Collections.Generic.List<PPMLangJson_LanguageItem> m_AllLanguageList = new System.Collections.Generic.List<PPMLangJson_LanguageItem>();
    }
    //JSON檔語系物件
    public class PPMLangJson_LanguageItem
    {
        public int m_LCID = 0;
        public string m_DisplayName = "";
        public string m_CultureName = "";
        public System.Collections.Generic.List<PPMLangJson_StringItem> m_StringList = new System.Collections.Generic.List<PPMLangJson_StringItem>();
    }
    //JSON檔字串物件
    public class PPMLangJson_StringItem
    {
        public string m_ProgramID = "";
        public string m_String = "";
    }
}
