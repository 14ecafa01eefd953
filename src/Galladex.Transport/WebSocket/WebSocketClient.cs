using System;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galladex.Utilities;
using Galladex.Utilities.Logging;
namespace Galladex.Transport.WebSocket
{
    /// <summary>
    /// WebSocket client that raises each complete incoming message as a UTF-8 string. Queued
    /// messages are sent one at a time, and for each one the next incoming message counts as its
    /// response.
    /// </summary>
    public class WebSocketClient : LoggingRoot
    {
        /// <summary>
        /// Occurs when a text or binary message is received. Contents of the message is provided by the event arguments.
        /// </summary>
        public event EventHandler<EventArgs<string>> MessageReceived = (s, e) => { };

        /// <summary>
        /// Occurs when the client connection changes state
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsConnectedChanged = (s, e) => { };
        
        /// <summary>
        /// Gets the server URI the client is connected (or attempting to connect) to
        /// </summary>
        public Uri ServerUri => serverUri;

        /// <summary>
        /// State of the WebSocket instance
        /// </summary>
        public WebSocketState State
        {
            // None before the first connect and after DisconnectAsync.
            get { return wsClient?.State ?? WebSocketState.None; }
        }

        /// <summary>
        /// Indicates whether this instance is connected to a server
        /// </summary>
        public bool IsConnected => isConnected;

        /// <summary>
        /// Raises events for each complete message
        /// </summary>
        /// <param name="message"></param>
        protected virtual void RaiseMessageReceivedEvent(string message)
        {
            EventHandler<EventArgs<string>> messageReceived;
            lock (eventLock)
            {
                // The handler is copied under the lock and invoked outside it, so a handler can
                // subscribe or unsubscribe without deadlocking.
                messageReceived = MessageReceived;
            }
            if (messageReceived == null)
                return;
            messageReceived(this, new EventArgs<string>(message));
        }

        protected virtual void RaiseIsConnectedChangedEvent(bool isConnected)
        {
            EventHandler<EventArgs<bool>> isConnectedChanged;
            lock (eventLock)
            {
                // Raises only on a real change, so several paths reporting false in turn give a
                // single event.
                if (this.isConnected == isConnected)
                    return;
                this.isConnected = isConnected;
                isConnectedChanged = IsConnectedChanged;
            }
            if (isConnectedChanged == null)
                return;
            isConnectedChanged(this, new EventArgs<bool>(isConnected));
        }

        private bool isConnected;
        private ClientWebSocket wsClient;
        private CancellationToken cancellationToken;
        private Uri serverUri = new Uri("http://localhost");
        private string subProtocol = string.Empty;
        private object eventLock = new object();
        private ConcurrentQueue<SendQueueItem> sendQueue = new ConcurrentQueue<SendQueueItem>();
        /// <summary>
        /// Count 1: at most one message is on the wire waiting for its response.
        /// </summary>
        private SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1);
        private Task? sendLoopTask = null;
        
        public WebSocketClient()
        {
        }

        /// <summary>
        /// Asynchronously connects to the specified server with optional <see cref="subProtocol"/>
        /// Default time limit for the connection is 5 seconds. Server connection cannot be
        /// cancelled by calling this method with different arguments.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="subProtocol"></param>
        /// <param name="timeout"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task ConnectAsync(Uri uri, string subProtocol = "", int timeout = 5000, CancellationToken cancellationToken = default)
        {
            // An already connected client ignores the new uri, sub-protocol and token.
            if (isConnected) return;
            this.serverUri = uri;
            this.subProtocol = subProtocol;
            // The receive and send loops keep using this token, so cancelling it after connect
            // stops them both.
            this.cancellationToken = cancellationToken;
            await ConnectAsync(uri, timeout);
        }

