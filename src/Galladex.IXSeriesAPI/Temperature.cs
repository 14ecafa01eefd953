/*
 * Exposes two read-only temperature readings, internal and sensor, as float properties read from
 * the path prefix plus a fixed suffix.
 */
namespace Galladex.IXSeriesAPI
{
    public class Temperature
    {
        private IXReadOnlyProperty<float> @internal;
        private IXReadOnlyProperty<float> sensor;

        public IIXReadOnlyProperty<float> Internal { get => @internal; }
        public IIXReadOnlyProperty<float> Sensor { get => sensor; }

        public Temperature(IXController controller, string path)
        {
            @internal = new(controller)
            {
                DBKey = $"{path}internal",
            };
            sensor = new(controller)
            {
                DBKey = $"{path}sensor",
            };
        }
    }
}
