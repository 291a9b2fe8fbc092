// Stand-in for the CalleNixPopup dialog program (a Qt program of the product, not in this repo):
// reads the pop-up request on stdin and answers on stdout from the tester's answers file.
//
// Request: the JSON PopUpUser.CallPopUp serializes (PopUpInputBase fields Type, PrinterName, JobTitle,
// PopUpExpiration plus the per-type fields; Type is the InterfaceType enum as a number).
// Answer: one JSON object the service reads with JsonSerializer.Deserialize<PopUpResult> (default
// options: exact PascalCase names, UserAction as a number, AccountId as a string).
// Answers file: $CALLENIXPOPUP_ANSWERS or ~/.config/callenix-popup/answers.json, e.g.
//   {"Auth": {"UserAction": "Ok", "User": "ana", "Password": "secret", "Domain": "LOCAL"},
//    "ChargeBack": {"UserAction": "Ok", "CorporateAccount": true, "AccountId": 2},
//    "default": {"UserAction": "Cancel"}}
// Keys are InterfaceType names (PIN, Auth, Alert, Error, ChargeBack, Contingency, ConnectionTest,
// UploadFeedback, None; case-insensitive) or "default"; fields are PopUpResult property names, plus an
// optional "DelaySeconds" to wait before answering. An entry without UserAction answers Ok. No file or no
// entry: the answer of a dialog left to time out (UserAction TimeOut, every other field at its default).
// Each call appends one JSON line to callenix-popup.log next to the answers file.
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string[] typeNames = ["PIN", "Auth", "Alert", "Error", "ChargeBack", "Contingency", "ConnectionTest", "UploadFeedback", "None"];

string answersPath = Environment.GetEnvironmentVariable("CALLENIXPOPUP_ANSWERS") is { Length: > 0 } env
    ? Path.GetFullPath(env)
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "callenix-popup", "answers.json");
string logPath = Path.Combine(Path.GetDirectoryName(answersPath)!, "callenix-popup.log");
var notes = new List<string>();

string requestText;
using (var stdin = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false)))
    requestText = stdin.ReadToEnd();

JsonNode? request = null;
try { request = JsonNode.Parse(requestText); }
catch (JsonException ex) { notes.Add("request is not JSON: " + ex.Message); }

string type = "Unknown";
if (request is JsonObject req && req["Type"] is JsonValue t)
{
    if (t.TryGetValue(out int n) && n >= 0 && n < typeNames.Length) type = typeNames[n];
    else if (t.TryGetValue(out string? s)) type = s;
}

JsonObject? answers = null;
if (File.Exists(answersPath))
{
    try { answers = JsonNode.Parse(File.ReadAllText(answersPath), documentOptions: new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject; }
    catch (Exception ex) { notes.Add("answers file unreadable: " + ex.Message); }
}
else notes.Add("no answers file");

string? entryKey = answers?.Select(p => p.Key).FirstOrDefault(k => k.Equals(type, StringComparison.OrdinalIgnoreCase))
                   ?? answers?.Select(p => p.Key).FirstOrDefault(k => k.Equals("default", StringComparison.OrdinalIgnoreCase));

var answer = new Answer();
double delay = 0;
if (entryKey != null && answers![entryKey] is JsonObject entry)
{
    answer.UserAction = UserAction.Ok;
    foreach (var (key, value) in entry)
    {
        try
        {
            if (key.Equals("DelaySeconds", StringComparison.OrdinalIgnoreCase)) { delay = value!.GetValue<double>(); continue; }
            var prop = typeof(Answer).GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop == null) { notes.Add($"unknown field '{key}' ignored"); continue; }
            var v = (JsonValue)value!;
            object converted = prop.PropertyType == typeof(UserAction)
                ? (v.TryGetValue(out string? a) ? Enum.Parse<UserAction>(a, true) : (UserAction)v.GetValue<int>())
                : prop.PropertyType == typeof(bool)
                    ? (v.TryGetValue(out bool b) ? b : bool.Parse(v.ToString()))
                    : (v.TryGetValue(out string? str) ? str : v.ToJsonString());
            prop.SetValue(answer, converted);
        }
        catch (Exception ex) { notes.Add($"field '{key}' ignored: {ex.Message}"); }
    }
}
else
{
    answer.UserAction = UserAction.TimeOut;
    if (entryKey != null) notes.Add($"entry '{entryKey}' is not an object");
    notes.Add($"no entry for '{type}' and no default: answering as a timed-out dialog");
}

if (delay > 0) Thread.Sleep(TimeSpan.FromSeconds(delay));

string output = JsonSerializer.Serialize(answer);

try
{
    Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);
    var line = new JsonObject
    {
        ["Time"] = DateTimeOffset.Now.ToString("O"),
        ["Type"] = type,
        ["Entry"] = entryKey,
        ["Request"] = request?.DeepClone() ?? JsonValue.Create(requestText),
        ["Answer"] = JsonNode.Parse(output),
        ["Notes"] = new JsonArray(notes.Select(x => (JsonNode?)JsonValue.Create(x)).ToArray()),
    };
    File.AppendAllText(logPath, line.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) + "\n");
}
catch (Exception ex) { Console.Error.WriteLine("CalleNixPopup stand-in: cannot write log " + logPath + ": " + ex.Message); }

using (var stdout = Console.OpenStandardOutput())
    stdout.Write(new UTF8Encoding(false).GetBytes(output));

// Mirrors the service's UserAction enum (Ok, Cancel, TimeOut, Retain), written as a number.
enum UserAction { Ok, Cancel, TimeOut, Retain }

// Mirrors the service's PopUpResult: same names, types, order and defaults.
class Answer
{
    public bool HasChanges { get; set; }
    public bool RememberCredentials { get; set; }
    public bool ConvertToMono { get; set; }
    public bool ConvertToDuplex { get; set; }
    public bool CorporateAccount { get; set; }
    public bool PrivateAccount { get; set; }
    public string NewJobTitle { get; set; }
    public UserAction UserAction { get; set; } = UserAction.Cancel;
    public string Pin { get; set; } = string.Empty;
    public string User { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public string ContingencyName { get; set; } = string.Empty;
    public string ContingencyAddress { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string AccountId { get; set; } = string.Empty;
}
