using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property that is controlled by an AutoMix instance,
    /// including additional input channel information.
    /// </summary>
    public class VZXAutoMixProperty<T> : VZXProperty<T>
    {
        private AutoMixerInputChannel input;

        public VZXAutoMixProperty(VZXController controller, int inputIdx)
            : base(controller)
        {
            // Only integers matching a defined AutoMixerInputChannel member are accepted, so a bad
            // index fails at construction instead of when a command is sent.
            if (!Enum.IsDefined(typeof(AutoMixerInputChannel), inputIdx))
                throw new ArgumentOutOfRangeException(nameof(inputIdx), $"Invalid automix input channel: {inputIdx}");

            this.input = (AutoMixerInputChannel)inputIdx;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/>, if defined,
        /// also sends the input fader identifier.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public override async Task SetValue(T value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXAutoMixProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // The command carries the channel's description under "input", next to the value under
            // JsonPropertyName, or under "value" when that name is empty.
            var param = new Dictionary<string, object>() {
                { "input", input.GetDescription() },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };

            await controller.SendCommand(MethodName, param);
        }
    }
}
