using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Parsers;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Infra.Native.Parsers;

/// <summary>
/// Runs the native parser (ncParser) over a spool file.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class Parser : IParser
{
    private const int ParserDtoVersion = 1;
    private const int IvSize = 16;

    private static readonly DataContractJsonSerializer serializer = new(typeof(ParserDto));

    public ParserResult Execute(ModuleCaller moduleCaller, ParserCommand parserCommand, CancellationToken cToken)
    {
        cToken.ThrowIfCancellationRequested();

        byte[] tags = BuildTags(parserCommand);
        // The command is sent in clear, so the IV buffer goes zeroed.
        byte[] iv = new byte[IvSize];

        // The native side polls this flag and stops when it becomes non-zero.
        IntPtr cancelFlag = Marshal.AllocHGlobal(sizeof(int));
        try
        {
            Marshal.WriteInt32(cancelFlag, 0);
            ParserState state;
            SafeParserResultNative? resultHandle = null;
            try
            {
                using (cToken.Register(() => Marshal.WriteInt32(cancelFlag, 1)))
                {
                    state = ParserNative.ExecuteParser(cancelFlag, tags, tags.Length, iv, moduleCaller, out resultHandle);
                }

                cToken.ThrowIfCancellationRequested();

                if (state != ParserState.STATE_OK)
                {
                    throw new ParserException(state, $"Parser failed for file {parserCommand.SplFilePath}: {state}");
                }

                if (resultHandle == null || resultHandle.IsInvalid)
                {
                    throw new ParserException(state, $"Parser returned no result for file {parserCommand.SplFilePath}");
                }

                return ToParserResult(resultHandle.Read());
            }
            finally
            {
                resultHandle?.Dispose();
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            JobContext.Logger.Error(e, "Native parser library could not be loaded");
            throw new ParserException(ParserState.STATE_ERROR_UNKNOWN, "Native parser library could not be loaded", e);
        }
        finally
        {
            Marshal.FreeHGlobal(cancelFlag);
        }
    }

    private static byte[] BuildTags(ParserCommand cmd)
    {
        var dto = new ParserDto
        {
            Version = ParserDtoVersion,
            File = cmd.SplFilePath,
            PrinterName = cmd.PrinterName,
            Driver = cmd.DriverName,
            DocumentName = cmd.DocumentName,
            User = cmd.UserName,
            DisableDuplexAdjust = cmd.DisableDuplexAdjust,
            EliminateLastBlankPage = cmd.EliminateLastBlankPage,
            EnableLargePaper = cmd.EnableLargePaper,
            PrinterGrayscaleAsColor = cmd.PrinterGrayscaleAsColor,
            GrayscaleAsColor = cmd.GrayscaleAsColor,
            VeryDocScriptParser = cmd.VeryDocScriptParser,
            EnablePostScriptInterpreter = cmd.EnablePostScriptInterpreter,
            EnablePostScriptMultiThreading = cmd.EnablePostScriptMultiThreading,
            PclVeryDocScriptParser = cmd.PclVeryDocScriptParser,
            ForceColor = cmd.ForceColor,
            SeparatorFile = cmd.SeparatorFile,
            MaxTimeAnalyzeFile = cmd.MaxTimeAnalyzeFile
        };

        using var stream = new MemoryStream();
        serializer.WriteObject(stream, dto);
        // NUL-terminated, so the native side can also read it as a C string.
        stream.WriteByte(0);
        return stream.ToArray();
    }

    private static ParserResult ToParserResult(ParserResultNative native)
    {
        return new ParserResult
        {
            Domain = ReadString(native.DomainName),
            User = ReadString(native.UserName),
            DocumentName = ReadString(native.DocumentName),
            PrinterName = ReadString(native.PrinterName),
            PrinterDriver = ReadString(native.PrinterDriver),
            PaperKind = native.PaperKind,
            PagesMono = native.PagesMono,
            PagesColor = native.PagesColor,
            IsDuplex = native.IsDuplex,
            LastPageColor = native.LastPageColor,
            Quality = native.Quality,
            Language = native.LanguageType,
            Copies = native.Copies,
            Multiup = native.Multiup
        };
    }

    private static string ReadString(IntPtr ptr)
    {
        return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(ptr) ?? string.Empty;
    }
}
