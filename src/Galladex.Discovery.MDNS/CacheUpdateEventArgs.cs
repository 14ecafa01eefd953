/*
 * Event data that gives handlers the list of domain names touched by a cache update; the list is
 * stored as passed in and can be replaced later through the setter.
 */
using System;
using System.Collections.Generic;

namespace Galladex.Discovery.MDNS
{
    public class CacheUpdateEventArgs : EventArgs
    {
        #region Delegates, Events, and Enums

        #endregion

        #region Constructors, Destructors, and Finalizers
        public CacheUpdateEventArgs(List<DomainName> domains)
        {
            Domains = domains;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Null if the constructor was given null; nothing here checks it.
        /// </summary>
        public List<DomainName> Domains { get; set; }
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
