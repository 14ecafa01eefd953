using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a read-only item that abstracts the connection to <see cref="VZXController"/>.
    /// </summary>
    /// <typeparam name="T">Type of the value stored in <see cref="VZXReadOnlyProperty{T}"/>.</typeparam>
    public class VZXReadOnlyProperty<T> : VZXPropertyBase, IVZXReadOnlyProperty<T>
    {
        /// <summary>Function to format the output of <see cref="ToString"/>.</summary>
        public Func<T?, string>? Formatter { get; set; } = null;

        public VZXReadOnlyProperty(VZXController controller)
            : base(controller){ }

        /// <summary>Gets the value of this property.</summary>
        /// <returns>Value of the property.</returns>
        public virtual T? GetValue()
        {
            // An unset DBKey yields default(T) with a warning. A key not yet in the device data
            // yields default(T) silently.
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyProperty: DBKey is not defined. Cannot get value.");
                return default(T);
            }

            // return value in controller database
            if (!controller.VZXData.Device.ContainsKey(DBKey)) return default(T);
            else return (T?)controller.VZXData.Device[DBKey];
        }

        /// <summary>
        /// Registers a callback for value changes using the Database path <see cref="VZXPropertyBase.DBKey"/>.
        /// </summary>
        protected virtual void RegisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyProperty: DBKey is not defined. Cannot register callback.");
                return;
            }

            controller.VZXData.RegisterCallback<T>(this.DBKey, callback);
        }

        /// <summary>
        /// Unregisters a callback for value changes at the Database path <see cref="VZXPropertyBase.DBKey"/>.
        /// </summary>
        protected virtual void UnregisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyProperty: DBKey is not defined. Cannot unregister callback.");
                return;
            }

            controller.VZXData.UnregisterCallback<T>(this.DBKey, callback);
        }

        /// <summary>
        /// This event is fired when the value of this property has changed.
        /// </summary>
        public event EventHandler<Galladex.Utilities.EventArgs<T>>? ValueChanged
        {
            // Handlers live in a private field so the database callback is registered only while
            // at least one handler exists.
            add { AddEventHandler(ref this.valueChanged, value, RegisterValueChanged, RaiseValueChangedEvent); }
            remove { RemoveEventHandler(ref this.valueChanged, value, UnregisterValueChanged, RaiseValueChangedEvent); }
        }

        /// <summary>
        /// Raises the <see cref="VZXReadOnlyProperty{T}.ValueChanged"/> event with the value as the event data.
        /// </summary>
        /// <param name="value">EventArgs to be raised in <see cref="ValueChanged"/></param>
        protected virtual void RaiseValueChangedEvent(T value)
        {

            EventHandler<Galladex.Utilities.EventArgs<T>>? handler;

            // Copy the delegate under the lock and invoke it outside, so handlers run without
            // holding the lock and a concurrent unsubscribe cannot null the field mid-call.
            lock (eventLock)
            {
                handler = this.valueChanged;
            }


            // For strings with a Formatter, the raised value is the formatted text of the current
            // database value, not the value passed in.
            if (typeof(T) == typeof(string) && Formatter != null)
            {
                value = (T)(object)(ToString() ?? string.Empty);
            }

            handler?.Invoke(this, new Galladex.Utilities.EventArgs<T>(value));
        }

        private EventHandler<Galladex.Utilities.EventArgs<T>>? valueChanged;

        /// <summary>
        /// Generic method to add an event handler for a value changed event.
        /// </summary>
        /// <param name="eventHandler">The event handler to be added.</param>
        /// <param name="value">The event delegate.</param>
        /// <param name="registerCallback">Callback registration within a target.</param>
        /// <param name="raiseEvent">Callback for raising the event.</param>
        private void AddEventHandler(ref EventHandler<Galladex.Utilities.EventArgs<T>>? eventHandler, EventHandler<Galladex.Utilities.EventArgs<T>> value, Action<Action<T>> registerCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                // Register with the database only for the first subscriber. Doing the check and
                // the combine under the lock keeps two concurrent first subscribers from both
                // registering.
                if (eventHandler == null) registerCallback.Invoke(raiseEvent);
                eventHandler = (EventHandler<Galladex.Utilities.EventArgs<T>>?)Delegate.Combine(eventHandler, value);
            }
        }

        /// <summary>
        /// Generic method to remove an event handler for a value changed event.
        /// </summary>
        /// <param name="eventHandler">The event handler to be added.</param>
        /// <param name="value">The event delegate.</param>
        /// <param name="unregisterCallback">Callback unregistration within a target.</param>
        /// <param name="raiseEvent">Callback for raising the event.</param>
        private void RemoveEventHandler(ref EventHandler<Galladex.Utilities.EventArgs<T>>? eventHandler, EventHandler<Galladex.Utilities.EventArgs<T>> value, Action<Action<T>> unregisterCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                eventHandler = (EventHandler<Galladex.Utilities.EventArgs<T>>?)Delegate.Remove(eventHandler, value);

                // Unregister once the last handler is removed, so the database stops calling back
                // while nobody listens.
                if (eventHandler == null || eventHandler.GetInvocationList().Length == 0)
                    unregisterCallback.Invoke(raiseEvent);
            }
        }

        #region utilities
        /// <summary>Returns <see cref="Formatter"/> using the value of the property as a parameter if
        /// defined. <br/> Otherwise returns <seealso cref="object.ToString"/> of the value of the property.</summary>
        /// <inheritdoc/>
        public override string ToString()
        {
            // Formatter receives the raw value, which is default(T) when DBKey is unset or missing
            // from the device data.
            if (this.Formatter != null) return this.Formatter(GetValue());
            else return GetValue()?.ToString() ?? string.Empty;
        }
        #endregion
    }
}
