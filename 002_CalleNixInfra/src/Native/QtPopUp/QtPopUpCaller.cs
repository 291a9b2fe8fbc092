/*
 * Runs the popup executable as a child process, hands it the request text on standard input and
 * returns whatever it writes to standard output. Cancelling the token kills the process, and any
 * failure is logged and turned into the literal text "null", not a null reference. The working
 * directory is the per-user data folder: roaming application data on Windows, otherwise
 * ~/.local/share when it exists, falling back to the home folder.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CalleNix.Infra.Native.QtPopUp
{
    public class QtPopUpCaller(IRuntimeHelper runtimeHelper) : IQtPopUpCaller
    {
        private readonly IRuntimeHelper runtimeHelper = runtimeHelper;

        public async Task<string> Call(string popupInput, CancellationToken cToken)
        {

            try
            {
                ProcessStartInfo info = new()
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    FileName = ServiceDefaults.PopupPath,
                    UseShellExecute = false,
                    WorkingDirectory = GetUserDataDirectory()
                };

                using Process popUpProcess = new() { StartInfo = info };
                popUpProcess.Start();

                using CancellationTokenRegistration cTokenEvent = cToken.Register(popUpProcess.Kill);

                using StreamWriter inputWriter = popUpProcess.StandardInput;
                inputWriter.Write(popupInput);
                // Closing standard input ends the child's input; a child that reads to end of
                // input would otherwise never finish, and the read below would wait forever.
                inputWriter.Close();

                return await popUpProcess.StandardOutput.ReadToEndAsync();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error calling CalleNixPopup");
            }

            return "null";
        }

        private string GetUserDataDirectory()
        {
            
            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        
            // Path for Linux
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string path = Path.Combine(home, ".local", "share");
            if (Directory.Exists(path))
                return path;

            return home;
        }
    }
}
