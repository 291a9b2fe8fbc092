/*
 * Declares job conversion helpers for temporary files, error message setup, settings and billing
 * adjustment. Every member takes the job, and only ProcessOptionalConversion is async.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface IConversionHelper
{
    /// <summary>
    /// Returns a string and has a matching remove call for the same job.
    /// </summary>
    string CreateTemporaryConversionFile(PrintJob job);

    void RemoveTemporaryConversionFile(PrintJob job);

    void SetUpConversionMonoErrorMsg(PrintJob job);

    void SetUpConversionDuplexErrorMsg(PrintJob job);

    void SetupSecurityTagErrorMsg(PrintJob job);

    bool RequestNewJob(PrintJob job);

    string GetTempPdfFileName(PrintJob job);

    void ProcessAdvancedSettings(PrintJob job);

    Task ProcessOptionalConversion(PrintJob job, PrintJobPolicyInfo policies, CancellationToken cToken);

    void AdjustCupsBilling(PrintJob job);
}
