/*
 * ResourceRecord pairs a name, class, TTL and cache-flush bit with an RData. Each RData subclass
 * writes its own wire form through DnsWriter, and RData.Read picks the subclass from the record
 * type when decoding. Records and data compare through an uncompressed, lower-cased encoding, so
 * the same data compares equal whatever its name case or position in a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A DNS resource record. Two records are equal when name, type, class and data are.
/// </summary>
public class ResourceRecord : IEquatable<ResourceRecord>
{
    public ResourceRecord(DomainName name, uint ttl, RData rdata, bool cacheFlush = false, QClass recordClass = QClass.IN)
    {
        NAME = name;
        // The type is taken from the data, so the two can never disagree.
        TYPE = rdata.TYPE;
        CLASS = recordClass;
        CacheFlush = cacheFlush;
        TTL = ttl;
        RDATA = rdata;
    }

    public DomainName NAME { get; }
    public Type TYPE { get; }
    public QClass CLASS { get; }

    /// <summary>
    /// The cache-flush bit (top bit of the class field, RFC 6762 10.2).
    /// </summary>
    public bool CacheFlush { get; set; }

    /// <summary>
    /// Time to live in seconds.
    /// </summary>
    public uint TTL { get; set; }

    /// <summary>
    /// When the record was received or last refreshed.
    /// </summary>
    public DateTime TimeStamp { get; set; } = DateTime.Now;

    public int ResendCount { get; set; }

    public RData RDATA { get; set; }

    /// <summary>
    /// Seconds left before the record expires, never below 0.
    /// </summary>
    public double TTE => Math.Max(0, TTL - (DateTime.Now - TimeStamp).TotalSeconds);

    /// <summary>
    /// TTL, CacheFlush, TimeStamp and ResendCount take no part, so a refresh of the same record
    /// with a new TTL is equal to the held one.
    /// </summary>
    public bool Equals(ResourceRecord? other) =>
        other is not null && NAME == other.NAME && TYPE == other.TYPE && CLASS == other.CLASS && RDATA.Equals(other.RDATA);

    public override bool Equals(object? obj) => Equals(obj as ResourceRecord);

    // The data stays out of the hash: a node updates the data of records it holds in a HashSet.
    public override int GetHashCode() => HashCode.Combine(NAME, TYPE, CLASS);

    public static bool operator ==(ResourceRecord? a, ResourceRecord? b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(ResourceRecord? a, ResourceRecord? b) => !(a == b);

    public override string ToString() => $"{NAME} {TYPE} {TTL} {RDATA}";
}

/// <summary>
/// The data of a resource record. Equal when the type and the uncompressed wire form are.
/// </summary>
public abstract class RData : IEquatable<RData>
{
    public abstract Type TYPE { get; }

    internal abstract void Write(DnsWriter writer);

    /// <summary>
    /// Compression is off so the bytes do not depend on names written earlier in some message.
    /// Lower-casing makes names differing only in case give identical bytes. ServiceProfile also
    /// orders conflicting data by these bytes.
    /// </summary>
    internal byte[] ToCanonicalBytes()
    {
        var writer = new DnsWriter(compress: false, lowerCaseNames: true);
        Write(writer);
        return writer.ToArray();
    }

    public bool Equals(RData? other) => other is not null && TYPE == other.TYPE && ToCanonicalBytes().SequenceEqual(other.ToCanonicalBytes());

    public override bool Equals(object? obj) => Equals(obj as RData);

    /// <summary>
    /// Only the type is hashed, which stays consistent with Equals, since equal data always has
    /// equal type.
    /// </summary>
    public override int GetHashCode() => TYPE.GetHashCode();

    internal static RData Read(DnsReader reader, Type type, int length)
    {
        // The end is fixed before the subclass reads, so the check below catches data that is
        // shorter or longer than its length field. For example, an A record with length 5 reads 4
        // bytes, stops one short of the end, and the message reports "4 bytes, not 5".
        int end = reader.Position + length;
        RData rdata = type switch
        {
            Type.A => new ARecord(new IPAddress(reader.ReadBytes(4))),
            Type.AAAA => new AAAARecord(new IPAddress(reader.ReadBytes(16))),
            Type.PTR => new PTRRecord(reader.ReadName()),
            Type.SRV => new SRVRecord(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadName()),
            Type.TXT => TXTRecord.Read(reader, end),
            Type.NSEC => NSECRecord.Read(reader, end),
            _ => new UnknownRecord(type, reader.ReadBytes(length))
        };
        if (reader.Position != end)
            throw new FormatException($"{type} record data has {reader.Position - end + length} bytes, not {length}");
        return rdata;
    }
}

public class PTRRecord : RData
{
    public PTRRecord(DomainName domainName)
    {
        DomainName = domainName;
    }

    public DomainName DomainName { get; }
    public override Type TYPE => Type.PTR;
    internal override void Write(DnsWriter writer) => writer.WriteName(DomainName);
    public override string ToString() => $"PTR {DomainName}";
}

public class SRVRecord : RData
{
    public SRVRecord(ushort priority, ushort weight, ushort port, DomainName target)
    {
        PRIORITY = priority;
        WEIGHT = weight;
        PORT = port;
        TARGET = target;
    }

    public ushort PRIORITY { get; }
    public ushort WEIGHT { get; }
    public ushort PORT { get; }
    public DomainName TARGET { get; }
    public override Type TYPE => Type.SRV;

    internal override void Write(DnsWriter writer)
    {
        writer.WriteUInt16(PRIORITY);
        writer.WriteUInt16(WEIGHT);
        writer.WriteUInt16(PORT);
        writer.WriteName(TARGET);
    }

    public override string ToString() => $"SRV {TARGET}:{PORT}";
}

public class TXTRecord : RData
{
    public TXTRecord(IEnumerable<string> strings)
    {
        Strings = strings.ToList();
    }

    public List<string> Strings { get; }
    public override Type TYPE => Type.TXT;

    internal override void Write(DnsWriter writer)
    {
        // RFC 6763 6.1: a TXT record holds at least one string, possibly empty
        foreach (string s in Strings.DefaultIfEmpty(string.Empty))
            writer.WriteCharacterString(s);
    }

    internal static TXTRecord Read(DnsReader reader, int end)
    {
        var strings = new List<string>();
        while (reader.Position < end)
            strings.Add(reader.ReadCharacterString());
        // Empty strings are dropped. A record written from an empty list (one empty string on the
        // wire) therefore reads back as an empty list, and writes the same bytes again.
        return new TXTRecord(strings.Where(s => s.Length > 0));
    }

    public override string ToString() => $"TXT [{string.Join(", ", Strings)}]";
}

public class NSECRecord : RData
{
    public NSECRecord(DomainName nextDomainName, IEnumerable<Type> types)
    {
        NextDomainName = nextDomainName;
        // Duplicates are removed and the types sorted, so the bitmap and equality do not depend on
        // the order given.
        IncludedBitMapTypes = types.Distinct().OrderBy(t => t).ToList();
    }

    public DomainName NextDomainName { get; }

    /// <summary>
    /// The record types that exist for the name (RFC 4034 4.1.2).
    /// </summary>
    public List<Type> IncludedBitMapTypes { get; }
    public override Type TYPE => Type.NSEC;

    internal override void Write(DnsWriter writer)
    {
        // The next name is always written in full, never as a pointer to an earlier copy.
        writer.WriteName(NextDomainName, allowCompression: false);
        // Types are grouped by their high byte (the window), and each bitmap is just long enough
        // for the highest low byte. For TXT (16) and SRV (33), window 0 gets 33 / 8 + 1 = 5 bytes.
        // TXT sets 0x80 in byte 2, and SRV sets 0x40 in byte 4, giving 00 00 80 00 40.
        foreach (var window in IncludedBitMapTypes.GroupBy(t => (ushort)t >> 8))
        {
            byte[] bitmap = new byte[((ushort)window.Max() & 0xFF) / 8 + 1];
            foreach (Type t in window)
                bitmap[((ushort)t & 0xFF) / 8] |= (byte)(0x80 >> ((ushort)t & 0x07));
            writer.WriteByte((byte)window.Key);
            writer.WriteByte((byte)bitmap.Length);
            writer.WriteBytes(bitmap);
        }
    }

    internal static NSECRecord Read(DnsReader reader, int end)
    {
        DomainName next = reader.ReadName();
        var types = new List<Type>();
        while (reader.Position < end)
        {
            int window = reader.ReadByte();
            byte[] bitmap = reader.ReadBytes(reader.ReadByte());
            for (int i = 0; i < bitmap.Length * 8; i++)
            {
                // This is the reverse of the writer's mapping: bit i of window w, counted from the
                // top bit of the first byte, stands for type w * 256 + i.
                if ((bitmap[i / 8] & (0x80 >> (i % 8))) != 0)
                    types.Add((Type)(window * 256 + i));
            }
        }
        return new NSECRecord(next, types);
    }

    public override string ToString() => $"NSEC {NextDomainName} [{string.Join(", ", IncludedBitMapTypes)}]";
}

/// <summary>
/// Base of the address records.
/// </summary>
public abstract class IPAddressRecord : RData
{
    protected IPAddressRecord(IPAddress address)
    {
        Address = address;
    }

    public IPAddress Address { get; }
    /// <summary>
    /// Writes 4 bytes for an IPv4 address and 16 for IPv6, as the address holds them.
    /// </summary>
    internal override void Write(DnsWriter writer) => writer.WriteBytes(Address.GetAddressBytes());
    public override string ToString() => $"{TYPE} {Address}";
}

public class ARecord : IPAddressRecord
{
    public ARecord(IPAddress address) : base(address) { }

    public override Type TYPE => Type.A;
}

public class AAAARecord : IPAddressRecord
{
    public AAAARecord(IPAddress address) : base(address) { }

    public override Type TYPE => Type.AAAA;
}

/// <summary>
/// Data of a record type this library does not interpret, kept as raw bytes.
/// </summary>
public class UnknownRecord : RData
{
    /// <summary>
    /// The type is stored because, unlike the other subclasses, this class cannot fix it.
    /// </summary>
    private readonly Type type;

    public UnknownRecord(Type type, byte[] data)
    {
        this.type = type;
        Data = data;
    }

    public byte[] Data { get; }
    public override Type TYPE => type;
    /// <summary>
    /// The bytes are written back exactly as they were read.
    /// </summary>
    internal override void Write(DnsWriter writer) => writer.WriteBytes(Data);
    public override string ToString() => $"{TYPE} ({Data.Length} bytes)";
}
