using Galladex.Utilities.Logging;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents the base class for all VZX properties.
    /// </summary>
    public abstract class VZXPropertyBase : LoggingRoot
    {
        /// <summary>
        /// Database path to subscribe to.
        /// </summary>
        internal string DBKey { get; set; } = "";

        /// <summary>
        /// VZXController to interface for property operations.
        /// </summary>
        protected VZXController controller;

        /// <summary>
        /// Object used to lock event handling.
        /// </summary> 
        protected object eventLock = new object();

        public VZXPropertyBase(VZXController controller)
        {
            // A null controller fails here, since every read, subscription and send in derived
            // properties goes through it.
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }
    }
}
