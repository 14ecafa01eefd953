using System;
using System.Collections.Generic;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A sorted list for containing scheduled messages.
/// </summary>
/// <typeparam name="T"></typeparam>
internal class MessageList<T> : SortedList<DateTime, List<T>> where T : ScheduledMessage
{
    private object _lock = new object();

    /// <summary>
    /// Adds a message to the list.
    /// </summary>
    /// <param name="message"></param>
    public void Add(T message)
    {
        AddNext(message);
    }

    /// <summary>
    /// Removes and returns all references to messages having an
    /// <see cref="ScheduledMessage.ExecutionTime"> prior or equal to the current time.
    /// </summary>
    /// <returns>The list of selected messages.</returns>
    public List<T> Prune()
    {
        DateTime now = DateTime.Now;
        List<T> list = new List<T>();

        lock (_lock)
        {
            // Keys stay sorted by time, so only the first key needs checking. A message
            // rescheduled to a time not later than now is collected again in this same call.
            while (Count > 0 && Keys[0] <= now)
            {
                List<T> listItem = Values[0];
                // Removing the key first means AddNext cannot append to the list being enumerated,
                // even when a message keeps the same time.
                RemoveAt(0);

                foreach (T item in listItem)
                {
                    list.Add(item);
                    if (item.MoveNext())
                        AddNext(item);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// SortedList rejects duplicate keys, so messages sharing an ExecutionTime share one list. The
    /// lock is re-entrant, so Prune can call this while holding it.
    /// </summary>
    private void AddNext(T message)
    {
        lock (_lock)
        {
            if (!TryGetValue(message.ExecutionTime, out var curList))
            {
                curList = new List<T>();
                Add(message.ExecutionTime, curList);
            }
            curList.Add(message);
        }
    }

    /// <summary>
    /// Clears the schedule.
    /// </summary>
    public void Reset()
    {
        lock(_lock)
        {
            foreach (List<T> item in Values)
                item.Clear();
            Clear();
        }
    }
}
