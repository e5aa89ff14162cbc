/*
 * Converts contact data between the web-service model (WS-prefixed types) and the database model
 * (WC-prefixed and related types), in both directions. Enum pairs are translated through static
 * one-to-one dictionaries, searched with LINQ. Field labels and instant-messaging service names
 * are translated through two string maps. The WC-to-WS direction (FillWith and the ToWS* helpers)
 * always builds fresh arrays. The WS-to-WC direction either builds a new WCContact (ToWCContact)
 * or overwrites an existing one in place (UpdateToWCContact), which syncs each field list by
 * position through UpdateToField. The only shared state is the read-only dictionaries, but the
 * WS-to-WC path lowercases the Label of the WS field objects it is given, and both directions can
 * write an empty Label back onto their source fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCWebService.Models.Base;

namespace WCWebService.Models.Contact
{
	internal static class WSContactExtension
	{
		/// <summary>
		/// log4net logger named after the declaring type, resolved once through reflection when the
		/// class is first used.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// One-to-one map from the web-service query field enum to the database query field enum; a
		/// value missing here makes ToWCContactQueryFieldType throw.
		/// </summary>
		public static readonly Dictionary<WSContactQueryFieldType, WCContactQueryFieldType> _ContactQueryFieldTypeMap = new Dictionary<WSContactQueryFieldType, WCContactQueryFieldType>
		{
			{ WSContactQueryFieldType.AllFields, WCContactQueryFieldType.AllFields },
			{ WSContactQueryFieldType.Name, WCContactQueryFieldType.Name },
			{ WSContactQueryFieldType.Company, WCContactQueryFieldType.Company },
			{ WSContactQueryFieldType.Phone, WCContactQueryFieldType.Phone },
			{ WSContactQueryFieldType.Email, WCContactQueryFieldType.Email },
			{ WSContactQueryFieldType.Address, WCContactQueryFieldType.Address },
			{ WSContactQueryFieldType.Url, WCContactQueryFieldType.Url },
			{ WSContactQueryFieldType.IM, WCContactQueryFieldType.IM },
			{ WSContactQueryFieldType.CustomField, WCContactQueryFieldType.CustomField },
			{ WSContactQueryFieldType.PublicNote, WCContactQueryFieldType.PublicNote },
			{ WSContactQueryFieldType.Event, WCContactQueryFieldType.Event },
		};

		/// <summary>
		/// Holds only three indexing types (FirstName, LastName, CompanyName). Converting any other
		/// value in either direction throws from Single.
		/// </summary>
		public static readonly Dictionary<WSContactIndexType, ContactIndexingType> _contactIndexingTypeMap = new Dictionary<WSContactIndexType, ContactIndexingType>()
		{
			#region Native to Server
			{ WSContactIndexType.FirstName, ContactIndexingType.FirstName },
			{ WSContactIndexType.LastName, ContactIndexingType.LastName },
			{ WSContactIndexType.CompanyName, ContactIndexingType.CompanyName },
			#endregion
		};

		/// <summary>
		/// Index key types, looked up both by key and by value. Each side must stay unique, or the
		/// reverse lookups throw because Single finds more than one match.
		/// </summary>
		public static readonly Dictionary<WSContactIndexKeyType, ContactIndexKeyType> _contactIndexingKeyTypeMap = new Dictionary<WSContactIndexKeyType, ContactIndexKeyType>()
		{
			#region Native to Server
			{ WSContactIndexKeyType.English, ContactIndexKeyType.English },
			{ WSContactIndexKeyType.Japanese, ContactIndexKeyType.Japanese },
			{ WSContactIndexKeyType.Korea, ContactIndexKeyType.Korea },
			{ WSContactIndexKeyType.Zhuyin, ContactIndexKeyType.Zhuyin },
			{ WSContactIndexKeyType.Pinyin, ContactIndexKeyType.Pinyin },
			{ WSContactIndexKeyType.Stroke, ContactIndexKeyType.Stroke },
			#endregion
		};

		/// <summary>
		/// Image-presence flags, mapped one-to-one in both directions through ToWSHasImageType and
		/// ToWCHasImageType.
		/// </summary>
		public static readonly Dictionary<WSHasImageType, WCHasImageType> _hasImageTypeMap = new Dictionary<WSHasImageType, WCHasImageType>()
		{
			{ WSHasImageType.None, WCHasImageType.None },
			{ WSHasImageType.Front, WCHasImageType.Front },
			{ WSHasImageType.Rear, WCHasImageType.Rear },
			{ WSHasImageType.IDPhoto, WCHasImageType.IDPhoto },
		};

		/// <summary>
		/// Each key equals its value, so a lookup through this map only changes letter case to the
		/// map's spelling and decides whether a label is a known one; labels not found pass through
		/// (lowercased on the WS-to-WC path).
		/// </summary>
		private static readonly Dictionary<string/* Key */, string/*Macro*/> _labelMap = new Dictionary<string, string>()
		{
			#region Phone Numbers
			{ "_$<home>$_"		,		"_$<home>$_"	},		// 0. Matches Android 1.6 and above
			{ "_$<other>$_"		,		"_$<other>$_"	},		// 1. Matches Android 1.6 and above
			{ "_$<work>$_"		,		"_$<work>$_"	},		// 2. Matches Android 1.6 and above
			{ "_$<googlevoice>$_",		"_$<googlevoice>$_"	},		// 3. Matches Android 1.6 and above
			{ "_$<iphone>$_"	,		"_$<iphone>$_"	},		// 4. Matches Android 1.6 and above
			{ "_$<main>$_"		,		"_$<main>$_"	},		// 5. Matches Android 1.6 and above
			{ "_$<mobile>$_"	,		"_$<mobile>$_"	},		// 6. Matches Android 1.6 and above
			{ "_$<pager>$_"		,		"_$<pager>$_"	},		// 7. Matches Android 1.6 and above
			{ "_$<homefax>$_"	,		"_$<homefax>$_"	},		// 8. Matches Android 1.6 and above
			{ "_$<otherfax>$_"	,		"_$<otherfax>$_"},		// 9. Matches Android 1.6 and above
			{ "_$<workfax>$_"	,		"_$<workfax>$_"	},		// 10. Matches Android 1.6 and above
			#endregion

			#region Dates
			{ "_$<anniversary>$_"	,	"_$<anniversary>$_"	}, 		// 101
			{ "_$<birthday>$_"		,	"_$<birthday>$_"	}, 		// 103
			#endregion

			#region URL
			{ "_$<blog>$_"		,		"_$<blog>$_"	}, 		// 201
			{ "_$<home_page>$_"	,		"_$<home_page>$_"	},		// 202
			#endregion

			#region Custom Fields
			{ "_$<profile>$_"					,	"_$<profile>$_"	},		// 304
			{ "_$<unified_business_number>$_"	,	"_$<unified_business_number>$_"	},		// 305
			#endregion

			#region Instant Messaging
			{ "_$<nickname>$_"	,		"_$<nickname>$_"	},		// 603, Could be a URL
			#endregion
		};

		/// <summary>
		/// Address layouts. Lookups fall back to defaults instead of throwing:
		/// WSAddressFormatType.Undefined towards the service and WCCAddressFormatType.None towards
		/// the database.
		/// </summary>
		private static readonly Dictionary<WSAddressFormatType, WCCAddressFormatType> _addrFormatMap = new Dictionary<WSAddressFormatType, WCCAddressFormatType>()
		{
			{ WSAddressFormatType.None, WCCAddressFormatType.None },
			{ WSAddressFormatType.ChinaHongKong, WCCAddressFormatType.ChinaHongKong },
			{ WSAddressFormatType.English, WCCAddressFormatType.English },
			{ WSAddressFormatType.Europe, WCCAddressFormatType.Europe },
			{ WSAddressFormatType.Japan, WCCAddressFormatType.Japan },
			{ WSAddressFormatType.TaiwanKorea, WCCAddressFormatType.TaiwanKorea },
			{ WSAddressFormatType.Singapore, WCCAddressFormatType.Singapore },
			{ WSAddressFormatType.India, WCCAddressFormatType.India },
			{ WSAddressFormatType.Canada, WCCAddressFormatType.Canada },
			{ WSAddressFormatType.Russia, WCCAddressFormatType.Russia },
			{ WSAddressFormatType.Hungary, WCCAddressFormatType.Hungary },
		};

		/// <summary>
		/// Known IM service strings. Matching uses the dictionary's default comparer, which is
		/// case-sensitive, so a service must match an entry exactly; instant-message fields with
		/// any other service are dropped in both directions.
		/// </summary>
		private static readonly Dictionary<string, string> _imServMap = new Dictionary<string, string>()
		{
			{ "_$<aim>$_",				"_$<aim>$_"	},		// 0
			{ "_$<google_talk>$_",		"_$<google_talk>$_"	},		// 1
			{ "_$<icq>$_",				"_$<icq>$_"	},		// 2
			{ "_$<Jabber>$_",			"_$<Jabber>$_"	},		// 3
			{ "_$<msn>$_",				"_$<msn>$_"	},		// 4
			{ "_$<qq>$_",				"_$<qq>$_"	},		// 5
			{ "_$<skype>$_",			"_$<skype>$_"	},		// 6
			{ "_$<yahoo_message>$_",	"_$<yahoo_message>$_"},		// 7
		};

		#region WCContact - WSContact Convertion
		/// <summary>
		/// Allocates an empty WSContact and lets FillWith copy every part of the source into it.
		/// </summary>
		public static WSContact ToWSContact(this WCContact src)
		{
			var ret = new WSContact();
			ret.FillWith(src);
			return ret;
		}

		public static WCContactSummaryFieldType ToWCContactSummaryFieldType(this WSContactSummaryFieldType contactSummaryFieldType)
		{
			return WCContactSummaryFieldType.CreatedTimeUTC;
		}

		/// <summary>
		/// Linear search of the map; Single throws InvalidOperationException when the value has no
		/// entry.
		/// </summary>
		public static WCContactQueryFieldType ToWCContactQueryFieldType(this WSContactQueryFieldType contactQueryFieldType)
		{
			return _ContactQueryFieldTypeMap.Where(c => c.Key.Equals(contactQueryFieldType)).Select(c => c.Value).Single();
		}

		public static WSContactIndexType ToWSContactIndexingType(this ContactIndexingType contactIndexingType)
		{
			// Reverse lookup by value; relies on the values in _contactIndexingTypeMap being
			// unique.
			return _contactIndexingTypeMap.Where(c => c.Value.Equals(contactIndexingType)).Select(c => c.Key).Single();
		}

		public static ContactIndexingType ToContactIndexingType(this WSContactIndexType contactIndexingType)
		{
			return _contactIndexingTypeMap.Where(c => c.Key.Equals(contactIndexingType)).Select(c => c.Value).Single();
		}

		/// <summary>
		/// Overloads the same method name on ContactIndexKeyType, so the argument's type decides
		/// whether the indexing-type map or the key-type map is used.
		/// </summary>
		public static WSContactIndexKeyType ToWSContactIndexingType(this ContactIndexKeyType contactIndexingKeyType)
		{
			return _contactIndexingKeyTypeMap.Where(c => c.Value.Equals(contactIndexingKeyType)).Select(c => c.Key).Single();
		}

		public static ContactIndexKeyType  ToContactIndexingType(this WSContactIndexKeyType contactIndexingKeyType)
		{
			return _contactIndexingKeyTypeMap.Where(c => c.Key.Equals(contactIndexingKeyType)).Select(c => c.Value).Single();
		}

		public static WSHasImageType ToWSHasImageType(this WCHasImageType hasImageTypeMap)
		{
			return _hasImageTypeMap.Where(c => c.Value.Equals(hasImageTypeMap)).Select(c => c.Key).Single();
		}

		public static WCHasImageType ToWCHasImageType(this WSHasImageType hasImageTypeMap)
		{
			return _hasImageTypeMap.Where(c => c.Key.Equals(hasImageTypeMap)).Select(c => c.Value).Single();
		}

		/// <summary>
		/// Copies a database contact onto a service contact, one field group at a time. Null or
		/// empty lists become empty arrays, and a null birthday stays null.
		/// </summary>
		public static void FillWith(this WSContact dest, WCContact src)
		{
			// Runs first so that the base-entry fields on dest are set before later steps read
			// from dest.
			src.UpdateToWSBaseEntry(dest);
			dest.CategoryGuid = new WSGuid(src.CategoryGuid);
			dest.SHA1 = src.SHA1;
			dest.Names = ToWSNameField(src.Names);
			dest.Companies = ToWSCompanyField(src.Companies);
			dest.Addresses = ToWSAddressField(src.Addresses);
			dest.InstantMessages = ToWSInstantMessageField(src.InstantMessages);
			dest.CustomFields = ToWSCustomField(src.CustomFields);
			dest.Phones = ToWSStringField(src.Phones);
			dest.Emails = ToWSStringField(src.Emails);
			dest.Urls = ToWSStringField(src.Urls);
			// Passes the single Note object to the WCLongStringField overload, which reads its
			// Label, so src.Note must not be null here.
			dest.Note = ToWSStringField(src.Note);
			dest.Others = ToWSStringField(src.Others);
			dest.Dates = ToWSDateFields(src.Dates);
			dest.Birthday = ToWSDateField(src.Birthday);
			dest.OwnerName = src.OwnerName;
			// The contact Guid stamped on every image info is read from dest, so this step stays
			// after the base-entry copy at the top.
			dest.ContactImageInfos = ToWSContactImageInfo(dest.Guid, src.ImageInfo);
		}

		/// <summary>
		/// Overwrites an existing database contact with service data. The Guid is not changed, and
		/// ModifiedTimeUTC is stamped with the current time rather than taken from srcCnt.
		/// </summary>
		public static void UpdateToWCContact(this WSContact srcCnt, WCContact destCnt)
		{
			// srcCnt.CreatedTimeUTC is dereferenced without a null check, unlike in ToWCContact.
			destCnt.CreatedTimeUTC = srcCnt.CreatedTimeUTC.ToDateTime();
			destCnt.ModifiedTimeUTC = DateTime.UtcNow;

			// Every destination list must already exist, or UpdateToField throws
			// ArgumentNullException; a null source list empties the matching destination list.
			UpdateToField(srcCnt.Names		, destCnt.Names		, (WSNameField src,		WCNameField to)		=> { FillToWCNameField(to, src); });
			UpdateToField(srcCnt.Companies	, destCnt.Companies	, (WSCompanyField src,	WCCompanyField to)	=> { FillToWCCompanyField(to, src); });
			UpdateToField(srcCnt.Addresses	, destCnt.Addresses	, (WSAddressField src,	WCAddressField to)	=> { FillToWCAddressField(to, src); });
			UpdateToField(srcCnt.InstantMessages, destCnt.InstantMessages, (WSInstantMessageField src, WCInstantMessageField to) => { FillToWCInstantMessageField(to, src); });
			UpdateToField(srcCnt.CustomFields	, destCnt.CustomFields	 , (WSCustomField src, WCCustomField to) => { FillToWCCustomField(to, src); });
			UpdateToField(srcCnt.Phones		, destCnt.Phones	, (WSStringField src, WCStringField to) => { FillToWCStringField(to, src, WCCContactFieldType.Phone); });
			UpdateToField(srcCnt.Emails		, destCnt.Emails	, (WSStringField src, WCStringField to) => { FillToWCStringField(to, src, WCCContactFieldType.Email); });
			UpdateToField(srcCnt.Urls		, destCnt.Urls		, (WSStringField src, WCStringField to) => { FillToWCStringField(to, src, WCCContactFieldType.Url); });
			UpdateToField(srcCnt.Others		, destCnt.Others	, (WSStringField src, WCStringField to) => { FillToWCStringField(to, src, WCCContactFieldType.Other); });
			UpdateToField(srcCnt.Dates		, destCnt.Dates		, (WSDateField src, WCDateField to) => { FillToWCDateField(to, src, WCCContactFieldType.Date); });
			// Note is not a list, so it is created on demand and then overwritten. With allowNull,
			// a missing srcCnt.Note leaves a Note with an empty label and a null value instead of
			// failing.
			if (destCnt.Note == null) destCnt.Note = new WCLongStringField();
			FillToWCLongStringField(destCnt.Note, srcCnt.Note, WCCContactFieldType.Note, allowNull: true);
			// A null service birthday clears the database birthday; otherwise a new WCDateField
			// replaces the old one.
			UpdateWCBirthdayField(destCnt, srcCnt.Birthday);
		}

		/// <summary>
		/// Builds a new database contact from service data; null or empty lists become empty lists.
		/// </summary>
		public static WCContact ToWCContact(this WSContact src)
		{
			if (src == null)
			{
				throw new Exception(@"Critical Error, WSContact SHOULD NOT be null.");
			}

			WCContact ret = new WCContact();
			ret.Guid = src.Guid.ToGuid();
			// The creation time is required here; both null checks throw before anything is
			// returned.
			if (src.CreatedTimeUTC == null) throw new ArgumentNullException(@"The CreatedTimeUTC of WSContact MUST NOT be null.");
			ret.CreatedTimeUTC = src.CreatedTimeUTC.ToDateTime();
			ret.Names = ToWCNameField(src.Names);
			ret.Companies = ToWCCompanyField(src.Companies);
			ret.Addresses = ToWCAddressField(src.Addresses);
			ret.InstantMessages = ToWCInstantMessageField(src.InstantMessages);
			ret.CustomFields = ToWCCustomField(src.CustomFields);
			ret.Phones = ToWCStringField(src.Phones, WCCContactFieldType.Phone);
			ret.Emails = ToWCStringField(src.Emails, WCCContactFieldType.Email);
			ret.Urls = ToWCStringField(src.Urls, WCCContactFieldType.Url);
			ret.Others = ToWCStringField(src.Others, WCCContactFieldType.Other);
			// Note is set only when it carries text; an absent or empty note leaves ret.Note as
			// the WCContact constructor leaves it.
			if (src.Note != null && !string.IsNullOrEmpty(src.Note.StrValue)) ret.Note = ToWCLongStringField(src.Note, WCCContactFieldType.Note);
			ret.Dates = ToWCDateFields(src.Dates);
			// A null birthday converts to null.
			ret.Birthday = ToWCDateField(src.Birthday, WCCContactFieldType.Birthday);
			return ret;
		}		
		#endregion

		/// <summary>
		/// Makes destList mirror srcList by position and reuses existing items in place. For
		/// example, with 3 destination items and 1 source item, it removes items 1 and 2 and
		/// overwrites item 0. With 1 destination item and 3 source items, it overwrites item 0 and
		/// appends new items for 1 and 2.
		/// </summary>
		private static void UpdateToField<TSrc, TDest>(IEnumerable<TSrc> srcList, List<TDest> destList, Action<TSrc, TDest> converter)
			where TSrc : WSFieldBase
			where TDest : WCDatabase.DataModels.Field, new()
		{
			if (srcList == null)
			{
				// A null source counts as empty, so every destination item is then removed.
				srcList = new List<TSrc>();
			}

			if (destList == null)
			{
				throw new ArgumentNullException(@"The destList SHOULD NOT be null.");
			}

			var destLen = destList.Count();
			var srcLen = srcList.Count();

			var needRemoveInDest = destLen > srcLen;
			if (needRemoveInDest)
			{
				// Trims the tail first. destLen is not recomputed afterwards, but the loop only
				// visits indexes below srcLen, and those are all still present.
				destList.RemoveRange(srcLen, destLen - srcLen);
			}

			for (int i = 0; i < srcLen; i++)
			{
				// Indexes past the old destination length get a fresh TDest, filled by the
				// converter and appended.
				if (i < srcLen && i >= destLen)
				{
					var newOne = new TDest();
					var srcOne = srcList.ElementAt(i);
					converter(srcOne, newOne);
					destList.Add(newOne);
				}
				else if (i < srcLen && i < destLen)
				{
					// Indexes inside both lists reuse the existing destination object and
					// overwrite it through the converter. ElementAt walks the sequence again on
					// each call unless srcList is an indexable list.
					var toOne = destList[i];
					var fromOne = srcList.ElementAt(i);
					converter(fromOne, toOne);
				}
				else
				{
					throw new ArgumentOutOfRangeException(@"Invalid index of i.");
				}
			}
		}
		#region Common Convert
		/// <summary>
		/// Sets the service label from the database label. The match ignores case, and the map's
		/// key is returned. For example, a stored "_$&lt;HOME&gt;$_" becomes "_$&lt;home&gt;$_",
		/// and "Cell" stays "Cell".
		/// </summary>
		private static void ConvertToWSFieldBase<TDest, TSrc>(TDest dest, TSrc src)
			where TDest : WSFieldBase
			where TSrc : WCDatabase.DataModels.Field
		{
			// A null label is replaced with an empty string on the source database field itself,
			// so the comparison below cannot dereference null.
			if (ReferenceEquals(src.Label, null)) src.Label = string.Empty;
			// DefaultIfEmpty(src.Label) means an unknown label passes through unchanged instead of
			// making Single throw.
			dest.Label = _labelMap.Where(c => c.Value.ToLower().Equals(src.Label.ToLower())).Select(c => c.Key).DefaultIfEmpty(src.Label).Single();
		}

		/// <summary>
		/// Sets the database field type and label. src.Label is lowercased in place, then matched
		/// against the map keys. For example, "Cell" is stored as "cell", and a known label comes
		/// back in the map's spelling.
		/// </summary>
		private static void ConvertToField<TDest, TSrc>(TDest dest, TSrc src, WCCContactFieldType fieldType)
			where TDest : WCDatabase.DataModels.Field
			where TSrc : WSFieldBase, new()
		{
			dest.FieldType = fieldType;

			if (string.IsNullOrEmpty(src.Label))
			{
				// A null or empty label becomes an empty string on both objects, skipping the map
				// lookup.
				src.Label = string.Empty;
				dest.Label = string.Empty;
				return;
			}
			src.Label = src.Label.ToLower();
			dest.Label = _labelMap.Where(c => c.Key.ToLower().Equals(src.Label)).Select(c => c.Value).DefaultIfEmpty(src.Label).Single();
		}
		#endregion

		#region Name Field Convert
		/// <summary>
		/// Copies each name part as it is; only the label goes through the label map. Null or empty
		/// input gives an empty array.
		/// </summary>
		private static WSNameField[] ToWSNameField(List<WCNameField> src)
		{
			if (src == null || (src.Count == 0)) return new WSNameField[0];

			var retList = new List<WSNameField>();
			var wsNameField = default(WSNameField);

			foreach (var itm in src)
			{
				wsNameField = new WSNameField();
				ConvertToWSFieldBase(wsNameField, itm);

				wsNameField.FirstName = itm.FirstName;
				wsNameField.MiddleName = itm.MiddleName;
				wsNameField.LastName = itm.LastName;
				wsNameField.PhoneticFirstName = itm.PhoneticFirstName;
				wsNameField.PhoneticLastName = itm.PhoneticLastName;
				wsNameField.Prefix = itm.Prefix;
				wsNameField.Suffix = itm.Suffix;

				retList.Add(wsNameField);
			}
			return retList.ToArray();
		}

		/// <summary>
		/// Builds new database name fields through FillToWCNameField, which is also the converter
		/// UpdateToWCContact uses, so both paths treat names the same way.
		/// </summary>
		private static List<WCNameField> ToWCNameField(IEnumerable<WSNameField> src)
		{
			var retLst = new List<WCNameField>();
			if (src == null || (!src.Any())) return retLst;

			WCNameField dest = default(WCNameField);
			foreach (var itm in src)
			{
				dest = new WCNameField();
				FillToWCNameField(dest, itm);
				retLst.Add(dest);
			}
			return retLst;
		}

		/// <summary>
		/// Always tags the field as WCCContactFieldType.Name before copying the name parts.
		/// </summary>
		private static void FillToWCNameField(WCNameField to, WSNameField src)
		{
			ConvertToField(to, src, WCCContactFieldType.Name);
			to.FirstName = src.FirstName;
			to.MiddleName = src.MiddleName;
			to.LastName = src.LastName;
			to.PhoneticFirstName = src.PhoneticFirstName;
			to.PhoneticLastName = src.PhoneticLastName;
			to.Prefix = src.Prefix;
			to.Suffix = src.Suffix;
		}
		#endregion

		#region Organization Convert
		/// <summary>
		/// Mirrors ToWSNameField for company name, phonetic name, department and job title.
		/// </summary>
		private static WSCompanyField[] ToWSCompanyField(List<WCCompanyField> src)
		{
			if (src == null || (!src.Any())) return new WSCompanyField[0];

			var retList = new List<WSCompanyField>();
			var wsCompanyField = default(WSCompanyField);

			foreach (var itm in src)
			{
				wsCompanyField = new WSCompanyField();
				ConvertToWSFieldBase(wsCompanyField, itm);
				wsCompanyField.Name = itm.Name;
				wsCompanyField.PhoneticName = itm.PhoneticName;
				wsCompanyField.Department = itm.Department;
				wsCompanyField.JobTitle = itm.JobTitle;
				
				retList.Add(wsCompanyField);
			}
			return retList.ToArray();
		}

		private static List<WCCompanyField> ToWCCompanyField(IEnumerable<WSCompanyField> src)
		{
			var retLst = new List<WCCompanyField>();
			if (src == null || (!src.Any())) return retLst;

			WCCompanyField dest = default(WCCompanyField);
			foreach (var itm in src)
			{
				dest = new WCCompanyField();
				FillToWCCompanyField(dest, itm);
				retLst.Add(dest);
			}
			return retLst;
		}

		/// <summary>
		/// Tags the field as Organization; the same filler serves both new contacts and in-place
		/// updates.
		/// </summary>
		private static void FillToWCCompanyField(WCCompanyField to, WSCompanyField src)
		{
			ConvertToField(to, src, WCCContactFieldType.Organization);
			to.Name = src.Name;
			to.PhoneticName = src.PhoneticName;
			to.Department = src.Department;
			to.JobTitle = src.JobTitle;
		}
		#endregion

		#region Address Convert
		/// <summary>
		/// Converts by numeric value through Enum.ToObject, so the two language-code enums must
		/// keep matching numbers. A number with no named member in the target enum still converts,
		/// without an exception.
		/// </summary>
		private static WSLanguageCode ToWSLanguageCode(this WCCLanguageCode src)
		{
			return (WSLanguageCode)Enum.ToObject(typeof(WSLanguageCode), src);
		}

		private static WCCLanguageCode ToWCCLanguageCode(this WSLanguageCode src)
		{
			return (WCCLanguageCode)Enum.ToObject(typeof(WCCLanguageCode), src);
		}

		/// <summary>
		/// Copies address parts as they are (ZIP becomes Zip); the format and language code are
		/// translated separately.
		/// </summary>
		private static WSAddressField[] ToWSAddressField(List<WCAddressField> src)
		{
			if (src == null || (!src.Any())) return new WSAddressField[0];
			var retLst = new List<WSAddressField>();
			WSAddressField ret = default(WSAddressField);
			foreach (var itm in src)
			{
				ret = new WSAddressField();
				ConvertToWSFieldBase(ret, itm);

				ret.City = itm.City;
				ret.Country = itm.Country;
				ret.CountryCode = itm.CountryCode;
				ret.State = itm.State;
				ret.Street = itm.Street;
				ret.Zip = itm.ZIP;
				ret.GPS = itm.GPS;
				// A database format missing from _addrFormatMap becomes
				// WSAddressFormatType.Undefined.
				ret.Format = _addrFormatMap.Where(c => c.Value.Equals(itm.FormatType)).Select(c => c.Key).DefaultIfEmpty(WSAddressFormatType.Undefined).Single();
				ret.LangCode = ToWSLanguageCode(itm.LangCode);
				retLst.Add(ret);
			}
			return retLst.ToArray();
		}

		private static List<WCAddressField> ToWCAddressField(IEnumerable<WSAddressField> src)
		{
			var retLst = new List<WCAddressField>();
			if (src == null || (!src.Any())) return retLst;
			var ret = default(WCAddressField);
			foreach (var itm in src)
			{
				ret = new WCAddressField();
				FillToWCAddressField(ret, itm);
				retLst.Add(ret);
			}
			return retLst;
		}

		private static void FillToWCAddressField(WCAddressField to, WSAddressField src)
		{
			ConvertToField(to, src, WCCContactFieldType.Address);
			to.Street = src.Street;
			to.State = src.State;
			to.ZIP = src.Zip;
			to.CountryCode = src.CountryCode;
			to.Country = src.Country;
			to.City = src.City;
			to.GPS = src.GPS;
			// Any service format without an entry, including Undefined, is stored as
			// WCCAddressFormatType.None.
			to.FormatType = _addrFormatMap.Where(c => c.Key.Equals(src.Format)).Select(c => c.Value).DefaultIfEmpty(WCCAddressFormatType.None).Single();
			to.LangCode = ToWCCLanguageCode(src.LangCode);
		}
		#endregion

		#region Instant Messaging Convert
		/// <summary>
		/// Only fields whose Service is a known value in _imServMap are sent; others are skipped
		/// silently, so the output array can be shorter than the input.
		/// </summary>
		private static WSInstantMessageField[] ToWSInstantMessageField(List<WCInstantMessageField> src)
		{
			if (src == null || (!src.Any())) return new WSInstantMessageField[0];
			var retList = new List<WSInstantMessageField>();
			var wsInstantMessageField = default(WSInstantMessageField);
			foreach (var itm in src)
			{
				// An exact, case-sensitive value check. Because of it, the Single lookup below
				// always finds exactly one entry.
				var validType = _imServMap.ContainsValue(itm.Service);
				if (!validType)
				{
					continue;
				}

				wsInstantMessageField = new WSInstantMessageField();
				ConvertToWSFieldBase(wsInstantMessageField, itm);
				// The label is cleared after the base conversion, so instant-message fields never
				// carry a label towards the service.
				wsInstantMessageField.Label = string.Empty;
				wsInstantMessageField.User = itm.User;
				wsInstantMessageField.Service = _imServMap.Where(c => c.Value.Equals(itm.Service))
					.Select(c => c.Key)
					.Single();
				retList.Add(wsInstantMessageField);
			}

			return retList.ToArray();
		}

		/// <summary>
		/// Keeps only the fields that FillToWCInstantMessageField accepts, so rejected entries
		/// leave no blank rows.
		/// </summary>
		private static List<WCInstantMessageField> ToWCInstantMessageField(IEnumerable<WSInstantMessageField> src)
		{
			var retLst = new List<WCInstantMessageField>();
			if (src == null || (!src.Any())) return retLst;
			var dest = default(WCInstantMessageField);
			foreach (var itm in src)
			{
				dest = new WCInstantMessageField();
				// A false result means dest is thrown away, not added.
				if (FillToWCInstantMessageField(dest, itm))
				{
					retLst.Add(dest);
				}
			}
			return retLst;
		}

		/// <summary>
		/// Returns false, leaving `to` untouched, when src is null, Service or User is null or
		/// empty, or Service is not a key in _imServMap. In UpdateToWCContact the return value is
		/// ignored, so a rejected entry leaves a fresh or reused item as it was.
		/// </summary>
		private static bool FillToWCInstantMessageField(WCInstantMessageField to, WSInstantMessageField src)
		{
			var invalidData = src == null || string.IsNullOrEmpty(src.Service) || string.IsNullOrEmpty(src.User);
			if (invalidData)
			{
				return false;
			}

			var validType = _imServMap.ContainsKey(src.Service);
			if (!validType)
			{
				return false;
			}

			// The type and label are written only after validation has passed.
			ConvertToField(to, src, WCCContactFieldType.IM);
			to.User = src.User;
			to.Service = _imServMap.Where(c => c.Key.Equals(src.Service)).Select(c => c.Value).Single();
			return true;
		}

		#endregion

		#region String Field Convert
		/// <summary>
		/// Converts each database string field through the single-field overload; null or empty
		/// input gives an empty array.
		/// </summary>
		private static WSStringField[] ToWSStringField(List<WCStringField> src)
		{
			if (src == null || (!src.Any())) return new WSStringField[0];
			var retList = new List<WSStringField>();
			WSStringField retStringField = null;
			foreach (var itm in src)
			{
				retStringField = ToWSStringField(itm);
				retList.Add(retStringField);
			}
			return retList.ToArray();
		}

		/// <summary>
		/// Same conversion as the WCStringField overload, but for the long-string type used by
		/// Note.
		/// </summary>
		private static WSStringField ToWSStringField(WCLongStringField src)
		{
			var ret = new WSStringField();
			ConvertToWSFieldBase(ret, src);
			ret.StrValue = src.Value;
			return ret;
		}

		private static WSStringField ToWSStringField(WCStringField src)
		{
			var ret = new WSStringField();
			ConvertToWSFieldBase(ret, src);
			ret.StrValue = src.Value;
			return ret;
		}

		/// <summary>
		/// Builds one database field per service field, all tagged with the given fieldType (Phone,
		/// Email, Url or Other).
		/// </summary>
		private static List<WCStringField> ToWCStringField(IEnumerable<WSStringField> src, WCCContactFieldType fieldType)
		{
			var retLst = new List<WCStringField>();

			if (src == null || (!src.Any())) return retLst;

			WCStringField retStrField = null;
			foreach (var itm in src)
			{
				retStrField = ToWCStringField(itm, fieldType);
				if (retStrField != null)
				{
					retLst.Add(retStrField);
				}
			}
			return retLst;
		}

		private static WCStringField ToWCStringField(WSStringField src, WCCContactFieldType fieldType)
		{
			var dest = new WCStringField();
			FillToWCStringField(dest, src, fieldType);
			return dest;
		}

		/// <summary>
		/// allowNull replaces a null src with an empty WSStringField, which gives an empty label
		/// and a null value. Without it, src must not be null, because ConvertToField reads its
		/// label.
		/// </summary>
		private static void FillToWCStringField(WCStringField dest, WSStringField src, WCCContactFieldType fieldType, bool allowNull = false)
		{
			if (src == null)
			{
				if (allowNull)
				{
					src = new WSStringField();
				}
			}

			ConvertToField(dest, src, fieldType);
			dest.Value = src.StrValue;
		}

		/// <summary>
		/// Used only when the note has text, so src is never null on that path.
		/// </summary>
		private static WCLongStringField ToWCLongStringField(WSStringField src, WCCContactFieldType fieldType)
		{
			var dest = new WCLongStringField();
			ConvertToField(dest, src, fieldType);
			dest.Value = src.StrValue;
			return dest;
		}

		/// <summary>
		/// The long-string form of FillToWCStringField, used by UpdateToWCContact for Note with
		/// allowNull set.
		/// </summary>
		private static void FillToWCLongStringField(WCLongStringField dest, WSStringField src, WCCContactFieldType fieldType, bool allowNull = false)
		{
			if (src == null)
			{
				if (allowNull)
				{
					src = new WSStringField();
				}
			}

			ConvertToField(dest, src, fieldType);
			dest.Value = src.StrValue;
		}
		#endregion

		#region Date Field Convert
		/// <summary>
		/// Wraps each stored DateTime in a WSDateTime and converts the label; null or empty input
		/// gives an empty array.
		/// </summary>
		private static WSDateField[] ToWSDateFields(List<WCDateField> src)
		{
			if (src == null || (src.Count == 0)) return new WSDateField[0];

			var retList = new List<WSDateField>();
			var wsDateField = default(WSDateField);

			foreach (var itm in src)
			{
				wsDateField = new WSDateField();
				ConvertToWSFieldBase(wsDateField, itm);
				wsDateField.DateValue = new WSDateTime(itm.DateTime);
				retList.Add(wsDateField);
			}
			return retList.ToArray();
		}

		/// <summary>
		/// Single-date form used for the birthday; null maps to null rather than to an empty field.
		/// </summary>
		private static WSDateField ToWSDateField(WCDateField src)
		{
			if (src == null)
			{
				return null;
			}
			var retWsDateField = new WSDateField();
			ConvertToWSFieldBase(retWsDateField,src);
			retWsDateField.DateValue = new WSDateTime(src.DateTime);
			return retWsDateField;
		}

		/// <summary>
		/// Returns null for null input; otherwise tags the field with the given type, which is
		/// Birthday when called from ToWCContact.
		/// </summary>
		private static WCDateField ToWCDateField(WSDateField src, WCCContactFieldType type)
		{
			if (src == null)
			{
				return null;
			}
			var dest = new WCDateField();
			FillToWCDateField(dest, src, type);
			return dest;
		}

		/// <summary>
		/// Every entry of the date list is tagged as WCCContactFieldType.Date, whatever its label.
		/// </summary>
		private static List<WCDateField> ToWCDateFields(IEnumerable<WSDateField> src)
		{
			var retLst = new List<WCDateField>();
			if (src == null || (!src.Any())) return retLst;
			WCDateField dest = default(WCDateField);
			foreach (var itm in src)
			{
				dest = new WCDateField();
				FillToWCDateField(dest, itm, WCCContactFieldType.Date);
				retLst.Add(dest);
			}
			return retLst;
		}

		/// <summary>
		/// Replaces the birthday with a new field rather than updating the old one; a null src
		/// clears it.
		/// </summary>
		private static void UpdateWCBirthdayField(WCContact toCnt, WSDateField src)
		{
			if (src == null)
			{
				toCnt.Birthday = null;
				return;
			}

			var to = new WCDateField();
			ConvertToField(to, src, WCCContactFieldType.Birthday);
			// src.DateValue is dereferenced without a null check, so a birthday must carry a date
			// value.
			to.DateTime = src.DateValue.ToDateTime();
			toCnt.Birthday =  to;
		}

		/// <summary>
		/// Shared by the date list and the birthday paths; the caller chooses the field type.
		/// </summary>
		private static void FillToWCDateField(WCDateField to, WSDateField src, WCCContactFieldType type)
		{
			ConvertToField(to, src, type);
			to.DateTime = src.DateValue.ToDateTime();
		}
		#endregion

		#region Custom Field Convert
		/// <summary>
		/// Only the custom Guid and value are copied; the label map is not used here, so custom
		/// fields carry no label towards the service.
		/// </summary>
		private static WSCustomField[] ToWSCustomField(List<WCCustomField> src)
		{
			if (src == null || (src.Count == 0)) return new WSCustomField[0];
			var retList = new List<WSCustomField>();
			var wsCustomField = default(WSCustomField);
			foreach (var itm in src)
			{
				wsCustomField = new WSCustomField();
				wsCustomField.CustomGuid = new WSGuid(itm.CustomGuid);
				wsCustomField.StrValue = itm.Value;

				retList.Add(wsCustomField);
			}
			return retList.ToArray();
		}

		private static List<WCCustomField> ToWCCustomField(IEnumerable<WSCustomField> src)
		{
			var retLst = new List<WCCustomField>();
			if (src == null || !src.Any()) return retLst;
			WCCustomField dest = default(WCCustomField);
			foreach (var itm in src)
			{
				dest = new WCCustomField();
				FillToWCCustomField(dest, itm);
				retLst.Add(dest);
			}
			return retLst;
		}

		private static void FillToWCCustomField(WCCustomField to, WSCustomField src)
		{
			ConvertToField(to, src, WCCContactFieldType.Custom);
			// A missing CustomGuid is stored as the Guid of WSGuid.Empty instead of throwing.
			to.CustomGuid = (src.CustomGuid ?? WSGuid.Empty).ToGuid();
			to.Value = src.StrValue;
		}
		#endregion 

		#region WSContactImageInfo Convert
		/// <summary>
		/// Builds one image info per database image field and stamps each with the given contact
		/// Guid. Null or empty input gives an empty array.
		/// </summary>
		private static WSContactImageInfo[] ToWSContactImageInfo(WSGuid contactGuid, List<WCImageField> imageInfos)
		{

			var ret = new List<WSContactImageInfo>();
			if (imageInfos == null || (!imageInfos.Any())) return ret.ToArray();
			WSContactImageInfo tmpWsContactImage = default(WSContactImageInfo);
			foreach (var imgField in imageInfos)
			{
				tmpWsContactImage = new WSContactImageInfo();
				imgField.UpdateToWSBaseEntry(tmpWsContactImage);
				tmpWsContactImage.SHA1 = imgField.SHA1;
				tmpWsContactImage.ContactGuid = contactGuid;
				// The image type is translated by WSContactImageExtension rather than by a map in
				// this class.
				tmpWsContactImage.ImageType = WSContactImageExtension.ToWSImageType(imgField.ImageType);
				tmpWsContactImage.RecognizeLanguage = imgField.RecognizeLanguage;

				ret.Add(tmpWsContactImage);
			}
			return ret.ToArray();
		}
		#endregion

		#region WSContactEvent Convert Related
		/// <summary>
		/// Copies attachment metadata, mapping AttachedFilePath to FilePath; null or empty input
		/// gives an empty array.
		/// </summary>
		private static WSContactEventAttachment[] ToWSContactEventAttachments(List<WCEventAttachment> attachments)
		{
			var ret = new List<WSContactEventAttachment>();
			if (attachments == null || !attachments.Any())
			{
				return ret.ToArray();
			}

			WSContactEventAttachment tmpAttach = null;
			foreach (var attach in attachments)
			{
				tmpAttach = new WSContactEventAttachment()
				{
					Guid = new WSGuid(attach.Guid),
					IsDeleted = attach.IsDeleted,
					ModifiedTimeUTC = new WSDateTime(attach.ModifiedTimeUTC),
					FilePath = attach.AttachedFilePath,
					OriginFilename = attach.OriginFilename,
				};
				ret.Add(tmpAttach);
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Copies image metadata and passes RawData through as ThumbnailRawData; null or empty
		/// input gives an empty array.
		/// </summary>
		private static WSContactEventImage[] ToWSContactEventImages(List<WCEventImage> images)
		{
			var ret = new List<WSContactEventImage>();
			if (images == null || !images.Any())
			{
				return ret.ToArray();
			}

			WSContactEventImage tmpImage = null;
			foreach (var image in images)
			{
				tmpImage = new WSContactEventImage()
				{
					Guid = new WSGuid(image.Guid),
					IsDeleted = image.IsDeleted,
					ModifiedTimeUTC = new WSDateTime(image.ModifiedTimeUTC),
					FilePath = image.ImageFilePath,
					ThumbnailRawData = image.RawData,
				};
				ret.Add(tmpImage);
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Converts each event through ToWSContactEvent with the same contact Guid; null or empty
		/// input gives an empty array.
		/// </summary>
		private static WSContactEvent[] ToWSContactEvents(List<WCEventField> events, WSGuid contactGuid)
		{
			var ret = new List<WSContactEvent>();
			if (events == null || !events.Any())
			{
				return ret.ToArray();
			}

			WSContactEvent tmpEvt = null;
			foreach (var evt in events)
			{
				tmpEvt = ToWSContactEvent(evt, contactGuid);
				ret.Add(tmpEvt);
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Builds one service event, and its nested attachment and image arrays are converted by
		/// the two helpers above, each falling back to an empty array.
		/// </summary>
		private static WSContactEvent ToWSContactEvent(WCEventField evt, WSGuid contactGuid)
		{
			return new WSContactEvent()
			{
				Guid = new WSGuid(evt.Guid),
				ContactGuid = contactGuid,
				IsDeleted = evt.IsDeleted,
				CreatedTimeUTC = new WSDateTime(evt.CreatedTimeUTC),
				ModifiedTimeUTC = new WSDateTime(evt.ModifiedTimeUTC),
				ContentText = evt.TextContent,
				Attachments = ToWSContactEventAttachments(evt.Attachments),
				Images = ToWSContactEventImages(evt.Images),
			};
		}
		#endregion

	}
}
