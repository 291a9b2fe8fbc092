// Stand-in for the Vanara.PInvoke.WinSpool package, which NuGet does not serve here.
// It holds only the types and functions this project calls; the functions report that the
// platform is not supported (see WinSpool.Functions.cs).
// HRESULT, Win32Error, ACCESS_MASK, DEVMODE, REG_VALUE_TYPE, ISyncHandle, SafeHANDLE and Kernel32
// come from the real Vanara.Core / Vanara.PInvoke.Shared / Vanara.PInvoke.Kernel32 packages.

using System.Runtime.InteropServices;

namespace Vanara.PInvoke;

public static partial class WinSpool
{
    // ---- Access rights -------------------------------------------------------------------

    /// <summary>Printer and print-server access rights, as an enum (cast to uint before ACCESS_MASK).</summary>
    [Flags]
    public enum AccessRights : uint
    {
        SERVER_ACCESS_ADMINISTER = 0x00000001,
        SERVER_ACCESS_ENUMERATE = 0x00000002,
        PRINTER_ACCESS_ADMINISTER = 0x00000004,
        PRINTER_ACCESS_USE = 0x00000008,
        PRINTER_ALL_ACCESS = 0x000F000C,
    }

    /// <summary>The same rights under the Win32-style type name; callers cast to int.</summary>
    [Flags]
    public enum PRINTER_ACCESS_RIGHTS : uint
    {
        SERVER_ACCESS_ADMINISTER = 0x00000001,
        SERVER_ACCESS_ENUMERATE = 0x00000002,
        PRINTER_ACCESS_ADMINISTER = 0x00000004,
        PRINTER_ACCESS_USE = 0x00000008,
    }

    /// <summary>
    /// Printer access rights as plain uint constants, so that
    /// (ACCESS_MASK)(PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE) converts without a uint cast.
    /// </summary>
    public static class PrinterAccessRights
    {
        public const uint PRINTER_ACCESS_ADMINISTER = 0x00000004;
        public const uint PRINTER_ACCESS_USE = 0x00000008;
    }

    /// <summary>
    /// Lets callers write ACCESS_MASK.PRINTER_ACCESS_USE and the like (C# 14 static extension
    /// members on the real Vanara ACCESS_MASK struct).
    /// </summary>
    extension(ACCESS_MASK)
    {
        public static ACCESS_MASK SERVER_ACCESS_ADMINISTER => new(0x00000001u);
        public static ACCESS_MASK SERVER_ACCESS_ENUMERATE => new(0x00000002u);
        public static ACCESS_MASK PRINTER_ACCESS_ADMINISTER => new(0x00000004u);
        public static ACCESS_MASK PRINTER_ACCESS_USE => new(0x00000008u);
    }

    // ---- Enums ---------------------------------------------------------------------------

    [Flags]
    public enum PRINTER_ENUM : uint
    {
        PRINTER_ENUM_LOCAL = 0x00000002,
        PRINTER_ENUM_CONNECTIONS = 0x00000004,
    }

    [Flags]
    public enum PRINTER_ATTRIBUTE : uint
    {
        PRINTER_ATTRIBUTE_QUEUED = 0x00000001,
        PRINTER_ATTRIBUTE_KEEPPRINTEDJOBS = 0x00000100,
        PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST = 0x00000200,
        PRINTER_ATTRIBUTE_ENABLE_BIDI = 0x00000800,
        PRINTER_ATTRIBUTE_RAW_ONLY = 0x00001000,
    }

    [Flags]
    public enum PRINTER_STATUS : uint
    {
        PRINTER_STATUS_PAUSED = 0x00000001,
    }

    public enum PRINTER_CONTROL : uint
    {
        PRINTER_CONTROL_PAUSE = 1,
        PRINTER_CONTROL_RESUME = 2,
    }

    public enum JOB_CONTROL : uint
    {
        JOB_CONTROL_NONE = 0,
        JOB_CONTROL_PAUSE = 1,
        JOB_CONTROL_RESUME = 2,
        JOB_CONTROL_DELETE = 5,
    }

    [Flags]
    public enum JOB_STATUS : uint
    {
        JOB_STATUS_SPOOLING = 0x00000008,
    }

    [Flags]
    public enum PRINTER_CHANGE : uint
    {
        PRINTER_CHANGE_PRINTER = 0x000000FF,
        PRINTER_CHANGE_ADD_JOB = 0x00000100,
    }

