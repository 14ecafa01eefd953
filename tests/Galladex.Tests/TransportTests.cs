/*
 * Exercises the WebSocket and UDP transports over real loopback sockets. Each WebSocketClientTests
 * case starts a one-connection HttpListener server on a port picked by FreePort. It then drives a
 * WebSocketClient through connecting, receiving, requests with timeouts and reconnecting,
 * recording IsConnectedChanged and MessageReceived in locked lists that WaitFor polls.
 * UdpClientTests sends one datagram between two clients bound to the loopback adapter on the mDNS
 * multicast group and port. WaitFor is internal because other test classes in the assembly poll
 * with it too.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Galladex.Transport;
using Galladex.Transport.UDP;
using Galladex.Transport.WebSocket;
using Xunit;
using UdpClient = Galladex.Transport.UDP.UdpClient;

namespace Galladex.Tests;

public class WebSocketClientTests
{
    // A small WebSocket server on 127.0.0.1: answers a message starting with "ping" with "pong" as soon as its first
    // bytes arrive, ignores "silent", and can push a message.
    private sealed class EchoServer : IDisposable
    {
        private readonly HttpListener listener = new();
        /// <summary>
        /// Null until ServeAsync has accepted the handshake, so Send and the tests must await
        /// Accepted before touching it.
        /// </summary>
        public System.Net.WebSockets.WebSocket? Socket;
        public readonly TaskCompletionSource Accepted = new();
        public int Port { get; }

        public EchoServer()
        {
            // The prefix must use the port FreePort released, or the client would connect to
            // nothing.
            Port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // ServeAsync calls GetContextAsync once, so each server takes exactly one connection;
            // a reconnect needs a new EchoServer.
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            var context = await listener.GetContextAsync();
            // The server accepts subprotocol "json", which is the subprotocol every test client
            // requests.
            Socket = (await context.AcceptWebSocketAsync("json")).WebSocket;
            Accepted.SetResult();
            var buffer = new byte[4096];
            // True while the next fragment begins a new message, so "ping" is matched only in a
            // message's first fragment. A 64 MB "ping" request arrives in many fragments, and the
            // pong goes out after the first while the rest is still being received.
            bool messageStart = true;
            while (Socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                var result = await Socket.ReceiveAsync(buffer, CancellationToken.None);
                // Answering the client's Close moves the socket out of Open, which ends the loop.
                if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    await Socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                if (messageStart && Encoding.UTF8.GetString(buffer, 0, result.Count).StartsWith("ping"))
                    await Send("pong");
                messageStart = result.EndOfMessage;
            }
        }

        public Task Send(string text) =>
            Socket!.SendAsync(Encoding.UTF8.GetBytes(text), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None);

        public void Dispose() => listener.Close();
    }

    /// <summary>
    /// Binding to port 0 makes the OS choose a free port, which is read back and released for the
    /// caller to bind.
    /// </summary>
    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public async Task ConnectReceiveRequestAndTimeout()
    {
        using var server = new EchoServer();
        var client = new WebSocketClient();
        var states = new List<bool>();
        var received = new List<string>();
        // The handlers can run on other threads, so both lists are locked.
        client.IsConnectedChanged += (s, e) => { lock (states) states.Add(e.Value); };
        client.MessageReceived += (s, e) => { lock (received) received.Add(e.Value); };

        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/"), "json");
        await server.Accepted.Task;
        Assert.True(client.IsConnected);
        // Connecting raises IsConnectedChanged exactly once, with true.
        Assert.Equal(new[] { true }, states);

        await server.Send("hello");
        await WaitFor(() => received.Contains("hello"));

        // A message longer than the receive buffer arrives whole, its multibyte characters intact
        string large = "x" + new string('\u00e9', 20000);
        await server.Send(large);
        await WaitFor(() => received.Contains(large));

        // The pong both completes the request and reaches MessageReceived.
        await client.SendMessageWithResponseTimeoutAsync("ping", 2000);
        await WaitFor(() => received.Contains("pong"));

        // A reply that arrives while the request is still being sent (64 MB outgrow every socket buffer) is not missed
        await client.SendMessageWithResponseTimeoutAsync("ping" + new string(' ', 64 << 20), 3000);

        // A timeout drops the connection and ends the requests queued behind it, cancelled
        var timedOut = client.SendMessageWithResponseTimeoutAsync("silent", 300);
        var queued = client.SendMessageWithResponseTimeoutAsync("ping", 2000);
        await Assert.ThrowsAsync<TimeoutException>(() => timedOut);
        // WaitAsync bounds the wait, so a queued request that never ends fails after one second
        // instead of hanging the test.
        await Assert.ThrowsAsync<TaskCanceledException>(() => queued.WaitAsync(TimeSpan.FromSeconds(1)));
        await WaitFor(() => !client.IsConnected);
        Assert.Equal(new[] { true, false }, states);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task CancellingWhileAwaitingReplyIsNotReportedAsTimeout()
    {
        using var server = new EchoServer();
        using var session = new CancellationTokenSource();
        var client = new WebSocketClient();
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/"), "json", 5000, session.Token);

        var request = client.SendMessageWithResponseTimeoutAsync("silent", 5000);
        await Task.Delay(200);
        session.Cancel();

        // ThrowsAsync checks the exact type, so a TimeoutException or a TaskCanceledException
        // would fail here.
        await Assert.ThrowsAsync<OperationCanceledException>(() => request);
    }

    [Fact]
    public async Task ConnectWithNothingListeningFails()
    {
        var client = new WebSocketClient();
        // FreePort's port has just been released with nothing bound to it. ThrowsAnyAsync accepts
        // any exception type.
        await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync(new Uri($"ws://127.0.0.1:{FreePort()}/"), "json", 2000));
        Assert.False(client.IsConnected);

        // The failed socket is not used again: the same client connects once a server listens
        using var server = new EchoServer();
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/"), "json", 2000);
        Assert.True(client.IsConnected);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task ServerClosingNormallyDisconnectsAndTheClientConnectsAgain()
    {
        var client = new WebSocketClient();
        var states = new List<bool>();
        client.IsConnectedChanged += (s, e) => { lock (states) states.Add(e.Value); };
        using (var server = new EchoServer())
        {
            await client.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/"), "json");
            await server.Accepted.Task;
            // The server starts a normal close; the client must notice it and report the
            // disconnect by itself.
            await server.Socket!.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            await WaitFor(() => !client.IsConnected);
        }

        using var next = new EchoServer();
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{next.Port}/"), "json");
        Assert.True(client.IsConnected);
        // One connect, one loss and one reconnect, in that order.
        Assert.Equal(new[] { true, false, true }, states);
        await client.DisconnectAsync();
    }

    internal static async Task WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        // The condition is checked before the deadline, so one already true returns at once;
        // otherwise it is polled every 20 ms until the deadline passes.
        var until = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > until) throw new TimeoutException("condition not met in time");
            await Task.Delay(20);
        }
    }
}

public class UdpClientTests
{
    [Fact]
    public async Task MulticastDatagramReachesOtherClientOnLoopback()
    {
        var loopback = NetworkInformation.GetLoopbackAdapter();
        var address = NetworkInformation.GetAdapterIPAddress(loopback);
        Assert.Equal(IPAddress.Loopback, address);

        var group = IPAddress.Parse("224.0.0.251");
        using var sender = new UdpClient(new IPEndPoint(address, 5353), 5353);
        using var receiver = new UdpClient(new IPEndPoint(address, 5353), 5353);
        var got = new TaskCompletionSource<UdpDataTransferEventArgs>();
        // The unique suffix lets the handler ignore any other traffic on the group.
        byte[] payload = Encoding.ASCII.GetBytes("mdns-test-" + Guid.NewGuid());
        // TrySetResult, because further matching copies must not throw once the task is complete.
        receiver.DataReceived += (s, e) => { if (e.Buffer.SequenceEqual(payload)) got.TrySetResult(e); };
        sender.Connect(false);
        receiver.Connect(false);
        sender.JoinMulticastGroup(group);
        receiver.JoinMulticastGroup(group);

        int sent = await sender.SendAsync(new IPEndPoint(group, 5353), payload);

        var e = await got.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(payload.Length, sent);
        Assert.Equal(payload.Length, e.BytesTransferred);
        // RemoteEP is the sender, loopback on port 5353.
        Assert.Equal(IPAddress.Loopback, e.RemoteEP.Address);
        Assert.Equal(5353, e.RemoteEP.Port);
    }
}
