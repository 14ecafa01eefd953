/*
 * Models one input-mixer output as level, mute, name, meter and, for even outputs only, a link
 * flag. All values are keyed by the output index under a shared database path prefix.
 */
using System;

namespace Galladex.IXSeriesAPI
{
    public class MixerOutput
    {
        private int outputIndex;
        private IXArrayItemProperty<float> level;
        private IXArrayItemProperty<bool> mute;
        private IXArrayItemProperty<bool>? linked;
        private IXArrayItemProperty<string>? name;
        private IXReadOnlyArrayItemProperty<float> vu;

        public IIXArrayProperty<float> Level { get => level; }
        public IIXArrayProperty<bool> Mute { get => mute; }
        public IIXArrayProperty<bool>? Linked
        {
            get
            {
                // Odd outputs never get a linked property in the constructor, so they return null
                // here. Output 2 returns its property and output 3 returns null.
                if (outputIndex % 2 != 0)
                    return null;
                return linked;
            }
        }
        public IIXArrayProperty<string>? Name { get => name; }
        public IIXReadOnlyArrayProperty<float> Vu { get => vu; }

        public MixerOutput(IXController controller, string path, int outputIdx)
        {
            outputIndex = outputIdx;
            // Output level allows more headroom than a crosspoint, clamping to -80..10. A request
            // for 12 is sent as 10.
            level = new IXArrayItemProperty<float>(controller, outputIdx)
            {
                DBKey = $"{path}outputLevel", /* device/mixer/dmix/inputMixer/0/outputLevel */
                MethodName = "setInputMixerOutputLevel",
                JsonIndexName = "outputIndex",
                JsonPropertyName = "level",
                CoerceValue = v => Math.Max(-80, Math.Min(10, v)),
                Formatter = v => $"{v:F1} dB",
            };
            mute = new IXArrayItemProperty<bool>(controller, outputIdx)
            {
                DBKey = $"{path}outputMute", /* device/mixer/dmix/inputMixer/0/outputMute */
                MethodName = "setInputMixerOutputMute",
                JsonIndexName = "outputIndex",
                JsonPropertyName = "mute",
            };
            // The same parity test as the Linked getter decides creation. Both places must change
            // together, or the getter could return a null field for an even output.
            if (outputIdx % 2 == 0)
            { // only in stereo, even outputs are linked
                linked = new IXArrayItemProperty<bool>(controller, outputIdx)
                {
                    DBKey = $"{path}outputLinked", /* device/mixer/dmix/inputMixer/0/outputLinked */
                    MethodName = "setInputMixerOutputLinked",
                    JsonIndexName = "outputIndex",
                    JsonPropertyName = "linked",
                };
            }
            name = new IXArrayItemProperty<string>(controller, outputIdx)
            {
                DBKey = $"{path}outputName", /* device/mixer/dmix/inputMixer/0/outputName */
                MethodName = "setInputMixerOutputName",
                JsonIndexName = "outputIndex",
                JsonPropertyName = "name",
            };
            // The meter reads the shared device/supermeter/vus array at the output index plus 24,
            // so output 0 reads element 24 and output 5 reads element 29. It is read-only and has
            // no command.
            vu = new IXReadOnlyArrayItemProperty<float>(controller, outputIdx + 24)
            {
                DBKey = "device/supermeter/vus",
            };
        }
    }
}
