using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property that is identified by an indexed parameter, including a filter index.
    /// </summary>
    public class VZXFilterProperty<T> : VZXIndexedProperty<T>
    {
        /// <summary>
        /// Index value of the filter.
        /// </summary>
        protected int filterIndex;

        /// <summary>
        /// JSON name of the filter Index parameter when setting a value.
        /// </summary>
        internal string JsonFilterIndexName { get; set; } = "";

        /// <summary>
        /// Both indices must be zero or more. The base constructor checks the item index first, so
        /// a negative item index throws before the filter index is looked at.
        /// </summary>
        public VZXFilterProperty(VZXController controller, int itemIdx, int filterIdx)
            : base(controller, itemIdx)
        {
            if (filterIdx < 0)
                throw new ArgumentOutOfRangeException("Filter index cannot be negative.");

            filterIndex = filterIdx;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item and filter index identifiers.
        /// </summary>
        public override async Task SetValue(T value)
        {
            // Null is rejected before CoerceValue runs, so a coercer never receives null.
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // With no MethodName, nothing is sent and nothing throws. The value is dropped with
            // only a warning.
            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXFilterProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Empty JSON names fall back to "index", "filter" and "value". For example, item 2,
            // filter 1 and value 5 send {"index":2,"filter":1,"value":5}.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, index },
                { string.IsNullOrEmpty(JsonFilterIndexName) ? "filter" : JsonFilterIndexName, filterIndex },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };
            await controller.SendCommand(MethodName, param);
        }
    }
}
