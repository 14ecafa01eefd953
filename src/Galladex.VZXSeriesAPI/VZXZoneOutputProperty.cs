using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property that is identified by a zone, and output index.
    /// </summary>
    public class VZXZoneOutputProperty<T> : VZXIndexedProperty<T>
    {
        /// <summary>
        /// Index value of the property.
        /// </summary>
        protected int outputIndex;

        /// <summary>
        /// The zone index goes to the base. The output index must also be zero or more.
        /// </summary>
        public VZXZoneOutputProperty(VZXController controller, int zoneIdx, int outputIdx)
            : base(controller, zoneIdx)
        {
            if (outputIdx < 0)
                throw new ArgumentOutOfRangeException("Output index cannot be negative.");

            outputIndex = outputIdx;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item and output identifier.
        /// </summary>
        public override async Task SetValue(T value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXZoneInputProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Unlike the zone and value keys, "outputIndex" cannot be renamed. For example, zone
            // 0, output 3 and value true send {"index":0,"outputIndex":3,"value":true}.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, index },
                { "outputIndex", outputIndex },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };

            await controller.SendCommand(MethodName, param);

        }
    }
}
