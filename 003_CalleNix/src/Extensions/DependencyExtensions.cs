/*
 * Registers the program's services with Microsoft.Extensions.DependencyInjection, giving each one
 * a lifetime and, for work tied to the operating system, an implementation chosen per platform.
 * ConfigureDependencies first adds platform-neutral transient services and then process-wide
 * singletons. Next come the hosted services, which the generic host starts in the order they are
 * added here. A runtime platform check then adds either a CUPS set for Linux and macOS (the two
 * are nearly identical) or a Windows spooler set, so each platform interface gets one
 * implementation on each of those three platforms. It ends with scoped units of work, repositories
 * and virtual-queue services, and with FluentValidation validators keyed by their
 * AbstractValidator base type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Claims;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Application.BackgroundServices;
using CalleNix.Application.BackgroundServices.Cups;
using CalleNix.Application.BackgroundServices.Windows;
using CalleNix.Application.JobProcess;
using CalleNix.Application.JobProcess.Cups;
using CalleNix.Application.JobProcess.Windows;
using CalleNix.Application.Services;
using CalleNix.Application.Services.ServerSide;
using CalleNix.Application.Services.Settings;
using CalleNix.Application.Services.UserStationSide;
using CalleNix.Domain.Authorization;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.Commons.Native;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.Authentication.QuotaViewer;
using CalleNix.Domain.Features.Auditing;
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
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring.Sync;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.PrintJobCache;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Features.VirtualQueues;
using CalleNix.Domain.Legacy;
using CalleNix.Domain.Legacy.Cache;
using CalleNix.Domain.Legacy.Crypto;
using CalleNix.Domain.Legacy.ExternalServices;
using CalleNix.Domain.Legacy.LegacyGlobalization;
using CalleNix.Domain.Legacy.PopUps.ClientSide;
using CalleNix.Domain.Legacy.PopUps.ServerSide;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Infra.Authorization;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Commons.Crypto;
using CalleNix.Infra.Commons.Helpers;
using CalleNix.Infra.Commons.Licenses;
using CalleNix.Infra.Database;
using CalleNix.Infra.Database.Repositories.LocalSettings;
using CalleNix.Infra.Database.Repositories.PublicServer;
using CalleNix.Infra.ExternalServices.Agent;
using CalleNix.Infra.ExternalServices.CUPS;
using CalleNix.Infra.ExternalServices.Host;
using CalleNix.Infra.ExternalServices.OsxServices;
using CalleNix.Infra.ExternalServices.Releaser;
using CalleNix.Infra.ExternalServices.Systemd;
using CalleNix.Infra.ExternalServices.UiCaller;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.WinServices;
using CalleNix.Infra.ExternalServices.WinSpool;
using CalleNix.Infra.ExternalServices.WinSpool.Monitors;
using CalleNix.Infra.ExternalServices.WinSpool.PrintProcessors;
using CalleNix.Infra.Native.Conversor;
using CalleNix.Infra.Native.Inventory;
using CalleNix.Infra.Native.IppTools;
using CalleNix.Infra.Native.Parsers;
using CalleNix.Infra.Native.PortManager;
using CalleNix.Infra.Sockets;
using CalleNix.Infra.Usb;
using CalleNix.Infra.Web;

using JobProcessor = CalleNix.Application.JobProcess.JobProcessor;
using IDeletedLocalJobProcessor = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.IDeletedLocalJobProcessor;
using DeletedLocalJobProcessor = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.DeletedLocalJobProcessor;
using IJobExpirationValidator = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.IJobExpirationValidator;
using JobExpirationValidator = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.JobExpirationValidator;
using ILocallyRetainedJobInfoLoader = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.ILocallyRetainedJobInfoLoader;
using LocallyRetainedJobInfoLoader = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.LocallyRetainedJobInfoLoader;
using IExpiredJobsHelper = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.IExpiredJobsHelper;
using ExpiredJobsHelper = CalleNix.Domain.Features.SecurePrint.LocalSecurePrint.ExpiredJobsHelper;
using OfflineModeHandler = CalleNix.Domain.Features.Settings.OfflineModeHandler;
using IPopUpClients = CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients;
using PopUpClients = CalleNix.Domain.Features.PopUps.Hubs.PopUpClients;
using IPortUtils = CalleNix.Domain.Commons.IPortUtils;
using IWinPrinterManager = CalleNix.Domain.Commons.IWinPrinterManager;
namespace CalleNix.Extensions;

/// <summary>
/// Extensões de métodos para configurar as dependência do projeto
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não há sentido em testar a injeção de dependências e métodos do HostBuilder")]
public static class DependencyExtensions
{
    /// <summary>
    /// Configurar as denpendências do projeto
    /// </summary>
    public static void ConfigureDependencies(this IServiceCollection services)
    {
        // Transient: the container builds a new instance on every resolution, so two consumers
        // never share one of these objects. A transient injected into a singleton is built once
        // and then lives as long as that singleton.
        services.AddTransient<IFile, FileAdapter>();
        services.AddTransient<IFileSystem, FileSystem>();
        services.AddTransient<IChmod, Chmod>();
        services.AddTransient<IComputerMetaDataFactory, ComputerMetaDataFactory>();
        services.AddTransient<INetworkHelper, NetworkHelper>();
        services.AddTransient<IStrongNameCreator, StrongNameCreator>();
        services.AddTransient<IHostHttpClient, HostHttpClient>();
        services.AddTransient<IReleaserHttpClient, ReleaserHttpClient>();
        // A new ControlSettingsCache is built for each consumer; only the ControlSettingsManager
        // singleton registered further down is one shared instance for the process.
        services.AddTransient<IControlSettingsCache, ControlSettingsCache>();
        services.AddTransient<IBillingLister, BillingLister>();
        services.AddTransient<IBillingWriter, BillingWriter>();
        services.AddTransient<IBillingDuplicatesController, BillingDuplicatesController>();
        services.AddTransient<IPrintLogFactory, PrintLogFactory>();
        services.AddTransient<IPrintLogWriter, PrintLogWriter>();
        services.AddTransient<IPrintLogFeature, PrintLogFeature>();
        services.AddTransient<IVirtualQueuesPrintLogsFeature, VirtualQueuesPrintLogsFeature>();
        services.AddTransient<IPrintLogSender, PrintLogSender>();
        services.AddTransient<ICupsJobOptionsParser, CupsJobOptionsParser>();
        services.AddTransient<IJobCancel, JobCancel>();
        // JobProcessor is the class from CalleNix.Application.JobProcess, bound by the alias at
        // the top of the file. IJobProcessorLegacy on the next line resolves to a separate class,
        // so a caller picks the processing path by the interface it asks for.
        services.AddTransient<IJobProcessor, JobProcessor>();
        services.AddTransient<IJobProcessorLegacy, JobProcessorLegacy>();
        services.AddTransient<IJobContextManager, JobContextManager>();
        services.AddTransient<IRuntimeHelper, RuntimeHelper>();
        services.AddTransient<IAlertPopUp, AlertPopUp>();
        services.AddTransient<IFileSystemWatcherFactory, FileSystemWatcherFactory>();
        services.AddTransient<IHostPrintCall, HostPrintCall>();
        services.AddTransient<IDomainUtils, DomainUtils>();
        services.AddTransient<IActiveDirectoryAdapter, ActiveDirectoryAdapter>();
        services.AddTransient<IParser, Parser>();
        services.AddTransient<IEMFParser, EMF>();
        services.AddTransient<IReversalQuotas, ReversalQuotas>();
        // Each job processing step is registered under its own interface rather than a shared step
        // interface, so the order in which steps run is not decided by this registration list.
        services.AddTransient<IConversionStep, ConversionStep>();
        services.AddTransient<IParserStep, ParserStep>();
        services.AddTransient<IPolicyAndQuotasStep, PolicyAndQuotasStep>();
        services.AddTransient<IConvertedJobAdjuster, ConvertedJobAdjuster>();
        services.AddTransient<IAuthenticationStep, AuthenticationStep>();
        services.AddTransient<IAuthenticationValidator, AuthenticationValidator>();
        services.AddTransient<IInteractiveAuthentication, InteractiveAuthentication>();
        services.AddTransient<IAuthenticationPopUp, AuthenticationPopUp>();
        services.AddTransient<IUnathendedAuthentication, UnathendedAuthentication>();
        services.AddTransient<IChargebackPopUp, ChargebackPopUp>();
        services.AddTransient<IChargebackStep, ChargebackStep>();
        services.AddTransient<ISecurePrintOutputStep, SecurePrintOutputStep>();
        services.AddTransient<ILocalSecurePrintPopUp, LocalSecurePrintPopUp>();
        services.AddTransient<ILocalSecurePrintStep, LocalSecurePrintStep>();
        // A new SessionMemoryManager is made per resolution. The ISessionMemoryCache registered
        // below is a singleton, so that cache is the one instance of this feature that lasts
        // across resolutions.
        services.AddTransient<ISessionMemoryManager, SessionMemoryManager>();
        services.AddTransient<IPostProcessStep, PostProcessStep>();
        services.AddTransient<ITorrelioPrintReleaser, TorrelioPrintReleaser>();
        services.AddTransient<IUserExceptionValidator, UserExceptionValidator>();
        // This registration and those for job expiration, locally retained job info and expired
        // jobs resolve through the aliases at the top of the file to types in
        // Features.SecurePrint.LocalSecurePrint, so the many imported namespaces cannot make these
        // names ambiguous.
        services.AddTransient<IDeletedLocalJobProcessor, DeletedLocalJobProcessor>();
        services.AddTransient<IJobExpirationValidator, JobExpirationValidator>();
        services.AddTransient<IProxyKeyring, ProxyKeyring>();
        services.AddTransient<IQuotaViewerAuthenticator, QuotaViewerAuthenticator>();
        services.AddTransient<IHostPrinterDatabase, HostPrinterDatabase>();
        services.AddTransient<IIgnoredJobValidator, IgnoredJobValidator>();
        services.AddTransient<IPortExceptionValidator, PortExceptionValidator>();
        services.AddTransient<IRegistryHelper, RegistryHelper>();
        services.AddTransient<IErrorPopUp, ErrorPopUp>();
        services.AddTransient<IPrinterExceptionValidator, PrinterExceptionValidator>();
        services.AddTransient<IDailyNplFeature, DailyNplFeature>();
        services.AddTransient<IUnixProcessCaller, UnixProcessCaller>();
        services.AddTransient<IPostAuthStep, PostAuthStep>();
        services.AddTransient<ICupsJobParser, CupsJobParser>();
        services.AddTransient<IDuplicateJobsFeature, DuplicateJobsFeature>();
        services.AddTransient<ILpdPortValidator, LpdPortValidator>();
        services.AddTransient<IBlockCopiesFeature, BlockCopiesFeature>();
        services.AddTransient<IUsbDataCollector, UsbDataCollector>();
        services.AddTransient<IUsbPrivateInfoResolver, UsbPrivateInfoResolver>();
        services.AddTransient<IToolParametersFeature, ToolParametersFeature>();
        services.AddTransient<ILocallyRetainedJobInfoLoader, LocallyRetainedJobInfoLoader>();
        // The status log factory, writer, feature and sender, like the print log set above, are
        // all transient, so each consumer gets its own chain of objects.
        services.AddTransient<IStatusLogFactory, StatusLogFactory>();
        services.AddTransient<IStatusLogWriter, StatusLogWriter>();
        services.AddTransient<ISupplyReadingFactory, SupplyReadingFactory>();
        services.AddTransient<IStatusLogFeature, StatusLogFeature>();
        services.AddTransient<IWinUsbGenericInfoLoader, WinUsbGenericInfoLoader>();
        services.AddTransient<IStatusLogSender, StatusLogSender>();
        services.AddTransient<IMaxJobWarningFeature, MaxJobWarningFeature>();
        services.AddTransient<IErpNamehabilityFeature, ErpNamehabilityFeature>();
        services.AddTransient<IReleaserOfflinePopUp, ReleaserOfflinePopUp>();
        services.AddTransient<IReleaserCostPopUp, ReleaserCostPopUp>();
        // OfflineModeHandler is bound through an alias to the type in Features.Settings.
        services.AddTransient<IOfflineModeHandler, OfflineModeHandler>();
        services.AddTransient<ICupsJobConversion, CupsJobConversion>();
        services.AddTransient<IConversionHelper, ConversionHelper>();
        services.AddTransient<IChargebackTitleSelection, ChargebackTitleSelection>();
        services.AddTransient<IAgentHttpClient, AgentHttpClient>();
        services.AddTransient<INciWriter, NciWriter>();
        services.AddTransient<IContingencyPopUp, ContingencyPopUp>();
        services.AddTransient<IExpiredJobsHelper, ExpiredJobsHelper>();
        services.AddTransient<ICupsJobPostProcess, CupsJobPostProcess>();
        services.AddTransient<ICupsJobService, CupsJobService>();
        services.AddTransient<ICupsJobPreProcess, CupsJobPreProcess>();
        services.AddTransient<ISecurePrintInputStep, SecurePrintInputStep>();
        services.AddTransient<IUsbRules, UsbRules>();
        services.AddTransient<IAuditing, Auditing>();
        services.AddTransient<IOSInformation, OSInformation>();
        services.AddTransient<IConnectionTestStep, ConnectionTestStep>();
        services.AddTransient<IConnectionTest, ConnectionTest>();
        services.AddTransient<IReleaserContingency, ReleaserContingency>();
        services.AddTransient<IConnectionTestPopUp, ConnectionTestPopUp>();
        services.AddTransient<IUploadFeedbackPopUp, UploadFeedbackPopUp>();
        services.AddTransient<IJobProcessErrorHandler, JobProcessErrorHandler>();
        services.AddTransient<IJobContextBuilder, JobContextBuilder>();
        services.AddTransient<ILogHelper, LogHelper>();
        services.AddTransient<IChown, Chown>();
        services.AddTransient<IJwtTokenFactory, JwtTokenFactory>();
        services.AddTransient<IVirtualQueuesValidator, VirtualQueuesValidator>();
        services.AddTransient<IFileStream, FileStreamAdapter>();
        services.AddTransient<IVirtualQueuesStep, VirtualQueuesStep>();
        services.AddTransient<IDatabaseConnectionTest, DatabaseConnectionTest>();
        services.AddTransient<IVirtualQueuesSilentInstall, VirtualQueuesSilentInstall>();
        services.AddTransient<IPopUpLegacyHttpClient, PopUpLegacyHttpClient>();
        services.AddTransient<ILegacyClientPopUpFactory, LegacyClientPopUpFactory>();
        // Consumers receive time through IClock, so this one registration decides which clock the
        // whole program reads.
        services.AddTransient<IClock, SystemClock>();
        services.AddTransient<IIgnoredPrinterRulesFeature, IgnoredPrinterRulesFeature>();

        // Singletons: one instance is created on first resolution and then reused by every
        // consumer for the life of the container. A change to the state of these caches, keyrings
        // and managers is therefore seen by every transient and hosted service that holds them.
        services.AddSingleton<IJobLegacyCache, JobLegacyCache>();
        // The partly qualified name Domain.Web.IHttpClientFactory is resolved from the enclosing
        // CalleNix namespace, so it binds CalleNix.Domain.Web.IHttpClientFactory.
        services.AddSingleton<Domain.Web.IHttpClientFactory, HttpClientFactory>();
        services.AddSingleton<IPrintersCache, PrintersCache>();
        services.AddSingleton<IJobExecutionTracker, JobExecutionTracker>();
        services.AddSingleton<IBillingCache, BillingCache>();
        // Keyring and KeyringLegacy are separate singletons, so each interface gets its own single
        // instance, not one object shared by both.
        services.AddSingleton<IKeyring, Keyring>();
        services.AddSingleton<IKeyringLegacy, KeyringLegacy>();
        services.AddSingleton<IBillingFeature, BillingFeature>();
        // IPopUpClients and PopUpClients come from the aliases to Features.PopUps.Hubs. As a
        // singleton, one client collection serves every consumer.
        services.AddSingleton<IPopUpClients, PopUpClients>();
        services.AddSingleton<IPublicPopUpsClients, PublicPopUpsClients>();
        services.AddSingleton<IAuthenticationDomains, AuthenticationDomains>();
        services.AddSingleton<IControlSettingsManager, ControlSettingsManager>();
        services.AddSingleton<IChargebackAccountsManager, ChargebackAccountsManager>();
        // ISettingsLoader resolves to SettingsLoaderV5, so changing which loader the program uses
        // only needs a change here.
        services.AddSingleton<ISettingsLoader, SettingsLoaderV5>();
        services.AddSingleton<ISessionMemoryCache, SessionMemoryCache>();
        services.AddSingleton<IConversionLib, ConversionLib>();
        services.AddSingleton<ISecurityLib, SecurityLib>();
        services.AddSingleton<IDriverExceptionValidator, DriverExceptionValidator>();
        services.AddSingleton<ISaveSpool, SaveSpool>();
        services.AddSingleton<IEcoToner, EcoToner>();
        services.AddSingleton<IDuplicateJobsManager, DuplicateJobsManager>();
        services.AddSingleton<IDisableAdvancedSettingsFeature, DisableAdvancedSettingsFeature>();
        // UsbMonitorService is registered only as the singleton behind IUsbMonitorFeature, not
        // through AddHostedService, so this method does not make the host start it.
        services.AddSingleton<IUsbMonitorFeature, UsbMonitorService>();
        services.AddSingleton<IPjlRequest, PjlRequest>();
        services.AddSingleton<IUsbErrorMonitor, UsbErrorMonitor>();
        services.AddSingleton<IRecentlyProcessedJobs, RecentlyProcessedJobs>();
        services.AddSingleton<IReleaserContingencyCache, ReleaserContingencyCache>();
        services.AddSingleton<IAsposeManager, AsposeManager>();
        services.AddSingleton<IContingencyJobsManager, ContingencyJobsManager>();
        services.AddSingleton<IVirtualQueuesJobManager, VirtualQueuesJobManager>();
        services.AddSingleton<IRemoteServerManager, RemoteServerManager>();
        services.AddSingleton<IErrorLogsSink, ErrorLogsSink>();
        services.AddSingleton<IJwtSecretManager, JwtSecretManager>();
        services.AddSingleton<INetworkPrinterDataCollector, NetworkPrinterDataCollector>();
        services.AddSingleton<IPrintersSyncCacheUtils, PrintersSyncCacheUtils>();
        services.AddSingleton<IFullPrintersSync, FullPrintersSync>();
        services.AddSingleton<IPartialPrinterSync, PartialPrinterSync>();
        services.AddSingleton<IRemovedPrintersSync, RemovedPrintersSync>();
        services.AddSingleton<ITimeUpdatePrintersSync, TimeUpdatePrintersSync>();
        services.AddSingleton<IVirtualQueuesContingencyCache, VirtualQueuesContingencyCache>();
        services.AddSingleton<IReleasedLocalJobsManager, ReleasedLocalJobsManager>();
        services.AddSingleton<ILegacyGlobalization, LegacyGlobalization>();
        services.AddSingleton<IPopUpLegacyFactory, PopUpLegacyFactory>();
        // TimeUpdateService is registered as its own type so that the hosted-service registration
        // below can hand the host this same singleton. Code that injects TimeUpdateService then
        // reaches the instance the host is running.
        services.AddSingleton<TimeUpdateService>();

        // Hosted services: by default the generic host calls StartAsync on each one in the order
        // it was added and stops them in reverse order. UninstallLegacyAgentService is therefore
        // started first and stopped last.
        services.AddHostedService<UninstallLegacyAgentService>();

        // DbMigrationService starts before every hosted service added after it. Work it finishes
        // inside StartAsync is complete before their StartAsync runs, but work left to a
        // background loop can overlap them.
        services.AddHostedService<DbMigrationService>();

        // The Windows spooler monitor is added ahead of the platform branch below, so on Windows
        // it is the third hosted service started. The CUPS monitors for Linux and macOS are added
        // inside that branch instead and start after all the common hosted services.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            services.AddHostedService<WinSpoolMonitorService>();

        services.AddHostedService<UiCallerProcessService>();

        services.AddHostedService<SilentInstallService>();

        // The factory returns the singleton registered above instead of letting AddHostedService
        // build its own. With AddHostedService<TimeUpdateService>() alone, the host would run one
        // instance while injected consumers got another.
        services.AddHostedService<TimeUpdateService>(serviceProvider => serviceProvider.GetRequiredService<TimeUpdateService>());

        // The hosted services from here on are added on every platform, in the order written,
        // after the UI caller, silent install and time update services.
        services.AddHostedService<RealTimeSettingsService>();

        services.AddHostedService<LogRollService>();

        services.AddHostedService<LocalSecurePrintExpirationService>();

        services.AddHostedService<UsbTimeUpdateService>();

        services.AddHostedService<ReleasedPrintJobExpirationService>();

        // JobExecutionTrackerGC is the last hosted service added on every platform except Linux
        // and macOS, where the CUPS monitors in the branch below follow it.
        services.AddHostedService<JobExecutionTrackerGC>();


        // At most one branch runs, tested in the order Linux, Windows, macOS. On any other
        // platform none runs, so IPortUtils, IJobDeleter, IPrinterLister and the other platform
        // interfaces have no implementation there, and a service that needs them cannot be
        // constructed.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Added inside the branch rather than with the common hosted services, so on Linux
            // CupsMonitorService is the last hosted service started and the first stopped.
            services.AddHostedService<CupsMonitorService>();

            // This CUPS list matches the macOS branch entry for entry except for IServiceManager,
            // which is CupsServiceManager here and OsxServiceManager there. Keeping both CUPS
            // platforms alike means making the same change in both lists.
            services.AddTransient<ICupsPrintersParser, CupsPrintersParser>();
            services.AddTransient<IJobDeleter, CupsJobDeleter>();
            services.AddTransient<IPpdParser, PpdParser>();
            // IPortUtils is the Domain.Commons interface named by the alias at the top of the
            // file. Each platform branch registers it with its own implementation, CupsPortUtils
            // here.
            services.AddTransient<IPortUtils, CupsPortUtils>();
            services.AddTransient<IUsbPrinterLister, CupsUsbPrinterLister>();
            services.AddTransient<IUsbPrivateInfoLoader, CupsUsbPrivateInfoLoader>();
            services.AddTransient<ICupsUsbBasicInfoLoader, CupsUsbBasicInfoLoader>();
            // This is the one registration in the Linux list that differs from the macOS list.
            services.AddTransient<IServiceManager, CupsServiceManager>();
            services.AddTransient<IOsInteropStep, CupsInteropStep>();
            services.AddTransient<IJobRedirector, CupsJobRedirector>();
            // UnixUiCallerStarter is the same starter used on macOS; Windows registers
            // WinUiCallerStarter under the same interface.
            services.AddTransient<IUiCallerStarter, UnixUiCallerStarter>();
            services.AddTransient<IPrintQueueValidator, CupsPrintQueueValidator>();
            services.AddTransient<IPrintQueueCreator, CupsPrintQueueCreator>();
            services.AddTransient<IDriverValidator, CupsDriverValidator>();
            services.AddTransient<IPrintJobCreator, CupsPrintJobCreator>();
            services.AddTransient<IJobTitleUtils, CupsJobTitleUtils>();
            services.AddTransient<IPrintQueueDeleter, CupsPrintQueueDeleter>();
            services.AddTransient<ILocallyRetainedJobManager, CupsLocallyRetainedJobManager>();
            services.AddTransient<ICupsPrinterDnssdFinder, CupsPrinterDnssdFinder>();

            // IPrinterLister and ISecurityTag are singletons on every platform.
            // IPrinterChangesMonitor, IIppToolsNative and ICupsBackendInstaller are registered
            // only in the CUPS branches, so code that needs them can be resolved only on Linux or
            // macOS.
            services.AddSingleton<IPrinterLister, CupsPrinterLister>();
            services.AddSingleton<IPrinterChangesMonitor, CupsPrinterChangesMonitor>();
            services.AddSingleton<ISecurityTag, CupsSecurityTag>();
            services.AddSingleton<IIppToolsNative, IppToolsNative>();
            services.AddSingleton<ICupsBackendInstaller, CupsBackendInstaller>();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Several interfaces in this branch, such as IWinSpoolAdapter, IWinJobService,
            // ISpoolDirUtils and IPortManagerNative, have no CUPS registration, so services that
            // depend on them resolve only on Windows.
            services.AddTransient<IWinSpoolAdapter, WinSpoolAdapter>();
            // The Windows implementation behind the same aliased IPortUtils interface that the
            // CUPS branches register.
            services.AddTransient<IPortUtils, WinPortUtils>();
            services.AddTransient<IWinJobNotificationProcessor, WinJobNotificationProcessor>();
            services.AddTransient<IWinJobSetter, WinJobSetter>();
            services.AddTransient<IWinJobGetter, WinJobGetter>();
            services.AddTransient<ISpoolDirUtils, SpoolDirUtils>();
            services.AddTransient<IJobDeleter, WinJobDeleter>();
            // The WSD, TCP/IP and Lexmark port helpers each have their own interface, so each port
            // kind can be swapped or mocked separately.
            services.AddTransient<IWsdPortUtils, WsdPortUtils>();
            services.AddTransient<ITcpIpPortUtil, TcpIpPortUtil>();
            services.AddTransient<ILexmarkPortUtil, LexmarkPortUtil>();
            services.AddTransient<IWinPrinterRegistry, WinPrinterRegistry>();
            services.AddTransient<IUsbPrinterLister, WinUsbPrinterLister>();
            services.AddTransient<IUsbPrivateInfoLoader, WinUsbPrivateInfoLoader>();
            services.AddTransient<IUsbPrinterPauser, WinUsbPrinterPauser>();
            services.AddTransient<IPrinterStatusSetter, WinPrinterStatusSetter>();
            services.AddTransient<INetworkPortFix, WinNetworkPortFix>();
            services.AddTransient<IPortManagerNative, PortManagerNative>();
            // IOsInteropStep, IJobRedirector, IUiCallerStarter and the print queue and driver
            // interfaces below are also registered in the CUPS branches. Platform-neutral code can
            // depend on them and gets the Win implementations here.
            services.AddTransient<IOsInteropStep, WinInteropStep>();
            services.AddTransient<IJobRedirector, WinJobRedirector>();
            services.AddTransient<IUiCallerStarter, WinUiCallerStarter>();
            services.AddTransient<IPrintQueueValidator, WinPrintQueueValidator>();
            services.AddTransient<IPrintQueueCreator, WinPrintQueueCreator>();
            services.AddTransient<IDriverValidator, WinDriverValidator>();
            services.AddTransient<IPrintJobCreator, WinPrintJobCreator>();
            services.AddTransient<IWinJobService, WinJobService>();
            services.AddTransient<IJobTitleUtils, WinJobTitleUtils>();
            services.AddTransient<IPrintQueueDeleter, WinPrintQueueDeleter>();
            services.AddTransient<IServiceManager, WinServiceManager>();
            services.AddTransient<ILocallyRetainedJobManager, WinLocallyRetainedJobManager>();

            // IWinPrinterManager below resolves through the alias to the Domain.Commons interface
            // and exists only on Windows; the printer lister and security tag are singletons here
            // as on the CUPS platforms.
            services.AddSingleton<IPrinterLister, WinPrinterLister>();
            services.AddSingleton<IWinJobsDuplicates, WinJobsDuplicates>();
            services.AddSingleton<IWinPrinterManager, WinPrinterManager>();
            services.AddSingleton<IInventoryUsb, InventoryUsb>();
            services.AddSingleton<ISecurityTag, WinSecurityTag>();
            // One WinSpoolFailureMonitor instance is kept for the process, so every consumer on
            // Windows shares its state.
            services.AddSingleton<IWinSpoolFailureMonitor, WinSpoolFailureMonitor>();
            // This is a transient registration placed among the singletons, so each resolution
            // gets a new installer.
            services.AddTransient<IWinPrintProcessorInstaller, WinPrintProcessorInstaller>();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS adds CupsPermissionFixBackgroundService after CupsMonitorService, so on macOS
            // it is the last hosted service started and the first stopped.
            services.AddHostedService<CupsMonitorService>();
            services.AddHostedService<CupsPermissionFixBackgroundService>();

            services.AddTransient<ICupsPrintersParser, CupsPrintersParser>();
            services.AddTransient<IJobDeleter, CupsJobDeleter>();
            services.AddTransient<IPpdParser, PpdParser>();
            services.AddTransient<IPortUtils, CupsPortUtils>();
            services.AddTransient<IUsbPrinterLister, CupsUsbPrinterLister>();
            services.AddTransient<IUsbPrivateInfoLoader, CupsUsbPrivateInfoLoader>();
            services.AddTransient<ICupsUsbBasicInfoLoader, CupsUsbBasicInfoLoader>();
            // OsxServiceManager replaces the CupsServiceManager used on Linux; every other
            // registration in this branch is the same as on Linux.
            services.AddTransient<IServiceManager, OsxServiceManager>();
            services.AddTransient<IOsInteropStep, CupsInteropStep>();
            services.AddTransient<IJobRedirector, CupsJobRedirector>();
            services.AddTransient<IUiCallerStarter, UnixUiCallerStarter>();
            services.AddTransient<IPrintQueueValidator, CupsPrintQueueValidator>();
            services.AddTransient<IPrintQueueCreator, CupsPrintQueueCreator>();
            services.AddTransient<IDriverValidator, CupsDriverValidator>();
            services.AddTransient<IPrintJobCreator, CupsPrintJobCreator>();
            services.AddTransient<IJobTitleUtils, CupsJobTitleUtils>();
            services.AddTransient<IPrintQueueDeleter, CupsPrintQueueDeleter>();
            services.AddTransient<ILocallyRetainedJobManager, CupsLocallyRetainedJobManager>();
            services.AddTransient<ICupsPrinterDnssdFinder, CupsPrinterDnssdFinder>();

            // The same five CUPS singletons as the Linux branch, each one instance per process.
            services.AddSingleton<IPrinterLister, CupsPrinterLister>();
            services.AddSingleton<IPrinterChangesMonitor, CupsPrinterChangesMonitor>();
            services.AddSingleton<ISecurityTag, CupsSecurityTag>();
            services.AddSingleton<IIppToolsNative, IppToolsNative>();
            services.AddSingleton<ICupsBackendInstaller, CupsBackendInstaller>();
        }

        // Scoped: one instance per DI scope, shared by everything resolved in that scope, so each
        // scope gets its own unit of work. A singleton must not take these through its
        // constructor: with scope validation on, resolving a scoped service from the root provider
        // throws, and without it one instance would be kept for the whole process.
        services.AddScoped<IPublicServerUnitOfWork, PublicServerUnitOfWork>();
        services.AddScoped<ILocalSettingsUnitOfWork, LocalSettingsUnitOfWork>();
        services.AddScoped<IUserStationEntityRepository, UserStationEntityRepository>();
        services.AddScoped<IVirtualQueueEntityRepository, VirtualQueueEntityRepository>();
        services.AddScoped<IVirtualQueueTokenEntityRepository, VirtualQueueTokenEntityRepository>();
        services.AddScoped<IUserStationTokenEntityRepository, UserStationTokenEntityRepository>();
        services.AddScoped<IBannedUserStationsRepository, BannedUserStationsRepository>();
        services.AddScoped<IPrinterDeviceEntityRepository, PrinterDeviceEntityRepository>();
        // MappedQueuesRepository is the one singleton among the repositories, so a single instance
        // lives for the process, and it must not take the scoped units of work above directly.
        services.AddSingleton<IMappedQueuesRepository, MappedQueuesRepository>();

        // These virtual-queue, user-station, banned-station and print-queue-settings services are
        // scoped like the repositories, so a new set is made for each scope.
        services.AddScoped<IVirtualQueuesService, VirtualQueuesService>();
        services.AddScoped<IUserStationTokenService, UserStationTokenService>();
        services.AddScoped<IVirtualQueuesTokenService, VirtualQueuesTokenService>();
        services.AddScoped<IUserStationService, UserStationService>();
        services.AddScoped<IVirtualQueuesDriverService, VirtualQueuesDriverService>();
        services.AddScoped<IVirtualQueuesJobService, VirtualQueuesJobService>();
        services.AddScoped<IBannedUserStationService, BannedUserStationService>();
        services.AddScoped<IPrintQueueSettingsService, PrintQueueSettingsService>();
        // The services from here to the validators are singletons, so the scoped-lifetime rule
        // above applies to them: they can hold transient and singleton dependencies but not the
        // scoped repositories or units of work directly.
        services.AddSingleton<IMappedQueuesService, MappedQueuesService>();
        services.AddSingleton<ISettingsUpdateService, SettingsUpdateService>();
        services.AddSingleton<IOrphanedVirtualQueuesService, OrphanedVirtualQueuesService>();
        services.AddSingleton<IAdminTokenService, AdminTokenService>();
        services.AddSingleton<IAgentSettingsService, AgentSettingsService>();
        services.AddSingleton<ITlsCertificateService, TlsCertificateService>();

        // Validators are registered under FluentValidation's AbstractValidator<T> base class, so a
        // consumer must ask for AbstractValidator<T>; a request for IValidator<T> finds no
        // registration here. For example, VirtualQueueJwtTokenValidator resolves as
        // AbstractValidator<IEnumerable<Claim>> and checks a claim set.
        services.AddTransient<AbstractValidator<IEnumerable<Claim>>, VirtualQueueJwtTokenValidator>();
        services.AddTransient<AbstractValidator<AddMappedQueueInput>, AddMappedQueueInputValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesCreateInput>, VirtualQueuesCreateInputValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesDeleteInput>, VirtualQueuesDeleteInputValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesUpdateInput>, VirtualQueuesUpdateInputValidator>();
        services.AddTransient<AbstractValidator<RegisterUserStationInput>, RegisterUserStationInputValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesPrintInput>, VirtualQueuesPrintInputValidator>();
        // ToolSettingsValidator and, further down, CertificateSettingsValidator are keyed by
        // settings model types rather than by an API input type.
        services.AddTransient<AbstractValidator<ToolSettings>, ToolSettingsValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesTokenInput>, VirtualQueuesTokenInputValidator>();
        services.AddTransient<AbstractValidator<VirtualQueuesDeleteTokenInput>, VirtualQueuesDeleteTokenInputValidator>();
        services.AddTransient<AbstractValidator<UserStationBanInput>, UserStationBanInputValidator>();
        services.AddTransient<AbstractValidator<UserStationDeleteInput>, UserStationDeleteInputValidator>();
        // The validator for DatabaseSettingsApiInput is DatabaseSettingsValidator, so its name
        // does not follow the input name the way most of the others do.
        services.AddTransient<AbstractValidator<DatabaseSettingsApiInput>, DatabaseSettingsValidator>();
        services.AddTransient<AbstractValidator<SetAgentSettingsInput>, SetAgentSettingsInputValidator>();
        services.AddTransient<AbstractValidator<PrintQueuesSetSettingInput>, PrintQueuesSetSettingInputValidator>();
        // Each input type has one validator here. A second registration for the same
        // AbstractValidator<T> would make a single resolution return the later one, while
        // resolving IEnumerable<AbstractValidator<T>> would return both.
        services.AddTransient<AbstractValidator<CertificateSettings>, CertificateSettingsValidator>();
    }
}
