// Stand-in for the Host print-management server and the local Releaser, which are outside this repo:
// answers only the endpoints the agent's Refit clients call, from data.json, and keeps what it receives.
//
// Start: dotnet run --project stubs/HostReleaser [-- <data.json>]. Host on https://127.0.0.1:56569, Releaser on
// https://127.0.0.1:56570 (self-signed certificate made at start). Environment: STANDIN_DATA (data file),
// STANDIN_RECEIVED (folder of what it receives), STANDIN_HOST_PORT, STANDIN_RELEASER_PORT, STANDIN_AGENT_ADDRESS
// (where the Releaser calls back the agent, https://127.0.0.1:56571).
using System.Net;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings.Host;
using HostReleaser;
using Microsoft.AspNetCore.Mvc;

var dataPath = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("STANDIN_DATA") ?? Path.Combine(StandIn.SourceDir(), "data.json");
var receivedDir = Environment.GetEnvironmentVariable("STANDIN_RECEIVED") ?? Path.Combine(StandIn.SourceDir(), "received");
var hostPort = int.Parse(Environment.GetEnvironmentVariable("STANDIN_HOST_PORT") ?? "56569");
var releaserPort = int.Parse(Environment.GetEnvironmentVariable("STANDIN_RELEASER_PORT") ?? "56570");
var agentAddress = Environment.GetEnvironmentVariable("STANDIN_AGENT_ADDRESS") ?? "https://127.0.0.1:56571";

var state = new StandIn(dataPath, receivedDir);
var certificate = StandIn.CreateCertificate();
var builder = WebApplication.CreateBuilder();
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, hostPort, o => o.UseHttps(certificate));
    kestrel.Listen(IPAddress.Loopback, releaserPort, o => o.UseHttps(certificate));
});
var app = builder.Build();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} :{context.Connection.LocalPort}{context.Request.Path} -> {context.Response.StatusCode}");
});

// The Host, as IHostRefitClient declares it. Bodies are JSON arrays of strings, except GetPrinters ([{AddressName}]).
var host = app.MapGroup("/JalvaTec/torrelioPrint/Host/Cache").RequireHost($"*:{hostPort}");
host.MapPost("/ControlSettings/GetControlSettings52", ([FromBody] string[] p) => state.Reply(state.GetControlSettings()));
host.MapPost("/LogFile/PrintLog", ([FromBody] string[] p) => state.KeepLogFile("print-logs", p));
host.MapPost("/LogFile/StatusLog", ([FromBody] string[] p) => state.KeepLogFile("status-logs", p));
host.MapPost("/PrinterSettings/GetPrinters", ([FromBody] List<HostGetPrintersQuery> q) => state.GetPrinters(q));
host.MapPost("/PrinterSettings/GetPrinterV2", ([FromBody] string[] p) => state.GetPrinterV2(p));
host.MapPost("/PrinterSettings/AddPrinter", ([FromBody] string[] p) => state.Reply(state.AddPrinter(p)));
host.MapPost("/ControlProfile/GetUserProfileLocalPrint", ([FromBody] string[] p) => state.Reply(state.Print(p)));
host.MapPost("/ControlProfile/GetJobCost", ([FromBody] string[] p) => state.Reply(state.GetJobCost(p)));
host.MapPost("/Authorization/CancelJob", ([FromBody] string[] p) => state.CancelJob(p));
host.MapPost("/Authentication/AuthenticateUserToSession", ([FromBody] string[] p) => state.Reply(state.Authenticate(p)));
host.MapPost("/ControlProfile/GetSessionInformation", ([FromBody] string[] p) => state.Reply(state.GetSessionInformation(p)));
host.MapPost("/UsersManager/GetDomains", () => state.Reply(state.GetDomains()));
host.MapPost("/Accounts/GetAccounts", ([FromBody] string[] p) => state.Reply(state.GetAccounts()));

