/*
 * Exposes a read-only IsLoaded flag that callers can check.
 */
namespace CalleNix.Domain.Commons.Licenses;

public interface IAsposeManager
{
    bool IsLoaded { get; }
}
