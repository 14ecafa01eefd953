/*
 * Keeps a concurrent map from domain names to Nodes holding mDNS resource records and turns those
 * records into resolved service instances. Records enter through TryAdd, or through AddOrUpdate
 * for authoritative responses only. When any node changes, the browsed Services are walked from
 * PTR node to instance node (SRV, TXT, NSEC) to host node (A, AAAA), and ResolvedServiceInstance
 * is raised once addresses, a valid port and TXT strings are all present. Missing records are
 * asked for through the MessageDispatcher, bounded per node by AskedForMissingCount and
 * MissingRetries, and each pass that asks pauses the resolver briefly. A self-rearming one-second
 * timer checks TTLs of resolved nodes, asking for refreshes near expiry and removing expired nodes
 * along with the PTR, host and service enumeration records tied to them.
 */
namespace Galladex.Discovery.MDNS;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Galladex.Utilities;
using Galladex.Utilities.Logging;
using Galladex.Transport;

public class Cache : LoggingRoot
{
    /// <summary>
    /// Milliseconds between TTL checks; the TTL timer is one-shot and OnTtlTick rearms it with this
    /// value after every check.
    /// </summary>
    const int ttlInterval = 1000;
    /// <summary>
    /// Milliseconds the resolver stays suspended after PauseResolver before OnPauseResolverTick
    /// resumes it and runs a pass.
    /// </summary>
    const int pauseResolverInterval = 600;
    /// <summary>
    /// Default retry budget for missing-record questions per node; the MissingRetries setter keeps
    /// it between 1 and 6.
    /// </summary>
    int missingRetries = 3;
    /// <summary>
    /// Set by AskQuestions during a resolve pass; if it is still true at the end of the pass, the
    /// resolver pauses so answers can arrive before the next pass.
    /// </summary>
    bool isAskingForMissingRecords = false;
    /// <summary>
    /// Every known name maps to one node; a PTR target gets an empty node as soon as the PTR is
    /// cached.
    /// </summary>
    ConcurrentDictionary<DomainName, Node> cache;
    private object eventLock = new object();
    /// <summary>
    /// Held while node record lists are walked for resolution and lookups, so the resolve walks,
    /// GetResolvedServiceInstances and RemoveNode's lookup do not run those walks at the same time.
    /// </summary>
    private object funcLock = new object();
    private MessageDispatcher dispatcher;
    private Timer? ttlTimer;
    private Timer? pauseResolverTimer;
    /// <summary>
    /// Shared between CacheRR and the add methods. TryAdd and AddOrUpdate reset it to NoChange, and
    /// a change seen in any record decides whether resolution runs.
    /// </summary>
    NodeUpdateType updateType;
    public EventHandler<ResolvedServiceEventArgs>? ResolvedServiceInstance;
    public EventHandler<ResolvedServiceEventArgs>? RemovedServiceInstance;
    public EventHandler<EventArgs>? CacheChanged;
    public EventHandler<NodeChangedEventArgs>? NodeRemoved;

