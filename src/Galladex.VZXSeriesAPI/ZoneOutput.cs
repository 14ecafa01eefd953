namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for zone outputs.
	/// </summary>
	public class ZoneOutput
	{
		/// <summary>
		/// Selection status of this output.
		/// </summary>
		public IVZXProperty<bool> Selected => selected;

		private VZXZoneOutputProperty<bool> selected;

		public ZoneOutput(VZXController controller, string path, int zoneIdx, int outputIdx)
		{
			// Keyed by zone and output index, but only the zone is given an index name,
			// "zoneIndex".
			selected = new VZXZoneOutputProperty<bool>(controller, zoneIdx, outputIdx)
			{
				DBKey = path + "selected",
				MethodName = "selectZoneOutput",
				JsonIndexName = "zoneIndex",
				JsonPropertyName = "selected"
			};
		}
	}
}
