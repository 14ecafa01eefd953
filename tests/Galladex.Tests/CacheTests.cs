/*
 * Tests the mDNS cache and service profile without a network. SentMessages takes the dispatcher's
 * place and queues every outgoing message. Response builds a reply with PTR, SRV, TXT and A
 * records for one name, and NewCache wires a cache for the roadielink service to lists that
 * collect resolved and removed instances. Cache events can arrive after AddOrUpdate returns, so
 * the tests poll with WaitFor instead of asserting at once.
 */
using System.Collections.Concurrent;
using System.Net;
using Galladex.Discovery.MDNS;
using Xunit;

namespace Galladex.Tests;

public class CacheTests
{
    /// <summary>
    /// The service type given to every cache in NewCache; each Response points from it to one
    /// instance.
    /// </summary>
    private static readonly DomainName Service = "_roadielink._tcp.local";

    // Collects what the cache asks for instead of sending it
    private sealed class SentMessages : IDispatcherService
    {
        /// <summary>
        /// Public so tests can inspect what the cache or profile tried to send.
        /// </summary>
        public readonly ConcurrentQueue<Message> Messages = new();
        public Task<int> DispatchMessageAsync(Message message, bool checkDuplicate = true, IPEndPoint? recipient = null)
        {
            Messages.Enqueue(message);
            // Reports 1 at once without sending anything, so no call waits on a network.
            return Task.FromResult(1);
        }
    }

    private static Message Response(string name, string address, uint ttl, bool authoritative = true)
    {
        // For name "ix-demo" this gives instance ix-demo._roadielink._tcp.local and host
        // ix-demo.local.
        DomainName instance = $"{name}._roadielink._tcp.local", host = $"{name}.local";
        // QR marks the message as a response, and AA sets the authoritative flag that the first
        // test clears.
        var message = new Message { QR = true, AA = authoritative };
        // All four records share one ttl, so a ttl of 0 withdraws the whole instance at once.
        message.AnswerRRs.Add(new ResourceRecord(Service, ttl, new PTRRecord(instance)));
        message.AdditionalRRs.Add(new ResourceRecord(instance, ttl, new SRVRecord(0, 0, 443, host), true));
        message.AdditionalRRs.Add(new ResourceRecord(instance, ttl, new TXTRecord(new[] { "txtvers=1" }), true));
        message.AdditionalRRs.Add(new ResourceRecord(host, ttl, new ARecord(IPAddress.Parse(address)), true));
        return message;
    }

    private static (Cache, List<ResolvedServiceInstance>, List<ResolvedServiceInstance>, SentMessages) NewCache()
    {
        var sent = new SentMessages();
        var cache = new Cache(new MessageDispatcher(sent)) { Services = new[] { Service } };
        // Keeps the cache's lower-level log lines out of the test output.
        cache.SetLoggingLevel(Galladex.Utilities.Logging.LogLevel.Warning);
        var resolved = new List<ResolvedServiceInstance>();
        var removed = new List<ResolvedServiceInstance>();
        // Locked because the events may be raised on another thread while WaitFor reads the list.
        cache.ResolvedServiceInstance += (s, e) => { lock (resolved) resolved.Add(e.ServiceInstance); };
        cache.RemovedServiceInstance += (s, e) => { lock (removed) removed.Add(e.ServiceInstance); };
        return (cache, resolved, removed, sent);
    }

    [Fact]
    public async Task ResponseResolvesInstanceAndNonAuthoritativeIsIgnored()
    {
        var (cache, resolved, _, sent) = NewCache();

        // A response without the authoritative flag must leave no entry for the service type.
        cache.AddOrUpdate(Response("ix-demo", "127.0.0.2", 4500, authoritative: false));
        Assert.False(cache.ContainsKey(Service));

        cache.AddOrUpdate(Response("ix-demo", "127.0.0.2", 4500));
        // Resolution is not synchronous with AddOrUpdate, so the test waits for the event.
        await WebSocketClientTests.WaitFor(() => resolved.Count > 0);

        var instance = Assert.Single(resolved);
        Assert.Equal("ix-demo", instance.HostName);
        Assert.Equal("_roadielink._tcp.local", instance.AdvertisedService);
        Assert.Equal(IPAddress.Parse("127.0.0.2"), Assert.Single(instance.Addresses));
        // The port comes from the SRV record built in Response.
        Assert.Equal(443, instance.Port);
        // a pointer to an instance not resolved (yet) is left out of the resolved instances
        var pointerOnly = new Message { QR = true, AA = true };
        pointerOnly.AnswerRRs.Add(new ResourceRecord(Service, 4500, new PTRRecord("ix-half._roadielink._tcp.local")));
        cache.AddOrUpdate(pointerOnly);
        Assert.Equal("ix-demo", Assert.Single(cache.GetResolvedServiceInstances(Service)).HostName);
        // the missing NSEC records were asked for before the instance was taken as complete
        Assert.Contains(sent.Messages, m => m.Questions.Any(q => q.QTYPE == QType.NSEC && q.QNAME == "ix-demo._roadielink._tcp.local"));
    }

