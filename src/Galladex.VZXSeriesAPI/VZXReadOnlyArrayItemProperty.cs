/*
 * Exposes one element of a list that the controller's device data holds under DBKey, addressed by
 * a fixed index. The inherited ValueChanged and ValueChangedWithIndex both go through the
 * overridden Register/UnregisterValueChanged, so each of them subscribes to this one array slot.
 * The store registration is made when an event gets its first handler and dropped when its last
 * handler is removed.
 */
using Galladex.Utilities;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a read-only item in a database array that abstracts the connection to <see cref="VZXController"/>.
    /// </summary>
    /// <typeparam name="T">Type of the value stored in <see cref="VZXReadOnlyArrayItemProperty{T}"/>.</typeparam>
    public class VZXReadOnlyArrayItemProperty<T> : VZXProperty<T>, IVZXReadOnlyArrayProperty<T>
    {
        /// <summary>Database array item index.</summary>
        protected int index;

        /// <summary>
        /// Initializes a new instance of the <see cref="VZXReadOnlyArrayItemProperty{T}"/> class.
        /// </summary>
        public VZXReadOnlyArrayItemProperty(VZXController controller, int index) : base(controller)
        {
            // Only this constructor rejects negative indices; the Enum overload below does not
            // check.
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index), "Index cannot be negative.");

            this.index = index;
        }

        /// <inheritdoc />
        public VZXReadOnlyArrayItemProperty(VZXController controller, Enum index) : base(controller)
        {
            // Uses the enum member's numeric value, so a member whose underlying value is 3
            // addresses slot 3.
            this.index = Convert.ToInt32(index);
        }

        /// <summary>Gets the value of the item.</summary>
        /// <returns>Value of type T</returns>
        /// <inheritdoc />
        public override T? GetValue()
        {
            // Without a DBKey, or when the key is absent, the type's default is returned (null for
            // float?, false for bool). Otherwise the stored object must be a List<T> at least
            // index+1 long, or the cast or the indexer throws.
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyArrayItemProperty: DBKey is not defined. Cannot get value.");
                return default(T);
            }

            // return value in controller database
            if (!controller.VZXData.Device.ContainsKey(DBKey)) return default(T);
            else return ((List<T>)controller.VZXData.Device[DBKey]!)[index];
        }

        /// <inheritdoc />
        protected override void RegisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyArrayItemProperty: DBKey is not defined. Cannot register callback.");
                return;
            }

            // The callback is the raise method handed over by AddEventHandler, so a store update
            // for this slot fires the event.
            controller.VZXData.RegisterArrayCallback<T>(this.DBKey, index, callback);
        }

        /// <inheritdoc />
        protected override void UnregisterValueChanged(Action<T> callback)
        {
            if (string.IsNullOrEmpty(this.DBKey))
            {
                LogWarning("VZXReadOnlyArrayItemProperty: DBKey is not defined. Cannot unregister callback.");
                return;
            }

            controller.VZXData.UnregisterArrayCallback<T>(this.DBKey, index, callback);
        }

        /// <summary>
        /// This event refires <see cref="VZXReadOnlyProperty{T}.ValueChanged"/> with an additional index parameter.
        /// </summary>
        public event EventHandler<IndexedEventArgs<T>>? ValueChangedWithIndex
        {
            // Only the first handler triggers registration with the store; later handlers are only
            // combined into the delegate.
            add { AddEventHandler(ref this.valueChangedWithIndex, value, RegisterValueChanged, RaiseValueChangedWithIndexEvent); }
            remove { RemoveEventHandler(ref this.valueChangedWithIndex, value, UnregisterValueChanged, RaiseValueChangedWithIndexEvent); }
        }

        /// <summary>
        /// Raises the <see cref="ValueChangedWithIndex"/> event.
        /// </summary>
        /// <param name="value">The value of the property that has changed.</param>
        protected virtual void RaiseValueChangedWithIndexEvent(T value)
        {
            EventHandler<IndexedEventArgs<T>>? handler;
            // The delegate is copied under the lock and invoked outside it.
            lock (eventLock)
            {
                handler = valueChangedWithIndex;
            }

            // For string items with a Formatter, the payload is replaced by ToString(), which
            // formats a fresh GetValue read rather than the argument.
            if (typeof(T) == typeof(string) && Formatter != null)
            {
                value = (T)(object)(ToString() ?? string.Empty);
            }

            // The index travels with the value, so one handler attached to several items can tell
            // which slot changed.
            handler?.Invoke(this, new IndexedEventArgs<T>(this.index, value));
        }

        private EventHandler<IndexedEventArgs<T>>? valueChangedWithIndex;

        private void AddEventHandler(ref EventHandler<IndexedEventArgs<T>>? eventHandler, EventHandler<IndexedEventArgs<T>> value, Action<Action<T>> registerCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                if (eventHandler == null) registerCallback.Invoke(raiseEvent);
                eventHandler = (EventHandler<IndexedEventArgs<T>>?)Delegate.Combine(eventHandler, value);
            }
        }

        private void RemoveEventHandler(ref EventHandler<IndexedEventArgs<T>>? eventHandler, EventHandler<IndexedEventArgs<T>> value, Action<Action<T>> unregisterCallback, Action<T> raiseEvent)
        {
            lock (eventLock)
            {
                eventHandler = (EventHandler<IndexedEventArgs<T>>?)Delegate.Remove(eventHandler, value);
                // Delegate.Remove yields null once the last handler is gone, and that is when the
                // store callback is dropped.
                if (eventHandler == null || eventHandler.GetInvocationList().Length == 0)
                    unregisterCallback.Invoke(raiseEvent);
            }
        }
    }
}
