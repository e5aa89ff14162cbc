/*
 * Maps registered servers and their key/value items to tt_server_info and tt_server_info_item.
 * Each item stores one value as BSON bytes together with the Base64 MD5 of those bytes. A server
 * looks up items by key and creates one on the first write. It returns deserialized values on
 * read, and it compares a stored digest with a fresh one to detect an unchanged value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using WSJobService.Model.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace WSJobService.Model
{
    [Table("tt_server_info")]
    public class TTServerInfo
    {
        [Key]
        public long Id { get; set; }
        [Index(IsUnique = true)]
        [MaxLength(128)]
        public string ServerGuid { get; set; }

        public DateTime RegisterTimeUTC { get; set; }

        public virtual HashSet<TTServerInfoItem> ServerInfoItemSet { get; set; }

        public TTServerInfo()
        {
            // New objects get the current UTC time here. Entities the context loads from the
            // database get the stored value, which is set after this constructor runs.
            RegisterTimeUTC = DateTime.UtcNow;

            ServerInfoItemSet = new HashSet<TTServerInfoItem>();
        }

        internal void SetKeyValue<T>(string key, T val)
        {
            // SingleOrDefault throws if two items share a key. The unique index on ServerId and
            // Key allows at most one stored row per key.
            TTServerInfoItem item = ServerInfoItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if(item==null)
            {
                item = new TTServerInfoItem();
                item.Key = key;
                ServerInfoItemSet.Add(item);
            }
            // An existing item is overwritten in place, so its row and Id stay the same.
            item.SetValue(val);
        }

        internal T GetKeyValue<T>(string key)
        {
            TTServerInfoItem item = ServerInfoItemSet.SingleOrDefault(obj => obj.Key.Equals(key));
            if (item == null)
            {
                // A missing key gives the type's default value, for example null for a class or 0
                // for an int.
                return default(T);
            }

            return item.GetValue<T>();
        }

        internal bool IsKeyEquals(string key, string md5)
        {
            // Returns true only when an item with this key exists and its stored digest equals the
            // given one.
            bool res = ServerInfoItemSet.Any(obj => obj.Key.Equals(key) && obj.MD5.Equals(md5));
            return res;
        }
    }

    [Table("tt_server_info_item")]
    public class TTServerInfoItem
    {
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// ServerId and Key together form the unique idx_server_item index, so each server has at
        /// most one item per key.
        /// </summary>
        [ForeignKey("Server")]
        [Index("idx_server_item", Order = 0, IsUnique = true)]
        public long ServerId { get; set; }
        public virtual TTServerInfo Server { get; set; }

        [Index("idx_server_item", Order = 1, IsUnique = true)]
        [MaxLength(128)]
        public string Key { get; set; }

        public byte[] Bytes { get; set; }

        /// <summary>
        /// The database updates this row version on every write, and Entity Framework checks it as
        /// a concurrency token.
        /// </summary>
        [Timestamp]
        public byte[] _db_row_version { get; set; }

        public string MD5 { get; set; }

        internal void SetValue<T>(T val)
        {
            using (MemoryStream ms1 = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms1))
                {
                    JsonSerializer serial = new JsonSerializer();
                    serial.Serialize(writer, val);

                    Bytes = ms1.ToArray();

                    // The digest is taken over exactly the stored bytes, so it equals
                    // TTMD5.CalculateMD5 of the same value. IsKeyEquals relies on this match.
                    MD5 = TTMD5.CalculateMD5(Bytes);
                }
            }
        }

        internal T GetValue<T>() 
        {
            // An item whose value was never set reads back as default(T).
            if (Bytes == null)
            {
                return default(T);
            }

            using (MemoryStream ms2 = new MemoryStream(Bytes))
            {
                using (BsonReader reader = new BsonReader(ms2))
                {
                    JsonSerializer serial = new JsonSerializer();
                    return serial.Deserialize<T>(reader);
                }
            }
        }
    }
}
