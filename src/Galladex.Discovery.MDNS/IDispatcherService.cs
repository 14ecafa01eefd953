using System.Net;
using System.Threading.Tasks;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A service that sends the messages a <see cref="MessageDispatcher"/> schedules.
/// </summary>
public interface IDispatcherService
{
    /// <summary>
    /// Sends a message to the multicast group, and to <paramref name="recipient"/> by unicast when one is given.
    /// </summary>
    /// <returns>The number of bytes sent.</returns>
    Task<int> DispatchMessageAsync(Message message, bool checkDuplicate = true, IPEndPoint? recipient = null);
}
