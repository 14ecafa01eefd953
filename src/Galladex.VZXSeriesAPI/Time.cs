/*
 * Exposes the device clock under "path + time/". Epoch time, uptime, NTP sync state and
 * DHCP-supplied servers are read-only values. Zone, sync source, NTP servers and 24-hour display
 * are settable values, each given a method name for writing. Two helpers sit on top: one stores a
 * TimeSync value as the string GetDescription yields for it, and the other sends an NTP server
 * list as a command straight through the controller kept in a field. TimeZone lists 27 explicitly
 * numbered zones, each with a Description attribute.
 */
using Galladex.Discovery;

using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;
public class Time
{
    private VZXReadOnlyProperty<int> unixEpoch;
    public IVZXReadOnlyProperty<int> UnixEpoch => unixEpoch;

    private VZXProperty<string> zone;
    public IVZXProperty<string> Zone => zone;

    private VZXProperty<string> sync;
    public IVZXProperty<string> Sync => sync;
    
    private VZXProperty<List<string>> ntpServers;
    public IVZXProperty<List<string>> NtpServers => ntpServers;
    
    private VZXReadOnlyProperty<List<string>> ntpServersDhcp;
    public IVZXReadOnlyProperty<List<string>> NtpServersDhcp => ntpServersDhcp;
    
    private VZXReadOnlyProperty<bool> ntpSynchronized;
    public IVZXReadOnlyProperty<bool> NtpSynchronized => ntpSynchronized;
    
    private VZXReadOnlyProperty<int> totalUptime;
    public IVZXReadOnlyProperty<int> TotalUptime => totalUptime;

    private VZXProperty<bool> militaryTime;
    public IVZXProperty<bool> MilitaryTime => militaryTime;

    /// <summary>
    /// Used only by SetNtpServers, to send a command without going through a property.
    /// </summary>
    private VZXController controller;

