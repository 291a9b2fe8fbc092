/*
 * Detects whether a spooled job was forwarded from another machine with a description of the
 * original job appended to the spool file, and if so merges that description into the local job.
 * Virtual-queue jobs and jobs whose originating host is this machine are skipped. The trailer is
 * read from the end of the file as JSON of N bytes, then a fixed marker string, then N as a 4-byte
 * integer. After a successful parse, the trailer is cut off the spool file so that only the
 * original print data remains. ExecuteStep returns false on every path.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class WinInteropStep(IPopUpClients popupClients, IJobTitleUtils jobTitleUtils) : IOsInteropStep
{
    private readonly IPopUpClients popupClients = popupClients;
    private readonly IJobTitleUtils jobTitleUtils = jobTitleUtils;

    public bool ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if (job.IsVirtualQueueJob)
        {
            JobContext.Logger.Debug("System interoperability is disabled because this is a virtual queue");
            return false;
        }

        // Host names are compared case-insensitively; local jobs carry no trailer to look for.
        if (job.OriginatingHost.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        if (GetRemotePrintJobInfo(job, out var remoteJob))
        {
            if (remoteJob != null)
            {
                JobContext.Logger.Debug(
                    "Identified it is a remote job processed in the remote machine \"{0}\" with remote job Id: \"{1}\"",
                    remoteJob.OriginatingHost, remoteJob.JobId);

                // Before the properties are copied, the remote job takes the local printer info,
                // job id, printer name and shared-printer contingency setting.
                remoteJob.PrinterInfo = job.PrinterInfo;
                remoteJob.JobId = job.JobId;
                remoteJob.PrinterName = job.PrinterName;
                remoteJob.Settings.EnableContingencyForSharedPrinters = job.Settings.EnableContingencyForSharedPrinters;
                ObjectCopier.CopyProperties(remoteJob, job);
                // The popup user is looked up with the user name and originating host the job has
                // after the copy.
                job.PopupUser = popupClients.GetUser(job.UserName, job.OriginatingHost);
                jobTitleUtils.SetJobTitle(job, remoteJob.JobTitle);
            }
        }

        return false;
    }

    private bool GetRemotePrintJobInfo(PrintJob currentJob, out PrintJob? remoteJob)
    {
        try
        {
            using var fsSource = new BinaryReader(File.OpenRead(currentJob.GetSPLFileName()));
            // The offset is negative and relative to the end of the file: a 19-character marker
            // gives -23, the marker's start, leaving the last 4 bytes for the length.
            var offSet = -"TORRELIO-REMOTE-JOB".Length - 4;
            fsSource.BaseStream.Seek(offSet, SeekOrigin.End);
            var textFromFile = System.Text.Encoding.UTF8.GetString(fsSource.ReadBytes("TORRELIO-REMOTE-JOB".Length));
            if (textFromFile != "TORRELIO-REMOTE-JOB")
            {
                remoteJob = null;
                return false;
            }

            // BinaryReader reads these final 4 bytes as a little-endian Int32 giving the JSON
            // length N.
            var commandsOffSet = fsSource.ReadInt32(); //read the last bytes
            // N must be positive and fit before the marker: a 1000-byte file with an offset of -23
            // allows at most 977. The last check keeps offset - N inside the int range.
            if (commandsOffSet <= 0 || commandsOffSet > fsSource.BaseStream.Length + offSet || commandsOffSet > int.MaxValue + offSet)
            {
                JobContext.Logger.Error("Invalid remote job data length: {0}", commandsOffSet);
                remoteJob = null;
                return false;
            }

            // With N = 100 the new offset is -123, where the JSON starts; N bytes are then read as
            // UTF-8.
            offSet = offSet - commandsOffSet;
            fsSource.BaseStream.Seek(offSet, SeekOrigin.End);
            var remote = System.Text.Encoding.UTF8.GetString(fsSource.ReadBytes(commandsOffSet));
            remoteJob = JsonSerializer.Deserialize<PrintJob>(remote);

            // File.OpenRead shares the file for reading only, so it is closed before
            // RemoveCommands opens it for writing.
            fsSource.Close();
            // The negative offset is passed on, and RemoveCommands uses its absolute value as the
            // number of trailing bytes to drop.
            RemoveCommands(currentJob, offSet);
            // JSON that deserializes to null, such as the literal null, counts as no remote job
            // even though the trailer is already removed.
            return remoteJob != null;
        }
        catch (Exception e)
        {
            // An IO or JSON error leaves the job unchanged, and remoteJob ends up null.
            JobContext.Logger.Error(e, "Error parsing remote job");
        }

        remoteJob = null;
        return false;
    }

    private void RemoveCommands(PrintJob currentJob, int commandsOffSet)
    {
        using var fs = new FileStream(currentJob.GetSPLFileName(), FileMode.Open, FileAccess.ReadWrite);
        // A 1000-byte file with an offset of -123 is cut to 877 bytes, removing the JSON, the
        // marker and the length.
        var position = fs.Length - Math.Abs(commandsOffSet);
        fs.SetLength(position);
    }
}
