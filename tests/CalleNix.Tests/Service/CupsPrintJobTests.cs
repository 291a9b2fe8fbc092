/*
 * Drives real print jobs end to end on this machine. Jobs are sent with lp to queue testq and
 * watched through lpstat and through the growth of the test printer's output file. Their billing,
 * debits, reversals and print logs are checked in the files left behind by the agent and the Host
 * server. Helpers reach the agent in two ways: over its Unix HTTP socket, as the CUPS backend
 * does, and over the HTTPS admin API with a JWT. Most tests first call RouteQueueThroughAgent,
 * because the queue must point at the agent's backend before a job can pass through it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.Options;
using Xunit;
using static CalleNix.Tests.Service.Waiting;

namespace CalleNix.Tests.Service;

/// <summary>
/// A print job as a user sends it: lp to the CUPS queue testq, whose device (socket://127.0.0.1:9100,
/// the test printer of .ci/run) is routed through the agent's torrelio:// backend.
/// </summary>
[Collection(nameof(RunningService))]
public class CupsPrintJobTests(RunningService service)
{
    private const string Queue = "testq";
    internal const string PrinterOutput = "/var/spool/test-printer/testq.out";

    /// <summary>
    /// Every request, whatever its host, goes over the agent's Unix domain socket; localhost in
    /// BaseAddress only shapes the request URI. The NetworkStream owns the socket, so disposing the
    /// connection closes it.
    /// </summary>
    private static readonly HttpClient Cups = new(new SocketsHttpHandler
    {
        ConnectCallback = async (_, cToken) =>
        {
            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            await socket.ConnectAsync(new UnixDomainSocketEndPoint(ServiceDefaults.UnixHttpSocketPath), cToken);
            return new NetworkStream(socket, true);
        }
    }) { BaseAddress = new Uri("http://localhost/api/v1/") };

    /// <summary>
    /// Runs a program to completion and returns its stdout followed by its stderr. The exit code is
    /// ignored, so callers judge success from the text.
    /// </summary>
    internal static string Run(string program, string args)
    {
        using var process = Process.Start(new ProcessStartInfo(program, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>
    /// The agent rewrites printers.conf when it starts; with no systemd to restart CUPS, cupsd is
    /// told to reload it, then the agent re-reads the queues.
    /// </summary>
    internal static async Task RouteQueueThroughAgent(string queue = Queue)
    {
        // Up to 20 rounds of about 3 s each: post CupsChange, then SIGHUP cupsd so it reloads
        // printers.conf, stopping as soon as lpstat -v shows the agent's backend URI for the
        // queue.
        for (var i = 0; i < 20 && !Run("lpstat", $"-v {queue}").Contains("torrelio://"); i++)
        {
            await Cups.PostAsync("CupsChange", null);
            await Task.Delay(1000);
            Run("sh", "-c \"kill -HUP $(pgrep -x cupsd)\"");
            await Task.Delay(2000);
        }
        Assert.Contains("torrelio://", Run("lpstat", $"-v {queue}"));
        // Sent once more after the loop, even when the first check already passed, so every call
        // ends with at least one CupsChange.
        await Cups.PostAsync("CupsChange", null);
    }

    internal static string MakePdf()
    {
        // A new name on every call, so repeated jobs never share a file.
        var path = Path.Combine(Path.GetTempPath(), $"job-{Guid.NewGuid():N}.pdf");
        var content = "BT /F1 24 Tf 72 720 Td (Hello agent) Tj ET";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        // Builds a one-page PDF by hand. Each object's offset is recorded before the object is
        // appended, and the xref table lists these offsets. The first object starts at offset 9,
        // right after the 9-character header line; character counts equal byte offsets only
        // because all of the text is ASCII.
        var pdf = "%PDF-1.4\n";
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf += $"{i + 1} 0 obj\n{objects[i]}\nendobj\n";
        }
        var xref = pdf.Length;
        // Each xref entry is exactly 20 bytes: a 10-digit offset (D10 pads, for example 9 to
        // 0000000009), a 5-digit generation, n or f, and a space plus newline. Entry 0 heads the
        // free list, hence Size = 5 objects + 1 = 6.
        pdf += $"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => $"{o:D10} 00000 n \n"))
            + $"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n";
        File.WriteAllText(path, pdf);
        return path;
    }

    private static int Print(string user) => Print(user, MakePdf());

    private static int Print(string user, string pdf, string options = "")
    {
        var answer = Run("lp", $"-U {user} -d {Queue} {options} {pdf}");
        // lp replies with the id as queue-N. The digits after the queue name are parsed, and a
        // reply without them makes int.Parse throw, which fails the test.
        return int.Parse(Regex.Match(answer, $@"{Queue}-(\d+)").Groups[1].Value);
    }

    private static string Alerts(int jobId)
    {
        // Lists completed jobs in long form, cuts out this job's line plus its tab-indented detail
        // lines, and returns the first token after Alerts:. A job that has not completed yet gives
        // no match, so callers keep polling.
        var listing = Run("lpstat", $"-W completed -l -o {Queue}");
        var block = Regex.Match(listing, $@"{Queue}-{jobId}\s[^\n]*\n(?:\t[^\n]*\n)*");
        return Regex.Match(block.Value, @"Alerts: (\S+)").Groups[1].Value;
    }

    internal static async Task<HttpClient> AdminClient()
    {
        // Accepts any certificate the admin port presents. The token comes from posting the
        // trimmed, URL-escaped contents of the secret file to token, and the response body is used
        // as the bearer token as it is.
        var admin = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
            { BaseAddress = new Uri($"https://127.0.0.1:{ServiceDefaults.CalleNixAdminPortHttps}/api/v1/admin/") };
        var secret = Uri.EscapeDataString(File.ReadAllText(ServiceDefaults.JwtSecretPath).Trim());
        var token = await (await admin.PostAsync($"token?secret={secret}", null)).Content.ReadAsStringAsync();
        admin.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return admin;
    }

    /// <summary>
    /// Zero while the output file does not exist. Tests compare this size with one taken before
    /// their job, because earlier jobs leave their output in the same file.
    /// </summary>
    internal static long OutputSize() => File.Exists(PrinterOutput) ? new FileInfo(PrinterOutput).Length : 0;

    [Fact]
    public async Task JobIsPrintedThroughTheAgentAndBilled()
    {
        await RouteQueueThroughAgent();
        var before = OutputSize();

        var pdf = MakePdf();
        var jobId = Print("root", pdf);

        Assert.True(await Eventually(() => OutputSize() > before));
        // Length == 1 also fails the test if the job was billed twice.
        Assert.True(await Eventually(() => Directory.GetFiles(ServiceDefaults.BillingFolder, $"{jobId}-*.billing").Length == 1));
        Assert.Equal("processing-to-stop-point", Alerts(jobId));

        // The print log with this job reaches the Host stand-in.
        using var admin = await AdminClient();
        // The admin API's print-log call must answer OK. The upload is then confirmed by a
        // received print-log file that names the PDF, whose file name is unique to this job.
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("print-log")).StatusCode);
        var printLogs = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser", "received", "print-logs");
        Assert.True(await Eventually(() => Directory.Exists(printLogs)
            && Directory.GetFiles(printLogs).Any(f => File.ReadAllText(f).Contains(Path.GetFileName(pdf)))));
    }

    [Fact]
    public async Task JobRefusedByTheHostForQuotaIsCancelledInCups()
    {
        await RouteQueueThroughAgent();
        var before = OutputSize();

        var jobId = Print("carol");

        // The job must end cancelled in CUPS. The output size is compared only after the
        // cancellation shows, so nothing can still be printing.
        Assert.True(await Eventually(() => Alerts(jobId) == "job-canceled-by-user"));
        Assert.Equal(before, OutputSize());
    }

    [Fact]
    public async Task ChargebackPopUpAnsweredInTheUsersSessionDecidesTheJob()
    {
        await RouteQueueThroughAgent();
        // alice's session runs the UICaller; the CalleNixPopup stand-in answers from this file.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"alice-{Guid.NewGuid():N}")).FullName;
        // Mode 0777, so the other user's session can read the answers file and write its log into
        // this folder.
        File.SetUnixFileMode(folder, (UnixFileMode)0b111_111_111);
        var answers = Path.Combine(folder, "answers.json");
        File.WriteAllText(answers, """{"ChargeBack": {"UserAction": "Cancel"}}""");
        var uiCaller = Path.Combine(AppContext.BaseDirectory, "CalleNix.UICaller.dll");
        using var session = Process.Start("su", $"alice -c \"CALLENIXPOPUP_ANSWERS={answers} exec dotnet {uiCaller}\"")!;
        try
        {
            var clients = (CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients)service.Host.Services.GetService(typeof(CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients))!;
            // Printing waits until the agent's pop-up clients list the user on this machine, so
            // the chargeback pop-up has a session to reach.
            Assert.True(await Eventually(() => clients.GetUser("alice", Environment.MachineName) != null));

            var before = OutputSize();
            var cancelled = Print("alice");
            Assert.True(await Eventually(() => Alerts(cancelled) == "job-canceled-by-user"));
            Assert.Equal(before, OutputSize());
            // The session's log shows that the ChargeBack pop-up was answered, so the cancellation
            // came from that answer.
            Assert.Contains("\"ChargeBack\"", File.ReadAllText(Path.Combine(folder, "callenix-popup.log")));

            // The same file is rewritten to accept and charge corporate account 2. The UICaller
            // keeps running, so the next pop-up is answered from the new content.
            File.WriteAllText(answers, """{"ChargeBack": {"UserAction": "Ok", "CorporateAccount": true, "AccountId": 2}}""");
            var printed = Print("alice");
            Assert.True(await Eventually(() => OutputSize() > before));
            // The Host stand-in keeps each debit it makes: this one is charged to account 2.
            var debits = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser", "received", "debits");
            Assert.True(await Eventually(() => Directory.GetFiles(debits).Select(File.ReadAllText)
                .Any(d => d.Contains($"\"jobId\": {printed},") && d.Contains("\"accountId\": 2,"))));
        }
        finally
        {
            // Ends the user's UICaller by name, then waits up to 10 s for su to exit.
            Run("pkill", "-u alice -f CalleNix.UICaller");
            session.WaitForExit(10000);
        }
    }

    [Fact]
    public async Task QuotaDebitedForAJobIsGivenBackWhenTheJobDoesNotPrint()
    {
        await RouteQueueThroughAgent();
        var received = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser", "received");
        var spool = MakePdf();

        // The backend's request for a job of dave, whose cost quota the Host debits.
        async Task<string> Debited(int jobId)
        {
            var job = new JsonObject
            {
                ["JobId"] = jobId.ToString(), ["UserName"] = "dave", ["PrinterName"] = Queue, ["JobTitle"] = "report.pdf",
                ["Copies"] = 1, ["AdditionalOptions"] = "", ["CupsPdfPath"] = spool, ["OriginatingHost"] = "localhost",
                ["UserInfo"] = new JsonObject { ["Name"] = "dave" }, ["PrinterInfo"] = new JsonObject { ["PrinterName"] = Queue }
            };
            // Posts the job as the backend would. The debit file must already exist when the call
            // returns OK, because it is looked up at once without polling.
            Assert.Equal(HttpStatusCode.OK, (await Cups.PostAsJsonAsync("CupsJob", job)).StatusCode);
            var debit = Directory.GetFiles(Path.Combine(received, "debits")).Single(f => File.ReadAllText(f).Contains($"\"jobId\": {jobId},"));
            // The debit file's name without its extension is the debit id that a cancellation file
            // name ends with, as *_{debitId}.json.
            return Path.GetFileNameWithoutExtension(debit);
        }
        bool Reversed(string debitId) =>
            Directory.Exists(Path.Combine(received, "cancellations"))
            && Directory.GetFiles(Path.Combine(received, "cancellations"), $"*_{debitId}.json").Length == 1;

        // Random ids from 100000 to 899999 keep debit files from earlier runs from matching, which
        // Single in Debited would reject. The three jobs use baseId, +1 and +2.
        var baseId = Random.Shared.Next(100000, 900000);

        // The device failed: the backend reports a non-zero exit code.
        var failed = await Debited(baseId);
        await Cups.PostAsync($"EndCupsJob?jobId={baseId}&exitCode=5", null);
        Assert.True(await Eventually(() => Reversed(failed)));

        // CUPS cancelled the job.
        var cancelled = await Debited(baseId + 1);
        await Cups.PostAsJsonAsync("CancelJob", new JsonObject { ["JobId"] = (baseId + 1).ToString(), ["UserName"] = "dave", ["PrinterName"] = Queue });
        Assert.True(await Eventually(() => Reversed(cancelled)));

        // A legacy client asked for the reversal.
        var legacy = await Debited(baseId + 2);
        // The legacy reversal takes a JSON array of the job id and "0". The path starts with a
        // slash, so it replaces the api/v1 base path instead of extending it.
        await Cups.PostAsJsonAsync("/JalvaTec/torrelioPrint/Agent/Job/ReversalJob", new[] { (baseId + 2).ToString(), "0" });
        Assert.True(await Eventually(() => Reversed(legacy)));
    }

    [Fact]
    public async Task LegacyRecordSentForTheNextJobIsTakenUpByThatJob()
    {
        await RouteQueueThroughAgent();
        using var admin = await AdminClient();
        var settings = (IOptionsMonitor<AgentSettings>)service.Host.Services.GetService(typeof(IOptionsMonitor<AgentSettings>))!;
        const string processJob = "/JalvaTec/torrelioPrint/Agent/Job/ProcessJob";
        // The record is matched to the CUPS job by its id: the job is held until its record is in.
        var jobId = Print("root", MakePdf(), "-H hold");
        try
        {
            // Legacy support is switched on through the admin API, and the record is sent only
            // once the service's options monitor reports it on.
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("agent-settings", new { Key = "ServerWithLegacySupport", Value = "true" })).StatusCode);
            Assert.True(await Eventually(() => settings.CurrentValue.ServerWithLegacySupport));
            // The job's machine is asked whether it runs an agent (for legacy pop-ups): localhost keeps that on this machine.
            var record = new JsonObject
            {
                ["JobId"] = jobId, ["domain"] = "localhost", ["user"] = "dave", ["jobName"] = "legacy job", ["machineName"] = "localhost",
                ["copies"] = 1, ["monoPages"] = 1, ["paper"] = 9, ["quality"] = 600
            };
            // The record travels as a JSON string inside a one-element array. A null record and an
            // empty array are both refused with 400.
            Assert.Equal(HttpStatusCode.OK, (await Cups.PostAsJsonAsync(processJob, new[] { record.ToJsonString() })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Cups.PostAsJsonAsync(processJob, new[] { "null" })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Cups.PostAsJsonAsync(processJob, Array.Empty<string>())).StatusCode);

            var before = OutputSize();
            // Releasing the held job lets it print. Its debit must then carry the record's user as
            // Logon and its jobName as docTitle.
            Run("lp", $"-i {Queue}-{jobId} -H resume");
            Assert.True(await Eventually(() => OutputSize() > before));
            var debits = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser", "received", "debits");
            Assert.True(await Eventually(() => Directory.GetFiles(debits).Select(File.ReadAllText).Any(d =>
                d.Contains($"\"jobId\": {jobId},") && d.Contains("\"Logon\": \"dave\"") && d.Contains("\"docTitle\": \"legacy job\""))));
        }
        finally
        {
            // Cancels the job in case it is still held. Then the setting is deleted and the test
            // waits until the options report it off again, so later tests run without legacy
            // support.
            Run("cancel", $"{Queue}-{jobId}");
            await admin.DeleteAsync("agent-settings?key=ServerWithLegacySupport");
            Assert.True(await Eventually(() => !settings.CurrentValue.ServerWithLegacySupport));
        }
    }

    [Fact]
    public async Task JobWithANonNumericIdIsRefused()
    {
        // Needs no routed queue: a JobId that is not a number is answered with 400.
        var response = await Cups.PostAsJsonAsync("CupsJob", new JsonObject { ["JobId"] = "abc", ["PrinterName"] = Queue });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
