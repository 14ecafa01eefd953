/*
 * Controls the signal generator's sine frequency, mode and type. Each is a writable property under
 * the path prefix, and typed helpers write mode and type as their enum descriptions.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public class SignalGenerator
    {
        private IXProperty<float> sineFrequency;
        private IXProperty<string> mode;
        private IXProperty<string> type;


        public IIXProperty<float> SineFrequency { get => sineFrequency; }
        public IIXProperty<string> Mode { get => mode; }
        public IIXProperty<string> Type { get => type; }

        public SignalGenerator(IXController controller, string path)
        {
            // Frequency is clamped to 20..20000 Hz, so 10 becomes 20 and 25000 becomes 20000.
            sineFrequency = new(controller)
            {
                DBKey = $"{path}sineFreqInHz",
                MethodName = "setGeneratorSineFrequencyInHz",
                JsonPropertyName = "frequency",
                CoerceValue = v => Math.Max(20f, Math.Min(20e3f, v))
            };
            mode = new(controller)
            {
                DBKey = $"{path}mode",
                MethodName = "setGeneratorMode",
                JsonPropertyName = "mode",
            };
            type = new(controller)
            {
                DBKey = $"{path}type",
                MethodName = "setGeneratorType",
                JsonPropertyName = "type",
            };
        }

        /// <summary>
        /// Mode and type go through the same string properties as direct writes, so they send
        /// setGeneratorMode and setGeneratorType.
        /// </summary>
        public async Task SetMode(SignalGeneratorMode mode)
        {
            await this.mode.SetValue(mode.GetDescription());
        }

        public async Task SetType(SignalGeneratorType type)
        {
            await this.type.SetValue(type.GetDescription());
        }
    }
}
