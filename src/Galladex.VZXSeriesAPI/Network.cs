using System;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Represents the network state of a VZX Controller.
	/// </summary>
	public class Network
	{
		/// <summary>
		/// The current IP address.
		/// </summary>
		public IVZXReadOnlyProperty<string> Ip => ip;
		private VZXReadOnlyProperty<string> ip;

		/// <summary>
		/// The current MAC address.
		/// </summary>
		public IVZXReadOnlyProperty<string> Mac => mac;
		private VZXReadOnlyProperty<string> mac;

		/// <summary>
		/// The current link speed.
		/// </summary>
		public IVZXReadOnlyProperty<int> Speed => speed;
		private VZXReadOnlyProperty<int> speed;

		/// <summary>
		/// Whether the network link is up.
		/// </summary>
		public IVZXReadOnlyProperty<bool> IsLinkUp => linkUp;
		private VZXReadOnlyProperty<bool> linkUp;

		/// <summary>
		/// The current IP mode.
		/// </summary>
		public IVZXReadOnlyProperty<string> IPMode => ipMode;
		private VZXReadOnlyProperty<string> ipMode;

		/// <summary>
		/// The current subnet mask size.
		/// </summary>
		public IVZXReadOnlyProperty<int> SubnetMaskSize => subnetMaskSize;
		private VZXReadOnlyProperty<int> subnetMaskSize;

		/// <summary>
		/// The current gateway address.
		/// </summary>
		public IVZXReadOnlyProperty<string> Gateway => gateway;
		private VZXReadOnlyProperty<string> gateway;

		/// <summary>
		/// Whether auto DNS mode is active.
		/// </summary>
		public IVZXReadOnlyProperty<bool> DnsAutoMode => dnsAutoMode;
		private VZXReadOnlyProperty<bool> dnsAutoMode;

		/// <summary>
		/// The current DNS servers.
		/// </summary>
		public IVZXReadOnlyArrayProperty<string> DnsServers => dnsServers;
		private VZXReadOnlyArrayItemProperty<string> dnsServers;

		/// <summary>
		/// The current DNS domain.
		/// </summary>
		public IVZXReadOnlyProperty<string> DnsDomain => dnsDomain;
		private VZXReadOnlyProperty<string> dnsDomain;

		/// <summary>
		/// Creates a new network state object.
		/// </summary>
		/// <param name="controller">The VZX Controller.</param>
		/// <param name="path">The base DB key path.</param>
		public Network(VZXController controller, string path)
		{
			ip = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "network/ip" };

			// The MAC is displayed in upper case, and a null value is displayed as an empty
			// string.
			mac = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "network/mac", Formatter = v => v?.ToUpper() ?? string.Empty };

			// The value is in Mbit. Below 1000 it shows as, for example, "100 MBit". From 1000 up
			// it is divided as a float, so 2500 shows as "2.5 GBit".
			speed = new VZXReadOnlyProperty<int>(controller) { DBKey = path + "network/speedInMbit", Formatter = v => v < 1000 ? $"{v} MBit" : $"{v / 1000f} GBit" };

			linkUp = new VZXReadOnlyProperty<bool>(controller) { DBKey = path + "network/isLinkUp" };

			// Only the two modes listed are recognised. Any other value, including null, shows as
			// "Unknown".
			ipMode = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "network/ipMode", Formatter = v =>
				{
					switch (v)
					{
						case "DHCP_LINK_LOCAL":
							return "DHCP & Link Local";
						case "STATIC":
							return "Static";
						default:
							return "Unknown";
					}
				}
			};

			subnetMaskSize = new VZXReadOnlyProperty<int>(controller) { DBKey = path + "network/subnetmaskSize", Formatter = v =>
				{
					// The value is a prefix length. Anything outside 0..32 shows as "Invalid".
					if (v < 0 || v > 32)
						return "Invalid";

					uint mask = 0xffffffff;

					// The shift keeps the top v bits set. For v = 24 the shift is 8, giving
					// 255.255.255.0.
					mask <<= (32 - v);

					return $"{(mask >> 24) & 0xFF}.{(mask >> 16) & 0xFF}.{(mask >> 8) & 0xFF}.{(mask & 0xFF)}";
				}
			};

			gateway = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "network/gateway" };

			dnsAutoMode = new VZXReadOnlyProperty<bool>(controller) { DBKey = path + "network/dnsAutoMode" };

			// This reads item 0 of the dnsServers array.
			dnsServers = new VZXReadOnlyArrayItemProperty<string>(controller, 0) { DBKey = path + "network/dnsServers" };

			dnsDomain = new VZXReadOnlyProperty<string>(controller) { DBKey = path + "network/dnsDomain" };
		}
	}
}
