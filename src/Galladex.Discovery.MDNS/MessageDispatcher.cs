using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Galladex.Utilities;
using Galladex.Utilities.Logging;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// The MDNS message dispatcher.
/// </summary>
public class MessageDispatcher : LoggingRoot
{
    #region Classes and Enumerations

    /// <summary>
    /// Value used to schedule infinite messages.
    /// </summary>
    public const int Infinite = -1;

    #endregion

    #region Fields

    /// <summary>
    /// Interval between timer ticks.
    /// </summary>
    private const int timerInterval = 15;

    /// <summary>
    /// Schedule Timer.
    /// </summary>
    private Timer? scheduleTimer;

    /// <summary>
    /// Id counter.
    /// </summary>
    private int idCounter;

    /// <summary>
    /// Reference to the dispatcher service
    /// handling the actual message dispatches.
    /// </summary>
    private IDispatcherService? dispatcher;

    #endregion

    #region Events and eventsinvokers

    /// <summary>
    /// Fires when a messages has been sent.
    /// </summary>
    public EventHandler<EventArgs<int>>? MessageSent;
    /// <summary>
    /// The delegate is copied under the lock and invoked outside it, so handlers never run while
    /// the lock is held.
    /// </summary>
    protected virtual void RaiseMessageSentEvent(int id)
    {
        EventHandler<EventArgs<int>>? handler;
        lock (eventLock)
        {
            handler = MessageSent;
        }
        handler?.Invoke(this, new EventArgs<int>(id));
    }
    #endregion

    #region Private Members

    /// <summary>
    /// Event lock object.
    /// </summary>
    private object eventLock = new object();

    /// <summary>
    /// Queue for outgoing prescheduled messages.
    /// </summary>
    private MessageQueue messageQueue = new MessageQueue();

    /// <summary>
    /// Sorted dictionary containing scheduled messages.
    /// </summary>
    private MessageList<ScheduledMessage> messageList = new MessageList<ScheduledMessage>();

    /// <summary>
    /// Sorted dictionary containing scheduled aggregates.
    /// </summary>
    private MessageList<AggregateMessage> aggregateList = new MessageList<AggregateMessage>();

    #endregion

    #region Constructors

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="dispatcher"></param>
    public MessageDispatcher(IDispatcherService dispatcher)
    {
        this.dispatcher = dispatcher;
        // This is a one-shot timer (period Infinite), rearmed by OnTick. Ticks therefore never
        // overlap, however long a tick takes.
        scheduleTimer = new Timer(OnTick, null, timerInterval, Timeout.Infinite);
    }

    #endregion

    /// <summary>
    /// Enqueues a message to be sent immediately after the specified delay.
    /// </summary>
    /// <param name="message">The <see cref="Message"> to send.</param>
    /// <param name="delay">The number of milliseconds to wait before processing the message.</param>
    /// <param name="interval">The interval to delay between subsequent repetitions of the message.</param>
    /// <param name="count">The number of repetititions to dispatch.</param>
    /// <param name="increment">If true, each subsequent iteration shall have twice the interval since 
    /// the previous one. 
    /// <para>NB: Overall interval will not be longer than one minute.</para></param>
    /// <param name="recipient">A recipient for the message.</param>
    /// <returns>The id of the scheduled message.</returns>
    public int Enqueue(Message message, int delay, int interval, int count, bool increment = false, IPEndPoint? recipient = null)
    {
        // Enqueued messages go to messageQueue, which is pruned first on every tick.
        ValidateArgs(message, delay, interval, count);

        int id = GetNextId();
        messageQueue.Enqueue(new ScheduledMessage(message, id, delay, interval, count, increment, recipient));
        return id;
    }

    /// <summary>
    /// Schedules a message to be sent at the specified intervals, 
    /// the specified number of times, after the specified delay.
    /// </summary>
    /// <param name="message">The <see cref="Message"> to send.</param>
    /// <param name="delay">The number of milliseconds to wait before sending the message.</param>
    /// <param name="interval">The interval to delay between subsequent repetitions of the message.</param>
    /// <param name="count">The number of repetititions to dispatch.</param>
    /// <param name="increment">If true, each subsequent iteration shall have twice the interval since 
    /// the previous one. 
    /// <para>NB: Overall interval will not be longer than one minute.</para></param>
    /// <param name="recipient">A recipient for the message.</param>
    /// <returns>The id of the scheduled message.</returns>

    public int Schedule(Message message, int delay, int interval, int count, bool increment = false, IPEndPoint? recipient = null)
    {
        ValidateArgs(message, delay, interval, count);

        int id = GetNextId();
        messageList.Add(new ScheduledMessage(message, id, delay, interval, count, increment, recipient));

        return id;
    }

