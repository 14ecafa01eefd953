// Stand-in for a Galladex device: command line front end of RoadieLinkDevice (see RoadieLinkDevice.cs).
// Options: --state <file> --hostname <name> --address <ip> --username <name> --password <secret>
// A line "key=<json value>" on standard input changes that key for the next change set.
using System.Net;
using Newtonsoft.Json.Linq;

var options = new Dictionary<string, string>
{
    ["--state"] = Path.Combine(AppContext.BaseDirectory, "ix.json"),
    ["--hostname"] = "ix-demo",
    ["--address"] = "127.0.0.1",
    ["--username"] = "admin",
    ["--password"] = "admin"
};
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!options.ContainsKey(args[i]))
    {
        Console.Error.WriteLine($"Unknown option {args[i]}. Options: {string.Join(" ", options.Keys)}");
        return 2;
    }
    options[args[i]] = args[i + 1];
}

await using var device = RoadieLinkDevice.RoadieLinkDevice.FromFile(options["--state"], options["--hostname"], IPAddress.Parse(options["--address"]), options["--username"], options["--password"]);
await device.StartAsync();

_ = Task.Run(() =>
{
    string? line;
    while ((line = Console.ReadLine()) != null)
    {
        int equals = line.IndexOf('=');
        if (equals <= 0)
            continue;
        try
        {
            device.Set(line[..equals].Trim(), JToken.Parse(line[(equals + 1)..]));
            Console.WriteLine($"{device.HostName}: set {line.Trim()}");
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"{device.HostName}: cannot set {line}: {ex.Message}");
        }
    }
});
try
{
    await Task.Delay(Timeout.Infinite, device.Stopping);   // Ctrl+C or SIGTERM
}
catch (OperationCanceledException) { }
return 0;
