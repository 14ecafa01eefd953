
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read and written to a matrix item.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXMatrixItemProperty<T> : IXReadOnlyMatrixItemProperty<T>, IIXMatrixProperty<T>
    {
        /// <summary>
        /// arrayIdx selects the element that is read and watched, while inputIdx/outputIdx are what
        /// a write sends. They must name the same crosspoint; InputMixer sets arrayIdx to
        /// numOutputs * input + output.
        /// </summary>
        public IXMatrixItemProperty(IXController controller, int arrayIdx, int inputIdx, int outputIdx) : base(controller, arrayIdx, inputIdx, outputIdx)
        {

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
                LogWarning("IXMatrixItemProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // The flat array index is not sent; the device receives only the input/output pair.
            Dictionary<string, Object> parameters = new Dictionary<string, Object>
            {
                { "inputIndex", inputIndex },
                { "outputIndex", outputIndex },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value }
            };

            await controller.SendCommand(MethodName, parameters);
        }
    }
}
