// Stand-in for a Galladex device (IX / VZX series). A real device is hardware that cannot be had here:
// this plain stand-in only answers the roadielink WebSocket protocol from a flat JSON state file of db keys
// and advertises itself over mDNS on loopback, so that the library's controllers can run. It holds no device logic.
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Makaretu.Dns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RoadieLinkDevice;

public sealed class RoadieLinkDevice : IAsyncDisposable
{
    public const string Path = "/roadielink/v1";
    public const string ServiceType = "_roadielink._tcp";

    private readonly Dictionary<string, (JToken Value, long Version)> state = new();
    private readonly object stateLock = new();
    private long version;
    private WebApplication? app;
    private MulticastService? mdns;
    private ServiceDiscovery? discovery;

    public RoadieLinkDevice(JObject initialState, string hostName, IPAddress address, string username = "admin", string password = "admin")
    {
        HostName = hostName;
        Address = address;
        Username = username;
        Password = password;
        foreach (var property in initialState.Properties())
            state[property.Name] = (property.Value, 0);
    }

    public static RoadieLinkDevice FromFile(string stateFile, string hostName, IPAddress address, string username = "admin", string password = "admin") =>
        new(JObject.Parse(File.ReadAllText(stateFile)), hostName, address, username, password);

    public string HostName { get; }
    public IPAddress Address { get; }
    public string Username { get; }
    public string Password { get; }

    /// <summary>
    /// Cancelled when the server is asked to stop (Ctrl+C, SIGTERM).
    /// </summary>
    public CancellationToken Stopping => app?.Lifetime.ApplicationStopping ?? CancellationToken.None;

    /// <summary>
    /// Every request received, in order (login password masked).
    /// </summary>
    public ConcurrentQueue<JObject> Requests { get; } = new();

    /// <summary>
    /// Changes a key, so that the next change set of every connection carries it.
    /// </summary>
    public void Set(string key, JToken value)
    {
        lock (stateLock)
            state[key] = (value, ++version);
    }

    public async Task StartAsync(bool advertise = true)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var certificate = CreateCertificate(HostName);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(Address, 80);
            kestrel.Listen(Address, 443, listen => listen.UseHttps(certificate));
        });
        app = builder.Build();
        app.UseWebSockets();
        app.Map(Path, async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            string? subProtocol = context.WebSockets.WebSocketRequestedProtocols.Contains("json") ? "json" : null;
            using var socket = await context.WebSockets.AcceptWebSocketAsync(subProtocol);
            using var session = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, Stopping);   // a stopping device drops its sessions
            await ServeAsync(socket, session.Token);
        });
        await app.StartAsync();

        if (advertise)
        {
            mdns = new MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
            discovery = new ServiceDiscovery(mdns);
            var profile = new ServiceProfile(HostName, ServiceType, 443, new[] { Address });
            discovery.Advertise(profile);
            mdns.Start();
            discovery.Announce(profile);
        }
        Console.WriteLine($"{HostName}: serving ws://{Address}:80{Path} and wss://{Address}:443{Path}{(advertise ? $", advertised as {HostName}.{ServiceType}.local" : "")}");
    }

    public async Task StopAsync()
    {
        discovery?.Unadvertise();   // goodbye: a stopped device leaves every cache at once
        discovery?.Dispose();
        mdns?.Stop();
        mdns?.Dispose();
        mdns = null;
        discovery = null;
        if (app != null)
        {
            await app.StopAsync();
            await app.DisposeAsync();
            app = null;
        }
    }

    public ValueTask DisposeAsync() => new(StopAsync());

    private async Task ServeAsync(WebSocket socket, CancellationToken token)
    {
        long seen = -1;   // change-set version this connection has; -1: nothing yet
        var buffer = new byte[16384];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var text = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, token);
                    text.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }

                var request = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                string reply = Answer(request, ref seen);
                await socket.SendAsync(Encoding.UTF8.GetBytes(reply), WebSocketMessageType.Text, true, token);
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex is WebSocketException) { }
    }

    private string Answer(JObject request, ref long seen)
    {
        string method = (string?)request["method"] ?? "";
        JToken id = request["id"] ?? JValue.CreateNull();
        JToken parameters = request["params"] ?? JValue.CreateNull();

        var logged = (JObject)request.DeepClone();
        if (method == "login" && logged["params"] is JObject loginParams && loginParams.ContainsKey("password"))
            loginParams["password"] = "***";
        Requests.Enqueue(logged);
        if (method != "getChangeSet")   // polled ten times a second: printing them would drown the rest
            Console.WriteLine($"{HostName} received: {logged.ToString(Formatting.None)}");

        JObject reply;
        switch (method)
        {
            case "getChangeSet":
                var changes = new JObject();
                lock (stateLock)
                {
                    foreach (var (key, entry) in state)
                    {
                        if (entry.Version > seen)
                            changes[key] = entry.Value.DeepClone();
                    }
                    seen = version;
                }
                reply = new JObject { ["id"] = id, ["method"] = method, ["result"] = changes };
                break;
            case "login":
                bool ok = (string?)parameters["username"] == Username && (string?)parameters["password"] == Password;
                reply = new JObject { ["id"] = id, ["result"] = ok };
                break;
            default:
                reply = new JObject { ["id"] = id, ["method"] = method, ["params"] = parameters };
                break;
        }
        return reply.ToString(Formatting.None);
    }

    private static X509Certificate2 CreateCertificate(string hostName)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={hostName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(hostName);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
