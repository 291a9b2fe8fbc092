namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Resolves the correct printer name given the current language.
/// </summary>
public interface IUsbPrivateInfoResolver
{
    /// <summary>
    /// Resolve the right model.
    /// </summary>
    string ResolveModel(string model);

    /// <summary>
    /// Resolver manufacturer
    /// </summary>
    string ResolveManufacturer(string manufacturer);
}