        /// <summary>
        /// Asynchronously connects to the specified server.
        /// </summary>
        /// <param name="uri">Uri of the server to connect.</param>
        /// <param name="timeout">Connection time limit in milliseconds.</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException">Thrown when the connection could not be established within the specified time.</exception>
        /// <exception cref="Exception">Thrown when a connection error occurs.</exception>
        private async Task ConnectAsync(Uri uri, int timeout = 5000)
        {
            // A null wsClient also passes this test. Any client past None is replaced, since a
            // ClientWebSocket connects only once. Sub-protocol and certificate callback must be
            // set before ConnectAsync.
            if (wsClient?.State != WebSocketState.None)
            {
                wsClient?.Dispose();
                wsClient = new ClientWebSocket();
                if (!string.IsNullOrEmpty(subProtocol)) wsClient.Options.AddSubProtocol(subProtocol);
                wsClient.Options.RemoteCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            }

            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The same limit also drives the Delay below, so whichever fires first ends the wait.
            linkedTokenSource.CancelAfter(timeout); // connection time limit

            var connectTask = wsClient.ConnectAsync(serverUri, linkedTokenSource.Token);
            // WhenAny does not rethrow. A connect that fails completes connectTask, and its
            // non-Open state then leads to the exception further down.
            var completedTask = await Task.WhenAny(connectTask, Task.Delay(timeout, linkedTokenSource.Token));

            if (completedTask != connectTask)
            {
                // A cancelled caller token also cancels the delay. This check tells a caller
                // cancellation apart from the time limit.
                if (!cancellationToken.IsCancellationRequested)
                {
                    LogWarning($"{nameof(WebSocketClient)}: Connection to {uri} timed out after {timeout} milliseconds.");
                    linkedTokenSource.Cancel();
                    throw new TimeoutException($"Connection to {uri} timed out after {timeout} milliseconds.");
                }
                else
                {
                    LogDebug($"{nameof(WebSocketClient)}: Connection to {uri} cancelled.");
                    throw new OperationCanceledException($"Connection to {uri} cancelled by user.");
                }
            }

            if (wsClient?.State == WebSocketState.Open)
            {
                // Both loops are started before listeners are told the client is connected.
                StartReceive();
                StartSendLoop();
                LogInformation($"{nameof(WebSocketClient)}: Connected to {uri}");
                RaiseIsConnectedChangedEvent(true);
            }
            else
            {
                throw new TimeoutException($"Connection to {uri} failed, WebSocket was closed by host.");
            }
        }

