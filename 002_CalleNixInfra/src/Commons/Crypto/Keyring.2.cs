using System.Security.Cryptography;
using System.Text;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Defaults;

namespace CalleNix.Infra.Commons.Crypto;

public class Keyring : IKeyring
{
    private readonly IFile file;
    private readonly IFileSystem fs;
    private readonly IChmod chmod;
    // One keyring serves the whole service, and AesGcm is not safe for concurrent use: each use holds its lock.
    private readonly AesGcm aes;
    private readonly byte[] nonce;

    private const int TAG_SIZE = 16;
    private const int KEY_SIZE = 32;
    private const int NONCE_SIZE = 12;

    public Keyring(IFile file, IFileSystem fs, IChmod chmod)
    {
        this.fs = fs;
        this.chmod = chmod;
        this.file = file;
        aes = LoadAESKey();
        nonce = LoadNonce();
    }
    
    public string Decrypt(byte[] cipher)
    {
        if (TryDecryptWithMessageNonce(cipher, out var plainBytes))
            return Encoding.UTF8.GetString(plainBytes);

        int actualMsgLen = cipher.Length - TAG_SIZE;

        Span<byte> tag = new Span<byte>(cipher, 0, TAG_SIZE);
        Span<byte> encryptedMessage = new Span<byte>(cipher, TAG_SIZE, actualMsgLen);

        byte[] decryptedBytes = new byte[actualMsgLen];

        lock (aes) aes.Decrypt(nonce, encryptedMessage, tag, decryptedBytes);

        return Encoding.UTF8.GetString(decryptedBytes);
    }
    
    public byte[] DecryptBytes(byte[] cipher)
    {
        if (TryDecryptWithMessageNonce(cipher, out var plainBytes))
            return plainBytes;

        int actualMsgLen = cipher.Length - TAG_SIZE;

        Span<byte> tag = new Span<byte>(cipher, 0, TAG_SIZE);
        Span<byte> encryptedMessage = new Span<byte>(cipher, TAG_SIZE, actualMsgLen);

        byte[] decryptedBytes = new byte[actualMsgLen];

        lock (aes) aes.Decrypt(nonce, encryptedMessage, tag, decryptedBytes);

        return decryptedBytes;
    }

    public byte[] Encrypt(string plainText)
    {
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        // Allocation of spaces for all write operation being done by span
        var cipherText = new byte[NONCE_SIZE + TAG_SIZE + plainTextBytes.Length];

        Span<byte> messageNonce = new Span<byte>(cipherText, 0, NONCE_SIZE);  // A new nonce for each message
        RandomNumberGenerator.Fill(messageNonce);
        Span<byte> tag = new Span<byte>(cipherText, NONCE_SIZE, TAG_SIZE);  // Then the 16 bytes of the tag
        Span<byte> encryptedMessage = new Span<byte>(cipherText, NONCE_SIZE + TAG_SIZE, plainTextBytes.Length);  // Actual content

        lock (aes) aes.Encrypt(messageNonce, plainTextBytes, encryptedMessage, tag);

        return cipherText;
    }
    
    public byte[] EncryptBytes(byte[] bytes)
    {
        var cipherText = new byte[NONCE_SIZE + TAG_SIZE + bytes.Length];

        Span<byte> messageNonce = new Span<byte>(cipherText, 0, NONCE_SIZE);  // A new nonce for each message
        RandomNumberGenerator.Fill(messageNonce);
        Span<byte> tag = new Span<byte>(cipherText, NONCE_SIZE, TAG_SIZE);  // Then the 16 bytes of the tag
        Span<byte> encryptedMessage = new Span<byte>(cipherText, NONCE_SIZE + TAG_SIZE, bytes.Length);  // Actual content

        lock (aes) aes.Encrypt(messageNonce, bytes, encryptedMessage, tag);

        return cipherText;
    }

    /// <summary>
    /// Reads a message that carries its own nonce ahead of its tag. A message written before, under the
    /// nonce of the nonce file, fails authentication here and is read as it was written.
    /// </summary>
    private bool TryDecryptWithMessageNonce(byte[] cipher, out byte[] decryptedBytes)
    {
        decryptedBytes = [];
        if (cipher.Length < NONCE_SIZE + TAG_SIZE)
            return false;

        decryptedBytes = new byte[cipher.Length - NONCE_SIZE - TAG_SIZE];
        try
        {
            lock (aes) aes.Decrypt(cipher.AsSpan(0, NONCE_SIZE), cipher.AsSpan(NONCE_SIZE + TAG_SIZE), cipher.AsSpan(NONCE_SIZE, TAG_SIZE), decryptedBytes);
            return true;
        }
        catch (AuthenticationTagMismatchException)
        {
            return false;
        }
    }

    public AesGcm GetAESKey()
    {
        return aes;
    }
    
    public byte[] GetNonce()
    {
        return nonce;
    }

    private AesGcm LoadAESKey()
    {
        // With the current key system, if we lost access to the key, we lost access to every file saved using this
        // encryption.
        if (fs.FileExists(ServiceDefaults.AESKeyPath))
        {
            return new AesGcm(file.ReadAllBytes(ServiceDefaults.AESKeyPath), TAG_SIZE);
        }
            
        
        var keyBytes = new byte[KEY_SIZE];
        RandomNumberGenerator.Fill(keyBytes);
        
        var aesGcm = new AesGcm(keyBytes, TAG_SIZE);
        file.WriteAllBytes(ServiceDefaults.AESKeyPath, keyBytes);
        chmod.Set(ServiceDefaults.AESKeyPath, IChmod.ChmodPermissions.UserReadAndWrite);

        return aesGcm;
    }

    private byte[] LoadNonce()
    {
        if (fs.FileExists(ServiceDefaults.AESNoncePath))
        {
            return file.ReadAllBytes(ServiceDefaults.AESNoncePath);
        }
            
        var nonceBytes = new byte[AesGcm.NonceByteSizes.MaxSize];
        RandomNumberGenerator.Fill(nonceBytes);
        file.WriteAllBytes(ServiceDefaults.AESNoncePath, nonceBytes);
        chmod.Set(ServiceDefaults.AESNoncePath, IChmod.ChmodPermissions.UserReadAndWrite);
            
        return nonceBytes;
    }
}