    [Fact]
    public async Task GoodbyeAndExpiryRemoveInstances()
    {
        var (cache, resolved, removed, _) = NewCache();
        var enumeration = new Message { QR = true, AA = true };
        // A PTR from the service enumerator to the service type puts the type itself in the cache.
        enumeration.AnswerRRs.Add(new ResourceRecord(ServiceDescriptor.ServiceEnumerator, 4500, new PTRRecord(Service)));
        cache.AddOrUpdate(enumeration);
        cache.AddOrUpdate(Response("ix-demo", "127.0.0.2", 4500));
        // A 10-second TTL lets this instance expire on its own; the longer wait further down
        // leaves room for it.
        cache.AddOrUpdate(Response("vzx-demo", "127.0.0.3", 10));
        await WebSocketClientTests.WaitFor(() => resolved.Count == 2);

        // A TTL of 0 is an mDNS goodbye, asking for the records to be removed at once.
        cache.AddOrUpdate(Response("ix-demo", "127.0.0.2", 0));

        bool Removed(string name) { lock (removed) return removed.Any(r => r.FQDN == $"{name}._roadielink._tcp.local"); }
        await WebSocketClientTests.WaitFor(() => Removed("ix-demo"));
        // The goodbye for ix-demo must not take vzx-demo along before its own TTL runs out.
        Assert.False(Removed("vzx-demo"));
        Assert.True(cache.ContainsKey(ServiceDescriptor.ServiceEnumerator));   // the service type still has an instance
        await WebSocketClientTests.WaitFor(() => Removed("vzx-demo"), 15000);
        Assert.Empty(cache.GetResolvedServiceInstances(Service));
        Assert.False(cache.ContainsKey(ServiceDescriptor.ServiceEnumerator));   // its last instance took the service type along
    }

    [Fact]
    public async Task ProfileAnswersLeaveOutKnownAnswers()
    {
        var sent = new SentMessages();
        // Built directly instead of through a cache, with the dispatcher swapped for SentMessages
        // so that answers are only queued.
        var profile = new Galladex.Discovery.MDNS.ServiceProfile("ix-demo", "_roadielink._tcp.local", "ix-demo.local", 443, new[] { IPAddress.Loopback }, new[] { "a=1" })
        {
            Dispatcher = new MessageDispatcher(sent)
        };
        // The PTR from the service type to the instance, whose RDATA both queries below send back
        // as a known answer.
        var ptr = profile.Resources.Single(r => r.NAME == Service);

        var known = new Message();
        // The known answer carries the full TTL of 4500, so this question is expected to get no
        // answer.
        known.AddQuestion(new Question(Service, QType.PTR, QClass.IN, false));
        known.AddKnownAnswers(new[] { new ResourceRecord(Service, 4500, ptr.RDATA) });
        profile.AnswerQuestions(known);

        var query = new Message();
        query.AddQuestion(new Question(Service, QType.PTR, QClass.IN, false));
        // 100 of 4500 is below half, 2250, so this known answer does not stop the reply.
        query.AddKnownAnswers(new[] { new ResourceRecord(Service, 100, ptr.RDATA) });   // less than half the TTL left: answer again
        profile.AnswerQuestions(query);

        await WebSocketClientTests.WaitFor(() => sent.Messages.Count == 1);
        // The pause lets a second answer arrive if one were sent, so Assert.Single proves the
        // first query was not answered.
        await Task.Delay(300);   // both answers would be sent by now
        var answer = Assert.Single(sent.Messages);
        // The reply carries only the PTR as an answer and adds the instance's SRV and A records as
        // additional records.
        Assert.Equal(ptr, Assert.Single(answer.AnswerRRs));
        Assert.Contains(answer.AdditionalRRs, r => r.RDATA is SRVRecord && r.NAME == "ix-demo._roadielink._tcp.local");
        Assert.Contains(answer.AdditionalRRs, r => r.RDATA is ARecord);
    }
}
