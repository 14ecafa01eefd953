
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read and written to.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXProperty<T> : IXReadOnlyProperty<T>, IIXProperty<T>
    {
        /// <summary>
        /// This runs after the null check and before sending, so it can clamp or round every
        /// outgoing value.
        /// </summary>
        public Func<T, T>? CoerceValue { get; set; }
        internal string MethodName { get; set; } = "";

        internal string JsonPropertyName { get; set; } = "";

        public IXProperty(IXController controller) : base(controller)
        {
        }

        /// <summary>
        /// Method to call to set the value of the property.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public virtual async Task SetValue(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value cannot be null.");
            }
            if (CoerceValue != null)
            {
                value = CoerceValue(value);
            }

            // An empty MethodName makes the property effectively read-only: the write is logged
            // and dropped without an exception.
            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("IXProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // The payload holds a single entry whose key defaults to "value".
            Dictionary<string, Object> parameters = new Dictionary<string, Object> { { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value } };

            await controller.SendCommand(MethodName, parameters);
        }

    }
}
