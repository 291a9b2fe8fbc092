using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Conversion, economy and security tag manager.
/// </summary>
public interface IConversionHelper
{
    /// <summary>
    /// Creates a temporary PDF conversion filename.
    /// </summary>
    /// <param name="job">Job object to use the temporary pdf name.</param>
    /// <returns></returns>
    string CreateTemporaryConversionFile(PrintJob job);

    /// <summary>
    /// Delete the temporary pdf file.
    /// </summary>
    /// <param name="job">Job to retrieve the information.</param>
    void RemoveTemporaryConversionFile(PrintJob job);

    /// <summary>
    /// Sets up mono conversion error messages.
    /// </summary>
    /// <param name="job">Job object.</param>
    void SetUpConversionMonoErrorMsg(PrintJob job);

    /// <summary>
    /// Sets up duplex conversion error messages.
    /// </summary>
    /// <param name="job">Job object.</param>
    void SetUpConversionDuplexErrorMsg(PrintJob job);

    /// <summary>
    /// Sets up the security tags error message.
    /// </summary>
    /// <param name="job">Job object.</param>
    void SetupSecurityTagErrorMsg(PrintJob job);

    /// <summary>
    /// Request host for a new job context.
    /// </summary>
    bool RequestNewJob(PrintJob job);

    /// <summary>
    /// Retrieves temporary pdf file name in the disk.
    /// </summary>
    /// <param name="job">The job to retrieve the information from.</param>
    string GetTempPdfFileName(PrintJob job);

    /// <summary>
    /// Add possible line breaks or any other advanced settings.
    /// </summary>
    /// <param name="job">Job object to override the settings to.</param>
    void ProcessAdvancedSettings(PrintJob job);

    /// <summary>
    /// Manages the optional conversions routine, when it is not a host action.
    /// </summary>
    Task ProcessOptionalConversion(PrintJob job, PrintJobPolicyInfo policies, CancellationToken cToken);

    /// <summary>
    /// Modify output job from backend to adjust to the converted settings.
    /// </summary>
    /// <param name="job">Job that has been converted.</param>
    void AdjustCupsBilling(PrintJob job);
}
