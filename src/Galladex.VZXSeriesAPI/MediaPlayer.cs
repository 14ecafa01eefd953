using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls, properties and methods for media players.
	/// </summary>
	public class MediaPlayer
	{
		public IVZXReadOnlyProperty<bool> Enabled => enabled;

		public IVZXReadOnlyProperty<string> ActiveMedia => activeMedia;

		public IVZXReadOnlyProperty<string> RequestedMedia => requestedMedia;

		public IVZXReadOnlyProperty<string> Status => status;

		private VZXReadOnlyProperty<bool> enabled;
		private VZXReadOnlyProperty<string> activeMedia;
		private VZXReadOnlyProperty<string> requestedMedia;
		private VZXReadOnlyProperty<string> status;

		private VZXController controller;
		private int index;

		public MediaPlayer(VZXController controller, string path, int idx)
		{
			// The index is checked once here. Every command below therefore targets a player in
			// 0..NumPlayerInputs-1.
			if (idx < 0 || idx >= Device.NumPlayerInputs)
			{
				throw new ArgumentOutOfRangeException("idx", "Media player index is out of range.");
			}

			this.controller = controller;
			// This value is sent as "player" in every playback command.
			this.index = idx;

			// These state properties are read-only. Playback is changed only through the command
			// methods below.
			enabled = new VZXReadOnlyProperty<bool>(controller)
			{
				DBKey = path + "enabled"
			};

			activeMedia = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = path + "activeMedia"
			};

			requestedMedia = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = path + "requestedMedia"
			};

			status = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = path + "status"
			};
		}

		/// <summary>
		/// Causes the media player to start media playback on the selected player.
		/// </summary>
		/// <param name="file">The media file to play (including relative path).</param>
		public async Task StartMediaPlayback(string file)
		{
			// The file string is passed through unchanged, with no checks here.
			var param = new Dictionary<string, object>()
			{
				{ "player", index },
				{ "file", file }
			};

			await controller.SendCommand("startMediaPlayback", param);
		}

		/// <summary>
		/// Causes the media player to stop media playback.
		/// </summary>
		public async Task StopMediaPlayback()
		{
			var param = new Dictionary<string, object>()
			{
				{ "player", index }
			};

			await controller.SendCommand("stopMediaPlayback", param);
		}

		/// <summary>
		/// Causes the media player to start message playback on the selected player.
		/// </summary>
		/// <param name="file">The message file to play.</param>
		public async Task StartMessagePlayback(string file)
		{
			var param = new Dictionary<string, object>()
			{
				{ "player", index },
				{ "file", file }
			};

			await controller.SendCommand("startMessagePlayback", param);
		}

		/// <summary>
		/// Causes the media player to stop message playback.
		/// </summary>
		public async Task StopMessagePlayback()
		{
			var param = new Dictionary<string, object>()
			{
				{ "player", index }
			};

			await controller.SendCommand("stopMessagePlayback", param);
		}
	}
}
