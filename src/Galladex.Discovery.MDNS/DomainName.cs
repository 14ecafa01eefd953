using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// A DNS domain name: a list of labels, compared without regard to case.
/// </summary>
public class DomainName : IEquatable<DomainName>
{
    /// <summary>
    /// The root name (no labels).
    /// </summary>
    public static readonly DomainName Root = new DomainName(string.Empty);

    public DomainName(string name)
    {
        // Empty labels are dropped, so "_http._tcp.local." and "_http._tcp.local" both have three
        // labels and compare equal.
        Labels = name.Split('.', StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public DomainName(IEnumerable<string> labels)
    {
        Labels = labels.ToList();
    }

    public List<string> Labels { get; }

    public string GetLabelAt(int index) => Labels[index];

    /// <summary>
    /// Returns <paramref name="count"/> labels from <paramref name="start"/> as a dotted name; a count of 0 takes all labels from <paramref name="start"/> on.
    /// </summary>
    public string GetRangeOfLabels(int start, int count)
    {
        // For labels a, b, c: GetRangeOfLabels(1, 0) gives "b.c" and GetRangeOfLabels(0, 2) gives
        // "a.b".
        if (count == 0)
            count = Labels.Count - start;
        return string.Join(".", Labels.Skip(start).Take(count));
    }

    public static implicit operator DomainName(string name) => new DomainName(name);

    public static bool operator ==(DomainName? a, DomainName? b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(DomainName? a, DomainName? b) => !(a == b);

    public bool Equals(DomainName? other) =>
        other is not null && other.Labels.Count == Labels.Count &&
        Labels.Zip(other.Labels).All(p => string.Equals(p.First, p.Second, StringComparison.OrdinalIgnoreCase));

    public override bool Equals(object? obj) => Equals(obj as DomainName);

    /// <summary>
    /// The hash uses the case-insensitive dotted form so that names equal under Equals hash alike.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public override string ToString() => string.Join(".", Labels);
}
