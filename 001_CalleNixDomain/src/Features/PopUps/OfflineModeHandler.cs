/*
 * Decides what happens to a job after a call fails. Network failures may be absorbed into offline
 * handling, and everything else is rethrown. For local secure print, the job goes to the
 * contingency releaser or, if allowed, to an offline pop-up. Otherwise the job is flagged as
 * offline and an error pop-up is shown.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.Settings;
using Serilog;
using AggregateException = System.AggregateException;

namespace CalleNix.Domain.Features.PopUps;

public class OfflineModeHandler : IOfflineModeHandler
{
    private readonly IErrorPopUp errorPopUp;
    private readonly IReleaserOfflinePopUp releaserOfflinePopUp;
    private readonly IReleaserContingency releaserContingency;

    public OfflineModeHandler(IErrorPopUp errorPopUp, IReleaserOfflinePopUp releaserOfflinePopUp, IReleaserContingency releaserContingency)
    {
        this.errorPopUp = errorPopUp;
        this.releaserOfflinePopUp = releaserOfflinePopUp;
        this.releaserContingency = releaserContingency;
    }

    public async Task Handle(PrintJob job, System.Exception ex, bool interactiveAuth, bool localSecurePrint, CancellationToken cToken)
    {
        // Only one level of AggregateException is unwrapped, so the type checks below see just its
        // first inner exception.
        if (ex is AggregateException && ex.InnerException != null)
        {
            ex = ex.InnerException;
        }

        if (ex is not HttpRequestException && ex is not SocketException)
        {
            throw ex;
        }

        if (!job.Policies.AllowOfflineMode && !localSecurePrint)
        {
            Commons.Contexts.JobContext.Logger.Error("Offline mode is disabled");
            throw ex;
        }

        // Interactive authentication cannot proceed offline, so the network error becomes an
        // authentication failure that carries its message behind a marker prefix.
        if (interactiveAuth)
        {
            throw new AuthenticationException("@@OfflineModeAuth " + ex.Message);
        }

        if (localSecurePrint)
        {
            // A positive contingency cache size takes precedence over both the ReleaserOffline
            // setting and the pop-up.
            if (job.Settings.ContingencyPrinterCache > 0)
            {
                await releaserContingency.Execute(job, cToken);
            }
            else
            {
                if (!job.Settings.ReleaserOffline)
                {
                    Commons.Contexts.JobContext.Logger.Error("Canceling this job: Connection with the TORRELIO Print Releaser is required but the connection failed. Enable the \"ReleaserOffline\" setting if you want to change this behavior");
                    throw ex;
                }

                // A false answer from the pop-up means the user declined, which cancels the job.
                if (!await releaserOfflinePopUp.Show(job, cToken))
                {
                    throw new UserCanceledException();
                }
            }
        }
        else
        {
            Commons.Contexts.JobContext.Logger.Error("Entering offline mode: {0}", ex);
            job.OfflineMode = true;
            await errorPopUp.Show(job, ex, cToken);
        }
    }
}
