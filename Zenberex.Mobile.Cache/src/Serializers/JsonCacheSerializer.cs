/*
 * Converts cache values between objects and JSON text with Newtonsoft.Json. The byte methods only
 * wrap the string ones, encoding or decoding that text as UTF-8, so bytes from SerializeObject
 * read back through DeserializeObject.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Zenberex.Mobile.Cache.Serializers
{
    /// <summary>
    /// Turns objects into JSON text and back; as bytes, that text in UTF-8.
    /// </summary>
    public class JsonCacheSerializer : ICacheSerializer
    {
        public T DeserializeObject<T>(byte[] data) where T : class
        {
            return DeserializeObjectFromString<T>(Encoding.UTF8.GetString(data));
        }

        public byte[] SerializeObject<T>(T data) where T : class
        {
            return Encoding.UTF8.GetBytes(SerializeObjectToString(data));
        }

        public T DeserializeObjectFromString<T>(String data) where T : class
        {
            // A JSON null comes back as null.
            return JsonConvert.DeserializeObject<T>(data);
        }

        public String SerializeObjectToString<T>(T data) where T : class
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
