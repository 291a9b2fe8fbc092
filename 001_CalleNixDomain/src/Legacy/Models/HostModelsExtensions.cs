/*
 * Copies one accounting record into a new HostAccessJobInfo by adding a single HostJob to the Jobs
 * collection that object already holds. Fields are renamed, numeric codes become booleans by
 * comparison or enum values by plain cast, and FileSize is narrowed to int, with no checks or
 * defaults.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Legacy.Models
{
    public static class HostModelsExtensions
    {
        public static HostAccessJobInfo CreateFromAccountingJob(JobAccountingInfo job)
        {
            return new HostAccessJobInfo
            {
                Jobs =
                {
                    new HostJob
                    {
                        Copies = job.Copies,
                        ColorPages = job.ColorPages,
                        JobId = job.JobId,
                        DocTitle = job.JobName,
                        Duplex = job.Duplex > 1,
                        JobSize = (int)job.FileSize,
                        MonoPages = job.MonoPages,
                        LastPageColor = job.LastPageColor > 1,
                        Quality = job.Quality,
                        PaperSize = job.Paper,
                        SpoolFormat = (LanguageType)job.Type,
                        BillingTarget = (BillingTarget)job.TargetBilling,
                        AccountId = job.ProjectId
                    },
                },
            };
        }
    }
}
