/*
 * Sets up the service's web host. ConfigureServices registers controllers, SignalR, an AutoMapper
 * mapper and the application services, choosing CUPS-based or Windows-spooler-based
 * implementations for the running OS. It then creates a self-signed certificate if one is missing,
 * registers the option sources and creates the working folders. Configure builds the request
 * pipeline with routing, the controllers and the pop-up hub. The host calls ConfigureServices
 * before it builds the service provider, so the certificate, options and folders are ready before
 * any registered or hosted service is constructed.
 */
using AutoMapper;
using CalleNix.Application.Features;
using CalleNix.Application.Features.CupsOnly;
using CalleNix.Application.Features.WindowsOnly;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.Commons.Native;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.Auditing;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.Authentication.QuotaViewer;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Cups;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.NPL;
using CalleNix.Domain.Features.NSL;
using CalleNix.Domain.Features.Parsers;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models.Mapper;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Commons.Crypto;
using CalleNix.Infra.Commons.Helpers;
using CalleNix.Infra.Commons.Licenses;
using CalleNix.Infra.ExternalServices.Agent;
using CalleNix.Infra.ExternalServices.CUPS;
using CalleNix.Infra.ExternalServices.Host;
using CalleNix.Infra.ExternalServices.Releaser;
using CalleNix.Infra.ExternalServices.Systemd;
using CalleNix.Infra.ExternalServices.UiCaller;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.WinSpool;
using CalleNix.Infra.Native.Conversor;
using CalleNix.Infra.Native.Inventory;
using CalleNix.Infra.Native.IppTools;
using CalleNix.Infra.Native.Parsers;
using CalleNix.Infra.Native.PortManager;
using CalleNix.Infra.Sockets;
using CalleNix.Infra.Usb;
using CalleNix.Infra.VirtualQueues;
using CalleNix.Infra.Web;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalleNix.HostBuilders
{
    /// <summary>
    /// The attribute keeps the whole class out of code-coverage figures. Most of its work is host
    /// wiring and file-system side effects rather than testable logic.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class StartUp
    {
        /// <summary>
        /// Injected host configuration. ConfigureOptions reads it later to bind the settings
        /// sections, so it must not be null when that method runs.
        /// </summary>
        private readonly IConfiguration configuration;

        /// <summary>
        /// Used only to build the subject name of the generated certificate, together with
        /// OrganizationalUnit.
        /// </summary>
        private const string Organization = "Sample Org";
        private const string OrganizationalUnit = "Sample Unit";

        /// <summary>
        /// The host constructs this class and passes in its configuration. Nothing else is done
        /// here, so every side effect is deferred until ConfigureServices.
        /// </summary>
        public StartUp(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// The middleware order matters: UseRouting must come before UseEndpoints so that a request
        /// is matched to an endpoint before the endpoint runs. Swapping them would leave controller
        /// and hub routes unreachable.
        /// </summary>
        public void Configure(IApplicationBuilder app)
        {
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                // These maps only work because AddControllers and AddSignalR register the services
                // they need in ConfigureServices.
                endpoints.MapControllers();
                // Pop-up clients connect to the SignalR hub at this path. Changing it also changes
                // the URL that every connecting client must use.
                endpoints.MapHub<PopUpsHub>("/PopUps");
            });
        }

        /// <summary>
        /// Each settings type gets two configuration actions. The options framework runs them in
        /// registration order when a value is first requested: first the configuration-section
        /// binding, then the JSON file loader. For any field the file sets, the file's value
        /// therefore wins over the section's.
        /// </summary>
        public void ConfigureOptions(IServiceCollection services)
        {
            // Each settings type is bound here to a named section of the injected configuration.
            // This is the first of its two configuration sources.
            services.Configure<AgentSettings>(configuration.GetSection("Placeholder"));
            services.Configure<ToolSettings>(configuration.GetSection("Placeholder"));
            services.Configure<AboutSettings>(configuration.GetSection("Placeholder"));
            services.Configure<CertificateSettings>(configuration.GetSection("Placeholder"));
            services.Configure<ProxySettings>(configuration.GetSection("Placeholder"));

            // Registered after the section bindings, so each ParseSettingFile call runs second and
            // applies its settings file on top of the values already bound. Each settings type
            // reads its own path from ServiceDefaults.
            services.AddOptions<AgentSettings>().Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AgentSettingsJsonPath));
            services.AddOptions<AboutSettings>().Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AboutSettingsJsonPath));
            services.AddOptions<CertificateSettings>().Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.CertificateSettingsJsonPath));
            services.AddOptions<ProxySettings>().Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.AgentProxySettingsJsonPath));
            services.AddOptions<ToolSettings>().Configure(a => SettingsFilesLoader.ParseSettingFile(a, ServiceDefaults.ToolSettingsJsonPath));
        }

        /// <summary>
        /// Registration order only matters where an interface is registered twice, because the last
        /// registration wins. The platform branches below are mutually exclusive, so each shared
        /// interface gets exactly one implementation. The three calls at the end run as ordinary
        /// code during registration, not at resolution time.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // Required by the MapHub call in Configure. Without it, mapping the hub fails at
            // startup.
            services.AddSignalR();
            services.AddControllers();

            // The factory runs once, on the first resolution of IMapper. The mapper configuration
            // built from MapperProfile is then reused by every consumer for the life of the
            // process.
            services.AddSingleton(provider =>
            {
                // This local shadows the configuration field inside the lambda. It is the
                // AutoMapper configuration, not the host configuration.
                var configuration = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MapperProfile>();
                });

                return configuration.CreateMapper();
            });

            // Every type in this chain is transient, so each resolution creates a new instance.
            // Any state these classes need to share across jobs or requests has to live in the
            // singletons registered below, not in these objects.
            services.AddTransient<IChown, Chown>()
                    .AddTransient<ILogHelper, LogHelper>()
                    .AddTransient<IJobContextBuilder, JobContextBuilder>()
                    .AddTransient<IJobProcessErrorHandler, JobProcessErrorHandler>()
                    .AddTransient<IConnectionTestPopUp, ConnectionTestPopUp>()
                    .AddTransient<IReleaserContingency, ReleaserContingency>()
                    .AddTransient<IConnectionTest, ConnectionTest>()
                    .AddTransient<IConnectionTestStep, ConnectionTestStep>()
                    .AddTransient<IOSInformation, OSInformation>()
                    .AddTransient<IAuditing, Auditing>()
                    .AddTransient<IUsbRules, UsbRules>()
                    .AddTransient<ISecurePrintInputStep, SecurePrintInputStep>()
                    .AddTransient<ICupsJobPreProcess, CupsJobPreProcess>()
                    .AddTransient<ICupsJobFeature, CupsJobFeature>()
                    .AddTransient<ICupsJobPostProcess, CupsJobPostProcess>()
                    .AddTransient<IExpiredJobsHelper, ExpiredJobsHelper>()
                    .AddTransient<IContingencyPopUp, ContingencyPopUp>()
                    .AddTransient<INciWriter, NciWriter>()
                    .AddTransient<IAgentHttpClient, AgentHttpClient>()
                    .AddTransient<IChargebackTitleSelection, ChargebackTitleSelection>()
                    .AddTransient<IConversionHelper, ConversionHelper>()
                    .AddTransient<ICupsJobConversion, CupsJobConversion>()
                    .AddTransient<IOfflineModeHandler, OfflineModeHandler>()
                    .AddTransient<IReleaserCostPopUp, ReleaserCostPopUp>()
                    .AddTransient<IReleaserOfflinePopUp, ReleaserOfflinePopUp>()
                    .AddTransient<IErpNamehabilityFeature, ErpNamehabilityFeature>()
                    .AddTransient<IMaxJobWarningFeature, MaxJobWarningFeature>()
                    .AddTransient<IStatusLogSender, StatusLogSender>()
                    .AddTransient<IWinUsbGenericInfoLoader, WinUsbGenericInfoLoader>()
                    .AddTransient<IStatusLogFeature, StatusLogFeature>()
                    .AddTransient<ISupplyReadingFactory, SupplyReadingFactory>()
                    .AddTransient<IStatusLogWriter, StatusLogWriter>()
                    .AddTransient<IStatusLogFactory, StatusLogFactory>()
                    .AddTransient<ILocallyRetainedJobInfoLoader, LocallyRetainedJobInfoLoader>()
                    .AddTransient<IToolParametersFeature, ToolParametersFeature>()
                    .AddTransient<IUsbPrivateInfoResolver, UsbPrivateInfoResolver>()
                    .AddTransient<IUsbDataCollector, UsbDataCollector>()
                    .AddTransient<IBlockCopiesFeature, BlockCopiesFeature>()
                    .AddTransient<ILpdPortValidator, LpdPortValidator>()
                    .AddTransient<IDuplicateJobsFeature, DuplicateJobsFeature>()
                    .AddTransient<ICupsJobParser, CupsJobParser>()
                    .AddTransient<IPostAuthStep, PostAuthStep>()
                    .AddTransient<IUnixProcessCaller, UnixProcessCaller>()
                    .AddTransient<IDailyNplFeature, DailyNplFeature>()
                    .AddTransient<IPrinterExceptionValidator, PrinterExceptionValidator>()
                    .AddTransient<IErrorPopUp, ErrorPopUp>()
                    .AddTransient<IRegistryHelper, RegistryHelper>()
                    .AddTransient<IPortExceptionValidator, PortExceptionValidator>()
                    .AddTransient<IIgnoredJobValidator, IgnoredJobValidator>()
                    .AddTransient<IHostPrinterDatabase, HostPrinterDatabase>()
                    .AddTransient<IQuotaViewerAuthenticator, QuotaViewerAuthenticator>()
                    .AddTransient<IProxyKeyring, ProxyKeyring>()
                    .AddTransient<IJobExpirationValidator, JobExpirationValidator>()
                    .AddTransient<IDeletedLocalJobProcessor, DeletedLocalJobProcessor>()
                    .AddTransient<IUserExceptionValidator, UserExceptionValidator>()
                    .AddTransient<ITorrelioPrintReleaser, TorrelioPrintReleaser>()
                    .AddTransient<IPostProcessStep, PostProcessStep>()
                    .AddTransient<ISessionMemoryManager, SessionMemoryManager>()
                    .AddTransient<ILocalSecurePrintStep, LocalSecurePrintStep>()
                    .AddTransient<ILocalSecurePrintPopUp, LocalSecurePrintPopUp>()
                    .AddTransient<ISecurePrintOutputStep, SecurePrintOutputStep>()
                    .AddTransient<IChargebackStep, ChargebackStep>()
                    .AddTransient<IChargebackPopUp, ChargebackPopUp>()
                    .AddTransient<IUnathendedAuthentication, UnathendedAuthentication>()
                    .AddTransient<IAuthenticationPopUp, AuthenticationPopUp>()
                    .AddTransient<IInteractiveAuthentication, InteractiveAuthentication>()
                    .AddTransient<IAuthenticationValidator, AuthenticationValidator>()
                    .AddTransient<IAuthenticationStep, AuthenticationStep>()
                    .AddTransient<IConvertedJobAdjuster, ConvertedJobAdjuster>()
                    .AddTransient<IPolicyAndQuotasStep, PolicyAndQuotasStep>()
                    .AddTransient<IParserStep, ParserStep>()
                    .AddTransient<IConversionStep, ConversionStep>()
                    .AddTransient<IReversalQuotas, ReversalQuotas>()
                    .AddTransient<IParser, Parser>()
                    .AddTransient<IActiveDirectoryAdapter, ActiveDirectoryAdapter>()
                    .AddTransient<IDomainUtils, DomainUtils>()
                    .AddTransient<IHostPrintCall, HostPrintCall>()
                    .AddTransient<IFileSystemWatcherFactory, FileSystemWatcherFactory>()
                    .AddTransient<IAlertPopUp, AlertPopUp>()
                    .AddTransient<IRuntimeHelper, RuntimeHelper>()
                    .AddTransient<IJobContextManager, JobContextManager>()
                    .AddTransient<IJobProcessor, JobProcessor>()
                    .AddTransient<IJobCancel, JobCancel>()
                    .AddTransient<ICupsJobOptionsParser, CupsJobOptionsParser>()
                    .AddTransient<INetworkPrinterDataCollector, NetworkPrinterDataCollector>()
                    .AddTransient<IPrintLogSender, PrintLogSender>()
                    .AddTransient<IPrintLogFeature, PrintLogFeature>()
                    .AddTransient<IPrintLogWriter, PrintLogWriter>()
                    .AddTransient<IPrintLogFactory, PrintLogFactory>()
                    .AddTransient<IBillingDuplicatesController, BillingDuplicatesController>()
                    .AddTransient<IBillingWriter, BillingWriter>()
                    .AddTransient<IBillingLister, BillingLister>()
                    .AddTransient<IControlSettingsCache, ControlSettingsCache>()
                    .AddTransient<IReleaserHttpClient, ReleaserHttpClient>()
                    .AddTransient<IHostHttpClient, HostHttpClient>()
                    .AddTransient<IStrongNameCreator, StrongNameCreator>()
                    .AddTransient<INetworkHelper, NetworkHelper>()
                    .AddTransient<IComputerMetaDataFactory, ComputerMetaDataFactory>()
                    .AddTransient<IChmod, Chmod>()
                    .AddTransient<IFileSystem, FileSystem>()
                    .AddTransient<IFile, FileAdapter>();

            // Singletons live for the whole process, and every consumer receives the same
            // instance. This is where shared caches, managers and monitors belong.
            services.AddSingleton<IJwtSecretManager, JwtSecretManager>()
                    .AddSingleton<TimeUpdateFeature>()
                    .AddSingleton<IErrorLogsSink, ErrorLogsSink>()
                    .AddSingleton<IRemoteServerManager, RemoteServerManager>()
                    .AddSingleton<IContingencyJobsManager, ContingencyJobsManager>()
                    .AddSingleton<IAsposeManager, AsposeManager>()
                    .AddSingleton<IReleaserContingencyCache, ReleaserContingencyCache>()
                    .AddSingleton<IRecentlyProcessedJobs, RecentlyProcessedJobs>()
                    .AddSingleton<IUsbErrorMonitor, UsbErrorMonitor>()
                    .AddSingleton<IPjlRequest, PjlRequest>()
                    .AddSingleton<IUsbMonitorFeature, UsbMonitorFeature>()
                    .AddSingleton<IDisableAdvancedSettingsFeature, DisableAdvancedSettingsFeature>()
                    .AddSingleton<IDuplicateJobsManager, DuplicateJobsManager>()
                    .AddSingleton<IEcoToner, EcoToner>()
                    .AddSingleton<ISaveSpool, SaveSpool>()
                    .AddSingleton<IDriverExceptionValidator, DriverExceptionValidator>()
                    .AddSingleton<ISecurityLib, SecurityLib>()
                    .AddSingleton<IConversionLib, ConversionLib>()
                    .AddSingleton<ISessionMemoryCache, SessionMemoryCache>()
                    .AddSingleton<ISettingsLoader, SettingsLoaderV5>()
                    .AddSingleton<IChargebackAccountsManager, ChargebackAccountsManager>()
                    .AddSingleton<IControlSettingsManager, ControlSettingsManager>()
                    .AddSingleton<IAuthenticationDomains, AuthenticationDomains>()
                    .AddSingleton<IPopUpClients, PopUpClients>()
                    .AddSingleton<IBillingFeature, BillingFeature>()
                    .AddSingleton<IPrinterMonitoringFeature, PrinterMonitoringFeature>()
                    .AddSingleton<IKeyring, Keyring>()
                    .AddSingleton<IBillingCache, BillingCache>()
                    .AddSingleton<IPrintersCache, PrintersCache>()
                    .AddSingleton<CalleNix.Infra.Web.IHttpClientFactory, CalleNix.Infra.Web.HttpClientFactory>();

            // The Windows job and spool monitors are added as background services only on Windows.
            // They are registered before the cross-platform hosted services, and the host starts
            // hosted services in registration order.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                services.AddHostedService<WinJobsMonitorFeature>()
                        .AddHostedService<WinSpoolMonitorFeature>();
            }

            // Hosted services are started in this order when the host runs, and every one of them
            // runs on every platform.
            services.AddHostedService<UiCallerProcessFeature>()
                    .AddHostedService(a =>
                    {
                        return a.GetRequiredService<TimeUpdateFeature>();
                    })
                    .AddHostedService<RealTimeSettings>()
                    .AddHostedService<LogRollFeature>()
                    .AddHostedService<PrinterChangesMonitorFeature>()
                    .AddHostedService<LocalSecurePrintExpirationFeature>()
                    .AddHostedService<UsbTimeUpdateFeature>();

            // The two branches register the same interfaces (UI caller starter, job redirector,
            // interop step, port utils, job deleter, released-job processor, USB loaders and
            // listers, security tag, printer lister and change monitor) with OS-specific
            // implementations. Interfaces registered in only one branch cannot be resolved on the
            // other platform, so code that depends on them must only run where they exist.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The CUPS-side implementations used on every non-Windows platform. The USB
                // basic-info loader, the PPD parser and the CUPS printers parser are registered
                // only in this branch.
                services.AddTransient<IUiCallerStarter, UnixUiCallerStarter>()
                        .AddTransient<IJobRedirector, CupsJobRedirector>()
                        .AddTransient<IOsInteropStep, CupsInteropStep>()
                        .AddTransient<IServiceManager, ServiceManager>()
                        .AddTransient<ICupsUsbBasicInfoLoader, CupsUsbBasicInfoLoader>()
                        .AddTransient<IUsbPrivateInfoLoader, CupsUsbPrivateInfoLoader>()
                        .AddTransient<IUsbPrinterLister, CupsUsbPrinterLister>()
                        .AddTransient<IPortUtils, CupsPortUtils>()
                        .AddTransient<IPpdParser, PpdParser>()
                        .AddTransient<IReleasedLocalJobProcessor, CupsReleasedLocalJobProcessor>()
                        .AddTransient<IJobDeleter, CupsJobDeleter>()
                        .AddTransient<ICupsPrintersParser, CupsPrintersParser>()
                        .AddSingleton<ICupsBackendInstaller, CupsBackendInstaller>()
                        .AddSingleton<IIppToolsNative, IppToolsNative>()
                        .AddSingleton<ISecurityTag, CupsSecurityTag>()
                        .AddSingleton<IPrinterChangesMonitor, CupsPrinterChangesMonitor>()
                        .AddSingleton<IPrinterLister, CupsPrinterLister>();
            }
            else
            {
                // Windows-side implementations, including the registry, spooler, port-manager and
                // job getter/setter services, which exist only on this platform.
                services.AddTransient<IUiCallerStarter, WinUiCallerStarter>()
                        .AddTransient<IJobRedirector, WinJobRedirector>()
                        .AddTransient<IOsInteropStep, WinInteropStep>()
                        .AddTransient<IWinProcessHelper, WinProcessHelper>()
                        .AddTransient<ILegacySettingsLoader, LegacySettingsLoader>()
                        .AddTransient<IPortManagerNative, PortManagerNative>()
                        .AddTransient<INetworkPortFix, WinNetworkPortFix>()
                        .AddTransient<IPrinterStatusSetter, WinPrinterStatusSetter>()
                        .AddTransient<IUsbPrinterPauser, WinUsbPrinterPauser>()
                        .AddTransient<IUsbPrivateInfoLoader, WinUsbPrivateInfoLoader>()
                        .AddTransient<IUsbPrinterLister, WinUsbPrinterLister>()
                        .AddTransient<IWinPrinterRegistry, WinPrinterRegistry>()
                        .AddTransient<ILexmarkPortUtil, LexmarkPortUtil>()
                        .AddTransient<ITcpIpPortUtil, TcpIpPortUtil>()
                        .AddTransient<IWsdPortUtils, WsdPortUtils>()
                        .AddTransient<IReleasedLocalJobProcessor, WinReleasedLocalJobProcessor>()
                        .AddTransient<IJobDeleter, WinJobDeleter>()
                        .AddTransient<ISpoolDirUtils, SpoolDirUtils>()
                        .AddTransient<IWinJobGetter, WinJobGetter>()
                        .AddTransient<IWinJobSetter, WinJobSetter>()
                        .AddTransient<IWinJobNotificationProcessor, WinJobNotificationProcessor>()
                        .AddTransient<IWinJobsMonitorFactory, WinJobsMonitorFactory>()
                        .AddTransient<IPortUtils, WinPortUtils>()
                        .AddTransient<IWinSpoolAdapter, WinSpoolAdapter>();

                // On Windows the printer manager, jobs monitor manager, duplicate-job tracker and
                // USB inventory are singletons, so everything that injects them shares their
                // state.
                services.AddSingleton<ISecurityTag, WinSecurityTag>()
                        .AddSingleton<IInventoryUsb, InventoryUsb>()
                        .AddSingleton<IWinPrinterManager, WinPrinterManager>()
                        .AddSingleton<IWinJobsDuplicates, WinJobsDuplicates>()
                        .AddSingleton<IWinJobsMonitorManager, WinJobsMonitorManager>()
                        .AddSingleton<IPrinterChangesMonitor, WinPrinterChangesMonitor>()
                        .AddSingleton<IPrinterLister, WinPrinterLister>();
            }

            // These run after all registrations but before the provider is built. The certificate
            // file, option sources and folders therefore exist before any service is constructed.
            // ConfigureOptions receives the same service collection, so its registrations land
            // alongside the ones above.
            GenerateCertificate();
            ConfigureOptions(services);
            CreateDirectories();
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders and does nothing if
        /// the folder already exists. That makes it safe to run at every startup. Work, billing,
        /// log, secure-print, spool-save and NPL backup folders are all prepared before services
        /// that write to them are built.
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
            // The trace folder path comes from DefaultSettings rather than ServiceDefaults, unlike
            // the other folders.
            Directory.CreateDirectory(DefaultSettings.TracePath);
        }

        /// <summary>
        /// A certificate is generated only when the file is missing, so an existing certificate is
        /// reused across restarts and never overwritten. The permission change at the end runs
        /// every time, so the file mode is set again on each start even for an existing
        /// certificate.
        /// </summary>
        private static void GenerateCertificate()
        {
            if (!File.Exists(ServiceDefaults.CertificateFile))
            {
                // A 2048-bit RSA key is created for the certificate and disposed when the block
                // ends. The export happens inside the block, while the key object is still in
                // scope.
                using (var rsa = System.Security.Cryptography.RSA.Create(2048))
                {
                    // With the constants above this gives "O=Sample Org, OU=Sample Unit".
                    var dn = $"O={Organization}, OU={OrganizationalUnit}";
                    // The request signs with SHA-256 and PKCS#1 v1.5 padding using the same RSA
                    // key as the certificate's public key. That pairing is what makes the
                    // certificate self-signed.
                    var request = new System.Security.Cryptography.X509Certificates.CertificateRequest(dn, rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                    // Validity starts at the current local time and runs for ten years. A
                    // certificate created at startup therefore expires ten years after that first
                    // run, and it is not renewed while the file still exists.
                    var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(10));

                    // The PFX export contains the certificate along with the private key generated
                    // above. It is written as raw bytes to the configured certificate path,
                    // replacing nothing because the file was just checked to be absent.
                    File.WriteAllBytes(ServiceDefaults.CertificateFile, cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx));
                }
            }

            // Built directly, not resolved from the container, because no service provider exists
            // yet during ConfigureServices.
            var runtime = new RuntimeHelper();
            var chmod = new Chmod(runtime);
            // Applied whether or not the certificate was just generated, so the file's permissions
            // are set on every startup.
            chmod.Set(ServiceDefaults.CertificateFile, IChmod.ChmodPermissions.Read_Write);
        }
    }
}
