using System;
using Newtonsoft.Json;

namespace Zenberex.Mobile.Cache.Serializers
{
    /// <summary>
    /// Converts objects to and from byte arrays or strings for storage in a cache.
    /// </summary>
    public interface ICacheSerializer
    {
        T DeserializeObject<T>(byte[] data) where T : class;
        byte[] SerializeObject<T>(T data) where T : class;

        T DeserializeObjectFromString<T>(String data) where T : class;
        String SerializeObjectToString<T>(T data) where T : class;
    }
}
