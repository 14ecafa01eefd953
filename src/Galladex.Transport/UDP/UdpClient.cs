/*
 * Wraps an IPv4 UDP socket on one port and sends multicast out through the adapter whose address
 * is LocalEndPoint's. Connect must come first, because it creates the socket. In receive mode it
 * also starts a background loop that copies each datagram into a new array and raises DataReceived
 * with the sender's endpoint. Before Connect or after Dispose, SendAsync throws and the multicast
 * membership calls do nothing. Dispose cancels the loop and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Galladex.Utilities.Logging;

namespace Galladex.Transport.UDP
{
    /// <summary>
    /// Data received event arguments, with the sender of the datagram
    /// </summary>
    public class UdpDataTransferEventArgs : DataTransferEventArgs
    {
        public UdpDataTransferEventArgs(TransportResult result, byte[] buffer, int bytesTransferred, IPEndPoint remoteEP)
            : base(result, buffer, bytesTransferred)
        {
            RemoteEP = remoteEP;
        }

        public IPEndPoint RemoteEP { get; }
    }

    /// <summary>
    /// UDP socket that sends and receives datagrams on one port of one adapter, multicast included.
    /// Several clients may share the port (address reuse).
    /// </summary>
    public class UdpClient : LoggingRoot, IDisposable
    {
        /// <summary>
        /// Raised from the receive loop, which resumes on a thread-pool thread after
        /// ConfigureAwait(false), not on the thread that called Connect.
        /// </summary>
        public event EventHandler<UdpDataTransferEventArgs>? DataReceived;

        private readonly int port;
        /// <summary>
        /// Null until Connect and again after Dispose; SendAsync throws on null, and the membership
        /// methods skip the call through the null-conditional.
        /// </summary>
        private Socket? socket;
        /// <summary>
        /// Only Dispose cancels this token; the receive loop checks it before each receive and
        /// passes it to ReceiveFromAsync.
        /// </summary>
        private readonly CancellationTokenSource receiveCts = new CancellationTokenSource();

        /// <param name="localEndPoint">Endpoint whose address selects the adapter</param>
        /// <param name="port">Port to bind</param>
        public UdpClient(IPEndPoint localEndPoint, int port)
        {
            LocalEndPoint = localEndPoint;
            this.port = port;
        }

        public IPEndPoint LocalEndPoint { get; }

        /// <summary>
        /// Opens the socket.
        /// </summary>
        /// <param name="sendOnly">When true the socket is bound to the adapter's address and only sends;
        /// otherwise it is bound to the port on any address (as multicast reception requires) and receives.</param>
        public void Connect(bool sendOnly)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Must be set before Bind, since it is what lets several clients bind the same port.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Multicast sent from this socket leaves through the adapter with this IPv4 address,
            // given as its four address bytes.
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, LocalEndPoint.Address.GetAddressBytes());
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 255);
            if (sendOnly)
            {
                // A send-only socket binds to the adapter's own address and starts no receive
                // loop, so DataReceived never fires for it.
                socket.Bind(new IPEndPoint(LocalEndPoint.Address, port));
                return;
            }
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            // The loop is not awaited; it catches its own exceptions, and the discarded task ends
            // when the token is cancelled or the socket is disposed.
            _ = ReceiveLoopAsync(socket, receiveCts.Token);
        }

        public void JoinMulticastGroup(IPAddress group)
        {
            // Joins on the adapter given by LocalEndPoint; a multicast group is only received when
            // Connect was called with sendOnly false.
            socket?.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, LocalEndPoint.Address));
        }

        public void DropMulticastGroup(IPAddress group)
        {
            // Socket errors when leaving a group are logged as warnings instead of being thrown to
            // the caller.
            try
            {
                socket?.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(group, LocalEndPoint.Address));
            }
            catch (SocketException ex)
            {
                LogWarning($"{nameof(UdpClient)}: {nameof(DropMulticastGroup)}(): {ex.Message}");
            }
        }

        public async Task<int> SendAsync(IPEndPoint remoteEndPoint, byte[] data)
        {
            if (socket == null)
                throw new InvalidOperationException("The client is not connected");
            // Returns the number of bytes the socket reports as sent.
            return await socket.SendToAsync(new ArraySegment<byte>(data), SocketFlags.None, remoteEndPoint).ConfigureAwait(false);
        }

        private async Task ReceiveLoopAsync(Socket receiver, CancellationToken token)
        {
            // One buffer is reused for every receive, which is why each datagram is copied out
            // before the event is raised.
            byte[] buffer = new byte[9000];
            // Only a placeholder of the right address family; the actual sender comes back in
            // result.RemoteEndPoint.
            EndPoint any = new IPEndPoint(IPAddress.Any, 0);
            while (!token.IsCancellationRequested)
            {
                SocketReceiveFromResult result;
                try
                {
                    result = await receiver.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, any, token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
                {
                    // Cancellation from Dispose, or the socket being disposed under the pending
                    // receive, ends the loop without logging.
                    return;
                }
                catch (SocketException ex)
                {
                    LogWarning($"{nameof(UdpClient)} [{LocalEndPoint}]: {ex.Message}");
                    // Any other socket error is logged and the loop goes on to the next receive.
                    continue;
                }

                // Sized to the datagram, so a 120-byte datagram gives a 120-byte array that
                // handlers may keep after the buffer is overwritten.
                byte[] data = new byte[result.ReceivedBytes];
                Array.Copy(buffer, data, data.Length);
                try
                {
                    // The cast holds because the socket is IPv4 and receives into an IPEndPoint
                    // placeholder.
                    DataReceived?.Invoke(this, new UdpDataTransferEventArgs(TransportResult.Success, data, data.Length, (IPEndPoint)result.RemoteEndPoint));
                }
                catch (Exception ex)
                {
                    // A throwing handler is logged so that it cannot end the receive loop for the
                    // other datagrams.
                    LogException($"{nameof(UdpClient)} [{LocalEndPoint}]: {ex}");
                }
            }
        }

        public void Dispose()
        {
            // Cancelling first ends the loop through the token, and disposing the socket ends a
            // receive that is already pending.
            receiveCts.Cancel();
            socket?.Dispose();
            socket = null;
        }
    }
}
