
/*
 * Reads a single value from the controller's device data under DBKey and turns device-data
 * callbacks into a ValueChanged event. The event registers one callback with the device data for
 * its first subscriber and unregisters after the last one leaves. Subclasses change the source by
 * overriding GetValue and the register and unregister methods. An optional Formatter shapes
 * ToString and, for string values, the value the event carries.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a read-only property in the IX Series API.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXReadOnlyProperty<T> : IXPropertyBase, IIXReadOnlyProperty<T>
    {
        /// <summary>
        /// ToString always applies it, but the event applies it only when T is string, because the
        /// formatted text must fit in T.
        /// </summary>
        public Func<T, string>? Formatter { get; set; }

        public IXReadOnlyProperty(IXController controller) : base(controller)
        {
        }

        #region Value Changed IXProperty Events
        /// <summary>
        /// Returns the value of the property.
        /// </summary>
        /// <returns></returns>
        public virtual T GetValue()
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyProperty: DBKey is not defined. Cannot get value.");
                return default(T);
            }
            // A key that is not yet present returns the default without a warning, so a value that
            // has not arrived yet reads as the default.
            if (!controller.IXData.Device.ContainsKey(DBKey))
            {
                return default(T);
            }
            // This is a direct cast, so a stored object of another type, such as a boxed long read
            // as int, throws InvalidCastException.
            return (T)controller.IXData.Device[DBKey];
        }

        // Event registration
        protected virtual void RegisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyProperty: DBKey is not defined. Cannot register callback.");
                return;
            }
            controller.IXData.RegisterCallback<T>(DBKey, callback);
        }

        // Event unregistration
        protected virtual void UnregisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(DBKey))
            {
                LogWarning("IXReadOnlyProperty: DBKey is not defined. Cannot unregister callback.");
                return;
            }
            controller.IXData.UnregisterCallback<T>(DBKey, callback);
        }

        private EventHandler<Utilities.EventArgs<T>>? valueChanged;
        // Event declaration
        public event EventHandler<Utilities.EventArgs<T>>? ValueChanged
        {
            add
            {
                AddEventHandler(ref valueChanged, value, RegisterValueChanged, RaiseValueChangedEvent);
            }
            remove
            {
                RemoveEventHandler(ref valueChanged, value, UnregisterValueChanged, RaiseValueChangedEvent);
            }
        }

        // Event raising
        protected virtual void RaiseValueChangedEvent(T value)
        {
            EventHandler<Utilities.EventArgs<T>>? handler = null;
            lock (eventLock)
            {
                // Only the delegate read is locked. Handlers run outside the lock, so other
                // threads can add or remove handlers while they run.
                handler = valueChanged;
            }
            // Check if T is string and Formatter is not null
            if (typeof(T) == typeof(string) && Formatter != null)
            {
                value = (T)(object)(ToString() ?? string.Empty);
            }
            handler?.Invoke(this, new Utilities.EventArgs<T>(value));
        }

        private void AddEventHandler(ref EventHandler<Utilities.EventArgs<T>>? eventHandler, EventHandler<Utilities.EventArgs<T>>? value, Action<Action<T>> registerCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                // The test and the add share the lock, so concurrent first subscriptions register
                // only one callback.
                if (eventHandler == null)
                {
                    registerCallback(raiseEvent);
                }
                eventHandler += value;
            }
        }

        private void RemoveEventHandler(ref EventHandler<Utilities.EventArgs<T>>? eventHandler, EventHandler<Utilities.EventArgs<T>>? value, Action<Action<T>> unregisterCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                eventHandler -= value;
                // When the field is already null, even removing a handler that was never added
                // calls the unregister method.
                if (eventHandler == null || eventHandler.GetInvocationList().Length == 0)
                {
                    unregisterCallback(raiseEvent);
                }
            }
        }
        #endregion

        public override string ToString()
        {
            if (Formatter != null)
            {
                // Example: with Formatter v => v.ToString("F1") and a stored 3.14159, ToString
                // returns "3.1".
                return Formatter(GetValue());
            }
            // A null value, including the default returned for a missing key when T is a reference
            // type, gives an empty string.
            return GetValue()?.ToString() ?? string.Empty;
        }
    }
}
