/*
 * Builds an XML command describing a job's spool file, queue, driver, language and saving
 * percentage, and hands it with a timeout to the native eco toner library, logging the outcome.
 * The call is skipped when the job's settings or the printer disable eco toner, and when not
 * running on Windows. The result code is only logged, so the caller never learns whether toner was
 * saved.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Native.Conversor;

/// <summary>
/// Applies toner saving to the spool file of a job through the native eco toner library.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class EcoToner : IEcoToner
{
    private const string EcoTonerLibName = "ncEcoToner.dll";
    /// <summary>
    /// Sent as the Version of every command.
    /// </summary>
    private const string CommandVersion = "1";

    /// <summary>
    /// Built once and shared, since constructing an XmlSerializer generates serialization code for
    /// the type.
    /// </summary>
    private static readonly XmlSerializer serializer = new(typeof(EcoTonerXmlCommand));

    /// <summary>
    /// Takes the command as an &lt;EcoToner&gt; XML document and processes the spool file it names.
    /// </summary>
    [DllImport(EcoTonerLibName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ProcessEcoToner")]
    private static extern EcoTonerErrorCode NativeProcessEcoToner(string xmlCommand, int timeoutMilliseconds);

    public void ProcessEconomy(PrintJob printJob, CancellationToken cancellationToken)
    {
        // Either flag alone turns it off: the job's settings or the printer's own setting.
        if (printJob.Settings.DisableEcoToner || printJob.PrinterInfo.DisableEcoToner)
        {
            JobContext.Logger.Debug("Eco toner is disabled for printer {0}", printJob.PrinterInfo.PrinterName);
            return;
        }

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            JobContext.Logger.Warning("Eco toner is only supported on Windows");
            return;
        }

        // Checked only before the native call; the token is not passed to the library, so once the
        // call starts only the timeout given to it applies.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var command = new EcoTonerXmlCommand
            {
                Version = CommandVersion,
                SplFilePath = printJob.GetSPLFileName(),
                QueueName = printJob.PrinterInfo.PrinterName,
                QueueDriverName = printJob.PrinterInfo.Driver,
                LanguageType = (int)printJob.Language,
                Economy = printJob.Policies.SavingPercentage
            };

            string xmlCommand = Serialize(command);
            JobContext.Logger.Debug("Eco toner command: {0}", xmlCommand);

            // TotalMilliseconds is a double, so it is clamped into int range: a negative timeout
            // becomes 0 and one beyond int.MaxValue (about 24.8 days) is capped, while 30 seconds
            // gives 30000.
            int timeout = (int)Math.Clamp(printJob.Settings.EcotonerTimeout.TotalMilliseconds, 0, int.MaxValue);
            EcoTonerErrorCode result = NativeProcessEcoToner(xmlCommand, timeout);

            switch (result)
            {
                case EcoTonerErrorCode.ECO_TONER_SUCCESS:
                    JobContext.Logger.Information("Eco toner applied to job {0} with {1}% economy", printJob.JobId, printJob.Policies.SavingPercentage);
                    break;
                // These two codes mean the job was left as it was for a known reason, so they are
                // logged as warnings rather than errors.
                case EcoTonerErrorCode.ECO_TONER_DISABLED:
                case EcoTonerErrorCode.ECO_TONER_INCOMPATIBLE_SPOOL_LANGUAGE:
                    JobContext.Logger.Warning("Eco toner was not applied to job {0}: {1}", printJob.JobId, result);
                    break;
                default:
                    JobContext.Logger.Error("Eco toner failed for job {0}: {1}", printJob.JobId, result);
                    break;
            }
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            // Only a missing library or entry point is caught; serialization errors and the
            // cancellation raised above propagate to the caller.
            JobContext.Logger.Error(e, "Eco toner library {0} could not be loaded", EcoTonerLibName);
        }
    }

    private static string Serialize(EcoTonerXmlCommand command)
    {
        var namespaces = new XmlSerializerNamespaces();
        // Mapping the empty prefix to the empty namespace stops the serializer from adding
        // xmlns:xsi and xmlns:xsd to the root; with the declaration also omitted, the string
        // starts directly with the command element.
        namespaces.Add(string.Empty, string.Empty);

        var settings = new XmlWriterSettings { OmitXmlDeclaration = true };

        var builder = new StringBuilder();
        // The writer must be disposed before the builder is read, since disposing flushes the last
        // buffered output into it.
        using (var writer = XmlWriter.Create(builder, settings))
        {
            serializer.Serialize(writer, command, namespaces);
        }

        return builder.ToString();
    }
}
