/*
 * Releases a locally retained job. The job record is loaded on the calling thread, so load errors
 * reach the caller. Printing then runs on a new dedicated thread, and the returned task completes
 * at once. On that thread, the network port is adjusted for the requested printer IP, the release
 * input is saved to the contingency cache, and the job is handed to the notification processor.
 * Failures there are swallowed, and the port object, when obtained, is disposed afterwards.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class WinReleasedLocalJobProcessor : IReleasedLocalJobProcessor
    {
        private readonly IWinJobNotificationProcessor winJobNotificationProcessor;
        private readonly ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader;
        private readonly INetworkPortFix networkPortFix;
        private readonly IReleaserContingencyCache contingencyCache;

        public WinReleasedLocalJobProcessor(IWinJobNotificationProcessor winJobNotificationProcessor,
                                            ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader,
                                            INetworkPortFix networkPortFix,
                                            IReleaserContingencyCache contingencyCache)

        {
            this.winJobNotificationProcessor = winJobNotificationProcessor;
            this.locallyRetainedJobInfoLoader = locallyRetainedJobInfoLoader;
            this.networkPortFix = networkPortFix;
            this.contingencyCache = contingencyCache;
        }

        public Task Process(ReleaseJobApiInput input, CancellationToken cToken)
        {
            PrintJob printJob = locallyRetainedJobInfoLoader.LoadRetainedJobInfo(input);

            ThreadStart printJobAction = () =>
            {
                IDisposable? networkPort = null;

                try
                {
                    networkPort = networkPortFix.FixNetworkPort(printJob, input.PrinterIPAddress);
                    contingencyCache.SaveToCache(input);
                    // .Wait() blocks the dedicated thread until processing ends, so the port
                    // object is not disposed before then. A failure arrives wrapped in
                    // AggregateException and is dropped.
                    winJobNotificationProcessor.ProcessNewJob(printJob, cToken)
                        .Wait();
                }
                catch (Exception)
                {
                    // Nothing above this thread can observe the exception, so it is not rethrown.
                }
                finally
                {
                    if (networkPort != null)
                    {
                        networkPort.Dispose();
                    }
                }
            };
            // The thread is neither kept nor joined, so the caller cannot observe when printing
            // ends.
            new Thread(printJobAction).Start();

            return Task.CompletedTask;
        }
    }
}
