using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Galladex.Transport
{
    /// <summary>
    /// Message event arguments
    /// </summary>
    [Serializable]
    public class DataTransferEventArgs : EventArgs
    {
        private TransportResult result;
        private byte[] buffer;
        private int bytesTransferred;
        /// <summary>
        /// Keeps the array passed in, not a copy, so later writes by the caller show through
        /// Buffer.
        /// </summary>
        public DataTransferEventArgs(TransportResult result, byte[] buffer, int bytesTransferred)
        {
            this.result = result;
            this.buffer = buffer;
            this.bytesTransferred = bytesTransferred;
        }
        public TransportResult Result { get { return result; } }
        public byte[] Buffer { get { return buffer; } }
        public int BytesTransferred { get { return bytesTransferred; } }
    }

    /// <summary>
    /// Provides static methods to get information about adapters and networks.
    /// </summary>
    public static class NetworkInformation
    {
        /// <summary>
        /// Returns the assigned IP address of the specified <see cref="NetworkInterface"/>
        /// </summary>
        /// <param name="adapter"><see cref="System.Net.NetworkInformation.NetworkInterface"/> object</param>
        /// <returns>An <see cref="IPAddress"/> object representing the assigned IP address of the specified <see cref="NetworkInterface"/></returns>
        public static IPAddress GetAdapterIPAddress(NetworkInterface adapter)
        {
            // Only the listed types are examined, loopback included; any other type returns null.
            // The first IPv4 unicast address wins, so an IPv6-only adapter also returns null.
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Loopback:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    {
                        IPInterfaceProperties ipProps = adapter.GetIPProperties();
                        foreach (UnicastIPAddressInformation ipAddress in ipProps.UnicastAddresses)
                        {
                            if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                                return ipAddress.Address;
                        }
                        break;
                    }
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Returns the subnet mask assigned to the specified <see cref="NetworkInterface"/> 
        /// </summary>
        /// <param name="adapter"><see cref="NetworkInterface"/> object</param>
        /// <returns>An <see cref="IPAddress"/> object representing the subnet mask of the specified <see cref="NetworkInterface"/> </returns>
        public static IPAddress GetAdapterSubnetMask(NetworkInterface adapter)
        {
            // Loopback is not listed here, so a loopback adapter returns null even though
            // GetAdapterIPAddress gives it an address. The mask belongs to the first IPv4 unicast
            // address.
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    {
                        IPInterfaceProperties ipProps = adapter.GetIPProperties();
                        foreach (UnicastIPAddressInformation ipAddress in ipProps.UnicastAddresses)
                        {
                            if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                                return ipAddress.IPv4Mask;
                        }
                        break;
                    }
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Returns an <see cref="IPAddress"/> object representing the IP address of the default gateway 
        /// on the specifed <see cref="NetworkInterface"/> <paramref name="adapter"/>
        /// </summary>
        /// <param name="adapter">Network adapter to examine</param>
        /// <returns><see cref="IPAddress"/> object representing the default gateway of the adapter
        /// </returns>
        public static IPAddress GetAdapterDefaultGateway(NetworkInterface adapter)
        {
            // Returns the first IPv4 gateway. It returns null with no gateway, with only IPv6
            // gateways, or for loopback and unlisted types.
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    foreach (GatewayIPAddressInformation gateway in adapter.GetIPProperties().GatewayAddresses)
                    {
                        if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                            return gateway.Address;
                    }
                    break;
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Returns a <see cref="PhysicalAddress"/> object representing the MAC address of the specified
        /// <see cref="NetworkInterface"/> <paramref name="adapter"/>
        /// </summary>
        /// <param name="adapter"><see cref="NetworkInterface"/> object to examine</param>
        /// <returns><see cref="PhysicalAddress"/> object representing the MAC address of the adapter</returns>
        public static PhysicalAddress GetAdapterMacAddress(NetworkInterface adapter)
        {
            return adapter.GetPhysicalAddress();
        }

        /// <summary>
        /// Returns a list of network adapter descriptions (<see cref="string"/> objects)
        /// </summary>
        /// <returns>List of network adapter descriptions (<see cref="string"/> objects)</returns>
        public static List<string> GetAdapterList()
        {
            // Loopback is included. Descriptions keep the enumeration order of
            // GetAllNetworkInterfaces, and duplicates are kept.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            List<string> descriptions = new List<string>();
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Loopback:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        descriptions.Add(ni.Description);
                        break;
                    default: break;
                }
            }
            return descriptions;
        }


        /// <summary>
        /// Returns a <see cref="NetworkInterface"/> object that has the specified <paramref name="name"/>.
        /// </summary>
        /// <param name="name">Name of adapter</param>
        /// <returns><see cref="NetworkInterface"/> object that has the specified <paramref name="name"/></returns>
        public static NetworkInterface GetAdapterByName(string name)
        {
            // Exact, case-sensitive ordinal match on Name. The first match is returned, or null
            // when none matches.
            NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in netInterfaces)
                if (ni.Name == name) return ni;
            return null;
        }

        /// <summary>
        /// Returns a <see cref="NetworkInterface"/> object that has the specified <paramref name="description"/>
        /// </summary>
        /// <param name="description">Description of adapter</param>
        /// <returns><see cref="NetworkInterface"/> object that has the specified description</returns>
        public static NetworkInterface GetAdapterByDescription(string description)
        {
            // Exact, case-sensitive ordinal match on Description. The first match wins, or null
            // when none matches.
            NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in netInterfaces)
                if (ni.Description == description) return ni;
            return null;
        }

        /// <summary>
        /// Returns the <see cref="NetworkInterface"/> object that has the specified IP address
        /// </summary>
        /// <param name="ipAddress">IP address of network adapter</param>
        /// <returns><see cref="NetworkInterface"/> object that has the specified IP address</returns>
        public static NetworkInterface GetAdapterByIPAddress(string ipAddress)
        {
            // Compares text, so the argument must match IPAddress.ToString exactly; IPv6
            // link-local text carries a scope suffix such as "%3". All adapter types are searched,
            // including ones the other lookups skip.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                UnicastIPAddressInformationCollection uniCast = adapter.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation uni in uniCast)
                {
                    string ifaceIP = uni.Address.ToString();
                    if (ifaceIP == ipAddress)
                        return adapter;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the default <see cref="NetworkInterface"/> object
        /// </summary>
        /// <returns>Best suited <see cref="NetworkInterface"/> object</returns>
        public static NetworkInterface GetDefaultAdapter()
        {
            // Returns the first listed-type adapter that is Up, in enumeration order. Otherwise it
            // returns the first of those types seen whatever its status, and null when none
            // exists. Loopback is never chosen.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            //Find the first adapter Ethernet/FastEthernetTx adapter that is operational
            NetworkInterface inf = null;
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return ni;
                        if (inf == null)
                            inf = ni;
                        break;
                    default: break;
                }
            }
            return inf;
        }

        /// <summary>
        /// Returns the default multicast <see cref="NetworkInterface"/> object
        /// </summary>
        /// <returns>Best suited multicast <see cref="NetworkInterface"/> object</returns>
        public static NetworkInterface GetDefaultMulticastAdapter()
        {
            // Same order as GetDefaultAdapter, but an adapter without multicast support is never
            // returned, not even as the fallback.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            //Find the first Ethernet/FastEthernetTx adapter that does multicast and is operational
            NetworkInterface inf = null;
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up && ni.SupportsMulticast)
                            return ni;
                        if (inf == null && ni.SupportsMulticast)
                            inf = ni;
                        break;
                    default: break;
                }
            }
            return inf;
        }

        /// <summary>
        /// Returns a default wireless Ethernet <see cref="NetworkInterface"/> object
        /// When multiple wireless adapters are present, the operational one is returned.
        /// </summary>
        /// <returns><see cref="NetworkInterface"/> object of wireless (Wi-Fi) adapter</returns>
        public static NetworkInterface GetDefaultWirelessAdapter()
        {
            // Considers wireless adapters only. The first one that is Up wins, otherwise the first
            // seen.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            //Find the first adapter that is wireless
            NetworkInterface inf = null;
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Wireless80211:
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return ni;
                        if (inf == null)
                            inf = ni;
                        break;
                    default: break;
                }
            }
            //If there was not a single active adapter, return the first inactive one 
            //This can be null if there was no wireless adapter found
            return inf;
        }

        /// <summary>
        /// Returns the list of active Ethernet/WiFi <see cref="NetworkInterface"/> that support multicast
        /// </summary>
        /// <returns>Collection of <see cref="NetworkInterface"/> </returns>
        public static NetworkInterface[] GetAllActiveAdapters()
        {
            // Includes loopback and requires both Up and multicast support. Returns an empty
            // array, never null, when nothing matches.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            List<NetworkInterface> ret = new List<NetworkInterface>(adapters.Length);
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Loopback:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up && ni.SupportsMulticast)
                            ret.Add(ni);
                        break;
                    default: break;
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Gets the default adapter description
        /// </summary>
        /// <returns>Best suited network adapter description</returns>
        public static string GetDefaultAdapterDescription()
        {
            // Same choice as GetDefaultAdapter, but returns the description, or an empty string
            // when no adapter of these types exists.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            //Find the first Ethernet/FastEthernetTx adapter that is operational
            NetworkInterface inf = null;
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return ni.Description;
                        if (inf == null)
                            inf = ni;
                        break;
                    default: break;
                }
            }
            if (inf != null)
                return inf.Description;
            else
                return "";
        }

        /// <summary>
        /// Returns a default Loopback <see cref="NetworkInterface"/> object
        /// When there are multiple loopback adapters one marked up is returned.
        /// Otherwise the first loopback adapter is returned.
        /// </summary>
        /// <returns></returns>
        public static NetworkInterface GetLoopbackAdapter()
        {
            // The first loopback adapter that is Up wins, otherwise the first loopback seen,
            // otherwise null.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            //Find the first adapter that is loopback
            NetworkInterface inf = null;
            foreach (NetworkInterface ni in adapters)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Loopback:
                        if (ni.OperationalStatus == OperationalStatus.Up) return ni;
                        if (inf == null) inf = ni;
                        break;
                    default: break;
                }
            }
            return inf;
        }

        /// <summary>
        /// Gets the <see cref="OperationalStatus"/> of <paramref name="adapter"/>
        /// </summary>
        /// <param name="adapter">Network adapter to examine</param>
        /// <returns><see cref="OperationalStatus"/> of <paramref name="adapter"/></returns>
        public static OperationalStatus GetAdapterOperationalStatus(NetworkInterface adapter)
        {
            return adapter.OperationalStatus;
        }

        /// <summary>
        /// Cumulative function to send ARP Request to network peers
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static int SendARP(string address)
        {
            // IPAddress.Parse throws FormatException for text that is not an address. Port 0 is
            // never used.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(address), 0);
            return SendARP(endPoint);
        }
        public static int SendARP(IPEndPoint remoteEndPoint)
        {
            uint destIp = BitConverter.ToUInt32(remoteEndPoint.Address.GetAddressBytes(), 0);
            // Six bytes hold an Ethernet MAC. The resolved address is discarded and only the
            // result code is returned.
            byte[] pMacAddr = new byte[6];

            int PhyAddrLen = pMacAddr.Length;

            // A source of 0 lets the system pick the interface. The return value is the Win32
            // error code, 0 on success.
            return SendARP(destIp, 0, pMacAddr, ref PhyAddrLen);
        }

        /// <summary>
        /// iphlpapi.dll exists only on Windows. Elsewhere the first call throws
        /// DllNotFoundException.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref int PhyAddrLen);
    }

    /// <summary>
    /// Network state changed event arguments
    /// </summary>
    [Serializable]
    public class NetworkStateChangedEventArgs : EventArgs
    {
        private NetworkState networkState;
        public NetworkStateChangedEventArgs(NetworkState state)
        {
            networkState = state;
        }
        public NetworkState NetworkState { get { return networkState; } }
    }

    /// <summary>
    /// Timeout event arguments
    /// </summary>
    public class TimeoutEventArgs : EventArgs
    {
        private IPEndPoint peer;
        public TimeoutEventArgs(IPEndPoint peer)
        {
            this.peer = peer;
        }
        public IPEndPoint Peer { get { return peer; } }
    }
}
