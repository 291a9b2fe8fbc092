/*
 * Decides whether a printer driver is excluded. A fixed name blacklist is checked first, then the
 * enabled and disabled lists from the settings, which are reread on every call.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Commons.Validators
{
    public class DriverExceptionValidator : IDriverExceptionValidator
    {
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public DriverExceptionValidator(IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.agentSettings = agentSettings;
        }

        public bool ValidateDriverException(string driver)
        {
            if (ValidateBlacklistedDriver(driver)) return true;
            // Both settings are semicolon-separated. A null setting gives an empty list.
            var enabledList = agentSettings.CurrentValue.EnabledDriverList?.Split(';')?.ToList() ?? [];
            var disabledList = agentSettings.CurrentValue.DisabledDriverList?.Split(';')?.ToList() ?? [];

            // A disabled list with any non-blank entry wins, and the enabled list is then ignored.
            // With "A;B", driver "a" is excluded but "C" is not. Entries are matched whole and not
            // trimmed, so "A; B" lists " B".
            if (disabledList.Exists(i => !string.IsNullOrWhiteSpace(i)))
                return disabledList.Exists(drv => drv.Equals(driver, StringComparison.InvariantCultureIgnoreCase));
            // Otherwise a non-blank enabled list acts as an allow-list: any driver missing from it
            // is excluded.
            if (enabledList.Exists(i => !string.IsNullOrWhiteSpace(i)))
                return !enabledList.Exists(drv => drv.Equals(driver, StringComparison.InvariantCultureIgnoreCase));

            // With both lists blank, only the blacklist can exclude a driver.
            return false;
        }

        public bool ValidateBlacklistedDriver(string driver)
        {
            // The matching uses upper-cased substrings. && binds tighter than ||, so "MICROSOFT"
            // needs "IMAGE" as well, and "FAX" needs "DRIVER".
            string upDriver = driver.ToUpper();
            if (upDriver.Contains("AMYUNI") || upDriver.Contains("ACROBAT") || upDriver.Contains("FINEPRINT")
                || upDriver.Contains("VIRTUAL PORT") || upDriver.Contains("SNAGIT") || upDriver.Contains("PDF995")
                || upDriver.Contains("PDFFACTORY") || upDriver.Contains("JALVATEC") || upDriver.Contains("XPS DOCUMENT WRITER")
                || upDriver.Contains("SEND TO MICROSOFT ONENOTE") || upDriver.Contains("MICROSOFT") && upDriver.Contains("IMAGE")
                || upDriver.Contains("FAX") && upDriver.Contains("DRIVER"))
                return true;
            return false;
        }
    }
}
