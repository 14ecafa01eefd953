/*
 * Drives VZXController against in-process device instances that StandIn.Start loads from vzx.json.
 * Each test uses its own loopback address and host name. Most tests wait for
 * SynchronizationCompleted, change device state with device.Set, and poll controller properties
 * with WaitFor. Outgoing calls are checked in device.Requests, whose entries carry method, id and
 * params fields. The DiscoveryTests part connects by host name through mDNS, including a device
 * whose announced address changes while the controller is connected.
 */
using Galladex.VZXSeriesAPI;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galladex.Tests.WebSocketClientTests;

namespace Galladex.Tests;

public class VZXControllerTests
{
    private static async Task<VZXController> Synchronised(string address, WebSocketScheme scheme = WebSocketScheme.NonSecure)
    {
        // AutoReconnect is off so a test's final disconnect is not followed by reconnection
        // attempts.
        var vzx = new VZXController(Model.VZX8, scheme) { StaticIpAddress = address, Username = "admin", Password = "secret", AutoReconnect = false };
        var synchronised = new TaskCompletionSource();
        // Subscribed before ConnectAsync so a synchronisation that finishes quickly is not missed.
        // The wait is capped at 10 s.
        vzx.SynchronizationCompleted += (s, e) => synchronised.TrySetResult();
        await vzx.ConnectAsync();
        await synchronised.Task.WaitAsync(TimeSpan.FromSeconds(10));
        return vzx;
    }

    [Theory]
    [InlineData(WebSocketScheme.NonSecure)]
    [InlineData(WebSocketScheme.Secure)]
    public async Task ConnectsLogsInSynchronisesAndPollsChanges(WebSocketScheme scheme)
    {
        // await using disposes the device when the test ends.
        await using var device = await StandIn.Start("vzx.json", "vzx-login", "127.0.0.21");
        var zoneNames = new List<string>();

        var vzx = await Synchronised("127.0.0.21", scheme);
        // Subscribed after synchronisation, so only later changes are recorded.
        vzx.Device.Zones[0].Name.ValueChanged += (s, e) => { lock (zoneNames) zoneNames.Add(e.Value); };

        // Login must be the first request and carry id 0.
        var login = device.Requests.First();
        Assert.Equal("login", (string?)login["method"]);
        Assert.Equal(0, (int)login["id"]!);
        Assert.Equal("admin", (string?)login["params"]!["username"]);
        Assert.Equal("Connected to 127.0.0.21", vzx.DeviceStatus);
        Assert.Equal("VZX demo", vzx.Device.Name.GetValue());
        Assert.Equal(-10.0f, vzx.Device.MicInputs[0].Level.GetValue());

        // The controller learns of this only through its getChangeSet polling, so the test waits
        // rather than asserting at once.
        device.Set("device/zones/0/name", "Foyer");
        await WaitFor(() => zoneNames.Contains("Foyer"));
        Assert.Equal("Foyer", vzx.Device.Zones[0].Name.GetValue());
        await vzx.DisconnectAsync();
        Assert.False(vzx.IsSessionActive);
        // getChangeSet polls can still be recorded after logout, so they are skipped when finding
        // the last request.
        Assert.Equal("logout", (string?)device.Requests.Last(r => (string?)r["method"] != "getChangeSet")["method"]);
    }

