#nullable enable

namespace Galladex.Discovery.MDNS;

/// <summary>
/// Resource record types.
/// </summary>
public enum Type : ushort
{
    A = 1,
    NS = 2,
    CNAME = 5,
    PTR = 12,
    HINFO = 13,
    TXT = 16,
    AAAA = 28,
    SRV = 33,
    NSEC = 47,
    ANY = 255
}

/// <summary>
/// Question types (the record types, plus ANY).
/// </summary>
public enum QType : ushort
{
    A = 1,
    NS = 2,
    CNAME = 5,
    PTR = 12,
    HINFO = 13,
    TXT = 16,
    AAAA = 28,
    SRV = 33,
    NSEC = 47,
    ANY = 255
}

/// <summary>
/// Question and record classes.
/// </summary>
public enum QClass : ushort
{
    /// <summary>
    /// IN and Internet share the value 1, so formatting the value 1 may produce either name.
    /// </summary>
    IN = 1,
    Internet = 1,
    ANY = 255
}

/// <summary>
/// Response codes.
/// </summary>
public enum RCODE
{
    NoErrorCondition = 0,
    FormatError = 1,
    ServerFailure = 2,
    NameError = 3,
    NotImplemented = 4,
    Refused = 5
}

/// <summary>
/// Outcome of adding a record to a cache node.
/// </summary>
public enum NodeUpdateType
{
    NoChange,
    Added,
    Updated
}
