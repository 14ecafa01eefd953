using System.Net;
using System.Net.NetworkInformation;
using Galladex.Discovery.MDNS;
using Galladex.Transport;
using Galladex.Transport.UDP;
using Xunit;
using ServiceProfile = Galladex.Discovery.MDNS.ServiceProfile;

namespace Galladex.Tests;

/// <summary>
/// Starts DiscoveryManager once for all tests that discover devices (it is static and can be initialised only once),
/// after checking that StartDiscovery before Init does nothing.
/// </summary>
public sealed class DiscoveryFixture
{
    /// <summary>
    /// Every test in the class browses this name; the advertisers register "_roadielink._tcp",
    /// which with the ".local" domain is the same service.
    /// </summary>
    public const string Service = "_roadielink._tcp.local";
    public readonly bool RanBeforeInit;
    /// <summary>
    /// Every advertiser in these tests is bound to loopback, so discovery must listen on the same
    /// adapter to hear them.
    /// </summary>
    public readonly NetworkInterface Loopback = NetworkInformation.GetLoopbackAdapter();

    public DiscoveryFixture()
    {
        // DiscoveryManager is static, so only this one call can test the order of StartDiscovery
        // before Init; it must not start anything.
        DiscoveryManager.StartDiscovery(Service);
        // Read before Init, since Init followed by StartDiscovery makes IsRunning true for the
        // rest of the run.
        RanBeforeInit = DiscoveryManager.IsRunning;
        DiscoveryManager.Init(Loopback);
        DiscoveryManager.StartDiscovery(Service);
    }

    /// <summary>
    /// Announces <paramref name="hostName"/> at <paramref name="address"/> through a started advertiser as a device does, after a goodbye for the
    /// profile announced <paramref name="before"/> once the cache has dropped it.
    /// </summary>
    public static async Task<Makaretu.Dns.ServiceProfile> Announce(Makaretu.Dns.ServiceDiscovery advertiser, string hostName, string address, Makaretu.Dns.ServiceProfile? before = null)
    {
        // Goodbye first, then wait until the cache no longer holds the host name, so the next
        // instance resolved for it can only carry the new address.
        if (before != null)
        {
            advertiser.Unadvertise(before);
            await WebSocketClientTests.WaitFor(() => !DiscoveryManager.GetResolvedServiceInstances(Service).Any(i => i?.HostName == hostName));
        }
        var profile = new Makaretu.Dns.ServiceProfile(hostName, "_roadielink._tcp", 443, new[] { IPAddress.Parse(address) });
        // Advertise lets the advertiser answer queries; Announce also sends the profile unasked,
        // so discovery sees it without waiting for its next query.
        advertiser.Advertise(profile);
        advertiser.Announce(profile);
        return profile;
    }

    /// <summary>
    /// Resolves from the cache if the instance is already known, otherwise waits up to 20 s for the
    /// event; WaitAsync throws TimeoutException after that.
    /// </summary>
    public static async Task<ResolvedServiceInstance> WaitForInstance(string hostName)
    {
        var found = new TaskCompletionSource<ResolvedServiceInstance>();
        // TrySetResult because the instance can be resolved more than once while the handler is
        // attached.
        EventHandler<ResolvedServiceEventArgs> handler = (s, e) => { if (e.ServiceInstance.HostName == hostName) found.TrySetResult(e.ServiceInstance); };
        // Subscribed before the cache is read, so an instance resolved between the two steps is
        // not missed.
        DiscoveryManager.ServiceInstanceResolved += handler;
        try
        {
            var cached = DiscoveryManager.GetResolvedServiceInstances(Service).FirstOrDefault(i => i?.HostName == hostName);
            return cached ?? await found.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            // The event is static: a handler left attached would keep running in every later test.
            DiscoveryManager.ServiceInstanceResolved -= handler;
        }
    }
}

public partial class DiscoveryTests : IClassFixture<DiscoveryFixture>
{
    private readonly DiscoveryFixture fixture;

