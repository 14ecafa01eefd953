using System.Collections.Generic;
using System.Linq;
using System.Net;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A service instance whose SRV, TXT and address records have been resolved.
/// </summary>
public class ResolvedServiceInstance
{
    /// <summary>
    /// This leaves the defaults: empty strings, the root name, no addresses or TXT strings, and
    /// port 0.
    /// </summary>
    public ResolvedServiceInstance()
    {
    }

    public ResolvedServiceInstance(string advertisedService, string hostName, DomainName fqdn, IEnumerable<IPAddress> addresses, ushort port, IEnumerable<string> txtRecords)
    {
        AdvertisedService = advertisedService;
        HostName = hostName;
        FQDN = fqdn;
        // The sequences are copied, so later changes to the caller's collections do not show here.
        Addresses = addresses.ToList();
        Port = port;
        TxtRecords = txtRecords.ToList();
    }

    /// <summary>
    /// The service type, e.g. _roadielink._tcp.local
    /// </summary>
    public string AdvertisedService { get; } = string.Empty;

    /// <summary>
    /// The first label of the instance name
    /// </summary>
    public string HostName { get; } = string.Empty;

    public DomainName FQDN { get; } = DomainName.Root;
    public IEnumerable<IPAddress> Addresses { get; } = Enumerable.Empty<IPAddress>();
    public ushort Port { get; }
    public IEnumerable<string> TxtRecords { get; } = Enumerable.Empty<string>();
}

public static class ServiceDescriptor
{
    /// <summary>
    /// The DNS-SD service type enumeration name (RFC 6763 9).
    /// </summary>
    public static readonly DomainName ServiceEnumerator = new DomainName("_services._dns-sd._udp.local");
}
