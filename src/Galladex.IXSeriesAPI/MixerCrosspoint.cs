/*
 * Models one input-mixer crosspoint as a level and a mute. Both share the same array, input and
 * output indices and the same database path prefix. Callers get read access through the
 * IIXMatrixProperty interfaces, while the concrete writable objects stay private.
 */
using System;

namespace Galladex.IXSeriesAPI
{
    public class MixerCrosspoint 
    {
        private IXMatrixItemProperty<float> level;
        private IXMatrixItemProperty<bool> mute;

        public IIXMatrixProperty<float> Level { get => level; }
        public IIXMatrixProperty<bool> Mute { get => mute; }

        public MixerCrosspoint(IXController controller, string path, int arrayIdx, int inputIdx, int outputIdx)
        {
            // Level requests are clamped to -80..6, so 9 becomes 6 and -100 becomes -80. The
            // formatter keeps one decimal, e.g. "-12.5 dB".
            level = new IXMatrixItemProperty<float>(controller, arrayIdx, inputIdx, outputIdx)
            {
                DBKey = $"{path}crosspointLevel", /* device/mixer/dmix/inputMixer/crosspoints/0/0/crosspointLevel */
                MethodName = "setInputMixerCrosspointLevel", // inputMixerIndex, crosspointArrayIndex, inputIndex, outputIndex, level
                JsonPropertyName = "level",
                CoerceValue = v => Math.Max(-80, Math.Min(6, v)),
                Formatter = v => $"{v:F1} dB",
            };
            mute = new IXMatrixItemProperty<bool>(controller, arrayIdx, inputIdx, outputIdx)
            {
                DBKey = $"{path}crosspointMute", /*   device/mixer/dmix/inputMixer/crosspoints/0/0/crosspointMute  */
                MethodName = "setInputMixerCrosspointMute", // inputMixerIndex, crosspointArrayIndex, inputIndex, outputIndex, mute
                JsonPropertyName = "mute",
            };
        }
    }
}
