/*
 * Decides whether a job sent to an SMB/Samba network port should go to the CUPS print system
 * because a print agent runs on the server side. When a remote server is known for the printer's
 * address and serial number, the job is parsed, marked as redirected to CUPS and given this
 * computer's first network address as its originating host. The result tells the caller whether
 * this happened.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Contexts;
using Serilog;
using System.Threading;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class CupsInteropStep : IOsInteropStep
    {
        private readonly IParserStep parserStep;
        private readonly IComputerMetaDataFactory computerMetaDataFactory;

        private readonly IRemoteServerManager remoteServerManager;

        public CupsInteropStep(IParserStep parserStep, IComputerMetaDataFactory computerMetaDataFactory, IRemoteServerManager remoteServerManager)
        {
            this.parserStep = parserStep;
            this.computerMetaDataFactory = computerMetaDataFactory;
            this.remoteServerManager = remoteServerManager;
        }
        public bool ExecuteStep(Models.PrintJob job, CancellationToken cToken)
        {
            if (job.IsVirtualQueueJob)
            {
                JobContext.Logger.Debug("System interoperability is disabled because this is a virtual queue");
                return false;
            }
            // Only network printers on Samba ports qualify for this hand-off.
            if(!job.PrinterInfo.HasNetworkPort || !job.PrinterInfo.IsSambaPrinter)
            {
                return false;
            }

            // The remote server is looked up by the printer's address and serial number, and
            // without one the job stays on its normal path.
            if(!this.remoteServerManager.TryGetRemoteServer(job.PrinterInfo.NetworkAddress, job.PrinterInfo.SerialNumber, out Models.RemoteServer? remoteServer, cToken))
            {
                Log.Debug("Job is using a Smb/Samba port but there are no TORRELIO Print Agent on the server side");
                return false;
            }

            Log.Debug("Job is using a Smb/Samba port and there is a TORRELIO Print Agent on the server side");
            this.parserStep.ExecuteStep(job, cToken);
            job.OsInteropInfo.IsRedirectedJob = true;
            job.OsInteropInfo.PrintSystem = Models.PrintSystem.Cups;
            var metadata = this.computerMetaDataFactory.Create();
            // The first network address reported for this machine becomes the originating host.
            job.OriginatingHost = metadata.NetworkAddresses[0].IP;

            return true;
        }
    }
}
