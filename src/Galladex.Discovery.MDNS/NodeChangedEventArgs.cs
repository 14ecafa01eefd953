/*
 * Event data that gives change handlers a single Node; the node is stored as passed in and can be
 * replaced through the settable property.
 */
using System;

namespace Galladex.Discovery.MDNS
{
    public class NodeChangedEventArgs : EventArgs
    {
        #region Delegates, Events, and Enums

        #endregion

        #region Constructors, Destructors, and Finalizers
        /// <summary>
        /// There is no null check, so a null node reaches handlers as null.
        /// </summary>
        public NodeChangedEventArgs(Node node)
        {
            Node = node;
        }
        #endregion

        #region Public Members
        public Node Node { get; set; }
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
