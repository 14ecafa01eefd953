using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A DNS message (RFC 1035 4.1) as mDNS uses it (RFC 6762).
/// </summary>
public class Message
{
    /// <summary>
    /// Largest packet a message is encoded into when its known answers are split (RFC 6762 7.2, 17):
    /// the Ethernet MTU less the IPv4 and UDP headers.
    /// </summary>
    public const int MaxPacketSize = 1472;

    /// <summary>
    /// A DNS header is six 16-bit fields: ID, flags and the four section counts.
    /// </summary>
    private const int headerSize = 12;

    public ushort ID { get; set; }

    /// <summary>
    /// True for a response, false for a query.
    /// </summary>
    public bool QR { get; set; }

    /// <summary>
    /// Authoritative answer.
    /// </summary>
    public bool AA { get; set; }

    /// <summary>
    /// Truncated: more known answers follow in the next packet.
    /// </summary>
    public bool TC { get; set; }

    public RCODE RCODE { get; set; } = RCODE.NoErrorCondition;

    public IPEndPoint? Sender { get; set; }

    public DateTime TimeStamp { get; set; } = DateTime.Now;

    public List<Question> Questions { get; } = new List<Question>();
    public List<ResourceRecord> AnswerRRs { get; internal set; } = new List<ResourceRecord>();
    public List<ResourceRecord> AuthorityRRs { get; } = new List<ResourceRecord>();
    public List<ResourceRecord> AdditionalRRs { get; } = new List<ResourceRecord>();

    public void AddQuestion(Question question)
    {
        if (!Questions.Contains(question))
            Questions.Add(question);
    }

    public void AddQuestions(IEnumerable<Question> questions)
    {
        foreach (Question question in questions)
            AddQuestion(question);
    }

    /// <summary>
    /// Adds records this host already knows to the answer section of a query (RFC 6762 7.1).
    /// </summary>
    public void AddKnownAnswers(IEnumerable<ResourceRecord> records) => AddRecords(AnswerRRs, records);

    internal static void AddRecords(List<ResourceRecord> section, IEnumerable<ResourceRecord> records)
    {
        foreach (ResourceRecord record in records)
        {
            if (!section.Contains(record))
                section.Add(record);
        }
    }

    /// <summary>
    /// Encodes the message into one packet, or, when the known answers of a query would make it larger
    /// than <see cref="MaxPacketSize"/>, into several with the TC bit set on all but the last (RFC 6762 7.2).
    /// </summary>
    public List<byte[]> Encode()
    {
        var packets = new List<byte[]>();
        var writer = new DnsWriter();
        // The header is reserved as zeros because the section counts are only known once the
        // sections are written. FinishPacket fills it in afterwards.
        writer.WriteBytes(new byte[headerSize]);
        foreach (Question question in Questions)
        {
            writer.WriteName(question.QNAME);
            writer.WriteUInt16((ushort)question.QTYPE);
            // The top bit of the class field carries the unicast-response bit.
            writer.WriteUInt16((ushort)((ushort)question.QCLASS | (question.UnicastResponse ? 0x8000 : 0)));
        }
        int questionCount = Questions.Count;
        int answerCount = 0;

        foreach (ResourceRecord record in AnswerRRs)
        {
            int start = writer.Position;
            WriteRecord(writer, record);
            // Only queries are split. The answerCount > 0 test means a record that alone overflows
            // an empty packet is still sent, instead of producing a packet with no answers.
            if (!QR && writer.Position > MaxPacketSize && answerCount > 0)
            {
                // This drops the record that overflowed, which is rewritten at the start of the
                // next packet. Questions go only in the first packet, so the next packets count
                // none.
                writer.Truncate(start);
                packets.Add(FinishPacket(writer, questionCount, answerCount, 0, 0, truncated: true));
                writer = new DnsWriter();
                writer.WriteBytes(new byte[headerSize]);
                WriteRecord(writer, record);
                questionCount = 0;
                answerCount = 0;
            }
            // The record is counted in whichever packet it ended up in.
            answerCount++;
        }

        // Authority and additional records go only in the last packet, which also carries the
        // message's own TC bit.
        foreach (ResourceRecord record in AuthorityRRs.Concat(AdditionalRRs))
            WriteRecord(writer, record);
        packets.Add(FinishPacket(writer, questionCount, answerCount, AuthorityRRs.Count, AdditionalRRs.Count, TC));
        return packets;
    }

