// Stand-in for the management server, which cannot be had: a small working replacement that
// serves, under /ManagedPrintServices/MetersAndAlerts/Agents, what the agent library calls:
// Register/{code}, Update, PublicApis, {agentGuid}/CustomerKeys and {agentGuid}/Devices. It
// listens with https on 127.0.0.1 with a self-signed certificate made at start, keeps what it is
// given in memory, answers from it and logs each request.
//
//   dotnet MpsServer.dll --port 8443 [--code CODE=CustomerName]... [--agent GUID:USER:PASSWORD:CUSTOMERID:CustomerName]...
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

int port = 8443;
var codes = new Dictionary<string, string>();
var agents = new ConcurrentDictionary<string, Agent>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    string[] parts = args[i + 1].Split(':');
    switch (args[i])
    {
        case "--port":
            port = int.Parse(args[i + 1]);
            break;
        case "--code":
            codes[args[i + 1].Split('=')[0]] = args[i + 1].Split('=', 2).ElementAtOrDefault(1) ?? "Customer";
            break;
        case "--agent":
            agents[parts[0]] = new Agent(parts[0], parts[1], parts[2], parts[3], parts.ElementAtOrDefault(4) ?? "Customer");
            break;
    }
}

var customerKeys = new ConcurrentDictionary<string, (string Private, string Strong, string Weak)>();
var devices = new ConcurrentDictionary<string, List<JsonNode>>();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.AddSimpleConsole(options => options.SingleLine = true).AddFilter("Microsoft", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(json => json.SerializerOptions.PropertyNamingPolicy = null);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(CreateCertificate())));
var app = builder.Build();
var log = app.Logger;
app.Lifetime.ApplicationStarted.Register(() => log.LogInformation("Listening on https://127.0.0.1:{Port}/ManagedPrintServices/MetersAndAlerts", port));
var agentsApi = app.MapGroup("/ManagedPrintServices/MetersAndAlerts/Agents");

agentsApi.MapPost("/Register/{code}", async (string code, HttpRequest request) =>
{
    var body = await ReadJson(request);
    log.LogInformation("Register with code {Code}: {Body}", code, body?.ToJsonString());
    if (!codes.TryGetValue(code, out string customerName))
    {
        return Results.Json(RegistrationRefusal("Unknown registration code"));
    }

    string agentGuid = (string)body?["AgentGuid"] ?? Guid.NewGuid().ToString();
    var agent = agents.GetOrAdd(agentGuid, guid => new Agent(guid, "agent-" + guid[..8], Convert.ToBase64String(RandomNumberGenerator.GetBytes(18)), Guid.NewGuid().ToString(), customerName));
    log.LogInformation("Kept agent {Agent} of customer {Customer}", agent.Guid, agent.CustomerName);
    return Results.Json(RegistrationAnswer(agent));
});

agentsApi.MapPost("/Update", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    log.LogInformation("Update: {Body}", body?.ToJsonString());
    return agents.TryGetValue((string)body?["AgentGuid"] ?? string.Empty, out var agent)
        ? Results.Json(RegistrationAnswer(agent))
        : Results.Json(RegistrationRefusal("Unknown agent"));
});

agentsApi.MapGet("/PublicApis", (HttpRequest request) =>
{
    log.LogInformation("PublicApis");
    string root = $"https://{request.Host}/ManagedPrintServices/MetersAndAlerts";
    return Results.Json(new[] { new { Name = "Agents", Endpoint = root + "/Agents" }, new { Name = "Registration", Endpoint = root + "/AgentRegistration" } });
});

agentsApi.MapGet("/{agentGuid}/CustomerKeys", (string agentGuid, string sitePassword, HttpRequest request) =>
{
    log.LogInformation("CustomerKeys for {Agent}", agentGuid);
    if (!Authenticated(request, agentGuid, out var agent))
    {
        return Results.Unauthorized();
    }

    if (sitePassword != SitePassword(agent.CustomerId))
    {
        return Results.Json(new { Status = 401, Message = "Invalid site password", Data = (object)null });
    }

    var keys = customerKeys.GetOrAdd(agent.CustomerId, _ =>
    {
        using var strong = RSA.Create(2048);
        using var weak = RSA.Create(1024);
        return (strong.ToXmlString(true), strong.ToXmlString(false), weak.ToXmlString(false));
    });
    log.LogInformation("Sent the keys of customer {Customer}", agent.CustomerId);
    return Results.Json(new
    {
        Status = 200,
        Message = "OK",
        Data = new
        {
            PublicKey = (string)null,
            PrivateKey = EncryptWithPassword(agent.Password, keys.Private),
            SiteKey = (string)null,
            StrongPublicKey = EncryptWithPassword(agent.Password, keys.Strong),
            WeakPublicKey = keys.Weak,
        },
    });
});

