namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Scheme of the WebSocket connection to a VZX device
	/// </summary>
	public enum WebSocketScheme
	{
		/// <summary>
		/// ws on port 80
		/// </summary>
		NonSecure, 
		/// <summary>
		/// wss on port 443
		/// </summary>
		Secure
	}
}
