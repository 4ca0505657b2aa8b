// Stand-in for the maker's CVData server: the protocol of CVDataClient (see shared/DESIGN.md). Jobs,
// files and pushes are kept in memory; e-mails are written into the outbox folder (CVDATA_OUTBOX).
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using CVData.Contracts.Models;
using CVData.Contracts.Models.S3;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var settings = JsonSerializer.Deserialize<List<SettingData>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
var outbox = Environment.GetEnvironmentVariable("CVDATA_OUTBOX") ?? Path.Combine(Directory.GetCurrentDirectory(), "outbox");
var files = new ConcurrentDictionary<string, BinaryFiletransferData>();
var jobs = new ConcurrentDictionary<int, S3JobData>();
var receivers = new ConcurrentDictionary<int, string>();
var pushes = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
var random = new Random();
var nextJobId = 0;
var gate = new object();

// A new 6-digit reference that no stored file or unfinished job uses.
string NewReference()
{
    lock (gate)
    {
        string reference;
        do reference = random.Next(100000, 1000000).ToString();
        while (files.ContainsKey(reference) || jobs.Values.Any(x => x.Finished == 0 && x.JobRefID == reference));
        return reference;
    }
}

app.MapGet("/settings", (string prefix) => settings.Where(x => x.SettingID.StartsWith(prefix ?? "")).ToList());

app.MapPost("/files", (BinaryFiletransferData data) =>
{
    var reference = NewReference();
    files[reference] = data;
    return reference;
});

app.MapGet("/files/{reference}", (string reference) =>
    files.TryGetValue(reference.Trim(), out var data) ? Results.Ok(data) : Results.NotFound());

app.MapPost("/jobs", (S3JobData job) =>
{
    job.JobID = Interlocked.Increment(ref nextJobId);
    job.JobRefID = NewReference();
    job.Finished = 0;
    jobs[job.JobID] = job;
    return job;
});

app.MapGet("/jobs/{id:int}", (int id) => jobs.TryGetValue(id, out var job) ? Results.Ok(job) : Results.NotFound());

app.MapPost("/jobs/receive", (ReceiveRequest request) =>
{
    var job = jobs.Values.FirstOrDefault(x => x.Finished == 0 && x.JobRefID == request.JobRefID?.Trim());
    if (job == null)
        return Results.NotFound();
    receivers[job.JobID] = request.PushToken + " " + request.DeviceType;
    pushes.GetOrAdd(job.SenderPushToken ?? "", _ => new ConcurrentQueue<string>()).Enqueue("StartUpload");
    return Results.Ok(job);
});

app.MapDelete("/jobs/{id:int}", (int id) =>
{
    if (!jobs.TryGetValue(id, out var job))
        return false;
    job.Finished = 1;
    return true;
});

app.MapPost("/jobs/{id:int}/cancel", (int id) =>
{
    if (!jobs.TryGetValue(id, out var job))
        return false;
    job.Finished = 1;
    return true;
});

app.MapPost("/emails", (SendEmailData email) =>
{
    // Like a mail service, it refuses a recipient that is not an e-mail address.
    if (!System.Net.Mail.MailAddress.TryCreate(email.ToEmail, out _))
        return Results.BadRequest();
    Directory.CreateDirectory(outbox);
    var text = new StringBuilder();
    text.AppendLine($"From: {email.FromDisplayName} <{email.FromEmail}>");
    text.AppendLine($"To: {email.ToDisplayName} <{email.ToEmail}>");
    text.AppendLine($"Subject: {email.Subject}");
    text.AppendLine();
    text.AppendLine(email.Body);
    foreach (var attachment in email.Attachments ?? Array.Empty<AttachmentData>())
    {
        text.AppendLine();
        text.AppendLine($"--- Attachment: {attachment.FileName} ({attachment.MIMEType})");
        text.Append(Encoding.UTF8.GetString(Convert.FromBase64String(attachment.BodyBase64 ?? "")));
    }
    var name = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{string.Concat(email.ToEmail.Split(Path.GetInvalidFileNameChars()))}.eml";
    // Written under another name and then moved, so a reader of the outbox finds only whole messages.
    var part = Path.Combine(outbox, "." + Guid.NewGuid().ToString("N"));
    File.WriteAllText(part, text.ToString());
    File.Move(part, Path.Combine(outbox, name));
    return Results.Ok(true);
});

app.MapGet("/push/{token}", (string token) =>
{
    var list = new List<string>();
    if (pushes.TryGetValue(token, out var queue))
        while (queue.TryDequeue(out var push))
            list.Add(push);
    return list;
});

app.Run();

record ReceiveRequest(string JobRefID, string PushToken, string DeviceType);
