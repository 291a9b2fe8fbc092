/*
 * Declares two parameterless steps: setting the install path and loading auditing info.
 */
namespace CalleNix.Infra.ExternalServices.Auditing;
public interface IAuditingInstallPath
{
    void SetInstallPath();
    void LoadAuditingInfo();
}
