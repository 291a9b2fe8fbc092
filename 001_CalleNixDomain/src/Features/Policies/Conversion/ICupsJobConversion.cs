using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Manages our option to convert a cups job file.
/// </summary>
public interface ICupsJobConversion
{
    /// <summary>
    /// Converts the job file to mono or duplex - depending on what has been submitted.
    /// </summary>
    /// <param name="job">Job to convert.</param>
    bool ConvertCupsJob(PrintJob job);
}
