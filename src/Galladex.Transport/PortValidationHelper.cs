using System.Net;

namespace Galladex.Transport
{
    /// <summary>
    /// Class to validate socket addresses
    /// </summary>
    public static class PortValidationHelper
    {
        /// <summary>
        /// Validates a port number specified for a host
        /// </summary>
        /// <param name="port">Port number to validate</param>
        /// <returns>True, if specified port number is valid in context of a host</returns>
        public static bool ValidateHostPort(int port)
        {
            // Allows 0, which IPEndPoint.MinPort equals, so a local bind may leave the port choice
            // to the system.
            return (port >= IPEndPoint.MinPort && port <= IPEndPoint.MaxPort);
        }

        public static bool ValidatePeerPort(int port)
        {
            // Excludes 0, because a remote peer has to be reached on a definite port.
            return (port > IPEndPoint.MinPort && port <= IPEndPoint.MaxPort);
        }
    }
}
