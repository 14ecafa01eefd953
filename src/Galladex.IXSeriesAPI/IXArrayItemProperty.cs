
/*
 * Writes one element of an array-valued device setting by sending a command through the
 * controller, while reading and change notification come from IXReadOnlyArrayItemProperty.
 * SetValue rejects null, applies CoerceValue, and skips with a warning if MethodName is empty.
 * Otherwise it sends a two-entry parameter map that names the element and the new value.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read and written to.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXArrayItemProperty<T> : IXReadOnlyArrayItemProperty<T>, IIXArrayProperty<T>
    {
        /// <summary>
        /// Stays empty when the two-argument constructor is used, and in that case SetValue sends
        /// the numeric index instead.
        /// </summary>
        protected string indexName = "";
        public string JsonIndexName { get; set; } = "";

        public IXArrayItemProperty(IXController controller, int idx)
            : base(controller, idx)
        {
            
        }

        public IXArrayItemProperty(IXController controller, int idx, string idxName)
            : base(controller, idx)
        {
            if (string.IsNullOrEmpty(idxName))
            {
                throw new ArgumentNullException("idxName", "Index name cannot be null or empty.");
            }

            indexName = idxName;
        }


        /// <summary>
        /// Method to call to set the value of the property.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public override async Task SetValue(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value cannot be null.");
            }

            if (CoerceValue != null)
            {
                value = CoerceValue(value);
            }

            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("MethodName is not defined. Cannot set value.");
                return;
            }

            // Example: index 3 with no index name and default JSON names sends {"index": 3,
            // "value": v}. When an index name is set, that string replaces 3 as the index value.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, string.IsNullOrEmpty(indexName) ? index : indexName },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value }
            };

            await controller.SendCommand(MethodName, parameters);
        }

    }
}
