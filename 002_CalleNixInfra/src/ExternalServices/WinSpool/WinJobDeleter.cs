/*
 * Deletes a spooled job and then removes its leftover billing file. DeleteJob asks the job setter
 * to delete the job by its numeric ID, then deletes "<jobId>.billing" from the secure-print
 * billing folder. Any failure is logged and swallowed, including an ID that is not a valid
 * unsigned integer.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinSpool;
using Vanara.PInvoke;
using Winspool = Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinJobDeleter : IJobDeleter
    {
        private readonly IWinJobSetter winJobStatusSetter;
        private readonly IFileSystem fileSystem;

        public WinJobDeleter(IWinJobSetter winJobStatusSetter, IFileSystem fileSystem)
        {
            this.winJobStatusSetter = winJobStatusSetter;
            this.fileSystem = fileSystem;
        }

        public void DeleteJob(string jobId)
        {
            try
            {
                JobContext.Logger.Information("Deleting job {0}", jobId);
                // uint.Parse throws on text such as "abc" or "-1", which skips both steps and
                // lands in the catch.
                winJobStatusSetter.SetStatus(uint.Parse(jobId), Winspool.JOB_CONTROL.JOB_CONTROL_DELETE);

                //deve procurar o arquivo temporário de billing e deletar
                RemoveTemporaryBilling(jobId);
            }
            catch (Exception ex)
            {
                JobContext.Logger.Error(ex, "Error deleting job {0}", jobId);
            }
        }

        private void RemoveTemporaryBilling(string jobId)
        {
            // For example, job 42 maps to "42.billing" inside the billing folder.
            string fileName = $"{jobId}.billing";
            string fullPath = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, fileName);

            fileSystem.DeleteFile(fullPath);
        }
    }
}