    /// <summary>
    /// Aggregates a message for to be sent at the end of previously established aggregation 
    /// interval.
    /// </summary>
    /// <param name="message">The <see cref="Message"> to send.</param>
    /// <param name="delay">The number of milliseconds to wait before sending the message.</param>
    /// <param name="interval">The interval to delay between subsequent repetitions of the message.</param>
    /// <param name="count">The number of repetititions to dispatch; if interval is 0, count will automatically
    /// be set to 1.</param>
    /// <param name="increment">If true, each subsequent iteration shall have twice the interval since 
    /// the previous one. Note that overall interval still shall not be longer than one minute.</param>
    /// <param name="recipient">A recipient for the message.</param>
    /// <remarks>
    /// Aggregating a message in a context not isolated by a delay will cause the aggregation to be
    /// added to the previous aggregate. Every aggregate scheduled has the same id.
    /// </remarks>
    /// <returns>The id of the scheduled aggregate.</returns>
    public int Aggregate(Message message, int delay, int interval, int count, bool increment = false, IPEndPoint? recipient = null)
    {
        // Aggregates need a delay of at least 1 ms, which is stricter than ValidateArgs, where 0
        // is allowed.
        if (delay < 1)
            throw new ArgumentOutOfRangeException("delay must be greater than zero when aggregating messages");

        ValidateArgs(message, delay, interval, count);
        // This runs after validation, so an infinite count with interval 0 has already been
        // rejected.
        if (interval == 0) count = 1;

        int id;
        // Only the newest aggregate is checked. If it is not yet dispatched, the message merges
        // into it and takes its id. The delay, interval, count, increment and recipient of this
        // call are then ignored.
        List<AggregateMessage>? list = aggregateList.LastOrDefault().Value;
        if (list == null || list.First().IsDispatched)
        {
            id = GetNextId();
            aggregateList.Add(new AggregateMessage(message, id, delay, interval, count, increment, recipient));
        }
        else
        {
            id = list.First().Id;
            list.First().Merge(message);
        }

        return id;
    }
    private void ValidateArgs(Message message, int delay, int interval, int count)
    {
        if (message == null)
            throw new ArgumentNullException("message");

        if (delay < 0)
            throw new ArgumentOutOfRangeException("delay cannot be negative");

        // Infinite (-1) is the only count below 1 allowed, and it needs a positive interval.
        if (count == Infinite)
        {
            if (interval < 1)
            {
                throw new ArgumentOutOfRangeException("interval must be greater than zero when count is infinite");
            }
        }
        else
        {
            if (interval < 0)
                throw new ArgumentOutOfRangeException("interval cannot be negative");

            if (count < 1)
                throw new ArgumentOutOfRangeException("count cannot be less than one");
        }
    }
    private int GetNextId()
    {
        // Interlocked keeps ids unique across threads; the first id is 1.
        return Interlocked.Increment(ref idCounter);
    }

    /// <summary>
    /// Resets all the queues and schedules.
    /// </summary>
    public void Reset()
    {
        messageQueue.Reset();
        messageList.Reset();
        aggregateList.Reset();
    }

    /// <summary>
    /// Schedule timer callback.
    /// </summary>
    /// <param name="state"></param>
    private void OnTick(object? state)
    {
        try
        {
            foreach (ScheduledMessage sm in messageQueue.Prune())
            {
                DispatchMessageAsync(sm).SafeFireAndForget((ex) => LogException(ex.ToString()));
            }

            foreach (ScheduledMessage sm in messageList.Prune())
            {
                DispatchMessageAsync(sm).SafeFireAndForget(ex => LogException(ex.ToString()));
            }

            foreach (var aggregate in aggregateList.Prune())
            {
                DispatchMessageAsync(aggregate).SafeFireAndForget(ex => LogException(ex.ToString()));
                // IsDispatched is set as soon as dispatch starts, not when it completes. An
                // Aggregate call from then on starts a new aggregate instead of merging into one
                // already being sent.
                aggregate.IsDispatched = true;
            }
        }
        finally
        {
            // Rearming in finally keeps the timer alive when a tick throws.
            scheduleTimer?.Change(timerInterval, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Makes the service dispatch one message.
    /// </summary>
    /// <param name="sm"></param>
    /// <returns></returns>
    private async Task<int> DispatchMessageAsync(ScheduledMessage sm)
    {
        int sent = 0;
        // A unicast send is only requested for a message with no questions that is sent once.
        bool sendUnicastResponse = sm.Message.Questions.Count == 0 && sm.Count == 1;

        try
        {
            if (dispatcher != null)
                sent = await dispatcher.DispatchMessageAsync(sm.Message, sendUnicastResponse, sm.Recipient).ConfigureAwait(false);

            // MessageSent is raised only after the dispatch call returns; it is not raised when
            // the dispatch throws.
            RaiseMessageSentEvent(sm.Id);
        }
        catch (Exception ex)
        {
            LogException(ex.ToString());
        }

        return sent;
    }
}
