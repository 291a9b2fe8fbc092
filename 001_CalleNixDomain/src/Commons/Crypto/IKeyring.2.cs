/*
 * Exposes an AES-GCM key and nonce, plus string and byte encryption helpers; a second interface
 * supplies proxy credentials.
 */
namespace CalleNix.Domain.Commons.Crypto;

using System.Security.Cryptography;

public interface IKeyring
{
    AesGcm GetAESKey();

    byte[] GetNonce();

    public byte[] Encrypt(string plainText);

    public byte[] EncryptBytes(byte[] bytes);

    public string Decrypt(byte[] cipher);

    public byte[] DecryptBytes(byte[] cipher);

}

public interface IProxyKeyring
{
    string GetUsername();

    string GetPassword();
}
