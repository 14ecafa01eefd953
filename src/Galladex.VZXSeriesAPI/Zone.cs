/*
 * Bundles one zone's name with its ducker and mix, all built for the same zone index.
 */
using Galladex.Transport;

using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;
public class Zone
{
     private VZXIndexedProperty<string> name;
     public IVZXProperty<string> Name => name;

     private DspDucker ducker;
     public DspDucker Ducker => ducker;
     
     private ZoneMix mix;
     public ZoneMix Mix => mix;

    public Zone(VZXController controller, string path, int zoneIdx)
    {
        this.name = new VZXIndexedProperty<string>(controller, zoneIdx)
        {
            DBKey = path + "name",
            MethodName = "setZoneName",
            JsonIndexName = "zoneIndex",
            JsonPropertyName = "name",
            CoerceValue = v => v.Length > 15 ? v[..15] : v
        };
        // A null path becomes an empty string for the ducker and mix. The name key needs no such
        // guard, because concatenating null yields just "name".
        this.ducker = new DspDucker(controller, path ?? "", zoneIdx);
        this.mix = new ZoneMix(controller, path ?? "", zoneIdx);
    }
}
