/*
 * Declares one boolean query evaluated against a print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

public interface IAuthenticationValidator
{
    bool AuthenticationEnabled(PrintJob job);
}
