/*
 * Provides a secret string kept in a file at a fixed path. The constructor first writes 254 random
 * bytes as Base64 when no file exists, then reads the file's text into Secret, which stays fixed
 * afterwards.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using System.Security.Cryptography;

namespace CalleNix.Infra.VirtualQueues;

public class JwtSecretManager : IJwtSecretManager
{
    private readonly IFile file;
    private readonly IFileSystem fs;

    public string Secret { get; init; }

    public JwtSecretManager(IFile file, IFileSystem fs)
    {
        this.file = file;
        this.fs = fs;
        CreateIfNotExists();
        Secret = LoadSecret();
    }

    internal void CreateIfNotExists()
    {
        if (fs.FileExists(ServiceDefaults.JwtSecretPath)) return;
        var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(254));
        file.WriteAllText(ServiceDefaults.JwtSecretPath, key);
    }

    internal string LoadSecret()
    {
        return file.ReadAllText(ServiceDefaults.JwtSecretPath);
    }
}