// The Releaser, as IReleaserRefitClient declares it, and the triggers of its calls back to the agent.
var releaser = app.MapGroup("/").RequireHost($"*:{releaserPort}");
releaser.MapPost("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/AddDocument_v2", ([FromBody] string[] p) => state.Reply(state.AddDocument(p)));
releaser.MapPost("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/DeleteDocument", ([FromBody] string[] p) => state.Reply(state.DeleteDocument(p)));
releaser.MapPost("/JalvaTec/torrelioPrint/Releaser/ServerRetention/AddDocument", ([FromBody] JsonObject input) => state.AddServerDocument(input));
releaser.MapPost("/stand-in/release/{documentId:int}", (int documentId) => state.CallAgent(agentAddress, documentId, release: true));
releaser.MapPost("/stand-in/delete/{documentId:int}", (int documentId) => state.CallAgent(agentAddress, documentId, release: false));

// On both ports: what it has received.
app.MapGet("/stand-in/received", () => state.ListReceived());
app.MapGet("/stand-in/received/{**path}", (string path) => state.ReadReceived(path));

Console.WriteLine($"Data: {dataPath}\nReceived: {receivedDir}\nHost: https://127.0.0.1:{hostPort}  Releaser: https://127.0.0.1:{releaserPort}  Agent: {agentAddress}");
app.Run();

namespace HostReleaser
{
    /// <summary>What data.json holds. Quotas, accounts and printers use the agent's own model shapes.</summary>
    public class StandInData
    {
        public List<string> Domains { get; set; } = [];
        public List<StandInUser> Users { get; set; } = [];
        public int AccountsUpdateId { get; set; }
        public List<HostChargebackAccount> Accounts { get; set; } = [];
        public JobCostRules JobCost { get; set; } = new();
        public PagesPolicy Policy { get; set; } = new();
        public List<HostFoundPrinters> Printers { get; set; } = [];
        public SessionSettings Session { get; set; } = new();
        public ReleaserSettings Releaser { get; set; } = new();
        public ControlSettings ControlSettings { get; set; } = new();
    }

    /// <summary>A user; Domain "*" matches any domain, also "Local:&lt;machine&gt;".</summary>
    public class StandInUser
    {
        public string Logon { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Password { get; set; } = "";
        public string Pin { get; set; } = "";
        public HostQuota Quota { get; set; } = new() { Enabled = false };
        public HostQuota? PrivateQuota { get; set; }
        public List<int> AllowedAccounts { get; set; } = [];
    }

    public class JobCostRules
    {
        public double MonoPage { get; set; }
        public double ColorPage { get; set; }
        public double DuplexDiscountPercent { get; set; }
    }

    /// <summary>Jobs above MaxPagesPerJob (pages times copies) are denied by policy Id; 0 turns it off.</summary>
    public class PagesPolicy
    {
        public int Id { get; set; }
        public int MaxPagesPerJob { get; set; }
        public string Message { get; set; } = "";
    }

    public class SessionSettings
    {
        public string EnterpriseName { get; set; } = "";
        public int DecimalPlaces { get; set; } = 2;
        public bool ShowCosts { get; set; } = true;
        public int TimeOut { get; set; }
        public string BillingTargetDisplay { get; set; } = "";
        public string AccountDisplay { get; set; } = "";
        public string CorporateDisplay { get; set; } = "";
    }

    public class ReleaserSettings
    {
        public int ExpireHours { get; set; } = 24;
        public ReleaserRequestResult AddDocumentResult { get; set; } = ReleaserRequestResult.Success;
    }

    public record Charge(int Mono, int Color, double Cost, double DuplexDiscount);

    public class Debit
    {
        public long DebitId { get; set; }
        public DateTime At { get; set; }
        public string Logon { get; set; } = "";
        public string Domain { get; set; } = "";
        public bool PrivateQuota { get; set; }
        public string Printer { get; set; } = "";
        public string Reason { get; set; } = "";
        public HostJob Job { get; set; } = new();
        public Charge Charge { get; set; } = new(0, 0, 0, 0);
        public Charge? Refund { get; set; }
        [JsonIgnore]
        public HostQuota Quota { get; set; } = new();
        public DateTime? CancelledAt { get; set; }
    }

    public class HeldDocument
    {
        public int DocumentId { get; set; }
        public DateTime ReceivedAt { get; set; }
        public string Status { get; set; } = "Held";
        public LocalSecurePrintInput Input { get; set; } = new();
        public List<string> Events { get; set; } = [];
    }
}
