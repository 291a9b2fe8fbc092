/*
 * Tells whether authentication is enabled for a given print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public interface IAuthenticationValidator
    {
        bool AuthenticationEnabled(PrintJob job);
    }
}
