/*
 * Decides whether advanced printing features are disabled. It returns true for 30 days after the
 * last recorded EcoToner date, and after that the configured DisableAdvancedPrintingFeatures flag.
 * SaveLastEcoTonerDate writes the date as text to a file and IsEnabled reads it back. A lock on a
 * per-instance object stops reads and writes of that file from overlapping within one instance. A
 * file that is missing, cannot be read or cannot be parsed counts as no date.
 */
namespace CalleNix.Domain.Features.Settings;

using System;
using Commons;
using Defaults;
using Microsoft.Extensions.Options;
using Models;
using Models.Settings;

public class DisableAdvancedSettingsFeature : IDisableAdvancedSettingsFeature
{
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly IFileSystem fs;
    private readonly IFile file;
    private readonly object mutex = new();
    public DisableAdvancedSettingsFeature(IOptionsMonitor<AgentSettings> agentSettings, IFileSystem fs, IFile file)
    {
        this.agentSettings = agentSettings;
        this.fs = fs;
        this.file = file;
    }

    public bool IsEnabled(string printerName)
    {
        var lastEcoDate = GetLastEcoTonerDate();
        // Example: a date saved 10 days ago gives 10 < 30, so true is returned whatever the
        // setting says.
        if (DateTime.Now.Subtract(lastEcoDate).TotalDays < 30)
            return true;
            
        return agentSettings.CurrentValue.DisableAdvancedPrintingFeatures;
    }

    private DateTime GetLastEcoTonerDate()
    {
        try
        {
            if (!fs.FileExists(ServiceDefaults.LastEcoTonerFilePath))
                return DateTime.MinValue;
            
            string fileContent;
            lock (mutex)
            {
                fileContent = file.ReadAllText(ServiceDefaults.LastEcoTonerFilePath);
            }
                
            if (DateTime.TryParse(fileContent, out var parsedValue))
            {
                return parsedValue;
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Error getting last EcoToner date");
        }
            
        return DateTime.MinValue;
    }

    public void SaveLastEcoTonerDate()
    {
        try
        {
            // Written in the current culture's default format, which DateTime.TryParse reads back
            // under the same culture.
            var strDateDcsEcoToner = DateTime.Now.ToString();
            lock (mutex)
            {
                file.WriteAllText(ServiceDefaults.LastEcoTonerFilePath, strDateDcsEcoToner);
            }
                
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Error saving last EcoToner date");
        }
    }
}
