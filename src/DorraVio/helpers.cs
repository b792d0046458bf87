using System.Security.Cryptography;
using System.Text;

namespace DorraVio
{
    public static class helpers
    {
        private const string digits = "0123456789";
        private const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// A random key of the given length: letters and digits, or digits only.
        /// </summary>
        public static string GetUniqueKey(int length, bool alphaNumeric)
        {
            string characters = alphaNumeric ? letters + digits : digits;
            StringBuilder key = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                key.Append(characters[RandomNumberGenerator.GetInt32(characters.Length)]);
            }
            return key.ToString();
        }
    }
}
