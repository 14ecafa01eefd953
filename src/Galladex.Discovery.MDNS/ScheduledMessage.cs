using System;
using System.Net;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// Contains data about a scheduled message.
/// </summary>
internal class ScheduledMessage
{
    /// <summary>
    /// Initializes the ScheduledMessage class.
    /// </summary>
    /// <param name="message">The message tp dispatch.</param>
    /// <param name="id">The message ID.</param>
    /// <param name="delay">The time interval before dispatching the message.</param>
    /// <param name="interval">The interval between subsequent dispatches.</param>
    /// <param name="count">The number of dispatches.</param>
    /// <param name="increment">Flag to increment the interval between dispatches.</param>
    /// <param name="recipient">The message recipient.</param>
    public ScheduledMessage(Message message, int id,
        int delay, int interval, int count, bool increment = false, IPEndPoint? recipient = null)
    {
        Message = message;
        Id = id;
        Delay = delay;
        Interval = interval;
        Count = count;
        // counter is a private countdown of the dispatches left, so Count keeps the requested
        // total and can still be compared with MessageDispatcher.Infinite.
        counter = count;
        Increment = increment;
        Recipient = recipient;

        // ExecutionTime uses local clock time; a delay of 0 makes the message due at once.
        if (delay == 0)
            ExecutionTime = DateTime.Now;
        else
            ExecutionTime = DateTime.Now.AddMilliseconds(delay);
    }

    /// <summary>
    /// Message to be dispatched.
    /// </summary>
    public Message Message { get; set; }

    /// <summary>
    /// Message ID.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Time interval, in milliseconds, before dispatching the message.
    /// </summary>
    public int Delay { get; set; }

    /// <summary>
    /// Time interval, in milliseconds, before dispatching the 
    /// subsequent messages.
    /// </summary>
    public int Interval { get; set; }

    /// <summary>
    /// The number of times to dispatch the message.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// A flag to increment the interval between subsequent dispatches.
    /// </summary>
    public bool Increment { get; set; }

    /// <summary>
    /// The recipient.
    /// </summary>
    public IPEndPoint? Recipient { get; set; }

    /// <summary>
    /// The date/time to dispatch the message.
    /// </summary>
    public DateTime ExecutionTime { get; set; }

    private int counter;

    /// <summary>
    /// Moves to the next scheduled time the message should be dispatched.
    /// </summary>
    /// <returns>True if the message needs to be rescheduled. False otherwise.</returns>
    public bool MoveNext()
    {
        // With an Infinite count the counter is never touched and the message is always
        // rescheduled. Otherwise, for a count of 2: the first call leaves 1 and returns true, the
        // second leaves 0 and returns false.
        if (Count != MessageDispatcher.Infinite)
        {
            counter--;
            if (Interval == 0 || counter < 1)
                return false;
        }
                
        // Only the first dispatch goes to the given recipient; every repeat is sent with no
        // recipient.
        Recipient = null;
        ExecutionTime = DateTime.Now.AddMilliseconds(Interval);

        if (Increment)
        {
            // With Increment the gap doubles after each dispatch, capped at 60000 ms, e.g. 1000,
            // 2000, 4000 ... 32000, then 60000 from there on. The cap also keeps the doubling from
            // overflowing int.
            Interval *= 2;
            if (Interval > 60000)
                Interval = 60000;
        }
        return true;
    }
}
