using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Writes one element of an array property on the device, sending the element's index (or index
    /// name) alongside the value.
    /// </summary>
    public class VZXArrayItemProperty<T> : VZXReadOnlyArrayItemProperty<T>, IVZXArrayProperty<T>
    {
        /// <summary>
        /// Method name used when calling <see cref="VZXController.SendCommand"/> to set the value of the item.
        /// If not defined, this property cannot be used to set values.
        /// </summary>
        protected string indexName = "";

        /// <summary>
        /// JSON name of the second parameter of the command sent when setting the value.
        /// </summary>
        public string JsonIndexName { get; set; } = "";

        public VZXArrayItemProperty(VZXController controller, int idx)
            : base(controller, idx) { }

        /// <summary>
        /// Use this overload when the device addresses the element by name. An empty name is
        /// rejected here, because an empty indexName would fall back to the numeric index.
        /// </summary>
        public VZXArrayItemProperty(VZXController controller, int idx, string idxName)
            : base(controller, idx)
        {
            if (string.IsNullOrEmpty(idxName))
                throw new ArgumentNullException(nameof(idxName), "Index name cannot be null or empty.");

            this.indexName = idxName;
        }

        /// <summary>
        /// Sets the value of the property by sending a command through <see cref="VZXController.SendCommand"/> using <see cref="VZXProperty{T}.MethodName"/> if defined,
        /// also sends the item index.
        /// </summary>
        public override async Task SetValue(T value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "Value cannot be null.");

            if (CoerceValue != null)
                value = CoerceValue(value);

            // Coercion and the null check run first, so a missing MethodName is reported only for
            // otherwise valid values. Without it nothing is sent.
            if (string.IsNullOrEmpty(this.MethodName))
            {
                LogWarning("MethodName is not defined. Cannot set value.");
                return;
            }

            var param = new Dictionary<string, object>();

            // A non-empty index name is sent in place of the numeric index. With idx 3, no name
            // and no JSON names set, the params are {"index":3,"value":value}.
            if (!string.IsNullOrEmpty(this.indexName))
            {
                param.Add(string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, indexName);
            }
            else
            {
                param.Add(string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, this.index);
            }

            param.Add(string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value);

            await controller.SendCommand(MethodName, param);
        }
    }
}
