/*
 * On Windows, finds the legacy agent's Windows Installer entries in both registry uninstall views
 * and runs a silent msiexec uninstall for each, one after another. Each run is awaited for up to
 * ten minutes. A process that could not start, a timeout or a failing exit code is logged, and the
 * loop then goes on to the next product.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Msi;

/// <summary>
/// Removes the legacy torrelioPrint Agent, the Windows Installer product whose torrelioPrint.Agent.*
/// services WinModulesIntegration stops. Off Windows, or with no such product installed, it does
/// nothing.
/// </summary>
public static class LegacyAgentUninstaller
{
    private const string LegacyDisplayName = "torrelioPrint Agent";

    /// <summary>
    /// 3010 is success with a reboot required, which /norestart leaves to the administrator.
    /// </summary>
    private const int SuccessRebootRequired = 3010;

    private static readonly TimeSpan UninstallTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// On 64-bit Windows, 32-bit installers register under WOW6432Node, so both views are read. A
    /// product listed in both is reduced to one code later.
    /// </summary>
    private static readonly string[] UninstallKeys =
    [
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
    ];

    public static void UninstallLegacyAgent()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

        foreach (string productCode in FindLegacyProductCodes())
        {
            Uninstall(productCode);
        }
    }

    /// <summary>
    /// Windows Installer entries are keyed by their product code, which is what msiexec takes.
    /// </summary>
    private static List<string> FindLegacyProductCodes()
    {
        var productCodes = new List<string>();
        foreach (string keyName in UninstallKeys)
        {
            using RegistryKey? uninstallKey = Registry.LocalMachine.OpenSubKey(keyName);
            // A view that is absent, such as WOW6432Node on 32-bit Windows, is skipped.
            if (uninstallKey is null) continue;

            foreach (string subKeyName in uninstallKey.GetSubKeyNames())
            {
                using RegistryKey? productKey = uninstallKey.OpenSubKey(subKeyName);
                // An entry must start with the legacy prefix and must not be named exactly
                // ServiceDefaults.ProductName, ignoring case. It must also be marked as
                // installer-managed with WindowsInstaller = 1, and its key name must parse as a
                // GUID so msiexec can take it. For example, "torrelioPrint Agent Legacy" with
                // WindowsInstaller = 1 under a GUID key is kept.
                if (productKey?.GetValue("DisplayName") is string displayName
                    && displayName.StartsWith(LegacyDisplayName, StringComparison.OrdinalIgnoreCase)
                    && !displayName.Equals(ServiceDefaults.ProductName, StringComparison.OrdinalIgnoreCase)
                    && productKey.GetValue("WindowsInstaller") is int windowsInstaller && windowsInstaller == 1
                    && Guid.TryParse(subKeyName, out _))
                {
                    productCodes.Add(subKeyName);
                }
            }
        }

        // The comparison ignores case, so one code found in both views with different casing is
        // uninstalled only once.
        return productCodes.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static void Uninstall(string productCode)
    {
        Log.Information("Uninstalling the legacy agent {0}", productCode);

        var startInfo = new ProcessStartInfo
        {
            FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe"),
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // ArgumentList passes each argument separately, so the product code needs no quoting. /x
        // uninstalls and /qn shows no interface.
        startInfo.ArgumentList.Add("/x");
        startInfo.ArgumentList.Add(productCode);
        startInfo.ArgumentList.Add("/qn");
        startInfo.ArgumentList.Add("/norestart");

        using Process? process = Process.Start(startInfo);
        if (process is null)
        {
            Log.Error("Could not start msiexec to uninstall the legacy agent {0}", productCode);
            return;
        }

        // On timeout, msiexec is left running and no exit code is read.
        if (!process.WaitForExit(UninstallTimeout))
        {
            Log.Error("Uninstalling the legacy agent {0} did not finish within {1}", productCode, UninstallTimeout);
            return;
        }

        // Both plain success and success-with-reboot count as uninstalled.
        if (process.ExitCode == 0 || process.ExitCode == SuccessRebootRequired)
        {
            Log.Information("The legacy agent {0} has been uninstalled", productCode);
        }
        else
        {
            Log.Error("Uninstalling the legacy agent {0} failed with exit code {1}", productCode, process.ExitCode);
        }
    }
}
