/*
 * Groups the device's time settings. The time zone, sync source and NTP server list are writable,
 * while the epoch clock, the NTP list from DHCP and total uptime are read-only. All keys share the
 * path prefix, and the sync source also has a typed enum setter.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public class Time
    {
        private IXReadOnlyProperty<int> unixEpoch;
        private IXProperty<string> zone;
        private IXProperty<string> sync;
        private IXProperty<List<string>> ntpServers;
        private IXReadOnlyProperty<List<string>> ntpServersDhcp;
        private IXReadOnlyProperty<int> totalUptime;


        public IIXReadOnlyProperty<int> UnixEpoch { get => unixEpoch; }
        public IIXProperty<string> Zone { get => zone; }
        public IIXProperty<string> Sync { get => sync; }
        public IIXProperty<List<string>> NtpServers { get => ntpServers; }
        public IIXReadOnlyProperty<List<string>> NtpServersDhcp { get => ntpServersDhcp; }
        public IIXReadOnlyProperty<int> TotalUptime { get => totalUptime; }

        public Time(IXController controller, string path)
        {
            // The configured list is sent under "servers", while the DHCP-supplied list beside it
            // can only be read.
            ntpServers = new(controller)
            {
                DBKey = $"{path}ntpServers",
                MethodName = "setNtpServers",
                JsonPropertyName = "servers"
            };
            ntpServersDhcp = new(controller)
            {
                DBKey = $"{path}ntpServersDhcp",
            };
            sync = new(controller)
            {
                DBKey = $"{path}sync",
                MethodName = "setTimeSyncSource",
                JsonPropertyName = "source",
            };
            totalUptime = new(controller)
            {
                DBKey = $"{path}totalUptime",
                Formatter = v =>
                {
                    var t = TimeSpan.FromSeconds(v);
                    return $"{t.Days}d {t.Hours:D2}h {t.Minutes:D2}m {t.Seconds:D2}s";
                }
            };
            unixEpoch = new(controller)
            {
                DBKey = $"{path}unixEpoch",
            };
            zone = new(controller)
            {
                DBKey = $"{path}zone",
                MethodName = "setTimeZone",
            };
        }

        /// <summary>
        /// Writes the enum description through the sync property, so it goes out as
        /// setTimeSyncSource with a "source" argument.
        /// </summary>
        public async Task SetTimeSyncSource(TimeSync source)
        {
            await sync.SetValue(source.GetDescription());
        }
    }
}
