using System;
using System.IO;
using System.Collections.Generic;
using Taldavex.Functional;
using System.Security.Cryptography;
using System.Text;

namespace Taldavex
{
    /// <summary>
    /// Output layout is a 4-byte IV length in BitConverter byte order, the IV, then the ciphertext;
    /// DecryptAES reads exactly this.
    /// </summary>
    public static class CryptoUtil
    {
        // AES key cache for AES operations. <salt and secret, key>, used under its own lock.
        static Dictionary<string, byte[]> mCryptoKeys = new Dictionary<string, byte[]>();

        /// <summary>
        /// The key for a secret and salt, derived once and then taken from the cache. The cache key
        /// holds the salt and the secret whole, so each pair has its own slot; base64 has no ':',
        /// so the two parts cannot run together.
        /// </summary>
        static byte[] CachedKey(string sharedSecret, byte[] salt, int keySize)
        {
            string mapKey = Convert.ToBase64String(salt) + ":" + sharedSecret;

            lock (mCryptoKeys)
            {
                if (!mCryptoKeys.ContainsKey(mapKey))
                {
                    // The derived key length follows the algorithm's default key size in bits
                    // divided by eight.
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt);
                    mCryptoKeys.Add(mapKey, key.GetBytes(keySize / 8));
                }

                // Get key from cache. We cache the keys, because they are
                // expensive to calculate (see employed interation amount).
                return mCryptoKeys[mapKey];
            }
        }

        /// <summary>
        /// T must be byte[] or string; strings are encoded as UTF-8. Any other type ends as a
        /// failed result, not a throw.
        /// </summary>
        public static Exceptional<byte[]> EncryptAES<T>(T data, string sharedSecret, byte[] salt) where T : class
        {
            if (data == null)
                return Exceptional<Byte[]>.Exception(new ArgumentNullException("data"));

            if (string.IsNullOrEmpty(sharedSecret))
                return Exceptional<Byte[]>.Exception(new ArgumentNullException("sharedSecret"));

            RijndaelManaged aesAlg = null;
            Exceptional<byte[]> result = null;
            try
            {
                // A new instance generates a fresh random IV for each call.
                aesAlg = new RijndaelManaged();

                aesAlg.Key = CachedKey(sharedSecret, salt, aesAlg.KeySize);
                // We write the IV to the encrypted stream, so we will use
                // a new one each time

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // The IV is written ahead of the ciphertext so decryption can recover it.
                using (var ms = new MemoryStream())
                {
                    // We write the IV first in the encrypted stream.
                    ms.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4);
                    ms.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    // The CryptoStream must be disposed before ms.ToArray so the final padded
                    // block is flushed.
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] dataBytes = null;

                        if (typeof(T) == typeof(byte[]))
                            dataBytes = (byte[])(object)data;
                        else if (typeof(T) == typeof(string))
                            dataBytes = Encoding.UTF8.GetBytes((string)(object)data);
                        else
                            throw new ArgumentException();

                        cs.Write(dataBytes, 0, dataBytes.Length);
                    }

                    result = Exceptional<byte[]>.Value(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                result = Exceptional<byte[]>.Exception(ex);
            }
            finally
            {
                // Clear runs on success and failure alike.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return result;
        }

        /// <summary>
        /// Input must be the exact layout EncryptAES produced; a string input is read as UTF-8
        /// bytes.
        /// </summary>
        public static Exceptional<byte[]> DecryptAES<T>(T cipherContent, string sharedSecret, byte[] salt) where T : class
        {
            if (cipherContent == null)
                return Exceptional<Byte[]>.Exception(new ArgumentNullException("cipherContent"));

            if (string.IsNullOrEmpty(sharedSecret))
                return Exceptional<Byte[]>.Exception(new ArgumentNullException("sharedSecret"));

            RijndaelManaged aesAlg = new RijndaelManaged();
            byte[] cipherContentBytes = null;
            Exceptional<byte[]> result = null;

            try
            {
                aesAlg.Key = CachedKey(sharedSecret, salt, aesAlg.KeySize);

                // We have a mutable string, so lets get the bytes
                if (typeof(T) == typeof(byte[]))
                    cipherContentBytes = (byte[])(object)cipherContent;
                else if (typeof(T) == typeof(string))
                    cipherContentBytes = Encoding.UTF8.GetBytes((string)(object)cipherContent);
                else
                    throw new ArgumentException();

                // Extract the IV from the cipher stream. We always write the 
                // IV length first (32bit Less Significant Byte first) followed 
                // by the IV bytes, and finally adding the data bytes.
                int index = 0;
                // Fewer than four bytes makes ToInt32 throw, which becomes a failed result.
                int IV_length = BitConverter.ToInt32(cipherContentBytes, index);
                index += 4;
                // A declared IV longer than the remaining bytes is rejected before any copy.
                if ((cipherContentBytes.Length - index) < IV_length)
                    throw new CryptographicException();

                byte[] IV_bytes = new byte[IV_length];
                Buffer.BlockCopy(cipherContentBytes, index, IV_bytes, 0, IV_length);
                aesAlg.IV = IV_bytes; // load the IV into the algorithm
                index += IV_length;

                // Create an decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                using (var msStream = new MemoryStream(cipherContentBytes, index, cipherContentBytes.Length - index))
                {
                    using (var csDecrypt = new CryptoStream(msStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var msPlain = new MemoryStream())
                        {
                            var readBytes = default(int);
                            byte[] buffer = new byte[1024];
                            // Reads until the stream ends; wrong key or corrupt data surfaces here
                            // as a padding error.
                            while ((readBytes = csDecrypt.Read(buffer, 0, buffer.Length)) > 0)
                                msPlain.Write(buffer, 0, readBytes);

                            // Returning inside the try still runs the finally block.
                            return Exceptional<byte[]>.Value(msPlain.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Exceptional<byte[]>.Exception(ex);
            }
            finally
            {
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return result;
        }
    }
}
