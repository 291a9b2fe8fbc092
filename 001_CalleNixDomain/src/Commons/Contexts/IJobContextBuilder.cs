/*
 * Steps that fill a PrintJob with printer, remote server, contingency, pop-up and advanced
 * settings data before it is processed.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Contexts
{
    public interface IJobContextBuilder
    {
        void WithPrinterInfo(PrintJob printJob);
        void WithRemoteServerSupport(PrintJob printJob, CancellationToken cToken);
        void WithContingencyRedirection(PrintJob printJob);
        void WithPopUps(PrintJob printJob);
        void WithAdvancedSettings(PrintJob printJob, CancellationToken cToken);
    }
}
