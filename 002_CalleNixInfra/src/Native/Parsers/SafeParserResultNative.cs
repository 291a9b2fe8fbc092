using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CalleNix.Infra.Native.Parsers;

/// <summary>
/// Owns the result struct allocated by the native parser; it is released with
/// <see cref="ParserNative.FreeParserResult"/> when the handle is disposed.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
internal sealed class SafeParserResultNative : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeParserResultNative() : base(true)
    {
    }

    /// <summary>
    /// Copies the native struct. Its string pointers stay valid only while this handle is open.
    /// </summary>
    internal ParserResultNative Read()
    {
        return Marshal.PtrToStructure<ParserResultNative>(handle);
    }

    protected override bool ReleaseHandle()
    {
        return ParserNative.FreeParserResult(handle);
    }
}
