namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Represents a media/play-fileserver file entry.
	/// </summary>
	public class MediaPlayerFile
	{
		/// <summary>
		/// File name.
		/// </summary>
		public IVZXReadOnlyProperty<string> Name => name;
		private VZXReadOnlyProperty<string> name;

		/// <summary>
		/// File path.
		/// </summary>
		public IVZXReadOnlyProperty<string> Path => path;
		private VZXReadOnlyProperty<string> path;

		/// <summary>
		/// File duration in seconds.
		/// </summary>
		public IVZXReadOnlyProperty<int> Duration => duration;
		private VZXReadOnlyProperty<int> duration;

		/// <summary>
		/// File size in bytes.
		/// </summary>
		public IVZXReadOnlyProperty<int> SizeBytes => sizeBytes;
		private VZXReadOnlyProperty<int> sizeBytes;

		/// <summary>
		/// File format.
		/// </summary>
		public IVZXReadOnlyProperty<string> Format => format;
		private VZXReadOnlyProperty<string> format;

		/// <summary>
		/// Whether the media data fields have been populated.
		/// </summary>
		public IVZXReadOnlyProperty<bool> Populated => populated;
		private VZXReadOnlyProperty<bool> populated;

		/// <summary>
		/// Creates a new media player file.
		/// </summary>
		/// <param name="controller">The VZX Controller.</param>
		/// <param name="path">The file path on the controller.</param>
		public MediaPlayerFile(VZXController controller, string path)
		{
			// Each key is the path with the field name appended and no separator added, so the
			// path must already end with one. For example, "media/a.wav/" gives
			// "media/a.wav/name".
			name = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "name" };
			// The constructor parameter hides the field here, so "this." is needed to assign the
			// field.
			this.path = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "path" };
			duration = new VZXReadOnlyProperty<int>(controller) { DBKey = path + "duration" };
			sizeBytes = new VZXReadOnlyProperty<int>(controller) { DBKey = path + "sizeBytes" };
			format = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "format" };
			populated = new VZXReadOnlyProperty<bool>(controller) { DBKey = path + "populated" };
		}
	}
}
