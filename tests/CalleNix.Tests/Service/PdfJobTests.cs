/*
 * Runs real held CUPS jobs through CupsJobService inside the running service and checks what the
 * PDF features produce: pages billed by colour, local secure print keeping an encrypted copy until
 * a release or delete arrives over HTTP, security tags on each page, and forced grey conversion.
 * ProcessHeldJob submits a PDF with lp, builds the PrintJob from JSON and runs it on a job
 * context. Results are read from the debit and document JSON files under the received folder, from
 * the test printer's output file and through pdftotext. Tests that change settings turn them back
 * in finally and wait until the service reads each change.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CalleNix.Application.BackgroundServices;
using CalleNix.Application.JobProcess.Cups;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Cups;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PdfSharp.Drawing;
using Xunit;
using static CalleNix.Tests.Service.CupsPrintJobTests;
using static CalleNix.Tests.Service.Waiting;

namespace CalleNix.Tests.Service;

/// <summary>
/// The PDF features, beginning behind the licence check: a real CUPS job on colorq (the colour printer of
/// the test printer's address, with a PPD; held, so that CUPS does not hand it to the backend yet) is built
/// as the CUPS backend posts it, and runs through CupsJobService as CupsJobController joins it, with
/// job.PdfDocument loaded from the job's spool file where CupsJobPreProcess.LoadJobFile would have loaded
/// it with a licence. A job the agent prints as a converted copy ends unprinted, as the backend ends it.
/// </summary>
[Collection(nameof(RunningService))]
public class PdfJobTests(RunningService service)
{
    private const string Queue = "colorq";
    /// <summary>
    /// Folder of JSON debit and document records that DebitOf and DocumentOf search.
    /// </summary>
    private static readonly string Received = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser", "received");
    /// <summary>
    /// Client for the local releaser's release and delete endpoints, with certificate checks off.
    /// </summary>
    private static readonly HttpClient Releaser = new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
        { BaseAddress = new Uri("https://127.0.0.1:56570/") };

    /// <summary>
    /// Runs the registered pre-process first, so the document is loaded from CupsPdfPath only after
    /// it has done its work.
    /// </summary>
    private sealed class PdfLoadedPreProcess(ICupsJobPreProcess preProcess) : ICupsJobPreProcess
    {
        public void PreProcess(PrintJob printJob)
        {
            preProcess.PreProcess(printJob);
            printJob.PdfDocument = new Aspose.Pdf.Document(printJob.CupsPdfPath);
        }
    }

    /// <summary>A 3-page PDF: a red page, then two pages in black.</summary>
    private static string MakeColorPdf()
    {
        var path = Path.Combine(Path.GetTempPath(), $"pdf-{Guid.NewGuid():N}.pdf");
        using var pdf = new PdfSharp.Pdf.PdfDocument();
        foreach (var color in new[] { XColors.Red, XColors.Black, XColors.Black })
        {
            using var gfx = XGraphics.FromPdfPage(pdf.AddPage());
            // Each page gets one filled 200-point square, so its colour alone decides the page:
            // one colour page, two mono.
            gfx.DrawRectangle(new XSolidBrush(color), 72, 72, 200, 200);
        }
        pdf.Save(path);
        return path;
    }

    /// <summary>Processes a held CUPS job of the user as the backend would post it.</summary>
    internal async Task<PrintJob> ProcessHeldJob(string user, string pdf, string queue = Queue)
    {
        // -H hold keeps the job queued in CUPS and -U submits it as the given user; lp answers
        // with a request id such as "colorq-12".
        var answer = Run("lp", $"-H hold -U {user} -d {queue} {pdf}");
        // The number after "<queue>-" is the CUPS job id; it also names the spool file, padded to
        // five digits, so job 12 gives d00012-001.
        var jobId = int.Parse(Regex.Match(answer, $@"{queue}-(\d+)").Groups[1].Value);
        var job = JsonSerializer.Deserialize<PrintJob>(new JsonObject
        {
            ["JobId"] = jobId.ToString(), ["UserName"] = user, ["PrinterName"] = queue, ["JobTitle"] = Path.GetFileName(pdf),
            ["Copies"] = 1, ["AdditionalOptions"] = "job-originating-host-name=localhost", ["OriginatingHost"] = "localhost",
            ["CupsPdfPath"] = $"/var/spool/cups/d{jobId:D5}-001",
            ["UserInfo"] = new JsonObject { ["Name"] = user }, ["PrinterInfo"] = new JsonObject { ["PrinterName"] = queue }
        })!;
        // A fresh scope lets scoped services resolve; it is disposed when the method returns.
        using var scope = service.Host.Services.CreateScope();
        var services = scope.ServiceProvider;
        // Built by hand so the PdfLoadedPreProcess wrapper takes the place of the registered
        // pre-process; the other four collaborators come from the container.
        var cupsJobService = new CupsJobService(new PdfLoadedPreProcess(services.GetRequiredService<ICupsJobPreProcess>()),
            services.GetRequiredService<ICupsJobPostProcess>(), services.GetRequiredService<IJobProcessor>(),
            services.GetRequiredService<IRecentlyProcessedJobs>(), services.GetRequiredService<IIgnoredJobValidator>());
        await services.GetRequiredService<IJobContextManager>()
            .RunOnJobContext(job, () => cupsJobService.ProcessJob(job, CancellationToken.None), CancellationToken.None);
        return job;
    }

    /// <summary>
    /// Finds the one debit of the job whose Reason starts with the given text, such as "print" or
    /// "release"; SingleOrDefault throws if two match.
    /// </summary>
    private static JsonObject? DebitOf(int jobId, string reason) => Directory.GetFiles(Path.Combine(Received, "debits"))
        .Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject())
        .SingleOrDefault(d => d["Job"]!["jobId"]!.GetValue<int>() == jobId && d["Reason"]!.GetValue<string>().StartsWith(reason));

    /// <summary>The Releaser stand-in's record of the held document with that title.</summary>
    private static JsonObject? DocumentOf(string title) => !Directory.Exists(Path.Combine(Received, "documents")) ? null
        : Directory.GetFiles(Path.Combine(Received, "documents")).Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject())
            .SingleOrDefault(d => d["Input"]!["Title"]!.GetValue<string>() == title);

    /// <summary>What the test printer got since it held that many bytes, from the PDF's header on (none before its first job).</summary>
    private static byte[] PrintedSince(long before)
    {
        // The range drops the bytes the output already held before the job, with the long offset
        // cast to int; a missing file gives an empty array.
        var bytes = File.Exists(PrinterOutput) ? File.ReadAllBytes(PrinterOutput)[(int)before..] : [];
        var start = bytes.AsSpan().IndexOf("%PDF"u8);
        // No header yet means nothing printed, so callers polling for Length > 0 keep waiting.
        return start < 0 ? [] : bytes[start..];
    }

    private static string TextOf(byte[] pdf)
    {
        var path = Path.Combine(Path.GetTempPath(), $"printed-{Guid.NewGuid():N}.pdf");
        File.WriteAllBytes(path, pdf);
        // With "-" as output, pdftotext writes the text to standard output, which is the result.
        return Run("pdftotext", $"{path} -");
    }

    /// <summary>Sets an agent setting through the admin API and waits until the service reads it.</summary>
    private async Task SetAgentSetting(string key, bool value)
    {
        using var admin = await AdminClient();
        var response = value
            ? await admin.PostAsJsonAsync("agent-settings", new { Key = key, Value = "true" })
            : await admin.DeleteAsync($"agent-settings?key={key}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var settings = service.Host.Services.GetRequiredService<IOptionsMonitor<AgentSettings>>();
        // Reads the property named by key through reflection on the current AgentSettings, so key
        // must name a bool property.
        Assert.True(await Eventually(() => (bool)typeof(AgentSettings).GetProperty(key)!.GetValue(settings.CurrentValue)! == value, 10));
    }

    /// <summary>
    /// Local secure print on for the queue and in the tool settings, through the admin API, once the service
    /// holds the queue with the address of its routed device (a job is held only on a network printer).
    /// </summary>
    private async Task EnableSecurePrint(bool enable)
    {
        using var admin = await AdminClient();
        JsonNode? queue = null;
        var printers = service.Host.Services.GetRequiredService<IPrintersCache>();
        // Polls until the API lists the queue and the printers cache holds it with a network port;
        // the lambda assigns queue, so its last value is used below.
        Assert.True(await Eventually(() => (queue = admin.GetFromJsonAsync<JsonArray>("print-queues").Result!
            .FirstOrDefault(q => q!["name"]!.GetValue<string>() == Queue)) != null
            && printers.GetCacheByName(Queue, out var printer) && printer!.HasNetworkPort, 30));
        // Secure print is enabled on the queue even when enable is false; only the tool-wide
        // setting follows the argument.
        await admin.PatchAsJsonAsync("print-queues/enable-secure-print", new { PrinterId = queue["id"]!.GetValue<string>(), Value = true });
        var toolSettings = (await admin.GetFromJsonAsync<JsonObject>("tool-settings"))!;
        toolSettings["enableSecurePrint"] = enable;
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("tool-settings", toolSettings)).StatusCode);
        var settings = service.Host.Services.GetRequiredService<IOptionsMonitor<ToolSettings>>();
        Assert.True(await Eventually(() => settings.CurrentValue.EnableSecurePrint == enable, 10));
    }

    private async Task<(PrintJob Job, int DocumentId)> HoldJob(string pdf)
    {
        var job = await ProcessHeldJob("dave", pdf);
        var document = DocumentOf(job.JobTitle);
        // A Held status shows the job was kept for release rather than printed.
        Assert.Equal("Held", document?["Status"]!.GetValue<string>());
        return (job, document!["DocumentId"]!.GetValue<int>());
    }

    /// <summary>
    /// Retained print data is stored as &lt;LocalRetentionId&gt;.job, beside the .billing file the
    /// expiry test edits.
    /// </summary>
    private static string RetainedFile(PrintJob job) =>
        Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{job.SecurePrint.LocalRetentionId}.job");

    [Fact]
    public async Task PagesAreCountedByTheirColours()
    {
        await RouteQueueThroughAgent(Queue);
        var job = await ProcessHeldJob("dave", MakeColorPdf());
        // Only the debit is wanted, so the job is cancelled in CUPS rather than left held.
        Run("cancel", job.JobId);

        var debit = DebitOf(int.Parse(job.JobId), "print")!["Job"]!;
        Assert.Equal(1, debit["colorPages"]!.GetValue<int>());
        Assert.Equal(2, debit["monoPages"]!.GetValue<int>());
    }

    [Fact]
    public async Task HeldJobIsKeptEncryptedUntilItIsReleasedAtThePrinter()
    {
        await RouteQueueThroughAgent(Queue);
        await EnableSecurePrint(true);
        try
        {
            var (job, documentId) = await HoldJob(MakeColorPdf());
            // The trailing space makes the match exact, so job 1 does not match job 12; the held
            // job must have left the CUPS queue.
            Assert.DoesNotContain($"{Queue}-{job.JobId} ", Run("lpstat", $"-o {Queue}"));
            Assert.True(File.Exists(RetainedFile(job)));
            // No PDF header anywhere in the retained file, since the kept copy must be encrypted.
            Assert.Equal(-1, File.ReadAllBytes(RetainedFile(job)).AsSpan().IndexOf("%PDF"u8));

            var before = OutputSize();
            Assert.Equal(HttpStatusCode.OK, (await Releaser.PostAsync($"stand-in/release/{documentId}", null)).StatusCode);
            Assert.True(await Eventually(() => PrintedSince(before).Length > 0));
            Assert.False(File.Exists(RetainedFile(job)));
            // The release debit is keyed by LocalRetentionId, not by the CUPS job id.
            var released = DebitOf(int.Parse(job.SecurePrint.LocalRetentionId), "release")!["Job"]!;
            Assert.Equal(1, released["colorPages"]!.GetValue<int>());
            Assert.Equal(2, released["monoPages"]!.GetValue<int>());

            // A release of a job the agent does not hold is refused.
            var unknown = await Releaser.PostAsJsonAsync($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}/JalvaTec/torrelioPrint/Agent/SecurePrint/ReleaseJob",
                new ReleaseJobApiInput { JobId = -1, PrinterIPAddress = "127.0.0.1" });
            Assert.Equal(ReleaserRequestResult.Fail, JsonSerializer.Deserialize<ReleaserApiResponse>(await unknown.Content.ReadAsStringAsync())!.Result);
        }
        finally
        {
            await EnableSecurePrint(false);
        }
    }

    [Fact]
    public async Task HeldJobDeletedAtThePrinterOrPastItsRetentionIsRemovedUnprinted()
    {
        await RouteQueueThroughAgent(Queue);
        await EnableSecurePrint(true);
        try
        {
            var before = OutputSize();
            var (deleted, documentId) = await HoldJob(MakeColorPdf());
            Assert.Equal(HttpStatusCode.OK, (await Releaser.PostAsync($"stand-in/delete/{documentId}", null)).StatusCode);
            Assert.False(File.Exists(RetainedFile(deleted)));

            // A held job whose retention time has passed: LocalSecurePrintExpirationService removes it on its next pass.
            var (expired, _) = await HoldJob(MakeColorPdf());
            var billing = service.Host.Services.GetRequiredService<IBillingLister>().ReadBillingFromFile(
                Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{expired.SecurePrint.LocalRetentionId}.billing"))!;
            // Moves the creation time two days back and writes the billing again, so the
            // expiration pass sees the job as past its retention.
            billing.TimeAtCreation = DateTime.Now.AddDays(-2);
            service.Host.Services.GetRequiredService<IBillingWriter>().WriteBilling(billing);
            // A separate instance is started so a pass runs within the test, and stopped once the
            // file is gone.
            var expiration = ActivatorUtilities.CreateInstance<LocalSecurePrintExpirationService>(service.Host.Services);
            await expiration.StartAsync(CancellationToken.None);
            Assert.True(await Eventually(() => !File.Exists(RetainedFile(expired)), 20));
            await expiration.StopAsync(CancellationToken.None);
            Assert.Equal("DeletedByAgent", DocumentOf(expired.JobTitle)!["Status"]!.GetValue<string>());
            // The printer output is the same size as before both jobs, so neither the deleted nor
            // the expired job was printed.
            Assert.Equal(before, OutputSize());
        }
        finally
        {
            await EnableSecurePrint(false);
        }
    }

    [Fact]
    public async Task SecurityTagPutsTheUsersLogonOnEveryPage()
    {
        await RouteQueueThroughAgent(Queue);
        await SetAgentSetting("ForceSecurity", true);
        try
        {
            var before = OutputSize();
            var job = await ProcessHeldJob("dave", MakeColorPdf());
            Run("cancel", job.JobId);
            // Three matches, one for each page of MakeColorPdf.
            Assert.True(await Eventually(() => Regex.Matches(TextOf(PrintedSince(before)), "Printed by dave").Count == 3));
        }
        finally
        {
            await SetAgentSetting("ForceSecurity", false);
        }

        // A tag on the left border runs along the side edge: its words are taller than wide.
        var side = new PrintJob { UserInfo = { Name = "dave" }, PdfDocument = new Aspose.Pdf.Document(MakeColorPdf()),
            StampLogon = new() { Border = SecPosition.Left, StampLogonText = "Printed by [LOGON]", FontSize = 10 } };
        Assert.True(service.Host.Services.GetRequiredService<ISecurityTag>().ApplySecurityTag(side));
        var stamped = Path.Combine(Path.GetTempPath(), $"stamped-{Guid.NewGuid():N}.pdf");
        side.PdfDocument.Save(stamped);
        // pdftotext -bbox on page 1 only gives one box per word; the regex takes the box of the
        // word "dave".
        var box = Regex.Match(Run("pdftotext", $"-bbox -f 1 -l 1 {stamped} -"),
            @"xMin=""([\d.]+)"" yMin=""([\d.]+)"" xMax=""([\d.]+)"" yMax=""([\d.]+)"">dave<").Groups;
        // Groups 1 to 4 are xMin, yMin, xMax and yMax, so this compares height yMax - yMin with
        // width xMax - xMin; a box 10 wide and 30 high passes.
        Assert.True(double.Parse(box[4].Value) - double.Parse(box[2].Value) > double.Parse(box[3].Value) - double.Parse(box[1].Value));
    }

    [Fact]
    public async Task ForcedMonoConversionPrintsTheColourPageInGray()
    {
        await RouteQueueThroughAgent(Queue);
        await SetAgentSetting("ForceMonoConversion", true);
        try
        {
            var before = OutputSize();
            var job = await ProcessHeldJob("dave", MakeColorPdf());
            Run("cancel", job.JobId);
            Assert.True(await Eventually(() => PrintedSince(before).Length > 0));
            var printed = Path.Combine(Path.GetTempPath(), $"printed-{Guid.NewGuid():N}.pdf");
            File.WriteAllBytes(printed, PrintedSince(before));
            using var document = new Aspose.Pdf.Document(printed);
            Assert.Equal(3, document.Pages.Count);
            // No page may still be RGB after conversion, and the page count shows no page was
            // lost.
            Assert.DoesNotContain(document.Pages, page => page.ColorType == Aspose.Pdf.ColorType.Rgb);
        }
        finally
        {
            await SetAgentSetting("ForceMonoConversion", false);
        }
    }
}
