using System.Net;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A scheduled message that later messages are merged into until it is dispatched.
/// </summary>
internal class AggregateMessage : ScheduledMessage
{
    public AggregateMessage(Message message, int id,
        int delay, int interval, int count, bool increment = false, IPEndPoint? recipient = null)
        : base(message, id, delay, interval, count, increment, recipient)
    {
    }

    public bool IsDispatched { get; set; }

    /// <summary>
    /// Adds the questions and records of <paramref name="message"/> that this aggregate does not hold yet.
    /// </summary>
    public void Merge(Message message)
    {
        // Locks the held message so a merge does not interleave with other code that locks the
        // same message.
        lock (Message)
        {
            Message.AddQuestions(message.Questions);
            // Answers from the merged message are added as known answers.
            Message.AddKnownAnswers(message.AnswerRRs);
            Message.AddRecords(Message.AuthorityRRs, message.AuthorityRRs);
            Message.AddRecords(Message.AdditionalRRs, message.AdditionalRRs);
        }
    }
}
