/*
 * Holds one wall panel's configuration name, writable for its panel index, and its read-only
 * online flag, both keyed under the given path.
 */
using Galladex.Transport;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;
public class WallPanel
{
    private VZXIndexedProperty<string> name;
    public VZXIndexedProperty<string> Name => name;

    private VZXReadOnlyProperty<bool> online;
    public IVZXReadOnlyProperty<bool> Online => online;

    public WallPanel(
        VZXController controller,
        string path,
        int index)
    {
        this.name = new VZXIndexedProperty<string>(controller, index)
        {
            DBKey = path + "configurationName",
            MethodName = "setWallpanelConfigurationName",
            JsonIndexName = "wallpanel",
            JsonPropertyName = "name",
            CoerceValue = v => v.Length > 20 ? v[..20] : v
        };
        this.online = new VZXReadOnlyProperty<bool>(controller)
        {
            DBKey = path + "online"
        };
    }
}
