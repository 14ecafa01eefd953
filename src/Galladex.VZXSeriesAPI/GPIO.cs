using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Controls and readings for one GPIO. All of them share one index and use database keys under
	/// path.
	/// </summary>
	public class GPIO
	{
		/// <summary>
		/// Name of the GPIO
		/// </summary>
		public IVZXProperty<string> Name => name;
		/// <summary>
		/// Mode of the GPIO
		/// </summary>
		public IVZXProperty<string> GpioMode => gpioMode;
		/// <summary>
		/// Mode of the GPI
		/// </summary>
		public IVZXProperty<string> GpiMode => gpiMode;
		/// <summary>
		/// Voltage reader on GPI inputs
		/// </summary>
		public IVZXReadOnlyProperty<float> VoltageReading => voltageReading;
		/// <summary>
		/// State of the GPIO
		/// </summary>
		public IVZXReadOnlyProperty<bool> State => state;
		private VZXIndexedProperty<string> name;
		private VZXIndexedProperty<string> gpioMode;
		private VZXIndexedProperty<string> gpiMode;
		private VZXReadOnlyProperty<float> voltageReading;
		private VZXReadOnlyProperty<bool> state;

		public GPIO(VZXController controller, string path, int index)
		{
			name = new VZXIndexedProperty<string>(controller, index)
			{
				DBKey = path + "name",
				MethodName = "setGpioName",
				JsonIndexName = "gpio",
				JsonPropertyName = "name"
			};

			gpioMode = new VZXIndexedProperty<string>(controller, index)
			{
				DBKey = path + "gpioMode",
				MethodName = "setGpioMode",
				JsonIndexName = "gpio",
				JsonPropertyName = "mode"
			};

			// The GPI mode goes out with the index name "gpi". The name and GPIO mode use "gpio",
			// though all three share the same index.
			gpiMode = new VZXIndexedProperty<string>(controller, index)
			{
				DBKey = path + "gpiMode",
				MethodName = "setGpiMode",
				JsonIndexName = "gpi",
				JsonPropertyName = "mode"
			};

			// Voltage and state are read-only and have no method name. They only follow their
			// database keys.
			voltageReading = new VZXReadOnlyProperty<float>(controller)
			{
				DBKey = path + "voltageReading"
			};

			state = new VZXReadOnlyProperty<bool>(controller)
			{
				DBKey = path + "state"
			};
		}

		/// <summary>
		/// Sets a new mode to the GPIO.
		/// </summary>
		public async Task SetGpioMode(GpioMode mode)
		{
			// The enum's description string is what gets sent, not its name or number.
			await gpioMode.SetValue(mode.GetDescription());
		}

		/// <summary>
		/// Sets a new mode to the GPI.
		/// </summary>
		public async Task SetGpiMode(GpiMode mode)
		{
			await gpiMode.SetValue(mode.GetDescription());
		}
	}
}
