/*
 * Defines the exception raised when requested data is absent; besides the standard constructors,
 * one takes an ErrorType and picks its message from a static table of resource strings. The alias
 * members share values with the NotFound members, so they reach the same table entries.
 */
using System;
using System.Collections.Generic;

namespace WCException
{
    /// <summary>
    /// 데이터를 찾을 수 없을때 발생 시키는 Exception
    /// </summary>
    [Serializable]
    public class WCDataNotFoundException : WCBaseException
    {
        public WCDataNotFoundException()
        {
        }

        public WCDataNotFoundException(string message)
            : base(message)
        {
        }
        public WCDataNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Built once at type initialization, with one key per distinct enum value; adding an alias
        /// as a key would duplicate a key, make the initializer throw and leave the type unusable.
        /// </summary>
        static readonly Dictionary<ErrorType, string> _msg = new Dictionary<ErrorType, string>()
        {
            { ErrorType.Undefined, WCResources.Resource.IDS_Error_Undefined_Msg },
            { ErrorType.ContactNotFound, WCResources.Resource.IDS_Error_CardNotFound_Msg },
            { ErrorType.CategoryNotFound, WCResources.Resource.IDS_Error_CategoryNotFound_Msg },
            { ErrorType.FavoriteContactNotFound, WCResources.Resource.IDS_Error_MyCardNotFound_Msg },
            { ErrorType.FavoriteCategoryNotFound, WCResources.Resource.IDS_Error_MyCategoryNotFound_Msg }
        };

        /// <summary>
        /// Error Type 열거형
        /// </summary>
        public enum ErrorType
        {
            Undefined                       = 0x00,
            ContactNotFound                 = 0x01,
            CategoryNotFound                = 0x02,
            FavoriteContactNotFound         = 0x03,
            FavoriteCategoryNotFound        = 0x04,

            // Names the web site (018) uses for the kinds above.
            Contact                         = ContactNotFound,
            CARD                            = ContactNotFound,
            Category                        = CategoryNotFound,
        }

        /// <summary>
        /// The lookup goes by value, so ErrorType.CARD (0x01) gets the ContactNotFound text; a
        /// value with no entry, such as a cast 0x05, throws KeyNotFoundException before the base
        /// constructor runs.
        /// </summary>
        public WCDataNotFoundException(ErrorType errType)
            : base(_msg[errType])
        {
        }
    }
}
