/*
 * Declares Encrypt from a string to a byte array and Decrypt from a byte array back to a string.
 */
namespace CalleNix.Domain.Legacy.Crypto;

public interface IKeyringLegacy
{
    string Decrypt(byte[] cipher);
    byte[] Encrypt(string plainText);
}
