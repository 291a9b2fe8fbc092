/*
 * Loads a license and reports through IsLoaded whether that has happened.
 */
namespace CalleNix.Domain.Commons.Licenses
{
    public interface IAsposeManager
    {
        bool IsLoaded { get; }
        void LoadLicense();
    }
}
