/*
 * Wraps four entry points of the native inventory library. Each public method passes Call a lambda
 * that forwards the caller's buffer to one native function. Call runs ReadBuffer and turns a
 * library or entry point that cannot be loaded into a logged error and an empty string. ReadBuffer
 * sizes the buffer, retries once when the native side asks for more room, and decodes the bytes up
 * to the first zero as trimmed UTF-8. GetPrivateInformation then parses that text as JSON into
 * UsbPrinterData.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.Native.Inventory;

/// <summary>
/// Reads identification, counters and supplies of a USB printer through the native inventory
/// library. Strings come back as UTF-8 in a buffer the caller allocates.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class InventoryUsb : IInventoryUsb
{
    internal const string InventoryLibName = "ncInventoryUsb.dll";
    /// <summary>
    /// Size of the first attempt; a longer answer costs a second native call with an exact-size
    /// buffer.
    /// </summary>
    private const int InitialBufferSize = 4096;

    /// <summary>
    /// Property names match regardless of case, so the library's JSON keys need not share the C#
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Each call writes into <c>buffer</c> and returns the number of bytes the answer needs, or a
    /// value of zero or less on failure.
    /// </summary>
    [DllImport(InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetPrivateInformation")]
    private static extern int NativeGetPrivateInformation(string manufacturerName, string modelName, string devicePath, byte[] buffer, int bufferSize);

    [DllImport(InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetManufacturer")]
    private static extern int NativeGetManufacturer(string devicePath, byte[] buffer, int bufferSize);

    [DllImport(InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModel")]
    private static extern int NativeGetModel(string devicePath, byte[] buffer, int bufferSize);

    [DllImport(InventoryLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetQueueName")]
    private static extern int NativeGetQueueName(string devicePath, byte[] buffer, int bufferSize);

    public UsbPrinterData GetPrivateInformation(string manufacturerName, string modelName, string devicePath)
    {
        string json = Call((buffer, size) => NativeGetPrivateInformation(manufacturerName, modelName, devicePath, buffer, size), nameof(GetPrivateInformation));
        // An empty or whitespace answer, including the empty string from a load failure, gives
        // null despite the non-nullable return type, so callers must check it.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null!;
        }

        return JsonSerializer.Deserialize<UsbPrinterData>(json, jsonOptions)!;
    }

    public string GetManufacturer(string devicePath)
    {
        return Call((buffer, size) => NativeGetManufacturer(devicePath, buffer, size), nameof(GetManufacturer));
    }

    public string GetModel(string devicePath)
    {
        return Call((buffer, size) => NativeGetModel(devicePath, buffer, size), nameof(GetModel));
    }

    public string GetQueueName(string devicePath)
    {
        return Call((buffer, size) => NativeGetQueueName(devicePath, buffer, size), nameof(GetQueueName));
    }

    /// <summary>
    /// Internal so PjlRequest can share it. The native call gets the buffer and its length and
    /// returns the bytes its answer needs.
    /// </summary>
    internal static string ReadBuffer(Func<byte[], int, int> nativeCall)
    {
        byte[] buffer = new byte[InitialBufferSize];
        int length = nativeCall(buffer, buffer.Length);
        // For example, a 6000-byte answer to a 4096-byte buffer makes a new 6000-byte buffer and
        // repeats the call once.
        if (length > buffer.Length)
        {
            buffer = new byte[length];
            length = nativeCall(buffer, buffer.Length);
        }

        // Zero or negative means failure and yields an empty string.
        if (length <= 0)
        {
            return string.Empty;
        }

        // The second call may still report more than the buffer holds, so the length is clamped to
        // what was actually written.
        length = Math.Min(length, buffer.Length);
        // Stops at the first NUL byte if the library terminates the string inside the counted
        // length; with no NUL the whole length is decoded.
        int end = Array.IndexOf(buffer, (byte)0, 0, length);
        return Encoding.UTF8.GetString(buffer, 0, end < 0 ? length : end).Trim();
    }

    /// <summary>
    /// Only the two load errors are caught; any other exception from the native call reaches the
    /// caller.
    /// </summary>
    private static string Call(Func<byte[], int, int> nativeCall, string operation)
    {
        try
        {
            return ReadBuffer(nativeCall);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            Log.Error(e, "USB - Inventory library {0} could not be loaded ({1})", InventoryLibName, operation);
        }

        return string.Empty;
    }
}
