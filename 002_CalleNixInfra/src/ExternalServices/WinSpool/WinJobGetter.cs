/*
 * Reads spooler job details through a server-level handle opened fresh for each query. GetJob
 * turns a job's info into a PrintJob and cleans up the machine and user names. For an XPS2GDI job
 * that has finished spooling, it looks ahead up to four IDs for the job with the same title and
 * printer and reports that one instead. GetJobStatus and GetPrintedPages each read a single field
 * and return null or zero on failure.
 */
using System.Net;
using System.Security.Principal;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using Vanara.PInvoke;
using Winspool = Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinJobGetter : IWinJobGetter
    {
        /// <summary>
        /// Any failure to read the job, such as an unknown ID, gives null instead of an exception.
        /// </summary>
        public Winspool.JOB_STATUS? GetJobStatus(uint jobId)
        {
            try
            {
                var jobInfo = Winspool.GetJob<Winspool.JOB_INFO_2>(GetPrinterHandle(), jobId);
                return jobInfo.Status;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when a PrintJob was built and the job has stopped spooling. A job that
        /// is still spooling fills printJob but returns false.
        /// </summary>
        public bool GetJob(uint jobId, out PrintJob printJob)
        {
            var host = GetPrinterHandle();

            try
            {
                if (host == null || host.IsInvalid)
                {
                    Serilog.Log.Error("Failed to open printer for job id {0}. Error: {1}", jobId, Kernel32.GetLastError());
                    printJob = null;
                    return false;
                }

                var jobInfo = Winspool.GetJob<Winspool.JOB_INFO_2>(host, jobId);

                string machineName = GetMachineName(jobInfo);

                string userName = NormalizeUserName(jobInfo.pUserName);

                string xpsJobId = string.Empty;

                if (IPAddress.TryParse(machineName, out IPAddress ipAddress))
                {
                    if (IPAddress.IsLoopback(ipAddress))
                    {
                        machineName = Environment.MachineName;
                    }
                }

                // For an XPS2GDI job that has finished spooling, the real job is looked for at
                // later IDs. Job 10 probes 11 to 14 recursively; on a match the result takes the
                // later ID and xpsJobId keeps 10.
                if (!jobInfo.Status.HasFlag(Winspool.JOB_STATUS.JOB_STATUS_SPOOLING) && jobInfo.pDatatype.Equals("XPS2GDI", StringComparison.InvariantCultureIgnoreCase))
                {
                    bool found = false;

                    for (uint i = 1; i < 5; i++)
                    {
                        // Each probe opens its own handle. A probed job that is still spooling
                        // returns false and is skipped even if its title and printer match.
                        if (GetJob(jobId + i, out PrintJob mvJob) && mvJob != null && mvJob.JobTitle == jobInfo.pDocument && mvJob.PrinterName == jobInfo.pPrinterName)
                        {
                            jobId = uint.Parse(mvJob.JobId);
                            xpsJobId = jobInfo.JobId.ToString();
                            found = true;
                            break;
                        }
                    }

                    // If none of the four IDs matches, no job is reported.
                    if (!found)
                    {
                        printJob = null;
                        return false;
                    }
                }

                // TimeAtCreation is the moment of this read, not the spooler's submit time.
                printJob = new PrintJob
                {
                    JobId = jobId.ToString(),
                    XpsJobId = xpsJobId,
                    PrinterName = jobInfo.pPrinterName,
                    UserName = userName,
                    UserInfo = new User
                    {
                        Domain = machineName,
                        Name = userName
                    },
                    JobTitle = string.IsNullOrWhiteSpace(jobInfo.pDocument) ? GlobalizationConstants.JobTitleEmpty : jobInfo.pDocument,
                    TimeAtCreation = DateTime.Now,
                    OriginatingHost = machineName,
                    Size = jobInfo.Size
                };

                return (jobInfo.Status.HasFlag(Winspool.JOB_STATUS.JOB_STATUS_SPOOLING)) != true;
            }
            catch (Exception)
            {
                Serilog.Log.Error("Job {0} does not exists", jobId);
            }
            finally
            {
                // Disposing in finally closes the handle on every path, including the early
                // returns.
                host?.Dispose();
            }

            printJob = null;

            return false;
        }

        /// <summary>
        /// Zero stands for a printer handle that could not be opened, a missing job, or a job with
        /// no pages printed yet.
        /// </summary>
        public uint GetPrintedPages(uint jobId)
        {
            var host = GetPrinterHandle();

            try
            {
                if (host == null || host.IsInvalid)
                {
                    Serilog.Log.Error("Failed to open printer for job id {0}. Error: {1}", jobId, Kernel32.GetLastError());
                    return 0;
                }

                var jobInfo = Winspool.GetJob<Winspool.JOB_INFO_2>(host, jobId);

                return jobInfo.PagesPrinted;
            }
            catch (Exception)
            {
                Serilog.Log.Error("Job {0} does not exists", jobId);
            }
            finally
            {
                host?.Dispose();
            }

            return 0;
        }

        /// <summary>
        /// Strips every leading backslash, so \\PC01 becomes PC01.
        /// </summary>
        private static string GetMachineName(Winspool.JOB_INFO_2 jobInfo)
        {
            string machineName = jobInfo.pMachineName;

            while (machineName.Length > 0 && machineName[0] == '\\')
            {
                machineName = machineName.Remove(0, 1);
            }

            return machineName;
        }

        /// <summary>
        /// A null printer name opens the local print server rather than a single printer, with
        /// administer and enumerate rights. OpenPrinter's result is ignored, so callers must check
        /// the handle for IsInvalid, and they own its disposal.
        /// </summary>
        private static Winspool.SafeHPRINTER GetPrinterHandle()
        {
            var defaults = new Winspool.PRINTER_DEFAULTS()
            {
                DesiredAccess = (int)(Winspool.PRINTER_ACCESS_RIGHTS.SERVER_ACCESS_ADMINISTER | Winspool.PRINTER_ACCESS_RIGHTS.SERVER_ACCESS_ENUMERATE),
                pDatatype = null,
                pDevMode = null
            };

            Winspool.OpenPrinter(null, out Winspool.SafeHPRINTER phPrinter, defaults);

            return phPrinter;
        }

        /// <summary>
        /// Drops a trailing parenthesised suffix, so "jdoe (Remote)" becomes "jdoe". A name that
        /// starts with "(" or has no "(" is returned unchanged, as is blank input.
        /// </summary>
        private static string NormalizeUserName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return userName;
            }

            if (userName.EndsWith(")", StringComparison.Ordinal))
            {
                int index = userName.LastIndexOf('(');
                if (index > 0)
                {
                    return userName.Substring(0, index).Trim();
                }
            }
            return userName;
        }
    }
}
