/*
 * Decides from control settings whether a USB printer model is monitored, using the
 * semicolon-separated DisabledModelList and EnabledModelList tool parameters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Features.Settings;

namespace CalleNix.Domain.Features.UsbMonitor
{
    public class UsbRules : IUsbRules
    {
        private readonly IControlSettingsManager controlSettingsManager;

        public UsbRules(IControlSettingsManager controlSettingsManager)
        {
            this.controlSettingsManager = controlSettingsManager;
        }

        public async Task<bool> ShouldMonitor(string manufacturer, string model, CancellationToken cToken)
        {
            var settings = await controlSettingsManager.GetControlSettings(cToken, false);

            var disabledModelsParameter = settings.ToolParameters.Where(p => p.Name == "DisabledModelList").FirstOrDefault();
            var enabledModelsParameter = settings.ToolParameters.Where(p => p.Name == "EnabledModelList").FirstOrDefault();

            // A list entry matches only if it equals "manufacturer model" as a whole, ignoring
            // case, e.g. "HP LaserJet M404". Entries are not trimmed, so "A; B" yields " B" with a
            // leading space, which never matches.
            var modelInfo = manufacturer + " " + model;

            // A non-blank disabled list takes precedence: the answer depends on it alone, and the
            // enabled list is ignored.
            if (disabledModelsParameter != null && !string.IsNullOrWhiteSpace(disabledModelsParameter.Value))
            {
                var disabledModels = disabledModelsParameter.Value.Split(';');
                return !disabledModels.Any(p => p.Equals(modelInfo, StringComparison.InvariantCultureIgnoreCase));
            }

            // With no usable disabled list and a missing or blank enabled list, every model is
            // monitored.
            if (enabledModelsParameter == null || string.IsNullOrWhiteSpace(enabledModelsParameter.Value))
            {
                return true;
            }

            // Otherwise only models named in the enabled list are monitored.
            var enabledModels = enabledModelsParameter.Value.Split(';');
            return enabledModels.Any(p => p.Equals(modelInfo, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