    private byte[] FinishPacket(DnsWriter writer, int questions, int answers, int authorities, int additionals, bool truncated)
    {
        // QR is bit 15, AA bit 10, TC bit 9 and RCODE the low 4 bits. The opcode and other flag
        // bits are written as zero.
        int flags = (QR ? 0x8000 : 0) | (AA ? 0x0400 : 0) | (truncated ? 0x0200 : 0) | ((int)RCODE & 0x0F);
        writer.WriteUInt16At(0, ID);
        writer.WriteUInt16At(2, (ushort)flags);
        writer.WriteUInt16At(4, (ushort)questions);
        writer.WriteUInt16At(6, (ushort)answers);
        writer.WriteUInt16At(8, (ushort)authorities);
        writer.WriteUInt16At(10, (ushort)additionals);
        return writer.ToArray();
    }

    private static void WriteRecord(DnsWriter writer, ResourceRecord record)
    {
        writer.WriteName(record.NAME);
        writer.WriteUInt16((ushort)record.TYPE);
        writer.WriteUInt16((ushort)((ushort)record.CLASS | (record.CacheFlush ? 0x8000 : 0)));
        writer.WriteUInt32(record.TTL);
        // RDLENGTH is written as 0 and patched once the data is written. For an A record, the
        // position advances 4 past the length field, so 4 is stored.
        int lengthAt = writer.Position;
        writer.WriteUInt16(0);
        record.RDATA.Write(writer);
        writer.WriteUInt16At(lengthAt, (ushort)(writer.Position - lengthAt - 2));
    }

    /// <summary>
    /// Decodes a packet starting at <paramref name="offset"/> into this message.
    /// </summary>
    /// <exception cref="FormatException">The packet is not a valid DNS message</exception>
    public void Decode(byte[] buffer, int offset)
    {
        var reader = new DnsReader(buffer, offset);
        ID = reader.ReadUInt16();
        ushort flags = reader.ReadUInt16();
        QR = (flags & 0x8000) != 0;
        AA = (flags & 0x0400) != 0;
        TC = (flags & 0x0200) != 0;
        // Decode reads only these flags; the other bits of the flags field are dropped.
        RCODE = (RCODE)(flags & 0x0F);
        int questions = reader.ReadUInt16();
        int answers = reader.ReadUInt16();
        int authorities = reader.ReadUInt16();
        int additionals = reader.ReadUInt16();
        // The timestamp records when the packet was decoded, not when it was sent.
        TimeStamp = DateTime.Now;

        for (int i = 0; i < questions; i++)
        {
            DomainName name = reader.ReadName();
            QType qType = (QType)reader.ReadUInt16();
            ushort qClass = reader.ReadUInt16();
            // Questions.Add is used rather than AddQuestion, so duplicate questions in the packet
            // are kept. The unicast-response bit is split off the class.
            Questions.Add(new Question(name, qType, (QClass)(qClass & 0x7FFF), (qClass & 0x8000) != 0));
        }
        // Records are appended, so decoding into a message that already holds records adds to
        // them.
        ReadRecords(reader, AnswerRRs, answers);
        ReadRecords(reader, AuthorityRRs, authorities);
        ReadRecords(reader, AdditionalRRs, additionals);
    }

    private static void ReadRecords(DnsReader reader, List<ResourceRecord> section, int count)
    {
        for (int i = 0; i < count; i++)
        {
            DomainName name = reader.ReadName();
            Type type = (Type)reader.ReadUInt16();
            ushort recordClass = reader.ReadUInt16();
            uint ttl = reader.ReadUInt32();
            int length = reader.ReadUInt16();
            RData rdata = RData.Read(reader, type, length);
            // The top bit of the class field is the cache-flush bit, not part of the class.
            section.Add(new ResourceRecord(name, ttl, rdata, (recordClass & 0x8000) != 0, (QClass)(recordClass & 0x7FFF)));
        }
    }

    public override string ToString() =>
        $"{(QR ? "Response" : "Query")}: {string.Join(", ", Questions)} | {string.Join(", ", AnswerRRs)} | {string.Join(", ", AdditionalRRs)}";
}
