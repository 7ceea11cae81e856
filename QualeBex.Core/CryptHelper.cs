/*
 * Hashes text into lowercase hex strings, checks text against such a hash, and builds random
 * strings of upper-case letters and digits from a cryptographic generator. VerifyHash recomputes
 * the hash through GetHash, so both sides must use the same algorithm type.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace QualeBex.Core
{
    public class CryptHelper
    {
        public static string GetHash(HashAlgorithm hashAlgorithm, string input)
        {
            // Text is encoded as UTF-8 before hashing, and each byte becomes two lowercase hex
            // digits, so SHA-256 gives 64 characters.
            byte[] data = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                builder.Append(data[i].ToString("x2"));
            }
            return builder.ToString();
        }

        public static bool VerifyHash(HashAlgorithm hashAlgorithm, string input, string hash)
        {
            string hashOfInput = GetHash(hashAlgorithm, input);
            return StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0;
        }

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] result = new char[length];
            // With 36 symbols, 256 % 36 is 4, so limit is 252; bytes 252 to 255 are drawn again,
            // leaving 7 byte values per symbol so each symbol is equally likely.
            int limit = 256 - (256 % chars.Length);
            byte[] buffer = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    do
                    {
                        rng.GetBytes(buffer);
                    } while (buffer[0] >= limit);
                    result[i] = chars[buffer[0] % chars.Length];
                }
            }
            return new string(result);
        }
    }
}
