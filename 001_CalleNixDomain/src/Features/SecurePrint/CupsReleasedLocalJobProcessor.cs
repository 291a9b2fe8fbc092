/*
 * Releases a locally retained print job through CUPS. The stored job is rebuilt from the release
 * request and flagged for contingency release, with a CUPS address built from its printer info and
 * the requested printer IP. The job is then handed to the CUPS job feature inside a job context,
 * so work done during the release is scoped to this job.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.JobProcessing.Cups;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class CupsReleasedLocalJobProcessor : IReleasedLocalJobProcessor
    {
        private readonly ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader;
        private readonly IJobContextManager jobContextManager;
        private readonly ICupsJobFeature cupsJobFeature;
        private readonly IPortUtils portUtils;

        public CupsReleasedLocalJobProcessor(ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader,
            IJobContextManager jobContextManager, ICupsJobFeature cupsJobFeature, IPortUtils portUtils)
        {
            this.locallyRetainedJobInfoLoader = locallyRetainedJobInfoLoader;
            this.jobContextManager = jobContextManager;
            this.cupsJobFeature = cupsJobFeature;
            this.portUtils = portUtils;
        }

        public async Task Process(Models.ReleaserModels.ReleaseJobApiInput input, CancellationToken cToken)
        {
            // This job object is changed below and passed into the job context, so the contingency
            // values set next travel with it into ProcessReleasedJob.
            var printJob = this.locallyRetainedJobInfoLoader.LoadRetainedJobInfo(input);

            IDisposable? tempPort = null;

            try
            {
                // Both contingency fields are set before entering the job context, so the job that
                // ProcessReleasedJob receives already carries them.
                printJob.SecurePrint.ReleaserContingencyMode = true;
                printJob.SecurePrint.ReleaserContingencyAddress = this.portUtils.GetNewCupsUri(printJob.PrinterInfo, input.PrinterIPAddress);

                // The value returned by ProcessReleasedJob is awaited but discarded; the same
                // token is given to both the context runner and the inner call.
                await this.jobContextManager.RunOnJobContext(printJob, async () =>
                {
                    return await this.cupsJobFeature.ProcessReleasedJob(printJob, input, cToken);
                }, cToken);
            }
            finally
            {
                tempPort?.Dispose();
            }
        }
    }
}
