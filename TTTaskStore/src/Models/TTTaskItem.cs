/*
 * Stores one keyed entry of a task, either as BSON in Bytes or as encrypted JSON text in Value.
 * SetValue and GetValue round-trip a typed value through BSON, and SetSecret and GetSecret
 * round-trip one through JSON and AES, with a key and IV shared by every instance. Each getter
 * reads only the column its setter writes, returning the type's default when that column is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using GalreRix;

namespace TTTaskStore.Models
{
	[Table("tt_task_item")]
	public class TTTaskItem
	{
		private const string _key = "AES256_KEY_PLACEHOLDER";
		private static readonly AES256Cipher _aes = new AES256Cipher();
		//AES cbc iv
		private static readonly byte[] _iv = new byte[] { 0x26, 0x0e, 0x6d, 0x47, 0xaa, 0x8d, 0x72, 0x8a,0x37, 0x68, 0x1b, 0x2e, 0x8b, 0x9e, 0x46, 0x52 };

		//Note: In this object the value and bytes are only one of them has the content , therefore
		//      it's a space-wasting object.
		[Key]
		public long Id {get;set;}

		[Index("idx_task_and_task_item", Order = 1, IsUnique = true)]
		[MaxLength(256)]
		public string Key {get;set;}

		//理论上存储string都没有问题
		public string Value {get;set;}

		//如果要存储一些二进制的数据，得使用这个
		public byte[] Bytes {get;set;}

		/// <summary>
		/// With Key this forms one unique index, TaskId first, so a key occurs at most once per
		/// task.
		/// </summary>
		[Index("idx_task_and_task_item", Order = 0, IsUnique = true)]
		[ForeignKey("Task")]
		public long TaskId {get;set;}
		public virtual TTTask Task {get;set;}


		public void SetValue<T>(T val)
		{
			using (var ms = new MemoryStream()) {
				using (BsonWriter bw = new BsonWriter(ms)) {
					JsonSerializer ser = new JsonSerializer();
					// BSON holds no bare value at its root, so a plain value is kept in a one-item array.
					ser.Serialize(bw, ser.ContractResolver.ResolveContract(typeof(T)) is JsonPrimitiveContract ? (object)new[] { val } : val);
					Bytes = ms.ToArray();
				}
			}
		}

		public T GetValue<T>()
		{
			// Null or empty Bytes yields default, e.g. 0 for int or null for string.
			if (Bytes == null || !Bytes.Any()) {
				return default(T);
			}

			using (var ms = new MemoryStream(Bytes)) {
				using (BsonReader br = new BsonReader(ms)) {
					JsonSerializer ser = new JsonSerializer();
					var contract = ser.ContractResolver.ResolveContract(typeof(T));
					// This must match how SetValue wrote: arrays and wrapped primitives have an
					// array root, and other objects have a document root.
					br.ReadRootValueAsArray = contract is JsonArrayContract || contract is JsonPrimitiveContract;
					if (contract is JsonPrimitiveContract) {
						// Unwraps the one-item array that SetValue built.
						return ser.Deserialize<T[]>(br)[0];
					}
					T obj = ser.Deserialize<T>(br);
					return obj;
				}
			}
		}

		public void SetSecret<T>(T val)
		{
			string jsonStr = JsonConvert.SerializeObject(val);
			// Base64 output lets the ciphertext fit the string column.
			this.Value = _aes.EncodeToBase64String(jsonStr, _key, _iv);
		}

		public T GetSecret<T>()
		{
			// An empty Value returns default instead of being decrypted.
			if (string.IsNullOrEmpty(this.Value)) {
				return default(T);
			}

			string jsonStr = _aes.DecodeFromBase64String(this.Value, _key, _iv);
			return JsonConvert.DeserializeObject<T>(jsonStr);
		}
	}
}
