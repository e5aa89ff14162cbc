/*
 * Wraps a native library that loads a CSV table of language strings and answers lookups against
 * it. Constructing PPLangCSVDll passes the path of language.csv, taken from the assembly's folder,
 * to InitCSVFile, and the lookups then query the native library. The list methods walk rows from
 * index 2 up to GetRowNumber and collect one column, either column 0 or the column that
 * FindColumnString locates for a language string.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;

namespace PPLangCSVNet
{
	public class PPLangCSVDll
	{
		public PPLangCSVDll()
		{
			Assembly asm = Assembly.GetAssembly(GetType());
			// CodeBase is a URI, so it is turned into a local path before the directory is taken,
			// which means language.csv must sit beside this assembly.
			String curPath = new Uri(asm.CodeBase).LocalPath;
			curPath = Path.GetDirectoryName(curPath);
			String dataFile = Path.Combine(curPath, "language.csv");
			PPLangCSVDll_Native.InitFile(dataFile);
		}

		public int GetLangString(string rowLang, string recogLang, ref StringBuilder retString, int retSize)
		{
			// The native result code is returned unchanged and the text is written into retString.
			return PPLangCSVDll_Native.GetLangString(rowLang, recogLang, ref retString, retSize);
		}

		public int GetLanguageIDList(ref List<string> retList)
		{
			return PPLangCSVDll_Native.GetLanguageIDList(ref retList);
		}

		public int GetLanguageList(string langStr, ref List<string> retList)
		{
			return PPLangCSVDll_Native.GetLanguageList(langStr, ref retList);
		}
	}

	internal static class PPLangCSVDll_Native
	{
		/// <summary>
		/// CharSet.Unicode marshals every string and StringBuilder here as UTF-16.
		/// </summary>
		[DllImport("PPLangCSVdll.dll", EntryPoint = "InitCSVFile", CharSet = CharSet.Unicode)]
		extern static int InitCSVFile(string fileName);

		[DllImport("PPLangCSVdll.dll", EntryPoint = "GetLanguageString", CharSet = CharSet.Unicode)]
		extern static int GetLanguageString(string rowLang, string recogLang, StringBuilder retString, int retSize);

		[DllImport("PPLangCSVdll.dll", EntryPoint = "GetRowNumber", CharSet = CharSet.Unicode)]
		extern static int GetRowNumber();

		[DllImport("PPLangCSVdll.dll", EntryPoint = "FindColumnString", CharSet = CharSet.Unicode)]
		extern static int FindColumnString(string recogLang);

		[DllImport("PPLangCSVdll.dll", EntryPoint = "GetLanguageStringByIdx", CharSet = CharSet.Unicode)]
		extern static int GetLanguageStringByIdx(int iRowIdx, int iColumnIdx, StringBuilder retString, int retSize);

		public static int InitFile(string csvFile)
		{
			//C++ 쪽에서 csv 파일 data 전체를 가져움.
			return InitCSVFile(csvFile);
		}



		public static int GetLangString(string rowLang, string recogLang, ref StringBuilder retString, int retSize)
		{
			return GetLanguageString(rowLang, recogLang, retString, retSize);
		}

		public static int GetLanguageIDList(ref List<string> retList)
		{
			int rowNum = 0;
			StringBuilder szString = new StringBuilder(1024);

			if (null != szString)
			{
				// The caller's list is emptied before reading, so earlier contents are lost even
				// if nothing is added.
				retList.Clear();

				rowNum = GetRowNumber();
				// Rows 0 and 1 are skipped; if GetRowNumber returns 5, rows 2, 3 and 4 are read.
				for (int nRow = 2; nRow < rowNum; ++nRow)
				{
					// Only cells whose read returns 1 are added, and other rows are skipped
					// without notice.
					if (1 == GetLanguageStringByIdx(nRow, 0, szString, 512))
					{
						retList.Add(szString.ToString());
					}
				}
				return 1;
			}
			return 0;
		}

		public static int GetLanguageList(string langStr, ref List<string> retList)
		{
			int rowNum = 0;
			int colNum = 0;
			StringBuilder szString = new StringBuilder(1024);

			if (null != szString)
			{
				retList.Clear();

				rowNum = GetRowNumber();
				colNum = FindColumnString(langStr);
				// A result of 0 or below returns 0 with the list already cleared, so column 0, the
				// one GetLanguageIDList reads, is never accepted here.
				if (colNum > 0)
				{

					for (int nRow = 2; nRow < rowNum; ++nRow)
					{
						if (1 == GetLanguageStringByIdx(nRow, colNum, szString, 512))
						{
							retList.Add(szString.ToString());
						}
					}
					return 1;
				}
			}
			return 0;
		}
	}
}
