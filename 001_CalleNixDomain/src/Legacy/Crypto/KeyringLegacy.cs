/*
 * AES in ECB mode with the 16-byte KEY, converting text to and from bytes as ISO-8859-1.
 * PopUpLegacyHttpClient encrypts its requests and decrypts its responses with it.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalleNix.Domain.Legacy.Crypto
{
    public class KeyringLegacy : IKeyringLegacy
    {
        private readonly Aes aes;

        private readonly byte[] KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly byte[] IV = new byte[16];

        public KeyringLegacy()
        {
            aes = Aes.Create();

            aes.Key = KEY;
            aes.IV = IV;
            aes.Mode = CipherMode.ECB;
            aes.BlockSize = 128;
        }

        public string Decrypt(byte[] cipher)
        {
            // Decrypt uses the shared aes instance's settings, including its default PKCS7
            // padding, and creates a fresh decryptor per call.
            using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
            using (var memoryStream = new MemoryStream(cipher))
            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            using (var streamReader = new StreamReader(cryptoStream, Encoding.GetEncoding("ISO-8859-1"))) // Specify encoding for reading
            {
                string decryptedText = streamReader.ReadToEnd();
                return decryptedText;
            }
        }

        public byte[] Encrypt(string plainText)
        {
            // Encrypt builds its own Aes instance on each call, disposed on return, and sets PKCS7
            // padding explicitly.
            using var tempAes = Aes.Create();
            tempAes.Key = KEY;
            tempAes.IV = IV;
            tempAes.Mode = CipherMode.ECB;
            tempAes.BlockSize = 128;
            tempAes.Padding = PaddingMode.PKCS7;

            // ISO-8859-1 turns each character up to U+00FF into one byte; other characters become
            // '?'. With PKCS7, 20 input bytes give 32 output bytes, and exactly 16 bytes also give
            // 32, because a full padding block is added.
            byte[] plainBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(plainText); // Specify encoding
            using (var encryptor = tempAes.CreateEncryptor())
            {
                // Perform encryption directly on the block (any padding is then applied)
                return encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }
        }
    }
}
