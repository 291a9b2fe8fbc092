using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings.Host;

namespace HostReleaser;

/// <summary>
/// The state of both servers: users' quotas, debits and held documents live in memory, start from
/// data.json, and every change is written to the received folder.
/// </summary>
public class StandIn
{
    private const int InvalidLogin = 1001001;
    private static readonly JsonSerializerOptions readOpts = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Converters = { new JsonStringEnumConverter() }
    };
    // Replies keep the C# property names, which the agent reads whether or not it ignores case.
    private static readonly JsonSerializerOptions replyOpts = new() { PropertyNamingPolicy = null };
    private static readonly JsonSerializerOptions fileOpts = new()
    {
        WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new JsonStringEnumConverter() }
    };
    private static readonly HttpClient agentClient = new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
    });

    private readonly object gate = new();
    private readonly StandInData data;
    private readonly string receivedDir;
    private readonly Dictionary<long, Debit> debits = new();
    private readonly Dictionary<int, HeldDocument> documents = new();
    private long lastDebitId;
    private int lastDocumentId;

    public StandIn(string dataPath, string receivedDir)
    {
        data = JsonSerializer.Deserialize<StandInData>(File.ReadAllText(dataPath), readOpts) ?? new StandInData();
        data.ControlSettings.ObjectName ??= "Control_Settings";
        this.receivedDir = receivedDir;
        // Ids go on from earlier runs, so their files are never overwritten.
        lastDebitId = LastId("debits");
        lastDocumentId = (int)LastId("documents");
        SaveQuotas();
    }

    public static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    public static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=HostReleaser stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public IResult Reply(object value) => Results.Json(value, replyOpts);

    public ControlSettings GetControlSettings() => Copy(data.ControlSettings);

    public HostDomainListResult GetDomains() =>
        new() { ObjectName = "Access_DomainList", Result = HostRequestResult.Success, DomainList = [.. data.Domains] };

    public HostAccessAccounts GetAccounts() => new()
    {
        ObjectName = "Access_Accounts", Version = "1.0.0", Result = HostRequestResult.Success,
        NewUpdateId = data.AccountsUpdateId, Data = Copy(data.Accounts)
    };

    /// <summary>Print and status logs: [file name, Base64 content]; kept with the content as text.</summary>
    public IResult KeepLogFile(string folder, string[] p)
    {
        if (p.Length < 2)
            return Results.BadRequest("Expected [file name, Base64 content]");
        var bytes = Convert.FromBase64String(p[1]);
        Save(folder, $"{Stamp()}_{p[0]}", new { FileName = p[0], ReceivedAt = DateTime.Now, Bytes = bytes.Length, Content = Encoding.Latin1.GetString(bytes) });
        return Results.Text("OK");
    }

    public IResult GetPrinters(List<HostGetPrintersQuery> queries)
    {
        lock (gate)
        {
            var found = data.Printers.Where(p => queries.Any(q => Same(q.AddressName, p.AddressName))).ToList();
            return Results.Text(JsonSerializer.Serialize(new HostGetPrintersResult { FoundPrinters = found }, replyOpts), "application/json");
        }
    }

    public IResult GetPrinterV2(string[] p)
    {
        lock (gate)
        {
            var printer = data.Printers.FirstOrDefault(x => p.Length > 0 && Same(x.AddressName, p[0]));
            var result = printer == null
                ? new HostPrinterDeviceInfo { ObjectName = "Access_PrinterDevice", Result = HostRequestResult.Error, ErrorDescription = $"Printer {p.FirstOrDefault()} not found" }
                : new HostPrinterDeviceInfo { ObjectName = "Access_PrinterDevice", Version = "1.0.0", Result = HostRequestResult.Success, PrinterDevice = printer };
            return Results.Text(JsonSerializer.Serialize(result, replyOpts), "application/json");
        }
    }

    /// <summary>[HostAddPrinterDeviceInfo]: kept, and known from then on by its address.</summary>
    public HostPrinterDeviceInfo AddPrinter(string[] p)
    {
        var added = p.Length > 0 ? Parse(p[0])?.Deserialize<HostAddPrinterDeviceInfo>(readOpts) : null;
        if (added == null || string.IsNullOrWhiteSpace(added.PrinterName))
            return new() { ObjectName = "Access_PrinterDevice", Result = HostRequestResult.Error, ErrorDescription = "No printer name" };
        Save("printers-added", $"{Stamp()}_{added.PrinterName}", added);
        var device = new HostFoundPrinters
        {
            AddressName = added.AddressName, MacAddress = added.MacAddress, Manufacturer = added.Manufacturer,
            Model = added.ModelName, SerialNumber = added.SerialNumber
        };
        lock (gate)
        {
            if (!string.IsNullOrWhiteSpace(device.AddressName) && !data.Printers.Any(x => Same(x.AddressName, device.AddressName)))
                data.Printers.Add(device);
        }
        return new() { ObjectName = "Access_PrinterDevice", Version = "1.0.0", Result = HostRequestResult.Success, PrinterDevice = device };
    }

    /// <summary>
    /// [service, Access_UserCredential, Access_PrinterInfo, Access_JobInfo]: each job is denied by the pages
    /// policy, or for want of quota when the quota blocks, or else debited from the user's quota.
    /// </summary>
    public HostPrintResult Print(string[] p)
    {
        var (user, domain, logon) = FindUser(Part(p, "Access_UserCredential"));
        var printer = Part(p, "Access_PrinterInfo");
        var jobs = Jobs(p);
        if (user == null)
            return new() { Version = "1.0.0", ObjectName = "Access_PrintResult", Result = HostRequestResult.Error, ErrorId = InvalidLogin, ErrorDescription = $"Unknown user {domain}\\{logon}" };

        var result = new HostPrintResult { Version = "1.0.0", ObjectName = "Access_PrintResult", Result = HostRequestResult.Success };
        lock (gate)
        {
            foreach (var job in jobs)
            {
                var charge = ChargeFor(job);
                var quota = QuotaFor(user, job.BillingTarget);
                var authorization = new HostJobAuthorization { JobId = job.JobId, JobCost = charge.Cost, DuplexDiscount = charge.DuplexDiscount };
                if (data.Policy.MaxPagesPerJob > 0 && charge.Mono + charge.Color > data.Policy.MaxPagesPerJob)
                {
                    Deny(authorization, data.Policy.Message, data.Policy.Id);
                    result.JobAuthorizationStatus = JobAuthorizationStatus.PolicyIssues;
                }
                else if (quota.Enabled && quota.Block && !Covers(quota, charge))
                {
                    Deny(authorization, Shortfall(quota, charge), 0);
                    result.JobAuthorizationStatus = JobAuthorizationStatus.QuotasExceeded;
                }
                else
                {
                    authorization.TransactionId = AddDebit(user, domain, job, charge, quota, Text(printer, "printerName"), "print").DebitId;
                }
                result.JobAuthorizationList.Add(authorization);
            }
            result.CorporateActualQuota = ResultQuota(user.Quota);
            result.PrivateActualQuota = ResultQuota(user.PrivateQuota ?? new HostQuota { Enabled = false });
        }
        return result;
    }

    public HostJobCostResult GetJobCost(string[] p) => new()
    {
        Version = "1.0.0", ObjectName = "Access_JobCost", Result = HostRequestResult.Success,
        JobAuthorizationList = Jobs(p).Select(j => new HostJobCostInfo { JobCost = ChargeFor(j).Cost }).ToList()
    };

    /// <summary>["", debit id, Access_JobInfo with the pages printed]: gives back what was debited beyond them.</summary>
    public IResult CancelJob(string[] p)
    {
        if (p.Length < 2 || !long.TryParse(p[1], out var debitId))
            return Results.BadRequest("Expected [\"\", debit id, Access_JobInfo]");
        var printed = Jobs(p).Select(ChargeFor).Aggregate(new Charge(0, 0, 0, 0), (a, b) => new(a.Mono + b.Mono, a.Color + b.Color, a.Cost + b.Cost, 0));
        lock (gate)
        {
            if (!debits.TryGetValue(debitId, out var debit) || debit.CancelledAt != null)
            {
                Save("cancellations", $"{Stamp()}_{debitId}", new { DebitId = debitId, ReceivedAt = DateTime.Now, Printed = printed, Error = "Unknown or already cancelled debit" });
                return Results.NotFound($"Unknown or already cancelled debit {debitId}");
            }
            var refund = new Charge(Math.Max(0, debit.Charge.Mono - printed.Mono), Math.Max(0, debit.Charge.Color - printed.Color),
                Math.Max(0, Math.Round(debit.Charge.Cost - printed.Cost, 4)), 0);
            Apply(debit.Quota, refund, -1);
            debit.Refund = refund;
            debit.CancelledAt = DateTime.Now;
            Save("debits", debit.DebitId.ToString(), debit);
            Save("cancellations", $"{Stamp()}_{debitId}", new { DebitId = debitId, ReceivedAt = DateTime.Now, Printed = printed, Refund = refund });
            SaveQuotas();
            return Results.Text($"Debit {debitId} cancelled");
        }
    }

    /// <summary>["", Access_UserAuthentication]: UserPassword data is [domain, user, password], PIN data is [pin].</summary>
    public HostAccessAuthenticateResultToSession Authenticate(string[] p)
    {
        var auth = Part(p, "Access_UserAuthentication")?.Deserialize<HostUserAuthentication>(readOpts);
        var d = auth?.AuthenticationData ?? [];
        var (user, domain) = auth?.AuthenticationType switch
        {
            HostAuthType.UserPassword when d.Count >= 3 => (Match(d[1], d[0]), d[0]),
            HostAuthType.PIN when d.Count >= 1 => (data.Users.FirstOrDefault(u => u.Pin != "" && u.Pin == d[0]), ""),
            _ => (null, "")
        };
        if (user == null || (auth!.AuthenticationType == HostAuthType.UserPassword && user.Password != d[2]))
            return new() { ObjectName = "Access_AuthenticateResultToSession", Result = HostRequestResult.Error, ErrorId = InvalidLogin, ErrorDescription = "Invalid user or password" };
        return Session(user, domain);
    }

    /// <summary>[Access_PrinterInfo, Access_UserCredential] or ["", Access_UserCredential]: no password asked.</summary>
    public HostAccessAuthenticateResultToSession GetSessionInformation(string[] p)
    {
        var (user, domain, logon) = FindUser(Part(p, "Access_UserCredential"));
        return user == null
            ? new() { ObjectName = "Access_AuthenticateResultToSession", Result = HostRequestResult.Error, ErrorId = InvalidLogin, ErrorDescription = $"Unknown user {domain}\\{logon}" }
            : Session(user, domain);
    }

    /// <summary>[LocalSecurePrintInput]: the document is held until released or deleted.</summary>
    public LocalSecurePrintOutput AddDocument(string[] p)
    {
        var input = p.Length > 0 ? Parse(p[0])?.Deserialize<LocalSecurePrintInput>(readOpts) : null;
        if (input == null || string.IsNullOrWhiteSpace(input.UserName))
            return new() { Version = "1.0", Result = ReleaserRequestResult.Fail, ErrorDescription = "No document or no user" };
        lock (gate)
        {
            var document = new HeldDocument { DocumentId = ++lastDocumentId, ReceivedAt = DateTime.Now, Input = input };
            documents[document.DocumentId] = document;
            Save("documents", document.DocumentId.ToString(), document);
            return new()
            {
                Version = "1.0", Expire = data.Releaser.ExpireHours, ReleaserDocumentID = document.DocumentId,
                Result = data.Releaser.AddDocumentResult, DomainName = input.DomainName, UserName = input.UserName
            };
        }
    }

    /// <summary>[domain, user, document id]: only the document's owner can delete it.</summary>
    public LocalSecurePrintGenericResult DeleteDocument(string[] p)
    {
        lock (gate)
        {
            if (p.Length < 3 || !int.TryParse(p[2], out var id) || !documents.TryGetValue(id, out var document) || document.Status != "Held")
                return new() { Version = "1.0", Result = ReleaserRequestResult.Fail, ErrorDescription = "No such held document" };
            if (!Same(document.Input.UserName, p[1]) || !Same(document.Input.DomainName, p[0]))
                return new() { Version = "1.0", Result = ReleaserRequestResult.Fail, ErrorDescription = "The document belongs to another user" };
            document.Status = "DeletedByAgent";
            document.Events.Add($"{DateTime.Now:O} deleted by the agent");
            Save("documents", id.ToString(), document);
            return new() { Version = "1.0", Result = ReleaserRequestResult.Success };
        }
    }

    public IResult AddServerDocument(JsonObject input)
    {
        Save("server-documents", $"{Stamp()}_{Text(input, "title")}", input);
        return Results.Ok();
    }

    /// <summary>
    /// What the real Releaser does when the user releases (debiting the owner's quota first) or deletes a held
    /// document at the printer: it calls the agent's SecurePrint/ReleaseJob or SecurePrint/DeleteJob.
    /// </summary>
    public async Task<IResult> CallAgent(string agentAddress, int documentId, bool release)
    {
        HeldDocument? document;
        object body;
        Debit? debit = null;
        lock (gate)
        {
            if (!documents.TryGetValue(documentId, out document) || document.Status != "Held")
                return Results.NotFound($"No held document {documentId}");
            var input = document.Input;
            if (release)
            {
                var user = Match(input.UserName, input.DomainName);
                var job = new HostJob
                {
                    JobId = input.JobID, MonoPages = input.MonoPages, ColorPages = input.ColorPages, Copies = input.Copies,
                    Duplex = input.Duplex, DocTitle = input.Title, BillingTarget = input.TargetBilling, AccountId = input.TargetAccountID
                };
                var charge = ChargeFor(job);
                var quota = user == null ? null : QuotaFor(user, input.TargetBilling);
                if (user == null || quota == null)
                    return Results.Conflict($"{input.DomainName}\\{input.UserName} is not a Host user");
                if (quota.Enabled && quota.Block && !Covers(quota, charge))
                    return Results.Conflict(Shortfall(quota, charge));
                debit = AddDebit(user, input.DomainName, job, charge, quota, input.QueueName, $"release of document {documentId}");
                var printer = data.Printers.FirstOrDefault(x => Same(x.AddressName, input.MFDAddress));
                body = new ReleaseJobApiInput
                {
                    JobId = input.JobID, TargetAccountID = input.TargetAccountID, TargetBilling = input.TargetBilling,
                    QuotaTransactionID = debit.DebitId, PrinterIPAddress = input.MFDAddress,
                    PrinterManufacturer = printer?.Manufacturer ?? "", PrinterModel = printer?.Model ?? "",
                    SaveTonerRuleEnabled = "false", StampLogon = "false", ConvertToDuplex = "false", ConvertToMono = "false"
                };
            }
            else
            {
                body = new DeleteJobApiInput { JalvaTecID = input.JalvaTecID, QueueName = input.QueueName, JobId = input.JobID, Version = "1.0" };
            }
        }

        var url = $"{agentAddress.TrimEnd('/')}/JalvaTec/torrelioPrint/Agent/SecurePrint/{(release ? "ReleaseJob" : "DeleteJob")}";
        int status = 0;
        string answer;
        try
        {
            using var response = await agentClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(body, body.GetType()), Encoding.UTF8, "application/json"));
            status = (int)response.StatusCode;
            answer = await response.Content.ReadAsStringAsync();
        }
        catch (Exception e)
        {
            answer = e.Message;
        }
        var agentResult = (Parse(answer) as JsonObject)?.Deserialize<ReleaserApiResponse>(readOpts);
        var done = status == 200 && agentResult?.Result == ReleaserRequestResult.Success;

        lock (gate)
        {
            if (done)
                document.Status = release ? "Released" : "DeletedAtPrinter";
            else if (debit != null)
                CancelDebit(debit);
            document.Events.Add($"{DateTime.Now:O} {(release ? "release" : "delete")} sent to the agent: {status} {answer}");
            Save("documents", documentId.ToString(), document);
            Save("callbacks", $"{Stamp()}_{(release ? "release" : "delete")}_{documentId}", new { Url = url, Sent = body, Status = status, Answer = (object?)Parse(answer) ?? answer, Done = done });
        }
        return Results.Json(new { Url = url, Sent = body, Status = status, Answer = (object?)Parse(answer) ?? answer, Done = done }, fileOpts, statusCode: done ? 200 : 502);
    }

    public IResult ListReceived()
    {
        if (!Directory.Exists(receivedDir))
            return Results.Json(Array.Empty<object>());
        var files = new DirectoryInfo(receivedDir).EnumerateFiles("*", SearchOption.AllDirectories)
            .Select(f => new { Path = Path.GetRelativePath(receivedDir, f.FullName), f.Length, f.LastWriteTime })
            .OrderBy(f => f.Path, StringComparer.Ordinal);
        return Results.Json(files, fileOpts);
    }

    public IResult ReadReceived(string path)
    {
        var full = Path.GetFullPath(Path.Combine(receivedDir, path));
        if (!full.StartsWith(Path.GetFullPath(receivedDir) + Path.DirectorySeparatorChar) || !File.Exists(full))
            return Results.NotFound();
        return Results.File(full, "application/json");
    }

    private HostAccessAuthenticateResultToSession Session(StandInUser user, string domain)
    {
        lock (gate)
        {
            var s = data.Session;
            return new()
            {
                ObjectName = "Access_AuthenticateResultToSession", Version = "1.0.0", Result = HostRequestResult.Success,
                ShowMFDCosts = s.ShowCosts, ShowMFDQuota = true, DecimalPlaces = s.DecimalPlaces, EnterpriseName = s.EnterpriseName, TimeOut = s.TimeOut,
                BillingTargetDisplay = s.BillingTargetDisplay, AccountDisplay = s.AccountDisplay, CorporateDisplay = s.CorporateDisplay,
                BillingPrivateEnable = user.PrivateQuota != null, BillingAccountEnable = user.AllowedAccounts.Count > 0,
                AllowedAccounts = [.. user.AllowedAccounts], LastAccountSyncId = data.AccountsUpdateId,
                UserInfo = new() { Logon = user.Logon, Domain = user.Domain == "*" ? domain : user.Domain, AuthenticateToken = Guid.NewGuid().ToString("N") },
                CorporateActualQuota = Copy(user.Quota),
                PrivateActualQuota = Copy(user.PrivateQuota ?? new HostQuota { Enabled = false })
            };
        }
    }

    private Debit AddDebit(StandInUser user, string domain, HostJob job, Charge charge, HostQuota quota, string printer, string reason)
    {
        Apply(quota, charge, 1);
        var debit = new Debit
        {
            DebitId = ++lastDebitId, At = DateTime.Now, Logon = user.Logon, Domain = domain, PrivateQuota = quota == user.PrivateQuota,
            Printer = printer, Reason = reason, Job = job, Charge = charge, Quota = quota
        };
        debits[debit.DebitId] = debit;
        Save("debits", debit.DebitId.ToString(), debit);
        SaveQuotas();
        return debit;
    }

    private void CancelDebit(Debit debit)
    {
        Apply(debit.Quota, debit.Charge, -1);
        debit.Refund = debit.Charge;
        debit.CancelledAt = DateTime.Now;
        Save("debits", debit.DebitId.ToString(), debit);
        SaveQuotas();
    }

    private HostQuota QuotaFor(StandInUser user, BillingTarget target) =>
        target == BillingTarget.Private && user.PrivateQuota != null ? user.PrivateQuota : user.Quota;

    private Charge ChargeFor(HostJob job)
    {
        var copies = Math.Max(1, job.Copies);
        int mono = job.MonoPages * copies, color = job.ColorPages * copies;
        var gross = mono * data.JobCost.MonoPage + color * data.JobCost.ColorPage;
        var discount = job.Duplex ? gross * data.JobCost.DuplexDiscountPercent / 100 : 0;
        return new Charge(mono, color, Math.Round(gross - discount, 4), Math.Round(discount, 4));
    }

    private static bool Covers(HostQuota q, Charge c) => q.QuotaType switch
    {
        QuotaValueType.Page => q.PagesBalance >= c.Mono + c.Color,
        QuotaValueType.PagesMonoColor => q.PagesMonoBalance >= c.Mono && q.PagesColorBalance >= c.Color,
        QuotaValueType.Cost => q.CostBalance >= c.Cost,
        _ => true
    };

    private static string Shortfall(HostQuota q, Charge c) => "Insufficient quota: " + q.QuotaType switch
    {
        QuotaValueType.Page => $"{q.PagesBalance} pages left, the job needs {c.Mono + c.Color}",
        QuotaValueType.PagesMonoColor => $"{q.PagesMonoBalance} mono and {q.PagesColorBalance} colour pages left, the job needs {c.Mono} and {c.Color}",
        _ => $"{q.CostBalance} left, the job costs {c.Cost}"
    };

    /// <summary>Sign 1 debits, -1 gives back; only the balances of the quota's type change.</summary>
    private static void Apply(HostQuota q, Charge c, int sign)
    {
        if (!q.Enabled)
            return;
        switch (q.QuotaType)
        {
            case QuotaValueType.Page:
                q.PagesBalance -= sign * (c.Mono + c.Color);
                break;
            case QuotaValueType.PagesMonoColor:
                q.PagesMonoBalance -= sign * c.Mono;
                q.PagesColorBalance -= sign * c.Color;
                break;
            case QuotaValueType.Cost:
                q.CostBalance = Math.Round(q.CostBalance - sign * c.Cost, 4);
                break;
        }
    }

    private static void Deny(HostJobAuthorization authorization, string message, int policyId)
    {
        authorization.PolicyAllowance = PolicyAllowance.Denied;
        authorization.PolicyMessage = message;
        authorization.PolicyDeniedId = policyId;
    }

    private static HostResultQuotas ResultQuota(HostQuota q) => new()
    {
        Enabled = q.Enabled, Blocked = q.Block, QuotaType = q.QuotaType, PagesBalance = q.PagesBalance,
        PagesMonoBalance = q.PagesMonoBalance, PagesColorBalance = q.PagesColorBalance, CostBalance = q.CostBalance
    };

    /// <summary>Finds the user of an Access_UserCredential; a "Local:" domain is the machine's.</summary>
    private (StandInUser? User, string Domain, string Logon) FindUser(JsonObject? credential)
    {
        var domain = Text(credential, "domainName");
        domain = domain.StartsWith("Local:", StringComparison.OrdinalIgnoreCase) ? domain[6..] : domain;
        var logon = Text(credential, "logon");
        return (Match(logon, domain), domain, logon);
    }

    private StandInUser? Match(string logon, string domain) =>
        data.Users.FirstOrDefault(u => Same(u.Logon, logon) && (u.Domain == "*" || Same(u.Domain, domain)));

    private static List<HostJob> Jobs(string[] p) => Part(p, "Access_JobInfo")?["jobs"]?.Deserialize<List<HostJob>>(readOpts) ?? [];

    private static JsonObject? Part(string[] p, string objectName) =>
        p.Select(Parse).OfType<JsonObject>().FirstOrDefault(o => Text(o, "objectName") == objectName);

    private static JsonNode? Parse(string s)
    {
        try
        {
            return string.IsNullOrWhiteSpace(s) ? null : JsonNode.Parse(s);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Text(JsonObject? o, string name) =>
        o?[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "";

    private static bool Same(string? a, string? b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

    private static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;

    private static string Stamp() => DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");

    private long LastId(string folder) =>
        Directory.Exists(Path.Combine(receivedDir, folder))
            ? Directory.EnumerateFiles(Path.Combine(receivedDir, folder), "*.json")
                .Select(f => long.TryParse(Path.GetFileNameWithoutExtension(f), out var id) ? id : 0).DefaultIfEmpty(0).Max()
            : 0;

    private void SaveQuotas() =>
        Save("", "quotas", data.Users.Select(u => new { u.Logon, u.Domain, u.Quota, u.PrivateQuota }));

    private void Save(string folder, string name, object value)
    {
        var dir = Path.Combine(receivedDir, folder);
        Directory.CreateDirectory(dir);
        var safe = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c));
        File.WriteAllText(Path.Combine(dir, safe + ".json"), JsonSerializer.Serialize(value, value.GetType(), fileOpts));
    }
}
