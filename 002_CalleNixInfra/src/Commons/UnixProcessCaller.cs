using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using Serilog;

namespace CalleNix.Infra.Commons
{
    public class UnixProcessCaller : IUnixProcessCaller
    {
        /// <summary>
        /// Runs the program directly without a shell, so args get no shell expansion. Stdout and
        /// stderr are read concurrently. Only stdout is returned. A non-zero exit code
        /// throws InfraException carrying both outputs. On Windows it throws NotSupportedException.
        /// </summary>
        public string CallProcess(string process, string args)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new NotSupportedException("UnixProcessCaller is not supported on Windows");
            }
            Log.Verbose("Calling process {0} with args: {1}", process, args);

            using Process p = new();
            p.StartInfo = new ProcessStartInfo
            {
                FileName = process,
                Arguments = args,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            p.Start();

            // Read output from the process
            StringBuilder outputBuilder = new();
            Task outputReader = Task.Run(() =>
            {
                while (!p.StandardOutput.EndOfStream)
                {
                    string? line = p.StandardOutput.ReadLine();
                    if (line != null)
                    {
                        outputBuilder.AppendLine(line);
                    }
                }
            });

            // Read and log errors from the process
            StringBuilder err = new();
            while (!p.StandardError.EndOfStream)
            {
                string? line = p.StandardError.ReadLine();
                if (line != null)
                {
                    err.AppendLine(line);
                }
            }

            outputReader.GetAwaiter().GetResult();

            // Wait for the process to exit
            p.WaitForExit();

            // Check if the process exited with a non-zero exit code
            if (p.ExitCode != 0)
            {
                throw new InfraException($"Process {process} exited with error code {p.ExitCode}. Output: {outputBuilder} {err}");
            }

            return outputBuilder.ToString();
        }
    }
}
