/*
 * Decrypts the proxy username and password held in proxy settings, using an AES key loaded once
 * from a key file at construction. Settings are read afresh on every call, but the key is never
 * reloaded. Without a key file, every non-empty value decrypts to an empty string.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Serilog;
using Convert = System.Convert;

namespace CalleNix.Infra.Commons.Crypto;

public class ProxyKeyring: IProxyKeyring
{
    private readonly IFileSystem fs;
    private readonly IFile file;
    private readonly IOptionsMonitor<ProxySettings> proxySettings;
    
    private Aes? aes;

    public ProxyKeyring(IOptionsMonitor<ProxySettings> proxySettings, IFileSystem fs, IFile file)
    {
        this.fs = fs;
        this.file = file;
        this.proxySettings = proxySettings;
        LoadAESKey();
    }

    private void LoadAESKey()
    {
        if (!fs.FileExists(ServiceDefaults.AESKeyProxyPath))
        {
            Log.Debug("File {0} not found", ServiceDefaults.AESKeyProxyPath);
            aes = null;
            return;
        }

        // The file holds Base64 text of a JSON object whose IV and Value fields are themselves
        // Base64; bad Base64 or JSON throws here and makes construction fail.
        var fileContent = file.ReadAllText(ServiceDefaults.AESKeyProxyPath);
        var fileContentBytes = Convert.FromBase64String(fileContent);
        var key = JsonSerializer.Deserialize<KeyData>(fileContentBytes);
        if (key is null)
        {
            Log.Error("File {0} is corrupted", ServiceDefaults.AESKeyProxyPath);
            throw new InfraException("AES key not found");
        }
        
        // Aes.Create defaults to CBC mode with PKCS7 padding, which the decryptor below uses.
        aes = Aes.Create();
        aes.BlockSize = 128;
        aes.KeySize = 256;
        aes.IV = Convert.FromBase64String(key.IV);
        aes.Key = Convert.FromBase64String(key.Value);
    }
    
    public string? GetUsername()
    {
        var username = proxySettings.CurrentValue.ProxyUsername;
        // A null or empty setting means no credential, so null is returned without decrypting.
        if (string.IsNullOrEmpty(username))
        {
            return null;
        }
        username = Decrypt(username);

        return username;
    }
    
    public string? GetPassword()
    {
        var password = proxySettings.CurrentValue.ProxyPassword;
        if (string.IsNullOrEmpty(password))
        {
            return null;
        }
        password = Decrypt(password);

        return password;
    }

    private string Decrypt(string encryptedText)
    {
        if (aes is null)
        {
            Log.Error("Proxy AES key is null");
            return string.Empty;
        }
        // Malformed Base64 throws here, outside the try, so it gets no error log.
        var ciphertextBytes = Convert.FromBase64String(encryptedText);
        try
        {
            using (var decryptor = aes.CreateDecryptor())
            {
                var decryptedBytes = decryptor.TransformFinalBlock(ciphertextBytes, 0, ciphertextBytes.Length);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
        }
        catch (Exception e)
        {
            // Decryption failures, such as bad padding from a wrong key or IV, are logged and
            // rethrown to the caller.
            Log.Error("Failed to decrypt text");
            throw;
        }
    }
}

public class KeyData
{
    public string IV { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
};
