using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Galladex.Discovery.MDNS;
using Galladex.Transport.WebSocket;
using Galladex.Utilities;
using Galladex.Utilities.Logging;
using Newtonsoft.Json;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Provides an interface for communication with IX Series devices
    /// </summary>
    public class IXController : LoggingRoot
    {
        /// <summary>
        /// Event raised when the underlying websocket client's connection state changes.
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsConnectedChanged
        {
            // Subscriptions are forwarded to the websocket client, so handlers are attached to the
            // client and not to this controller.
            add
            {
                lock (eventLock)
                {
                    wsClient.IsConnectedChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    wsClient.IsConnectedChanged -= value;
                }
            }
        }

        /// <summary>
        /// Event raised when the device status changes.
        /// </summary>
        public event EventHandler<EventArgs<string>>? DeviceStatusChanged;

        /// <summary>
        /// Raises the device status changed event.
        /// </summary>
        /// <param name="status">The new device status message.</param>
        protected virtual void RaiseDeviceStatusChangedEvent(string status)
        {
            // The status is stored before handlers run, so DeviceStatus already returns the new
            // message inside a handler. The handler is copied under the lock and invoked outside
            // it.
            deviceStatus = status;
            EventHandler<EventArgs<string>>? handler;
            lock (eventLock)
            {
                handler = DeviceStatusChanged;
            }
            handler?.Invoke(this, new EventArgs<string>(status));
        }

        /// <summary>
        /// Gets the interval for polling for changes in milliseconds.
        /// This interval is used to poll the changeset endpoint for changes.
        /// Should be between 50 and 10000 milliseconds. Min is 50 and max is 10000. Default is 100.
        /// </summary>
        public int ChangeSetPollInterval
        {
            get => changeSetPollInterval;
            // Values outside the range are clamped, so 20 becomes 50 and 20000 becomes 10000. A
            // running timer is stopped and restarted so the countdown starts over at the new
            // interval.
            set
            {
                // Ensure the value is between 50 and 10000 ms
                value = Math.Max(50, Math.Min(10000, value));
                changeSetPollInterval = value;

                // Update the timer interval if it exists
                if (changeSetPollTimer != null)
                {
                    changeSetPollTimer.Interval = value;
                    if (changeSetPollTimer.Enabled)
                    {
                        changeSetPollTimer.Stop();
                        changeSetPollTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of amplifier channels available on the device.
        /// </summary>
        public int NumAmpChannels => numAmpChannels;

        /// <summary>
        /// A value indicating whether the session with the remote device has been started.
        /// </summary>
        public bool IsSessionActive { get; private set; }

        /// <summary>
        /// A value indicating whether we are connected to the remote device.
        /// </summary>
        public bool IsConnected => wsClient.IsConnected;

        /// <summary>
        /// Gets the current device status message.
        /// </summary>
        public string DeviceStatus => deviceStatus;

        /// <summary>
        /// Gets or sets the auto connect for the connection with the remote device.
        /// Default is <see langword="false"/>.
        /// </summary>
        public bool AutoConnect
        {
            get => autoConnect;
            // Each assignment of true schedules one delayed attempt. After the delay,
            // DoAutoConnect checks the flags again, so a second schedule does nothing once a
            // session is active or a connection has succeeded.
            set
            {
                autoConnect = value;
                if (autoConnect)
                { _ = DoAutoConnect().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {nameof(DoAutoConnect)}(): {ex.Message}")); }
            }
        }

        /// <summary>
        /// Gets or sets the delay in milliseconds before auto connecting.
        /// This is useful when the device may not be immediately available on the network.
        /// Will affect both static IP and mDNS configurations. 
        /// Should be between 500 and 60000 milliseconds. Min is 500 and max is 60000. Default is 3000.
        /// </summary>
        public int AutoConnectDelay
        {
            get => autoConnectDelay;
            set
            {
                // Ensure the value is between 500 and 60000 ms
                value = Math.Max(500, Math.Min(60000, value));
                autoConnectDelay = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically reconnect when a connection is
        /// lost, whether due to a lost connection or the device disconnecting.
        /// Default is <see langword="true"/>.
        /// </summary>
        public bool AutoReconnect { get; set; } = true;

        /// <summary>
        /// Gets or sets the auto reconnect interval in seconds. 
        /// Should be between 1 and 3600 seconds. Min is 1 and max is 3600. Default is 5.
        /// </summary>
        public int AutoReconnectInterval
        {
            // The value is stored in milliseconds but exposed in seconds. Setting 0 clamps to 1
            // and stores 1000, and setting 7200 clamps to 3600 and stores 3600000.
            get => autoReconnectInterval / 1000;
            set
            {
                // Ensure the value is between 1 and 3600 seconds
                value = Math.Max(1, Math.Min(3600, value));
                value = value * 1000;
                autoReconnectInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the hostname of the device.
        /// </summary>
        public string HostName { get; set; } = "";

        /// <summary>
        /// Gets or sets the static IP address of the device.
        /// </summary>
        public string StaticIpAddress { get; set; } = "";

        /// <summary>
        /// Gets the active IP address of the device.
        /// </summary>
        public string ActiveIpAddress { get; private set; } = "";

        #region Fields

        private int changeSetPollInterval = 100;
        private int numAmpChannels = 4;
        private int autoConnectDelay = 3000;
        private int autoReconnectInterval = 5000;
        private int connectTimeout = 5000;
        private int sendTimeout = 5000;
        private string deviceStatus = "";
        private string rxBuffer = "";
        private string scheme = "wss";
        private IXData ixData;
        private Device device;
        private WebSocketClient wsClient;
        private System.Timers.Timer? changeSetPollTimer;
        private Model model;
        private bool isChangeSet = false;
        private bool isMismatch = false;
        private bool autoConnect = false;
        private int messageId = 0;
        /// <summary>
        /// This flag is only ever set to true, never back to false. After the first successful
        /// connection, auto-connect and first-connect discovery no longer start connections, and
        /// reconnects go through the shouldReconnect path.
        /// </summary>
        private bool hasConnected = false;
        private CancellationTokenSource? cancellationTokenSource;
        private object eventLock = new();
        private readonly object messageIdLock = new();
        #endregion

        internal IXData IXData => ixData;
        public Model Model => model;
        public Device Device => device;

        /// <summary>
        /// Initializes a new instance of the <see cref="IXController"/> class.
        /// </summary>
        /// <param name="model">Model of the attached IX device.</param>
        public IXController(Model model)
        {
            this.model = model;

            // A model description containing ":8" selects 8 amplifier channels. All others keep
            // the default of 4.
            if (this.model.GetDescription().Contains(":8"))
                numAmpChannels = 8;

            ixData = new IXData();
            device = new Device(this, this.model);
            wsClient = new();
            wsClient.MessageReceived += OnMessageReceived;
            wsClient.IsConnectedChanged += OnConnectionChanged;
            // The poll timer is created stopped. It is started only after the first change set
            // confirms the model.
            changeSetPollTimer = new System.Timers.Timer(changeSetPollInterval);
            changeSetPollTimer.Elapsed += (sender, e) => GetChangeSet();

            // Register for mDNS device discovery updates
            DiscoveryManager.ServiceInstanceResolved += OnResolvedDevice;
        }

        /// <summary>
        /// Auto connect with delay if enabled
        /// </summary>
        private async Task DoAutoConnect()
        {
            await Task.Delay(autoConnectDelay);
            // The state is checked again after the delay, because the user may have connected
            // manually or turned AutoConnect off during the wait.
            if (AutoConnect && !IsSessionActive && !hasConnected)
                await ConnectAsync();
        }

        /// <summary>
        /// Connect to device using the settings provided
        /// </summary>
        public async Task ConnectAsync()
        {
            if (IsSessionActive)
            {
                LogWarning($"{nameof(IXController)}: Session already started, cannot connect again.");
                return;
            }

            if (string.IsNullOrEmpty(StaticIpAddress) && string.IsNullOrEmpty(HostName))
            {
                LogWarning($"{nameof(IXController)}: No static IP address or hostname specified, cannot continue.");
                RaiseDeviceStatusChangedEvent("No static IP address or hostname specified. Cannot continue!");
                return;
            }

            // The session is marked active before connecting. Concurrent ConnectAsync and
            // DoAutoConnect calls then stop early, and the failure paths below are responsible for
            // clearing the flag again.
            IsSessionActive = true;
            await ConnectInternalAsync();
        }

        /// <summary>
        /// Internal connection logic shared between ConnectAsync and OnResolvedDevice
        /// </summary>
        private async Task ConnectInternalAsync()
        {
            // A static IP always takes precedence over HostName. mDNS is consulted only when the
            // static IP is empty.
            string ipAddress = StaticIpAddress;

            // Resolve from mDNS if no static IP is specified
            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = ResolveIpFromMdns(HostName);
                // A null result leaves IsSessionActive as ResolveIpFromMdns set it. With
                // AutoReconnect the session stays active, so a later OnResolvedDevice for this
                // host finishes the connection.
                if (string.IsNullOrEmpty(ipAddress))
                    return;
            }

            if (!IPAddress.TryParse(ipAddress, out _))
            {
                LogWarning($"{nameof(IXController)}: '{ipAddress}' is an invalid IP address, cannot continue.");
                RaiseDeviceStatusChangedEvent($"'{ipAddress}' is an invalid IP address. Cannot continue!");
                IsSessionActive = false;
                return;
            }

            ActiveIpAddress = ipAddress;
            // The connection always uses port 443 with the "json" subprotocol.
            await ConnectAsync(scheme, ipAddress, "/roadielink/v1", 443, "json");
        }

        /// <summary>
        /// Resolve the IP address for a hostname from the mDNS cache
        /// </summary>
        /// <param name="hostName">The hostname to resolve</param>
        /// <returns>The resolved IP address, or null if not found</returns>
        private string? ResolveIpFromMdns(string hostName)
        {
            // Look up the devices already resolved in the mDNS cache
            IEnumerable<ResolvedServiceInstance> cachedDevices = DiscoveryManager.GetResolvedServiceInstances("_roadielink._tcp.local");
            // Each of the three failures below follows the same rule: with AutoReconnect the
            // session stays active and waits for discovery, and without it the session is ended.
            if (!cachedDevices.Any())
            {
                if (AutoReconnect)
                {
                    LogInformation($"{nameof(IXController)}: No resolved devices found in the mDNS cache, waiting for discovery.");
                    RaiseDeviceStatusChangedEvent($"No resolved devices found in the mDNS cache, waiting for discovery.");
                    return null;
                }

                LogInformation($"{nameof(IXController)}: No resolved devices found in the mDNS cache, check network and try again.");
                RaiseDeviceStatusChangedEvent($"No resolved devices found in the mDNS cache.\nPlease check the device and network connections then try again.");
                IsSessionActive = false;
                return null;
            }

            // IP address required, resolve from cached list using hostname.local
            ResolvedServiceInstance? service = cachedDevices.FirstOrDefault(d => d?.HostName == hostName);

            if (service == null)
            {
                if (AutoReconnect)
                {
                    LogInformation($"{nameof(IXController)}: {hostName} not found in the mDNS cache, waiting for discovery.");
                    RaiseDeviceStatusChangedEvent($"{hostName} not found in the mDNS cache, waiting for discovery.");
                    return null;
                }

                LogInformation($"{nameof(IXController)}: {hostName} not found in the mDNS cache, check network and try again.");
                RaiseDeviceStatusChangedEvent($"{hostName} not found in the mDNS cache.\nPlease check the device and network connections then try again.");
                IsSessionActive = false;
                return null;
            }

            // Use first available IP address from the resolved service
            string? ipAddress = service.Addresses.FirstOrDefault()?.ToString();
            if (string.IsNullOrEmpty(ipAddress))
            {
                if (AutoReconnect)
                {
                    LogWarning($"{nameof(IXController)}: No IP address found for {hostName} in the mDNS cache, cannot continue.");
                    RaiseDeviceStatusChangedEvent($"No IP address found for {hostName} in the mDNS cache. Cannot continue!");
                    return null;
                }

                LogInformation($"{nameof(IXController)}: No IP address found for {hostName} in the mDNS cache, check device and try again.");
                RaiseDeviceStatusChangedEvent($"No IP address found for {hostName} in the mDNS cache.\nPlease update the device settings then try again.");
                IsSessionActive = false;
                return null;
            }

            return ipAddress;
        }

        private async Task ConnectAsync(
            string scheme, 
            string host,
            string path,
            int port, 
            string subProtocol)
        {
            Uri uri = new($"{scheme}://{host}:{port}{path}");

            try
            {
                // The source is renewed first, so a token cancelled by an earlier close does not
                // abort this attempt straight away.
                RenewCancellationTokenSource();
                LogInformation($"{nameof(IXController)}: Attempting to connect to {uri}");
                RaiseDeviceStatusChangedEvent($"Attempting to connect to {host}");
                await wsClient.ConnectAsync(uri, subProtocol, connectTimeout, cancellationTokenSource?.Token ?? CancellationToken.None);
                // Reached only when the connect call returns without throwing. Exceptions other
                // than timeout and cancellation propagate to the caller.
                hasConnected = true;
            }
            catch (TimeoutException)
            {
                if (AutoReconnect)
                {
                    LogWarning($"{nameof(IXController)}: {nameof(ConnectAsync)}() timed out, attempting to reconnect in {autoReconnectInterval} milliseconds");
                    RaiseDeviceStatusChangedEvent($"Connection attempt to {host} timed out. Attempting to reconnect.");
                    _ = ReconnectAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                }
                else
                {
                    LogWarning($"{nameof(IXController)}: {nameof(ConnectAsync)}() timed out, connection aborted");
                    RaiseDeviceStatusChangedEvent($"Connection attempt to {host} timed out.\nPlease check the device and network connections then try again.");
                    _ = EndSessionAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                }
            }
            catch (OperationCanceledException)
            {
                LogDebug($"{nameof(IXController)}: {nameof(ConnectAsync)}() connection attempt cancelled");
            }
        }

        public async Task DisconnectAsync()
        {
            // This status is raised even when no session is active.
            RaiseDeviceStatusChangedEvent($"{ActiveIpAddress} is disconnected");
            await EndSessionAsync();
        }
        private async Task EndSessionAsync()
        {
            if (!IsSessionActive)
                return;

            // The flag is cleared before closing. When the socket reports the disconnect,
            // OnConnectionChanged then takes the no-session branch and does not reconnect.
            IsSessionActive = false;
            await CloseConnectionAsync();
        }

        private async Task CloseConnectionAsync()
        {
            // The order matters. Polling stops so no getChangeSet is sent while closing. The data
            // is cleared because the initial-sync check keys on ixData.Device being empty. The
            // token is cancelled to abort any pending connect or reconnect delay.
            StopPolling();
            ixData.Clear();
            cancellationTokenSource?.Cancel();

            await wsClient.DisconnectAsync();
            // Renewed after the close, so a caller that continues afterwards, such as
            // ReconnectAsync, waits on a fresh token.
            RenewCancellationTokenSource();
        }

        private void OnConnectionChanged(object? sender, EventArgs<bool> e)
        {
            if (IsSessionActive && e.Value)
            {
                // The first change set is requested immediately. Its reply drives the model check,
                // and polling starts only if that check passes.
                GetChangeSet();
                RaiseDeviceStatusChangedEvent($"Connected to {ActiveIpAddress}");
            }
            else if (IsSessionActive && !e.Value)
            {
                if (AutoReconnect)
                {
                    RaiseDeviceStatusChangedEvent($"Lost connection to {ActiveIpAddress}. Attempting to reconnect.");
                    _ = ReconnectAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                }
                else
                {
                    _ = EndSessionAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                    RaiseDeviceStatusChangedEvent($"Lost connection to {ActiveIpAddress}. Please try reconnecting.");
                }
            }
            else
            {
                // After a model mismatch, the mismatch message is kept as the status instead of
                // being replaced by a plain disconnect message.
                if (!isMismatch)
                    RaiseDeviceStatusChangedEvent($"{ActiveIpAddress} is disconnected");
            }
        }
        /// <summary>
        /// This runs for every resolved service, so each decision below first matches the instance
        /// against HostName. All three flags are computed before any state changes.
        /// </summary>
        private async void OnResolvedDevice(object? sender, ResolvedServiceEventArgs e)
        {
            // Get the current IP address from the resolved service using first listed in the addresses
            string? ipAddress = e.ServiceInstance.Addresses.FirstOrDefault()?.ToString();

            // Check if this is the device we want to connect to (by hostname)
            bool shouldConnect = e.ServiceInstance.HostName == HostName
                && (AutoConnect || IsSessionActive)
                && !hasConnected;

            bool shouldReconnect = string.IsNullOrEmpty(StaticIpAddress)
                && e.ServiceInstance.HostName == HostName
                && AutoReconnect
                && hasConnected
                && IsSessionActive;

            // This also fires when StaticIpAddress is set, as long as the host name matches and
            // the advertised address differs from the active one.
            bool ipAddressChanged = e.ServiceInstance.HostName == HostName
                && !string.IsNullOrEmpty(ActiveIpAddress)
                && ActiveIpAddress != ipAddress;

            if (ipAddressChanged)
            {
                // IP address has changed, attempt to continue
                try
                {
                    LogInformation($"{nameof(IXController)}: Disconnecting due to IP address change");
                    await CloseConnectionAsync();

                    // For mDNS with AutoReconnect the session stays active, so the shouldReconnect
                    // flag computed above reconnects to the new address below. In the other two
                    // cases the session ends.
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
                catch (Exception ex)
                {
                    LogWarning($"{nameof(IXController)}: {nameof(OnResolvedDevice)}(): {ex.Message}");
                }
            }

            // Discovery-driven connects only happen without a static IP.
            if (string.IsNullOrEmpty(StaticIpAddress) && (shouldConnect || shouldReconnect))
            {
                // The state check avoids starting a second connection while one is opening or
                // already open.
                if (wsClient?.State != WebSocketState.Connecting && wsClient?.State != WebSocketState.Open)
                {
                    // A reconnect reuses the active session, so only a first connect marks the
                    // session active here.
                    if (shouldConnect)
                        IsSessionActive = true;

                    // Use the shared connection logic
                    _ = ConnectInternalAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                }
            }
        }

        private async Task ReconnectAsync()
        {
            // A disconnect or reconnect in progress has cancelled the token already
            if (!IsSessionActive || cancellationTokenSource?.IsCancellationRequested == true)
                return;

            try
            {
                // Closing cancels and then renews the token, so the delay below can still be
                // cancelled by a later close or disconnect. That cancellation surfaces as
                // OperationCanceledException, which is swallowed.
                await CloseConnectionAsync();

                if (AutoReconnect)
                {
                    await Task.Delay(autoReconnectInterval, cancellationTokenSource?.Token ?? CancellationToken.None);
                    await ConnectInternalAsync();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                LogWarning($"{nameof(IXController)}: {nameof(ReconnectAsync)}() failed: {e.Message}");
            }
        }

        private void RenewCancellationTokenSource()
        {
            // An uncancelled source is kept and reused. A source is replaced only once it has been
            // cancelled.
            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
                return;
            }

            if (cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
            }
        }

        private void StartPolling()
        {
            // Polling never starts without a live connection. Calling this again while the timer
            // runs has no effect.
            if (!IsConnected || changeSetPollTimer == null)
                return;

            if (!changeSetPollTimer.Enabled)
            {
                changeSetPollTimer.Start();
                LogDebug($"{nameof(IXController)}: Polling started with interval {ChangeSetPollInterval}ms");
            }
        }

        private void StopPolling()
        {
            if (changeSetPollTimer == null || !changeSetPollTimer.Enabled)
                return;

            changeSetPollTimer.Stop();
            LogDebug($"{nameof(IXController)}: Polling stopped");
        }

        /// <summary>
        /// Sends a command over the established websocket connection to the remote device.
        /// </summary>
        /// <param name="methodName">Name of the remote method to invoke.</param>
        /// <param name="param">Parameters for the method in the required format as defined in the protocol specification.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        internal async Task SendCommand(string methodName, object? param)
        {
            // Commands are silently dropped while disconnected, including property writes.
            if (!IsConnected)
                return;

            try
            {
                int id = GetNextMessageId();
                string tx = JsonConvert.SerializeObject(new { method = methodName, id, @params = param });
                // At the default 100 ms interval, poll requests would add ten log lines a second,
                // so they are not logged.
                if (methodName != "getChangeSet")
                    LogDebug($"{nameof(IXController)}: Sending command: {tx}");
                await wsClient.SendMessageWithResponseTimeoutAsync(tx, sendTimeout);
            }
            catch (TimeoutException)
            {
                if (AutoReconnect)
                {
                    LogWarning($"{nameof(IXController)}: {nameof(SendCommand)}() timed out, attempting to reconnect in {autoReconnectInterval} milliseconds");
                }
                else
                {
                    LogWarning($"{nameof(IXController)}: {nameof(SendCommand)}() timed out, connection aborted");
                }
                // ReconnectAsync closes the connection in both cases. It waits and reconnects only
                // when AutoReconnect is set.
                _ = ReconnectAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
            }
            catch (OperationCanceledException) { }
        }

        private int GetNextMessageId()
        {
            // Ids are requested from the timer thread and from callers at the same time, hence the
            // lock. After int.MaxValue - 1 the next id is 0, so int.MaxValue itself is never used.
            lock (messageIdLock)
            {
                if (messageId == int.MaxValue) messageId = 0;
                return messageId++;
            }
        }

        private void OnMessageReceived(object? sender, EventArgs<string> e)
        {
            try
            {
                // A frame containing "result" begins a change-set reply. Later frames are appended
                // to the buffer until it ends with "}}", and only then is the whole buffer parsed.
                if (!isChangeSet && e.Value.Contains("result"))
                    isChangeSet = true;

                if (isChangeSet)
                {
                    rxBuffer += e.Value;
                    if (rxBuffer.EndsWith("}}"))
                    {
                        bool doSync = false;
                        IXResponse? response = JsonConvert.DeserializeObject<IXResponse>(rxBuffer);
                        if (response != null)
                        {
                            // An empty device cache marks this reply as the initial data, which
                            // triggers the model check below.
                            if (ixData.Device.Count == 0)
                            {
                                doSync = true;
                                LogVerbose($"{nameof(IXController)}: ChangeSet initial data: Method:{response.Method}, Id:{response.Id}, Data:{rxBuffer}");
                            }
                            else
                            {
                                LogVerbose($"{nameof(IXController)}: ChangeSet polling data: Method:{response.Method}, Id:{response.Id}, Data:{rxBuffer}");
                            }

                            ixData.Update(response.Result);
                            // The buffer and flag are reset only after a successful parse, so a
                            // partial reply keeps accumulating across frames.
                            rxBuffer = "";
                            isChangeSet = false;

                            // Perform device sync
                            if (doSync)
                            {
                                // Sync
                                LogVerbose($"{nameof(IXController)}: Initializing {nameof(IXData)} with {ixData.Device.Keys.Count()} properties from device");
                                foreach(string key in ixData.Device.Keys)
                                {
                                    LogVerbose($"{nameof(IXController)}: {key}");
                                }
                                LogVerbose($"{nameof(IXController)}: End of {nameof(IXData)} properties");

                                // Verify that the remote device matches the control system settings
                                string controlSystemModel = model.GetDescription();
                                string remoteDeviceModel = device.Model.GetValue();

                                // On a mismatch, isMismatch is set before the session ends, so the
                                // following disconnect notice does not overwrite the mismatch
                                // status.
                                if (controlSystemModel != remoteDeviceModel)
                                {
                                    // Device mismatch, disconnect
                                    isMismatch = true;
                                    _ = EndSessionAsync().SafeFireAndForget(ex => LogException($"{nameof(IXController)}: {ex.Message}"));
                                    LogWarning($"{nameof(IXController)}: Device mismatch. Expected: {controlSystemModel} - Actual: {remoteDeviceModel}. Cannot continue!");
                                    RaiseDeviceStatusChangedEvent($"Remote device does not match the model selected for the control system.\n" +
                                        $"Expected: {controlSystemModel} - Actual: {remoteDeviceModel}\nPlease check your settings. Cannot continue!");
                                }
                                else
                                {
                                    // Device initialized and polling can commence
                                    isMismatch = false;
                                    StartPolling();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Frames outside a change set are treated as command responses and are only
                    // logged.
                    IXResponse? response = JsonConvert.DeserializeObject<IXResponse>(e.Value);
                    if (response != null)
                    {
                        LogVerbose($"{nameof(IXController)}: Command response: Method:{response.Method}, Id:{response.Id}, Params:{response.Params}");
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure discards the partial buffer, so the next reply starts clean instead
                // of being appended to broken data.
                LogWarning($"{nameof(IXController)}: {nameof(OnMessageReceived)}() failed: {ex.Message}");
                rxBuffer = "";
                isChangeSet = false;
            }
        }

        /// <summary>
        /// The level is passed on to the client, the data cache and the presets so they all log
        /// alike.
        /// </summary>
        public override void SetLoggingLevel(Utilities.Logging.LogLevel level)
        {
            base.SetLoggingLevel(level);
            wsClient?.SetLoggingLevel(level);
            ixData?.SetLoggingLevel(level);
            device?.Presets.SetLoggingLevel(level);
        }

        private void GetChangeSet()
        {
            _ = SendCommand("getChangeSet", null)
                .SafeFireAndForget(ex => LogWarning($"{nameof(IXController)}: {nameof(GetChangeSet)}() failed: {ex.Message}"));
        }
        /// <summary>
        /// Triggers a reboot of the device.
        /// </summary>
        public async Task Reboot()
        {
            // Nothing here reconnects directly. When the device drops the link, the
            // connection-lost handling applies according to AutoReconnect.
            await SendCommand("reboot", null);
            if (AutoReconnect)
            {
                RaiseDeviceStatusChangedEvent($"Device is rebooting. Attempting to reconnect.");
            }
            else
            {
                RaiseDeviceStatusChangedEvent($"Device is rebooting. Please try to reconnect when done.");
            }
        }
    }

}
