// Stand-in for the Vanara.PInvoke.SetupAPI package, which NuGet does not serve here.
// It holds only the types and functions this project calls; the functions report that the
// platform is not supported: they fail (false or an invalid handle) with the last error set to
// ERROR_NOT_SUPPORTED (50).
// HWND, REG_VALUE_TYPE, Win32Error and SafeHANDLE come from the real Vanara packages.

using System.Runtime.InteropServices;

namespace Vanara.PInvoke;

public static class SetupAPI
{
    // ---- Types ---------------------------------------------------------------------------

    [Flags]
    public enum DIGCF : uint
    {
        DIGCF_PRESENT = 0x00000002,
        DIGCF_ALLCLASSES = 0x00000004,
        DIGCF_DEVICEINTERFACE = 0x00000010,
    }

    /// <summary>Device registry property codes.</summary>
    public enum SPDRP : uint
    {
        SPDRP_SERVICE = 0x00000004,
    }

    /// <summary>Device property key: a property-set GUID plus a property id.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public uint cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DATA
    {
        public uint cbSize;
        public Guid InterfaceClassGuid;
        public uint Flags;
        public IntPtr Reserved;
    }

    /// <summary>Raw device information set handle.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct HDEVINFO
    {
        private readonly IntPtr handle;

        public HDEVINFO(IntPtr preexistingHandle) => handle = preexistingHandle;

        public bool IsNull => handle == IntPtr.Zero;

        public IntPtr DangerousGetHandle() => handle;
    }

    /// <summary>Owned device information set handle; converts to HDEVINFO.</summary>
    public class SafeHDEVINFO : SafeHANDLE
    {
        public SafeHDEVINFO() : base() { }

        public SafeHDEVINFO(IntPtr preexistingHandle, bool ownsHandle = true) : base(preexistingHandle, ownsHandle) { }

        // No device information set can be created here, so there is nothing to destroy.
        protected override bool InternalReleaseHandle() => true;

        public static implicit operator HDEVINFO(SafeHDEVINFO h) => new(h is null ? IntPtr.Zero : h.DangerousGetHandle());
    }

    // ---- Functions -----------------------------------------------------------------------

    private static bool Fail()
    {
        Marshal.SetLastPInvokeError(unchecked((int)Win32Error.ERROR_NOT_SUPPORTED));
        return false;
    }

    private static SafeHDEVINFO InvalidSet()
    {
        Fail();
        return new SafeHDEVINFO(IntPtr.Zero, false);
    }

    /// <summary>Always fails; returns an invalid (null) handle.</summary>
    public static SafeHDEVINFO SetupDiGetClassDevs(IntPtr ClassGuid, string? Enumerator, HWND hwndParent, DIGCF Flags) => InvalidSet();

    /// <summary>Always fails; returns an invalid (null) handle.</summary>
    public static SafeHDEVINFO SetupDiGetClassDevs(ref Guid ClassGuid, string? Enumerator, HWND hwndParent, DIGCF Flags) => InvalidSet();

    /// <summary>Always fails; returns an invalid (null) handle.</summary>
    public static SafeHDEVINFO SetupDiGetClassDevs(Guid ClassGuid, string? Enumerator, HWND hwndParent, DIGCF Flags) => InvalidSet();

    public static bool SetupDiDestroyDeviceInfoList(HDEVINFO DeviceInfoSet) => Fail();

    public static bool SetupDiEnumDeviceInfo(HDEVINFO DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData) => Fail();

    public static bool SetupDiEnumDeviceInterfaces(HDEVINFO DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData) => Fail();

    public static bool SetupDiGetDeviceProperty(HDEVINFO DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, ref readonly DEVPROPKEY PropertyKey, out object? Value)
    {
        Value = null;
        return Fail();
    }

    public static bool SetupDiGetDeviceRegistryProperty(HDEVINFO DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, SPDRP Property, out REG_VALUE_TYPE PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize)
        => SetupDiGetDeviceRegistryProperty(DeviceInfoSet, DeviceInfoData, Property, out PropertyRegDataType, PropertyBuffer, PropertyBufferSize, out RequiredSize);

    public static bool SetupDiGetDeviceRegistryProperty(HDEVINFO DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, SPDRP Property, out REG_VALUE_TYPE PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize)
    {
        PropertyRegDataType = REG_VALUE_TYPE.REG_NONE;
        RequiredSize = 0;
        return Fail();
    }

    /// <summary>Form taking ref arguments (device path and device info updated in place).</summary>
    public static bool SetupDiGetDeviceInterfaceDetail(HDEVINFO DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, ref string? DevicePath, ref SP_DEVINFO_DATA DeviceInfoData) => Fail();

    /// <summary>Form taking out arguments.</summary>
    public static bool SetupDiGetDeviceInterfaceDetail(SafeHDEVINFO DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, out string DevicePath, out SP_DEVINFO_DATA DeviceInfoData)
    {
        DevicePath = string.Empty;
        DeviceInfoData = default;
        return Fail();
    }
}
