
/*
 * Addresses one cell of an input-by-output matrix stored as an element of an array under DBKey.
 * The array index goes to the base for reading and callback registration. The input and output
 * numbers are carried in events and, in the writable subclass, in commands. ValueChangedWithIndex
 * here hides the base event with one that reports input and output instead of the array index.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read to a matrix item.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXReadOnlyMatrixItemProperty<T> : IXReadOnlyArrayItemProperty<T>, IIXReadOnlyMatrixProperty<T>
    {
        /// <summary>
        /// Not used to locate the value; GetValue reads only the base array index.
        /// </summary>
        protected readonly int inputIndex;
        protected readonly int outputIndex;
        public IXReadOnlyMatrixItemProperty(IXController controller, int arrayIdx, int inputIdx, int outputIdx) : base(controller, arrayIdx)
        {
            if (inputIdx < 0)
            {
                throw new ArgumentOutOfRangeException("inputIdx", "Input index cannot be negative.");
            }
            if (outputIdx < 0)
            {
                throw new ArgumentOutOfRangeException("outputIdx", "Output index cannot be negative.");
            }
            inputIndex = inputIdx;
            outputIndex = outputIdx;
        }

        #region Value Changed Events
        private EventHandler<Utilities.MatrixEventArgs<T>>? valueChangedWithIndex;
        /// <summary>
        /// Subscribers that reach the base event through a base-typed reference still get
        /// IndexedEventArgs. Each event keeps its own handler field and registers its own callback
        /// with the device data.
        /// </summary>
        public new event EventHandler<Utilities.MatrixEventArgs<T>>? ValueChangedWithIndex
        {
            add
            {
                // Inside this class the name resolves to the private raise method below, so the
                // device data calls back into the matrix event.
                AddEventHandler(ref valueChangedWithIndex, value, RegisterValueChanged, RaiseValueChangedWithIndexEvent);
            }
            remove
            {
                RemoveEventHandler(ref valueChangedWithIndex, value, UnregisterValueChanged, RaiseValueChangedWithIndexEvent);
            }
        }


        // Event raising
        private new void RaiseValueChangedWithIndexEvent(T value)
        {
            EventHandler<Utilities.MatrixEventArgs<T>>? handler = null;
            lock (eventLock)
            {
                handler = valueChangedWithIndex;
            }
            // Check if T is string and Formatter is not null
            if (typeof(T) == typeof(string) && Formatter != null)
            {
                value = (T)(object)(ToString() ?? string.Empty);
            }
            // Example: input 2, output 5 and value true give MatrixEventArgs(2, 5, true); the
            // array index is not included.
            handler?.Invoke(this, new Utilities.MatrixEventArgs<T>(inputIndex, outputIndex, value));
        }

        private void AddEventHandler(ref EventHandler<Utilities.MatrixEventArgs<T>>? eventHandler, EventHandler<Utilities.MatrixEventArgs<T>>? value, Action<Action<T>> registerCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                if (eventHandler == null)
                {
                    registerCallback(raiseEvent);
                }
                eventHandler += value;
            }
        }

        private void RemoveEventHandler(ref EventHandler<Utilities.MatrixEventArgs<T>>? eventHandler, EventHandler<Utilities.MatrixEventArgs<T>>? value, Action<Action<T>> unregisterCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                eventHandler -= value;
                if (eventHandler == null || eventHandler.GetInvocationList().Length == 0)
                {
                    unregisterCallback(raiseEvent);
                }
            }
        }
        #endregion
    }
}
