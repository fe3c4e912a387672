namespace Zenberex.Mobile.Cache.Serializers
{
    /// <summary>
    /// Converts objects to and from byte arrays or strings for storage in a cache.
    /// Implementations turn objects into bytes or strings and back for StoreObject and ReadObject.
    /// </summary>
    public interface ICacheSerializer
    {
        T DeserializeObject<T>(byte[] data) where T : class;
        byte[] SerializeObject<T>(T data) where T : class;

        T DeserializeObjectFromString<T>(string data) where T : class;
        string SerializeObjectToString<T>(T data) where T : class;
    }
}