    /// <summary>Notification field codes.</summary>
    public enum PRINTER_NOTIFY : ushort
    {
        JOB_NOTIFY_FIELD_STATUS = 0x0A,
    }

    public enum NOTIFY_TYPE : ushort
    {
        PRINTER_NOTIFY_TYPE = 0,
        JOB_NOTIFY_TYPE = 1,
    }

    // ---- Structures ----------------------------------------------------------------------

    /// <summary>Access and defaults used when opening a printer.</summary>
    public struct PRINTER_DEFAULTS
    {
        public string pDatatype;
        public DEVMODE? pDevMode;
        public ACCESS_MASK DesiredAccess;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOC_INFO_1
    {
        public string pDocName;
        public string pOutputFile;
        public string pDatatype;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_INFO_1
    {
        public string pMachineName;
        public string pUserName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_INFO_2
    {
        public uint JobId;
        public string pPrinterName;
        public string pMachineName;
        public string pUserName;
        public string pDocument;
        public string pDatatype;
        public JOB_STATUS Status;
        public uint Size;
        public uint PagesPrinted;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_2
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pSepFile;
        public string pPrintProcessor;
        public PRINTER_ATTRIBUTE Attributes;
        public PRINTER_STATUS Status;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_5
    {
        public string pPortName;
        public PRINTER_ATTRIBUTE Attributes;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PORT_INFO_2
    {
        public string pPortName;
        public string pMonitorName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITOR_INFO_2
    {
        public string pName;
        public string pDLLName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DRIVER_INFO_2
    {
        public string pName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTPROCESSOR_INFO_1
    {
        public string pName;
    }

    /// <summary>One requested notification type; pFields points at Count 16-bit field codes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_OPTIONS_TYPE
    {
        public NOTIFY_TYPE Type;
        public ushort Reserved0;
        public uint Reserved1;
        public uint Reserved2;
        public uint Count;
        public IntPtr pFields;
    }

    /// <summary>Notification options; pTypes points at Count PRINTER_NOTIFY_OPTIONS_TYPE entries.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRINTER_NOTIFY_OPTIONS
    {
        public uint Version;
        public uint Flags;
        public uint Count;
        public IntPtr pTypes;
    }

    public struct PRINTER_NOTIFY_INFO_DATA
    {
        public NOTIFY_TYPE Type;
        public ushort Field;
        public uint Id;
    }

    public struct PRINTER_NOTIFY_INFO
    {
        public uint Version;
        public uint Flags;
        public uint Count;
        public PRINTER_NOTIFY_INFO_DATA[] aData;
    }

    // ---- Handles -------------------------------------------------------------------------

    /// <summary>Printer or print-server handle.</summary>
    public class SafeHPRINTER : SafeHANDLE
    {
        public SafeHPRINTER() : base() { }

        public SafeHPRINTER(IntPtr preexistingHandle, bool ownsHandle = true) : base(preexistingHandle, ownsHandle) { }

        // No printer handle can be opened here, so there is nothing to close.
        protected override bool InternalReleaseHandle() => true;
    }

    /// <summary>Waitable change-notification handle from FindFirstPrinterChangeNotification.</summary>
    public class SafeHPRINTERCHANGENOTIFICATION : SafeHANDLE, ISyncHandle
    {
        public SafeHPRINTERCHANGENOTIFICATION() : base() { }

        public SafeHPRINTERCHANGENOTIFICATION(IntPtr preexistingHandle, bool ownsHandle = true) : base(preexistingHandle, ownsHandle) { }

        protected override bool InternalReleaseHandle() => true;
    }

    /// <summary>Notification buffer returned by FindNextPrinterChangeNotification.</summary>
    public class SafePRINTER_NOTIFY_INFO : SafeHANDLE
    {
        public SafePRINTER_NOTIFY_INFO() : base() { }

        public SafePRINTER_NOTIFY_INFO(IntPtr preexistingHandle, bool ownsHandle = true) : base(preexistingHandle, ownsHandle) { }

        protected override bool InternalReleaseHandle() => true;

        /// <summary>An empty buffer reads as no entries; a filled one cannot be read here.</summary>
        public static implicit operator PRINTER_NOTIFY_INFO(SafePRINTER_NOTIFY_INFO info)
        {
            if (info is null || info.IsNull || info.IsInvalid)
                return new PRINTER_NOTIFY_INFO { aData = [] };
            throw new PlatformNotSupportedException("The Windows print spooler is not available on this platform.");
        }
    }
}
