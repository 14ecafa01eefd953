using Galladex.Discovery.MDNS;
using Galladex.IXSeriesAPI;
using Galladex.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galladex.Tests.WebSocketClientTests;

namespace Galladex.Tests;

public class IXControllerTests
{
    // Polling (a second getChangeSet) starts only once the first change set has been applied
    private static Task Synchronised(RoadieLinkDevice.RoadieLinkDevice device) =>
        WaitFor(() => device.Requests.Count(r => (string?)r["method"] == "getChangeSet") >= 2);

    private static async Task<IXController> Connected(RoadieLinkDevice.RoadieLinkDevice device, string address)
    {
        var ix = new IXController(Model.IX4x4) { StaticIpAddress = address, AutoReconnect = false };
        await ix.ConnectAsync();
        await Synchronised(device);
        return ix;
    }

    [Fact]
    public async Task ConnectsByStaticIpSynchronisesAndPollsChanges()
    {
        await using var device = await StandIn.Start("ix.json", "ix-static", "127.0.0.11");
        var statuses = new List<string>();
        var names = new List<string>();
        var fxLevels = new List<IndexedEventArgs<float>>();
        var ix = new IXController(Model.IX4x4) { StaticIpAddress = "127.0.0.11", AutoReconnect = false };
        // Events may be raised off the test thread, so each list is locked while it is written.
        ix.DeviceStatusChanged += (s, e) => { lock (statuses) statuses.Add(e.Value); };
        ix.Device.Channel[0].Name.ValueChanged += (s, e) => { lock (names) names.Add(e.Value); };
        ix.Device.MicInput[1].FxSendLevel.ValueChangedWithIndex += (s, e) => { lock (fxLevels) fxLevels.Add(e); };

        await ix.ConnectAsync();
        await Synchronised(device);

        Assert.True(ix.IsConnected);
        Assert.Equal("IX demo", ix.Device.Name.GetValue());
        Assert.Contains("Attempting to connect to 127.0.0.11", statuses);
        Assert.Contains("Connected to 127.0.0.11", statuses);
        Assert.Equal("IX-4:4", ix.Device.Model.GetValue());
        Assert.Equal(-10.5f, ix.Device.MicInput[0].Level.GetValue());
        Assert.Equal("48kHz", ix.Device.SampleRate.ToString());

        device.Set("device/channel/0/name", "Stage left");
        // Index 1 of this array is the value that MicInput[1].FxSendLevel follows, raised with
        // that index through ValueChangedWithIndex.
        device.Set("device/fx/inputLevel", new JArray(0.0, -3.5, -10.0, -20.0));

        await WaitFor(() => names.Contains("Stage left"));
        await WaitFor(() => fxLevels.Any(e => e.Index == 1 && e.Value == -3.5f));
        // "Channel 1" comes first because loading the initial state raises ValueChanged too, then
        // the polled change follows.
        Assert.Equal(new[] { "Channel 1", "Stage left" }, names);
        Assert.Equal(-3.5f, ix.Device.MicInput[1].FxSendLevel.GetValue());

        await ix.DisconnectAsync();
        Assert.False(ix.IsSessionActive);
        Assert.False(ix.IsConnected);
        Assert.Equal("127.0.0.11 is disconnected", statuses.Last());
    }

    [Fact]
    public async Task ModelMismatchDisconnects()
    {
        await using var device = await StandIn.Start("ix.json", "ix-other", "127.0.0.12", edit: s => s["device/model"] = "IX-8:8");
        var ix = new IXController(Model.IX4x4) { StaticIpAddress = "127.0.0.12", AutoReconnect = false };

        await ix.ConnectAsync();

        // ConnectAsync returns before the model check ends the session, so the test waits for both
        // flags to drop.
        await WaitFor(() => !ix.IsConnected && !ix.IsSessionActive);
        Assert.StartsWith("Remote device does not match", ix.DeviceStatus);
        Assert.Contains("Expected: IX-4:4 - Actual: IX-8:8", ix.DeviceStatus);
    }

