/*
 * Decrypts the proxy username and password stored in ProxySettings, using an AES key and IV read
 * once at construction from a key file that holds Base64-encoded JSON. When the file is missing,
 * LoadAESKey leaves aes null, and Decrypt then logs and returns an empty string, so GetUsername
 * and GetPassword yield "" rather than null. Settings are read through CurrentValue on every call,
 * so changed values are picked up, but the key is never reloaded after construction.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Serilog;

namespace CalleNix.Infra.Commons.Crypto;

/// <summary>
/// Shape of the JSON inside the key file: IV and Value each hold Base64 text, and the JSON keys
/// must match these names because the default serializer matches names case-sensitively.
/// </summary>
public class KeyData
{
    public string IV { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public class ProxyKeyring : IProxyKeyring
{
    private readonly IFileSystem fs;
    private readonly IFile file;
    private readonly IOptionsMonitor<ProxySettings> proxySettings;
    private Aes aes;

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
            aes = null!;
            return;
        }

        string? readText = file.ReadAllText(ServiceDefaults.AESKeyProxyPath);
        // The file holds Base64 of UTF-8 JSON, so it is decoded to bytes before deserializing;
        // malformed Base64 throws FormatException out of the constructor.
        var keyString = Convert.FromBase64String(readText);
        var keyData = JsonSerializer.Deserialize<KeyData>(keyString);
        // A file whose JSON is the literal null deserializes to null and lands here.
        if (keyData == null)
        {
            Log.Error("File {0} is corrupted", ServiceDefaults.AESKeyProxyPath);
            throw new InfraException("AES key not found");
        }

        aes = Aes.Create();
        aes.BlockSize = 128;
        aes.KeySize = 256;

        aes.IV = Convert.FromBase64String(keyData.IV);
        aes.Key = Convert.FromBase64String(keyData.Value);
    }

    public string? GetUsername()
    {
        var username = proxySettings.CurrentValue.ProxyUsername;

        if (string.IsNullOrEmpty(username)) return null;

        username = Decrypt(username);

        return username;
    }

    public string? GetPassword()
    {
        var password = proxySettings.CurrentValue.ProxyPassword;


        if (string.IsNullOrEmpty(password)) return null;

        password = Decrypt(password);
        return password;
    }

    private string? Decrypt(string encryptedText)
    {
        if (aes == null)
        {
            Log.Error("Proxy AES key is null");
            return string.Empty;
        }

        var cypherBytes = Convert.FromBase64String(encryptedText);

        try
        {
            // Aes defaults to CBC mode with PKCS7 padding, so the settings values must have been
            // encrypted that way with the same key and IV, or the call throws.
            using var decryptor = aes.CreateDecryptor();
            var plaintextBytes = decryptor.TransformFinalBlock(cypherBytes, 0, cypherBytes.Length);
            return Encoding.UTF8.GetString(plaintextBytes);
        }
        catch (Exception)
        {
            Log.Error("Failed to decrypt text");
            throw;
        }
    }
}
