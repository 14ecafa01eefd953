using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property.
    /// </summary>
    public class VZXProperty<T> : VZXReadOnlyProperty<T>, IVZXProperty<T>
    {
        /// <summary>
        /// Function to "coerce" a value to be in a desirable range.
        /// </summary>
        public Func<T, T>? CoerceValue { get; set; }

        /// <summary>
        /// Method name used when calling <see cref="VZXController.SendCommand"/> to set the value of this property.
        /// </summary>
        internal string MethodName { get; set; } = "";

        /// <summary>
        /// Property name used when sending commands to the controller.
        /// </summary>
        internal string JsonPropertyName { get; set; } = "";

        public VZXProperty(VZXController controller)
            : base(controller){ }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="MethodName"/> if defined.
        /// </summary>
        /// <param name="value">New value of the property.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public virtual async Task SetValue(T value)
        {
            // Null is rejected before coercion, so CoerceValue never receives null. Its result is
            // not checked again.
            if (value == null)
                throw new ArgumentNullException(nameof(value), "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // Without a method name the set is dropped with only a warning, and the returned task
            // still completes normally.
            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("VZXProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // The value goes under JsonPropertyName, or under "value" when that name is empty.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };
            await controller.SendCommand(MethodName, param);
        }
    }
}
