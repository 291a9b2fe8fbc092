/*
 * Provides the JWT signing secret: on construction it writes a new secret file if none exists,
 * then reads that file into Secret, which stays fixed for the instance's life.
 */
using System.Security.Cryptography;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;

namespace CalleNix.Infra.Authorization;

public interface IJwtSecretManager
{
    public string Secret { get; init; }
}

public class JwtSecretManager : IJwtSecretManager
{
    public string Secret { get; init; }
    private readonly IFile file;
    private readonly IFileSystem fs;
    
    public JwtSecretManager(IFile file, IFileSystem fs)
    {
        this.file = file;
        this.fs = fs;
        CreateIfNotExists();
        
        Secret = LoadSecret();

    }

    internal void CreateIfNotExists()
    {
        if (fs.FileExists(ServiceDefaults.JwtSecretPath))
        {
            return;
        }

        // The secret is the Base64 text of 254 random bytes, and an existing file is kept as it
        // is.
        var secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(254));
        file.WriteAllText(ServiceDefaults.JwtSecretPath, secret);
    }

    internal string LoadSecret()
    {
        return file.ReadAllText(ServiceDefaults.JwtSecretPath);
    }
}
