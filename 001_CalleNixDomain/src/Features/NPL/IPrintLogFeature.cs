namespace CalleNix.Domain.Features.NPL;

/// <summary>
/// Manages the NPL feature.
/// </summary>
public interface IPrintLogFeature
{
    /// <summary>
    /// Execute routines to send NPL.
    /// </summary>
    /// <param name="cToken"></param>
    Task ExecuteFeature(CancellationToken cToken);
}
