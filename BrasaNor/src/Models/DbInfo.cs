/*
 * A key/value row in the db_info table whose value is kept as JSON text. SetValue serializes any
 * value into Value, and GetValue parses it back, giving the type's default when Value is null or
 * empty. Keys are unique and up to 64 characters long, and the JSON text may be up to 256
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace BrasaNor.Models
{
    [Table("db_info")]
    public class DbInfo
    {
        /// <summary>
        /// Reserved keys that WCXFDbContent uses for its DbVersion and DbCreatedTimeUTC properties.
        /// </summary>
        internal const string KeyVersion = "_ver";
        internal const string KeyCreatedTime = "_ct";

        public int Id { get; set; }
        [Column("k")]
        [MaxLength(64)]
        [Index(IsUnique = true)]
        public string Key { get; set; }
        [Column("v")]
        [MaxLength(256)]
        public string Value { get; set; }
        /// <summary>
        /// 必须要显示地给出无参的构造函数, (不能靠编译器自动生成)
        /// </summary>
        public DbInfo()
        {

        }
        public DbInfo(string key)
        {
            Key = key;
        }
        public void SetValue<T>(T val)
        {
            Value = JsonConvert.SerializeObject(val);
        }
        public T GetValue<T>()
        {
            if (string.IsNullOrEmpty(Value))
            {
                // For example, an int read from an empty row gives 0, and a DateTime gives
                // DateTime.MinValue.
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Value);
        }
    }
}