        public async Task DisconnectAsync()
        {
            // Pending senders are cancelled first, even when there is no socket.
            ClearSendQueue();
            if (wsClient == null)
                return;
            try
            {
                if (wsClient.State == WebSocketState.Open)
                {
                    // CancellationToken.None, so a cancelled caller token does not skip the close
                    // handshake.
                    await wsClient.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client disconnected", CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                LogWarning(nameof(WebSocketClient) + ": " + nameof(DisconnectAsync) + "(): " + ex.Message);
            }
            finally
            {
                // Runs even when closing throws, so the socket is always released and false is
                // always reported.
                wsClient?.Dispose();
                wsClient = null;
                LogInformation($"{nameof(WebSocketClient)}: Disconnected");
                RaiseIsConnectedChangedEvent(false);
            }
        }

        /// <summary>
        /// async void and not awaited: every exception has to be caught inside.
        /// </summary>
        private async void StartReceive()
        {
            // Fragments of up to 16384 bytes are gathered in the stream until EndOfMessage. Binary
            // messages are decoded as UTF-8 too.
            byte[] messageBuffer = new byte[16384];
            var message = new MemoryStream();
            try
            {
                while (wsClient?.State == WebSocketState.Open)
                {
                    //Start receive
                    WebSocketReceiveResult result = await wsClient.ReceiveAsync(new ArraySegment<byte>(messageBuffer), cancellationToken);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // After the close handshake the state is no longer Open, so the loop ends.
                        await wsClient.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancellationToken);
                        RaiseIsConnectedChangedEvent(false);
                    }
                    else
                    {
                        message.Write(messageBuffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;
                        //Raise MessageReceived here
                        RaiseMessageReceivedEvent(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        // Resets the length but keeps the capacity for the next message. GetBuffer
                        // above is read only up to Length.
                        message.SetLength(0);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //Task cancelled, do nothing
            }
            catch (Exception ex)
            {
                // Errors after the client is already reported down, for example after
                // DisconnectAsync disposed the socket, are dropped silently.
                if (isConnected)
                {
                    LogWarning($"{nameof(WebSocketClient)}: {nameof(StartReceive)}(): {ex.Message}");
                    RaiseIsConnectedChangedEvent(false);
                }
            }
        }

        /// <summary>
        /// Sends a message to server and waits for a response with a timeout.
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        /// <exception cref="TimeoutException">Thrown when no response is received within the timeout period.</exception>
        public Task SendMessageWithResponseTimeoutAsync(string message, int timeout = 5000)
        {
            // When not connected, the message is dropped and the returned task has already
            // completed.
            if (!isConnected)
                return Task.CompletedTask;
            // Completed by the send loop: result on any reply, exception on timeout, cancelled on
            // failure.
            TaskCompletionSource responseTcs = new TaskCompletionSource();

            // Enqueue the message to send
            sendQueue.Enqueue(new SendQueueItem(message, responseTcs, timeout));

            // Start processing the send queue if not already running
            StartSendLoop();

            // Await the response
            return responseTcs.Task;
        }

        private void StartSendLoop()
        {
            // Only one send loop runs at a time. A loop that has ended is started again.
            if (sendLoopTask == null || sendLoopTask.IsCompleted)
            {
                sendLoopTask = Task.Run(() => SendLoopAsync());
            }
        }

        private async Task SendLoopAsync()
        {
            // With the default token this loop never ends. It polls every 50 ms while the socket
            // is not open and every 10 ms while the queue is empty.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (wsClient?.State != WebSocketState.Open)
                {
                    await Task.Delay(50, cancellationToken);
                    continue;
                }

                if (!sendQueue.TryDequeue(out var item))
                {
                    await Task.Delay(10, cancellationToken);
                    continue;
                }

                // Subscribe before sending, so that a reply arriving at once is not missed
                TaskCompletionSource tcs = new TaskCompletionSource();
                // Any incoming message completes the wait. Its content is not matched to the
                // request.
                EventHandler<EventArgs<string>> handler = (sender, response) =>
                {
                    tcs.TrySetResult();
                };
                bool acquired = false;

                try
                {
                    await sendSemaphore.WaitAsync(cancellationToken);
                    acquired = true;
                    MessageReceived += handler;

                    byte[] messageBuffer = Encoding.UTF8.GetBytes(item.Message);
                    ArraySegment<byte> segment = new ArraySegment<byte>(messageBuffer);

                    // Send the message
                    await wsClient.SendAsync(segment, WebSocketMessageType.Text, true, cancellationToken);

                    // Wait for the response or timeout
                    if (item.ResponseTcs != null)
                    {
                        using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                        // Set up timeout task
                        linkedTokenSource.CancelAfter(item.Timeout);
                        var completedTask = await Task.WhenAny(tcs.Task, Task.Delay(item.Timeout, linkedTokenSource.Token));

                        if (completedTask != tcs.Task)
                        {
                            // A timeout cancels every queued message and reports the connection as
                            // down.
                            ClearSendQueue();
                            item.ResponseTcs.TrySetException(cancellationToken.IsCancellationRequested ? new OperationCanceledException() : new TimeoutException("No response received within timeout period."));
                            if (isConnected)
                                RaiseIsConnectedChangedEvent(false);
                        }
                        else
                        {
                            // Complete task with response
                            item.ResponseTcs.TrySetResult();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation, including by the wait's linked token, cancels only the current
                    // item. The rest stay queued.
                    item.ResponseTcs?.TrySetCanceled();
                    if (isConnected)
                        RaiseIsConnectedChangedEvent(false);
                }
                catch (Exception ex)
                {
                    LogWarning($"{nameof(WebSocketClient)}: " + ex.Message);
                    item.ResponseTcs?.TrySetCanceled();
                    if (isConnected)
                        RaiseIsConnectedChangedEvent(false);
                }
                finally
                {
                    // Always unsubscribed, so later messages do not reach a finished wait.
                    MessageReceived -= handler;
                    if (acquired)
                        sendSemaphore.Release();
                }
            }
        }

        private void ClearSendQueue()
        {
            while (sendQueue.TryDequeue(out var item)) { item.ResponseTcs?.TrySetCanceled(); }
        }

        /// <summary>
        /// Validates the server certificate.
        /// 
        /// When the errors are a name mismatch together with chain errors, the certificate is accepted
        /// as long as the chain reports no status other than an untrusted root (self-signed certificates).
        /// 
        /// All other SslPolicyErrors, if set, reject the connection.
        /// </summary>
        /// <returns>True if the certificate is valid, otherwise false.</returns>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // If there are no errors, the certificate is valid
            if (sslPolicyErrors == SslPolicyErrors.None) return true;

            // Name mismatch with chain errors: allow it if the chain only reports an untrusted root
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 &&
                (sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                // Check if the root is untrusted due to being self-signed
                if (chain != null)
                {
                    // With a null chain nothing is checked and the certificate is accepted.
                    foreach (var status in chain.ChainStatus)
                    {
                        if (status.Status == X509ChainStatusFlags.UntrustedRoot)
                        {
                            continue; // Allow untrusted root for self-signed certificates
                        }
                        if (status.Status != X509ChainStatusFlags.NoError)
                        {
                            return false;
                        }
                    }
                }
                // Also reached when ChainStatus is empty.
                return true; // Accept if only the untrusted root issue is present
            }

            // Reject the certificate for other errors
            return false;
        }

        /// <summary>
        /// ResponseTcs null means no response is awaited. Timeout is in milliseconds and defaults
        /// to 0.
        /// </summary>
        private class SendQueueItem
        {
            public string Message { get; }
            public TaskCompletionSource? ResponseTcs { get; }
            public int Timeout { get; }

            public SendQueueItem(string message, TaskCompletionSource? tcs = null, int timeout = default)
            {
                Message = message;
                ResponseTcs = tcs;
                Timeout = timeout;
            }
        }
    }
}
