/*
 * Installs a renamed copy of a print processor DLL, which ships next to the entry assembly, once
 * for each print processor the local spooler reports. It then has the printer manager configure
 * each local printer that needs it. InstallOnAllPrinters drives the run under a process-wide
 * semaphore and calls InstallTorrelioProcessorOnAllPrintProcessors, which calls
 * InstallPrintProcessor for each eligible processor name. Each install copies the DLL into the
 * spooler's print processor directory and verifies its signature twice. Only then is it registered
 * with AddPrintProcessor. Failures are logged, not thrown.
 */
using CalleNix.Domain.Defaults;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static Vanara.PInvoke.WinSpool;
using Vanara.InteropServices;
using Vanara.PInvoke;
using CalleNix.Domain.ExternalServices.WinSpool;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Infra.ExternalServices.WinSpool.PrintProcessors;

public class WinPrintProcessorInstaller : IWinPrintProcessorInstaller
{
    /// <summary>
    /// Source DLL file name, looked up in the entry assembly's directory. The same file is
    /// installed under a different name for every processor.
    /// </summary>
    private const string torrelioPrintProcessorDll = "CalleNix.PrintProcessor.dll";
    /// <summary>
    /// Decides which local printers need configuring and configures them. Only InstallOnAllPrinters
    /// uses it.
    /// </summary>
    private readonly IWinPrinterManager winPrinterManager;

    //https://learn.microsoft.com/en-us/windows/win32/printdocs/document-properties
    //https://learn.microsoft.com/en-us/windows/win32/printdocs/document-information
    //https://learn.microsoft.com/en-us/windows/win32/printdocs/configure-document
    //https://learn.microsoft.com/en-us/windows/win32/printdocs/application-defaults
    //https://learn.microsoft.com/en-us/windows/win32/printdocs/command-line-support-document-properties
    //https://learn.microsoft.com/en-us/windows/win32/printdocs/application-defaults

    public WinPrintProcessorInstaller(IWinPrinterManager winPrinterManager)
    {
        this.winPrinterManager = winPrinterManager;
    }

    #region Print Processors
    public void InstallTorrelioProcessorOnAllPrintProcessors()
    {
        // Skipping names that already carry the prefix keeps a rerun from wrapping a copy again.
        // For example, "X" yields prefix+"X", but prefix+"X" is skipped instead of becoming
        // prefix+prefix+"X". The old processor name is skipped as well.
        var all = EnumPrintProcessors<PRINTPROCESSOR_INFO_1>().Where(p => !p.pName.StartsWith(ServiceDefaults.WinPrintProcessorPrefix) &&
                                                   !p.pName.Equals(ServiceDefaults.OldWinPrintProcessorName))
                                       .ToList();
        foreach (var item in all)
        {
            InstallPrintProcessor(item.pName);
        }
    }

    public void InstallPrintProcessor(string originalDriver)
    {
        try
        {
            // For an original processor "winprint", the registered processor name is the prefix
            // plus "winprint". The copied DLL has that same name with ".dll" added.
            var torrelioDriver = ServiceDefaults.WinPrintProcessorPrefix + originalDriver;
            // If a processor is already registered under the prefixed name, the method returns
            // early, so repeated runs don't recopy or re-register it.
            if (EnumPrintProcessors<PRINTPROCESSOR_INFO_1>().ToList().Exists((PRINTPROCESSOR_INFO_1 p) => p.pName == torrelioDriver))
            {
                Serilog.Log.Debug("CalleNix.PrintProcessor is already installed");
                return;
            }
            var torrelioProcessorLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), torrelioPrintProcessorDll);
            // This environment string selects which architecture's print processor directory and
            // registration the spooler uses. Only x64 and x86 are distinguished.
            var platform = Environment.Is64BitOperatingSystem ? "Windows x64" : "Windows x86";

