using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{

    /// <summary>
    /// Represents a VZX property that is identified by an indexed parameter, including an Input type.
    /// </summary>
    public class VZXInputProperty<T> : VZXProperty<T>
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
        internal string JsonIndexName { get; set; } = "";

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="inputIdx">Index of the input to access.</param>
        /// <param name="type">Type of input blocks.</param>
        public VZXInputProperty(VZXController controller, int inputIdx, InputType type)
            : base(controller)
        {
            // A negative input index throws. The input type is stored as given, without any check.
            if (inputIdx < 0)
                throw new ArgumentOutOfRangeException("Input index cannot be negative.");

            this.inputIndex = inputIdx;
            this.inputType = type;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item identifer.
        /// </summary>
        public override async Task SetValue(T value)
        {
            // Null throws before coercion, so CoerceValue never receives null.
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // With no MethodName, the call logs a warning and returns without sending or throwing.
            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXInputProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // The index key defaults to "input", not "index" as in VZXIndexedProperty, and
            // JsonIndexName can rename it. "inputType" is always sent under that fixed name, as
            // the string GetDescription returns. For example, input 0 with true sends
            // {"input":0,"inputType":...,"value":true}.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonIndexName) ? "input" : JsonIndexName, inputIndex },
                { "inputType", inputType.GetDescription() },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };

            await controller.SendCommand(MethodName, param);
        }
    }
}
