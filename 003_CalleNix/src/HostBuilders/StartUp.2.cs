/*
 * Configures the web host. ConfigureServices registers SignalR, controllers, a singleton
 * AutoMapper mapper, authentication, dependencies and the databases. It then makes sure a
 * self-signed certificate file exists, binds the settings types and creates the working folders.
 * Configure builds the request pipeline: authentication, routing, authorization, forwarded headers
 * and rate limiting, then a chain of custom middlewares (one added only on Windows), an exception
 * handler, and endpoints for controllers and two SignalR hubs. Settings are bound from
 * configuration first and then filled from JSON files; database settings are decrypted last, in
 * PostConfigure.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using AutoMapper;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Mapper;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Settings;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Crypto;
using CalleNix.Infra.Commons;
using Serilog;
using CalleNix.Middlewares;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CalleNix.Domain.Commons.Crypto;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;

namespace CalleNix.HostBuilders;

[ExcludeFromCodeCoverage]
public class StartUp(IConfiguration configuration)
{
    /// <summary>
    /// These two constants are used only to build the certificate subject name in
    /// GenerateCertificate.
    /// </summary>
    private const string Organization = "TORRELIO TECH LTDA";
    private const string OrganizationalUnit = "TORRELIO PRINT";

    public void Configure(IApplicationBuilder app)
    {
        // UseAuthorization sits between UseRouting and UseEndpoints so it can read the matched
        // endpoint's authorization metadata.
        app.UseAuthentication();
        app.UseRouting();
        app.UseAuthorization();
        // Components added before this line see the connection's own address and scheme. Those
        // added after see the values taken from X-Forwarded-For and X-Forwarded-Proto.
        app.UseForwardedHeaders();
        app.UseRateLimiter();

        // These middlewares run in the order they are added. CupsOnlyMiddleware joins the chain
        // only on Windows.
        app.Use(LogMiddleware.Handle);
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            app.Use(CupsOnlyMiddleware.Handle);
        app.Use(PortControlMiddleware.Handle);
        app.Use(DisabledIfPublicServerMiddleware.Handle);
        app.Use(UploadSizeMiddleware.Handle);
        app.Use(VerifyBannedStationsMiddleware.Handle);

        // The exception handler catches exceptions only from components added after it, which here
        // are the endpoints. It does not catch those thrown by the middlewares above it.
        app.UseExceptionHandler(exceptionHandlerApp => exceptionHandlerApp.Run(ErrorHandlerMiddleware.Handle));

        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapHub<PopUpsHub>(ServiceDefaults.PopUpsHubPath);
            endpoints.MapHub<PublicPopUpsHub>(ServiceDefaults.PublicPopUpsHubPath);
        });
    }

    public void ConfigureOptions(IServiceCollection services)
    {
        // Each settings type is first bound from configuration. The file-based Configure steps
        // registered below run afterwards, in registration order, on the same instance.
        services.Configure<AgentSettings>(configuration.GetSection("Placeholder"));
        services.Configure<ToolSettings>(configuration.GetSection("Placeholder"));
        services.Configure<AboutSettings>(configuration.GetSection("Placeholder"));
        services.Configure<CertificateSettings>(configuration.GetSection("Placeholder"));
        services.Configure<ProxySettings>(configuration.GetSection("Placeholder"));
        services.Configure<DatabaseSettings>(configuration.GetSection("Placeholder"));

        services.AddOptions<AgentSettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AgentSettingsJsonPath));

        services.AddOptions<AboutSettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AboutSettingsJsonPath));

        services.AddOptions<CertificateSettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.CertificateSettingsJsonPath));

        services.AddOptions<ProxySettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AgentProxySettingsJsonPath));

        services.AddOptions<ToolSettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.ToolSettingsJsonPath));

        // PostConfigure runs after every Configure step for DatabaseSettings, so decryption sees
        // the values read from the file. A new Keyring is created each time the options are built.
        services.AddOptions<DatabaseSettings>()
            .Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.DatabaseSettingsJsonPath))
            .PostConfigure(a => SettingsFilesLoader.DecryptDatabaseSettings(a, new Keyring(
                new Infra.Commons.FileAdapter(),
                new Infra.Commons.FileSystem(),
                new Chmod(
                    new RuntimeHelper()
            ))));

        //Configurando os parametros de formulario
        services.Configure<FormOptions>(o =>
        {
            // Counts and lengths are raised to int.MaxValue. Body limits are 4294967296 bytes,
            // which is 4 × 1024³ (4 GiB) and more than int.MaxValue allows.
            o.ValueLengthLimit = int.MaxValue;
            o.MultipartBodyLengthLimit = 4294967296;
            o.MultipartBoundaryLengthLimit = int.MaxValue;
            o.MultipartHeadersCountLimit = int.MaxValue;
            o.MultipartHeadersLengthLimit = int.MaxValue;
            o.BufferBodyLengthLimit = 4294967296;
            // BufferBody keeps the whole form body in a buffer so it can be read more than once.
            o.BufferBody = true;
            o.ValueCountLimit = int.MaxValue;
        });

        // This registers the policies that UseRateLimiter applies in Configure.
        services.AddRateLimiter(RateLimitExtensions.Configure);

        services.Configure<ForwardedHeadersOptions>(options =>
        {
            options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
        });
    }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSignalR();

        services.AddControllers();

        // The mapper is built on first resolution and shared for the life of the application.
        services.AddSingleton(_ => new MapperConfiguration(cfg => cfg.AddProfile<MapperProfile>()).CreateMapper());

        services.ConfigureAuthentication();
        services.ConfigureDependencies();
        // The database options lambda resolves DatabaseSettings only when a context is created.
        // Registering those options later in ConfigureOptions therefore still works.
        services.ConfigureDatabase();

        // The certificate is created during service registration, before the host starts.
        GenerateCertificate();
        ConfigureOptions(services);

        CreateDirectories();
    }

    /// <summary>
    /// Directory.CreateDirectory creates any missing parent folders and does nothing if the folder
    /// already exists, so this is safe to repeat on every start.
    /// </summary>
    private static void CreateDirectories()
    {
        Directory.CreateDirectory(ServiceDefaults.WorkFolder);
        Directory.CreateDirectory(ServiceDefaults.BillingFolder);
        Directory.CreateDirectory(ServiceDefaults.PrintLogsFolder);
        Directory.CreateDirectory(ServiceDefaults.StatusLogsFolder);
        Directory.CreateDirectory(ServiceDefaults.SecurePrintInputFolder);
        Directory.CreateDirectory(ServiceDefaults.SecurePrintOutputFolder);
        Directory.CreateDirectory(ServiceDefaults.LocalSecurePrintBillingFolder);
        Directory.CreateDirectory(ServiceDefaults.MaxJobWarningFolder);
        Directory.CreateDirectory(ServiceDefaults.SaveSpoolFolder);
        Directory.CreateDirectory(ServiceDefaults.NPLBackupFolder);
        Directory.CreateDirectory(ServiceDefaults.UploadedSplsFolder);
        Directory.CreateDirectory(DefaultSettings.TracePath);
    }

    private static void GenerateCertificate()
    {
        // An interpolated const is allowed here because every part of it is itself a const.
        const string dn = $"O={Organization}, OU={OrganizationalUnit}";

        // An existing certificate file is reused as it is. A new RSA-2048, SHA-256, PKCS#1
        // self-signed certificate valid for ten years is made only when the file is missing.
        if (File.Exists(ServiceDefaults.CertificateFile) is false)
        {
            using RSA rsa = RSA.Create(2048);
            CertificateRequest certificateRequest = new(dn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 x509Certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(10));

            // The PFX export includes the private key created by CreateSelfSigned.
            File.WriteAllBytes(ServiceDefaults.CertificateFile, x509Certificate.Export(X509ContentType.Pfx));
        }

        // Permissions are reset to user read and write on every start, including when the file
        // already existed.
        Chmod chmod = new(new Infra.Commons.RuntimeHelper());
        chmod.Set(ServiceDefaults.CertificateFile, Domain.Commons.IChmod.ChmodPermissions.UserReadAndWrite);
    }
}
