/*
 * Detects a job sent through an SMB/Samba port to a server that the remote server manager knows,
 * and marks it as a redirected CUPS job. It returns true only in that case, after running the
 * parser step and setting the originating host to the first network address of this computer.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class CupsInteropStep(IParserStep parserStep, IComputerMetaDataFactory computerMetaDataFactory, IRemoteServerManager remoteServerManager) : IOsInteropStep
{
    public bool ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if ((job.PrinterInfo.TcpIpPort == null) || !job.PrinterInfo.Ports.Exists(p => p.Contains("//smb/")))
        {
            return false;
        }
        if (!remoteServerManager.TryGetRemoteServer(job.PrinterInfo, out RemoteServer remoteServer, cToken))
        {
            Log.Debug("Job is using a Smb/Samba port but there are no TORRELIO Print Agent on the server side");
            return false;
        }
        Log.Debug("Job is using a Smb/Samba port and there is a TORRELIO Print Agent on the server side");
        // The parser runs before this method sets IsRedirectedJob, so the parser does not see the
        // flag as set by this method.
        parserStep.ExecuteStep(job, cToken);
        job.OsInteropInfo.IsRedirectedJob = true;
        job.OsInteropInfo.PrintSystem = PrintSystem.Cups;
        ComputerMetaData computerMetaData = computerMetaDataFactory.Create();
        // Takes the first address in the list. An empty address list makes this index throw.
        job.OriginatingHost = computerMetaData.NetworkAddresses[0].IP;
        return true;
    }
}