    public Time(VZXController controller, string path)
    {
        this.controller = controller;
        // Read-only, so the clock itself cannot be set through this class.
        this.unixEpoch = new VZXReadOnlyProperty<int>(controller)
        {
            DBKey = path + "time/unixEpoch",
            Formatter = v =>
            {
                var dateTime = DateTimeOffset.FromUnixTimeSeconds(v).DateTime;
                return dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        };
        this.zone = new VZXProperty<string>(controller)
        {
            DBKey = path + "time/zone",
            MethodName = "setTimeZone"
        };
        this.sync = new VZXProperty<string>(controller)
        {
            DBKey = path + "time/syncSource",
            MethodName = "setTimeSyncSource",
            JsonPropertyName = "source",
        };
        // Shares its method and JSON names with SetNtpServers, which builds the same request by
        // hand from a string array.
        this.ntpServers = new VZXProperty<List<string>>(controller)
        {
            DBKey = path + "time/ntpServers",
            MethodName = "setNtpServers",
            JsonPropertyName = "servers",
        };
        this.ntpServersDhcp = new VZXReadOnlyProperty<List<string>>(controller)
        {
            DBKey = path + "time/ntpServersDhcp"
        };
        this.ntpSynchronized = new VZXReadOnlyProperty<bool>(controller)
        {
            DBKey = path + "time/ntpSynchronized"
        };
        this.totalUptime = new VZXReadOnlyProperty<int>(controller)
        {
            DBKey = path + "time/totalUptime",
            Formatter = v =>
            {
                var span = TimeSpan.FromSeconds(v);
                return $"{span.Days}d {span.Hours:D2}h {span.Minutes:D2}m {span.Seconds:D2}s";
            }
        };
        this.militaryTime = new VZXProperty<bool>(controller)
        {
            DBKey = path + "time/militaryTime",
            MethodName = "setMilitaryTime",
            JsonPropertyName = "militaryTime"
        };
    }

    /// <summary>
    /// Writes through the sync property, so the value stored and sent is whatever string
    /// GetDescription yields for the chosen member.
    /// </summary>
    public async Task SetTimeSyncSource(TimeSync source)
    {
        await this.sync.SetValue(source.GetDescription());
    }

    /// <summary>
    /// Sends setNtpServers directly with a "servers" array, using the same method and field names
    /// as the NtpServers property but without going through it. A null array throws before anything
    /// is sent; an empty array is passed on as is.
    /// </summary>
    public async Task SetNtpServers(string[] servers)
    {
        if (servers == null) throw new ArgumentNullException(nameof(servers));

        var param = new Dictionary<string, object>()
        {
            { "servers", servers }
        };
        await controller.SendCommand("setNtpServers", param);
    }
}

/// <summary>
/// Each member's number is set explicitly, so reordering the list does not change the values. The
/// Description attribute holds the text for each zone.
/// </summary>
public enum TimeZone
{
    [System.ComponentModel.Description("Greenwich Mean Time : Casablanca")]
    CasablancaMonrovia = 0,
    [System.ComponentModel.Description("Central European Time : Paris, Rome")]
    AmsterdamParisWarsaw = 1,
    [System.ComponentModel.Description("Eastern European Time : Athens")]
    AthensBucharestIstanbul = 2,
    [System.ComponentModel.Description("Arabian Standard Time : Baghdad")]
    BaghdadMoscowKuwait = 3,
    [System.ComponentModel.Description("Iran Time : Tehran")]
    Tehran = 4,
    [System.ComponentModel.Description("Samara Time : Abu Dhabi, Muscat")]
    AbuDhabiMuscat = 5,
    [System.ComponentModel.Description("Central Asia Time : Islamabad, Karachi")]
    IslamabadKarachi = 6,
    [System.ComponentModel.Description("Indian Standard Time : New Delhi")]
    IndiaNepal = 7,
    [System.ComponentModel.Description("Central Indochina Time : Bangkok")]
    BankokHanoiJakarta = 8,
    [System.ComponentModel.Description("Western Standard Time : Beijing")]
    BeijingPerthSingapore = 9,
    [System.ComponentModel.Description("Japan Standard Time : Seoul, Tokyo")]
    OsakaSapporoTokyo = 10,
    [System.ComponentModel.Description("Australian Central Daylight Time : Brisbane")]
    BrisbaneGuam = 11,
    [System.ComponentModel.Description("Australian Eastern Standard Time : Adelaide")]
    AdelaideSydney = 12,
    [System.ComponentModel.Description("North New Zealand Time : Fiji, Magadan")]
    GuadalcanalMagadanNoumea = 13,
    [System.ComponentModel.Description("New Zealand Standard Time : Auckland, Wellington")]
    AucklandWellington = 14,
    [System.ComponentModel.Description("Azores Standard Time : Azores, Cape Verde Island")]
    AzoresCapeVerdes = 15,
    [System.ComponentModel.Description("Central Greenland Time : West Greenland")]
    WestGreenland = 16,
    [System.ComponentModel.Description("Argentina Time : Buenos Aires")]
    BuenosAires = 17,
    [System.ComponentModel.Description("Atlantic Standard Time : Altantic Canada")]
    Atlantic = 18,
    [System.ComponentModel.Description("Eastern Standard Time : New York, Miami")]
    ColumbusIndianapolisMaimiNewYork = 19,
    [System.ComponentModel.Description("Central Standard Time : Chicago, Houston")]
    ChicagoHoustonDallas = 20,
    [System.ComponentModel.Description("Mountain Standard Time : Denver, Utah")]
    Denver = 21,
    [System.ComponentModel.Description("Mountain Standard Time : Arizona, Mexico")]
    ArizonaMexico = 22,
    [System.ComponentModel.Description("Pacific Standard Time : Los Angeles, Las Vegas")]
    LasVegasSanFrancisco = 23,
    [System.ComponentModel.Description("Alaska Standard Time : Alaska")]
    Alaska = 24,
    [System.ComponentModel.Description("Hawaii Standard Time : Hawaii, Honolulu")]
    Hawaii = 25,
    [System.ComponentModel.Description("Samoan Standard Time : American Samoa")]
    AmericanSoma = 26
}
