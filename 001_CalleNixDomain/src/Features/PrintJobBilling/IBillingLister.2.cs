/*
 * Declares reading billings from a folder, with the file names returned through an out parameter,
 * or reading one billing from a file.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

public interface IBillingLister
{
    List<PrintJob> GetBillings(string billingFolder, out List<string> fileNames);

    PrintJob? ReadBillingFromFile(string fileName);
}
