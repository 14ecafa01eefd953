/*
 * Wraps one ResolvedServiceInstance for the resolved and removed events that DiscoveryService
 * raises. The constructors build an empty instance, build one from the advertised service, host
 * name, FQDN, addresses, port and TXT strings, or take an existing instance as is.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Galladex.Discovery.MDNS
{
    public class ResolvedServiceEventArgs : EventArgs
    {
        #region Delegates, Events, and Enums

        #endregion

        public ResolvedServiceInstance ServiceInstance { get; set; }

        #region Constructors, Destructors, and Finalizers
        /// <summary>
        /// This form never leaves ServiceInstance null.
        /// </summary>
        public ResolvedServiceEventArgs()
        {
            ServiceInstance = new ResolvedServiceInstance();
        }

        public ResolvedServiceEventArgs(string advertisedService, string hostName, DomainName fqdn, IEnumerable<IPAddress> addresses, ushort port, IEnumerable<string> txtRecords)
        {
            ServiceInstance = new ResolvedServiceInstance(advertisedService, hostName, fqdn, addresses, port, txtRecords);
        }

        public ResolvedServiceEventArgs(ResolvedServiceInstance serviceInstance)
        {
            ServiceInstance = serviceInstance;
        }
        #endregion

        #region Public Members

        #endregion

        #region Protected Members

        #endregion

        #region Internal Members

        #endregion

        #region Private Members

        #endregion

        #region Overrides, Operators and overloaded IDisposable
        #endregion
    }
}
