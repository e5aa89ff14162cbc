using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using System.Data.Entity;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>WCCCustomField object description</summary>
    [Table("WCCCustomField")]
    public class WCCCustomFieldSetting
    {
        /// <summary>Guid of custom field</summary>
        [Key]
        public Guid Guid { get; set; }

        /// <summary>Name of field</summary>
        [Index(IsUnique=true)]
        [MaxLength(256)]
        public string FieldName { get; set; }

        /// <summary>
        /// The sample seeder sets only the keyword and language, leaving IsRecog false.
        /// </summary>
        public bool IsRecog { get; set; }
        public string KeywordRecog { get; set; }
        public int KeywordLang { get; set; }

        /// <summary>Creates a custom field setting with a new GUID</summary>
        public WCCCustomFieldSetting()
        {
            // The GUID is set in the constructor so the key is known before saving.
            Guid = SequentialGuid.NewGuid();
        }
    }
}
