namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// This class does the same as TORRELIOPrintX client framework CJobsDuplicates class.
/// </summary>
public interface IWinJobsDuplicates
{
    /// <summary>
    /// Checks if the jobID is new or duplicated. 
    /// NOTE: If it is new it just add it to a cache, then new time you call with the same job id it will return TRUE.
    /// </summary>
    bool IsDuplicated(uint jobId);
}
