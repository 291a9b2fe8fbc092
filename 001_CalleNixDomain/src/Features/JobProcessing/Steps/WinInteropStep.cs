/*
 * For jobs from another machine, reads job data that the sending machine appended to the spool
 * file and merges it into the local job. ExecuteStep skips jobs whose originating host is this
 * machine. Otherwise GetRemotePrintJobInfo reads a trailer at the end of the SPL file,
 * deserializes the PrintJob JSON it points to, and cuts the appended data off the file through
 * RemoveCommands. The local printer, job id, printer name and shared-printer contingency setting
 * are kept, the remote values are merged in, and the title is set through winJobSetter.
 * ExecuteStep returns false on every path.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class WinInteropStep : IOsInteropStep
{
    /// <summary>
    /// The spool file ends with the JSON bytes, then this marker's bytes, then a 4-byte length of
    /// the JSON.
    /// </summary>
    private const string RemoteJobMarker = "TORRELIO-REMOTE-JOB";

    private readonly IWinJobSetter winJobSetter;
    private readonly IPopUpClients popupClients;
   
    public WinInteropStep(IWinJobSetter winJobSetter, IPopUpClients popupClients)
    {        
        this.winJobSetter = winJobSetter;
        this.popupClients = popupClients;
    }

    public bool ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        // If this a local job, then no nothing
        if (job.OriginatingHost.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        // If this a remote job, get the info on the other machine
        if (GetRemotePrintJobInfo(job, out var remoteJob))
        {
            if (remoteJob != null)
            {
                JobContext.Logger.Debug("Identified it is a remote job processed in the remote machine \"{0}\" with remote job Id: \"{1}\"", remoteJob.OriginatingHost, remoteJob.JobId);
                // Current Retrieve info
                remoteJob.PrinterInfo = job.PrinterInfo;
                remoteJob.JobId = job.JobId;
                remoteJob.PrinterName = job.PrinterName;               
                remoteJob.Settings.EnableContingencyForSharedPrinters = job.Settings.EnableContingencyForSharedPrinters;
                ObjectCopier.CopyProperties(remoteJob, job);                
                // The popup user is looked up after the merge, from the merged user name and host.
                job.PopupUser = popupClients.GetUser(job.UserName, job.OriginatingHost);
                // Local job info always preference                
                winJobSetter.SetJobTitle(job, remoteJob.JobTitle);
            }
        }

        return false;
    }

    private bool GetRemotePrintJobInfo(PrintJob currentJob, out PrintJob? remoteJob)
    {
        try
        {
            using var spool = new BinaryReader(File.OpenRead(currentJob.GetSPLFileName()));

            // Seek to end to find marker
            int startPos = -RemoteJobMarker.Length - sizeof(int);
            spool.BaseStream.Seek(startPos, SeekOrigin.End);

            var markerBytes = spool.ReadBytes(RemoteJobMarker.Length);
            var marker = System.Text.Encoding.UTF8.GetString(markerBytes);

            // A spool file shorter than the trailer makes Seek throw; the catch below treats that
            // as no remote data.
            if (marker != RemoteJobMarker)
            {
                remoteJob = null;
                return false; // Marker not found
            }

            var jsonLength = spool.ReadInt32();

            // Now seek to the beginning of JSON string
            int jsonPos = startPos - jsonLength;
            spool.BaseStream.Seek(jsonPos, SeekOrigin.End);

            var jsonBytes = spool.ReadBytes(jsonLength);
            var json = System.Text.Encoding.UTF8.GetString(jsonBytes);

            remoteJob = JsonSerializer.Deserialize<PrintJob>(json);
            // The reader is closed before RemoveCommands opens the same file for writing.
            spool.Close();
            // Remove the marker and json data from spool file
            RemoveCommands(currentJob, jsonPos);

            return remoteJob != null;
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error parsing remote job: {0}", ex.Message);            
        }
        remoteJob = null;
        return false;
    }

    private void RemoveCommands(PrintJob currentJob, int commandsOffSet)
    {       
        using(var fileStream = new FileStream(currentJob.GetSPLFileName(), FileMode.Open, FileAccess.ReadWrite))
        {
            // commandsOffSet is negative, so its absolute value is the size of the appended data;
            // the file is cut to end just before the JSON.
            long newLength = fileStream.Length - Math.Abs(commandsOffSet);
            fileStream.SetLength(newLength);
        }        
    }
}
