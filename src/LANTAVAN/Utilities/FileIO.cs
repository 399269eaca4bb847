using System.Text.Json;

namespace LANTAVAN.Utilities
{
    /// <summary>
    /// Turns the game's structs and classes into bytes or text and back, by their fields.
    /// </summary>
    public static class FileIO
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static byte[] SerializeToBytes(object data)
        {
            return JsonSerializer.SerializeToUtf8Bytes(data, data.GetType(), Options);
        }

        public static T Deserialize<T>(byte[] data)
        {
            return JsonSerializer.Deserialize<T>(data, Options);
        }

        public static string SerializeToString(object data)
        {
            return JsonSerializer.Serialize(data, data.GetType(), Options);
        }
    }
}
