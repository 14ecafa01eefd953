/*
 * Creates a fixed set of three GPIO objects, indexes 0 to 2, all sharing the controller and this
 * port's path.
 */
namespace Galladex.IXSeriesAPI
{
    public class ControlPort
    {
        private GPIO[] gpio;

        public GPIO[] GPIO => gpio;

        public ControlPort(IXController controller, string path)
        {            
            gpio = new GPIO[3];
            for (int i = 0; i < gpio.Length; i++)
            {
                gpio[i] = new GPIO(controller, path, i);
            }
        }
    }
}