            var directory = new StringBuilder(256);
            // The same 256 is passed as the buffer size. On failure the Win32 last error is logged
            // and nothing is copied.
            if (!GetPrintProcessorDirectory(null, platform, 1, directory, 256, out _))
            {
                Serilog.Log.Error("Error on GetPrintProcessorDirectory: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                return;
            }

            string printProcessorDirectory = directory.ToString();
            if (!Directory.Exists(printProcessorDirectory))
            {
                Serilog.Log.Error("Failed to install CalleNix.PrintProcessor. Directory does not exists: {0}", printProcessorDirectory);
                return;
            }

            var pProcessorFileName = $"{torrelioDriver}.dll";
            var pProcessorPath = Path.Combine(printProcessorDirectory, pProcessorFileName); 

            // File.Copy below is called without overwrite, so a leftover file at the target path
            // from an earlier attempt has to be deleted first or the copy throws.
            if (File.Exists(pProcessorPath))
            {
                File.Delete(pProcessorPath);
            }

            File.Copy(torrelioProcessorLocation, pProcessorPath);
            // Both checks run on the copy inside the spooler directory, not on the source, so the
            // file that gets registered is the file that was checked. The Authenticode chain check
            // runs first and the exact signer match second.
            if (!IsDigitallySigned(pProcessorPath, out var error))
            {
                Serilog.Log.Error("Failed to install CalleNix.PrintProcessor. Invalid signature: {0}", error);
                return;
            }

            if (!ValidateSignature(pProcessorPath))
            {
                Serilog.Log.Error("Failed to install CalleNix.PrintProcessor. File is not signed by TORRELIO");
                return;
            }

            // Only the file name is passed because the spooler resolves it inside its own print
            // processor directory for this environment, the same directory found above.
            var ptr = AddPrintProcessor(null, platform, pProcessorFileName, torrelioDriver);
            if (ptr == false)
            {
                Serilog.Log.Error("Error on AddPrintProcessor: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                return;
            }
            Serilog.Log.Debug("CalleNix.PrintProcessor installed");
        }
        catch (Exception ex)
        {
            // Any exception, such as one from the copy or the path lookup, is logged and
            // swallowed. A failing processor therefore doesn't stop the loop in
            // InstallTorrelioProcessorOnAllPrintProcessors from moving to the next one.
            Serilog.Log.Error(ex, "Failed to install CalleNix.PrintProcessor");
        }
    }

    /// <summary>
    /// Verifies if a file is digitally signed.
    /// </summary>
    /// <param name="filePath">Path to the file.</param>
    /// <returns>True if the file is signed, false otherwise.</returns>
    private static bool IsDigitallySigned(string filePath, out string resultMessage)
    {
        // On non-Windows systems or Windows builds below 5.1.2600, the method returns false with a
        // message and never calls WinTrust.
        if (!OperatingSystem.IsWindows() || !OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
        {
            resultMessage = "This method is only supported on Windows XP and above.";
            return false;
        }

        var isSigned = false;

        IntPtr string_ptr = IntPtr.Zero;
        IntPtr pData = IntPtr.Zero;

        try
        {
            // Copied into a local because WinVerifyTrust takes the action GUID by ref.
            Guid wintrust_action_generic_verify_v2 = WinTrust.WINTRUST_ACTION_GENERIC_VERIFY_V2;

            // Use file name as a pointer
            string_ptr = Marshal.StringToHGlobalUni(filePath);
            // The file is identified by path only, with no open handle. cbStruct must carry the
            // structure size.
            WinTrust.WINTRUST_FILE_INFO fileInfo = new WinTrust.WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WinTrust.WINTRUST_FILE_INFO)),
                pcwszFilePath = (StrPtrUni)string_ptr,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero,
            };

            // WVTPolicyGUID specifies the policy to apply on the file
            // WINTRUST_ACTION_GENERIC_VERIFY_V2 policy checks:
            // 
            // 1) The certificate used to sign the file chains up to a root 
            // certificate located in the trusted root certificate store. This 
            // implies that the identity of the publisher has been verified by 
            // a certification authority.
            // 
            // 2) In cases where user interface is displayed (which this example
            // does not do), WinVerifyTrust will check for whether the  
            // end entity certificate is stored in the trusted publisher store,  
            // implying that the user trusts content from this publisher.
            // 
            // 3) The end entity certificate has sufficient permission to sign
            // code, as indicated by the presence of a code signing EKU or no 
            // EKU.
            WinTrust.WINTRUST_DATA wd = new WinTrust.WINTRUST_DATA
            {
                pPolicyCallbackData = IntPtr.Zero,
                dwUIChoice = WinTrust.WTD_UI.WTD_UI_NONE,
                fdwRevocationChecks = WinTrust.WTD_REVOKE.WTD_REVOKE_NONE,
                dwStateAction = WinTrust.WTD_STATEACTION.WTD_STATEACTION_VERIFY,
                dwUIContext = 0,
                pFile = fileInfo
            };

