using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property that is identified by an indexed input property, including an Input type.
    /// </summary>
    public class VZXZoneInputProperty<T> : VZXIndexedProperty<T>
    {
        /// <summary>
        /// Input type
        /// </summary>
        protected InputType inputType;

        /// <summary>
        /// Index value of the input.
        /// </summary>
        protected int inputIndex;

        /// <summary>
        /// JSON name of the input parameter when setting a value.
        /// </summary>
        internal string JsonInputIndexName { get; set; } = "";

        /// <summary>
        /// The zone index becomes the base index. Zone and input index must both be zero or more,
        /// and the zone index is checked first by the base.
        /// </summary>
        public VZXZoneInputProperty(VZXController controller, int zoneIdx, int inputIdx, InputType type)
            : base(controller, zoneIdx)
        {
            if (inputIdx < 0)
                throw new ArgumentOutOfRangeException("Input index cannot be negative.");

            inputIndex = inputIdx;
            inputType = type;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item and input identifier.
        /// </summary>
        public override async Task SetValue(T value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // Without a MethodName nothing is sent and no exception is raised, only a warning.
            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXZoneInputProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Four keys are sent. The zone goes under JsonIndexName or "index", and the input
            // under JsonInputIndexName or "inputIndex". "inputType" is fixed, and the value goes
            // under its own key. For example, zone 1, input 2 and value -6 send
            // {"index":1,"inputIndex":2,"inputType":...,"value":-6}.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, index },
                { string.IsNullOrEmpty(JsonInputIndexName) ? "inputIndex" : JsonInputIndexName, inputIndex },
                { "inputType", inputType.GetDescription() },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };

            await controller.SendCommand(MethodName, param);
        }
    }
}
