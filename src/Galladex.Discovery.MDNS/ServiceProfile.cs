using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Galladex.Utilities;
using Galladex.Utilities.Logging;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// Carries the answer message that this profile sent in response to a query.
/// </summary>
public class QueryReceivedEventArgs : EventArgs
{
    public QueryReceivedEventArgs(Message message)
    {
        Message = message;
    }

    /// <summary>
    /// The answer sent to the query.
    /// </summary>
    public Message Message { get; }
}

/// <summary>
/// Responder for one advertised service instance: holds its PTR, SRV, TXT, address and NSEC records
/// and answers the questions that match them (RFC 6762, RFC 6763).
/// </summary>
public class ServiceProfile : LoggingRoot
{
    #region Delegates, Events, and Enums

    /// <summary>
    /// Occurs when an answer to a query has been sent.
    /// </summary>
    public event EventHandler<QueryReceivedEventArgs>? QueryReceived;

    #endregion

    #region Constructors, Destructors, and Finalizers

    /// <param name="instanceName">Instance label, e.g. ix-demo</param>
    /// <param name="serviceType">Service type, e.g. _roadielink._tcp.local</param>
    /// <param name="hostName">Host name of the addresses, e.g. ix-demo.local</param>
    public ServiceProfile(string instanceName, string serviceType, string hostName, ushort port, IEnumerable<IPAddress> addresses, IEnumerable<string> txtStrings)
    {
        InstanceName = instanceName;
        ServiceType = serviceType;
        HostName = hostName;
        Port = port;
        // The sequences are copied, so later changes to the caller's collections do not reach the
        // records. BuildRecords reads every property, so it must run after all of them are set.
        Addresses = addresses.ToList();
        TxtStrings = txtStrings.ToList();
        BuildRecords();
    }

    #endregion

    #region Public Members

    public string InstanceName { get; private set; }
    public DomainName ServiceType { get; }
    public DomainName HostName { get; }
    public ushort Port { get; }
    public List<IPAddress> Addresses { get; }
    public List<string> TxtStrings { get; }

    /// <summary>
    /// Built on each call, so it follows a rename. For example, "ix-demo" and
    /// "_roadielink._tcp.local" give ix-demo._roadielink._tcp.local.
    /// </summary>
    public DomainName FullyQualifiedName => new DomainName(new[] { InstanceName }.Concat(ServiceType.Labels));

    public IReadOnlyList<ResourceRecord> Resources => resources;

    /// <summary>
    /// The dispatcher that sends the answers.
    /// </summary>
    public MessageDispatcher? Dispatcher
    {
        get => dispatcher;
        set
        {
            // Unsubscribe from the old dispatcher before switching, so that its sent events no
            // longer reach OnMessageSent.
            if (dispatcher != null)
                dispatcher.MessageSent -= OnMessageSent;
            dispatcher = value;
            if (dispatcher != null)
                dispatcher.MessageSent += OnMessageSent;
        }
    }

    /// <summary>
    /// Answers the questions of <paramref name="query"/> that match this profile's records, leaving out
    /// the known answers the query holds (RFC 6762 7.1), after a random delay of 20-120 ms (RFC 6762 6).
    /// </summary>
    public void AnswerQuestions(Message query)
    {
        if (dispatcher == null)
            return;

        var response = new Message { QR = true, AA = true };
        bool unicast = false;
        foreach (Question question in query.Questions)
        {
            // A record matches on name and type; a question for ANY matches every type at that
            // name.
            foreach (ResourceRecord record in resources.Where(r => r.NAME == question.QNAME && (question.QTYPE == QType.ANY || (ushort)r.TYPE == (ushort)question.QTYPE)))
            {
                // Known-answer suppression: a record is left out when the query already holds it
                // with at least half its TTL. For a 4500 s record, a known TTL of 2250 or more
                // suppresses it.
                if (query.AnswerRRs.Any(known => known.Equals(record) && known.TTL >= record.TTL / 2))
                    continue;
                Message.AddRecords(response.AnswerRRs, new[] { record });
                // One question that asks for a unicast response makes the whole response unicast
                // to the query's sender.
                unicast |= question.UnicastResponse;
            }
        }
        // When every match was suppressed or none was found, nothing is scheduled.
        if (response.AnswerRRs.Count == 0)
            return;

        // RFC 6763 12: the records a querier will need next go in the additional section
        var names = new HashSet<DomainName>();
        foreach (ResourceRecord answer in response.AnswerRRs)
        {
            // A PTR to this instance pulls in the instance's own records and the host's addresses;
            // an SRV pulls in the host's records only.
            if (answer.RDATA is PTRRecord ptr && ptr.DomainName == FullyQualifiedName)
                names.UnionWith(new[] { FullyQualifiedName, HostName });
            else if (answer.RDATA is SRVRecord)
                names.Add(HostName);
        }
        Message.AddRecords(response.AdditionalRRs, resources.Where(r => names.Contains(r.NAME) && !response.AnswerRRs.Contains(r)));

        // The answer is sent once (interval 0, count 1) after the random delay.
        int id = dispatcher.Schedule(response, RandomGenerator.Get(20, 121), 0, 1, false, unicast ? query.Sender : null);
        // The id is kept so that OnMessageSent raises QueryReceived only for answers scheduled by
        // this profile.
        pendingAnswers[id] = response;
        LogVerbose($"{nameof(ServiceProfile)} [{FullyQualifiedName}]: Answering {string.Join(", ", query.Questions)} from {query.Sender}");
    }

