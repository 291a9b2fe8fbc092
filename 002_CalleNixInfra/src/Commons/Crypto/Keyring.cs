using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Defaults;
using System.Security.Cryptography;
using System.Text;

namespace CalleNix.Infra.Commons.Crypto;
public class Keyring : IKeyring
{
    private readonly IFile file;
    private readonly IFileSystem fs;
    private readonly IChmod chmod;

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

        int cipherLen = cipher.Length - TAG_SIZE;

        Span<byte> tag = new(cipher, 0, TAG_SIZE);
        Span<byte> ciphertext = new(cipher, TAG_SIZE, cipherLen);
        var plainTextBytes = new byte[cipherLen];

        aes.Decrypt(nonce, ciphertext, tag, plainTextBytes, default);

        return Encoding.UTF8.GetString(plainTextBytes);
    }

    public byte[] Encrypt(string plainText)
    {
        // Converting plaintext to bytes
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

        // Initialize byte array for cipher text
        var cipherBytes = new byte[NONCE_SIZE + TAG_SIZE + plainTextBytes.Length];

        // Create spans for a new nonce of this message, tag (auth tag) and ciphertext
        Span<byte> messageNonce = new(cipherBytes, 0, NONCE_SIZE);
        RandomNumberGenerator.Fill(messageNonce);
        Span<byte> tag = new(cipherBytes, NONCE_SIZE, TAG_SIZE);
        Span<byte> ciphertext = new(cipherBytes, NONCE_SIZE + TAG_SIZE, plainTextBytes.Length);

        // Perform encryption
        aes.Encrypt(messageNonce, plainTextBytes, ciphertext, tag, default);

        return cipherBytes;
    }

    /// <summary>
    /// Reads a message that carries its own nonce ahead of its tag. A message written before, under the
    /// nonce of the nonce file, fails authentication here and is read as it was written.
    /// </summary>
    private bool TryDecryptWithMessageNonce(byte[] cipher, out byte[] plainTextBytes)
    {
        plainTextBytes = [];
        if (cipher.Length < NONCE_SIZE + TAG_SIZE)
            return false;

        plainTextBytes = new byte[cipher.Length - NONCE_SIZE - TAG_SIZE];
        try
        {
            aes.Decrypt(cipher.AsSpan(0, NONCE_SIZE), cipher.AsSpan(NONCE_SIZE + TAG_SIZE), cipher.AsSpan(NONCE_SIZE, TAG_SIZE), plainTextBytes, default);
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
        if (fs.FileExists(ServiceDefaults.AESKeyPath))
        {
            return new AesGcm(file.ReadAllBytes(ServiceDefaults.AESKeyPath), TAG_SIZE);
        }

        // Generate a 32-byte (256-bit) random key
        var key = new byte[KEY_SIZE];
        RandomNumberGenerator.Fill(key);

        var keyring = new AesGcm(key, TAG_SIZE);

        // write key to disk and restrict to root
        file.WriteAllBytes(ServiceDefaults.AESKeyPath, key);
        chmod.Set(ServiceDefaults.AESKeyPath, IChmod.ChmodPermissions.ROOT_RW);

        return keyring;
    }

    private byte[] LoadNonce()
    {
        if (fs.FileExists(ServiceDefaults.AESNoncePath))
        {
            return file.ReadAllBytes(ServiceDefaults.AESNoncePath);
        }

        var nonce = new byte[AesGcm.NonceByteSizes.MaxSize];
        RandomNumberGenerator.Fill(nonce);

        // write nonce to disk and restrict to root
        file.WriteAllBytes(ServiceDefaults.AESNoncePath, nonce);
        chmod.Set(ServiceDefaults.AESNoncePath, IChmod.ChmodPermissions.ROOT_RW);

        return nonce;
    }
}
