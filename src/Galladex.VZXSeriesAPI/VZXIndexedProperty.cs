using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a VZX property that is identified by an indexed parameter.
    /// </summary>
    public class VZXIndexedProperty<T> : VZXProperty<T>
    {
        /// <summary>
        /// Index value.
        /// </summary>
        protected int index;

        /// <summary>
        /// JSON name of the indexed parameter when setting a value.
        /// </summary>
        internal string JsonIndexName { get; set; } = "";

        /// <summary>
        /// The index must be zero or more. It is fixed for the life of the property and goes out
        /// with every set.
        /// </summary>
        public VZXIndexedProperty(VZXController controller, int idx)
            : base(controller)
        {
            if (idx < 0)
                throw new ArgumentOutOfRangeException("Index cannot be negative.");

            index = idx;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item identifer.
        /// </summary>
        public override async Task SetValue(T value)
        {
            // Null throws before coercion, so CoerceValue may assume a non-null value.
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // A missing MethodName is not an error. The value is dropped with a warning and the
            // task completes.
            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("VZXIndexedProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Empty JSON names fall back to "index" and "value". WallPanel renames the index key,
            // so it sends {"wallpanel":3,"name":...}.
            var param = new Dictionary<string, object>() {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, index },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value! }
            };
            await controller.SendCommand(MethodName, param);
        }
    }
}
