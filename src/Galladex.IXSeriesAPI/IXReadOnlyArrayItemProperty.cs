
/*
 * Exposes one element of a list held in the controller's device data under DBKey. GetValue casts
 * the stored object to List<T> and indexes into it. The register and unregister overrides switch
 * change callbacks to the per-element form, which also applies to the inherited ValueChanged
 * event. ValueChangedWithIndex registers a callback for its first subscriber, unregisters after
 * the last one leaves, and reports the element index with each value.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a read-only property in the IX Series API.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXReadOnlyArrayItemProperty<T> : IXProperty<T>, IIXReadOnlyArrayProperty<T>
    {
        protected int index;
        public IXReadOnlyArrayItemProperty(IXController controller, int index) : base(controller)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", "Index cannot be negative.");
            }
            this.index = index;
        }

        /// <summary>
        /// Unlike the int constructor, this one does not reject a negative enum value.
        /// </summary>
        public IXReadOnlyArrayItemProperty(IXController controller, Enum index) : base(controller)
        {
            this.index = Convert.ToInt32(index);
        }

        #region Value Changed IXProperty Events
        /// <summary>
        /// Returns the value of the property.
        /// </summary>
        /// <returns></returns>
        public override T GetValue()
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyArrayItemProperty: DBKey is not defined. Cannot get value.");
                return default(T);
            }

            // A missing key returns the default silently, while a missing DBKey also logs a
            // warning.
            if (!controller.IXData.Device.ContainsKey(DBKey))
            {
                return default(T);
            }

            // Throws InvalidCastException if the stored object is not a List<T>, and
            // ArgumentOutOfRangeException if index is past its end.
            var valueArray = (List<T>)controller.IXData.Device[DBKey];
            return valueArray[index];
        }

        // Event registration
        protected override void RegisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyArrayItemProperty: DBKey is not defined. Cannot register callback.");
                return;
            }
            // If DBKey is empty when the first handler is added, nothing is registered. Later
            // subscribers do not retry, because the handler field is no longer null, so DBKey must
            // be set before subscribing.
            controller.IXData.RegisterArrayCallback<T>(DBKey, index, callback);
        }

        // Event unregistration
        protected override void UnregisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyArrayItemProperty: DBKey is not defined. Cannot unregister callback.");
                return;
            }
            controller.IXData.UnregisterArrayCallback<T>(DBKey, index, callback);
        }

        private EventHandler<Utilities.IndexedEventArgs<T>>? valueChangedWithIndex;
        public event EventHandler<Utilities.IndexedEventArgs<T>>? ValueChangedWithIndex
        {
            add
            {
                AddEventHandler(ref valueChangedWithIndex, value, RegisterValueChanged, RaiseValueChangedWithIndexEvent);
            }
            remove
            {
                RemoveEventHandler(ref valueChangedWithIndex, value, UnregisterValueChanged, RaiseValueChangedWithIndexEvent);
            }
        }

        // Event raising
        protected virtual void RaiseValueChangedWithIndexEvent(T value)
        {
            EventHandler<Utilities.IndexedEventArgs<T>>? handler = null;
            lock (eventLock)
            {
                handler = valueChangedWithIndex;
            }
            // Check if T is string and Formatter is not null
            if (typeof(T) == typeof(string) && Formatter != null)
            {
                // ToString calls Formatter on GetValue, so the event carries the formatted current
                // element read back from the device data, not the callback argument.
                value = (T)(object)(ToString() ?? string.Empty);
            }
            handler?.Invoke(this, new Utilities.IndexedEventArgs<T>(index, value));
        }

        private void AddEventHandler(ref EventHandler<Utilities.IndexedEventArgs<T>>? eventHandler, EventHandler<Utilities.IndexedEventArgs<T>>? value, Action<Action<T>> registerCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                // The null test and the add run under the same lock, so two concurrent first
                // subscribers register only one callback.
                if (eventHandler == null)
                {
                    registerCallback(raiseEvent);
                }
                eventHandler += value;
            }
        }

        private void RemoveEventHandler(ref EventHandler<Utilities.IndexedEventArgs<T>>? eventHandler, EventHandler<Utilities.IndexedEventArgs<T>>? value, Action<Action<T>> unregisterCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                eventHandler -= value;
                // Removing the last handler leaves the field null, which triggers unregistration
                // with the same raise method that was registered.
                if (eventHandler == null || eventHandler.GetInvocationList().Length == 0)
                {
                    unregisterCallback(raiseEvent);
                }
            }
        }
        #endregion
    }
}
