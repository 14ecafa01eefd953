/*
 * Exposes one network interface's state as read-only values: address data, link speed and status,
 * IP mode and the multicast filter flag. Each value reads the key formed by the path prefix plus a
 * fixed suffix. None of them has a command, so they can only be displayed.
 */
namespace Galladex.IXSeriesAPI
{
    public class NetworkInterface
    {
        private IXReadOnlyProperty<string> mac;
        private IXReadOnlyProperty<string> ip;
        private IXReadOnlyProperty<int> subnetMaskSize;
        private IXReadOnlyProperty<string> gateway;
        private IXReadOnlyProperty<string> dnsDomain;
        private IXReadOnlyProperty<string> dnsServer;
        private IXReadOnlyProperty<int> speedInMbit;
        private IXReadOnlyProperty<bool> isLinkUp;
        private IXReadOnlyProperty<string> ipMode;
        private IXReadOnlyProperty<bool> enableMulticastFilter;


        public IIXReadOnlyProperty<string> Mac { get => mac; }
        public IIXReadOnlyProperty<string> Ip { get => ip; }
        public IIXReadOnlyProperty<int> SubnetMaskSize { get => subnetMaskSize; }
        public IIXReadOnlyProperty<string> Gateway { get => gateway; }
        public IIXReadOnlyProperty<string> DnsDomain { get => dnsDomain; }
        public IIXReadOnlyProperty<string> DnsServer { get => dnsServer; }
        public IIXReadOnlyProperty<int> SpeedInMbit { get => speedInMbit; }
        public IIXReadOnlyProperty<bool> IsLinkUp { get => isLinkUp; }
        public IIXReadOnlyProperty<string> IpMode { get => ipMode; }
        public IIXReadOnlyProperty<bool> EnableMulticastFilter { get => enableMulticastFilter; }

        public NetworkInterface(IXController controller, string path)
        {
            // The MAC is shown upper-cased, and a null value shows as an empty string rather than
            // failing.
            mac = new(controller)
            {
                DBKey = $"{path}mac",
                Formatter = v => v?.ToUpper() ?? string.Empty,
            };
            ip = new(controller)
            {
                DBKey = $"{path}ip",
            };
            // The lookup key is spelled "subnetmaskSize", which differs from the property name.
            // Renaming the property does not change the key.
            subnetMaskSize = new(controller)
            {
                DBKey = $"{path}subnetmaskSize",
            };
            gateway = new(controller)
            {
                DBKey = $"{path}gateway",
            };
            dnsDomain = new(controller)
            {
                DBKey = $"{path}dnsDomain",
            };
            dnsServer = new(controller)
            {
                DBKey = $"{path}dnsServer",
            };
            // Below 1000 the speed prints as megabits; from 1000 up it is divided as a float, so
            // 100 shows "100 MBit", 1000 shows "1 GBit" and 2500 shows "2.5 GBit".
            speedInMbit = new(controller)
            {
                DBKey = $"{path}speedInMbit",
                Formatter = v => v < 1000 ? $"{v} MBit" : $"{v / 1000f} GBit",
            };
            isLinkUp = new(controller)
            {
                DBKey = $"{path}isLinkUp",
            };
            ipMode = new(controller)
            {
                DBKey = $"{path}ipMode",
            };
            enableMulticastFilter = new(controller)
            {
                DBKey = $"{path}enableMulticastFilter",
            };
        }
    }
}
