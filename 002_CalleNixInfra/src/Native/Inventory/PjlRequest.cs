/*
 * Runs two PJL INFO queries, page count and configuration, on a USB device through the same native
 * library as InventoryUsb. Both reuse InventoryUsb.ReadBuffer, so answers follow the same
 * buffer-size and UTF-8 rules. Call returns an empty string without touching the library when the
 * device path is null or empty. It also turns a missing library or entry point into a logged error
 * and an empty string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Serilog;

namespace CalleNix.Infra.Native.Inventory;

/// <summary>
/// Sends PJL INFO queries to a USB printer through the native inventory library.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class PjlRequest : IPjlRequest
{
    [DllImport(InventoryUsb.InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PjlInfoPageCount")]
    private static extern int NativeInfoPageCount(string devicePath, byte[] buffer, int bufferSize);

    [DllImport(InventoryUsb.InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PjlInfoConfig")]
    private static extern int NativeInfoConfig(string devicePath, byte[] buffer, int bufferSize);

    public string InfoPageCount(string devicePath)
    {
        return Call(devicePath, (buffer, size) => NativeInfoPageCount(devicePath, buffer, size), "@PJL INFO PAGECOUNT");
    }

    public string InfoConfig(string devicePath)
    {
        return Call(devicePath, (buffer, size) => NativeInfoConfig(devicePath, buffer, size), "@PJL INFO CONFIG");
    }

    /// <summary>
    /// The command text is never passed to the native call; it only labels the error log entry.
    /// </summary>
    private static string Call(string devicePath, Func<byte[], int, int> nativeCall, string command)
    {
        if (string.IsNullOrEmpty(devicePath))
        {
            return string.Empty;
        }

        try
        {
            return InventoryUsb.ReadBuffer(nativeCall);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            Log.Error(e, "USB - Inventory library {0} could not be loaded ({1})", InventoryUsb.InventoryLibName, command);
        }

        return string.Empty;
    }
}
