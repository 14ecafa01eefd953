using System;

namespace Galladex.Utilities
{
    /// <summary>
    /// Event arguments carrying a single value
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Stored as passed, with no copy; a mutable T can still change after the event is raised.
        /// </summary>
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// Event arguments carrying a value and the index of the array item it belongs to
    /// </summary>
    public class IndexedEventArgs<T> : EventArgs<T>
    {
        public IndexedEventArgs(int index, T value) : base(value)
        {
            Index = index;
        }

        /// <summary>
        /// 0-based position of the item in its array, as the raiser passed it; not range-checked
        /// here.
        /// </summary>
        public int Index { get; }
    }

    /// <summary>
    /// Event arguments carrying a value and the input/output of the matrix crosspoint it belongs to
    /// </summary>
    public class MatrixEventArgs<T> : EventArgs<T>
    {
        public MatrixEventArgs(int input, int output, T value) : base(value)
        {
            Input = input;
            Output = output;
        }

        public int Input { get; }
        public int Output { get; }
    }
}
