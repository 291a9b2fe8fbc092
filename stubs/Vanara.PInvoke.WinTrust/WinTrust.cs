// Stand-in for the Vanara.PInvoke.WinTrust package, which NuGet does not serve here.
// It holds only the types and functions this project calls; the functions report that the
// platform is not supported: WinVerifyTrust returns a failing HRESULT
// (HRESULT_FROM_WIN32(ERROR_NOT_SUPPORTED)) with the last error set to ERROR_NOT_SUPPORTED (50).
// HWND, HRESULT, Win32Error and StrPtrUni come from the real Vanara packages.

using System.Runtime.InteropServices;
using Vanara.InteropServices;

namespace Vanara.PInvoke;

public static class WinTrust
{
    /// <summary>Action id of the generic Authenticode verification policy provider.</summary>
    public static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

    public enum WTD_UI : uint
    {
        WTD_UI_ALL = 1,
        WTD_UI_NONE = 2,
    }

    public enum WTD_REVOKE : uint
    {
        WTD_REVOKE_NONE = 0,
    }

    public enum WTD_STATEACTION : uint
    {
        WTD_STATEACTION_IGNORE = 0,
        WTD_STATEACTION_VERIFY = 1,
        WTD_STATEACTION_CLOSE = 2,
    }

    public enum WTD_UICONTEXT : uint
    {
        WTD_UICONTEXT_EXECUTE = 0,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_FILE_INFO
    {
        public uint cbStruct;
        public StrPtrUni pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    /// <summary>Verification request; here the file info is held inline in pFile.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_DATA
    {
        public IntPtr pPolicyCallbackData;
        public WTD_UI dwUIChoice;
        public WTD_REVOKE fdwRevocationChecks;
        public WINTRUST_FILE_INFO pFile;
        public WTD_STATEACTION dwStateAction;
        public IntPtr hWVTStateData;
        public WTD_UICONTEXT dwUIContext;
    }

    /// <summary>Always fails with HRESULT_FROM_WIN32(ERROR_NOT_SUPPORTED).</summary>
    public static HRESULT WinVerifyTrust(HWND hwnd, ref Guid pgActionID, IntPtr pWVTData)
    {
        Marshal.SetLastPInvokeError(unchecked((int)Win32Error.ERROR_NOT_SUPPORTED));
        return HRESULT.HRESULT_FROM_WIN32(Win32Error.ERROR_NOT_SUPPORTED);
    }
}
