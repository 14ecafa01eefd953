using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// Dictionary of recently received or sent messages.
/// </summary>
public class RecentMessages
{
    /// <summary>
    /// Time after which, messages may be added with the same id.
    /// </summary>
    public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Dictionary containing the known messages with receipt date/time.
    /// </summary>
    public ConcurrentDictionary<string, DateTime> Messages = new ConcurrentDictionary<string, DateTime>();

    public RecentMessages() {}

    public RecentMessages(TimeSpan interval)
    {
        Interval = interval;
    }
    #region public methods

    /// <summary>
    /// Attempts to add a message.
    /// </summary>
    /// <param name="message">The message to be added.</param>
    /// <returns>True if the key/value pair was added succesfully; false if an item 
    /// with the key is already present.</returns>
    public bool TryAdd(byte[] message)
    {
        // Pruning before each operation makes an entry older than Interval count as absent. The
        // same key can be added again once Interval has passed.
        Prune();
        return Messages.TryAdd(GetId(message), DateTime.Now);
    }

    /// <summary>
    /// Attempts to add a message with the specified id.
    /// </summary>
    /// <param name="key">The message id.</param>
    /// <returns>True if the key/value pair was added succesfully; false if an item 
    /// with the key is already present.</returns>
    public bool TryAdd(string key)
    {
        Prune();
        return Messages.TryAdd(key, DateTime.Now);
    }

    /// <summary>
    /// Adds or updates a message entry.
    /// </summary>
    /// <param name="message">The message entry to add or update.</param>
    public void AddOrUpdate(byte[] message)
    {
        Prune();
        // Updating resets the entry's time, so a message seen again stays recent for another full
        // Interval.
        Messages.AddOrUpdate(GetId(message), DateTime.Now, (_, oldValue) => DateTime.Now);
    }

    /// <summary>
    /// Adds or updates a message entry with the specified id.
    /// </summary>
    /// <param name="key">The message id.</param>
    public void AddOrUpdate(string key)
    {
        Prune();
        Messages.AddOrUpdate(key, DateTime.Now, (_, oldValue) => DateTime.Now);
    }

    /// <summary>
    /// Attempts to get the date/time of the most recent addition of a specified message
    /// </summary>
    /// <param name="message">The message who's creation date/time is wanted.</param>
    /// <param name="value">The date/time when the specified message was added; otherwise,
    /// default value for the type of the value parameter.</param>
    /// <returns>True if the key/value pair was found; otherwise false.</returns>
    public bool TryGetValue(byte[] message, out DateTime value)
    {
        Prune();
        return TryGetValue(GetId(message), out value);
    }

    /// <summary>
    /// Attempts to get the datetime of the most recent addition of a message entry with
    /// the specified id.
    /// </summary>
    /// <param name="key">The message id.</param>
    /// <param name="value">The date/time when the specified message was added; otherwise,
    /// default value for the type of the value parameter.</param>
    /// <returns>True if the key/value pair was found; otherwise false.</returns>
    public bool TryGetValue(string key, out DateTime value)
    {
        Prune();
        return Messages.TryGetValue(key, out value);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Removes entries that have expired according to the <see cref="RecentMessages.Interval"/> time span.
    /// </summary>
    /// <returns>The number of items removed</returns>
    private int Prune()
    {
        // An entry is expired once its time is before now minus Interval. With the default of 1 s,
        // an entry added at t is gone for any call after t + 1 s.
        DateTime expired = DateTime.Now - Interval;
        int count = 0;
        // A ConcurrentDictionary may be enumerated while entries are removed. TryRemove with the
        // pair removes only if the time is unchanged, so an entry refreshed concurrently by
        // AddOrUpdate is kept.
        foreach (var item in Messages.Where(x => x.Value < expired))
        {
            if (Messages.TryRemove(item))
                count++;
        }
        return count;
    }

    /// <summary>
    /// Gets an id for a messagew using a SHA256.
    /// </summary>
    /// <param name="message">The message to provide an id for.</param>
    /// <returns>A messag id.</returns>
    public string GetId(byte[] message)
    {
        // Identical bytes always map to the same id: the base64 text of the 32-byte hash, 44
        // characters long.
        using (HashAlgorithm algo = SHA256.Create())
        {
            return Convert.ToBase64String(algo.ComputeHash(message));
        }
    }

    #endregion
}
