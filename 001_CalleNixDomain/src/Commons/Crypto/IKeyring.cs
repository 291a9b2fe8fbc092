/*
 * Supplies the AES-GCM key and a nonce, and converts strings to cipher bytes and back.
 */
using System.Security.Cryptography;

namespace CalleNix.Domain.Commons.Crypto
{
    public interface IKeyring
    {
        AesGcm GetAESKey();
        byte[] GetNonce();
        byte[] Encrypt(string plainText);
        string Decrypt(byte[] cipher);
    }
}
