/*
 * Redirects a print job to another printer given by name.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface IJobRedirector
    {
        void RedirectJob(PrintJob job, string redirectPrinter);
    }
}
