/*
 * Encrypts and decrypts byte arrays with AES in CBC mode and PKCS7 padding, using a key and IV
 * fixed at construction. Each Encrypt or Decrypt call gets a fresh Aes object from CreateAes and
 * disposes it afterwards, so the instance itself holds only the two byte arrays.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FenviviaCryptography
{
    /// <summary>
    /// AES 加解密 (CBC, PKCS7)。
    /// 金鑰為 key 字串以指定編碼轉出的位元組 (32 個字元的 MD5 十六進位字串以 UTF8 轉出即 32 bytes, AES-256);
    /// IV 為 iv 字串以同一編碼轉出的前 16 bytes。
    /// </summary>
    public class AESCrypter
    {
        private const int IV_SIZE = 16;

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public AESCrypter(Encoding encoding, string key, string iv)
        {
            _key = encoding.GetBytes(key);
            _iv = new byte[IV_SIZE];
            // Only the first 16 bytes of the encoded iv are used; an iv that encodes to fewer than
            // 16 bytes makes Array.Copy throw ArgumentException.
            Array.Copy(encoding.GetBytes(iv), _iv, IV_SIZE);
        }

        public byte[] Encrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                // PKCS7 pads up to the next full 16-byte block: 10 bytes in give 16 out, and 16
                // bytes in give 32.
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // Setting Key throws unless the encoded key is 16, 24 or 32 bytes long.
            aes.Key = _key;
            aes.IV = _iv;
            return aes;
        }
    }
}