    [Fact]
    public async Task ReconnectsAndLogsInAgainWhenTheDeviceComesBack()
    {
        var device = await StandIn.Start("vzx.json", "vzx-restart", "127.0.0.27");
        int synchronisations = 0;
        var vzx = new VZXController(Model.VZX8, WebSocketScheme.NonSecure) { StaticIpAddress = "127.0.0.27", Username = "admin", Password = "secret", AutoReconnectInterval = 1 };
        vzx.AutoReconnectInterval = vzx.AutoReconnectInterval;   // read and set back: still 1 s
        // The handler may run on another thread, hence Interlocked.
        vzx.SynchronizationCompleted += (s, e) => Interlocked.Increment(ref synchronisations);
        await vzx.ConnectAsync();
        await WaitFor(() => synchronisations == 1);

        // Disposed by hand mid-test to drop the connection, so it has no await using.
        await device.DisposeAsync();
        await WaitFor(() => vzx.DeviceStatus == "Lost connection to 127.0.0.27. Attempting to reconnect.");
        // The edited name proves that the second synchronisation read the restarted device's
        // state.
        await using var restarted = await StandIn.Start("vzx.json", "vzx-restart", "127.0.0.27", edit: s => s["device/name"] = "VZX restarted");

        await WaitFor(() => synchronisations == 2);
        // The restarted device must see a fresh login.
        await restarted.Received("login");
        Assert.Equal("VZX restarted", vzx.Device.Name.GetValue());
        Assert.Equal("Connected to 127.0.0.27", vzx.DeviceStatus);
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task WrongPasswordDoesNotSynchroniseAndMissingCredentialsDisconnect()
    {
        await using var device = await StandIn.Start("vzx.json", "vzx-deny", "127.0.0.22");
        var vzx = new VZXController(Model.VZX8, WebSocketScheme.NonSecure) { StaticIpAddress = "127.0.0.22", Username = "admin", Password = "wrong", AutoReconnect = false };
        bool synchronised = false;
        vzx.SynchronizationCompleted += (s, e) => synchronised = true;

        await vzx.ConnectAsync();
        await device.Received("login");
        // A synchronisation that never happens cannot be polled for, so the test allows a fixed
        // grace period.
        await Task.Delay(500);
        Assert.False(synchronised);
        // No getChangeSet means polling never started after the refused login.
        Assert.DoesNotContain(device.Requests, r => (string?)r["method"] == "getChangeSet");
        Assert.Null(vzx.Device.Name.GetValue());
        await vzx.DisconnectAsync();

        var anonymous = new VZXController(Model.VZX8, WebSocketScheme.NonSecure) { StaticIpAddress = "127.0.0.22", AutoReconnect = false };
        var statuses = new List<string>();
        anonymous.DeviceStatusChanged += (s, e) => { lock (statuses) statuses.Add(e.Value); };
        await anonymous.ConnectAsync();
        // Without credentials both the session and the connection must end.
        await WaitFor(() => !anonymous.IsSessionActive && !anonymous.IsConnected);
        Assert.Contains("127.0.0.22 is disconnected", statuses);
        // The first controller sent one login, so Single shows the anonymous controller sent none.
        Assert.Single(device.Requests, r => (string?)r["method"] == "login");
    }

    [Fact]
    public async Task SettersAndCommandsReachTheDevice()
    {
        await using var device = await StandIn.Start("vzx.json", "vzx-set", "127.0.0.23");
        var vzx = await Synchronised("127.0.0.23");

        await vzx.Device.Time.MilitaryTime.SetValue(false);
        await vzx.Device.Zones[1].Name.SetValue("A very long zone name");
        await vzx.Device.MicInputs[2].Level.SetValue(25f);
        await vzx.Device.Zones[0].Mix.MicInputs[3].Level.SetValue(-200f);
        await vzx.Device.VirtualMixer.MicInputs[7].EnableAutoMix.SetValue(true);
        await vzx.Device.CloneAuxInputEqConfig(1, 3);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => vzx.Device.CloneMicInputAgcConfig(0, 8));
        Assert.Throws<ArgumentOutOfRangeException>(() => new VZXIndexedProperty<float>(vzx, -1));
        await vzx.Device.MediaPlayers[2].StartMediaPlayback("media/chime.mp3");
        await vzx.Device.MediaPlayers[2].StopMediaPlayback();
        await vzx.Device.Time.SetNtpServers(new[] { "ntp1.local", "ntp2.local" });
        await vzx.Device.StateFlags.ResetCollectedError();
        await vzx.Reboot();

        // Received returns the first request of each method, so these checks need not follow the
        // order of the calls.
        StandIn.AssertParams(await device.Received("setMilitaryTime"), new { militaryTime = false });
        // The name is cut to its first 15 characters.
        StandIn.AssertParams(await device.Received("setZoneName"), new { zoneIndex = 1, name = "A very long zon" });
        // The level of 25 is limited to 10. Further down, -200 becomes -100.
        StandIn.AssertParams(await device.Received("setInputLevel"), new { input = 2, inputType = "Mic", level = 10f });
        StandIn.AssertParams(await device.Received("setZoneInputLevel"), new { zoneIndex = 0, input = 3, inputType = "Mic", level = -100f });
        // Index 7 is sent as "MIC_8".
        StandIn.AssertParams(await device.Received("setAutoMixEnabled"), new { input = "MIC_8", enabled = true });
        StandIn.AssertParams(await device.Received("cloneInputEqConfig"), new { originInput = 1, destinationInput = 3, inputType = "Aux" });
        // The out-of-range destination throws before any request is sent.
        Assert.DoesNotContain(device.Requests, r => (string?)r["method"] == "cloneInputAgcConfig");
        StandIn.AssertParams(await device.Received("startMediaPlayback"), new { player = 2, file = "media/chime.mp3" });
        StandIn.AssertParams(await device.Received("stopMediaPlayback"), new { player = 2 });
        StandIn.AssertParams(await device.Received("setNtpServers"), new { servers = new[] { "ntp1.local", "ntp2.local" } });
        Assert.Equal(JTokenType.Null, (await device.Received("resetCollectedError"))!.Type);
        await device.Received("reboot");
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task MediaFileChangesRaiseEvents()
    {
        await using var device = await StandIn.Start("vzx.json", "vzx-media", "127.0.0.24");
        var vzx = await Synchronised("127.0.0.24");
        int internalChanged = 0, externalChanged = 0;
        vzx.InternalMediaFilesChanged += (s, e) => Interlocked.Increment(ref internalChanged);
        vzx.ExternalMediaFilesChanged += (s, e) => Interlocked.Increment(ref externalChanged);
        // Only populated entries are listed; at the start that is one file.
        Assert.Equal(new[] { "chime.mp3" }, vzx.Device.Storage.GetPopulatedInternalMediaFiles().Select(f => f.Name.GetValue()));

        device.Set("device/storage/internalMediaStorageFiles/1/name", "bell.wav");
        device.Set("device/storage/internalMediaStorageFiles/1/populated", true);
        await WaitFor(() => internalChanged > 0);
        Assert.Equal(new[] { "chime.mp3", "bell.wav" }, vzx.Device.Storage.GetPopulatedInternalMediaFiles().Select(f => f.Name.GetValue()));
        // An internal storage change must not raise the external event.
        Assert.Equal(0, externalChanged);

        device.Set("device/storage/externalDetected", true);
        await WaitFor(() => externalChanged > 0);
        Assert.True(vzx.Device.Storage.ExternalDetected.GetValue());
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task MetersAndWallPanelFollowTheDevice()
    {
        await using var device = await StandIn.Start("vzx.json", "vzx-meters", "127.0.0.28");
        var vzx = await Synchronised("127.0.0.28");
        var changed = new List<string>();
        vzx.Device.MicInputs[0].VU.ValueChanged += (s, e) => { lock (changed) changed.Add($"mic0 {e.Value}"); };
        vzx.Device.AuxInputs[1].VU.ValueChanged += (s, e) => { lock (changed) changed.Add($"aux1 {e.Value}"); };
        vzx.Device.VirtualMixer.VU_Left.ValueChanged += (s, e) => { lock (changed) changed.Add($"left {e.Value}"); };
        vzx.Device.WallPanels[0].Online.ValueChanged += (s, e) => { lock (changed) changed.Add($"panel {e.Value}"); };
        Assert.Equal(-90f, vzx.Device.MicInputs[0].VU.GetValue());
        Assert.False(vzx.Device.WallPanels[0].Online.GetValue());

        // Every other entry stays at -90, the value mic 0 already holds. The test expects only the
        // three changed meters plus the panel to raise events, exactly four.
        var vus = Enumerable.Repeat(-90f, 162).ToArray();
        vus[0] = -12.5f;   // mic 1
        vus[9] = -30f;     // aux 2
        vus[160] = -6f;    // virtual mixer left
        device.Set("device/supermeter/vus", new JArray(vus));
        device.Set("device/wallpanel/0/online", true);
        await WaitFor(() => changed.Count == 4);
        // Events may arrive in any order, so they are sorted before comparing.
        Assert.Equal(new[] { "aux1 -30", "left -6", "mic0 -12.5", "panel True" }, changed.Order());
        Assert.Equal(-30f, vzx.Device.AuxInputs[1].VU.GetValue());
        Assert.Equal(-6f, vzx.Device.VirtualMixer.VU_Left.GetValue());
        Assert.True(vzx.Device.WallPanels[0].Online.GetValue());
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task FaultFlagFollowsItsBit()
    {
        await using var device = await StandIn.Start("vzx.json", "vzx-flags", "127.0.0.25");
        var vzx = await Synchronised("127.0.0.25");
        var fanFail = new List<bool>();
        vzx.Device.StateFlags.FanFailFlag.ValueChanged += (s, e) => { lock (fanFail) fanFail.Add(e.Value); };

        var bits = new bool[64];
        bits[14] = true;   // STFLG_HLP_FAN_FAILURE
        device.Set("device/stateFlags/value", new JArray(bits));
        await WaitFor(() => vzx.Device.StateFlags.FanFailFlag.GetValue() == true);
        // Setting one bit must leave unrelated flags false.
        Assert.False(vzx.Device.StateFlags.AudioMuteFlag.GetValue());

        bits[14] = false;
        device.Set("device/stateFlags/value", new JArray(bits));
        await WaitFor(() => vzx.Device.StateFlags.FanFailFlag.GetValue() == false);
        // Exactly two changes: set, then cleared.
        Assert.Equal(new[] { true, false }, fanFail);
        await vzx.DisconnectAsync();
    }
}

public partial class DiscoveryTests
{
    [Fact]
    public async Task VZXControllerConnectsByHostNameWhenTheInstanceResolves()
    {
        // advertise makes the device announce itself over mDNS. The controller gets only HostName,
        // so it must resolve the address.
        await using var device = await StandIn.Start("vzx.json", "vzx-mdns", "127.0.0.26", advertise: true);
        var vzx = new VZXController(Model.VZX8, WebSocketScheme.Secure) { HostName = "vzx-mdns", Username = "admin", Password = "secret", AutoConnectDelay = 500 };
        var synchronised = new TaskCompletionSource();
        vzx.SynchronizationCompleted += (s, e) => synchronised.TrySetResult();

        // Setting AutoConnect alone starts the connection after AutoConnectDelay, with no
        // ConnectAsync call.
        vzx.AutoConnect = true;

        await synchronised.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // ActiveIpAddress is taken from the resolved announcement.
        Assert.Equal("127.0.0.26", vzx.ActiveIpAddress);
        Assert.Equal("VZX demo", vzx.Device.Name.GetValue());
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task VZXControllerConnectedBeforeDiscoveryConnectsWhenTheInstanceResolves()
    {
        var vzx = new VZXController(Model.VZX8, WebSocketScheme.NonSecure) { HostName = "vzx-late", Username = "admin", Password = "secret" };
        await vzx.ConnectAsync();
        // ConnectAsync runs before any device is announced, so the controller waits for discovery
        // instead of failing.
        Assert.EndsWith("waiting for discovery.", vzx.DeviceStatus);

        await using var device = await StandIn.Start("vzx.json", "vzx-late", "127.0.0.46", advertise: true);
        // The 20 s window leaves time for discovery, connecting and synchronising.
        await WaitFor(() => vzx.Device.Name.GetValue() == "VZX demo", 20000);
        await vzx.DisconnectAsync();
    }

    [Fact]
    public async Task VZXControllerMovesToANewAddressAnnouncedWhileItIsConnected()
    {
        await using var before = await StandIn.Start("vzx.json", "vzx-hop", "127.0.0.43");
        // Two devices share a host name. The second has an edited name, so the test can see which
        // one the controller talks to.
        await using var after = await StandIn.Start("vzx.json", "vzx-hop", "127.0.0.44", edit: s => s["device/name"] = "VZX hopped");
        // The mDNS service is limited to loopback interfaces. The test announces the addresses
        // itself instead of using advertise.
        using var mdns = new Makaretu.Dns.MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback));
        using var advertiser = new Makaretu.Dns.ServiceDiscovery(mdns);
        mdns.Start();
        var oldAddress = await DiscoveryFixture.Announce(advertiser, "vzx-hop", "127.0.0.43");
        var vzx = new VZXController(Model.VZX8, WebSocketScheme.NonSecure) { HostName = "vzx-hop", Username = "admin", Password = "secret", AutoConnectDelay = 500, AutoReconnectInterval = 1 };
        vzx.AutoConnect = true;
        await WaitFor(() => vzx.Device.Name.GetValue() == "VZX demo", 20000);

        // The value returned by the first announcement is passed to the second.
        await DiscoveryFixture.Announce(advertiser, "vzx-hop", "127.0.0.44", oldAddress);
        // The controller is still connected right after the new address is announced.
        Assert.True(vzx.IsConnected);

        await WaitFor(() => vzx.Device.Name.GetValue() == "VZX hopped", 20000);
        Assert.Equal("127.0.0.44", vzx.ActiveIpAddress);
        await vzx.DisconnectAsync();
    }
}
