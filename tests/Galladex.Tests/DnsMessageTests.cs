/*
 * Checks the mDNS message codec in both directions: a response with PTR, SRV, TXT, A, AAAA and
 * NSEC records encodes and decodes back to equal records, a query with many known answers splits
 * into several packets, a packet built by the Makaretu.Dns library decodes, and cut-short or
 * self-referencing packets raise FormatException. Encode returns a list of byte arrays, one per
 * packet, and Decode reads one array from a given offset into an empty Message.
 */
using System.Net;
using Galladex.Discovery.MDNS;
using Xunit;
using Type = Galladex.Discovery.MDNS.Type;

namespace Galladex.Tests;

public class DnsMessageTests
{
    /// <summary>
    /// The three names share trailing labels, which is what gives the encoder something to
    /// compress; they are assigned from strings, so DomainName converts implicitly from string.
    /// </summary>
    private static readonly DomainName Service = "_roadielink._tcp.local";
    private static readonly DomainName Instance = "ix-demo._roadielink._tcp.local";
    private static readonly DomainName Host = "ix-demo.local";

    [Fact]
    public void ResponseRoundTripsWithCompressedNames()
    {
        var message = new Message { QR = true, AA = true };
        message.AnswerRRs.Add(new ResourceRecord(Service, 4500, new PTRRecord(Instance)));
        // The final true sets the cache-flush bit, which decoding must report on every additional
        // record, while the PTR answer, built without it, keeps it clear.
        message.AdditionalRRs.Add(new ResourceRecord(Instance, 120, new SRVRecord(1, 2, 443, Host), true));
        message.AdditionalRRs.Add(new ResourceRecord(Instance, 4500, new TXTRecord(new[] { "model=IX", "v=1" }), true));
        message.AdditionalRRs.Add(new ResourceRecord(Host, 120, new ARecord(IPAddress.Parse("127.0.0.2")), true));
        message.AdditionalRRs.Add(new ResourceRecord(Host, 120, new AAAARecord(IPAddress.IPv6Loopback), true));
        message.AdditionalRRs.Add(new ResourceRecord(Host, 120, new NSECRecord(Host, new[] { Type.A, Type.AAAA }), true));

        var packets = message.Encode();
        Assert.Single(packets);
        // Each name is written once in full; "_roadielink" appears only once thanks to compression
        Assert.Equal(1, CountOccurrences(packets[0], "_roadielink"u8.ToArray()));

        var decoded = new Message();
        decoded.Decode(packets[0], 0);
        Assert.True(decoded.QR);
        Assert.True(decoded.AA);
        Assert.Equal(message.AnswerRRs, decoded.AnswerRRs);
        Assert.Equal(message.AdditionalRRs, decoded.AdditionalRRs);
        Assert.All(decoded.AdditionalRRs, rr => Assert.True(rr.CacheFlush));
        Assert.False(decoded.AnswerRRs[0].CacheFlush);
        // Decoded additional records keep insertion order: index 0 is the SRV, 1 the TXT, 2 the A,
        // 3 the AAAA and 4 the NSEC record.
        var srv = Assert.IsType<SRVRecord>(decoded.AdditionalRRs[0].RDATA);
        Assert.Equal((443, 1, 2), (srv.PORT, srv.PRIORITY, srv.WEIGHT));
        Assert.Equal(Host, srv.TARGET);
        Assert.Equal(new[] { "model=IX", "v=1" }, ((TXTRecord)decoded.AdditionalRRs[1].RDATA).Strings);
        Assert.Equal(new[] { Type.A, Type.AAAA }, ((NSECRecord)decoded.AdditionalRRs[4].RDATA).IncludedBitMapTypes);
        Assert.Equal(120u, decoded.AdditionalRRs[2].TTL);
    }

