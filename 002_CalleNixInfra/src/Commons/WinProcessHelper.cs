/*
 * Restarts the service by writing a one-line PowerShell script into a fixed folder of the system
 * profile. It then launches PowerShell on that script with the execution policy bypassed. On other
 * platforms it does nothing.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;

namespace CalleNix.Infra.Commons
{
    public class WinProcessHelper : IWinProcessHelper
    {
        public void RestartService()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            string scriptPath = Path.Combine("C:\\Windows\\System32\\config\\systemprofile\\AppData\\Roaming\\torrelio-print-agent", "restart.ps1");
            File.WriteAllText(scriptPath, "Restart-Service -DisplayName \"CalleNix\"");

            string args = $"-ExecutionPolicy Bypass -File \"{scriptPath}\"";
            ProcessStartInfo start = new("powershell.exe", args);
            using Process process = new();
            process.StartInfo = start;
            // The process is started but not awaited, so the method returns before the restart
            // happens.
            process.Start();
        }
    }
}
