/*
 * Property contracts for IX devices. A read-only property returns its current value and raises
 * ValueChanged, and a writable one adds an asynchronous SetValue. The array and matrix variants
 * add an event that carries the item index or the input/output crosspoint along with the value.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public interface IIXReadOnlyProperty<T>
    {
        T GetValue();
        event EventHandler<EventArgs<T>> ValueChanged;
    }

    public interface IIXProperty<T> : IIXReadOnlyProperty<T>
    {
        Task SetValue(T value);
    }

    public interface IIXReadOnlyArrayProperty<T> : IIXReadOnlyProperty<T>
    {
        event EventHandler<IndexedEventArgs<T>> ValueChangedWithIndex;
    }

    public interface IIXArrayProperty<T> : IIXProperty<T>, IIXReadOnlyArrayProperty<T>
    {
    }

    public interface IIXReadOnlyMatrixProperty<T> : IIXReadOnlyProperty<T>
    {
        event EventHandler<MatrixEventArgs<T>> ValueChangedWithIndex;
    }

    public interface IIXMatrixProperty<T> : IIXProperty<T>, IIXReadOnlyMatrixProperty<T>
    {
    }
}