    /// <summary>
    /// Announces the records in the answer section (RFC 6762 8.3: at least two announcements, one second apart).
    /// An announcement still due after a rename carries the new records, never the name given up.
    /// </summary>
    public void Announce()
    {
        // The same message object is reused and its answers are replaced, so an announcement still
        // pending after a rename carries the new records. It is sent twice, 1000 ms apart.
        announcement.AnswerRRs = resources.ToList();
        dispatcher?.Schedule(announcement, 0, 1000, 2);
    }

    /// <summary>
    /// Resolves a conflict with another host that answers for the same instance name with other data (RFC 6762 9):
    /// the host whose record loses the RFC 6762 8.2 comparison renames and announces the new name, the other
    /// announces its records again so that the loser sees them.
    /// </summary>
    public void ResolveConflicts(IEnumerable<ResourceRecord> answers)
    {
        // The SRV record decides before the TXT record, so that both hosts compare the same pair
        ResourceRecord? rival = answers.Where(rr => rr.TTL > 0 && rr.NAME == FullyQualifiedName
            && (rr.TYPE == Type.SRV || rr.TYPE == Type.TXT) && !resources.Contains(rr)).OrderByDescending(rr => rr.TYPE).FirstOrDefault();
        // Records with TTL 0 (goodbyes) and records equal to one of this profile's own are no
        // conflict.
        if (rival == null)
            return;

        // RFC 6762 8.2: the lexicographically later rdata wins
        ResourceRecord own = resources.First(r => r.NAME == FullyQualifiedName && r.TYPE == rival.TYPE);
        // If own rdata sorts lower in canonical bytes, this host loses: it renames, rebuilds every
        // record, and then announces the new records. Otherwise it only announces again.
        if (own.RDATA.ToCanonicalBytes().AsSpan().SequenceCompareTo(rival.RDATA.ToCanonicalBytes()) < 0)
        {
            // Kept only for the log line, because InstanceName is replaced on the next line.
            string oldName = InstanceName;
            InstanceName = NextInstanceName(InstanceName);
            BuildRecords();
            LogWarning($"{nameof(ServiceProfile)}: Another host uses the instance name {oldName}, renamed to {InstanceName}");
        }
        Announce();
    }

    #endregion

    #region Private Members

    /// <summary>
    /// SRV, address and host NSEC records use the 120 s TTL; the PTR, TXT and instance NSEC records
    /// use 4500 s.
    /// </summary>
    private const uint hostRecordTtl = 120;
    private const uint otherRecordTtl = 4500;

    private MessageDispatcher? dispatcher;
    private List<ResourceRecord> resources = new List<ResourceRecord>();
    private readonly Message announcement = new Message { QR = true, AA = true };
    private readonly ConcurrentDictionary<int, Message> pendingAnswers = new ConcurrentDictionary<int, Message>();

    private void OnMessageSent(object? sender, EventArgs<int> e)
    {
        // TryRemove reports each answer at most once and ignores ids that other senders scheduled
        // on the shared dispatcher.
        if (!pendingAnswers.TryRemove(e.Value, out Message? answer))
            return;
        QueryReceived?.Invoke(this, new QueryReceivedEventArgs(answer));
    }

    private void BuildRecords()
    {
        DomainName fqdn = FullyQualifiedName;
        var records = new List<ResourceRecord>
        {
            new ResourceRecord(ServiceDescriptor.ServiceEnumerator, otherRecordTtl, new PTRRecord(ServiceType)),
            new ResourceRecord(ServiceType, otherRecordTtl, new PTRRecord(fqdn)),
            new ResourceRecord(fqdn, hostRecordTtl, new SRVRecord(0, 0, Port, HostName), true),
            new ResourceRecord(fqdn, otherRecordTtl, new TXTRecord(TxtStrings), true),
            new ResourceRecord(fqdn, otherRecordTtl, new NSECRecord(fqdn, new[] { Type.TXT, Type.SRV }), true)
        };
        foreach (IPAddress address in Addresses)
        {
            RData rdata = address.AddressFamily == AddressFamily.InterNetworkV6 ? new AAAARecord(address) : new ARecord(address);
            records.Add(new ResourceRecord(HostName, hostRecordTtl, rdata, true));
        }
        // Added last, so the type list covers exactly the A and AAAA records built above for
        // HostName.
        records.Add(new ResourceRecord(HostName, hostRecordTtl, new NSECRecord(HostName, records.Where(r => r.NAME == HostName).Select(r => r.TYPE)), true));
        // The whole list is swapped at once, so a reader holds either the old set or the new one,
        // never a mix.
        resources = records;
    }

    // "name" -> "name (2)" -> "name (3)" ...
    private static string NextInstanceName(string name)
    {
        // Examples: "ix-demo" becomes "ix-demo (2)", and "ix-demo (2)" becomes "ix-demo (3)". A
        // suffix that is not a number, as in "a (x)", gives "a (x) (2)". open > 0 requires a
        // non-empty base name.
        int open = name.LastIndexOf(" (", StringComparison.Ordinal);
        if (open > 0 && name.EndsWith(")") && int.TryParse(name[(open + 2)..^1], out int n))
            return $"{name[..open]} ({n + 1})";
        return $"{name} (2)";
    }

    #endregion
}
