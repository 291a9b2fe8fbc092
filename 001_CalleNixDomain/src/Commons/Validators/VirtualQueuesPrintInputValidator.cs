/*
 * Validates a print submission: identifying fields must be non-empty, the agent version must
 * contain a three-part dotted number, and copies must be above zero.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesPrintInputValidator : AbstractValidator<VirtualQueuesPrintInput>
{
    public VirtualQueuesPrintInputValidator()
    {
        RuleFor(v => v.HostName).NotEmpty();
        RuleFor(v => v.UserName).NotEmpty();
        RuleFor(v => v.DomainName).NotEmpty();
        RuleFor(v => v.DriverName).NotEmpty();
        RuleFor(v => v.JobTitle).NotEmpty();
        RuleFor(v => v.OperationalSystem).NotEmpty();
        // The cast picks the Must overload that receives only the property value.
        RuleFor(v => v.AgentVersion).Must((Func<string, bool>)ValidateVersion);
        RuleFor(v => v.Duplex).NotNull();
        RuleFor(v => v.Copies).GreaterThan(0);
    }

    private static bool ValidateVersion(string version)
    {
        // The pattern is unanchored, so "v1.2.3-beta" passes and "1.2" fails; null fails without
        // matching.
        return version != null && Regex.Match(version, "[0-9]+\\.[0-9]+\\.[0-9]+", RegexOptions.None, TimeSpan.FromSeconds(5.0))
            .Success;
    }
}
