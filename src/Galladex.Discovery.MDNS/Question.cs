using System;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A DNS question. Equal when name, type and class are.
/// </summary>
public class Question : IEquatable<Question>
{
    public Question(DomainName name, QType qType, QClass qClass, bool unicastResponse)
    {
        QNAME = name;
        QTYPE = qType;
        QCLASS = qClass;
        UnicastResponse = unicastResponse;
    }

    public DomainName QNAME { get; }
    public QType QTYPE { get; }
    public QClass QCLASS { get; }

    /// <summary>
    /// The unicast-response bit (top bit of the class field, RFC 6762 5.4).
    /// </summary>
    public bool UnicastResponse { get; }

    /// <summary>
    /// UnicastResponse is left out of equality. AddQuestion therefore drops a question that differs
    /// only in that bit, and the first one added is kept.
    /// </summary>
    public bool Equals(Question? other) => other is not null && QNAME == other.QNAME && QTYPE == other.QTYPE && QCLASS == other.QCLASS;

    public override bool Equals(object? obj) => Equals(obj as Question);

    /// <summary>
    /// The hash uses the same three fields as Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(QNAME, QTYPE, QCLASS);

    public override string ToString() => $"{QNAME} {QTYPE}";
}
