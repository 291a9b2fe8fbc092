/*
 * Decides whether a USB printer should be monitored, using two semicolon-separated tool parameters
 * from the control settings. Entries are compared to "manufacturer model" ignoring case. Neither
 * the entries nor the joined manufacturer and model value are trimmed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Features.Settings;

namespace CalleNix.Domain.Features.UsbMonitor;

public class UsbRules : IUsbRules {
    private readonly IControlSettingsManager controlSettingsManager;

    public UsbRules(IControlSettingsManager controlSettingsManager) {
        this.controlSettingsManager = controlSettingsManager;
    }

    public async Task<bool> ShouldMonitor(string manufacturer, string model, CancellationToken cToken) {
        var cs = await controlSettingsManager.GetControlSettings(cToken);
        var disabledModels = cs.ToolParameters
            .Where(p => p.Name == "DisabledModelList")
            .FirstOrDefault();
        
        var enabledModels = cs.ToolParameters
            .Where(p => p.Name == "EnabledModelList")
            .FirstOrDefault();

        var modelInfo = manufacturer + " " + model;
        // A non-blank disabled list takes precedence and the enabled list is then ignored. With
        // "HP M404;Canon X", manufacturer "HP" and model "M404" give false.
        if (disabledModels != null && !string.IsNullOrWhiteSpace(disabledModels.Value)) {
            return !disabledModels.Value.Split(';').Any(p => p.Equals(modelInfo, StringComparison.InvariantCultureIgnoreCase));
        } 

        // With only an enabled list, just the listed models are monitored. With neither list set,
        // every model is monitored.
        if (enabledModels != null && !string.IsNullOrWhiteSpace(enabledModels.Value)) {
            return enabledModels.Value.Split(';').Any(p => p.Equals(modelInfo, StringComparison.InvariantCultureIgnoreCase));
        }

        return true;
    }
}