    /// <summary>
    /// Get throws KeyNotFoundException for unknown names; set only replaces an existing node and
    /// never creates one, so new nodes come only from the add paths.
    /// </summary>
    public Node this[DomainName key]
    {
        get => this.cache.TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"Key not found: {key}");
        set
        {
            if (!this.cache.ContainsKey(key)) 
                throw new KeyNotFoundException($"Key not found: {key}");
            
            this.cache[key] = value;
        }
    }
    /// <summary>
    /// Names of the PTR nodes whose instances each pass resolves; empty by default, so passes do
    /// nothing until this is set.
    /// </summary>
    public IEnumerable<DomainName> Services { get; set; } = Enumerable.Empty<DomainName>();
    /// <summary>
    /// Returns a copy, so callers and the TTL check can iterate while nodes are added or removed.
    /// </summary>
    public IEnumerable<Node> Nodes => this.cache.Values.ToList();
    public IPEndPoint? LocalEndPoint { get; set; } = null;
    public bool IsSuspended { get; private set; }
    public int MissingRetries
    {
        get => this.missingRetries;
        // Clamped to 1..6: for example 0 becomes 1, 10 becomes 6 and 3 stays 3.
        set => this.missingRetries = Math.Max(1, Math.Min(6, value));
    }

    public Cache(MessageDispatcher dispatcher)
    {
        this.LogLevelThreshold = LogLevel.Verbose;

        this.cache = new ConcurrentDictionary<DomainName, Node>();
        // First TTL check after one second; the pause timer below stays disarmed until
        // PauseResolver arms it.
        this.ttlTimer = new Timer(OnTtlTick, null, ttlInterval, Timeout.Infinite);
        this.pauseResolverTimer = new Timer(OnPauseResolverTick, null, Timeout.Infinite, Timeout.Infinite);
        this.dispatcher = dispatcher;
    }

    /// <summary>
    /// Stores a batch without the authoritative check. Resolution and CacheChanged run once per
    /// batch, and only if at least one record was added or updated.
    /// </summary>
    public void TryAdd(List<ResourceRecord> records)
    {
        this.updateType = NodeUpdateType.NoChange;

        foreach (var rr in records)
        {
            CacheRR(rr);
        }

        if (this.updateType != NodeUpdateType.NoChange)
        {
            ResolveServiceInstances(this.Services);
            RaiseCacheChangedEvent();
        }
    }

    public void AddOrUpdate(Message response)
    {
        // Responses without the AA flag are dropped entirely, with no events.
        if (!response.AA) return;

        this.updateType = NodeUpdateType.NoChange;

        // Answers and additionals feed the same updateType, so a change in either section triggers
        // resolution.
        CacheAnswers(response);
        CacheAdditionals(response);

        if (this.updateType != NodeUpdateType.NoChange)
        {
            ResolveServiceInstances(this.Services);
            RaiseCacheChangedEvent();
        }
    }

    private void CacheAnswers(Message response)
    {
        foreach (var rr in response.AnswerRRs)
        {
            CacheRR(rr);
        }
    }

    private void CacheAdditionals(Message response)
    {
        foreach (var rr in response.AdditionalRRs)
        {
            CacheRR(rr);
        }
    }

    /// <summary>
    /// Records owned by the root name are ignored. The owner node is created if absent, and a PTR
    /// also creates an empty node for its target so the resolver can find the instance before its
    /// SRV or TXT arrive. Only the owner node receives the record.
    /// </summary>
    void CacheRR(ResourceRecord rr)
    {
        if (rr.NAME == DomainName.Root) return;

        this.cache.TryAdd(rr.NAME, new Node(rr.NAME));

        if (rr.RDATA is PTRRecord ptr)
        {
            this.cache.TryAdd(ptr.DomainName, new Node(ptr.DomainName));
        }

        if (this.cache.TryGetValue(rr.NAME, out var node))
        {
            var updateType = node.AddOrUpdateRecord(rr);
            // Only changes overwrite the shared value, so a later NoChange record cannot hide an
            // earlier Added or Updated one.
            if (updateType != NodeUpdateType.NoChange) this.updateType = updateType;

            switch (updateType)
            {
                case NodeUpdateType.NoChange: break;
                case NodeUpdateType.Added:
                    LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: {rr.RDATA} has been added to node {rr.NAME}");
                    break;
                case NodeUpdateType.Updated:
                    LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: {rr.RDATA} has been updated in node {rr.NAME}");
                    break;
            }
        }
    }

    /// <summary>
    /// Suspends resolution and rearms the one-shot timer; calling again while paused restarts the
    /// full 600 ms wait.
    /// </summary>
    public void PauseResolver()
    {
        this.IsSuspended = true;
        this.pauseResolverTimer!.Change(pauseResolverInterval, Timeout.Infinite);
    }

    /// <summary>
    /// Runs on a timer thread: clears the suspension and immediately resolves Services again.
    /// </summary>
    void OnPauseResolverTick(object? state)
    {
        this.IsSuspended = false;
        ResolveServiceInstances(this.Services);
    }

    /// <summary>
    /// Materialises the lazy lookup inside funcLock, so the node walk happens while the lock is
    /// held; an unknown service yields an empty sequence.
    /// </summary>
    public IEnumerable<ResolvedServiceInstance> GetResolvedServiceInstances(DomainName service)
    {
        if(this.TryGetNode(service, out var pointerNode))
        {
            lock (this.funcLock)
            {
                if (pointerNode is not null) return LookupPointerResources(pointerNode).ToList();
            }
        }

        return Enumerable.Empty<ResolvedServiceInstance>();
    }

    /// <summary>
    /// Yields lazily, one instance per PTR whose target node exists and is marked resolved; other
    /// PTRs are skipped.
    /// </summary>
    IEnumerable<ResolvedServiceInstance> LookupPointerResources(Node pointers)
    {
        foreach (var pointer in pointers.Resources)
        {
            if (pointer.RDATA is PTRRecord ptr && LookupServiceInstance(ptr.DomainName) is ResolvedServiceInstance instance)
            {
                yield return instance;
            }
        }
    }

    /// <summary>
    /// Only nodes already marked IsResolved produce a result. Port stays 0 and strings stay empty
    /// if no SRV or TXT is present, and when several exist, the last in the list wins.
    /// </summary>
    ResolvedServiceInstance? LookupServiceInstance(DomainName instanceName)
    {
        if (this.TryGetNode(instanceName, out var instance) && instance is not null && instance.IsResolved)
        {
            var addresses = LookupHost(instance);
            ushort port = 0;
            IEnumerable<string> strings = Enumerable.Empty<string>();

            foreach (var rr in instance.Resources)
            {
                if (rr.RDATA is SRVRecord srv) port = srv.PORT;
                else if (rr.RDATA is TXTRecord atxt) strings = atxt.Strings;
            }

            return new ResolvedServiceInstance(
                instance.Name.GetRangeOfLabels(1, 0),
                instance.Name.GetLabelAt(0),
                instance.Name,
                addresses,
                port,
                strings);
        }
        else return null;
    }

    IEnumerable<IPAddress> LookupHost(Node instance)
    {
        // Takes the first SRV with TTL above 1; records set to TTL 1 by HandleZeroTTL are excluded
        // by this filter, as by the other TTL > 1 filters.
        var srv = instance.Resources
            .Where(rr => rr.TTL > 1)
            .Select(rr => rr.RDATA)
            .OfType<SRVRecord>()
            .FirstOrDefault();

        if (srv == null) return Enumerable.Empty<IPAddress>();

        if (this.TryGetNode(srv.TARGET, out var host))
        {
            return GetHostAddresses(host!) ?? Enumerable.Empty<IPAddress>();
        }
        else return Enumerable.Empty<IPAddress>();
    }

    /// <summary>
    /// Public entry that resolves the current Services list.
    /// </summary>
    public void ResolveServiceInstances() => ResolveServiceInstances(this.Services);
    /// <summary>
    /// Returns at once while suspended. Otherwise it walks each known service's PTR node under
    /// funcLock and pauses afterwards if any question went out during this pass.
    /// </summary>
    void ResolveServiceInstances(IEnumerable<DomainName> services)
    {
        if (services == null) return;
        if (this.IsSuspended) return;

        // Reset so that only questions asked in this pass decide whether to pause.
        this.isAskingForMissingRecords = false;

        foreach (var service in services)
        {
            if (this.TryGetNode(service, out var pointers))
            {
                lock (this.funcLock)
                {
                    LookupEachInstance(pointers!);
                }
            }
        }

        if (this.isAskingForMissingRecords)
        {
            PauseResolver();
        }
    }

    /// <summary>
    /// Skips instances that are resolved and whose host is resolved; each remaining PTR target goes
    /// through ProcessInstanceRecords. An exception ends this node's walk and is logged, not
    /// rethrown, so the caller goes on with the next service.
    /// </summary>
    private void LookupEachInstance(Node pointers)
    {
        try
        {
            foreach (var rr in pointers.Resources)
            {
                if (rr.RDATA is PTRRecord ptr)
                {
                    if (this.TryGetNode(ptr.DomainName, out var instance))
                    {
                        if (instance is null || (IsHostResolved(instance) && instance.IsResolved))
                        {
                            continue;
                        }

                        ProcessInstanceRecords(instance);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogError($"{nameof(Cache)} [{this.LocalEndPoint}]: Error resolving service instances. {ex.Message}");
        }
    }

    /// <summary>
    /// True only when the first live SRV points at an existing host node marked IsResolved.
    /// </summary>
    private bool IsHostResolved(Node instance)
    {
        var srv = instance.Resources
            .Where(rr => rr.TTL > 1)
            .Select(rr => rr.RDATA)
            .OfType<SRVRecord>()
            .FirstOrDefault();

        return srv is null ? false : this.TryGetNode(srv.TARGET, out var host) && host.IsResolved;
    }

    /// <summary>
    /// An incomplete instance with records still missing calls ResolveHostRecords anyway, which can
    /// ask for host addresses in the same pass, then stops; otherwise the full resolution runs.
    /// </summary>
    private void ProcessInstanceRecords(Node instance)
    {
        if (!instance.IsComplete)
        {
            if (!AreInstanceRecordsPresent(instance)) 
            {
                ResolveHostRecords(instance);
                return;
            }
        }

        ResolveInstanceRecords(instance);
    }

    /// <summary>
    /// Complete when live SRV and TXT are present and either NSEC is present or at least
    /// min(MissingRetries, 2) asks were made. Example with MissingRetries 3 and only SRV held: the
    /// first pass asks TXT and NSEC and the count becomes 1, later passes ask again up to 3, then
    /// one warning is logged, the count becomes 4 and asking stops.
    /// </summary>
    private bool AreInstanceRecordsPresent(Node instance)
    {
        var srv = instance.Resources.Any(rr => rr.RDATA is SRVRecord && rr.TTL > 1);
        var txt = instance.Resources.Any(rr => rr.RDATA is TXTRecord && rr.TTL > 1);
        var nsec = instance.Resources.Any(rr => rr.RDATA is NSECRecord && rr.TTL > 1);

        if (srv && txt && (nsec || instance.AskedForMissingCount >= Math.Min(this.MissingRetries, 2)))
        {
            return instance.IsComplete = true;
        }

        // The count equals MissingRetries only once, right after the last ask; bumping it past
        // that makes the warning fire a single time.
        if (instance.AskedForMissingCount == MissingRetries)
        {
            instance.AskedForMissingCount++;
            LogFailedInstanceResolution(instance);
        }

        if (instance.AskedForMissingCount >= MissingRetries) return false;

        // NSEC is asked for whenever absent, even when SRV and TXT are present. Example:
        // MissingRetries 3 and count 0 asks NSEC (count 1), then again (count 2), after which the
        // instance counts as complete.
        HashSet<Question>? missingQuestions = new HashSet<Question>();

        if (!srv)
        {
            missingQuestions.Add(new Question(instance.Name, QType.SRV, QClass.IN, false));
        }

        if (!txt)
        {
            missingQuestions.Add(new Question(instance.Name, QType.TXT, QClass.IN, false));
        }

        if (!nsec)
        {
            missingQuestions.Add(new Question(instance.Name, QType.NSEC, QClass.IN, false));
        }

        if (missingQuestions.Any())
        {
            instance.AskedForMissingCount++;
            AskQuestions(missingQuestions, instance);
        }

        return false;
    }

    /// <summary>
    /// Needs host addresses, a port accepted by PortValidationHelper and non-empty TXT strings; any
    /// failure returns silently or with a warning and leaves the instance for a later pass.
    /// </summary>
    private void ResolveInstanceRecords(Node instance)
    {
        var addresses = ResolveHostRecords(instance);
        if (addresses == null || addresses.Count() == 0) return;

        ushort port = 0;
        IEnumerable<string>? strings = null;

        foreach (var rr in instance.Resources)
        {
            if (rr.RDATA is SRVRecord srv) port = srv.PORT;
            else if (rr.RDATA is TXTRecord atxt) strings = atxt.Strings;
        }

        var isPortValid = PortValidationHelper.ValidatePeerPort(port);
        if (!isPortValid)
        {
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Resolving service instance {instance.Name} failed. Port {port} specified in the SRV record is invalid");
            return;
        }

        if (strings == null || strings.Count() == 0)
        {
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Resolving service instance {instance.Name} failed. No TXT records present");
            return;
        }

        // Once set, later passes skip the instance when its host is also resolved, and the TTL
        // check starts examining it.
        instance.IsResolved = true;

        var args = new ResolvedServiceEventArgs(
            instance.Name.GetRangeOfLabels(1, 0),
            instance.Name.GetLabelAt(0),
            instance.Name,
            addresses,
            port,
            strings!);

        RaiseResolvedServiceInstanceEvent(args);
    }

    /// <summary>
    /// Logs which of SRV and TXT is missing; when both are present, so that only NSEC was missing,
    /// nothing is logged.
    /// </summary>
    private void LogFailedInstanceResolution(Node instance)
    {
        var srv = instance.Resources.Any(rr => rr.RDATA is SRVRecord && rr.TTL > 1);
        var txt = instance.Resources.Any(rr => rr.RDATA is TXTRecord && rr.TTL > 1);

        if (!srv && !txt)
        {
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Incomplete record set for service instance {instance.Name}. " +
                $"No SRV or TXT records present, the service instance {instance.Name} cannot be resolved");
        }
        else if (!srv)
        {
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Incomplete record set for service instance {instance.Name}. " +
                $"No SRV record present, the service instance {instance.Name} cannot be resolved");
        }
        else if (!txt)
        {
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Incomplete record set for service instance {instance.Name}. " +
                $"No TXT record present, the service instance {instance.Name} cannot be resolved");
        }
    }

    /// <summary>
    /// Null means addresses are not ready yet. If the SRV target has no node, A, AAAA and NSEC
    /// questions for it go out; an existing but incomplete host goes through AreHostRecordsPresent
    /// first.
    /// </summary>
    IEnumerable<IPAddress>? ResolveHostRecords(Node instance)
    {
        var srv = instance.Resources
            .Where(rr => rr.TTL > 1)
            .Select(rr => rr.RDATA)
            .OfType<SRVRecord>()
            .FirstOrDefault();

        if (srv == null) return null;

        if (this.TryGetNode(srv.TARGET, out var host))
        {
            if (!host!.IsComplete)
            {
                if (!AreHostRecordsPresent(host)) return null;
            }

            return GetHostAddresses(host);
        }
        else
        {
            GetHostRecords(srv, instance);

            return null;
        }
    }

    /// <summary>
    /// Both A and AAAA make the host complete at once. Without NSEC and below min(MissingRetries,
    /// 2) asks, it asks NSEC plus the missing address types. With NSEC, it asks only the types NSEC
    /// lists and the host lacks. Example with MissingRetries 3, only A and no NSEC: two asks, then
    /// the third pass finds the count at 2 and marks the host complete because A exists.
    /// </summary>
    private bool AreHostRecordsPresent(Node host)
    {
        var a = host.Resources.Any(rr => rr.RDATA is ARecord && rr.TTL > 1);
        var aaaa = host.Resources.Any(rr => rr.RDATA is AAAARecord && rr.TTL > 1);

        if (a && aaaa)
        {
            host.IsComplete = true;
            return true;
        }

        if (host.AskedForMissingCount == MissingRetries)
        {
            host.AskedForMissingCount++;
            LogWarning($"{nameof(Cache)} [{this.LocalEndPoint}]: Incomplete record set for host {host.Name}. " +
                $"No address records present, the service instance {host.Name} cannot be resolved");
        }

        if (host.AskedForMissingCount >= MissingRetries) return false;

        // Unlike the address checks, the NSEC lookup ignores TTL.
        var nsec = host.Resources
            .Select(rr => rr.RDATA)
            .OfType<NSECRecord>()
            .FirstOrDefault();

        HashSet<Question>? missingQuestions = new HashSet<Question>();

        if (nsec == null && host.AskedForMissingCount < Math.Min(MissingRetries, 2))
        {
            missingQuestions.Add(new Question(host.Name, QType.NSEC, QClass.IN, false));

            if (!a)
            {
                missingQuestions.Add(new Question(host.Name, QType.A, QClass.IN, false));
            }

            if (!aaaa)
            {
                missingQuestions.Add(new Question(host.Name, QType.AAAA, QClass.IN, false));
            }
        }
        else if (nsec != null && host.AskedForMissingCount < MissingRetries)
        {
            var nsecListsA = nsec.IncludedBitMapTypes.Contains(Type.A);
            var nsecListsAAAA = nsec.IncludedBitMapTypes.Contains(Type.AAAA);

            if (nsecListsA && !a)
            {
                missingQuestions.Add(new Question(host.Name, QType.A, QClass.IN, false));
            }

            if (nsecListsAAAA && !aaaa)
            {
                missingQuestions.Add(new Question(host.Name, QType.AAAA, QClass.IN, false));
            }

            // Nothing NSEC lists is outstanding, so completion depends only on holding at least
            // one address record; with none, this returns false without asking again.
            if (!missingQuestions.Any()) return host.IsComplete = a || aaaa;
        }
        else if (nsec == null)
        {
            return host.IsComplete = a || aaaa;
        }

        if (missingQuestions.Any())
        {
            host.AskedForMissingCount++;
            AskQuestions(missingQuestions, host);
        }

        return false;
    }

    /// <summary>
    /// Called when the SRV target has no node yet; the log line names the instance because no host
    /// node exists.
    /// </summary>
    private void GetHostRecords(SRVRecord srv, Node instance)
    {
        var questions = new HashSet<Question>()
        {
            new Question(srv.TARGET, QType.A, QClass.IN, false),
            new Question(srv.TARGET, QType.AAAA, QClass.IN, false),
            new Question(srv.TARGET, QType.NSEC, QClass.IN, false)
        };

        AskQuestions(questions, instance);
    }

    /// <summary>
    /// Marks the pass as having asked, which makes ResolveServiceInstances pause afterwards; the
    /// node is used only for the log message.
    /// </summary>
    private void AskQuestions(HashSet<Question> questions, Node host)
    {
        this.isAskingForMissingRecords = true;

        var query = new Message();
        query.AddQuestions(questions);
        // All questions go into one query handed to the dispatcher; UpdateExpiringTTLs uses the
        // same call with a randomised first number.
        this.dispatcher.Aggregate(query, 30, 0, 1, false);

        var types = questions.Select(q => q.QTYPE).Distinct();

        LogDebug($"{nameof(Cache)} [{this.LocalEndPoint}]: Asking {host.Name} for these missing records [{string.Join(", ", types)}]");
    }

    /// <summary>
    /// Collects addresses from live IPAddressRecord data into a list, possibly empty, and marks the
    /// host resolved when at least one address is found.
    /// </summary>
    private IEnumerable<IPAddress>? GetHostAddresses(Node host)
    {
        var addresses = host.Resources
            .Where(rr => rr.TTL > 1)
            .Select(rr => rr.RDATA)
            .OfType<IPAddressRecord>()
            .Select(record => record.Address)
            .ToList();

        if (addresses != null && addresses.Count > 0) host.IsResolved = true;

        return addresses;
    }

    private void OnTtlTick(object? state)
    {
        // Rearming in finally keeps checks running after an exception; the one-shot timer means
        // checks never overlap.
        try { FindStaleTTLs(); }
        finally { this.ttlTimer!.Change(ttlInterval, Timeout.Infinite); }
    }

    // Find records where TTL is zero or is about to expire, and either remove or update them
    private void FindStaleTTLs()
    {
        // Removals are gathered and applied after the walk, and only nodes marked resolved are
        // examined.
        List<Node>? nodesToRemove = null;

        foreach (var node in this.Nodes)
        {
            if (!node.IsResolved) continue;

            CheckNodeTTLs(node, ref nodesToRemove);
        }

        RemoveNodes(nodesToRemove);
    }

    /// <summary>
    /// Walks backwards because HandleZeroTTE can remove PTR records from the list being walked;
    /// refresh questions for the node are batched into one query.
    /// </summary>
    private void CheckNodeTTLs(Node node, ref List<Node>? nodesToRemove)
    {
        HashSet<Question>? questions = null;

        for (int i = node.Resources.Count - 1; i >= 0; i--)
        {
            var rr = node.Resources.ElementAt(i);

            // When records have a TTL of 1 payload we never expire a record, it lives for the life of the service
            if (rr.TTL == 0)
            {
                // TTL 0 is turned into 1 and the record is skipped for this tick; from then on the
                // TTL > 1 filters exclude it.
                HandleZeroTTL(rr);
                continue;
            }

            // When a record expires
            if (rr.TTE == 0)
            {
                HandleZeroTTE(rr, node, ref nodesToRemove);
            }
            else if (rr.TTL == 1)
            {
                // We never expire service TTLs (cache only changes)
            }
            else
            {
                // When a record is about to expire, we ask for an update
                FindExpiringTTLs(rr, ref questions);
            }
        }

        UpdateExpiringTTLs(questions, node);
    }

    private void HandleZeroTTL(ResourceRecord rr)
    {
        rr.TTL = 1;
    }

    /// <summary>
    /// An expired PTR is dropped from its node; an expired SRV, TXT, A or AAAA record queues the
    /// whole node for removal, so a node can be queued more than once.
    /// </summary>
    private void HandleZeroTTE(ResourceRecord rr, Node node, ref List<Node>? nodesToRemove)
    {
        if (rr.RDATA is PTRRecord ptr)
        {
            node.Resources.Remove(rr);

            LogDebug($"{nameof(Cache)} [{this.LocalEndPoint}]: Expired PTR record for service instance {ptr.DomainName} has been removed from the PTR node {rr.NAME}");
        }
        else if (rr.RDATA is SRVRecord || rr.RDATA is TXTRecord)
        {
            if (nodesToRemove == null) nodesToRemove = new List<Node>();
            nodesToRemove.Add(node);
        }
        else if (rr.RDATA is ARecord || rr.RDATA is AAAARecord)
        {
            if (nodesToRemove == null) nodesToRemove = new List<Node>();
            nodesToRemove.Add(node);
        }
    }

    /// <summary>
    /// Refresh thresholds shrink by ResendCount: 20%, 15%, 10% and 5% of TTL remaining, and nothing
    /// is asked after four requests. Example with TTL 120: asks at TTE 24 or less, then 18, 12 and
    /// 6.
    /// </summary>
    private void FindExpiringTTLs(ResourceRecord rr, ref HashSet<Question>? questions)
    {
        bool expiring = rr.TTE <= rr.TTL * 0.20 && rr.ResendCount == 0 ||
            rr.TTE <= rr.TTL * 0.15 && rr.ResendCount == 1 ||
            rr.TTE <= rr.TTL * 0.10 && rr.ResendCount == 2 ||
            rr.TTE <= rr.TTL * 0.05 && rr.ResendCount == 3;

        if (expiring)
        {
            rr.ResendCount++;

            if (questions == null) questions = new HashSet<Question>();
            // Casts the record type straight to QType, so the two enums must share numeric values.
            questions.Add(new Question(rr.NAME, (QType)rr.TYPE, QClass.IN, false));

            LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: {rr.NAME} needs to be updated, the TTL for its {rr.TYPE} record is close to expiry");
        }
    }

    private void UpdateExpiringTTLs(HashSet<Question>? questions, Node host)
    {
        if (questions == null) return;

        // To reduce potential for collissions and flood, query must be delayed at least 20 msec
        int delay = RandomGenerator.Get(0, 2400);
        var query = new Message();
        query.AddQuestions(questions);
        // The random value is added to the base of 30 used for missing-record queries.
        this.dispatcher.Aggregate(query, 30 + delay, 0, 1, false);

        var types = questions.Select(q => q.QTYPE).Distinct();

        LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: Asking {host.Name} to update these stale records [{string.Join(", ", types)}]");
    }

    /// <summary>
    /// Returns false for an unknown name or when removal throws; the exception is logged.
    /// </summary>
    public bool TryRemoveNode(DomainName domain)
    {
        try
        {
            if (cache.TryGetValue(domain, out var node))
            {
                RemoveNode(node);
                return true;
            }
        }
        catch (Exception ex)
        {
            LogError($"{nameof(Cache)} [{this.LocalEndPoint}]: Error removing node {domain}. {ex.Message}");
        }

        return false;
    }

    void RemoveNodes(List<Node>? nodesToRemove)
    {
        if (nodesToRemove == null) return;

        foreach (var node in nodesToRemove)
        {
            RemoveNode(node);
        }
    }

    /// <summary>
    /// The instance lookup runs before removal because afterwards the node is gone.
    /// RemovedServiceInstance fires only when the node was a resolved instance.
    /// </summary>
    void RemoveNode(Node node)
    {
        ResolvedServiceInstance? instance = null;

        lock (this.funcLock)
        {
            instance = LookupServiceInstance(node.Name);
        }

        if (this.cache.TryRemove(node.Name, out var value))
        {
            LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: Node {node.Name} has been removed. The node contained these records:");

            foreach (var rr in node.Resources)
            {
                LogVerbose($"\t {rr.TYPE} record for {rr.NAME}");
            }

            RemoveNodeReferences(node);

            RaiseNodeRemovedEvent(node);
        }

        if (instance != null)
        {
            RaiseRemovedServiceInstanceEvent(new ResolvedServiceEventArgs(instance));
        }
    }

    /// <summary>
    /// Each SRV record in the removed node triggers cleanup of its PTR record, the PTR node, the
    /// host node and the service enumeration record.
    /// </summary>
    private void RemoveNodeReferences(Node node)
    {
        for (int i = node.Resources.Count - 1; i >= 0; i--)
        {
            var rr = node.Resources.ElementAt(i);

            if (rr.RDATA is SRVRecord srv)
            {
                RemovePTRRecord(rr, node);
                TryRemovePTRNode(rr, node);
                TryRemoveAddressRecords(srv.TARGET, node);
                RemoveServiceEnumerationRecord(rr, node);
            }
        }
    }

    /// <summary>
    /// The removed node is already out of the map, so its own SRV no longer counts; the host node
    /// stays while any remaining node has an SRV pointing at it.
    /// </summary>
    private void TryRemoveAddressRecords(DomainName target, Node node)
    {
        if (cache.Values.Any(n => n.Resources.Any(r => r.RDATA is SRVRecord srv && srv.TARGET == target)))
        {
            // It's being used by another service instance
        }
        else
        {
            if (this.cache.TryRemove(target, out var value))
            {
                foreach (var rr in value!.Resources)
                {
                    LogVerbose($"\t {rr.TYPE} record for {rr.NAME}");
                }
            }
        }
    }

    private void RemovePTRRecord(ResourceRecord rr, Node node)
    {
        // The pointer name comes from the instance name through GetRangeOfLabels(Labels.Count - 3,
        // 0), and only the PTR pointing at this instance is removed.
        var pointerName = rr.NAME.GetRangeOfLabels(rr.NAME.Labels.Count - 3, 0);

        if (this.cache.TryGetValue(pointerName, out var pointerNode))
        {
            var pointerRecord = pointerNode!.Resources.FirstOrDefault(r => r.RDATA is PTRRecord ptr && ptr.DomainName == rr.NAME);

            if (pointerRecord != null)
            {
                pointerNode.Resources.Remove(pointerRecord);
            }
        }
    }

    private void TryRemovePTRNode(ResourceRecord rr, Node node)
    {
        var pointerName = rr.NAME.GetRangeOfLabels(rr.NAME.Labels.Count - 3, 0);

        // The PTR node is dropped only when removing the record left it empty.
        if (this.cache.TryGetValue(pointerName, out var pointerNode) && pointerNode.Resources.Count == 0)
        {
            this.cache.TryRemove(pointerNode.Name, out var value);

            LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: The PTR node {node.Name} has been removed");
        }
    }

    /// <summary>
    /// The enumerator PTR for the service type is removed only when no node for that type remains;
    /// the enumerator node is then dropped if it has become empty.
    /// </summary>
    private void RemoveServiceEnumerationRecord(ResourceRecord rr, Node node)
    {
        var serviceType = rr.NAME.GetRangeOfLabels(rr.NAME.Labels.Count - 3, 0);

        if (this.cache.TryGetValue(ServiceDescriptor.ServiceEnumerator, out var serviceTypeNode))
        {
            var serviceTypeRecord = serviceTypeNode!.Resources.FirstOrDefault(r => r.RDATA is PTRRecord ptr && ptr.DomainName == serviceType);

            if (serviceTypeRecord != null && !this.cache.ContainsKey(serviceType))
            {
                serviceTypeNode.Resources.Remove(serviceTypeRecord);
            }

            TryRemoveServiceEnumerationNode(node, serviceTypeNode);
        }
    }

    private void TryRemoveServiceEnumerationNode(Node node, Node serviceTypeNode)
    {
        if (serviceTypeNode.Resources.Count == 0)
        {
            this.cache.TryRemove(serviceTypeNode.Name, out var value);

            LogVerbose($"{nameof(Cache)} [{this.LocalEndPoint}]: The service enumerator node for {node.Name} has been removed");
        }
    }

    public bool TryGetNode(DomainName key, out Node node)
    {
        return this.cache.TryGetValue(key, out node);
    }

    /// <summary>
    /// Empties each node's record list before dropping the map, so nodes still held elsewhere, such
    /// as in a Nodes snapshot, also appear empty; no events are raised.
    /// </summary>
    public void Clear()
    {
        foreach (var node in this.cache.Values)
        {
            node.Resources.Clear();
        }

        this.cache.Clear();
    }

    public bool ContainsKey(DomainName domain)
    {
        return this.cache.ContainsKey(domain);
    }

    /// <summary>
    /// Returns live records of the given type with more than half their TTL remaining. Example:
    /// with TTL 120 a record is included while TTE exceeds 60; integer division makes TTL 5 compare
    /// against 2.
    /// </summary>
    public HashSet<ResourceRecord> GetAllRecords(QType type)
    {
        var records = new HashSet<ResourceRecord>();

        foreach (var node in this.cache.Values)
        {
            foreach (var rr in node.Resources)
            {
                if ((ushort)rr.TYPE == (ushort)type && rr.TTL > 1 && rr.TTE > rr.TTL / 2)
                {
                    records.Add(rr);
                }
            }
        }

        return records;
    }

    /// <summary>
    /// Handlers are copied under eventLock and invoked outside it, on the calling thread, which can
    /// be a timer thread.
    /// </summary>
    protected virtual void RaiseResolvedServiceInstanceEvent(ResolvedServiceEventArgs args)
    {
        EventHandler<ResolvedServiceEventArgs>? raiseEvent = null;
        lock (eventLock)
        {
            raiseEvent = this.ResolvedServiceInstance;
        }
        raiseEvent?.Invoke(this, args);
    }

    protected virtual void RaiseRemovedServiceInstanceEvent(ResolvedServiceEventArgs args)
    {
        EventHandler<ResolvedServiceEventArgs>? raiseEvent = null;
        lock (eventLock)
        {
            raiseEvent = RemovedServiceInstance;
        }
        raiseEvent?.Invoke(this, args);
    }

    protected virtual void RaiseCacheChangedEvent()
    {
        EventHandler<EventArgs>? raiseEvent = null;
        lock (eventLock)
        {
            raiseEvent = CacheChanged;
        }
        raiseEvent?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void RaiseNodeRemovedEvent(Node node)
    {
        EventHandler<NodeChangedEventArgs>? raiseEvent = null;
        lock (eventLock)
        {
            raiseEvent = NodeRemoved;
        }
        raiseEvent?.Invoke(this, new NodeChangedEventArgs(node));
    }

    /// <summary>
    /// Enumerates the live map, not a snapshot like Nodes.
    /// </summary>
    public IEnumerator<KeyValuePair<DomainName, Node>> GetEnumerator()
    {
        return cache.GetEnumerator();
    }

    /// <summary>
    /// Applies the same level to the dispatcher.
    /// </summary>
    public override void SetLoggingLevel(LogLevel level)
    {
        base.SetLoggingLevel(level);
        this.dispatcher?.SetLoggingLevel(level);
    }
}
