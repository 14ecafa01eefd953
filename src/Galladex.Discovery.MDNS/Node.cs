using System;
using System.Collections.Generic;
using System.Linq;
using Galladex.Utilities.Logging;

namespace Galladex.Discovery.MDNS
{
    /// <summary>
    /// Cache entry for one domain name, holding every resource record cached for it.
    /// </summary>
    public class Node : LoggingRoot
    {
        #region Delegates, Events, and Enums
        #endregion

        #region Constructors, Destructors, and Finalizers

        public Node(DomainName name)
        {
            Name = name;
        }

        #endregion

        #region Public Members

        public DomainName Name { get; set; } = DomainName.Root;
        public HashSet<ResourceRecord> Resources { get; set; } = new();
        public int AskedForMissingCount { get; set; } = 0;
        public bool IsComplete { get; set; } = false;
        public bool IsResolved { get; set; } = false;

        /// <summary>
        /// Merges one received record into Resources and reports whether a record was added,
        /// changed in place or left alone. Any exception is logged and reported as NoChange.
        /// </summary>
        public NodeUpdateType AddOrUpdateRecord(ResourceRecord record)
        {
            List<ResourceRecord>? records = null;
            ResourceRecord? currentRecord;

            try
            {
                lock (_funcLock)
                {
                    // Only this query runs under the lock; the snapshot lets the loop below add to
                    // Resources while iterating.
                    records = Resources.Where(r => r.CLASS == record.CLASS && r.TYPE == record.TYPE).ToList();
                }
                // No current records
                if (records == null || (records.Count == 0 && record.TTL != 0))
                {
                    Resources.Add(record);
                    return NodeUpdateType.Added;
                }
                // If "the cache flush bit is set, then before inserting the new record into the cache, any records
                // of the same type and class are flushed from the cache. The rest of the resource records in the
                // packet are used to refresh the cache"
                // Source: RFC 6762 10.2 "Announcements to Flush Outdated Cache Entries"
                if (record.CacheFlush)
                {
                    // Stays NoChange unless the new record is added below.
                    NodeUpdateType update = NodeUpdateType.NoChange;
                    // Carefully cycle records, we can't alter them while we're cycling through the list (thus the ToList())
                    // just update and/or add records rather than remove them first and then add them back.
                    foreach (ResourceRecord current in records)
                    {
                        // A cached record that matches the incoming one is refreshed in place
                        // instead of being removed and re-added.
                        if (current == record)
                        {
                            UpdateRecord(current, record);
                        }
                        else
                        {
                            // "If each record's timestamp is less than one second old, then the cache
                            // MUST treat the entire RRSet as being one second old, and MUST set the TTL of every
                            // record in the RRSet to 1 second" - RFC 6762 - 10.2 Announcements to Flush Outdated Cache Entries
                            if (current.TimeStamp.AddSeconds(1) < DateTime.Now)
                            {
                                AskedForMissingCount = 0;
                                current.TimeStamp = DateTime.Now;
                                current.TTL = 1;
                            }
                            // If this is a new record, it means that the publisher is in the process of updating rdata. This
                            // happens with e.g. TXT records when updating the text information. In this case, we need to reset
                            // the resolved state to ensure the information is queried again during the answer phase in an attempt
                            // to catch the tail end of the rdata update.
                            if (!Resources.Contains(record))
                            {
                                Resources.Add(record);
                                IsResolved = false;
                                update = NodeUpdateType.Added;
                            }
                        }
                    }
                    // Return NodeUpdateType.Added if we added new records.
                    return update;
                }
                else if (Resources.TryGetValue(record, out currentRecord))
                {
                    UpdateRecord(currentRecord, record);
                    return NodeUpdateType.NoChange;
                }
                // We're updating the topic for a service that only has a single txt record; update the current record.
                // Note that this isn't perfect, since some services may contain multiple TXT records (IPP).
                else if (records.Count == 1 && (record.TYPE == Type.SRV || record.TYPE == Type.TXT))
                {
                    UpdateRecord(records[0], record);
                    IsResolved = false;
                    return NodeUpdateType.Updated;
                }
                else if (record.TTL != 0)
                {
                    Resources.Add(record);
                    IsResolved = false;
                    return NodeUpdateType.Added;
                }
                else
                    return NodeUpdateType.NoChange;
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
                return NodeUpdateType.NoChange;
            }
        }

        /// <summary>
        /// Restarts the TTL countdown from now and clears the resend counter, so the refreshed
        /// record is treated as newly received.
        /// </summary>
        private void UpdateRecord(ResourceRecord currentRecord, ResourceRecord newRecord)
        {
            currentRecord.ResendCount = 0;
            currentRecord.TTL = newRecord.TTL;
            currentRecord.TimeStamp = DateTime.Now;
            currentRecord.RDATA = newRecord.RDATA;
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        #endregion

        #region Protected Members
        #endregion

        #region Internal Members
        #endregion

        #region Private Members

        private object _funcLock = new();

        #endregion

        #region Overrides, Operators and overloaded IDisposable
        #endregion
    }
}
