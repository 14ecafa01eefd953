namespace Galladex.Transport
{
    /// <summary>
    /// Outcome of a data transfer
    /// </summary>
    public enum TransportResult
    {
        /// <summary>
        /// Success is 0, so it is the default value of this enum.
        /// </summary>
        Success,
        Error
    }

    /// <summary>
    /// State of a network connection
    /// </summary>
    public enum NetworkState
    {
        Down,
        Up
    }
}
