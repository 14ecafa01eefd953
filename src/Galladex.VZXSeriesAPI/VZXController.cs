/*
 * Manages one JSON-RPC over WebSocket session with a VZX device. It picks the target address from
 * a static IP, or from a host name looked up in the mDNS cache, then connects, logs in, pulls an
 * initial change set and afterwards polls for further change sets on a timer, feeding each one
 * into VZXData. IsSessionActive records that a session is wanted and drives every reconnect path:
 * connection drops, connect and send timeouts and mDNS announcements of a new address all go
 * through CloseConnectionAsync, followed by ConnectInternalAsync when AutoReconnect allows. One
 * shared CancellationTokenSource is cancelled on each close so that pending connects and reconnect
 * delays stop, then replaced for the next attempt. User-facing status text leaves through
 * DeviceStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Galladex.Discovery.MDNS;
using Galladex.Transport.WebSocket;
using Galladex.Utilities;
using Galladex.Utilities.Logging;
using Newtonsoft.Json;
using EventArgs = System.EventArgs;

namespace Galladex.VZXSeriesAPI
{
    public class VZXController : LoggingRoot
    {
        /// <summary>
        /// Poll period in milliseconds for the getChangeSet timer; it only takes effect once
        /// StartPolling runs after the initial sync.
        /// </summary>
        private int changeSetPollInterval = 100;    // ms (0.1s) default
        public int ChangeSetPollInterval
        {
            get => changeSetPollInterval;
            set
            {
                // Out-of-range values are clamped rather than rejected, e.g. 20 becomes 50 and
                // 20000 becomes 10000.
                value = Math.Max(50, Math.Min(10000, value));   // Clamped 0.05s to 10s
                changeSetPollInterval = value;
                if (changeSetPollTimer == null) return;
                changeSetPollTimer.Interval = value;
                // A running timer is stopped and restarted so the new interval is used from now
                // rather than after the pending tick.
                if (changeSetPollTimer.Enabled)
                {
                    changeSetPollTimer.Stop();
                    changeSetPollTimer.Start();
                }
            }
        }

        public string Username { get; set; } = "";
        public string Password { get; set; } = "";

        public string HostName { get; set; } = "";
        public string StaticIpAddress { get; set; } = "";
        /// <summary>
        /// Set only by ConnectInternalAsync after the address parses, so until the next successful
        /// resolution it still holds the previous address, which status messages and the IP change
        /// check in OnResolvedDevice rely on.
        /// </summary>
        public string ActiveIpAddress { get; private set; } = "";

        /// <summary>
        /// True from the moment a connection is requested until it is deliberately ended; it stays
        /// true across drops and reconnects, which is what tells OnConnectionChanged and
        /// OnResolvedDevice to keep trying.
        /// </summary>
        public bool IsSessionActive { get; private set; }
        public bool IsConnected => wsClient.IsConnected;
        public string DeviceStatus => deviceStatus;

        public bool AutoReconnect { get; set; } = true;

        private bool autoConnect;
        public bool AutoConnect
        {
            get => autoConnect;
            set
            {
                autoConnect = value;
                if (autoConnect)
                {
                    // Setting true starts a delayed connect without awaiting it; setting false
                    // does not stop a pending one, but DoAutoConnect re-checks the flag after its
                    // delay.
                    DoAutoConnect().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: DoAutoConnect(): {ex.Message}"));
                }
            }
        }

        private int autoConnectDelay = 3000;    // ms (3s) default
        public int AutoConnectDelay
        {
            get => autoConnectDelay;
            set
            {
                // value is milliseconds
                // Clamp 0.5 to 60 seconds to avoid a negative time or a VERY long delay
                value = Math.Max(500, Math.Min(60000, value));  // Clamped 0.5s to 60s
                autoConnectDelay = value;
            }
        }

        private int autoReconnectInterval = 5000;   // ms (5s) default
        public int AutoReconnectInterval
        {
            // Stored in milliseconds but exposed in seconds, so setting 0 stores 1000 and reading
            // it back gives 1.
            get => autoReconnectInterval / 1000;
            set
            {
                // value is seconds, set the value in ms internally.
                // Clamp 1 to 3600 seconds.
                value = Math.Max(1, Math.Min(3600, value));     // Clamped 1s to 3600s (1h)
                value *= 1000;
                autoReconnectInterval = value;
            }
        }

        /// <summary>
        /// Passed to the WebSocket client as the connect timeout; expiry reaches the
        /// TimeoutException handler in the private ConnectAsync.
        /// </summary>
        private int connectTimeout = 5000;  // ms (5s)

        /// <summary>
        /// Passed to SendMessageWithResponseTimeoutAsync; expiry makes SendCommand start a
        /// reconnect.
        /// </summary>
        private int sendTimeout = 10000;    // ms (10s)

        public Model Model => model;
        public Device Device => device;

        internal VZXData VZXData => vzxData;

        #region Event Definitions & Invoker
        /// <summary>
        /// Guards reading and writing the event delegates, so each raiser takes a snapshot under
        /// the lock and invokes it outside, which keeps handlers from running while the lock is
        /// held.
        /// </summary>
        private object eventLock = new();
        private readonly object messageIdLock = new();

        /// <summary>
        /// Forwards subscriptions straight to the WebSocket client's event, so this controller
        /// never raises it itself.
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsConnectedChanged
        {
            add { lock (eventLock) { wsClient.IsConnectedChanged += value; } }
            remove { lock (eventLock) { wsClient.IsConnectedChanged -= value; } }
        }

        public event EventHandler<EventArgs<string>>? DeviceStatusChanged;
        protected virtual void RaiseDeviceStatusChangedEvent(string status)
        {
            // The message is stored before handlers run, so DeviceStatus returns the latest text
            // even to a handler that reads it.
            deviceStatus = status;
            EventHandler<EventArgs<string>>? handler;
            lock (eventLock) { handler = DeviceStatusChanged; }
            handler?.Invoke(this, new EventArgs<string>(status));
        }

        public event EventHandler? SynchronizationCompleted;
        protected virtual void RaiseSynchronizationCompletedEvent()
        {
            EventHandler? handler;
            lock (eventLock) { handler = SynchronizationCompleted; }
            handler?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? InternalMediaFilesChanged;
        protected virtual void RaiseInternalMediaFilesChangedEvent()
        {
            EventHandler? handler;
            lock (eventLock) { handler = InternalMediaFilesChanged; }
            handler?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? ExternalMediaFilesChanged;
        protected virtual void RaiseExternalMediaFilesChangedEvent()
        {
            EventHandler? handler;
            lock (eventLock) { handler = ExternalMediaFilesChanged; }
            handler?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private VZXData vzxData;
        private Device device;

        private WebSocketClient wsClient;
        private System.Timers.Timer? changeSetPollTimer;

        private Model model;
        private string deviceStatus = "";

        /// <summary>
        /// Reset to 0 on every connect so the login request, the first command sent, always gets id
        /// 0, which OnMessageReceived uses to spot the login reply.
        /// </summary>
        private int messageId = 0;
        /// <summary>
        /// Accumulates change set frames until a frame ending in "}}" completes the JSON;
        /// isChangeSet marks that buffering is in progress.
        /// </summary>
        private string rxBuffer = "";
        private bool isChangeSet;

        private int port = 80;
        private string scheme = "ws";

        private CancellationTokenSource? cancellationTokenSource;

        /// <summary>
        /// Set after the first successful socket connect; it separates the first automatic connect
        /// from later reconnects in DoAutoConnect and OnResolvedDevice.
        /// </summary>
        private bool hasConnected = false;
        /// <summary>
        /// When true, OnConnectionChanged skips the plain disconnected status for a non-session
        /// disconnect.
        /// </summary>
        private bool isMismatch = false;

        public VZXController(Model model, WebSocketScheme scheme)
        {
            // Create model data
            this.model = model;
            vzxData = new VZXData();

            // Create device based on model
            device = new Device(this, this.model);

            // Set default values for port based on scheme
            if (scheme == WebSocketScheme.Secure)
            {
                this.scheme = "wss";
                port = 443;
            }
            else
            {
                this.scheme = "ws";
                port = 80;
            }

            // Create Web Socket
            wsClient = new WebSocketClient();
            wsClient.MessageReceived += OnMessageReceived;
            wsClient.IsConnectedChanged += OnConnectionChanged;

            // Create change set poll timer, used to call GetChangeSet() at regular intervals
            changeSetPollTimer = new(changeSetPollInterval);
            // System.Timers.Timer repeats by default, so each tick sends a new getChangeSet
            // without waiting for the previous reply.
            changeSetPollTimer.Elapsed += (sender, e) => GetChangeSet();
            
            // Subscribe to MDNS service instance resolved event to keep IP address up to date, 
            // and attempt to reconnect after a disconnect if the IP address has changed
            DiscoveryManager.ServiceInstanceResolved += OnResolvedDevice;
        }

        private async Task DoAutoConnect()
        {
            // The flags are re-checked after the wait because the user may have connected,
            // disconnected or turned AutoConnect off meanwhile.
            await Task.Delay(autoConnectDelay);
            if (AutoConnect && !IsSessionActive && !hasConnected)
            {
                await ConnectAsync();
            }
        }

        #region Connect/Disconnect Logic
        public async Task ConnectAsync()
        {
            if (IsSessionActive)
            {
                LogWarning($"{nameof(VZXController)}: Session already started, cannot connect again.");
                return;
            }

            if (string.IsNullOrEmpty(StaticIpAddress) && string.IsNullOrEmpty(HostName))
            {
                LogWarning($"{nameof(VZXController)}: No static IP address or hostname specified, cannot continue.");
                RaiseDeviceStatusChangedEvent($"No static IP address or hostname specified. Cannot continue!");
                return;
            }

            // Marked active before any resolution work, so ResolveIpFromMdns can leave it set and
            // let a later mDNS announcement finish the connect when AutoReconnect is on.
            IsSessionActive = true;
            await ConnectInternalAsync();
        }

        private async Task ConnectInternalAsync()
        {
            // A static IP always takes precedence; the host name is only consulted when no static
            // IP is set.
            string? address = StaticIpAddress;
            if (string.IsNullOrEmpty(address))
            {
                address = ResolveIpFromMdns(HostName);
                // IsSessionActive is left as ResolveIpFromMdns set it: still true when waiting for
                // discovery, false when the attempt was abandoned.
                if (string.IsNullOrEmpty(address)) return;
            }

            if (!IPAddress.TryParse(address, out _))
            {
                LogWarning($"{nameof(VZXController)}: '{address}' is an invalid IP address, cannot continue.");
                RaiseDeviceStatusChangedEvent($"'{address}' is an invalid IP address. Cannot continue!");
                IsSessionActive = false;
                return;
            }
            
            ActiveIpAddress = address!;

            await ConnectAsync(scheme, address!, "/roadielink/v1", port, "json");
        }

        // This method is used to get the IP address of the device from the mDNS cache, 
        // if the static IP address is not specified.
        // It returns null if the IP address could not be resolved, in which case
        // the caller should not proceed with connecting.
        private string? ResolveIpFromMdns(string hostName)
        {
            // Reads only the already resolved cache; no new query is made, so a device not yet
            // announced is treated as missing.
            var deviceInstances = DiscoveryManager.GetResolvedServiceInstances("_roadielink._tcp.local");
            if (!deviceInstances.Any())
            {
                // With AutoReconnect on, the session is left active so OnResolvedDevice can
                // connect when the device appears; with it off, the session ends here.
                if (AutoReconnect)
                {
                    LogInformation($"{nameof(VZXController)}: No resolved devices found in the mDNS cache, waiting for discovery.");
                    RaiseDeviceStatusChangedEvent($"No resolved devices found in the mDNS cache, waiting for discovery.");
                    return null;
                }
                else
                {
                    LogInformation($"{nameof(VZXController)}: No resolved devices found in the mDNS cache, check network and try again.");
                    RaiseDeviceStatusChangedEvent($"No resolved devices found in the mDNS cache.\nPlease check the device and network connections then try again.");
                    IsSessionActive = false;
                    return null;
                }
            }

            // Find the named device
            ResolvedServiceInstance? resolved = deviceInstances.FirstOrDefault(d => d?.HostName == hostName);
            if (resolved == null)
            {
                if (AutoReconnect)
                {
                    LogInformation($"{nameof(VZXController)}: {hostName} not found in the mDNS cache, waiting for discovery.");
                    RaiseDeviceStatusChangedEvent($"{hostName} not found in the mDNS cache, waiting for discovery.");
                    return null;
                }
                else
                {
                    LogInformation($"{nameof(VZXController)}: {hostName} not found in the mDNS cache, check network and try again.");
                    RaiseDeviceStatusChangedEvent($"{hostName} not found in the mDNS cache.\nPlease check the device and network connections then try again.");
                    IsSessionActive = false;
                    return null;
                }
            }

            // Only the first address of the matching instance is used.
            string? address = resolved.Addresses.FirstOrDefault()?.ToString();
            if (string.IsNullOrEmpty(address))
            {
                if (AutoReconnect)
                {
                    LogWarning($"{nameof(VZXController)}: No IP address found for {hostName} in the mDNS cache, cannot continue.");
                    RaiseDeviceStatusChangedEvent($"No IP address found for {hostName} in the mDNS cache. Cannot continue!");
                    return null;
                }
                else
                {
                    LogInformation($"{nameof(VZXController)}: No IP address found for {hostName} in the mDNS cache, check device and try again.");
                    RaiseDeviceStatusChangedEvent($"No IP address found for {hostName} in the mDNS cache.\nPlease update the device settings then try again.");
                    IsSessionActive = false;
                    return null;
                }
            }

            return address;
        }

        private async Task ConnectAsync(string scheme, string host, string path, int port, string subProtocol)
        {
            var uri = new Uri($"{scheme}://{host}:{port}{path}");
            // Runs before the try so each new socket starts with id 0 even if a previous one never
            // reached login.
            messageId = 0;

            try
            {
                // A token cancelled by an earlier close is replaced here, otherwise this connect
                // would be cancelled at once.
                RenewCancellationTokenSource();

                LogInformation($"{nameof(VZXController)}: Attempting to connect to {uri}");
                RaiseDeviceStatusChangedEvent($"Attempting to connect to {host}");
                await wsClient.ConnectAsync(uri, subProtocol, connectTimeout, cancellationTokenSource?.Token ?? CancellationToken.None);

                // Allow attempts to reconnect now that we've connected at least once.
                hasConnected = true;
            }
            catch (TimeoutException)
            {
                if (AutoReconnect)
                {
                    LogWarning($"{nameof(VZXController)}: ConnectAsync() timed out, attempting to reconnect in {autoReconnectInterval} milliseconds");
                    RaiseDeviceStatusChangedEvent($"Connection attempt to {host} timed out. Attempting to reconnect.");
                    // Started without awaiting because ReconnectAsync itself closes the
                    // connection, waits and calls back into this method.
                    ReconnectAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                }
                else
                {
                    LogWarning($"{nameof(VZXController)}: ConnectAsync() timed out, connection aborted");
                    RaiseDeviceStatusChangedEvent($"Connection attempt to {host} timed out.\nPlease check the device and network connections then try again.");
                    EndSessionAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled connect leaves IsSessionActive untouched; whoever cancelled owns the
                // session state.
                LogDebug($"{nameof(VZXController)}: ConnectAsync() connection attempt cancelled");
            }
        }

        public async Task DisconnectAsync()
        {
            // The status is raised even when no session is active, while the close itself is
            // skipped in that case.
            RaiseDeviceStatusChangedEvent($"{ActiveIpAddress} is disconnected");
            await EndSessionAsync();
        }

        private async Task EndSessionAsync()
        {
            // Makes repeated ends a no-op, so a second disconnect or a late timeout handler does
            // not close twice.
            if (!IsSessionActive) return;

            IsSessionActive = false;
            await CloseConnectionAsync();
        }

        private async Task CloseConnectionAsync()
        {
            // Logout goes out first while the socket may still be open; SendCommand skips it
            // silently if the socket is already closed.
            await Logout();
            StopPolling();
            // Emptying the data lets the next change set be treated as the initial sync, since
            // OnMessageReceived tests for an empty device collection.
            vzxData.Clear();

            // Cancelling before the socket closes stops any in-flight connect or reconnect delay
            // that holds this token.
            cancellationTokenSource?.Cancel();
            await wsClient.DisconnectAsync();
            // A fresh source is in place before any caller waits on the token again, e.g. the
            // delay in ReconnectAsync right after this close.
            RenewCancellationTokenSource();
        }

        private void OnConnectionChanged(object? sender, EventArgs<bool> e)
        {
            // A new socket for a wanted session triggers login; sync and polling follow from the
            // login reply in OnMessageReceived.
            if (IsSessionActive && e.Value)
            {
                Login();
                RaiseDeviceStatusChangedEvent($"Connecting to {ActiveIpAddress}");
            }
            else if (IsSessionActive && !e.Value)
            {
                if (AutoReconnect)
                {
                    RaiseDeviceStatusChangedEvent($"Lost connection to {ActiveIpAddress}. Attempting to reconnect.");
                    ReconnectAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                }
                else
                {
                    EndSessionAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                    RaiseDeviceStatusChangedEvent($"Lost connection to {ActiveIpAddress}. Please try reconnecting.");
                }
            }
            else if (!isMismatch)
            {
                RaiseDeviceStatusChangedEvent($"{ActiveIpAddress} is disconnected");
            }
        }
        #endregion

        #region MDNS Event Handler
        /// <summary>
        /// An async void handler, so every failure has to be caught here; nothing else can observe
        /// the exception.
        /// </summary>
        private async void OnResolvedDevice(object? sender, ResolvedServiceEventArgs e)
        {
            try
            {
                string? ipAddress = e.ServiceInstance.Addresses.FirstOrDefault()?.ToString();
                // Connect for the first time: the host matches, a connection is wanted
                // (AutoConnect, or a session waiting for discovery) and no socket has ever
                // connected.
                bool isAutoConnect = (e.ServiceInstance.HostName == HostName && (AutoConnect || IsSessionActive) && !hasConnected);
                // Reconnect: a session that has connected before is still wanted, auto reconnect
                // is on and the address comes from mDNS, not a static IP.
                bool isAutoReconnect = string.IsNullOrEmpty(StaticIpAddress) && (e.ServiceInstance.HostName == HostName && AutoReconnect && hasConnected && IsSessionActive);
                // True when the announced address differs from the one in use, e.g. the session
                // runs on address A and the device is announced on B.
                bool ipAddressChanged = (e.ServiceInstance.HostName == HostName && !string.IsNullOrEmpty(ActiveIpAddress) && ActiveIpAddress != ipAddress);

                // The flags are computed before the close so the reconnect check below still sees
                // the session as active and connected before.
                if (ipAddressChanged)
                {
                    LogInformation($"{nameof(VZXController)}: Disconnecting due to IP address change");
                    await CloseConnectionAsync();
                    // Only without a static IP can a new address be picked up automatically;
                    // otherwise the session ends and the static address must be changed.
                    if (AutoReconnect && string.IsNullOrEmpty(StaticIpAddress))
                    {
                        RaiseDeviceStatusChangedEvent($"Disconnected from {ActiveIpAddress} due to an IP address change. Attempting to reconnect.");
                    }
                    else if (string.IsNullOrEmpty(StaticIpAddress))
                    {
                        RaiseDeviceStatusChangedEvent($"Disconnected from {ActiveIpAddress} due to an IP address change. Please try reconnecting.");
                        IsSessionActive = false;
                    }
                    else
                    {
                        RaiseDeviceStatusChangedEvent($"Disconnected from {ActiveIpAddress} due to an IP address change.\nPlease reconfigure your control system.");
                        IsSessionActive = false;
                    }
                }

                if (string.IsNullOrEmpty(StaticIpAddress))
                {
                    // The socket state check avoids starting a second connect while one is in
                    // progress or already open.
                    if ((isAutoConnect || isAutoReconnect) && (wsClient?.State != WebSocketState.Connecting && wsClient?.State != WebSocketState.Open))
                    {
                        // A first automatic connect has not gone through the public ConnectAsync,
                        // so the session is marked active here instead.
                        if (isAutoConnect) IsSessionActive = true;
                        ConnectInternalAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning($"{nameof(VZXController)}: OnResolvedDevice(): {ex.Message}");
            }
        }
        #endregion

        #region Reconnect Logic
        private async Task ReconnectAsync()
        {
            // A disconnect or reconnect in progress has cancelled the token already
            if (!IsSessionActive || cancellationTokenSource?.IsCancellationRequested == true) return;

            try
            {
                // The close cancels the old token and renews it, so the delay below waits on the
                // new one and a later disconnect can still abort it.
                await CloseConnectionAsync();

                if (AutoReconnect)
                {
                    // Waits the configured interval in milliseconds; cancellation lands in the
                    // empty OperationCanceledException catch.
                    await Task.Delay(autoReconnectInterval, cancellationTokenSource?.Token ?? CancellationToken.None);
                    await ConnectInternalAsync();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                LogWarning($"{nameof(VZXController)}: ReconnectAsync() failed: {ex.Message}");
            }
        }

        // This method ensures we have an unset cancellation token source, or
        // it replaces any existing one that was previously cancelled.
        // The CTS may be cancelled immediately after creation when disconnecting.
        private void RenewCancellationTokenSource()
        {
            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new();
            }
            else if (cancellationTokenSource.IsCancellationRequested)
            {
                // The cancelled source is disposed before being replaced since it can no longer be
                // reset.
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new();
            }
        }
        #endregion

        #region Poll Logic
        private void StartPolling()
        {
            // Polling only starts on a connected socket; it is called after the initial sync
            // completes.
            if (!IsConnected || changeSetPollTimer == null) return;

            if (!changeSetPollTimer.Enabled)
            {
                changeSetPollTimer.Start();
                LogDebug($"{nameof(VZXController)}: Polling started with {ChangeSetPollInterval}ms interval");
            }
        }

        private void StopPolling()
        {
            if (changeSetPollTimer == null || !changeSetPollTimer.Enabled)
                return;

            changeSetPollTimer.Stop();
            LogDebug($"{nameof(VZXController)}: Polling stopped");
        }
        #endregion

        #region Command Send
        internal async Task SendCommand(string methodName, object? param)
        {
            // Commands sent while disconnected are dropped without an error or a log entry.
            if (IsConnected)
            {
                try
                {
                    int id = GetNextMessageId();
                    // Each request is a JSON-RPC object holding the method name, the next id and
                    // the optional params.
                    string request = JsonConvert.SerializeObject(new JsonRpcRequest<string?, int, object?>(methodName, id, param));

                    // getChangeSet is not logged because it fires on every poll tick; for login
                    // only the method name is logged so the password stays out of the log.
                    if (methodName != "getChangeSet") LogDebug($"{nameof(VZXController)}: Sending command: {(methodName == "login" ? methodName : request)}");

                    await wsClient.SendMessageWithResponseTimeoutAsync(request, sendTimeout);
                }
                catch (TimeoutException)
                {
                    // If there's a send timeout on a command we'll attempt to reconnect
                    if (AutoReconnect)
                    {
                        LogWarning($"{nameof(VZXController)}: SendCommand() timed out, attempting to reconnect in {autoReconnectInterval} milliseconds");
                    }
                    else
                    {
                        LogWarning($"{nameof(VZXController)}: SendCommand() timed out, connection aborted");
                    }
                    
                    // A reconnect is started in both branches: ReconnectAsync always closes the
                    // connection and only reconnects when AutoReconnect is on.
                    ReconnectAsync().SafeFireAndForget((ex) => LogException($"{nameof(VZXController)}: {ex.Message}"));
                }
                catch (OperationCanceledException) { }
            }
        }

        private int GetNextMessageId()
        {
            lock (messageIdLock)
            {
                // Wraps before incrementing so the counter never overflows; the id int.MaxValue
                // itself is never issued.
                if (messageId == int.MaxValue) messageId = 0;
                return messageId++;
            }
        }
        #endregion

        #region OnMessageReceived
        private void OnMessageReceived(object? sender, EventArgs<string> e)
        {
            try
            {
                // Detected by substring rather than by parsing: id 0 is always the login request
                // because messageId is reset on connect.
                if (e.Value.Contains($"\"id\":0,\"result\":true"))
                {
                    LogVerbose($"{nameof(VZXController)}: Login successful");

                    // Initial sync
                    LogVerbose($"{nameof(VZXController)}: Synchronising data");
                    RaiseDeviceStatusChangedEvent($"Synchronising data, please wait!");

                    // Do first poll
                    GetChangeSet();
                    return;
                }

                // The first frame whose result is an object starts buffering; later frames are
                // appended until the buffer ends with "}}".
                if (!isChangeSet && e.Value.Contains($"result\":{{")) isChangeSet = true;

                if (isChangeSet)
                {
                    rxBuffer += e.Value;

                    if (rxBuffer.EndsWith("}}"))
                    {
                        // Initial sync flag
                        bool synchronising = false;
                        VZXResponse? response = JsonConvert.DeserializeObject<VZXResponse>(rxBuffer);
                        if (response != null)
                        {
                            // The check happens before Update so the first change set after a
                            // connect, into empty data, counts as the initial sync.
                            if (vzxData.Device.Count == 0)
                            {
                                synchronising = true;
                            }

                            // Update model data after response is received and sync state is known
                            vzxData.Update(response.Result);

                            // The buffer and flag are cleared only after a successful parse; a
                            // parse failure clears them in the catch instead.
                            rxBuffer = "";
                            isChangeSet = false;
                            if (synchronising)
                            {
                                LogVerbose($"{nameof(VZXController)}: Synchronising data complete");
                                RaiseDeviceStatusChangedEvent($"Connected to {ActiveIpAddress}");
                                RaiseSynchronizationCompletedEvent();
                                // Default to all good if mismatch for some reason
                                isMismatch = false;

                                // Start standard polling after first sync
                                StartPolling();
                            }
                            else
                            {
                                if (response.Result.Keys.Any(k => k.Contains("internalMediaStorageFiles")))
                                {
                                    LogVerbose($"{nameof(VZXController)}: OnMessageReceived() Internal media files changed");
                                    RaiseInternalMediaFilesChangedEvent();
                                }

                                // Either new file names or a change in external media detection
                                // raises the external event.
                                if (response.Result.Keys.Any(k => k.Contains("externalMediaStorageFiles")) || response.Result.Keys.Any(k => k.Contains("externalDetected")))
                                {
                                    LogVerbose($"{nameof(VZXController)}: OnMessageReceived() External media files changed");
                                    RaiseExternalMediaFilesChangedEvent();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any frame outside a change set, such as replies to login, logout or reboot,
                    // is only parsed for logging.
                    VZXResponse? response = JsonConvert.DeserializeObject<VZXResponse>(e.Value);
                    if (response != null)
                    {
                        LogVerbose($"{nameof(VZXController)}: Command response: Method:{response.Method}, Id:{response.Id}, Params:{response.Params}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning($"{nameof(VZXController)}: OnMessageReceived() failed: {ex.Message}");
                // Dropping the partial buffer on any failure keeps one bad frame from corrupting
                // every later change set.
                rxBuffer = "";
                isChangeSet = false;
            }
        }
        #endregion

        #region Logging Configuration
        public override void SetLoggingLevel(LogLevel level)
        {
            base.SetLoggingLevel(level);
            // The level is passed on to the owned socket client and data model so that one call
            // controls all of their logging.
            wsClient?.SetLoggingLevel(level);
            vzxData?.SetLoggingLevel(level);
        }
        #endregion

        #region API Websocket Commands
        private void Login()
        {
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                LogWarning($"{nameof(VZXController)}: Login() failed: No username and/or password specified");
                // Missing credentials end the session instead of sending a login that cannot
                // succeed.
                DisconnectAsync().SafeFireAndForget((ex) => LogWarning($"{nameof(VZXController)}: Login() failed: {ex.Message}"));
            }
            else
            {
                var param = new Dictionary<string, object>()
                {
                    { "username", Username },
                    { "password", Password },
                };

                // The reply is not awaited here; OnMessageReceived recognises it by its id 0.
                SendCommand("login", param).SafeFireAndForget((ex) => LogWarning($"{nameof(VZXController)}: Login() failed: {ex.Message}"));
            }
        }

        private Task Logout()
        {
            // The task is returned so CloseConnectionAsync can await the logout attempt before it
            // stops polling and closes the socket.
            return SendCommand("logout", null).SafeFireAndForget((ex) => LogWarning($"{nameof(VZXController)}: Logout() failed: {ex.Message}"));
        }

        /// <summary>
        /// Called by the poll timer on every tick and once directly after login; each call uses a
        /// new message id.
        /// </summary>
        public void GetChangeSet()
        {
            SendCommand("getChangeSet", null).SafeFireAndForget((ex) => LogWarning($"{nameof(VZXController)}: GetChangeSet() failed: {ex.Message}"));
        }

        public async Task Reboot()
        {
            await SendCommand("reboot", null);
            // Only status text is raised here; any reconnect happens when the reboot drops the
            // socket and OnConnectionChanged runs.
            if (AutoReconnect)
            {
                RaiseDeviceStatusChangedEvent("Device is rebooting. Attempting to reconnect.");
            }
            else
            {
                RaiseDeviceStatusChangedEvent("Device is rebooting. Please try to reconnect when done.");
            }
        }
        #endregion
    }
}
