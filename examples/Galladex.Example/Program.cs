// The control system's part: discover an IX amplifier and a VZX device by host name over mDNS,
// connect, read and print a few values, follow one change on each, set one value on each, disconnect.
// Usage: Galladex.Example [ixHostName] [vzxHostName] [ixModel] [vzxUsername] [vzxPassword]
using Galladex.Discovery.MDNS;
using Galladex.IXSeriesAPI;
using Galladex.Utilities.Logging;
using Galladex.VZXSeriesAPI;

// Reads the command-line arguments with fallbacks, starts mDNS discovery and builds one controller
// per device, which connects itself once AutoConnect is switched on. Completion sources turn
// controller events into tasks that can be awaited: the first pair signals synchronisation, the
// second a name change. Handlers are attached before AutoConnect so that early events are caught,
// and each wait is limited to 30 seconds.
string ixHost = args.ElementAtOrDefault(0) ?? "ix-demo";
string vzxHost = args.ElementAtOrDefault(1) ?? "vzx-demo";
var ixModel = Enum.Parse<Galladex.IXSeriesAPI.Model>(args.ElementAtOrDefault(2) ?? nameof(Galladex.IXSeriesAPI.Model.IX4x4));
string username = args.ElementAtOrDefault(3) ?? "admin";
string password = args.ElementAtOrDefault(4) ?? "admin";

DiscoveryManager.Init();
DiscoveryManager.SetLoggingLevel(LogLevel.Warning);
DiscoveryManager.StartDiscovery("_roadielink._tcp.local");

var ix = new IXController(ixModel) { HostName = ixHost, AutoConnectDelay = 500 };
var vzx = new VZXController(Galladex.VZXSeriesAPI.Model.VZX8, WebSocketScheme.Secure) { HostName = vzxHost, Username = username, Password = password, AutoConnectDelay = 500 };
ix.SetLoggingLevel(LogLevel.Warning);
vzx.SetLoggingLevel(LogLevel.Warning);

// TrySetResult is used on these sources because the events can fire more than once, and a second
// SetResult would throw.
var ixSynchronised = new TaskCompletionSource();
var vzxSynchronised = new TaskCompletionSource();
var ixChanged = new TaskCompletionSource();
var vzxChanged = new TaskCompletionSource();
ix.DeviceStatusChanged += (s, e) => Console.WriteLine($"[IX {ixHost}] {e.Value}");
vzx.DeviceStatusChanged += (s, e) => Console.WriteLine($"[VZX {vzxHost}] {e.Value}");
vzx.SynchronizationCompleted += (s, e) => vzxSynchronised.TrySetResult();
ix.Device.Model.ValueChanged += (s, e) => ixSynchronised.TrySetResult();   // the first change set carries the model

// This is set only after every handler is attached, so events from the first connection are not
// missed.
ix.AutoConnect = true;
vzx.AutoConnect = true;

var timeout = TimeSpan.FromSeconds(30);
// If either device is not synchronised within the timeout, WaitAsync throws a TimeoutException and
// the values below are never read.
await Task.WhenAll(ixSynchronised.Task, vzxSynchronised.Task).WaitAsync(timeout);
Console.WriteLine($"[IX {ixHost}] name: {ix.Device.Name.GetValue()}, model: {ix.Device.Model.GetValue()}, channel 1: {ix.Device.Channel[0].Name.GetValue()}, gain {ix.Device.Channel[0].AmpGainInDb.GetValue()} dB");
Console.WriteLine($"[VZX {vzxHost}] name: {vzx.Device.Name.GetValue()}, firmware: {vzx.Device.FirmwareVersion.GetValue()}, zone 1: {vzx.Device.Zones[0].Name.GetValue()}, level {vzx.Device.Zones[0].Mix.MainLevel.GetValue()} dB");

// These handlers are attached only after synchronisation and the reads, so only a name change
// after that point completes the second wait.
ix.Device.Channel[0].Name.ValueChanged += (s, e) => { Console.WriteLine($"[IX {ixHost}] channel 1 name changed: {e.Value}"); ixChanged.TrySetResult(); };
vzx.Device.Zones[0].Name.ValueChanged += (s, e) => { Console.WriteLine($"[VZX {vzxHost}] zone 1 name changed: {e.Value}"); vzxChanged.TrySetResult(); };

// These writes change gain and level, not names, so their handlers do not fire and they do not
// complete the change wait.
await ix.Device.Channel[0].AmpGainInDb.SetValue(-6f);
await vzx.Device.Zones[0].Mix.MainLevel.SetValue(-12f);
Console.WriteLine("Both devices synchronised; waiting for a change on each");

await Task.WhenAll(ixChanged.Task, vzxChanged.Task).WaitAsync(timeout);

await ix.DisconnectAsync();
await vzx.DisconnectAsync();
DiscoveryManager.StopDiscovery();
Console.WriteLine("Done");
