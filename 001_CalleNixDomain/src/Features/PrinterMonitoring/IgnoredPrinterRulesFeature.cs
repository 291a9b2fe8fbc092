/*
 * Turns accounting on or off for each printer device according to ignored printer rules read from
 * control settings. The raw rule data is converted into pattern and type pairs. Each printer is
 * then checked in parallel, and EnableAccounting is set to false on a match and true otherwise.
 * Any failure, including an unknown rule type or cancellation, is logged and ends the run, leaving
 * printers not yet visited as they were.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public class IgnoredPrinterRulesFeature(IControlSettingsManager controlSettingsManager) : IIgnoredPrinterRulesFeature
{
	private readonly IControlSettingsManager controlSettingsManager = controlSettingsManager;

	public async Task ExecuteFeature(List<PrinterDeviceEntity> entities, CancellationToken cToken)
	{
		Log.Debug("Executing ignored printer rules feature");

		try
		{
			// Missing or empty inputs return early without touching any printer's
			// EnableAccounting.
			if (entities is null || entities.Count == 0)
			{
				Log.Debug("No printers found to validate against ignored printer rules. Skipping feature execution");
				return;
			}

			IgnoredPorts ignoredPorts = (await controlSettingsManager.GetControlSettings(cToken, false)).IgnoredPorts;
			if (ignoredPorts is null)
			{
				Log.Debug("No ignored printer rules found in control settings. Skipping feature execution");
				return;
			}

			if (ignoredPorts.Data is null || ignoredPorts.Data.Count == 0)
			{
				Log.Debug("Ignored printer rules data is empty in control settings. Skipping feature execution");
				return;
			}

			var rules = BuildRules(ignoredPorts.Data);
			Log.Debug("Validating {RuleCount} ignored printer rules from Portal 360 against {PrinterCount} printers", rules.Length, entities.Count);

			// Every printer is overwritten, so a printer that stops matching gets accounting back
			// on the next run.
			Parallel.ForEach(entities, new ParallelOptions { CancellationToken = cToken }, entity =>
			{
				entity.EnableAccounting = !ShouldIgnorePrinter(entity, rules);
			});
		}
		catch(Exception e)
		{
			Log.Error(e, "Error executing ignored printer rules feature");
		}
	}

	/// <summary>
	/// Rules are checked in order and the first match wins. PortOrDriver looks at the queue's ports
	/// and driver, ModelOrManufacturer looks at the device model and manufacturer, and Both looks
	/// at all four.
	/// </summary>
	private static bool ShouldIgnorePrinter(PrinterDeviceEntity entity, IgnoredPrinterRule[] rules)
	{
        EnumeratedPrinter systemPrinter = entity.SystemPrintQueueInfo;

		foreach (var rule in rules)
		{
			if (rule.Type is IgnoredPrinterRuleType.PortOrDriver or IgnoredPrinterRuleType.Both)
			{
                // Without queue info, port and driver checks are skipped, but the model and
                // manufacturer checks of a Both rule still run.
                if (systemPrinter is not null)
				{
                    if (systemPrinter.Ports.Any(port => WildcardMatcher.IsMatch(port, rule.Pattern)))
                    {
                        Log.Debug("[{Printer}] Accounting ignored due to matching port rule pattern: {Rule}", entity.Name, rule.Pattern);
                        return true;
                    }

                    if (WildcardMatcher.IsMatch(systemPrinter.Driver, rule.Pattern))
                    {
                        Log.Debug("[{Printer}] Accounting ignored due to matching driver rule pattern: {Rule}", entity.Name, rule.Pattern);
                        return true;
                    }
                }
			}

            if (rule.Type is IgnoredPrinterRuleType.ModelOrManufacturer or IgnoredPrinterRuleType.Both)
            {
                if (WildcardMatcher.IsMatch(entity.Model, rule.Pattern))
                {
                    Log.Debug("[{Printer}] Accounting ignored due to matching model rule pattern: {Rule}", entity.Name, rule.Pattern);
                    return true;
                }
                
                if (WildcardMatcher.IsMatch(entity.Manufacturer, rule.Pattern))
                {
                    Log.Debug("[{Printer}] Accounting ignored due to matching manufacturer rule pattern: {Rule}", entity.Name, rule.Pattern);
                    return true;
                }
            }
        }

        return false;
	}

	/// <summary>
	/// Each inner list holds the pattern at index 0 and the rule type name at index 1. A shorter
	/// list throws and aborts the whole run.
	/// </summary>
	private static IgnoredPrinterRule[] BuildRules(List<List<string>> data)
    {
        return data.Select(rule => new IgnoredPrinterRule
        {
            Pattern = rule[0],
            Type = ResolveRuleType(rule[1])
        })
        .ToArray();
    }

    private static IgnoredPrinterRuleType ResolveRuleType(string data)
    {
        // TryParse here is case-sensitive. IsDefined rejects numeric strings outside the enum's
        // values, which TryParse alone would accept.
        if (Enum.TryParse(data, out IgnoredPrinterRuleType type) && Enum.IsDefined(type))
            return type;
        
        throw new ArgumentException($"Invalid rule type: {data}");
    }
}
