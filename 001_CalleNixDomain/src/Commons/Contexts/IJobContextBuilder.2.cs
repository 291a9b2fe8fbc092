/*
 * Steps that each add one kind of setup to a print job's context. The public remote printing step
 * is asynchronous and by default makes five attempts spaced 3000 ms apart.
 */
namespace CalleNix.Domain.Commons.Contexts;

using CalleNix.Domain.Models;
using System.Threading;

public interface IJobContextBuilder
{
    void WithPrinterInfo(PrintJob printJob);

    void WithRemoteServerSupport(PrintJob printJob, CancellationToken cToken);
    Task WithPopUps(PrintJob printJob);


    void WithAdvancedSettings(PrintJob printJob, CancellationToken cToken);

    Task WithPublicRemotePrintingSupport(PrintJob printJob, CancellationToken cToken, int msBetweenAttemps = 3000, int attemps = 5);
    void WithLocalSecurePrintSupport(PrintJob printJob);

    void WithLegacySupport(PrintJob printJob);
}
