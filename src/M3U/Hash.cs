/*
 * Provides MD5, SHA-1 and SHA-256 digests of strings as hex text, plus random strings drawn from a
 * given character set. Each public hash method encodes the input as UTF-8, hashes it in GetHash,
 * turns it into hex through HexDigest, and can shorten the result. If the input is null or empty,
 * or hashing throws, the caller's default value is returned.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using libmpv.Extensions;

namespace belreren.M3U
{
    public class Hash
    {
        public Hash()
        {
        }

        /// <summary>
        /// All RandomGenerator calls share this one instance.
        /// </summary>
        private static readonly Random Random = new Random();
        /// <summary>
        /// Each of the size characters is picked independently from chars, so characters can
        /// repeat. An empty chars string with a nonzero size throws.
        /// </summary>
        public static string RandomGenerator(int size, string chars)
        {
            char[] chArray = new char[size];
            for (int index = 0; index < chArray.Length; ++index)
                chArray[index] = chars[Random.Next(chars.Length)];
            return new string(chArray);
        }

        /// <summary>
        /// Md5Hash
        /// </summary>
        public static string Md5Hash(string value, int length, char hexLetter, string defaultValue)
        {
            if (!value.IsNullOrEmpty())
            {
                string hexString = ComputeHash(value, hexLetter, HashType.MD5);
                if (hexString != null)
                {
                    if (length > 0)
                        return hexString.UnsafeSubstring(0, length);
                    return hexString;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Same rules as Md5Hash, with a 40-character SHA-1 hex string.
        /// </summary>
        public static string Sha1Hash(string value, int length,char hexLetter, string defaultValue)
        {
            if (!value.IsNullOrEmpty())
            {
                string hexString = ComputeHash(value, hexLetter, HashType.Sha1);
                if (hexString != null)
                {
                    if (length > 0)
                        return hexString.UnsafeSubstring(0, length);
                    return hexString;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Same rules as Md5Hash, with a 64-character SHA-256 hex string.
        /// </summary>
        public static string Sha256Hash(string value, int length, char hexLetter, string defaultValue)
        {
            if (!value.IsNullOrEmpty())
            {
                string hexString = ComputeHash(value, hexLetter, HashType.Sha256);
                if (hexString != null)
                {
                    if (length > 0)
                        return hexString.UnsafeSubstring(0, length);
                    return hexString;
                }
            }
            return defaultValue;
        }

        private static byte[] GetHash(string input, HashType hash)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            byte[] digest = null;
            switch (hash)
            {
                case HashType.MD5:
                    using (MD5 md5 = MD5.Create())
                    {
                        digest = md5.ComputeHash(bytes);
                    }

                    break;
                case HashType.Sha1:
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        digest = sha1.ComputeHash(bytes);
                    }

                    break;
                case HashType.Sha256:
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        digest = sha256.ComputeHash(bytes);
                    }

                    break;
                default:
                    // Any other HashType value returns the UTF-8 bytes unhashed.
                    digest = bytes;
                    break;
            }

            return digest;

        }

        private static string ComputeHash(string input, char hexLetter,HashType hashType)
        {
            try
            {
                byte[] digest = GetHash(input, hashType);
                return Hash.HexDigest(digest, 0, digest.Length, hexLetter);
            }
            catch
            {
                // The null tells callers to return their defaultValue.
                return null;
            }
        }

        /// <summary>
        /// Writes count bytes starting at startIndex, each as two hex characters, high nibble
        /// first. Example: byte 0x3C with 'A' gives "3C".
        /// </summary>
        public static string HexDigest(byte[] bytes, int startIndex, int count, char hexLetter)
        {
            int bytelength = count * 2;
            char[] chars = new char[bytelength];
            int index = startIndex;
            int i = 0;
            for (; i < bytelength; i += 2)
            {
                byte value = bytes[index++];
                chars[i] = IntToHex(value >> 4 & 15, hexLetter);
                chars[i + 1] = IntToHex(value & 15, hexLetter);
            }
            return new string(chars, 0, i);
        }

        /// <summary>
        /// Digits come from '0' (48) plus the nibble. Higher values are offset from hexLetter: with
        /// 'A' (65), nibble 12 gives 12 - 10 + 65 = 67, which is 'C'.
        /// </summary>
        private static char IntToHex(int nibble, int hexLetter)
        {
            if (nibble <= 9)
                return (char)(nibble + 48);
            return (char)(nibble - 10 + hexLetter);
        }

        private enum HashType
        {
            MD5,
            Sha1,
            Sha256
        }
    }
}