    [Fact]
    public async Task SettersAndCommandsReachTheDevice()
    {
        await using var device = await StandIn.Start("ix.json", "ix-set", "127.0.0.13");
        var ix = await Connected(device, "127.0.0.13");

        // The assertions below expect 60, 10 and -80 where 75, 20 and -100 are set here, so these
        // values do not reach the device as given.
        await ix.Device.Name.SetValue("Hall");
        await ix.Device.MicInput[0].Gain.SetValue(75f);
        await ix.Device.MicInput[2].FxSendLevel.SetValue(20f);
        await ix.Device.Mixer.Crosspoint[1, 2].Level.SetValue(-100f);
        await ix.Device.Presets.RecallPreset(PresetSlotName.Slot2);   // empty slot: nothing is sent
        await ix.Device.Presets.RecallPreset(PresetSlotName.Slot1);
        await ix.Device.Presets.StorePreset(PresetSlotName.Slot3);
        await ix.Device.Presets.SetPresetTitle(PresetSlotName.Slot3, "Music");
        await ix.Device.SetSampleRate(SampleRates.Sr96);
        await ix.Device.Channel[1].ArrayProcessing.SetPolarity(DspPolarity.Inverting);
        await ix.Device.Status.SetCollectedErrorHold(true);
        await ix.Device.Status.ResetCollectedError();
        await ix.Reboot();

        StandIn.AssertParams(await device.Received("setName"), new { value = "Hall" });
        StandIn.AssertParams(await device.Received("setMicInputGain"), new { channelIndex = 0, gain = 60f });
        StandIn.AssertParams(await device.Received("setFxInputLevel"), new { inputIndex = 2, level = 10f });
        StandIn.AssertParams(await device.Received("setInputMixerCrosspointLevel"), new { inputIndex = 1, outputIndex = 2, level = -80f });
        StandIn.AssertParams(await device.Received("recallPreset"), new { slot = "SLOT_1" });
        // One recallPreset request in all shows that the empty Slot2 sent nothing.
        Assert.Single(device.Requests, r => (string?)r["method"] == "recallPreset");
        StandIn.AssertParams(await device.Received("storePreset"), new { slot = "SLOT_3" });
        StandIn.AssertParams(await device.Received("setPresetTitle"), new { slot = "SLOT_3", title = "Music" });
        StandIn.AssertParams(await device.Received("setSampleRate"), new { rate = "SR_96" });
        StandIn.AssertParams(await device.Received("setArrayPolarity"), new { channelIndex = 1, polarity = "INVERTING" });
        StandIn.AssertParams(await device.Received("setIsCollectedErrorHold"), new { value = true });
        // resetCollectedError carries null params rather than an empty object.
        Assert.Equal(JTokenType.Null, (await device.Received("resetCollectedError"))!.Type);
        await device.Received("reboot");
        // A rate string that names no known sample rate is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => ix.Device.SampleRate.SetValue("44kHz"));
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task FaultFlagsFollowTheirBitsAndMasksSendCommands()
    {
        await using var device = await StandIn.Start("ix.json", "ix-flags", "127.0.0.14");
        var ix = await Connected(device, "127.0.0.14");
        var mainsFault = new List<bool>();
        ix.Device.Status.MainsFaultFlag.ValueChanged += (s, e) => { lock (mainsFault) mainsFault.Add(e.Value); };

        // The state flags are an array of 80 booleans, each fault flag reading its own bit or
        // bits.
        var bits = Enumerable.Repeat(false, 80).ToArray();
        bits[17] = true;   // MAINS_BAD, one of the two bits of MainsFault
        device.Set("device/stateFlags/value", new JArray(bits));
        await WaitFor(() => ix.Device.Status.MainsFaultFlag.GetValue() == true);
        Assert.False(ix.Device.Status.FanFailFlag.GetValue());

        bits[16] = true;   // MAINS_FAIL as well: still one fault, no second event
        device.Set("device/stateFlags/value", new JArray(bits));
        bits[16] = bits[17] = false;
        // Pause so the state with both bits set is polled before both are cleared again.
        await Task.Delay(300);
        device.Set("device/stateFlags/value", new JArray(bits));
        await WaitFor(() => ix.Device.Status.MainsFaultFlag.GetValue() == false);
        // Only two events: the second bit of the same fault did not raise another.
        Assert.Equal(new[] { true, false }, mainsFault);

        await ix.Device.Status.MainsFaultMask.SetValue(true);
        // One mask covering two bits sends one setIsDeviceStateFlagCollected per bit, MAINS_FAIL
        // first and MAINS_BAD second.
        await WaitFor(() => device.Requests.Count(r => (string?)r["method"] == "setIsDeviceStateFlagCollected") == 2);
        var masks = device.Requests.Where(r => (string?)r["method"] == "setIsDeviceStateFlagCollected").Select(r => r["params"]).ToList();
        StandIn.AssertParams(masks[0], new { index = "MAINS_FAIL", value = true });
        StandIn.AssertParams(masks[1], new { index = "MAINS_BAD", value = true });
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task DspBlocksMetersAndMasksUseTheirOwnKeysAndItems()
    {
        await using var device = await StandIn.Start("ix.json", "ix-dsp", "127.0.0.19");
        var ix = await Connected(device, "127.0.0.19");
        var mic = ix.Device.MicInput[2];
        var fired = new List<string>();
        mic.Compressor.Threshold.ValueChanged += (s, e) => { lock (fired) fired.Add("compressor"); };
        mic.AGC.Threshold.ValueChanged += (s, e) => { lock (fired) fired.Add("agc"); };
        mic.NoiseGate.Threshold.ValueChanged += (s, e) => { lock (fired) fired.Add("noiseGate"); };
        mic.PilotDetection.Threshold.ValueChanged += (s, e) => { lock (fired) fired.Add("pilotDetection"); };
        // These initial values come from ix.json and are in place once synchronised.
        Assert.Equal(-30f, mic.AGC.Threshold.GetValue());
        Assert.Equal(0f, ix.Device.NetInput[1].FxSendLevel.GetValue());

        device.Set("device/micInput/2/compressor/threshold", -12.0);
        // The meter array holds 0, -1, ..., -79, so each reading names its index: the expected -48
        // and -51 put compressor gain reduction of MicInput n at index 48 + n, and -35 puts the
        // AGC reading of MicInput 3 at index 35.
        device.Set("device/supermeter/vus", new JArray(Enumerable.Range(0, 80).Select(i => (float)-i)));
        await WaitFor(() => fired.Count > 0 && ix.Device.MicInput[0].Compressor.GainReduction.GetValue() == -48f);
        Assert.Equal(-51f, ix.Device.MicInput[3].Compressor.GainReduction.GetValue());
        Assert.Equal(-35f, ix.Device.MicInput[3].AGC.GainReduction.GetValue());
        // Only the compressor handler fired, so the other blocks' thresholds read keys of their
        // own, not the compressor's.
        Assert.Equal(new[] { "compressor" }, fired);
        Assert.Equal(-12f, mic.Compressor.Threshold.GetValue());

        // Negative channel or item indices are refused when the property is built.
        Assert.Throws<ArgumentOutOfRangeException>(() => new IXChannelProperty<float>(ix, -1));
        Assert.Throws<ArgumentOutOfRangeException>(() => new IXChannelArrayItemProperty<float>(ix, 0, -1));
        await ix.Device.Status.SoftwareErrorMask.SetValue(true);
        // SoftwareErrorMask sets at least the WATCHDOG_HELPER flag, which is what this waits for
        // among its requests.
        await WaitFor(() => device.Requests.Any(r => (string?)r["method"] == "setIsDeviceStateFlagCollected" && (string?)r["params"]!["index"] == "WATCHDOG_HELPER"));
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task ReconnectsToTheSameStaticAddressWhenTheDeviceComesBack()
    {
        var device = await StandIn.Start("ix.json", "ix-restart", "127.0.0.16");
        var statuses = new List<string>();
        // AutoReconnect keeps its default here, with a one-second retry interval so the restart is
        // picked up quickly.
        var ix = new IXController(Model.IX4x4) { StaticIpAddress = "127.0.0.16", AutoReconnectInterval = 1 };
        ix.AutoReconnectInterval = ix.AutoReconnectInterval;   // read and set back: still 1 s
        ix.DeviceStatusChanged += (s, e) => { lock (statuses) statuses.Add(e.Value); };
        await ix.ConnectAsync();
        await Synchronised(device);

        await device.DisposeAsync();
        await WaitFor(() => statuses.Contains("Lost connection to 127.0.0.16. Attempting to reconnect."));
        await using var restarted = await StandIn.Start("ix.json", "ix-restart", "127.0.0.16", edit: s => s["device/name"] = "IX restarted");

        await WaitFor(() => ix.Device.Name.GetValue() == "IX restarted");
        Assert.Equal("Connected to 127.0.0.16", ix.DeviceStatus);
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task ConnectWithoutAddressOrWithInvalidAddressOnlyReportsStatus()
    {
        // Neither StaticIpAddress nor HostName is set, so ConnectAsync only reports the status and
        // starts no session.
        var ix = new IXController(Model.IX4x4) { AutoReconnect = false };
        await ix.ConnectAsync();
        Assert.Equal("No static IP address or hostname specified. Cannot continue!", ix.DeviceStatus);
        Assert.False(ix.IsSessionActive);

        // An octet above 255 makes the address unparsable, which is reported the same way.
        ix.StaticIpAddress = "300.1.2.3";
        await ix.ConnectAsync();
        Assert.Equal("'300.1.2.3' is an invalid IP address. Cannot continue!", ix.DeviceStatus);
        Assert.False(ix.IsSessionActive);
        Assert.False(ix.IsConnected);
    }

    [Fact]
    public async Task RefusedConnectEndsTheSessionAndALaterConnectSucceeds()
    {
        var ix = new IXController(Model.IX4x4) { StaticIpAddress = "127.0.0.20", AutoReconnect = false };
        await ix.ConnectAsync();   // nothing listens there yet: refused
        await WaitFor(() => !ix.IsSessionActive);
        // A refused connection is reported with the timed-out message, and the session ends
        // without a retry.
        Assert.Equal("Connection attempt to 127.0.0.20 timed out.\nPlease check the device and network connections then try again.", ix.DeviceStatus);

        await using var device = await StandIn.Start("ix.json", "ix-refused", "127.0.0.20");
        await ix.ConnectAsync();
        await Synchronised(device);
        await ix.DisconnectAsync();
    }
}

public partial class DiscoveryTests
{
    [Fact]
    public async Task IXControllerConnectsByHostNameWhenTheInstanceResolves()
    {
        await using var device = await StandIn.Start("ix.json", "ix-mdns", "127.0.0.15", advertise: true);
        // No ConnectAsync is called: setting AutoConnect starts connecting after AutoConnectDelay
        // milliseconds.
        var ix = new IXController(Model.IX4x4) { HostName = "ix-mdns", AutoConnectDelay = 500 };

        ix.AutoConnect = true;

        // A 20-second limit leaves room for mDNS resolution before the connection.
        await WaitFor(() => ix.Device.Name.GetValue() == "IX demo", 20000);
        // The address used is the one taken from the resolved instance.
        Assert.Equal("127.0.0.15", ix.ActiveIpAddress);
        Assert.Equal("Connected to 127.0.0.15", ix.DeviceStatus);
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task IXControllerConnectedBeforeDiscoveryConnectsWhenTheInstanceResolves()
    {
        // ConnectAsync before any device is advertised returns at once with a waiting status and
        // connects later when the instance resolves.
        var ix = new IXController(Model.IX4x4) { HostName = "ix-late" };
        await ix.ConnectAsync();
        Assert.EndsWith("waiting for discovery.", ix.DeviceStatus);

        await using var device = await StandIn.Start("ix.json", "ix-late", "127.0.0.45", advertise: true);
        await WaitFor(() => ix.Device.Name.GetValue() == "IX demo", 20000);
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task IXControllerFollowsItsDeviceToANewAddress()
    {
        // Disposed by hand below, which sends the mDNS goodbye this test depends on.
        var device = await StandIn.Start("ix.json", "ix-moving", "127.0.0.17", advertise: true);
        var removed = new TaskCompletionSource();
        // Filtered by host name because DiscoveryManager is shared with the other tests and may
        // report their devices.
        EventHandler<ResolvedServiceEventArgs> onRemoved = (s, e) => { if (e.ServiceInstance.HostName == "ix-moving") removed.TrySetResult(); };
        DiscoveryManager.ServiceInstanceRemoved += onRemoved;
        var ix = new IXController(Model.IX4x4) { HostName = "ix-moving", AutoConnectDelay = 500, AutoReconnectInterval = 1 };
        ix.AutoConnect = true;
        await WaitFor(() => ix.Device.Name.GetValue() == "IX demo", 20000);

        await device.DisposeAsync();   // says goodbye over mDNS
        await removed.Task.WaitAsync(TimeSpan.FromSeconds(5));
        DiscoveryManager.ServiceInstanceRemoved -= onRemoved;
        // Waiting until the cache has dropped the instance makes the next announcement a new
        // resolution, not an update.
        await WaitFor(() => !DiscoveryManager.GetResolvedServiceInstances(DiscoveryFixture.Service).Any(i => i?.HostName == "ix-moving"));
        await using var moved = await StandIn.Start("ix.json", "ix-moving", "127.0.0.18", advertise: true, edit: s => s["device/name"] = "IX moved");

        await WaitFor(() => ix.Device.Name.GetValue() == "IX moved", 20000);
        Assert.Equal("127.0.0.18", ix.ActiveIpAddress);
        await ix.DisconnectAsync();
    }

    [Fact]
    public async Task IXControllerMovesToANewAddressAnnouncedWhileItIsConnected()
    {
        await using var before = await StandIn.Start("ix.json", "ix-hop", "127.0.0.41");
        await using var after = await StandIn.Start("ix.json", "ix-hop", "127.0.0.42", edit: s => s["device/name"] = "IX hopped");
        using var mdns = new Makaretu.Dns.MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback));
        using var advertiser = new Makaretu.Dns.ServiceDiscovery(mdns);
        mdns.Start();
        // The returned profile is kept so the next announcement can first say goodbye for this
        // address.
        var oldAddress = await DiscoveryFixture.Announce(advertiser, "ix-hop", "127.0.0.41");
        var ix = new IXController(Model.IX4x4) { HostName = "ix-hop", AutoConnectDelay = 500, AutoReconnectInterval = 1 };
        ix.AutoConnect = true;
        await WaitFor(() => ix.Device.Name.GetValue() == "IX demo", 20000);

        // The device takes a new address, announced while its connection at the old one is still up
        await DiscoveryFixture.Announce(advertiser, "ix-hop", "127.0.0.42", oldAddress);
        // Announce has waited for the old instance to leave the cache, yet the connection to the
        // old address is still up at this point.
        Assert.True(ix.IsConnected);

        await WaitFor(() => ix.Device.Name.GetValue() == "IX hopped", 20000);
        Assert.Equal("127.0.0.42", ix.ActiveIpAddress);
        await ix.DisconnectAsync();
    }
}
