using System.Net;
using System.Net.NetworkInformation;
using Galladex.Discovery.MDNS;
using Galladex.Transport;
using Xunit;
using ServiceProfile = Galladex.Discovery.MDNS.ServiceProfile;

namespace Galladex.Tests;

/// <summary>
/// Starts DiscoveryManager once for all tests that discover devices (it is static and can be initialised only once),
/// after checking that StartDiscovery before Init does nothing.
/// </summary>
public sealed class DiscoveryFixture
{
    public const string Service = "_roadielink._tcp.local";
    public readonly bool RanBeforeInit;
    public readonly NetworkInterface Loopback = NetworkInformation.GetLoopbackAdapter();

    public DiscoveryFixture()
    {
        DiscoveryManager.StartDiscovery(Service);
        RanBeforeInit = DiscoveryManager.IsRunning;
        DiscoveryManager.Init(Loopback);
        DiscoveryManager.StartDiscovery(Service);
    }

    public static async Task<ResolvedServiceInstance> WaitForInstance(string hostName)
    {
        var found = new TaskCompletionSource<ResolvedServiceInstance>();
        EventHandler<ResolvedServiceEventArgs> handler = (s, e) => { if (e.ServiceInstance.HostName == hostName) found.TrySetResult(e.ServiceInstance); };
        DiscoveryManager.ServiceInstanceResolved += handler;
        try
        {
            var cached = DiscoveryManager.GetResolvedServiceInstances(Service).FirstOrDefault(i => i?.HostName == hostName);
            return cached ?? await found.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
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
        Assert.False(fixture.RanBeforeInit);
        Assert.True(DiscoveryManager.IsRunning);
    }

    [Fact]
    public async Task FindsDeviceAdvertisedByAnotherImplementation()
    {
        using var mdns = new Makaretu.Dns.MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
        using var advertiser = new Makaretu.Dns.ServiceDiscovery(mdns);
        var profile = new Makaretu.Dns.ServiceProfile("mk-device", "_roadielink._tcp", 8443, new[] { IPAddress.Parse("127.0.0.5") });
        advertiser.Advertise(profile);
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
        var answered = new TaskCompletionSource();
        var profile = new ServiceProfile("own-device", DiscoveryFixture.Service, "own-device.local", 1443, new[] { IPAddress.Parse("127.0.0.6") }, new[] { "txtvers=1" });
        profile.QueryReceived += (s, e) => answered.TrySetResult();
        responder.AddProfile(profile);
        Assert.True(responder.StartService());

        var instance = await DiscoveryFixture.WaitForInstance("own-device");

        Assert.Equal(1443, instance.Port);
        Assert.Equal(IPAddress.Parse("127.0.0.6"), Assert.Single(instance.Addresses));
        Assert.Equal("txtvers=1", Assert.Single(instance.TxtRecords));
        Assert.True(answered.Task.IsCompleted);
    }
}
