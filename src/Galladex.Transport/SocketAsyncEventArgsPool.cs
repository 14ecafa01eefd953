using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Galladex.Transport
{
    /// <summary>
    /// Manages pool of SocketAsyncEventArgs objects
    /// </summary>
    internal class SocketAsyncEventArgsPool
    {
        /// <summary>
        /// A lock-free LIFO stack, safe for concurrent Push and Pop, so the most recently returned
        /// object is reused first.
        /// </summary>
        private ConcurrentStack<SocketAsyncEventArgs> pool;

        internal SocketAsyncEventArgsPool()
        {
            pool = new ConcurrentStack<SocketAsyncEventArgs>();
        }

        /// <summary>
        /// Gets the size of the pool.
        /// </summary>
        internal int Count { get { return pool.Count; } }

        /// <summary>
        /// Removes and returns the object at the top of the pool.
        /// </summary>
        /// <returns>The <see cref="SocketAsyncEventArgs"/> removed from the top of the pool</returns>
        internal SocketAsyncEventArgs Pop()
        {
            // When the pool is empty, TryPop leaves item null, so callers get null rather than an
            // exception and must check for it.
            pool.TryPop(out SocketAsyncEventArgs item);
            return item;
        }

        /// <summary>
        /// Inserts a <see cref="SocketAsyncEventArgs"/> at the top of the pool.
        /// </summary>
        /// <param name="item">The <see cref="SocketAsyncEventArgs"/> to add to the pool.</param>
        internal void Push(SocketAsyncEventArgs item)
        {
            // Nulls are refused so that a null from Pop always means the pool was empty.
            if (item == null) { throw new ArgumentNullException("Items added to the SocketAsyncEventArgsPool cannot be null"); }
            pool.Push(item);
        }

        /// <summary>
        /// Removes all items from the pool.
        /// </summary>
        internal void Clear()
        {
            pool.Clear();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the pool.
        /// </summary>
        /// <returns>Enumeration object</returns>
        public IEnumerator<SocketAsyncEventArgs> GetEnumerator()
        {
            // The stack's enumerator works over a snapshot, so pushes and pops during iteration
            // don't affect it.
            return pool.GetEnumerator();
        }
    }
}
