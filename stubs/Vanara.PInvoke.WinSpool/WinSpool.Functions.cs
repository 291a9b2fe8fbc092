// Stand-in for the Vanara.PInvoke.WinSpool package, which NuGet does not serve here.
// It holds only the types and functions this project calls; the functions report that the
// platform is not supported: those returning bool or a handle fail with the last error set to
// ERROR_NOT_SUPPORTED (50), those returning Win32Error return ERROR_NOT_SUPPORTED, and those that
// would return spooler data throw PlatformNotSupportedException.

using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke;

public static partial class WinSpool
{
    private const string NotSupportedMessage = "The Windows print spooler is not available on this platform.";

    private static bool Fail()
    {
        Marshal.SetLastPInvokeError(unchecked((int)Win32Error.ERROR_NOT_SUPPORTED));
        return false;
    }

    private static Win32Error FailWith()
    {
        Fail();
        return Win32Error.ERROR_NOT_SUPPORTED;
    }

    private static PlatformNotSupportedException NotSupported() => new(NotSupportedMessage);

    // ---- Printers ------------------------------------------------------------------------

    /// <summary>Always fails; phPrinter receives an invalid handle.</summary>
    public static bool OpenPrinter(string? pPrinterName, out SafeHPRINTER phPrinter, PRINTER_DEFAULTS? pDefault = null)
    {
        phPrinter = new SafeHPRINTER(IntPtr.Zero, false);
        return Fail();
    }

    /// <summary>Always fails; returns an invalid handle (equal to IntPtr.Zero).</summary>
    public static SafeHPRINTER AddPrinter(string? pName, uint Level, ref PRINTER_INFO_2 pPrinter)
    {
        Fail();
        return new SafeHPRINTER(IntPtr.Zero, false);
    }

    public static bool DeletePrinter(SafeHPRINTER hPrinter) => Fail();

    public static T GetPrinter<T>(SafeHPRINTER hPrinter) where T : struct => throw NotSupported();

    public static bool SetPrinter<T>(SafeHPRINTER hPrinter, ref T pPrinter) where T : struct => Fail();

    public static bool SetPrinter(SafeHPRINTER hPrinter, PRINTER_CONTROL Command) => Fail();

    public static IEnumerable<T> EnumPrinters<T>(PRINTER_ENUM Flags, string? Name = null) where T : struct => throw NotSupported();

    public static IEnumerable<T> EnumPorts<T>(string? pName = null) where T : struct => throw NotSupported();

    public static IEnumerable<T> EnumMonitors<T>(string? pName = null) where T : struct => throw NotSupported();

    public static IEnumerable<T> EnumPrinterDrivers<T>(string? pName = null, string? pEnvironment = null) where T : struct => throw NotSupported();

    /// <summary>Always returns ERROR_NOT_SUPPORTED with nothing read.</summary>
    public static Win32Error GetPrinterData(SafeHPRINTER hPrinter, string pValueName, out REG_VALUE_TYPE pType, IntPtr pData, uint nSize, out uint pcbNeeded)
    {
        pType = REG_VALUE_TYPE.REG_NONE;
        pcbNeeded = 0;
        return FailWith();
    }

    public static Win32Error SetPrinterData(SafeHPRINTER hPrinter, string pValueName, REG_VALUE_TYPE Type, byte[] pData, int cbData) => FailWith();

    // ---- Print processors ----------------------------------------------------------------

    public static IEnumerable<T> EnumPrintProcessors<T>(string? pName = null, string? pEnvironment = null) where T : struct => throw NotSupported();

    public static bool GetPrintProcessorDirectory(string? pName, string? pEnvironment, uint Level, StringBuilder pPrintProcessorInfo, uint cbBuf, out uint pcbNeeded)
    {
        pcbNeeded = 0;
        return Fail();
    }

    public static bool AddPrintProcessor(string? pName, string? pEnvironment, string pPathName, string pPrintProcessorName) => Fail();

    // ---- Jobs ----------------------------------------------------------------------------

    /// <summary>Always fails and returns 0 (no job id).</summary>
    public static uint StartDocPrinter(SafeHPRINTER hPrinter, uint Level, ref DOC_INFO_1 pDocInfo)
    {
        Fail();
        return 0;
    }

    public static bool StartPagePrinter(SafeHPRINTER hPrinter) => Fail();

    public static bool WritePrinter(SafeHPRINTER hPrinter, byte[] pBuf, int cbBuf, out uint pcWritten)
    {
        pcWritten = 0;
        return Fail();
    }

    public static bool EndPagePrinter(SafeHPRINTER hPrinter) => Fail();

    public static bool EndDocPrinter(SafeHPRINTER hPrinter) => Fail();

    public static bool AbortPrinter(SafeHPRINTER hPrinter) => Fail();

    public static T GetJob<T>(SafeHPRINTER hPrinter, uint JobId) where T : struct => throw NotSupported();

    public static bool SetJob<T>(SafeHPRINTER hPrinter, uint JobId, ref T pJob, JOB_CONTROL Command = JOB_CONTROL.JOB_CONTROL_NONE) where T : struct => Fail();

    public static bool SetJob(SafeHPRINTER hPrinter, uint JobId, JOB_CONTROL Command) => Fail();

    // ---- Change notifications ------------------------------------------------------------

    /// <summary>Always fails; returns an invalid (null) notification handle.</summary>
    public static SafeHPRINTERCHANGENOTIFICATION FindFirstPrinterChangeNotification(SafeHPRINTER hPrinter, PRINTER_CHANGE fdwFilter, uint fdwOptions, IntPtr pPrinterNotifyOptions)
    {
        Fail();
        return new SafeHPRINTERCHANGENOTIFICATION(IntPtr.Zero, false);
    }

    public static bool FindNextPrinterChangeNotification(SafeHPRINTERCHANGENOTIFICATION hChange, ref PRINTER_CHANGE pdwChange, IntPtr pPrinterNotifyOptions, ref SafePRINTER_NOTIFY_INFO ppPrinterNotifyInfo)
    {
        pdwChange = default;
        return Fail();
    }
}
