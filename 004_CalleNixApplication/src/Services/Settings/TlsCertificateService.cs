/*
 * Saves or deletes the TLS certificate settings file and then restarts the agent through the
 * service manager. ConfigureCertificate checks that the file exists and has a .pfx extension,
 * opens it with the given password to prove the password works, encrypts that password with the
 * keyring, and writes the settings as JSON. Failures map to certificate-specific error codes in
 * the Result metadata. The restart runs in the background, so the Result returns first.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.ExternalServices.Systemd;

namespace CalleNix.Application.Services.Settings;

public class TlsCertificateService : ITlsCertificateService
{
    public TlsCertificateService(
        IFileSystem fileSystem,
        IFile file,
        IRuntimeHelper runtimeHelper,
        IServiceManager serviceManager,
        IKeyring keyring
    )
    {
        this.fileSystem = fileSystem;
        this.file = file;
        this.runtimeHelper = runtimeHelper;
        this.serviceManager = serviceManager;
        this.keyring = keyring;
    }

    public Result ConfigureCertificate(CertificateSettings certSettings)
    {
        try
        {
            // Existence is checked before the extension, so a missing file reports
            // InvalidSslCertificate even if its name lacks .pfx. The extension test ignores case,
            // so "site.PFX" passes.
            if (!fileSystem.FileExists(certSettings.CertificatePath))
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSslCertificate));

            if (!certSettings.CertificatePath.EndsWith(".pfx", StringComparison.InvariantCultureIgnoreCase))
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSslExtension));

            ServerLog.Debug("Configuring SSL/TLS certificate. Path: {0}", certSettings.CertificatePath);

            // just to validate if certificate password if correct
            var certCollection = new X509Certificate2Collection();
            certCollection.Import(
                certSettings.CertificatePath,
                certSettings.CertificatePassword,
                X509KeyStorageFlags.PersistKeySet
            );

            // The password is stored as Base64 of the keyring output, as the database password is.
            if (certSettings.CertificatePassword is not null)
                certSettings.CertificatePassword = Convert.ToBase64String(keyring.Encrypt(certSettings.CertificatePassword));

            // certSettings is changed in place, so the caller's object now holds the encrypted
            // password. A null password stays null and is written as null.
            var newCertSettings = JsonSerializer.Serialize(certSettings);

            file.WriteAllText(ServiceDefaults.CertificateSettingsJsonPath, newCertSettings);

            // This is fire-and-forget: the two-second wait lets this Result reach the caller
            // before the restart, and any exception from RestartAgent is not observed here.
            _ = Task.Run(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));

                serviceManager.RestartAgent();
            });

            return Result.Ok();
        }
        catch (System.Security.Cryptography.CryptographicException exp)
        {
            // A wrong password is told apart only by the exception message containing "Password".
            // Other cryptographic errors are logged and fall through to InvalidSslCertificate.
            if (exp.Message.Contains("Password", StringComparison.InvariantCultureIgnoreCase))
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSslInvalidPassword));

            ServerLog.Error(exp, "Failed to configure certificate");
        }
        catch (Exception e)
        {
            ServerLog.Error(e, "Failed to configure certificate");
        }

        return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSslCertificate));
    }

    public Result ResetSettings()
    {
        try
        {
            ServerLog.Debug("Reset SSL/TLS certificate settings");

            // The restart is scheduled only if this delete does not throw. A failed delete is
            // logged and returns Unknown.
            fileSystem.DeleteFile(ServiceDefaults.CertificateSettingsJsonPath);

            _ = Task.Run(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));

                serviceManager.RestartAgent();
            });

            return Result.Ok();
        }
        catch (Exception e)
        {
            ServerLog.Error(e, "Failed to reset certificate settings");
        }

        return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.Unknown));
    }

    private readonly IFileSystem fileSystem;
    private readonly IFile file;
    private readonly IRuntimeHelper runtimeHelper;
    private readonly IServiceManager serviceManager;
    private readonly IKeyring keyring;
}