            // Allocate memory for the WINTRUST_DATA structure
            pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrust.WINTRUST_DATA)));
            // WinVerifyTrust reads the settings from this unmanaged copy, not from the managed wd.
            Marshal.StructureToPtr(wd, pData, false);
            var lResult = WinTrust.WinVerifyTrust((HWND)IntPtr.Zero, ref wintrust_action_generic_verify_v2, pData);
            // Success means the signature and chain verified. For any other result, its formatted
            // text becomes resultMessage and the method returns false.
            if(lResult.Succeeded)
            {
                // The file is signed and the signature was verified.
                resultMessage = "The file is signed and the signature was verified.\n";
                isSigned = true;
            }
            else
            {
                resultMessage = lResult.FormatMessage();
            }

            // Clean up resources...
            wd.dwStateAction = WinTrust.WTD_STATEACTION.WTD_STATEACTION_CLOSE;
            Marshal.StructureToPtr(wd, pData, false);
            WinTrust.WinVerifyTrust((HWND)IntPtr.Zero, ref wintrust_action_generic_verify_v2, pData);
        }
        finally
        {
            // Clean up memory.
            Marshal.FreeHGlobal(string_ptr);
            // Both frees run even if marshaling or verification throws. FreeHGlobal does nothing
            // for IntPtr.Zero, so a failure before either allocation is harmless.
            Marshal.FreeHGlobal(pData);
        }

        return isSigned;
    }

    /// <summary>
    /// Accepts only one exact signer. The certificate's subject and thumbprint are joined as
    /// "subject|thumbprint" and compared to a fixed string, so any other certificate fails, even
    /// one with the same subject. A file with no readable signature makes CreateFromSignedFile
    /// throw, which is logged and returns false.
    /// </summary>
    private static bool ValidateSignature(string filePath)
    {
        try
        {
            var x509OriginalSigned = X509Certificate.CreateFromSignedFile(filePath);
            var fileSigner = new X509Certificate2(x509OriginalSigned);

            var signer = fileSigner.Subject + "|" + fileSigner.Thumbprint;

            return signer == "E=certificates@vendor.example, CN=EXAMPLE SOFTWARE LTD, O=EXAMPLE SOFTWARE LTD, L=SPRINGFIELD, S=EXAMPLE STATE, C=US|FE0ED696B16950BAC1A6740C8A6B66DA3D7927E1";
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Unable to validate package signature");
        }
        return false;
    }

    /// <summary>
    /// Static, so it is one gate shared by all instances, and only one InstallOnAllPrinters run
    /// proceeds at a time in the process. Later callers wait their turn.
    /// </summary>
    private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Every processor install finishes before any printer is configured.
    /// </summary>
    public async Task InstallOnAllPrinters(CancellationToken cToken)
    {
        var sw = new Stopwatch();
        sw.Start();

        // The wait sits outside the try. If the token cancels it, the exception propagates and the
        // finally doesn't release a slot that was never taken.
        await semaphore.WaitAsync(cToken);
        try
        {
            InstallTorrelioProcessorOnAllPrintProcessors();

            // Local printers that need configuring are grouped in fives. Groups run in parallel,
            // while printers within a group are configured one after another. For example, 12
            // printers give groups of 5, 5 and 2.
            await Parallel.ForEachAsync(EnumPrinters<PRINTER_INFO_2>(PRINTER_ENUM.PRINTER_ENUM_LOCAL)
                                        .Where(winPrinterManager.VerifyIfConfigurationIsNeeded)
                                        .Chunk(5),
                                        cToken,
                                        async (printers, cs) =>
            {
                foreach (var printer in printers)
                {
                    winPrinterManager.ConfigurePrinter(printer.pPrinterName);
                }
            });
        }
        catch (Exception ex)
        {
            // Errors from installing or configuring, including cancellation during the loop, are
            // logged here and not rethrown.
            Serilog.Log.Error(ex, "Failed to install PrintProcessor on all printers");
        }
        finally
        {
            // Releasing in finally keeps the gate usable after failures. The logged duration
            // includes time spent waiting on the semaphore, because the stopwatch starts before
            // the wait.
            semaphore.Release();
            sw.Stop();
            Serilog.Log.Verbose("InstallOnAllPrinters finished. Duration {0}ms", sw.ElapsedMilliseconds);
        }
    }
    #endregion
}
