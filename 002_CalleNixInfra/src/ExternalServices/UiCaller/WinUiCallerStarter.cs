/*
 * Launches a UI helper executable for local users through a short-lived Windows scheduled task.
 * StartUiCallerOnAllUsers locates the helper through GetUiCaller, which requires three things: the
 * file exists, it passes WinVerifyTrust in IsDigitallySigned, and it carries one fixed certificate
 * subject and thumbprint in ValidateSignature. Any failed check throws InfraException before a
 * task is registered. The task is registered for the Users group, fires once ten seconds later and
 * is deleted after twenty seconds.
 */
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using CalleNix.Domain.Commons.Exceptions;
using Serilog;
using Microsoft.Win32.TaskScheduler;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinTrust;
using Task = System.Threading.Tasks.Task;

namespace CalleNix.Infra.ExternalServices.UiCaller;

public class WinUiCallerStarter : IUiCallerStarter
{
    /// <summary>
    /// Create a task to open ui caller process on all windows instances
    /// </summary>
    public async Task StartUiCallerOnAllUsers(CancellationToken cToken)
    {
        Log.Debug("Starting UICaller process on all local users");

        using var ts = new TaskService();

        // A task of the same name left from an earlier run is deleted first.
        if (ts.RootFolder.AllTasks.Any(t => t.Name == "TORRELIO Print Agent Popup"))
            ts.RootFolder.DeleteTask("TORRELIO Print Agent Popup", true);

        var uiCaller = GetUiCaller(out var workingDir);

        var td = ts.NewTask();
        td.RegistrationInfo.Description = "Start TORRELIO Print Agent Popup";

        var startIn = TimeSpan.FromSeconds(10);

        // This single time trigger fires once, ten seconds after now.
        td.Triggers.Add(new TimeTrigger
        {
            Enabled = true,
            StartBoundary = DateTime.UtcNow + startIn
        });

        td.Actions.Add(new ExecAction(uiCaller, workingDir));

        // The Group logon type with the Users group runs the action for members of that group
        // rather than under one account, so no password is passed.
        ts.RootFolder.RegisterTaskDefinition(@"TORRELIO Print Agent Popup", td, TaskCreation.CreateOrUpdate, @"Users", null, TaskLogonType.Group);

        // Waits twice the start delay, twenty seconds, so the trigger time has passed before the
        // task is removed. Cancelling cToken ends the delay with an exception, which skips the
        // deletion below.
        await Task.Delay(startIn * 2, cToken);

        ts.RootFolder.DeleteTask("TORRELIO Print Agent Popup", true);
    }

    private string GetUiCaller(out string workingDir)
    {
        // The helper sits in a sibling of the entry assembly's folder. For example, an entry at
        // C:\A\Agent\x.dll gives C:\A\CalleNix.UICaller\CalleNix.UICaller.exe.
        var torrelioAppDataFolder = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!)!.ToString();

        workingDir = Path.Combine(torrelioAppDataFolder, "CalleNix.UICaller");
        var uiCallerFilePath = Path.Combine(workingDir, "CalleNix.UICaller.exe");

        if (!File.Exists(uiCallerFilePath))
            throw new InfraException("CalleNix.UICaller.exe is missing");

        if (!IsDigitallySigned(uiCallerFilePath, out var resultMessage))
            throw new InfraException($"{uiCallerFilePath} is not signed: {resultMessage}");

        if (!ValidateSignature(uiCallerFilePath))
            throw new InfraException($"{uiCallerFilePath} has a invalid signature");

        return uiCallerFilePath;
    }

    /// <summary>
    /// Returns true only when WinVerifyTrust accepts the file's Authenticode signature under the
    /// generic verify policy. resultMessage then holds the success text; otherwise it holds the
    /// formatted error. Revocation is not checked and no UI is shown.
    /// </summary>
    public bool IsDigitallySigned(string filePath, out string resultMessage)
    {
        // Verify that this API is supported.
        if (!OperatingSystem.IsWindows() || !OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
        {
            resultMessage = "This method is only supported on Windows XP and above.";
            return false;
        }

        var pFilePath = (Vanara.InteropServices.StrPtrUni)IntPtr.Zero;
        var pWVTData = IntPtr.Zero;
        var verified = false;

        try
        {
            var verifyActionId = WINTRUST_ACTION_GENERIC_VERIFY_V2;

            // An unmanaged UTF-16 copy of the path, referenced from WINTRUST_FILE_INFO and freed
            // in the finally block.
            pFilePath = (Vanara.InteropServices.StrPtrUni)Marshal.StringToHGlobalUni(filePath);
            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
                pcwszFilePath = pFilePath,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero
            };

            var wtd = new WINTRUST_DATA
            {
                pPolicyCallbackData = IntPtr.Zero,
                dwUIChoice = WTD_UI.WTD_UI_NONE,
                fdwRevocationChecks = WTD_REVOKE.WTD_REVOKE_NONE,
                dwStateAction = WTD_STATEACTION.WTD_STATEACTION_VERIFY,
                hWVTStateData = IntPtr.Zero,
                dwUIContext = WTD_UICONTEXT.WTD_UICONTEXT_EXECUTE,
                pFile = fileInfo,
            };

            // WINTRUST_DATA is copied into unmanaged memory because WinVerifyTrust takes a pointer
            // to it; the same block is rewritten and reused for the close call.
            pWVTData = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_DATA>());
            Marshal.StructureToPtr(wtd, pWVTData, false);

            var lStatus = WinVerifyTrust(IntPtr.Zero, ref verifyActionId, pWVTData);

            if (lStatus.Succeeded)
            {
                resultMessage = "The file is signed and the signature was verified.\n";
                verified = true;
            }
            else
            {
                resultMessage = lStatus.FormatMessage();
            }

            // Set to WTD_STATEACTION_CLOSE, so WinVerifyTrust will release the resources it acquired
            wtd.dwStateAction = WTD_STATEACTION.WTD_STATEACTION_CLOSE;
            Marshal.StructureToPtr(wtd, pWVTData, false);

            // The close call's return value is ignored; the verdict comes from the first call.
            WinVerifyTrust(IntPtr.Zero, ref verifyActionId, pWVTData);
        }
        finally
        {
            // Centralize error handling for resource release
            pFilePath.Free();
            Marshal.FreeHGlobal(pWVTData);
        }

        return verified;
    }

    /// <summary>
    /// Reads the signer certificate embedded in the file and accepts it only when its subject and
    /// thumbprint, joined by "|", equal one fixed string. If the file is unsigned or the
    /// certificate cannot be read, the exception is logged and the method returns false.
    /// </summary>
    public bool ValidateSignature(string filePath)
    {
        try
        {
            var certificate = X509Certificate.CreateFromSignedFile(filePath);
            var x509Certificate = new X509Certificate2(certificate);

            var certDescription = x509Certificate.Subject;
            var thumbprint = x509Certificate.Thumbprint;

            return certDescription + "|" + thumbprint == "CN=TORRELIO TECH LTDA, O=TORRELIO TECH LTDA, S=Santa Catarina, C=BR|2C1F02302AB3F39D011B9E23FE9FE5C62EF1EAB8";
        }
        catch (Exception e)
        {
            Log.Error(e, "Unable to validate package signature");
        }
        return false;
    }
}