    public DiscoveryTests(DiscoveryFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void StartDiscoveryBeforeInitOnlyWarns()
    {
        // The call made before Init had to leave discovery stopped, and the call after Init had to
        // start it.
        Assert.False(fixture.RanBeforeInit);
        Assert.True(DiscoveryManager.IsRunning);
    }

    [Fact]
    public async Task FindsDeviceAdvertisedByAnotherImplementation()
    {
        // Only loopback interfaces, so the advertiser's traffic stays on the adapter
        // DiscoveryManager listens on.
        using var mdns = new Makaretu.Dns.MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
        using var advertiser = new Makaretu.Dns.ServiceDiscovery(mdns);
        var profile = new Makaretu.Dns.ServiceProfile("mk-device", "_roadielink._tcp", 8443, new[] { IPAddress.Parse("127.0.0.5") });
        advertiser.Advertise(profile);
        // Started after Advertise and before Announce: announcing needs a running service.
        mdns.Start();
        advertiser.Announce(profile);   // as a device does at start: the next query may be a minute away

        var instance = await DiscoveryFixture.WaitForInstance("mk-device");

        Assert.Equal(8443, instance.Port);
        Assert.Contains(IPAddress.Parse("127.0.0.5"), instance.Addresses);
        Assert.Contains(DiscoveryManager.GetResolvedServiceInstances(DiscoveryFixture.Service), i => i?.HostName == "mk-device");
        mdns.Stop();
    }

    [Fact]
    public async Task FindsDeviceAdvertisedByOwnServiceProfile()
    {
        using var responder = new DiscoveryService(fixture.Loopback);
        // This type takes the full service name and a separate target host, unlike the Makaretu
        // profile.
        var profile = new ServiceProfile("own-device", DiscoveryFixture.Service, "own-device.local", 1443, new[] { IPAddress.Parse("127.0.0.6") }, new[] { "txtvers=1" });
        responder.AddProfile(profile);
        Assert.True(responder.StartService());

        var instance = await DiscoveryFixture.WaitForInstance("own-device");

        Assert.Equal(1443, instance.Port);
        // Assert.Single also checks that no second address or TXT string came from elsewhere.
        Assert.Equal(IPAddress.Parse("127.0.0.6"), Assert.Single(instance.Addresses));
        Assert.Equal("txtvers=1", Assert.Single(instance.TxtRecords));
    }

    [Fact]
    public async Task AMessageLikeOneJustSentIsTakenOnceNoLongerRecent()
    {
        using var service = new DiscoveryService(fixture.Loopback);
        Assert.True(service.StartService());
        // A response with one cache-flush A record, sent and then received again byte for byte.
        var response = new Message { QR = true, AA = true };
        response.AnswerRRs.Add(new ResourceRecord("echo-host.local", 120, new ARecord(IPAddress.Parse("127.0.0.7")), true));
        // The packets from Encode are joined into one buffer, to be fed to OnDataIn as if
        // received.
        byte[] bytes = response.Encode().SelectMany(chunk => chunk).ToArray();

        // Sent late in a second, so that the same bytes from another host 400 ms later arrive in the next one
        while (DateTime.Now.Millisecond is < 800 or > 850)
            await Task.Delay(1);
        await service.SendTestMessageAsync(response);
        // If the send starts at 820 ms into a second, the removal comes near 920 ms and the
        // injected copy near 1220 ms, in the next second.
        await Task.Delay(100);
        service.TryRemoveRecord("echo-host.local");   // whatever its own copy looping back did
        await Task.Delay(300);
        // Same bytes, but from another host and about 400 ms after sending.
        service.OnDataIn(null, new UdpDataTransferEventArgs(TransportResult.Success, bytes, bytes.Length, new IPEndPoint(IPAddress.Parse("127.0.0.8"), 5353)));

        // The record was removed after the loopback copy arrived, so only the injected packet can
        // have cached it again.
        Assert.True(service.Cache.ContainsKey("echo-host.local"));
    }

    [Fact]
    public async Task RespondersWithOneInstanceNameSettleOnTwoNames()
    {
        const string rackService = "_rackctl._tcp.local";
        var srvSeen = new List<(DateTime At, string Instance, int Port)>();
        // Duplicates are kept, because each repeated announcement has the same bytes and Seen
        // counts them.
        using var listener = new Makaretu.Dns.MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { IgnoreDuplicateMessages = false };
        listener.AnswerReceived += (s, e) =>
        {
            lock (srvSeen)
                srvSeen.AddRange(e.Message.Answers.OfType<Makaretu.Dns.SRVRecord>().Select(srv => (DateTime.Now, srv.Name.Labels[0], (int)srv.Port)));
        };
        // AnswerReceived runs on the listener's thread, so every read of srvSeen takes the same
        // lock.
        int Seen(string instance, int port) { lock (srvSeen) return srvSeen.Count(r => r.Instance == instance && r.Port == port); }
        listener.Start();
        using var a = new DiscoveryService(fixture.Loopback);
        using var b = new DiscoveryService(fixture.Loopback);
        var rackA = new ServiceProfile("studio-rack", rackService, "studio-a.local", 8002, new[] { IPAddress.Parse("127.0.0.31") }, new[] { "rack=a" });
        var rackB = new ServiceProfile("studio-rack", rackService, "studio-b.local", 8001, new[] { IPAddress.Parse("127.0.0.32") }, new[] { "rack=b" });
        a.AddProfile(rackA);   // added before the service runs: announced once it does
        Assert.True(a.StartService());
        // Two SRV records with port 8002 mean that both of A's announcements have gone out.
        await WebSocketClientTests.WaitFor(() => Seen("studio-rack", 8002) == 2);
        // B's SRV loses the comparison to A's, whose announcements are over: A must announce again for B to see them
        Assert.True(b.StartService());
        b.AddProfile(rackB);   // added while it runs: announced at once

        // The conflict is settled by renaming B, not A.
        await WebSocketClientTests.WaitFor(() => rackB.InstanceName == "studio-rack (2)");
        // Time for any further announcements and probes, so a later rename would show in the
        // asserts below.
        await Task.Delay(2500);
        Assert.Equal("studio-rack", rackA.InstanceName);   // the later SRV data (port 8002) wins and keeps the name
        Assert.Equal("studio-rack (2)", rackB.InstanceName);

        // The loser announced its old name no more once it had announced the new one
        lock (srvSeen)
        {
            // The first SRV carrying B's new name marks when the rename went out.
            var renamedAt = srvSeen.First(r => r.Instance == "studio-rack (2)").At;
            Assert.DoesNotContain(srvSeen, r => r.Instance == "studio-rack" && r.Port == rackB.Port && r.At > renamedAt);
        }

        // A browser resolves each with its own address, port and TXT
        var answered = new TaskCompletionSource();
        // Attached before the browser queries, so the wait at the end proves that B itself
        // answered.
        rackB.QueryReceived += (s, e) => answered.TrySetResult();
        using var browser = new DiscoveryService(fixture.Loopback);
        var resolved = new System.Collections.Concurrent.ConcurrentDictionary<string, ResolvedServiceInstance>();
        // Keyed by host name, which for these instances is the instance name; a count of two means
        // the names differ.
        browser.ServiceInstanceResolved += (s, e) => resolved[e.ServiceInstance.HostName] = e.ServiceInstance;
        Assert.True(browser.StartService());
        await browser.QueryServicesAsync(rackService);
        await WebSocketClientTests.WaitFor(() => resolved.Count == 2);
        foreach (var rack in new[] { rackA, rackB })
        {
            var instance = resolved[rack.InstanceName];
            Assert.Equal(rack.Port, instance.Port);
            Assert.Equal(rack.Addresses, instance.Addresses);
            Assert.Equal(rack.TxtStrings, instance.TxtRecords);
        }
        await answered.Task.WaitAsync(TimeSpan.FromSeconds(1));

        // Nothing is sent once stopped, although the second announcement of a profile just added is due
        a.AddProfile(new ServiceProfile("late-rack", rackService, "studio-a.local", 8003, new[] { IPAddress.Parse("127.0.0.31") }, new[] { "rack=c" }));
        // The first announcement of the new profile has been seen; the second is still pending
        // when the services stop.
        await WebSocketClientTests.WaitFor(() => Seen("late-rack", 8003) > 0);
        // Console output is captured while stopping, so any exception written there shows up in
        // the assert; restored in finally for the other tests.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            a.StopService();
            b.StopService();
            browser.StopService();
            // Covers the time at which the pending second announcement would have been sent.
            await Task.Delay(1500);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", output.ToString());
    }
}
