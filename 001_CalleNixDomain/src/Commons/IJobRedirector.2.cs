/*
 * Sends a print job to another printer by name or by address; only the address form returns a
 * bool.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;

public interface IJobRedirector
{
    public void RedirectJob(PrintJob job, string printerName);
    public bool RedirectJobByAddress(PrintJob job, string printerAddress);
}
