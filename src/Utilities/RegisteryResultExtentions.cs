using System.Security.Cryptography;
using System.Text;

namespace EvriRex.Utilities
{
    /// <summary>
    /// The data encoding of the licence answers and of the licence values stored on the device:
    /// "stamp|text" XOR-ed with a key and written as base64. Decode gives [stamp, text].
    /// </summary>
    public static class RegisteryResultExtentions
    {
        public const string DefaultKey = "ENCODING_KEY_PLACEHOLDER";

        public static string Encode(this string text, string key = DefaultKey)
        {
            var bytes = Encoding.UTF8.GetBytes($"{DateTime.UtcNow:yyyyMMddHHmmss}|{text}");
            return Convert.ToBase64String(Xor(bytes, key));
        }

        public static string[] Decode(this string text, string key = DefaultKey)
        {
            var bytes = Xor(Convert.FromBase64String(text), key);
            return Encoding.UTF8.GetString(bytes).Split('|', 2);
        }

        private static byte[] Xor(byte[] bytes, string key)
        {
            var mask = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? DefaultKey));
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= mask[i % mask.Length];
            return bytes;
        }
    }

    public static class Base64Checker
    {
        public static bool IsBase64String(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && Convert.TryFromBase64String(text, new byte[text.Length], out _);
        }
    }

    public static class DateTimeExtentions
    {
        /// <summary>
        /// The ISO 8601 week of the year.
        /// </summary>
        public static int GetWeeNumber(DateTime date)
        {
            return System.Globalization.ISOWeek.GetWeekOfYear(date);
        }
    }
}