agentsApi.MapGet("/{agentGuid}/Devices", (string agentGuid, HttpRequest request) =>
{
    log.LogInformation("Devices of {Agent}", agentGuid);
    return Authenticated(request, agentGuid, out _)
        ? Results.Json(devices.GetOrAdd(agentGuid, _ => new List<JsonNode>()))
        : Results.Unauthorized();
});

agentsApi.MapPost("/{agentGuid}/Devices", async (string agentGuid, HttpRequest request) =>
{
    if (!Authenticated(request, agentGuid, out _))
    {
        return Results.Unauthorized();
    }

    var batch = (await ReadJson(request)) as JsonArray ?? new JsonArray();
    string[] required = { "ReadTime", "IPAddress", "MacAddress" };
    var invalid = batch.FirstOrDefault(device => required.Any(member => device?[member] == null));
    if (invalid != null)
    {
        log.LogWarning("Rejected a batch of {Count} devices from {Agent}: a device lacks a required member", batch.Count, agentGuid);
        return Results.Json("A device lacks one of the required members " + string.Join(", ", required), statusCode: 400);
    }

    var kept = devices.GetOrAdd(agentGuid, _ => new List<JsonNode>());
    lock (kept)
    {
        kept.AddRange(batch.Select(device => device.DeepClone()));
    }

    foreach (var device in batch)
    {
        log.LogInformation("Kept device {Address} ({Make} {Model}) of agent {Agent}", (string)device["IPAddress"], (string)device["Make"], (string)device["Model"], agentGuid);
    }

    return Results.Ok();
});

app.Run();

// A refusal still carries the members AgentRegistrationResponse requires, empty.
object RegistrationRefusal(string message) => new { Status = 401, Message = message, AgentGuid = string.Empty, CustomerName = string.Empty, Credentials = (object)null };

object RegistrationAnswer(Agent agent)
{
    var credentials = new { Username = agent.Username, Password = agent.Password };
    return new
    {
        Status = 200,
        Message = "OK",
        AgentGuid = agent.Guid,
        CustomerName = agent.CustomerName,
        CustomerGuid = agent.CustomerId,
        Credentials = credentials,
        IsBlueprint = false,
        Data = new { Client = new { AgentGuid = agent.Guid, CustomerId = agent.CustomerId, IsBlueprint = false, Customer = new { Name = agent.CustomerName } }, Credentials = credentials },
    };
}

bool Authenticated(HttpRequest request, string agentGuid, out Agent agent)
{
    string header = request.Headers.Authorization.ToString();
    agent = null;
    if (!header.StartsWith("Basic ") || !agents.TryGetValue(agentGuid, out var known))
    {
        return false;
    }

    agent = known;
    return Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])) == known.Username + ":" + known.Password;
}

// The site password the agent derives from its customer id.
static string SitePassword(string customerId) =>
    Convert.ToBase64String(SHA1.HashData(Guid.Parse(customerId).ToByteArray()))[..(128 / 6)];

// The agent library's password format: Base64 of salt, IV and AES-256-CBC ciphertext, the key
// derived from the password and salt by PBKDF2 (SHA-1, 1000 iterations).
static string EncryptWithPassword(string password, string text)
{
    byte[] salt = RandomNumberGenerator.GetBytes(16);
    using var aes = Aes.Create();
    aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 32);
    aes.GenerateIV();
    byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
    return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
}

static async Task<JsonNode> ReadJson(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    string text = await reader.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
}

static X509Certificate2 CreateCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(IPAddress.Loopback);
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}

record Agent(string Guid, string Username, string Password, string CustomerId, string CustomerName);
