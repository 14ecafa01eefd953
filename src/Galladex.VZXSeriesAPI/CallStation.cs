using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties relevant to call stations.
	/// </summary>
	public class CallStation
	{
		/// <summary>
		/// Display name
		/// </summary>
		public VZXIndexedProperty<string> Name => name;
		/// <summary>
		/// Online state
		/// </summary>
		public IVZXReadOnlyProperty<bool> Online => online;

		private VZXIndexedProperty<string> name;
		private VZXReadOnlyProperty<bool> online;

		public CallStation(VZXController controller, string path, int index)
		{
			// Names longer than 20 characters are cut to their first 20, so a 25-character name is
			// sent as 20. Null is not accepted here, because Length is read.
			name = new VZXIndexedProperty<string>(controller, index)
			{
				DBKey = path + "configurationName",
				MethodName = "setCallstationConfigurationName",
				JsonIndexName = "callstation",
				JsonPropertyName = "name",
				CoerceValue = value => value.Length > 20 ? value.Substring(0, 20) : value
			};

			online = new VZXReadOnlyProperty<bool>(controller)
			{
				DBKey = path + "online"
			};
		}
	}
}
