using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A concurrent queue for containing prescheduled messages.
/// </summary>
internal class MessageQueue : ConcurrentQueue<ScheduledMessage>
{
    /// <summary>
    /// Dequeues and returns all the elements up to those having an 
    /// execution time equal or older than the current time.
    /// </summary>
    /// <returns>The list of selected messages.</returns>
    public List<ScheduledMessage> Prune()
    {
        DateTime now = DateTime.Now;
        List<ScheduledMessage> list = new List<ScheduledMessage>();
        bool isReset = false;
        ScheduledMessage? item;

        // Only the head is served, and it stays queued until MoveNext returns false. Each due step
        // adds it to the result again.
        while (!IsEmpty && TryPeek(out item))
        {
            if (isReset)
            {
                // The next message's time restarts from now, so it runs Delay ms after the
                // previous one finished. With a Delay of 0 it is due at once and returned in this
                // same call.
                item.ExecutionTime = now.AddMilliseconds(item.Delay);
                isReset = false;
            }

            if (item.ExecutionTime <= now)
            {
                list.Add(item);
                if (!item.MoveNext())
                {
                    TryDequeue(out var _);
                    isReset = true;
                }
            }
            else
                break;
        }
        return list;
    }

    /// <summary>
    /// Clears the queue.
    /// </summary>
    public void Reset()
    {
        while(Count > 0)
        {
            TryDequeue(out var _);
        }
    }
}