    [Fact]
    public void QuestionUnicastBitAndKnownAnswerSplit()
    {
        var query = new Message();
        // The same question is added twice, yet the first decoded packet holds a single question
        // with its unicast-response bit still set.
        query.AddQuestion(new Question(Service, QType.PTR, QClass.IN, true));
        query.AddQuestion(new Question(Service, QType.PTR, QClass.IN, true));
        // Sixty PTR answers with long instance names are more than one packet can carry, so Encode
        // has to split them into packets of at most Message.MaxPacketSize bytes.
        var known = Enumerable.Range(0, 60).Select(i => new ResourceRecord(Service, 4500, new PTRRecord($"device-{i}-with-a-long-instance-name._roadielink._tcp.local"))).ToList();
        query.AddKnownAnswers(known);
        // The first five known answers are added again; the last assertion expects exactly the
        // sixty distinct ones across all packets, so repeats are not encoded twice.
        query.AddKnownAnswers(known.Take(5));

        var packets = query.Encode();

        Assert.True(packets.Count > 1);
        Assert.All(packets, p => Assert.True(p.Length <= Message.MaxPacketSize));
        var decoded = packets.Select(p => { var m = new Message(); m.Decode(p, 0); return m; }).ToList();
        // Every packet but the last has the TC bit set, marking that more known answers follow,
        // and only the first carries the question.
        Assert.All(decoded.SkipLast(1), m => Assert.True(m.TC));
        Assert.False(decoded.Last().TC);
        var question = Assert.Single(decoded[0].Questions);
        Assert.True(question.UnicastResponse);
        Assert.All(decoded.Skip(1), m => Assert.Empty(m.Questions));
        Assert.Equal(known, decoded.SelectMany(m => m.AnswerRRs));
    }

    [Fact]
    public void DecodesPacketMadeByAnotherImplementation()
    {
        var other = new Makaretu.Dns.Message { QR = true, AA = true };
        other.Answers.Add(new Makaretu.Dns.PTRRecord { Name = "_roadielink._tcp.local", DomainName = "vzx-demo._roadielink._tcp.local" });
        other.AdditionalRecords.Add(new Makaretu.Dns.SRVRecord { Name = "vzx-demo._roadielink._tcp.local", Port = 80, Target = "vzx-demo.local" });
        other.AdditionalRecords.Add(new Makaretu.Dns.TXTRecord { Name = "vzx-demo._roadielink._tcp.local", Strings = { "a=1" } });
        other.AdditionalRecords.Add(new Makaretu.Dns.ARecord { Name = "vzx-demo.local", Address = IPAddress.Parse("127.0.0.3") });

        var decoded = new Message();
        decoded.Decode(other.ToByteArray(), 0);

        Assert.True(decoded.QR && decoded.AA);
        Assert.Equal(new DomainName("vzx-demo._roadielink._tcp.local"), ((PTRRecord)decoded.AnswerRRs[0].RDATA).DomainName);
        Assert.Equal(80, ((SRVRecord)decoded.AdditionalRRs[0].RDATA).PORT);
        // The decoded target is compared with an upper-case spelling, so DomainName equality
        // ignores letter case.
        Assert.Equal(new DomainName("VZX-DEMO.local"), ((SRVRecord)decoded.AdditionalRRs[0].RDATA).TARGET);
        Assert.Equal("a=1", ((TXTRecord)decoded.AdditionalRRs[1].RDATA).Strings.Single());
        Assert.Equal(IPAddress.Parse("127.0.0.3"), ((ARecord)decoded.AdditionalRRs[2].RDATA).Address);
    }

    [Fact]
    public void TruncatedOrLoopingPacketIsRejected()
    {
        var message = new Message { QR = true, AA = true };
        message.AnswerRRs.Add(new ResourceRecord(Service, 4500, new PTRRecord(Instance)));
        byte[] packet = message.Encode()[0];
        // Dropping the last three bytes leaves the answer record cut short.
        Assert.Throws<FormatException>(() => new Message().Decode(packet[..^3], 0));

        // a name that points at itself
        byte[] loop = { 0, 0, 0x84, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0xC0, 12, 0, 12, 0, 1 };
        Assert.Throws<FormatException>(() => new Message().Decode(loop, 0));
    }

    /// <summary>
    /// Counts each start offset where the needle matches, overlaps included, by comparing a span of
    /// the needle's length at every offset.
    /// </summary>
    private static int CountOccurrences(byte[] haystack, byte[] needle) =>
        Enumerable.Range(0, haystack.Length - needle.Length + 1).Count(i => haystack.AsSpan(i, needle.Length).SequenceEqual(needle));
}
