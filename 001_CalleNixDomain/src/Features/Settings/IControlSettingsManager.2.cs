/*
 * Declares asynchronous retrieval of ControlSettings, with an optional forceDownload flag that
 * stays false unless the caller sets it.
 */
using CalleNix.Domain.Models.Settings.Host;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.Settings;

public interface IControlSettingsManager
{
    Task<ControlSettings> GetControlSettings(CancellationToken cToken, bool forceDownload = false);
}
