/*
 * Enriches a PrintJob before processing: each With method fills in printer info, virtual-queue or
 * released-job data, the PopUp user, advanced settings or legacy data from the injected caches,
 * managers and repositories. The builder keeps no state between calls; every result is written
 * onto the PrintJob, so later steps see what earlier ones set. Some steps poll with delays.
 * WithRemoteServerSupport reads PrinterInfo, so WithPrinterInfo must run first, and
 * WithLegacySupport only sets PopupUser when WithPopUps left it null.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using IPopUpClients = CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.VirtualQueues;
using CalleNix.Domain.Legacy.Cache;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Legacy.PopUps.ServerSide;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Commons.Contexts
{
    public class JobContextBuilder : IJobContextBuilder
    {
        private readonly IPrintersCache printersCache;
        private readonly IRemoteServerManager remoteServerManager;
        private readonly IPopUpClients popUpClients;
        private readonly IPublicPopUpsClients publicPopUpsClients;
        private readonly ISettingsLoader settingsLoader;
        private readonly IMappedQueuesRepository mappedQueuesRepository;
        private readonly IVirtualQueuesJobManager virtualQueuesJobManager;
        private readonly IJobTitleUtils jobTitleUtils;
        private readonly IReleasedLocalJobsManager releasedLocalJobsManager;
        private readonly IJobLegacyCache jobLegacyCache;
        private readonly IPopUpLegacyFactory popUpLegacyFactory;
        /// <summary>
        /// CurrentValue is read on each call, so later jobs see the latest option value.
        /// </summary>
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public JobContextBuilder(IPrintersCache printersCache, 
                                 IRemoteServerManager remoteServerManager,
                                 IPopUpClients popUpClients,
                                 IPublicPopUpsClients publicPopUpsClients,
                                 ISettingsLoader settingsLoader,
                                 IMappedQueuesRepository mappedQueuesRepository,
                                 IVirtualQueuesJobManager virtualQueuesJobManager,
                                 IJobTitleUtils jobTitleUtils,
                                 IReleasedLocalJobsManager releasedLocalJobsManager,
                                 IJobLegacyCache jobLegacyCache,
                                 IPopUpLegacyFactory popUpLegacyFactory,
                                 IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.printersCache = printersCache;
            this.remoteServerManager = remoteServerManager;
            this.popUpClients = popUpClients;
            this.publicPopUpsClients = publicPopUpsClients;
            this.settingsLoader = settingsLoader;
            this.mappedQueuesRepository = mappedQueuesRepository;
            this.virtualQueuesJobManager = virtualQueuesJobManager;
            this.jobTitleUtils = jobTitleUtils;
            this.releasedLocalJobsManager = releasedLocalJobsManager;
            this.jobLegacyCache = jobLegacyCache;
            this.popUpLegacyFactory = popUpLegacyFactory;
            this.agentSettings = agentSettings;
        }

        /// <summary>
        /// Looks the printer up by name up to 10 times, blocking the thread for 10 seconds after
        /// each miss but the last; a hit with non-null info is stored on the job, while 10 misses,
        /// about 90 seconds in all, end in JobProcessException.
        /// </summary>
        public void WithPrinterInfo(PrintJob printJob)
        {
            var maxRetries = 10;
            for (var i = 1; i <= maxRetries; i++)
            {
                var isCached = printersCache.GetCacheByName(printJob.PrinterName, out PrinterInfo pi);

                if (isCached && pi != null)
                {
                    printJob.PrinterInfo = pi;
                    return;
                }

                if (i < maxRetries)
                {
                    Task.Delay(TimeSpan.FromSeconds(10)).Wait();
                }
            }

            throw new JobProcessException($"Printer is not registered. Please restart the service");
        }

        /// <summary>
        /// Runs only when ServerWithLegacySupport is on. The job id must parse as a uint, so an id
        /// like "abc" throws here; legacy accounting info found for that id is loaded onto the job.
        /// </summary>
        public void WithLegacySupport(PrintJob printJob)
        {
            if (!agentSettings.CurrentValue.ServerWithLegacySupport)
            {
                return;
            }

            var hasAccountingInfo = jobLegacyCache.TryPopJobAccountingInfo(uint.Parse(printJob.JobId), out JobAccountingInfo jobAccountingInfo);

            if (hasAccountingInfo && jobAccountingInfo != null)
            {
                JobContext.Logger.Debug("Legacy retro compatibility support is enabled for this job");
                PrintJobLegacyInfoLoader.LoadLegacyInfo(printJob, jobAccountingInfo);
            }
            // Keeps any PopUp user already set; the factory may also return null.
            if (printJob.PopupUser == null)
            {
                printJob.PopupUser = popUpLegacyFactory.CreateLegacyPopUps(printJob);
                if (printJob.PopupUser != null)
                {
                    JobContext.Logger.Debug("Legacy retro compatibility support for PopUps is enabled for this job");
                }
            }
        }


        /// <summary>
        /// Needs PrinterInfo from WithPrinterInfo; when a remote server is found for the printer's
        /// address and serial number, the local PopUp connects to it.
        /// </summary>
        public void WithRemoteServerSupport(PrintJob printJob, CancellationToken cToken)
        {
            if (remoteServerManager.TryGetRemoteServer(printJob.PrinterInfo.NetworkAddress, printJob.PrinterInfo.SerialNumber, out RemoteServer server, cToken))
            {
                remoteServerManager.ConnectLocalPopUpToRemoteServer(server.Address.ToString(), cToken);
            }
        }

        public async Task WithPopUps(PrintJob printJob)
        {
            IPopUpUser user;
            JobContext.Logger.Debug("Trying to find the PopUp for the owner of this job");

            // Virtual-queue jobs are matched by user station id, up to 5 tries with a 1-second
            // await after every miss, the fifth included; ??= keeps a PopupUser already on the
            // job.
            if (printJob.IsVirtualQueueJob)
            {
                var maxTries = 5;
                for (int i = 1; i <= maxTries; i++)
                {
                    printJob.PopupUser ??= user = publicPopUpsClients.GetUserByUserStationId(printJob.UserStationId);
                    
                    if (printJob.PopupUser != null)
                    {
                        break;
                    }

                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
            else
            { 
                printJob.PopupUser ??= user = popUpClients.GetUser(printJob.UserName, printJob.OriginatingHost);
            }

            if (printJob.PopupUser != null)
            {
                JobContext.Logger.Debug("PopUp found");
            }
            else
            {
                JobContext.Logger.Debug("The owner of this job has no PopUp");
            }
        }

        /// <summary>
        /// Blocks on the async load; Wait(cToken) throws OperationCanceledException on cancellation
        /// and AggregateException if the load fails.
        /// </summary>
        public void WithAdvancedSettings(PrintJob printJob, CancellationToken cToken)
        {
            settingsLoader.LoadAdvancedSettings(printJob, cToken).Wait(cToken);
        }

        /// <summary>
        /// Links the job to a stored virtual-queue job or, if none is found, to the queue mapped to
        /// its printer; an unrecognized job type in the title skips both.
        /// </summary>
        public async Task WithPublicRemotePrintingSupport(PrintJob printJob, CancellationToken cToken, int msBetweenAttemps = 3000, int attemps = 5)
        {
            // For "00042¬TYPE¬Report.pdf", group 1 is "00042", group 2 is "TYPE" and group 3 is
            // "Report.pdf"; the greedy group 2 takes any extra ¬ parts, and the id keeps its
            // leading zeros.
            var match = Regex.Match(printJob.JobTitle, @$"([0-9]{{5}})¬(.*)¬(.*)");
            if (match.Success)
            {
                var jobType = match.Groups[2].Value;

                if (jobType != Domain.Defaults.ServiceDefaults.TORRELIOIppJob &&
                    jobType != Domain.Defaults.ServiceDefaults.TORRELIOWinPrintJob)
                {
                    return;
                }

                var virtualQueueJobId = match.Groups[1].Value;
                var originalJobTitle = match.Groups[3].Value;


                // Set before the lookups, so the title stays changed even if every attempt fails.
                jobTitleUtils.SetJobTitle(printJob, originalJobTitle);

                // With 5 attempts and 3000 ms, a missing job costs about 15 seconds, since the
                // delay follows every miss, and then falls through to the mapped-queue lookup.
                for (int i = 1; i <= attemps; i++)
                {
                    var hasFoundTheVirtualQueuesJob = LoadVirtualQueuesJob(virtualQueueJobId, originalJobTitle, printJob);

                    if (hasFoundTheVirtualQueuesJob)
                    {
                        return;
                    }
                    else
                    {
                        JobContext.Logger.Warning("It was not possible to load the virtual queue job in the attempt n{0}", i);
                        await Task.Delay(TimeSpan.FromMilliseconds(msBetweenAttemps));
                    }
                }
            }
            else
            {
                if (LoadVirtualQueuesJob(printJob.JobId, printJob.JobTitle, printJob))
                {
                    return;
                }
            }

            // Stored even when null; only a found mapping connects the local PopUp to its public
            // server.
            var mappedVirtualQueue = await mappedQueuesRepository.GetByPrintQueue(printJob.PrinterName, cToken);
            printJob.MappedVirtualQueue = mappedVirtualQueue;
                    
            if (mappedVirtualQueue != null)
            {
                remoteServerManager.ConnectLocalPopUpToRemotePublicServer(
                    mappedVirtualQueue.ServerAddress,
                    mappedVirtualQueue.Token,
                    cToken);
            }
        }

        /// <summary>
        /// False when no job is stored under jobId; a found job with IsIgnored true throws
        /// UserCanceledException. Otherwise its info is copied and newJobTitle is set after the
        /// copy, so it wins.
        /// </summary>
        private bool LoadVirtualQueuesJob(string jobId, string newJobTitle, PrintJob printJob)
        {
            if (!virtualQueuesJobManager.PopJob(jobId, out var foundPrintJob))
            {
                return false;
            }

            if (foundPrintJob.IsIgnored == true)
            {
                throw new UserCanceledException("Job canceled by the user station");
            }

            virtualQueuesJobManager.LoadJobInfo(printJob, foundPrintJob);

            printJob.JobTitle = newJobTitle;

            return true;
        }

        /// <summary>
        /// Only titles made of five digits, the releaser marker and the original title, joined by
        /// ¬, are handled.
        /// </summary>
        public void WithLocalSecurePrintSupport(PrintJob printJob)
        {
            var match = Regex.Match(printJob.JobTitle, @$"([0-9]{{5}})¬{Domain.Defaults.ServiceDefaults.TORRELIOReleaserJob}¬(.*)");

            if (!match.Success)
            {
                return;
            }

            JobContext.Logger.Debug("This job was released from a local secure print job");

            var releaseJobId = match.Groups[1].Value;
            // Five digits always fit a uint; "00042" becomes "42" for the PopReleasedJob key.
            releaseJobId = uint.Parse(releaseJobId).ToString(); // Removing leading zeros

            var originalJobTitle = match.Groups[2].Value;
            // Restored before the lookup, so the title changes even when no released job is found.
            jobTitleUtils.SetJobTitle(printJob, originalJobTitle);

            if (releasedLocalJobsManager.PopReleasedJob(releaseJobId, out var foundPrintJob))
            {
                releasedLocalJobsManager.LoadReleasedJobInfo(printJob, foundPrintJob);
            }
        }
    }
}
