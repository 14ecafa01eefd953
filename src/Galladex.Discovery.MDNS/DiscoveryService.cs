/*
 * Runs mDNS discovery and answering on one network interface. It binds a UDP socket to the
 * interface's IPv4 address on the multicast port, joins the multicast group, and decodes inbound
 * packets into Message objects. Responses are checked by the registered profiles for name
 * conflicts and then stored in the Cache, whose resolved and removed events are logged and raised
 * again here; queries are handed to each profile to answer. Outbound multicast goes through
 * SendMessageAsync, which can drop byte-identical messages held in recentMessages. StartService
 * must succeed before QueryServicesAsync, which sends PTR questions and repeats them on a timer
 * whose interval doubles up to one hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using Galladex.Transport;
using Galladex.Transport.UDP;
using Galladex.Utilities;
using Galladex.Utilities.Logging;
using Timer = System.Timers.Timer;

namespace Galladex.Discovery.MDNS
{
    public class DiscoveryService : LoggingRoot, IDispatcherService, IDisposable
    {
        #region Constants

        /// <summary>
        /// Multicast group joined in InitTransport and left in DisposeTransport; it is also the
        /// destination of every multicast send, through multicastEndPoint.
        /// </summary>
        public const string MulticastAddress = "224.0.0.251";

        /// <summary>
        /// Used both as the destination port and as the local bind port, so the sockets in
        /// InitTransport and SendUnicastMessage bind to this same local port.
        /// </summary>
        public const int MulticastPort = 5353;

        /// <summary>
        /// Upper bound for the query backoff: 3,600,000 ms is one hour.
        /// </summary>
        private const int msPerHour = 3600000;

        #endregion

        #region Delegates, Events, and Enums

        public event EventHandler<ResolvedServiceEventArgs>? ServiceInstanceResolved;

        public event EventHandler<ResolvedServiceEventArgs>? ServiceInstanceRemoved;

        #endregion

        #region Constructors, Destructors, and Finalizers

        /// <summary>
        /// No interface is set here, so InitTransport falls back to the default multicast adapter
        /// and stores it in NetworkInterface.
        /// </summary>
        public DiscoveryService()
        {
            Init();
        }

        public DiscoveryService(NetworkInterface networkInterface)
        {
            NetworkInterface = networkInterface;
            Init();
        }

        /// <summary>
        /// Builds the dispatcher around this service and the cache around the dispatcher, then
        /// wires the cache events and the query timer; the timer is created stopped with the 1000
        /// ms starting interval and is first started by RunQueryAsync.
        /// </summary>
        private void Init()
        {
            dispatcher = new MessageDispatcher(this);
            cache = new Cache(dispatcher);
            cache.ResolvedServiceInstance += OnResolvedServiceInstance;
            cache.RemovedServiceInstance += OnRemovedServiceInstance;

            queryTimer = new Timer(queryInterval);
            queryTimer.Elapsed += OnQueryTimerTick;
        }

        /// <summary>
        /// Writes one log line per address of the instance, then forwards the same args to
        /// ServiceInstanceResolved subscribers.
        /// </summary>
        private void OnResolvedServiceInstance(object? sender, ResolvedServiceEventArgs e)
        {
            e.ServiceInstance.Addresses.ToList().ForEach(ip => LogInformation($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: Resolved service instance {e.ServiceInstance.FQDN} at {ip}:{e.ServiceInstance.Port}"));
            RaiseServiceInstanceResolvedEvent(e);
        }

        private void OnRemovedServiceInstance(object? sender, ResolvedServiceEventArgs e)
        {
            LogInformation($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: Resolved service instance {e.ServiceInstance.FQDN} has been removed from the cache");
            RaiseServiceInstanceRemovedEvent(e);
        }

        /// <summary>
        /// Replaces any existing socket with a new one; returns true only when binding, connecting
        /// and joining the group all succeed, and every failure path logs and returns false without
        /// touching IsRunning.
        /// </summary>
        private bool InitTransport()
        {
            bool result = false;
            if (transport != null)
                DisposeTransport();

            if (NetworkInterface == null)
            {
                // The adapter picked here stays in NetworkInterface, so later restarts take the
                // else branch with this same adapter.
                NetworkInterface = NetworkInformation.GetDefaultMulticastAdapter();
                if (NetworkInterface == null)
                {
                    LogWarning("DiscoveryService: No active network interface found that supports multicast IPv4");
                    return result;
                }
                
                var addr = NetworkInformation.GetAdapterIPAddress(NetworkInterface);
                // If the default adapter has no address, localEndPoint keeps whatever value it
                // already had.
                if (addr != null)
                    localEndPoint = new IPEndPoint(addr, MulticastPort);
            }
            else
            {
                // An interface that was set explicitly must be up, support multicast and have an
                // address from GetAdapterIPAddress, checked in that order.
                if (NetworkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    LogWarning($"DiscoveryService: Network interface {NetworkInterface.Name} is not up");
                    return result;
                }
                    
                if (!NetworkInterface.SupportsMulticast)
                {
                    LogWarning($"DiscoveryService: Network interface {NetworkInterface.Name} does not support multicast");
                    return result;
                }

                IPEndPoint? endPoint = null;

                IPAddress? addr = NetworkInformation.GetAdapterIPAddress(NetworkInterface);
                if (addr != null)
                    endPoint = new IPEndPoint(addr, MulticastPort);

                if (endPoint == null)
                {
                    LogWarning($"DiscoveryService: Network interface {NetworkInterface.Name} does not have an IPv4 address");
                    return result;
                }

                localEndPoint = endPoint;
            }

            try
            {
                // Binds to the interface address on the multicast port; the receive handler is
                // attached before Connect and the group join, so packets arriving after the join
                // reach OnDataIn.
                transport = new UdpClient(localEndPoint, MulticastPort);

                transport.DataReceived += OnDataIn;
                transport.Connect(false);

                transport.JoinMulticastGroup(IPAddress.Parse(MulticastAddress));
                // The cache gets the endpoint the socket actually bound to.
                cache.LocalEndPoint = transport.LocalEndPoint;
                result = true;
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Unhooks the handler, leaves the group and disposes the socket; the null check and the
        /// reset to null make repeated calls do nothing.
        /// </summary>
        private void DisposeTransport()
        {
            if (transport != null)
            {
                transport.DataReceived -= OnDataIn;
                transport.DropMulticastGroup(IPAddress.Parse(MulticastAddress));
                transport.Dispose();
                transport = null;
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// The delegate is read under eventLock and invoked after the lock is released, so handlers
        /// run without holding it, and a concurrent unsubscribe does not change the list being
        /// invoked.
        /// </summary>
        protected virtual void RaiseServiceInstanceResolvedEvent(ResolvedServiceEventArgs? args)
        {
            EventHandler<ResolvedServiceEventArgs>? handler;
            lock (eventLock)
                handler = ServiceInstanceResolved;
            handler?.Invoke(this, args);
        }

        protected virtual void RaiseServiceInstanceRemovedEvent(ResolvedServiceEventArgs? args)
        {
            EventHandler<ResolvedServiceEventArgs>? handler;
            lock (eventLock)
                handler = ServiceInstanceRemoved;
            handler?.Invoke(this, args);
        }

        /// <summary>
        /// Set true only after StartService gets a working transport; OnDataIn, QueryServicesAsync
        /// and RunQueryAsync do nothing while it is false.
        /// </summary>
        public bool IsRunning { get; private set; }

        public Cache Cache => cache;

        /// <summary>
        /// Read by InitTransport on each start; a change made while running takes effect only after
        /// StopService and then StartService.
        /// </summary>
        public NetworkInterface? NetworkInterface { get; set; } = null;


        /// <summary>
        /// Gives the profile the shared dispatcher and listens for its queries; a profile added
        /// while stopped is announced later by StartService, and one added while running is
        /// announced at once.
        /// </summary>
        public void AddProfile(ServiceProfile profile)
        {
            if (profiles == null)
                profiles = new List<ServiceProfile>();
            profiles.Add(profile);
            profile.Dispatcher = dispatcher;
            profile.QueryReceived += OnQueryReceived;
            if (IsRunning)
                profile.Announce();
        }

        /// <summary>
        /// Records the encoded bytes of a query that a profile received, so an identical message is
        /// then treated as a duplicate by SendMessageAsync and by the 20 ms echo check in OnDataIn.
        /// </summary>
        private void OnQueryReceived(object? sender, QueryReceivedEventArgs e)
        {
            List<byte[]> chunks = e.Message.Encode();
            byte[] messageBytes = GetMessageBytes(chunks);

            recentMessages.AddOrUpdate(messageBytes);
        }

        /// <summary>
        /// Starts the mDNS discovery service on the specified network interface.
        /// </summary>
        /// <returns></returns>
        public bool StartService()
        {
            // Returns false when already running, so a second call does not rebuild the socket.
            if (IsRunning)
                return false;

            if (!InitTransport())
            {
                LogWarning($"{nameof(DiscoveryService)} [{transport?.LocalEndPoint}]: failed to initialize transport. Service could not be started");
                return false;
            }

            IsRunning = true;
            LogDebug($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: Starting service on specified NIC");
            // Every registered profile announces itself on each successful start.
            profiles.ForEach(profile => profile.Announce());
            return true;
        }

        public void StopService()
        {
            if (!IsRunning)
                return;

            IsRunning = false;

            // Packets are already ignored because IsRunning is false; the dispatcher is then
            // reset, the socket closed, the backoff reset to 1000 ms and the cache emptied.
            // queriedServices is kept, but nothing is queried again until QueryServicesAsync runs.
            dispatcher.Reset();
            DisposeTransport();
            queryTimer.Stop();
            queryInterval = 1000;
            queryTimer.Interval = queryInterval;

            cache.Clear();
        }

        public IEnumerable<ResolvedServiceInstance> GetResolvedServiceInstances(string service) => cache.GetResolvedServiceInstances(service);

        /// <summary>
        /// Queries the specified services using mDNS.
        /// </summary>
        /// <param name="services">A list of services to query.</param>
        public Task QueryServicesAsync(List<string> services) => QueryServicesAsync(services.ToArray());

        /// <summary>
        /// Queries the specified services using mDNS.
        /// </summary>
        /// <param name="services">An array of services to query.</param>
        public async Task QueryServicesAsync(params string[] services)
        {
            if (services == null || services.Length == 0)
            {
                LogWarning($"{nameof(DiscoveryService)} [{transport?.LocalEndPoint}]: No services specified to query.");
                return;
            }

            if (!IsRunning)
            {
                LogInformation($"{nameof(DiscoveryService)} [{transport?.LocalEndPoint}]: Service is not running. Please start the service before sending queries.");
                return;
            }

            var queried = new List<DomainName>();

            foreach (string service in services)
            {
                queried.Add(new DomainName(service));
            }

            // The new list replaces any earlier one for both the query loop and the cache, and the
            // backoff restarts at 1000 ms.
            queriedServices = queried;
            cache.Services = queriedServices;
            queryInterval = 1000;
            queryTimer.Interval = queryInterval;

            // Waits a random delay, with the bounds 20 and 120 ms passed to RandomGenerator.Get,
            // before the first query.
            int delay = RandomGenerator.Get(20, 120);
            await Task.Delay(delay).ConfigureAwait(false);

            await RunQueryAsync().ConfigureAwait(false);
        }

        public void AskPTRQuestion(string service)
        {
            AskQuestion(service, QType.PTR);
        }

        /// <summary>
        /// Sends nothing directly: the one-question message goes to the dispatcher's Aggregate, and
        /// any exception from that call is logged rather than thrown.
        /// </summary>
        public void AskQuestion(string name, QType qType)
        {
            var message = new Message();
            var question = new Question(name, qType, QClass.Internet, false);
            message.AddQuestion(question);
            try
            {
                dispatcher.Aggregate(message, 15, 0, 1, false);
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }

        /// <summary>
        /// Handles the query timer tick.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnQueryTimerTick(object? sender, ElapsedEventArgs? e)
        {
            // The timer is stopped here and restarted by RunQueryAsync, so it fires once per
            // query. Example: 1000 ms doubles to 2000, 4000 and so on up to 2,048,000, then
            // 4,096,000 is capped to 3,600,000, and the interval stays at one hour from then on.
            queryTimer.Stop();

            if (queryInterval < msPerHour)
            {
                queryInterval *= 2;
                if (queryInterval > msPerHour)
                    queryInterval = msPerHour;
            }
            queryTimer.Interval = queryInterval;

            RunQueryAsync().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Queries the specified services using DNS-SD.
        /// </summary>
        private async Task RunQueryAsync()
        {
            // Returns before restarting the timer when stopped, which ends the repeat loop.
            if (!IsRunning)
                return;
            queryTimer.Start();
            Message message = new Message();

            // All queried services share one message, each as a PTR question plus, when the cache
            // already has a node for that name, that node's records as known answers.
            foreach (DomainName service in queriedServices)
            {
                Question question = new Question(service, QType.PTR, QClass.Internet, false);
                message.AddQuestion(question);

                // See if we have this PTR record cached already
                if (cache.TryGetNode(service, out Node? pointerNode))
                {
                    if (pointerNode != null)
                        message.AddKnownAnswers(pointerNode.Resources);
                }

                LogVerbose($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: Sending PTR query for service {service}");
            }

            // RFC 6762 7.2 Multi-Packet known answer lists, plus we don't want the Cache to detect the query as a rollback since we are technically sending a response
            cache.PauseResolver();
            await SendMessageAsync(message).ConfigureAwait(false);
        }

        public bool TryRemoveRecord(DomainName domain)
        {
            return cache.TryRemoveNode(domain);
        }

        /// <summary>
        /// With no recipient the message is multicast using checkDuplicate. With a recipient it is
        /// sent unicast to that endpoint and also multicast, and the multicast copy always has the
        /// duplicate check on.
        /// </summary>
        public Task<int> DispatchMessageAsync(Message message, bool checkDuplicate = true, IPEndPoint? recipient = null)
        {
            if (recipient == null)
                return SendMessageAsync(message, checkDuplicate);
            else
            {
                SendUnicastMessage(recipient, message);
                return SendMessageAsync(message, true);
            }
        }

        /// <summary>
        /// Skips the duplicate check but still records the bytes in recentMessages.
        /// </summary>
        public Task<int> SendTestMessageAsync(Message message)
        {
            return SendMessageAsync(message, false);
        }

        /// <summary>
        /// The chunks are joined into one byte array that serves as the recentMessages key. A match
        /// returns 0 without sending; otherwise the entry is refreshed and each chunk is multicast.
        /// Any exception, including one from encoding, is logged and yields 0.
        /// </summary>
        private async Task<int> SendMessageAsync(Message message, bool checkDuplicate = true)
        {
            try
            {
                List<byte[]> chunks = message.Encode();
                byte[] buffer = GetMessageBytes(chunks);

                if (checkDuplicate)
                {
                    // Check to see if we've recently sent this response
                    if (recentMessages.TryGetValue(buffer, out _))
                    {
                        LogDebug($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: discarding duplicate message.");
                        return 0;
                    }
                }

                // Save messages to prevent rapid-fire sending of duplicate messages
                recentMessages.AddOrUpdate(buffer);

                return await SendMessageInternalAsync(chunks).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogException(e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Sends the chunks one at a time in order, awaiting each, and returns the sum of the byte
        /// counts.
        /// </summary>
        private async Task<int> SendMessageInternalAsync(IList<byte[]> chunks)
        {
            int bytesSent = 0;
            foreach (byte[] chunk in chunks)
            {
                bytesSent += await transport.SendAsync(multicastEndPoint, chunk).ConfigureAwait(false);
            }
            return bytesSent;
        }

        /// <summary>
        /// Opens a separate socket on the same local endpoint with Connect(true), starts a send of
        /// each chunk to the querier without awaiting it, and logs any failure; this path does not
        /// record the message in recentMessages.
        /// </summary>
        private void SendUnicastMessage(IPEndPoint querier, Message message)
        {
            try
            {
                using var unicast = new UdpClient(localEndPoint, MulticastPort);
                unicast.Connect(true);

                var chunks = message.Encode();

                foreach (byte[] chunk in chunks)
                {
                    unicast.SendAsync(querier, chunk).SafeFireAndForget(ex => LogException(ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Handles incoming messages from the mDNS multicast group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDataIn(object? sender, UdpDataTransferEventArgs? e)
        {
            if (!IsRunning)
                return;
            // Packets of 12 bytes or fewer, no longer than a DNS header, are dropped before
            // decoding.
            if (e.BytesTransferred <= 12)
                return;

            // The received buffer is copied under rxLock, and decoding works on the copy.
            byte[] buffer = new byte[e.Buffer!.Length];
            lock (rxLock)
            {
                Array.Copy(e.Buffer, buffer, e.Buffer!.Length);
            }

            var message = new Message();
            message.Sender = e.RemoteEP;
            message.Decode(buffer, 0);
            // A message with any RCODE other than NoErrorCondition is logged and dropped.
            if (message.RCODE != RCODE.NoErrorCondition)
            {
                LogWarning($"{nameof(DiscoveryService)} [{transport.LocalEndPoint}]: mDNS response from {e.RemoteEP} has unsupported RCODE ({message.RCODE}).");
                return;
            }

            // Check to see if we've recently sent this response
            if (recentMessages.TryGetValue(buffer, out DateTime sentAt) &&
                (message.TimeStamp - sentAt).TotalMilliseconds < 20)
            {
                /*
                 * RFC 6762 7.1.  Duplicate Question Suppression
                 * http://www.rfc-editor.org/rfc/rfc6762.txt
                 * Just because this host has recently given an answer to a given query (perhaps due to being
                 * multihomed, or due to seeing the query packet twice), it does not mean that other hosts have
                 * necessarily received the query
                */
                return;
            }

            // The QR flag chooses the path: when set, the message is a response for the cache;
            // when clear, it is a query for the profiles.
            if (message.QR)
                HandleResponse(message);
            else
                HandleQuery(message);
        }

        /// <summary>
        /// The profiles check the answers for conflicts before the cache stores them.
        /// </summary>
        private void HandleResponse(Message message)
        {
            FindNamingConflicts(message);
            cache.AddOrUpdate(message);
        }

        /// <summary>
        /// Checks inbound answers for naming conflicts with the registered profiles.
        /// </summary>
        private void FindNamingConflicts(Message message)
        {
            if (profiles == null)
                return;

            foreach (var profile in profiles)
            {
                profile.ResolveConflicts(message.AnswerRRs);
            }
        }

        /// <summary>
        /// Handles inbound mDNS queries.
        /// </summary>
        private void HandleQuery(Message message)
        {
            if (profiles == null)
                return;

            foreach (var profile in profiles)
            {
                profile.AnswerQuestions(message);
            }
        }

        /// <summary>
        /// Concatenates the chunks in order; chunks of 100 and 50 bytes give a 150-byte array with
        /// the second chunk starting at offset 100, and an empty list gives an empty array.
        /// </summary>
        private byte[] GetMessageBytes(IList<byte[]> chunks)
        {
            byte[] buffer = new byte[chunks.Sum(b => b.Length)];
            int i = 0;
            foreach (byte[] chunk in chunks)
            {
                Array.Copy(chunk, 0, buffer, i, chunk.Length);
                i += chunk.Length;
            }
            return buffer;
        }

        /// <summary>
        /// Passes the level on to the cache, once it exists, and to each non-null profile.
        /// </summary>
        public override void SetLoggingLevel(LogLevel level)
        {
            base.SetLoggingLevel(level);
            cache?.SetLoggingLevel(level);

            if (profiles != null)
            {
                foreach (ServiceProfile profile in profiles)
                {
                    if (profile == null)
                        continue;
                    profile.SetLoggingLevel(level);
                }
            }
        }

        #endregion

        #region Protected Members

        #endregion

        #region Internal Members

        #endregion

        #region Private Members

        private bool isDisposed = false;

        // The endpoint the service is sending/receiving on.
        private IPEndPoint multicastEndPoint = new IPEndPoint(IPAddress.Parse(MulticastAddress), MulticastPort);
        /// <summary>
        /// Local address and port the multicast socket binds to; SendUnicastMessage binds to it as
        /// well.
        /// </summary>
        private IPEndPoint? localEndPoint = null;

        // UDP client
        private UdpClient transport = null;

        // profiles for answering queries
        private List<ServiceProfile> profiles = new();

        // A list of queried services
        private List<DomainName> queriedServices = new();
        /// <summary>
        /// Holds encoded message bytes with the time each was recorded; used to suppress duplicate
        /// outbound messages and to filter inbound echoes.
        /// </summary>
        private RecentMessages recentMessages = new();
        /// <summary>
        /// Current query timer interval in milliseconds; QueryServicesAsync and StopService reset
        /// it to 1000, and OnQueryTimerTick doubles it up to msPerHour.
        /// </summary>
        private double queryInterval = 1000;
        private Timer queryTimer = null;
        private Cache cache = null;
        private MessageDispatcher dispatcher = null;
        private object eventLock = new object();
        private object rxLock = new object();

        #endregion

        #region Overrides, Operators and overloaded IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once. With disposing true it stops the service, unhooks and disposes the
        /// timer, and unhooks the cache events; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    StopService();
                    queryTimer.Elapsed -= OnQueryTimerTick;
                    queryTimer.Dispose();

                    cache.ResolvedServiceInstance -= OnResolvedServiceInstance;
                    cache.RemovedServiceInstance -= OnRemovedServiceInstance;
                }

                isDisposed = true;
            }
        }
        #endregion
    }
}
