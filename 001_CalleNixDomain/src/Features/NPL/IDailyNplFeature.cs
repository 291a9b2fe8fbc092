namespace CalleNix.Domain.Features.NPL;

/// <summary>
/// Manages the logic to determine when we should send a new NPL to host.
/// </summary>
public interface IDailyNplFeature
{
    /// <summary>
    /// Returns true when we should send daily NPL.
    /// </summary>
    bool ShouldGenerateDailyNpl();

    /// <summary>
    /// Save last NPL sent date.
    /// </summary>
    void SaveLastNplDate();
}
