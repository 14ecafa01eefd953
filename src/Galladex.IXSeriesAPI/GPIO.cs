/*
 * Represents one GPIO pin, selected by index, as entries in four arrays under path: a writable
 * mode and output status, and read-only digital and analog input readings. The two writable
 * entries name their index "channelIndex" in JSON. SetMode converts the mode enum imported from
 * the VZX series namespace into the mode string.
 */
using GpioMode = Galladex.VZXSeriesAPI.GpioMode;
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class GPIO
{
    private IXArrayItemProperty<string> mode;
    public IIXArrayProperty<string> Mode => mode;

    private IXArrayItemProperty<bool> gpo;
    public IIXArrayProperty<bool> Gpo => gpo;

    private IXReadOnlyArrayItemProperty<bool> digital;
    public IIXReadOnlyArrayProperty<bool> Digital => digital;

    private IXReadOnlyArrayItemProperty<float> analog;
    public IIXReadOnlyArrayProperty<float> Analog => analog;

    /// <summary>
    /// The same index picks the entry in all four arrays, so one instance stands for one pin across
    /// mode, output and input readings.
    /// </summary>
    public GPIO(IXController controller, string path, int index)
    {
        mode = new IXArrayItemProperty<string>(controller, index)
        {
            DBKey = path + "gpioModes",
            MethodName = "setGPIOMode",
            JsonIndexName = "channelIndex",
            JsonPropertyName = "mode"
        };

        // The output status uses the JSON name "status", and its index is named "channelIndex", as
        // for mode.
        gpo = new IXArrayItemProperty<bool>(controller, index)
        {
            DBKey = path + "gpos",
            MethodName = "setGpo",
            JsonIndexName = "channelIndex",
            JsonPropertyName = "status"
        };

        // The digital and analog readings get only a DBKey, with no method name or JSON names,
        // since their types are read-only.
        digital = new IXReadOnlyArrayItemProperty<bool>(controller, index)
        {
            DBKey = path + "gpisDigital",
        };

        analog = new IXReadOnlyArrayItemProperty<float>(controller, index)
        {
            DBKey = path + "gpisAnalog",
        };
    }

    /// <summary>
    /// this.mode names the field because the parameter shares its name. The enum's GetDescription
    /// string is the value that gets set.
    /// </summary>
    public async Task SetMode(GpioMode mode) => await this.mode.SetValue(mode.GetDescription());
}
