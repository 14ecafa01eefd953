/*
 * Holds what every property wrapper shares: the controller, which must not be null, the
 * device-data key, and the lock that guards event handlers.
 */
using Galladex.Utilities.Logging;

namespace Galladex.IXSeriesAPI
{
    public abstract class IXPropertyBase : LoggingRoot
    {
        protected IXController controller;
        internal string DBKey { get; set; } = "";

        // Event lock object
        protected object eventLock = new object();

        public IXPropertyBase(IXController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException("controller");
        }
    }
}
