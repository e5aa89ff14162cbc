using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalreRix;
using Newtonsoft.Json;

namespace WCDatabase.Models
{
    /// <summary>
    /// One server setting: a unique key and a JSON value. Secure values (SMTP settings, the
    /// registration text) are stored AES-encrypted through GalreRix.AESJson.
    /// </summary>
    [Table("WCCDbInfo")]
    public class DbInfo
    {
        [Key]
        public long Id { get; set; }

        [Column("dbKey")]
        [MaxLength(WCStringLength.DbInfoKey)]
        [Index(IsUnique = true)]
        public string Key { get; set; }

        [Column("dbValue")]
        public string Value { get; set; }

        public void SetValue<T>(T value)
        {
            Value = JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// A missing value reads as the type's default.
        /// </summary>
        public T GetValue<T>()
        {
            if (string.IsNullOrEmpty(Value))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Value);
        }

        public void SecureSetValue<T>(T value)
        {
            Value = new AESJson().EncodeTo(value);
        }

        public T SecureGetValue<T>()
        {
            if (string.IsNullOrEmpty(Value))
            {
                return default(T);
            }
            return new AESJson().DecodeFrom<T>(Value);
        }

        public bool IsValueEqual<T>(T value)
        {
            return string.Equals(Value, JsonConvert.SerializeObject(value));
        }

        public bool IsSecureValueEqual<T>(T value)
        {
            return string.Equals(JsonConvert.SerializeObject(SecureGetValue<T>()), JsonConvert.SerializeObject(value));
        }
    }
}
