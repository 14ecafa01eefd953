/*
 * DnsWriter builds a big-endian DNS message in a growing memory stream and remembers where each
 * written name suffix starts, so that later names can point back to it. DnsReader walks a received
 * byte array the other way, checking bounds on every read and following those pointers. Message
 * encodes through the writer and decodes through the reader, and each record data type writes its
 * own fields through the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// Writes the DNS wire format, with name compression (RFC 1035 4.1.4).
/// </summary>
internal class DnsWriter
{
    private readonly MemoryStream stream = new MemoryStream();
    /// <summary>
    /// Keys are lower-cased dotted suffixes, mapped to their offset from the start of this stream,
    /// so an offset is meaningful only within the message that recorded it.
    /// </summary>
    private readonly Dictionary<string, int> nameOffsets = new Dictionary<string, int>();
    private readonly bool compress;
    private readonly bool lowerCaseNames;

    public DnsWriter(bool compress = true, bool lowerCaseNames = false)
    {
        this.compress = compress;
        this.lowerCaseNames = lowerCaseNames;
    }

    public int Position => (int)stream.Position;

    public void WriteByte(byte value) => stream.WriteByte(value);

    public void WriteBytes(byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

    public void WriteUInt16(ushort value)
    {
        WriteByte((byte)(value >> 8));
        WriteByte((byte)value);
    }

    public void WriteUInt32(uint value)
    {
        WriteUInt16((ushort)(value >> 16));
        WriteUInt16((ushort)value);
    }

    /// <summary>
    /// Patches a value that was already written, such as a record length or a header count, then
    /// puts the position back so writing continues at the end.
    /// </summary>
    public void WriteUInt16At(int position, ushort value)
    {
        long current = stream.Position;
        stream.Position = position;
        WriteUInt16(value);
        stream.Position = current;
    }

    public void WriteCharacterString(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        WriteByte((byte)bytes.Length);
        WriteBytes(bytes);
    }

    /// <summary>
    /// For a name like a.b.local, this tries "a.b.local", then "b.local", then "local". The first
    /// suffix already recorded ends the name with a two-byte pointer, 0xC000 | offset. Otherwise
    /// the suffix's offset is recorded before its label is written. An offset is recorded only
    /// below 0x3FFF, because a pointer has 14 bits for it.
    /// </summary>
    public void WriteName(DomainName name, bool allowCompression = true)
    {
        for (int i = 0; i < name.Labels.Count; i++)
        {
            string suffix = string.Join(".", name.Labels.Skip(i)).ToLowerInvariant();
            if (compress && allowCompression && nameOffsets.TryGetValue(suffix, out int offset))
            {
                WriteUInt16((ushort)(0xC000 | offset));
                return;
            }
            if (compress && Position < 0x3FFF)
                nameOffsets[suffix] = Position;
            WriteCharacterString(lowerCaseNames ? name.Labels[i].ToLowerInvariant() : name.Labels[i]);
        }
        WriteByte(0);
    }

    /// <summary>
    /// Drops everything written from <paramref name="position"/> on, compression targets included.
    /// </summary>
    public void Truncate(int position)
    {
        // Offsets at or past the cut must be forgotten, or a later name could point into bytes
        // that no longer exist.
        stream.SetLength(position);
        foreach (var key in nameOffsets.Where(p => p.Value >= position).Select(p => p.Key).ToList())
            nameOffsets.Remove(key);
    }

    public byte[] ToArray() => stream.ToArray();
}

/// <summary>
/// Reads the DNS wire format, following compression pointers.
/// </summary>
internal class DnsReader
{
    private readonly byte[] data;

    public DnsReader(byte[] data, int offset)
    {
        this.data = data;
        Position = offset;
    }

    public int Position { get; private set; }

    public byte ReadByte()
    {
        if (Position >= data.Length)
            throw new FormatException("Unexpected end of DNS message");
        return data[Position++];
    }

    public byte[] ReadBytes(int count)
    {
        if (Position + count > data.Length)
            throw new FormatException("Unexpected end of DNS message");
        byte[] bytes = new byte[count];
        Array.Copy(data, Position, bytes, 0, count);
        Position += count;
        return bytes;
    }

    public ushort ReadUInt16() => (ushort)(ReadByte() << 8 | ReadByte());

    public uint ReadUInt32() => (uint)ReadUInt16() << 16 | ReadUInt16();

    public string ReadCharacterString() => Encoding.UTF8.GetString(ReadBytes(ReadByte()));

    public DomainName ReadName()
    {
        var labels = new List<string>();
        // Holds the position just after the first pointer, since the enclosing data continues
        // there, not after the pointed-to name.
        int resumeAt = -1;
        int jumps = 0;
        while (true)
        {
            byte length = ReadByte();
            if (length == 0)
                break;
            if ((length & 0xC0) == 0xC0)
            {
                int pointer = (length & 0x3F) << 8 | ReadByte();
                // The count of 64 stops pointer loops, such as a name that points to itself.
                if (++jumps > 64 || pointer >= data.Length)
                    throw new FormatException("Invalid name compression pointer");
                if (resumeAt < 0)
                    resumeAt = Position;
                Position = pointer;
                continue;
            }
            // Steps back so that the length byte is read again as the prefix of the label's
            // character string.
            Position--;
            labels.Add(ReadCharacterString());
        }
        if (resumeAt >= 0)
            Position = resumeAt;
        return new DomainName(labels);
    }
}
